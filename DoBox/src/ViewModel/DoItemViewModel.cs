using System;
using System.Collections.ObjectModel;
using DoBox.Common;
using DoBox.Model;
using IxveVex;
using IxveVex.Interface;

namespace DoBox.ViewModel
{
    /// <summary>
    /// The window's items and the Save and Delete commands that act on EditDoItem, kept in the
    /// SQLite file that IxveVex's Config names.
    /// </summary>
    public class DoItemViewModel
    {
        private readonly IDBHelper _db = DBHelper.GetDBHelper();

        private DoItem _editDoItem = null;

        public DoItemViewModel()
        {
            _db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS DoItem (GUID NVARCHAR(36) PRIMARY KEY, Title NVARCHAR(200), Content TEXT, EventTime DATETIME, RemindTime DATETIME, IsCompleted BIT, Level INT)");
            DoItemList = new ObservableCollection<DoItem>(_db.GetBySQL<DoItem>());
            Save = new Command(SaveEditDoItem);
            Delete = new Command(DeleteEditDoItem);
        }

        public ObservableCollection<DoItem> DoItemList { get; private set; }

        /// <summary>
        /// The item that Save and Delete act on. Once cleared with null it reads as a new item
        /// whose GUID is null.
        /// </summary>
        public DoItem EditDoItem
        {
            get
            {
                if (_editDoItem == null)
                    _editDoItem = new DoItem();
                return _editDoItem;
            }
            set { _editDoItem = value; }
        }

        public Command Save { get; private set; }

        public Command Delete { get; private set; }

        /// <summary>
        /// Raised with an item that was saved again, so the window can redraw its row.
        /// </summary>
        public event Action<DoItem> EditDoItemChanged;

        private void SaveEditDoItem()
        {
            DoItem item = EditDoItem;
            if (item.GUID == null)
            {
                item.GUID = Guid.NewGuid().ToString();
                _db.Insert(item);
                DoItemList.Add(item);
                return;
            }
            _db.Update(item);
            if (EditDoItemChanged != null)
                EditDoItemChanged(item);
        }

        private void DeleteEditDoItem()
        {
            _db.Delete<DoItem>(EditDoItem.GUID);
            DoItemList.Remove(EditDoItem);
        }
    }
}
