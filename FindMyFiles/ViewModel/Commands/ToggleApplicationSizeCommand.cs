/*
 * Switches the main window between maximized and normal. Any state other than Maximized, including
 * Minimized, becomes Maximized. CanExecuteChanged is raised after each switch, although CanExecute
 * always returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FindMyFiles.ViewModel.Commands
{
    public partial class ToggleApplicationSizeCommand : ICommand
    {
        /// <summary>
        ///     Maximize/Restore Window
        /// </summary>
        /// <param name="parameter">no special parameter (any)</param>
        public void Execute(object? parameter)
        {
            Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            if (CanExecuteChanged != null) CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object? parameter)
        {
            return true;
        }
    }
}
