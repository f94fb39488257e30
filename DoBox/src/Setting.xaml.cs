using System;
using System.Windows;
using System.Windows.Controls;
using DoBox.Common;

namespace DoBox
{
    /// <summary>
    /// The settings panel: whether the window stays on top of the others.
    /// </summary>
    public partial class Setting : UserControl
    {
        private Grid _parentPanel = null;

        public Setting(Grid parentPanel)
        {
            InitializeComponent();

            _parentPanel = parentPanel;
            chkTopmost.IsChecked = GlobalVariables.RemindWindow.Topmost;
        }

        private void chkTopmost_Click_1(object sender, RoutedEventArgs e)
        {
            GlobalVariables.RemindWindow.Topmost = chkTopmost.IsChecked == true;
        }

        /// <summary>
        /// 确定: slides the panel out and removes it from the parent grid, as About does.
        /// </summary>
        private void btnOk_Click_1(object sender, RoutedEventArgs e)
        {
            Storyboards storyboards = new Storyboards(this);
            storyboards.Move(
                new Thickness(0),
                new Thickness(0, this.ActualHeight, 0, 0)
                );
            storyboards.MoveOver += new Action(() =>
            {
                _parentPanel.Children.Remove(this);
            });
        }
    }
}
