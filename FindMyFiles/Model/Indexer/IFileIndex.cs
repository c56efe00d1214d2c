/*
 * Contract for the in-memory file index: it holds the current Files list and a MruFiles list,
 * filters and sorts entries with cancellation, adds and removes single entries, batches or whole
 * drives, and raises property change notifications. The scanner sets IsIndexing around bulk
 * additions made through AddFiles.
 */
using NorlaVex.FileSystemScanner;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace FindMyFiles.Model.Indexer
{
    public interface IFileIndex : INotifyPropertyChanged
    {
        List<FileEntry> GetFileEntry(string fileName);
        List<FileEntry> Files { get; set; }
        List<FileEntry> MruFiles { get; set; }
        void RemoveDrive(string driveName);
        bool IsBusy { get; set; }
        bool IsIndexing { get; set; }
        void Filter(string searchString, CancellationToken cancel, System.Predicate<FileEntry> additionalFilter = null, bool setFiles = true);
        void Init(List<FileEntry> files );
        void AddFile(FileEntry entry);
        void RemoveFile(FileEntry entry);
        void AddFiles(List<FileEntry> entries, bool isInit = false);
        void Sort(List<SortAttribute> sortingOrder, CancellationToken cancelToken);
    }
}
