/*
 * Holds the sort state for the result list. There is one SortAttribute for each sortable column, a
 * SortingOrder list of SortAttribute entries, a busy flag and a cancellation source.
 */
using FindMyFiles.Model;
using FindMyFiles.Model.Enums;
using System.Collections.Generic;
using System.Threading;

namespace FindMyFiles.ViewModel.ViewModels
{
    public class SortAttributViewModel
    {
        public bool IsSorting { get; set; }
        /// <summary>
        /// Created once with the object. A CancellationTokenSource cannot be reset after Cancel, so
        /// a fresh one must be assigned before it is reused.
        /// </summary>
        public CancellationTokenSource CancelTokenSource { get; set; } = new CancellationTokenSource();
        public List<SortAttribute> SortingOrder { get; set; } = new List<SortAttribute>();
        public SortAttribute Name { get; set; } = new SortAttribute(SortableAttribute.Name);

        public SortAttribute FullPath { get; set; } = new SortAttribute(SortableAttribute.Path);

        public SortAttribute Date { get; set; } = new SortAttribute(SortableAttribute.Modified);

        public SortAttribute Extension { get; set; } = new SortAttribute(SortableAttribute.Extension);

        public SortAttribute Size { get; set; } = new SortAttribute(SortableAttribute.Size);
    }
}
