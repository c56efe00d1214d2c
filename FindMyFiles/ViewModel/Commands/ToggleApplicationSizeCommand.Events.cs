/*
 * Declares the event that reports changes to this command's executability.
 */
using System;

namespace FindMyFiles.ViewModel.Commands
{
    public partial class ToggleApplicationSizeCommand
    {
        #region public events

        public event EventHandler CanExecuteChanged;

        #endregion
    }
}
