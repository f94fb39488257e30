using System;

namespace DoBox.Model
{
    /// <summary>
    /// One to-do item, kept in the DoItem table through IxveVex. GUID is the key and stays null
    /// until the item is first saved.
    /// </summary>
    public class DoItem
    {
        public string GUID { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public DateTime EventTime { get; set; }
        public DateTime RemindTime { get; set; }
        public bool IsCompleted { get; set; }
        public int Level { get; set; }
    }
}
