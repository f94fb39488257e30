/*
 * Form panel for creating or editing a to-do item, hosted in the reminder window's grid. The
 * constructors point the view model's EditDoItem at the item being edited, or at null for a new
 * one, and bind the form to that item. Save checks the title and builds a new item when the edit
 * target has no GUID. It then runs the view model's Save command, slides the panel out and removes
 * it from its grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DoBox.Model;
using DoBox.Common;

namespace DoBox
{
    public partial class RemindAdd : UserControl
    {
        private DoItem DoItem { get; set; }

        private DoBox.ViewModel.DoItemViewModel _viewModel = null;

        /// <summary>
        /// 父控件
        /// </summary>
        private Grid _parentPanel = null;

        /// <summary>
        /// Clears EditDoItem and binds a blank DoItem; the editing constructor chains here first
        /// and then overrides both.
        /// </summary>
        public RemindAdd(DoBox.ViewModel.DoItemViewModel viewModel ,Grid parentPanel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            _parentPanel = parentPanel;

            _viewModel.EditDoItem = null;

            DoItem = new DoItem();
            this.DataContext = DoItem;
        }

        public RemindAdd(DoBox.ViewModel.DoItemViewModel viewModel, Grid parentPanel, DoBox.Model.DoItem editDoItem)
            : this(viewModel, parentPanel)
        {
            _viewModel.EditDoItem = editDoItem;

            DoItem = editDoItem;
            this.DataContext = DoItem;
        }

        private void btnReturn_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Storyboards storyboards = new Storyboards(this);
            storyboards.Move(
                new Thickness(0),
                new Thickness(0, this.ActualHeight, 0, 0)
                );
            // The panel leaves its parent only after the slide-out completes.
            storyboards.MoveOver += new Action(() =>
            {
                _parentPanel.Children.Remove(this);
            });
        }

        /// <summary>
        /// 处理MouseMove
        /// 作用：不让window处理拖动的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseMove_Handled(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Unlike the window's handler of the same name, this one marks moves handled whatever
            // the button state.
            e.Handled = true;
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            txtTitle.Focus();
        }

        /// <summary>
        /// 保存按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click_1(object sender, RoutedEventArgs e)
        {
            //判断
            if (txtTitle.Text.Trim() == string.Empty)
            {
                MessageBox.Show("请填写待办事项的标题", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTitle.Focus();
                return;
            }

            // When the edit target has no GUID, a fresh item is built from the text boxes and
            // becomes the edit target, with level 1, not completed, and both times set to now.
            if (_viewModel.EditDoItem.GUID == null)
            {
                DoItem doItem = new Model.DoItem();
                doItem.Title = txtTitle.Text;
                doItem.Content = txtContent.Text;
                doItem.EventTime = DateTime.Now;
                doItem.IsCompleted = false;
                doItem.Level = 1;
                doItem.RemindTime = DateTime.Now;
                _viewModel.EditDoItem = doItem;
            }

            _viewModel.Save.Execute();

            // Reuses the return handler to slide the form out; that handler never reads its null
            // arguments.
            btnReturn_MouseLeftButtonDown(null, null);
        }
    }
}
