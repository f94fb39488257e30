using System;
using System.Windows;

namespace DoBox
{
    /// <summary>
    /// The start: shows the RemindWindow and puts up a tray icon whose click brings the window
    /// back after btnHide has hidden it.
    /// </summary>
    public partial class App : Application
    {
        private System.Windows.Forms.NotifyIcon _notifyIcon = null;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            GlobalVariables.RemindWindow = new RemindWindow();

            _notifyIcon = new System.Windows.Forms.NotifyIcon();
            _notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            _notifyIcon.Text = "DoBox";
            _notifyIcon.Click += new EventHandler((s, args) =>
            {
                GlobalVariables.RemindWindow.Show();
                GlobalVariables.RemindWindow.Activate();
            });
            _notifyIcon.Visible = true;

            GlobalVariables.RemindWindow.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            _notifyIcon.Dispose();
        }
    }
}
