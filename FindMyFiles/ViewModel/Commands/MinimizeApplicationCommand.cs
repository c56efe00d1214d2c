/*
 * Minimizes the main window, then asks WPF to re-query CanExecute; CanExecuteChanged follows
 * CommandManager.RequerySuggested, so bound controls are enabled again once the window is restored.
 * CanExecute returns false while the window is minimized.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FindMyFiles.ViewModel.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        /// <summary>
        ///     Minimize Application with Keyboard or by clicking on the window
        /// </summary>
        /// <param name="parameter">any</param>
        public void Execute(object? parameter)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            // It is raised after the state change, so the re-query already sees Minimized.
            CommandManager.InvalidateRequerySuggested();
        }

        public bool CanExecute(object? parameter)
        {
            return Application.Current.MainWindow.WindowState != WindowState.Minimized;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
