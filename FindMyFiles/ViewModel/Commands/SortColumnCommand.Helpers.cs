/*
 * Pairs each sortable attribute with the file entry value used as its sort key, checking for
 * cancellation before each lookup. A separate helper steps a three-state sort flag through null,
 * true and false in a cycle.
 */
using FindMyFiles.Model.Enums;
using System;
using System.Threading;
using System.Windows.Input;
using NorlaVex.FileSystemScanner;

namespace FindMyFiles.ViewModel.Commands
{
    public partial class SortColumnCommand : ICommand
    {
        #region private functions

        private object FileEntryAttribute(SortableAttribute attribute, FileEntry entry, CancellationToken ct)
        {
            // Throws OperationCanceledException once cancellation is requested, so a sort that
            // calls this for each entry stops at the next key lookup.
            ct.ThrowIfCancellationRequested();

            switch (attribute)
            {
                case SortableAttribute.Name:
                    return entry.Name;
                case SortableAttribute.Path:
                    return entry.FullPath;
                case SortableAttribute.Modified:
                    return entry.ModificationTime;
                case SortableAttribute.Size:
                    return entry.AllocatedSize;
                case SortableAttribute.Extension:
                    // Only the file name is used, and the extension keeps its leading dot, e.g.
                    // "report.txt" gives ".txt".
                    return System.IO.Path.GetExtension(entry.Name);
                default:
                    // Any attribute value not listed above gets a null key.
                    return null;
            }
        }

        /// <summary>
        /// Cycles null to true, true to false, and false back to null.
        /// </summary>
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
