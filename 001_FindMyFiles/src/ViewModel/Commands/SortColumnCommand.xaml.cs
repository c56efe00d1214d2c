using FindMyFiles.Helper;
using FindMyFiles.Model;
using FindMyFiles.View.Windows;
using FindMyFiles.ViewModel.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using NorlaVex.FileSystemScanner;
using zNTFS;

namespace FindMyFiles.ViewModel.Commands
{
    public class SortColumnCommand : ICommand
    {
        #region public events

        public event EventHandler CanExecuteChanged;

        #endregion

        #region public Functions

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Runs on a pool thread so the 500 ms wait in SortColumnAsync never blocks the UI
            // thread.
            Task.Factory
            .StartNew(() =>
            {
                SortColumnAsync(parameter);
            })
            .RunAsyncMethodAndStartExceptionHandlerOnException();
        }

        private void SortColumnAsync(object parameter)
        {
            var fileSearchVM = MainWindow.FileSearchVM();

            // Cancels any sort still waiting or running, then installs a fresh source whose token
            // this call owns. A later click cancels this token in turn.
            fileSearchVM.Sorting.CancelTokenSource.Cancel();
            fileSearchVM.Sorting.CancelTokenSource = new CancellationTokenSource();
            CancellationToken ct = fileSearchVM.Sorting.CancelTokenSource.Token;
            // Debounce: if another sort command arrives within 500 ms, it cancels this token and
            // only the newest request goes on to sort.
            Thread.Sleep(500);
            if (ct.IsCancellationRequested)
                return;

            switch (((SortAttribute)parameter).AttributeName)
            {
                // Remove-then-add moves the clicked column to the end of SortingOrder. A null
                // IsAscending leaves it out, so that column stops taking part in the sort.
                case SortableAttributeEnum.Modified:
                    fileSearchVM.Sorting.SortingOrder.Remove(fileSearchVM.Sorting.Date);

                    if (fileSearchVM.Sorting.Date.IsAscending != null)
                        fileSearchVM.Sorting.SortingOrder.Add(fileSearchVM.Sorting.Date);
                    break;
                case SortableAttributeEnum.Name:
                    fileSearchVM.Sorting.SortingOrder.Remove(fileSearchVM.Sorting.Name);

                    if (fileSearchVM.Sorting.Name.IsAscending != null)
                        fileSearchVM.Sorting.SortingOrder.Add(fileSearchVM.Sorting.Name);
                    break;
                case SortableAttributeEnum.Path:
                    fileSearchVM.Sorting.SortingOrder.Remove(fileSearchVM.Sorting.FullPath);

                    if (fileSearchVM.Sorting.FullPath.IsAscending != null)
                        fileSearchVM.Sorting.SortingOrder.Add(fileSearchVM.Sorting.FullPath);
                    break;
                case SortableAttributeEnum.Size:
                    fileSearchVM.Sorting.SortingOrder.Remove(fileSearchVM.Sorting.Size);

                    if (fileSearchVM.Sorting.Size.IsAscending != null)
                        fileSearchVM.Sorting.SortingOrder.Add(fileSearchVM.Sorting.Size);
                    break;
                case SortableAttributeEnum.Extension:
                    fileSearchVM.Sorting.SortingOrder.Remove(fileSearchVM.Sorting.Extension);

                    if (fileSearchVM.Sorting.Extension.IsAscending != null)
                        fileSearchVM.Sorting.SortingOrder.Add(fileSearchVM.Sorting.Extension);
                    break;
            }

            // Sorts from a copy, so a later command changing SortingOrder does not alter the list
            // this sort is using.
            var listSortedBy = fileSearchVM.Sorting.SortingOrder.Select(p => p).ToList();

            // Passes this call's token so that a newer command can cancel the sort part-way.
            fileSearchVM.FileIndex.Sort(listSortedBy, ct);
        }

        #endregion

        #region private functions

        private object FileEntryAttribute(SortableAttributeEnum attribute, FileEntry entry, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            switch (attribute)
            {
                case SortableAttributeEnum.Name:
                    return ((MFTFile)entry).Name;
                case SortableAttributeEnum.Path:
                    return entry.FullPath;
                case SortableAttributeEnum.Modified:
                    return entry.ModificationTime;
                case SortableAttributeEnum.Size:
                    return entry.AllocatedSize;
                case SortableAttributeEnum.Extension:
                    return System.IO.Path.GetExtension(((MFTFile)entry).Name);
                default:
                    return null;
            }
        }

        private bool? NextSortState(bool? currentState)
        {
            if (currentState == null)
                return true;
            else if (currentState == true)
                return false;
            else
                return null;
        }

        #endregion
    }
}
