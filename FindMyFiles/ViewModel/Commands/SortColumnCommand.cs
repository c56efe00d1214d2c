/*
 * Re-sorts the file index when a column is chosen. Execute runs the work on a background task.
 * Each run cancels the previous sort's token source and installs a new one. It then moves the
 * chosen column's SortAttribute to the end of SortingOrder, or drops it when its IsAscending is
 * null. Finally it sorts FileIndex by a copy of that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FindMyFiles.Helper;
using FindMyFiles.Model;
using FindMyFiles.Model.Enums;
using FindMyFiles.View.Windows;
using FindMyFiles.ViewModel.ViewModels;

namespace FindMyFiles.ViewModel.Commands
{
    public partial class SortColumnCommand : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? commandParameter)
        {
            return true;
        }

        /// <summary>
        ///     List View - RelativeSource to sort elements
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object? parameter)
        {
            Task.Factory.StartNew(() =>
            {
                SortColumn(parameter);
            }).RunAsyncMethodAndStartExceptionHandlerOnException();
        }

        private void SortColumn(object? parameter)
        {
            FileSearchViewModel vm = MainWindow.FileSearchVM();
            // Cancelling before replacing lets a sort still running from an earlier click stop
            // once it observes its token.
            vm.Sorting.CancelTokenSource.Cancel();
            vm.Sorting.CancelTokenSource = new CancellationTokenSource();
            CancellationToken token = vm.Sorting.CancelTokenSource.Token;
            // A click running on another task may cancel the new source straight away; this run
            // then stops before touching the order.
            if (token.IsCancellationRequested) return;

            // Each click moves the column to the next state: ascending, descending, unsorted.
            ((SortAttribute)parameter).IsAscending = NextSortState(((SortAttribute)parameter).IsAscending);

            // Each branch removes before adding, so SortingOrder holds an attribute at most once.
            // Example: [Name, Size] with Name chosen becomes [Size, Name], or [Size] if
            // Name.IsAscending is null. The cast throws for a null or non-SortAttribute parameter.
            switch (((SortAttribute)parameter).AttributeName)
            {
                case SortableAttribute.Modified:
                    vm.Sorting.SortingOrder.Remove(vm.Sorting.Date);
                    if (vm.Sorting.Date.IsAscending != null) vm.Sorting.SortingOrder.Add(vm.Sorting.Date);
                    break;
                case SortableAttribute.Name:
                    vm.Sorting.SortingOrder.Remove(vm.Sorting.Name);
                    if (vm.Sorting.Name.IsAscending != null) vm.Sorting.SortingOrder.Add(vm.Sorting.Name);
                    break;
                case SortableAttribute.Path:
                    vm.Sorting.SortingOrder.Remove(vm.Sorting.FullPath);
                    if (vm.Sorting.FullPath.IsAscending != null) vm.Sorting.SortingOrder.Add(vm.Sorting.FullPath);
                    break;
                case SortableAttribute.Size:
                    vm.Sorting.SortingOrder.Remove(vm.Sorting.Size);
                    if (vm.Sorting.Size.IsAscending != null) vm.Sorting.SortingOrder.Add(vm.Sorting.Size);
                    break;
                case SortableAttribute.Extension:
                    vm.Sorting.SortingOrder.Remove(vm.Sorting.Extension);
                    if (vm.Sorting.Extension.IsAscending != null) vm.Sorting.SortingOrder.Add(vm.Sorting.Extension);
                    break;
            }

            // The copy keeps later clicks that edit SortingOrder from changing the list this sort
            // uses.
            List<SortAttribute> attributesToSort = vm.Sorting.SortingOrder.Select(p => p).ToList();
            vm.FileIndex.Sort(attributesToSort, token);
        }
    }
}
