using AbCommons.Commands;
using FindMyFiles.Helper;
using FindMyFiles.Model;
using FindMyFiles.Model.FileTypes;
using FindMyFiles.Model.FilterTypes;
using FindMyFiles.Model.Indexer;
using OpenAbExtension.Linq;
using OpenAbExtension.Sys.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FindMyFiles.ViewModel.ViewModels
{
    /// <summary>
    /// Rebuilds the file index from the configured drives in the background and reruns the name,
    /// size, date and extension filters whenever one of them changes.
    /// </summary>
    public class FileSearchViewModel : INotifyPropertyChanged
    {
        
        #region Binding Properties

        public DateFilter _dateFilter;
        public DateFilter DateFilter
        {
            get { return _dateFilter; }           
            set
            {
                if (SetField(ref _dateFilter, value, nameof(DateFilter)))
                {
                    SearchFilterChanged();
                }
            }
        }
        public SizeFilter _sizeFilter;
        public SizeFilter SizeFilter
        {
            get { return _sizeFilter; }
            set
            {
                if (SetField(ref _sizeFilter, value, nameof(SizeFilter)))
                {
                    SearchFilterChanged();
                }
            }
        }
        public ObservableCollection<object> _extensionFilter = new ObservableCollection<object>();
        public ObservableCollection<object> ExtensionFilter
        {
            get { return _extensionFilter; }
            set
            {
                // Guard against WPF wanting to set automatically
                // EF to empty collection after user action was required
                if (value == null || (_extensionFilter != null
                    && _extensionFilter.Count == 0 && value.Count == 0))
                {
                    // A null value is stored without notification; GetFilterPredicate then applies
                    // no extension filter.
                    _extensionFilter = value;
                    return;
                }

                // SetField compares references here, so adding or removing items in the same
                // collection never reaches this setter and triggers no refilter.
                if (SetField(ref _extensionFilter, value, nameof(ExtensionFilter)))
                {
                    SearchFilterChanged();
                }
            }
        }
        public List<FileMediaTypeInformation> FileMediaTypes { get; set; }

        public IFileIndex FileIndex { get; set; } = new DotNetFileIndex();
        private string _searchFilter = string.Empty;
        public string SearchFilter
        {
            get
            {
                return _searchFilter;
            }
            set
            {
                if (SetField(ref _searchFilter, value, nameof(SearchFilter)))
                {
                    SearchFilterChanged();
                }
            }
        }
        private Task LastTask { get; set; }
        private CancellationTokenSource CancelTokenSource { get; set; } = new CancellationTokenSource();

        public ICommand SearchCommand { get; set; }

        #endregion
        public SortAttributViewModel Sorting { get; set; } = new SortAttributViewModel();

        public FileSearchViewModel()
        {
            //initialize event  handlers
            SearchCommand = new RelayCommand(o => { SearchFilterChanged(); });

            Init();
        }

        public void Init()
        {
            Task.Factory.StartNew(CreateFileList).RunAsyncMethodAndStartExceptionHandlerOnException();            
        }

        /// <summary>
        /// Keeps the index current by replaying watcher events. Changed and Renamed both remove the
        /// old entry and add a freshly read one, so size and timestamps are refreshed.
        /// </summary>
        private void ChangesCollectedSingle(object sender, List<FileSystemEventArgs> files, bool isDirectory)
        {
            foreach (FileSystemEventArgs file in files)
            {
                switch (file.ChangeType)
                {
                    case WatcherChangeTypes.Changed:
                        // The removal key carries the same FileType and Directory attribute as a
                        // scanned entry (1 for files, 2 for directories).
                        var existsFile = new NorlaVex.FileSystemScanner.FileEntry() { Name = Path.GetFileName(file.FullPath), Path = Path.GetDirectoryName(file.FullPath) };
                        if (isDirectory)
                        {
                            existsFile.FileType = 2;
                            existsFile.Attributes |= FileAttributes.Directory;
                        }
                        else
                        {
                            existsFile.FileType = 1;
                        }
                        FileIndex.RemoveFile(existsFile);                        
                        FileIndex.AddFile(GetFileEntry(file.FullPath));
                        break;
                    case WatcherChangeTypes.Created:
                        FileIndex.AddFile(GetFileEntry(file.FullPath));
                        break;
                    case WatcherChangeTypes.Deleted:
                        FileIndex.RemoveFile(new NorlaVex.FileSystemScanner.FileEntry() { Name = Path.GetFileName(file.FullPath), Path = Path.GetDirectoryName(file.FullPath) });
                        break;
                    case WatcherChangeTypes.Renamed:
                        // The old entry is looked up by OldFullPath and the new one is read from
                        // FullPath.
                        var existsFileWithOldFile = new NorlaVex.FileSystemScanner.FileEntry() { Name = Path.GetFileName((file as RenamedEventArgs).OldFullPath), Path = Path.GetDirectoryName((file as RenamedEventArgs).OldFullPath) };
                        if (isDirectory)
                        {
                            existsFileWithOldFile.FileType = 2;
                            existsFileWithOldFile.Attributes |= FileAttributes.Directory;
                        }
                        else
                        {
                            existsFileWithOldFile.FileType = 1;
                        }
                        FileIndex.RemoveFile(existsFileWithOldFile);
                        FileIndex.AddFile(GetFileEntry(file.FullPath));
                        break;
                    default:
                        break;
                }
            }
        }

        public void ChangesCollectedTest(object sender, List<FileSystemEventArgs> files)
        {
            //Get all changed attributes
            var records = new HashSet<string>();
            var changed = new List<string>();
            var modifiedOrRenamedInformation = new List<Tuple<string, string>>();
            var newFiles = new List<string>();
            foreach (FileSystemEventArgs file in files)
            {
                switch (file.ChangeType)
                {
                    case WatcherChangeTypes.Changed:
                        changed.Add(file.FullPath);
                        break;
                    case WatcherChangeTypes.Created:
                        newFiles.Add(file.FullPath);
                        break;
                    case WatcherChangeTypes.Deleted:
                        records.Add(file.FullPath);
                        break;
                    case WatcherChangeTypes.Renamed:
                        modifiedOrRenamedInformation.Add(new Tuple<string, string>((file as RenamedEventArgs).OldFullPath, file.FullPath));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reads current metadata for a path. It returns null if the path no longer exists or
        /// cannot be read; files are checked before directories.
        /// </summary>
        private NorlaVex.FileSystemScanner.FileEntry GetFileEntry(string fullpath)
        {
            FileInfo fileInfo;
            if (File.Exists(fullpath))
            {
                try
                {
                    fileInfo = new FileInfo(fullpath);
                    return new NorlaVex.FileSystemScanner.FileEntry()
                    {
                        Name = fileInfo.Name,
                        Path = fileInfo.DirectoryName,
                        CreationTime = fileInfo.CreationTime,
                        ModificationTime = fileInfo.LastWriteTime,
                        Attributes = fileInfo.Attributes,
                        RealSize = fileInfo.Length,
                        LastAccessTime = fileInfo.LastAccessTime,
                        FileType = 1,
                    };
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else if (Directory.Exists(fullpath))
            {
                try
                {
                    var directoryInfo = new DirectoryInfo(fullpath);
                    // For a drive root Parent is null; the resulting exception is caught below and
                    // null is returned.
                    return new NorlaVex.FileSystemScanner.FileEntry()
                    {
                        Name = directoryInfo.Name,
                        Path = directoryInfo.Parent.FullName,
                        CreationTime = directoryInfo.CreationTime,
                        ModificationTime = directoryInfo.LastWriteTime,
                        Attributes = directoryInfo.Attributes,
                        RealSize = 0,
                        LastAccessTime = directoryInfo.LastAccessTime,
                        FileType = 2,
                    };
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        private void CreateFileList()
        {
            // The old watcher is unsubscribed before it is disposed, so no late events reach the
            // index while it is rebuilt.
            if (_fileWatcher != null)
            {
                _fileWatcher.ChangesCollected -= ChangesCollectedSingle;
                _fileWatcher.Dispose();
            }
            FileIndex.IsIndexing = true;
            var driveScanner = new NorlaVex.DriveScanner();
            NorlaVex.NtfsScanner.MinCapacity = 300000;
            // Preallocates 300000 entries per drive; with two drives that is 600000, which avoids
            // repeated list growth during the scan.
            List<NorlaVex.FileSystemScanner.FileEntry> files = new List<NorlaVex.FileSystemScanner.FileEntry>(NorlaVex.NtfsScanner.MinCapacity * App.Settings.DrivesToIndex.Count);
            foreach (var drive in App.Settings.DrivesToIndex)
            {
                // Takes the drive letter and colon, so "C:\" becomes "C:". A drive string shorter
                // than two characters throws here.
                files.AddRange(driveScanner.Scan(drive.ToString().Substring(0, 2)));
            }
            var systemFiles = new HashSet<string>() {
                            "$mft",
                            "$mftmirr",
                            "$logfile",
                            "$volume",
                            "$attrdef",
                            "$",
                            "$bitmap",
                            "$boot",
                            "$badclus",
                            "$secure",
                            "$upcase",
                            "$extend",
                            "$quota",
                            "$objid",
                            "$reparse",
                            "$rmmetadata",
                            "$txflog",
                            ".",
                            "$txf",
                            "$tops",
                            "$txflog.blf",
                            "$txflogcontainer00000000000000000001",
                            "$txflogcontainer00000000000000000002"};
            // Names are lower-cased before the lookup, so volume metadata names like "$MFT" are
            // dropped regardless of case.
            files = files.Where(p => !p.Name.StartsWith("honey.") && !systemFiles.Contains(p.Name.ToLowerInvariant())).ToList(NorlaVex.NtfsScanner.MinCapacity * App.Settings.DrivesToIndex.Count);
            FileIndex.Init(files);
            FileIndex.IsIndexing = false;

            // The watcher starts only after Init, so change events never reach an index that is
            // still being built.
            _fileWatcher = new FileWatcher();
            var driveStrings = App.Settings.DrivesToIndex.Select(p => p.ToString()).ToArray();
            _fileWatcher.ChangesCollected += ChangesCollectedSingle;
            _fileWatcher.Monitor(driveStrings);
        }

        private FileWatcher _fileWatcher;

        /// <summary>
        /// Only the latest search is allowed to finish. A running search is cancelled before a new
        /// token source is created, and the new token goes to the new task only.
        /// </summary>
        private void SearchFilterChanged()
        {
            if (LastTask != null  && !LastTask.IsCompleted)
            {
                CancelTokenSource.Cancel();
            }
            CancelTokenSource = new CancellationTokenSource();
            // The token is passed both as state and as the task's token; if it is cancelled before
            // the task starts, the task never runs.
            var TaskToStart = Task.Factory.StartNew((ct) =>
            {
                FilterFileList(ct);
            }, CancelTokenSource.Token);
            LastTask = TaskToStart;
        }

        private void FilterFileList(object ct)
        {
            CancellationToken token = (CancellationToken)ct;
            if (token.IsCancellationRequested)
            {
                return;//do not update because it is worthless in this case.
            }
            // Exceptions are swallowed, including cancellation from Filter or Sort and an invalid
            // cast while building the extension predicate.
            try
            {
                FileIndex.Filter(SearchFilter, token, GetFilterPredicate(SizeFilter, DateFilter, ExtensionFilter), false);
                FileIndex.Sort(Sorting.SortingOrder.ToList(), token);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The result is true when an entry fails any active filter. Filters left at their default
        /// contribute false.
        /// </summary>
        private Predicate<NorlaVex.FileSystemScanner.FileEntry> GetFilterPredicate(SizeFilter sizeFilter, DateFilter dateFilter, IList<object> extensionFilter)
        {
            var extendedFilter = extensionFilter?.ToList();
            var extensions = extendedFilter?.Select(p =>
            {
                // Every selected item must be a KeyValuePair<string, FileMediaTypeInformation>;
                // its key is compared with the extension.
                KeyValuePair<string, FileMediaTypeInformation> kp = (KeyValuePair<string, FileMediaTypeInformation>)p;
                return kp.Key;
            }).ToList();

            return p => GetSizeFilterPredicate(sizeFilter)(p) || GetDateFilterPredicate(dateFilter)(p) || GetExtensionFilter(extensions)(p);
        }

        private Predicate<NorlaVex.FileSystemScanner.FileEntry> GetExtensionFilter(IList<string> extensions)
        {
            if (extensions == null || extensions.Count == 0)
            {
                return p =>
                {
                    return false;
                };
            }
            else
            {
                return p =>
                {
                    // Keys must be lower case with a leading dot: "Report.PDF" yields ".pdf",
                    // "a.tar.gz" yields ".gz", and a name without an extension yields "" and never
                    // matches.
                    return !extensions.Contains(Path.GetExtension(p.Name).ToLowerInvariant());
                };
            }
        }

        private Predicate<NorlaVex.FileSystemScanner.FileEntry> GetDateFilterPredicate(DateFilter filter)
        {
            // now is captured once when the predicate is built, so a long-running filter uses a
            // fixed reference time.
            var now = DateTime.Now;
            // True means outside the chosen range. Both range ends count as inside, and for
            // PastHour entries dated in the future are outside too.
            switch (filter)
            {
                case DateFilter.PastHour:
                    return p => p.ModificationTime < now.AddHours(-1) || p.ModificationTime > now;
                case DateFilter.Today:
                    var startOfToday = now.StartOfDay();
                    var endOfToday = now.EndOfDay();
                    return p => p.ModificationTime < startOfToday || p.ModificationTime > endOfToday;
                case DateFilter.Yesterday:
                    var startOfYesterday = now.StartOfDay().AddDays(-1);
                    var endOfYesterday = now.EndOfDay().AddDays(-1);
                    return p => p.ModificationTime < startOfYesterday || p.ModificationTime > endOfYesterday;
                case DateFilter.PastWeek:
                    var startOfWeek = now.StartOfWeek();
                    var endOfWeek = now.EndOfWeek();
                    return p => p.ModificationTime < startOfWeek || p.ModificationTime > endOfWeek;
                case DateFilter.PastMonth:
                    var startOfMonth = now.StartOfMonth();
                    var endOfMonth = now.EndOfMonth();
                    return p => p.ModificationTime < startOfMonth || p.ModificationTime > endOfMonth;
                case DateFilter.PastYear:
                    var startOfYear = now.StartOfYear();
                    var endOfYear = now.EndOfYear();
                    return p => p.ModificationTime < startOfYear || p.ModificationTime > endOfYear;
                case DateFilter.AnyTime:
                default:
                    return p =>
                    {
                        return false;
                    };
            }
        }

        private Predicate<NorlaVex.FileSystemScanner.FileEntry> GetSizeFilterPredicate(SizeFilter filter)
        {
            // True means outside the chosen range. The sizes are 1048576 = 1 MiB, 10485760 = 10
            // MiB and 104857600 = 100 MiB, compared with AllocatedSize. Boundaries count as
            // inside, so an entry of exactly 1048576 bytes passes both Below1MB and Above1MB.
            switch (filter)
            {
                case SizeFilter.Below1MB:
                    return p => p.AllocatedSize > 1048576L;
                case SizeFilter.Above1MB:
                    return p => p.AllocatedSize < 1048576L;
                case SizeFilter.Between1And10MB:
                    return p => p.AllocatedSize < 1048576L || p.AllocatedSize > 10485760L;
                case SizeFilter.Between10And100MB:
                    return p => p.AllocatedSize < 10485760L || p.AllocatedSize > 104857600L;
                case SizeFilter.Above100MB:
                    return p => p.AllocatedSize < 104857600L;
                case SizeFilter.AllSizes:
                default:
                    return p =>
                    {
                        return false;
                    };
            }
        }

        #region Notifier
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged<T>([CallerMemberName]string caller = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

        /// <summary>
        /// Returns false and raises nothing when the value is equal, so setters refilter only on a
        /// real change.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged<T>(propertyName);
            return true;
        }

        #endregion
    }
}
