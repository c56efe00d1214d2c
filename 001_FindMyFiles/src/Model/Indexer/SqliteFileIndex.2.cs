using AbCommons.ViewModels;
using NorlaVex.FileSystemScanner;
using FindMyFiles.Annotations;
using FindMyFiles.Model.SQLite;
using OpenAbExtension.GUI.Performance;
using OpenAbExtension.Linq;
using OpenAbExtension.Performance;
using OpenAbExtension.Sys.DataStructure;
using OpenAbExtension;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace FindMyFiles.Model.Indexer
{
    /// <summary>
    /// File index backed by an SQLite repository. Defines attributes for searching, sorting on file list and
    /// provides necessary logic.
    /// </summary>
    public class SqliteFileIndex : IFileIndex, INotifyPropertyChanged
    {
        /// <summary>
        /// List to store all available files.
        /// </summary>
        protected LinkedHashList<FileEntry> CompleteFileList { get; set; } = new LinkedHashList<FileEntry>(new FileEntryEqualityComparer());

        /// <summary>
        /// Replacing a non-empty list triggers a memory reduction afterwards. Assigning the same
        /// list instance raises no change notification, because SetField compares lists by
        /// reference.
        /// </summary>
        public List<FileEntry> Files
        {
            get => _files;
            set
            {
                // Stays true when the previous list is null or empty, so no memory reduction runs.
                bool ic = true;
                if (_files != null && _files.Count > 0)
                {
                    ic = false;
                }
                SetField(ref _files, value);
                if (!ic)
                {
                    ImproveMemoryUsage.ReduceMemoryEx();
                }
            }
        }

        public List<FileEntry> MruFiles
        {
            get => _mruFiles;
            set => SetField(ref _mruFiles, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetField(ref _isBusy, value);
        }

        public bool IsIndexing
        {
            get => _isIndexing;
            set => SetField(ref _isIndexing, value);
        }

        // Locking objects
        private object _fileListLock = new object();

        // Backing fields
        private List<FileEntry> _files = new List<FileEntry>();

        private List<FileEntry> _mruFiles = new List<FileEntry>();
        private ISQLiteRepository _sqliteRepositry;
        private int _counter;
        private bool _isBusy;
        private bool _isIndexing;

        /// <summary>
        /// Constructor which initializes the most recent used list.
        /// </summary>
        public SqliteFileIndex(ISQLiteRepository sqliteRepository)
        {
            _sqliteRepositry = sqliteRepository;
            Files = new List<FileEntry>();
            MruFiles = new List<FileEntry>();
            IsBusy = false;
            IsIndexing = false;
        }

        /// <summary>
        /// The entry goes to the front of the in-memory list. It is written to the repository under
        /// the same lock, so Filter and Sort never run between the two updates.
        /// </summary>
        public void AddFile(FileEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            lock (_fileListLock)
            {
                CompleteFileList.AddFirst(entry);
                _sqliteRepositry.AddFileEntry(entry);
            }
        }

        public void RemoveFile(FileEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            lock (_fileListLock)
            {
                CompleteFileList.Remove(entry);
                _sqliteRepositry.DeleteFileEntry(entry);
            }
        }

        /// <summary>
        /// The lock is taken per item, so Filter and Sort can run between items during a long add.
        /// With isInit true, entries go to memory only and the repository write is skipped.
        /// </summary>
        public void AddFiles(List<FileEntry> entries, bool isInit = false)
        {
            if (entries == null)
            {
                return;
            }


            foreach (var item in entries)
            {
                lock (_fileListLock)
                {
                    CompleteFileList.Add(item);
                }
            }

            if (!isInit)
            {
                _sqliteRepositry.AddFileEntries(entries);
            }
        }


        /// <summary>
        /// Convert wildcard to regular expression
        /// </summary>
        /// <param name="pattern">Wildcard pattern</param>
        /// <returns>Regular expression pattern</returns>
        private string WildcardToRegex(string pattern)
        {
            // Example: "a*.txt" is escaped to "a\*\.txt" and becomes "\b(?>a.*\.txt)\b". The
            // atomic group gives up no characters once matched, and \b requires word boundaries at
            // both ends.
            return "\\b(?>"+Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".")+")\\b";
        }

        /// <summary>
        /// Prefix match on FullPath, so "D:\" removes every entry under that drive. Matches are
        /// collected first, because removing while enumerating would invalidate the enumerator.
        /// </summary>
        public void RemoveDrive(string driveName)
        {
            lock (_fileListLock)
            {
                var toRemove = new List<FileEntry>();

                foreach (var item in CompleteFileList)
                {
                    if (item.FullPath.StartsWith(driveName))
                    {
                        toRemove.Add(item);
                    }
                }

                lock (_fileListLock)
                {
                    for (int i = 0; i < toRemove.Count; i++)
                    {
                        CompleteFileList.Remove(toRemove[i]);
                    }
                }

                toRemove.Clear();
            }
        }

        /// <summary>
        /// Filter the complete file list for the search string and return the results
        /// </summary>
        /// <param name="searchString">File name substring for the filter</param>
        public void Filter(string searchString, CancellationToken cancel, Predicate<FileEntry> additionalFilter = null, bool setFiles = true)
        {
            if (additionalFilter == null)
            {
                additionalFilter = p => false;
            }

            lock (_fileListLock)
            {
                // Checked before IsBusy is set, so a call that is already cancelled leaves the
                // busy flag untouched.
                if (cancel.IsCancellationRequested)
                {
                    return;
                }

                bool isCanceled = false;
                try
                {
                    IsBusy = true;
                    cancel.ThrowIfCancellationRequested();

                    if (CompleteFileList == null)
                    {
                        return;
                    }

                    if (searchString.Contains("*") || searchString.Contains("?"))
                    {
                        Regex escapedWildcardString = new Regex(WildcardToRegex(searchString), RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        if (searchString.Contains("\\"))
                        {
                            Files = CompleteFileList.
                            Where(p => escapedWildcardString.IsMatch(p.FullPath)).ToList();
                        }
                        else
                        {
                            Files = CompleteFileList.
                            Where(p => escapedWildcardString.IsMatch(p.Name)).ToList();
                        }
                    }
                    else
                    {
                        // Lower-cased once here. The wildcard branch uses RegexOptions.IgnoreCase
                        // instead.
                        searchString = searchString.ToLowerInvariant();

                        if (searchString.Contains("\\"))
                        {
                            var foundFiles = CompleteFileList.
                            Where(p => p.FullPath.ToLowerInvariant().Contains(searchString)).ToList();

                            if (setFiles)
                            {
                                IsBusy = false;
                            }

                            Files = foundFiles;
                        }
                        else
                        {
                            // Every space-separated term must occur in the name, so "rep 2020"
                            // matches "Report_2020.pdf". An empty search gives the single term "",
                            // which every name contains, so all non-excluded entries pass. The
                            // cancel check inside Where stops matching further entries.
                            var foundFiles = CompleteFileList.Where(p => !cancel.IsCancellationRequested && searchString.ToLowerInvariant().Split(' ').All(u => p.Name.ToLowerInvariant().Contains(u)) && !additionalFilter(p)).ToList(100000);

                            // Returning here keeps a partial result from replacing Files. The
                            // finally block still resets IsBusy.
                            if (cancel.IsCancellationRequested)
                            {
                                return;
                            }
                            if (setFiles)
                            {
                                IsBusy = false;
                                UIPerformance.UICatchUp();
                            }

                            Files = foundFiles;
                        }
                    }

                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }

                    // MruFiles only receives results from a filter that completed without
                    // cancellation.
                    MruFiles = Files;
                }
                catch (TaskCanceledException)
                {
                    isCanceled = true;
                }
                finally
                {
                    // With setFiles false, IsBusy is left unchanged here, as it is after a
                    // TaskCanceledException.
                    if (!isCanceled && setFiles)
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Queries the repository, not the in-memory list. A blank name returns an empty list
        /// without a query.
        /// </summary>
        public List<FileEntry> GetFileEntry(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return new List<FileEntry>();
            }

            return new List<FileEntry>(_sqliteRepositry.GetFileEntriesByNames(new List<string>() { fileName }));
        }

        public void Init(List<FileEntry> files)
        {
            Files = new List<FileEntry>();
            MruFiles = new List<FileEntry>();
        }

        /// <summary>
        /// Sort the file list with the defined conditions
        /// </summary>
        public void Sort(List<SortAttribute> sortingOrder, CancellationToken cancelToken)
        {
            lock (_fileListLock)
            {
                IsBusy = true;
                bool isCanceled = false;
                List<FileEntry> list = null;
                OrderedParallelQuery<FileEntry> sortedList = null;
                try
                {
                    for (int i = 0; i < sortingOrder.Count; i++)
                    {
                        if (!cancelToken.IsCancellationRequested)
                        {
                            // Each lambda needs its own copy of the index. The PLINQ query runs
                            // only after the loop ends, when a captured i would equal
                            // sortingOrder.Count.
                            int index = i;
                            if (i == 0)
                            {
                                if (sortingOrder[index].IsAscending == true)
                                {
                                    sortedList = Files.AsParallel().OrderBy(p => FileEntryAttribute(sortingOrder[index].AttributeName, p, cancelToken));
                                }
                                else
                                {
                                    sortedList = Files.AsParallel().OrderByDescending(p => FileEntryAttribute(sortingOrder[index].AttributeName, p, cancelToken));
                                }
                            }
                            else
                            {
                                if (sortingOrder[index].IsAscending == true)
                                {
                                    sortedList = sortedList.ThenBy(p => FileEntryAttribute(sortingOrder[index].AttributeName, p, cancelToken));
                                }
                                else
                                {
                                    sortedList = sortedList.ThenByDescending(p => FileEntryAttribute(sortingOrder[index].AttributeName, p, cancelToken));
                                }
                            }
                        }
                    }

                    // The deferred parallel sort runs here. A cancellation thrown from a key
                    // lookup surfaces here, either directly or wrapped in AggregateException. If
                    // sortingOrder is empty, sortedList stays null and Files is unchanged.
                    list = sortedList?.ToList();

                    // Files is replaced only after a complete, uncancelled sort.
                    if (sortingOrder.Count != 0 && !cancelToken.IsCancellationRequested && sortedList != null)
                    {
                        Files = list;
                    }
                }
                catch (OperationCanceledException)
                {
                    isCanceled = true;
                }
                catch (AggregateException)
                {
                    isCanceled = true;
                }
                finally
                {
                    if (!isCanceled)
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Get the attribute of the given file entry
        /// </summary>
        /// <param name="attribute">The attribute type</param>
        /// <param name="entry">The file entry from which we want to get the attribute</param>
        /// <returns>The attribute</returns>
        private object FileEntryAttribute(SortableAttributeEnum attribute, FileEntry entry, CancellationToken ct)
        {
            // Checking on every key lookup stops a running parallel sort soon after cancellation.
            ct.ThrowIfCancellationRequested();

            switch (attribute)
            {
                case SortableAttributeEnum.Name:
                    return entry.Name;

                case SortableAttributeEnum.Path:
                    return entry.Path;

                case SortableAttributeEnum.Modified:
                    return entry.ModificationTime;

                case SortableAttributeEnum.Size:
                    // Sorts by allocated size, not RealSize.
                    return entry.AllocatedSize;

                case SortableAttributeEnum.Extension:
                    return Path.GetExtension(entry.Name);

                default:
                    // An unknown attribute yields null for every entry, so that sort level does
                    // not change the order.
                    return null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged<T>([CallerMemberName] string caller = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

        /// <summary>
        /// Returns false and raises no event when the value equals the current one. For lists that
        /// means the same instance.
        /// </summary>
        protected bool SetField<T>(ref T field, T value,
            [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged<T>(propertyName);
            return true;
        }
    }
}
