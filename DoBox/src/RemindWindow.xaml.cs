/*
 * Main reminder window: it owns the to-do view model and mirrors its DoItemList as cards, split
 * into a pending panel and a completed panel. Collection changes add or remove cards, and an
 * EditDoItemChanged notification rebuilds the matching card so it lands in the panel for its
 * current state. The add, about and setting buttons each slide their panel into the main grid and
 * refuse to open a second panel of the same kind. Dragging anywhere except a ScrollViewer moves
 * the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DoBox.Model;
using DoBox.Common;

namespace DoBox
{
    public partial class RemindWindow : Window
    {
        private DoBox.ViewModel.DoItemViewModel _viewModel = null;

        /// <summary>
        /// 构造
        /// </summary>
        public RemindWindow()
        {
            InitializeComponent();

            //初始化
            _viewModel = new DoBox.ViewModel.DoItemViewModel();
            // The handlers are attached here so later list changes reach the panels; items already
            // in the list get their cards in Window_Loaded_1.
            _viewModel.DoItemList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(DoItemList_CollectionChanged);
            _viewModel.EditDoItemChanged += new Action<DoItem>(_viewModel_EditDoItemChanged);

            this.DataContext = _viewModel;       
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // ToArray snapshots the list so the params overload receives every existing item in
            // one call.
            AddControlDoItem(_viewModel.DoItemList.ToArray());
        }

        /// <summary>
        /// 拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseMove_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Dragging needs the left button held and a source that is not exactly a ScrollViewer,
            // so pressing in a scroll area does not start DragMove; the check compares exact
            // types, so ScrollViewer subclasses still drag.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && e.Source.GetType() != typeof(ScrollViewer))
            {
                DragMove();
            }
        }

        /// <summary>
        /// 处理MouseMove
        /// 作用：不让window处理拖动的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseMove_Handled(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 编辑DoItem,ViewModel里的委托
        /// </summary>
        /// <param name="obj"></param>
        private void _viewModel_EditDoItemChanged(DoItem obj)
        {
            UpdateControlDoItem(obj);
        }

        /// <summary>
        /// 当列表数量变化时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoItemList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A replace carries both new and old items; new cards are added before old ones are
            // removed.
            if (e.NewItems != null)
                foreach (DoItem item in e.NewItems)
                    AddControlDoItem(item);

            if (e.OldItems != null)
                foreach (DoItem item in e.OldItems)
                    RemoveControlDoItem(item);
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click_1(object sender, RoutedEventArgs e)
        {
            // Returns early if an add form is already in the main grid, so at most one is open;
            // the about and setting buttons use the same guard.
            for (int i = 0; i < plMain.Children.Count; i++)
                if (plMain.Children[i] is RemindAdd)
                    return;

            RemindAdd remindAdd = new RemindAdd(_viewModel, plMain);
            Storyboards storyboards = new Storyboards(remindAdd);
            // The form starts with a top margin equal to the window height, below the visible
            // area, and slides up to a zero margin.
            storyboards.Move(new Thickness(0, this.Height, 0, 0), new Thickness(0));
            plMain.Children.Add(remindAdd);
        }

        /// <summary>
        /// 关于
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAbout_Click_1(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < plMain.Children.Count; i++)
                if (plMain.Children[i] is About)
                    return;

            About about = new About(plMain);
            Storyboards storyboards = new Storyboards(about);
            storyboards.Move(new Thickness(0, this.Height, 0, 0), new Thickness(0));
            plMain.Children.Add(about);
        }

        private void btnSetting_Click_1(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < plMain.Children.Count; i++)
                if (plMain.Children[i] is Setting)
                    return;

            //添加  
            Setting setting = new Setting(plMain);
            Storyboards storyboards = new Storyboards(setting);
            storyboards.Move(new Thickness(0, this.Height, 0, 0), new Thickness(0));
            plMain.Children.Add(setting);
        }

        /// <summary>
        /// 增加新的项目
        /// </summary>
        /// <param name="item"></param>
        private void AddControlDoItem(params DoItem[] items)
        {

            // Each item gets a new card with a 5-pixel margin; it goes in the completed panel when
            // IsCompleted is true and in the pending panel otherwise.
            foreach (DoItem item in items)
            {
                RemindControl remindControl = new RemindControl(this, _viewModel, item);
                remindControl.Margin = new Thickness(5);

                //判断是否为已完成事件
                if (item.IsCompleted == true)
                    plDoItemListCompleted.Children.Add(remindControl);
                else
                    plDoItemList.Children.Add(remindControl);
            }
        }

        /// <summary>
        /// 移除控件
        /// </summary>
        private void RemoveControlDoItem(DoItem item)
        {
            //第一个
            for (int i = 0; i < plDoItemList.Children.Count; i++)
            {
                // The pending panel is searched first, and only the first card whose DoItem is the
                // same reference is removed; an item with no card leaves both panels unchanged.
                if (!(plDoItemList.Children[i] is RemindControl))
                    continue;

                RemindControl remindControl = (RemindControl)plDoItemList.Children[i];
                if (remindControl.DoItem == item)
                {
                    plDoItemList.Children.Remove(remindControl);
                    return;
                }
            }

            //第二个
            for (int i = 0; i < plDoItemListCompleted.Children.Count; i++)
            {
                if (!(plDoItemListCompleted.Children[i] is RemindControl))
                    continue;

                RemindControl remindControl = (RemindControl)plDoItemListCompleted.Children[i];
                if (remindControl.DoItem == item)
                {
                    plDoItemListCompleted.Children.Remove(remindControl);
                    return;
                }
            }
        }

        /// <summary>
        /// 更新相应的控件
        /// </summary>
        /// <param name="item"></param>
        private void UpdateControlDoItem(DoItem item)
        {
            // Removing and then re-adding rebuilds the card so it lands in the panel that matches
            // the item's current IsCompleted.
            RemoveControlDoItem(item);
            AddControlDoItem(item);
        }

        private void btnHide_Click_1(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes, so the window and its view model stay alive for a later
            // Show.
            this.Hide();
        }
    }
}
