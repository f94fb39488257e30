/*
 * Checks DoItemViewModel against a fresh SQLite file for each test. Saving a new item gives it a
 * GUID and lists it, and saving an edited item updates it and raises EditDoItemChanged. Delete
 * removes the item. Each result is checked both in the view model's list and, through _db, in the
 * stored table.
 */
using System.Collections.Generic;
using System.Linq;
using DoBox.Model;
using DoBox.ViewModel;
using IxveVex.Interface;
using Xunit;

namespace Tests
{
    /// <summary>DoItemViewModel as RemindWindow, RemindAdd and RemindControl use it.</summary>
    public class DoBoxTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts on its own empty file.
        /// </summary>
        private readonly IDBHelper _db = TestDb.NewSQLite();

        [Fact]
        public void ItemsStoredEarlierAreListed()
        {
            DoItemViewModel first = new DoItemViewModel();
            first.EditDoItem = new DoItem { Title = "stored" };
            first.Save.Execute();

            Assert.Equal("stored", new DoItemViewModel().DoItemList.Single().Title);
        }

        [Fact]
        public void SavingAClearedEditDoItemAddsANewItem()
        {
            DoItemViewModel viewModel = new DoItemViewModel();
            viewModel.EditDoItem = null;
            // Clearing EditDoItem leaves a blank item without a GUID rather than null, and Save
            // treats that item as new.
            Assert.Null(viewModel.EditDoItem.GUID);

            DoItem item = new DoItem { Title = "new", Content = "c", Level = 1 };
            viewModel.EditDoItem = item;
            viewModel.Save.Execute();

            Assert.NotNull(item.GUID);
            Assert.Same(item, viewModel.DoItemList.Single());
            Assert.Equal("new", _db.GetBySQL<DoItem>("GUID = @GUID", item.GUID).Single().Title);
        }

        [Fact]
        public void SavingAFlippedItemStoresItAndRaisesEditDoItemChanged()
        {
            DoItemViewModel viewModel = new DoItemViewModel();
            viewModel.EditDoItem = new DoItem { Title = "task" };
            viewModel.Save.Execute();
            DoItem item = viewModel.DoItemList.Single();
            List<DoItem> changed = new List<DoItem>();
            viewModel.EditDoItemChanged += changed.Add;

            viewModel.EditDoItem = item;
            item.IsCompleted = !item.IsCompleted;
            viewModel.Save.Execute();

            // The second save updates the stored row instead of adding one, and raises
            // EditDoItemChanged once with the edited item.
            Assert.Same(item, changed.Single());
            Assert.True(_db.GetBySQL<DoItem>().Single().IsCompleted);
            Assert.Single(viewModel.DoItemList);
        }

        [Fact]
        public void DeleteRemovesTheItemFromListAndStore()
        {
            DoItemViewModel viewModel = new DoItemViewModel();
            viewModel.EditDoItem = new DoItem { Title = "gone" };
            viewModel.Save.Execute();

            viewModel.EditDoItem = viewModel.DoItemList.Single();
            viewModel.Delete.Execute();

            Assert.Empty(viewModel.DoItemList);
            Assert.Empty(_db.GetBySQL<DoItem>());
        }
    }
}
