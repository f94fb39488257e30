/*
 * Shows the about panel inside a parent grid. It fills the version label from the running
 * assembly's file version and opens a web page or a mail client on click. On OK it slides itself
 * down with Storyboards and removes itself from the grid once the slide completes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Media.Animation;
using DoBox.Common;

namespace DoBox
{
    public partial class About : UserControl
    {
        /// <summary>
        /// The grid the panel was added to, kept so the panel can remove itself when closed.
        /// </summary>
        private Grid _parentPanel = null;

        public About(Grid parentPanel)
        {
            InitializeComponent();

            _parentPanel = parentPanel;

            //初始化
            Init();
        }

        private void Init()
        {
            //执行当前应用程序的路径
            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            // The version comes from the file's version resource, not the assembly version; parts
            // 1, 2, 0 and 5 format as 1.2.0.5.
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(currentAssembly.Location);
            String appVersion = String.Format("{0}.{1}.{2}.{3}",
                fileVersion.FileMajorPart ,
                fileVersion.FileMinorPart,
                fileVersion.FileBuildPart,
                fileVersion.FilePrivatePart
                );

            txtVersion.Text = appVersion;
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click_1(object sender, RoutedEventArgs e)
        {
            Storyboards storyboards = new Storyboards(this);
            storyboards.Move(
                new Thickness(0),
                new Thickness(0, this.ActualHeight, 0, 0)
                );
            // Subscribing after Move has started still works, because the storyboard's Completed
            // fires only after its 0.3-second run.
            storyboards.MoveOver += new Action(() =>
            {
                _parentPanel.Children.Remove(this);
            });
        }

        private void btnPlay_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //支持我！请大爷来两碗牛肉面吧！
            Process.Start("https://me.alipay.com/sample-user");
        }

        private void btnEmail_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start("mailto:author@mail.example");
        }
    }
}
