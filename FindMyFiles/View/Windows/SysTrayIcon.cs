/*
 * The notification area icon of the main window: double-click shows the window, its menu shows
 * it or ends the program. ShutDownProgram saves the settings and ends the program on the UI thread.
 */
using System;
using System.Drawing;
using System.Windows;
using FindMyFiles.Helper;
using Forms = System.Windows.Forms;

namespace FindMyFiles.View.Windows
{
    public class SysTrayIcon
    {
        private readonly Forms.NotifyIcon _notifyIcon;

        public SysTrayIcon()
        {
            _notifyIcon = new Forms.NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = App.AppInformation.AppName,
                Visible = true,
                ContextMenuStrip = new Forms.ContextMenuStrip()
            };
            _notifyIcon.ContextMenuStrip.Items.Add("Open", null, (sender, e) => CommandHelper.ShowApplication.Execute(null));
            _notifyIcon.ContextMenuStrip.Items.Add("Exit", null, (sender, e) => ShutDownProgram());
            _notifyIcon.DoubleClick += (sender, e) => CommandHelper.ShowApplication.Execute(null);
        }

        public void ShutDownProgram()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                App.Settings.Save();
                Application.Current.Shutdown();
            });
        }
    }
}
