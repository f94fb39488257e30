/*
 * Card for one to-do item in the reminder window, bound to that item. Delete and complete ask for
 * confirmation, point the view model's EditDoItem at the card's item and run the matching command.
 * Complete flips IsCompleted before Save runs. Edit, or a click on the title, opens an editing
 * form that slides up from below into the window's main grid.
 */
using System.Windows;
using System.Windows.Controls;
using DoBox.Model;
using System.Windows.Media.Animation;
using DoBox.Common;

namespace DoBox
{
    public partial class RemindControl : UserControl
    {
        private DoBox.ViewModel.DoItemViewModel _viewModel = null;

        private RemindWindow _remindWindow = null;

        private DoItem _doItem = null;
        /// <summary>
        /// RemindWindow finds the card to remove by comparing this reference with the item it is
        /// given.
        /// </summary>
        public DoItem DoItem
        {
            get
            {
                return _doItem; 
            }
            set
            {
                _doItem = value;
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="doItem"></param>
        public RemindControl(RemindWindow remindWindow , DoBox.ViewModel.DoItemViewModel viewModel, DoItem doItem)
        {
            InitializeComponent();

            //缓存相关数据
            _doItem = doItem;
            _viewModel = viewModel;
            _remindWindow = remindWindow;

            this.DataContext = doItem;
        }

        /// <summary>
        /// 设置Model
        /// </summary>
        private void SetModel()
        {
            // Writes title and content directly into the text boxes rather than through the
            // DataContext.
            txtTitle.Text = _doItem.Title;
            txtContent.Text = _doItem.Content;
        }


        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBoxResult messageBoxResult = MessageBox.Show("确定要删除“" + _doItem.Title + "”吗？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            // Comparing the result's name with "Yes" passes only for MessageBoxResult.Yes; a No
            // answer returns with nothing changed.
            if (messageBoxResult.ToString() != "Yes")
                return;

            _viewModel.EditDoItem = _doItem;

            _viewModel.Delete.Execute();
        }

        /// <summary>
        /// 完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCompleted_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBoxResult messageBoxResult = MessageBox.Show("确定要“" + (_doItem.IsCompleted ? "重做" : "完成") + "”吗？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (messageBoxResult.ToString() != "Yes")
                return;

            _viewModel.EditDoItem = _doItem;
            // The flip comes before Save so the saved item carries the new state; the prompt word
            // was picked from the old state.
            _doItem.IsCompleted = !_doItem.IsCompleted;
            _viewModel.Save.Execute();
        }
        
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEdit_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The form gets the window's main grid so it can remove itself when closed, and it
            // binds to this card's item instance.
            RemindAdd remindAdd = new RemindAdd(_viewModel, _remindWindow.plMain, _doItem);
            Storyboards storyboards = new Storyboards(remindAdd);
            // The slide starts one window height below, as the add form's does.
            storyboards.Move(new Thickness(0, _remindWindow.Height, 0, 0), new Thickness(0));
            _remindWindow.plMain.Children.Add(remindAdd);
        }

        private void txtTitle_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A title click is forwarded to the edit handler, which does not read its null
            // arguments.
            btnEdit_MouseLeftButtonDown_1(null, null);
        }
    }
}
