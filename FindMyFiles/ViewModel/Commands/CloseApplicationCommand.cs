/*
 * Ends the application at once through Application.Shutdown with exit code 1. CanExecute is always
 * true. The CanExecuteChanged accessors discard every handler, so no subscriber is ever stored or
 * notified.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace FindMyFiles.ViewModel.Commands
{
    /// <summary>
    ///     CloseWindow Command without File-Handle release process
    ///     Use this if you have to close the application just quickly!
    /// </summary>
    public class CloseApplicationCommand : ICommand
    {
        public bool CanExecute(object? parameter)
        {
            return true;
        }

        public void Execute(object? parameter)
        {
            Application.Current.Shutdown(1);
        }

        public event EventHandler? CanExecuteChanged
        {
            add
            {
            }
            remove
            {
            }
        }
    }
}
