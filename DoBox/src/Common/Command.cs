using System;

namespace DoBox.Common
{
    /// <summary>
    /// A view-model action that the window's handlers run through Execute().
    /// </summary>
    public class Command
    {
        private readonly Action _execute;

        public Command(Action execute)
        {
            _execute = execute;
        }

        public void Execute()
        {
            _execute();
        }
    }
}
