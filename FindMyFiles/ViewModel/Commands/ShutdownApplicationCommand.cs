/*
 * Routes shutdown through the tray icon object of the main window, whose ShutDownProgram does the
 * work. The cast requires Application.Current.MainWindow to be the program's MainWindow type; any
 * other window type throws InvalidCastException. CanExecute is always true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FindMyFiles.ViewModel.Commands
{
    /// <summary>
    ///     Shutdown Application Command with File Handle Release Process
    /// </summary>
    public class ShutdownApplicationCommand : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter)
        {
            return true;
        }

        public void Execute(object? parameter)
        {
            // Shutdown on File-Scanner thread invokes a problem that the File-close did not happen from the same thread the File handle was opened
            ((View.Windows.MainWindow)Application.Current.MainWindow).SysTrayIcon.ShutDownProgram();
        }
    }
}
