using FindMyFiles.Model;
using System.Collections.Generic;
using System.Threading;

namespace FindMyFiles.ViewModel.ViewModels
{
    public class SortAttributViewModel
    {
        public bool IsSorting { get; set; }

        /// <summary>
        /// A cancelled source cannot be reset, so a new one is needed before the next sort.
        /// </summary>
        public CancellationTokenSource CancelTokenSource { get; set; } = new CancellationTokenSource();

        /// <summary>
        /// Empty at first. Each attribute below holds its own SortAttribute instance.
        /// </summary>
        public List<SortAttribute> SortingOrder { get; set; } = new List<SortAttribute>();
        public SortAttribute Name { get; set; } = new SortAttribute(SortableAttributeEnum.Name);

        public SortAttribute FullPath { get; set; } = new SortAttribute(SortableAttributeEnum.Path);

        public SortAttribute Date { get; set; } = new SortAttribute(SortableAttributeEnum.Modified);

        public SortAttribute Extension { get; set; } = new SortAttribute(SortableAttributeEnum.Extension);

        public SortAttribute Size { get; set; } = new SortAttribute(SortableAttributeEnum.Size);
    }
}
