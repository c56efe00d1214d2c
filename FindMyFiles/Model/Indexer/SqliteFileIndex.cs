/*
 * Runs the same in-memory search and sort over a complete file list as DotNetFileIndex, and
 * mirrors entry changes into an SQLite repository. AddFile and RemoveFile update the list and the
 * repository under one lock, and AddFiles writes its batch to the repository unless isInit is set.
 * GetFileEntry queries the repository instead of the in-memory list, while Filter, Sort and
 * RemoveDrive work only on CompleteFileList and Files. Init loads nothing and only resets Files
 * and MruFiles to empty lists, so the complete list is filled solely by AddFile and AddFiles.
 */
namespace FindMyFiles.Model.Indexer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;

    using NorlaVex.FileSystemScanner;

    using FindMyFiles.Model.Enums;
    using FindMyFiles.Model.SQLite;

    using OpenAbExtension.GUI.Performance;
    using OpenAbExtension.Linq;
    using OpenAbExtension.Performance;
    using OpenAbExtension.Sys.DataStructure;

    public class SqliteFileIndex : IFileIndex, System.ComponentModel.INotifyPropertyChanged
    {
        private ISQLiteRepository _sqliteRepository;

        /// <summary>
        /// Holds every entry, with FullPath as the equality and hash key through
        /// FileEntryEqualityComparer; Filter searches it and its results go to Files.
        /// </summary>
        protected LinkedHashList<FileEntry> CompleteFileList { get; set; } = new LinkedHashList<FileEntry>(new FileEntryEqualityComparer());

        private object _fileListLock = new object();

        private List<FileEntry> _files = new List<FileEntry>();

        private List<FileEntry> _mruFiles = new List<FileEntry>();

        private int _counter;

        public List<FileEntry> Files
        {
            get
            {
                return this._files;
            }

            set
            {
                // Memory is reduced only when a non-empty list is replaced, so the first empty
                // assignments skip it; replacing a 500-entry result triggers it, replacing an
                // empty one does not, even when SetField reports no change.
                var emptyFiles = true;
                if (this._files != null && this._files.Count > 0)
                {
                    emptyFiles = false;
                }

                this.SetField(ref this._files, value);

                if(!emptyFiles)
                {
                    // So for each Filter / Sort call the memory is cleaned up because we don't need those copies on memory
                    ImproveMemoryUsage.ReduceMemoryEx();
                }
            }
        }

        public List<FileEntry> MruFiles
        {
            get
            {
                return this._mruFiles;
            }

            set
            {
                this.SetField(ref this._mruFiles, value);
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }
            set
            {
                this.SetField(ref this._isBusy, value);
            }
        }

        /// <summary>The is indexing property.</summary>
        private bool _isIndexing;

        public bool IsIndexing
        {
            get
            {
                return this._isIndexing;
            }
            set
            {
                // Unlike DotNetFileIndex, setting IsIndexing does not touch IsBusy.
                this.SetField(ref this._isIndexing, value);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both lists go through SetField as new references, while IsBusy and IsIndexing are
        /// already false so their setters return without notifying.
        /// </summary>
        public SqliteFileIndex(ISQLiteRepository sqliteRepository)
        {
            this._sqliteRepository = sqliteRepository;
            this.Files = new List<FileEntry>();
            this.MruFiles = new List<FileEntry>();
            this.IsBusy = false;
            this.IsIndexing = false;

        }

        public void AddFile(FileEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            // The list change and the repository write share the lock, so a Filter cannot run
            // between them; if the repository call throws, the entry is already in the list.
            lock (this._fileListLock)
            {
                this.CompleteFileList.AddFirst(entry);
                this._sqliteRepository.AddFileEntry(entry);
            }
        }

        public void RemoveFile(FileEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            lock (this._fileListLock)
            {
                // Removed from memory first, then from the repository under the same lock; Files
                // keeps the entry until the next Filter.
                this.CompleteFileList.Remove(entry);
                this._sqliteRepository.DeleteFileEntry(entry);
            }
        }

        public void AddFiles(List<FileEntry> entries, bool isInit = false)
        {
            if (entries == null)
            {
                return;
            }

            // Each entry takes the lock on its own, so a Filter can run between entries and see
            // part of the batch.
            foreach (var e in entries)
            {
                lock (this._fileListLock)
                {
                    this.CompleteFileList.Add(e);
                }
            }

            // isInit true adds to memory only; otherwise the whole batch goes to the repository
            // after the list update, outside the lock.
            if(!isInit)
            {
                this._sqliteRepository.AddFileEntries(entries);
            }
        }

        /// <summary>The wildcard to regex.</summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private string WildcardToRegex(string pattern)
        {
            // This replaces * as 0+ chars and ? as 1 char and \b as a word boundary
            var result = Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".");
            // Same translation as in DotNetFileIndex, e.g. ?.log becomes \b(?>.\.log)\b and
            // matches a.log.
            return $"\\b(?>{result})\\b";
        }

        public void RemoveDrive(string driveName)
        {
            lock (this._fileListLock)
            {
                var entriesToRemove = new List<FileEntry>();
                // Entries are collected first and removed afterwards, so the list is not changed
                // while it is being enumerated.
                foreach (var entry in this.CompleteFileList)
                {
                    // StartsWith here is case-sensitive and culture-sensitive: with D:\ it removes
                    // D:\docs\a.txt but not d:\docs\a.txt; the repository keeps all these rows.
                    if (entry.FullPath.StartsWith(driveName))
                    {
                        entriesToRemove.Add(entry);
                    }
                    
                }

                // The lock is already held, and C# locks are reentrant, so this inner lock is
                // taken at once.
                lock (this._fileListLock)
                {
                    // Files and MruFiles may still list removed entries until the next Filter.
                    for (int i = 0; i < entriesToRemove.Count; i++)
                    {
                        this.CompleteFileList.Remove(entriesToRemove[i]);
                    }
                }

                entriesToRemove.Clear();
            }
        }

        public void Filter(string searchString, System.Threading.CancellationToken cancel, System.Predicate<FileEntry> additionalFilter = null,
            bool setFiles = true)
        {
            // The extra predicate drops entries where it returns true, in every kind of search.
            if (additionalFilter == null)
            {
                additionalFilter = p => false;
            }

            lock (this._fileListLock)
            {
                if (cancel.IsCancellationRequested)
                {
                    return;
                }

                var cancelled = false;
                try
                {
                    // First the internal switch, then the external one.
                    this.IsBusy = true;
                    cancel.ThrowIfCancellationRequested();

                    // This happens while indexing when the user searches
                    if (this.CompleteFileList == null)
                    {
                        return;
                    }

                    // Wildcards
                    if (searchString.Contains("*") || searchString.Contains("?"))
                    {
                        // Wildcard search is case-insensitive and tests the full path when the
                        // pattern has a backslash, otherwise only the name.
                        var regex = new Regex(
                            this.WildcardToRegex(searchString),
                            RegexOptions.IgnoreCase | RegexOptions.Compiled);

                        if (searchString.Contains("\\"))
                        {
                            this.Files = this.CompleteFileList
                                .Where(p => regex.IsMatch(p.FullPath) && !additionalFilter(p)).ToList();
                        }
                        else
                        {
                            this.Files = this.CompleteFileList.Where( p => regex.IsMatch(p.Name) && !additionalFilter(p)).ToList();
                        }
                    }
                    else
                    {
                        // Lowercasing the search and each candidate makes both plain searches
                        // case-insensitive.
                        searchString = searchString.ToLowerInvariant();
                        // Folder search
                        if (searchString.Contains(@"\"))
                        {
                            var query = this.CompleteFileList.Where(p => p.FullPath.ToLowerInvariant().Contains(searchString) && !additionalFilter(p)).ToList();

                            if (setFiles)
                            {
                                this.IsBusy = false;
                            }

                            this.Files = query;
                        }
                        else
                        {
                            // With a filebased search the output barely reaches 800 matches, but my NAS with ~12,5 mio files was a bit slow, so I do unnecessary tolower() calls.
                            var fileQuery = this.CompleteFileList.Where(
                                p =>
                                    !cancel.IsCancellationRequested
                                    && searchString.ToLowerInvariant().Split(' ').All(u => p.Name.ToLowerInvariant().Contains(u)) && !additionalFilter(p)).ToList(100000);
                            // The query above keeps entries whose lowercased name contains every
                            // space-separated word, e.g. rep final matches report_final.pdf; an
                            // empty search matches every entry, and a cancelled run returns here
                            // without assigning Files.
                            if (cancel.IsCancellationRequested)
                            {
                                return;
                            }

                            if (setFiles)
                            {
                                this.IsBusy = false;

                                // Give UI chance to catch up
                                UIPerformance.UICatchUp();
                            }

                            this.Files = fileQuery;
                        }
                    }

                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }

                    // MruFiles gets the same instance as Files, so a later Sort that replaces
                    // Files leaves MruFiles unsorted.
                    this.MruFiles = this.Files;
                }
                catch (System.OperationCanceledException)
                {
                    cancelled = true;
                }
                finally
                {
                    // IsBusy stays true after a cancel or when setFiles is false.
                    if (!cancelled && setFiles)
                    {
                        this.IsBusy = false;
                    }
                }
            }
        }

        public List<FileEntry> GetFileEntry(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return new List<FileEntry>();
            // Names are looked up in the repository, not in CompleteFileList, so an entry kept
            // only in memory is found only if the repository also has it; a blank or whitespace
            // name returns an empty list without querying.
            return new List<FileEntry>(this._sqliteRepository.GetFileEntriesByNames(new List<string> { fileName }));
        }

        public void Init(List<FileEntry> files)
        {
            // The files argument is ignored; only Files and MruFiles are reset to separate empty
            // lists, and CompleteFileList keeps its entries.
            this.Files = new List<FileEntry>();
            this.MruFiles =  new List<FileEntry>();
        }

        /// <summary>Sorts all results.</summary>
        /// <param name="sortingOrder">The sorting Order.</param>
        /// <param name="cancelToken">The cancelToken.</param>
        public void Sort(List<SortAttribute> sortingOrder, System.Threading.CancellationToken cancelToken)
        {
            lock (this._fileListLock)
            {

                // IsBusy is raised before sorting and cleared in finally only if the run was not
                // cancelled.
                this.IsBusy = true;
                var cancelled = false;

                List<FileEntry> sortedList = null;
                OrderedParallelQuery<FileEntry> sortedEnum = null;
                try
                {
                    // Multisort
                    for (int i = 0; i < sortingOrder.Count; i++)
                    {
                        if (!cancelToken.IsCancellationRequested)
                        {
                            if (i == 0)
                            {
                                // Copying i matters because the key lambdas run later inside
                                // ToList, when i already equals the attribute count.
                                var icounter = i;

                                // First sort statement
                                if (sortingOrder[icounter].IsAscending.GetValueOrDefault())
                                {
                                    // Sorts the current Files, not the complete list; a null
                                    // IsAscending counts as descending.
                                    sortedEnum = this.Files.AsParallel().OrderBy(
                                        p => this.FileEntryAttribute(sortingOrder[icounter].AttributeName, p, cancelToken));
                                }
                                else
                                {
                                    sortedEnum = this.Files.AsParallel().OrderByDescending(
                                        p => this.FileEntryAttribute(sortingOrder[icounter].AttributeName, p, cancelToken));
                                }
                            }
                            else
                            {
                                // Following
                                var icounter = i;
                                if (sortingOrder[icounter].IsAscending.GetValueOrDefault())
                                {
                                    // Later attributes only break ties left by earlier ones.
                                    sortedEnum = sortedEnum.ThenBy(
                                        p => this.FileEntryAttribute(sortingOrder[icounter].AttributeName, p, cancelToken));
                                }
                                else
                                {
                                    sortedEnum = sortedEnum.ThenByDescending(
                                        p => this.FileEntryAttribute(sortingOrder[icounter].AttributeName, p, cancelToken));
                                }
                            }
                        }
                    }

                    // The parallel sort runs here; a cancelled token throws from
                    // FileEntryAttribute, surfacing as OperationCanceledException or
                    // AggregateException, both caught below. No attributes leave sortedEnum null
                    // and Files unchanged.
                    sortedList = sortedEnum?.ToList();
                    // A cancel after ToList discards the sorted copy and keeps the previous Files.
                    if (sortingOrder.Count > 0 && !cancelToken.IsCancellationRequested && sortedEnum != null)
                    {
                        this.Files = sortedList;
                    }
                }
                catch (OperationCanceledException)
                {
                    cancelled = true;
                }
                catch (AggregateException)
                {
                    cancelled = true;
                }
                finally
                {
                    if (!cancelled)
                    {
                        this.IsBusy = false;
                    }
                }
            }
        }

        /// <summary>The get attribute for file entry.</summary>
        /// <param name="attribute">The sortable attribute.</param>
        /// <param name="entry">The file entry.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <exception cref="OperationCanceledException">The Operation was canceled by user.</exception>
        /// <returns>The <see cref="object"/>.</returns>
        private object FileEntryAttribute(SortableAttribute attribute, FileEntry entry, CancellationToken ct)
        {
            // Checking the token for every key lets a long sort stop between elements.
            ct.ThrowIfCancellationRequested();
            switch (attribute)
            {
                case SortableAttribute.Name:
                    return entry.Name;
                case SortableAttribute.Path:
                    return entry.Path;
                case SortableAttribute.Modified:
                    return entry.ModificationTime;
                case SortableAttribute.Size:
                    return entry.AllocatedSize;
                case SortableAttribute.Extension:
                    return System.IO.Path.GetExtension(entry.Name);
                default:
                    // An unlisted attribute ranks all entries as equal.
                    return null;
            }
        }

        private void OnPropertyChanged<T>([System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(caller));
        }

        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // For list properties this is reference equality, so reassigning the same instance
            // raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged<T>(propertyName);
            return true;
        }
    }
}
