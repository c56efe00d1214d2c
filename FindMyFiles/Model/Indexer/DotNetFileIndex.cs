/*
 * Keeps every known file in one hash-linked list and exposes a narrowed, sortable view of it for
 * data binding. Init loads that list and points both Files and MruFiles at one result list; it
 * sorts newest-modified first unless called with order false. AddFile, AddFiles and RemoveFile
 * change only the complete list. Filter rebuilds Files from the complete list by wildcard pattern,
 * path fragment or space-separated name words, then hands the same list reference to MruFiles, and
 * Sort reorders the current Files in parallel. Filter, Sort, GetFileEntry and the add and remove
 * methods share one lock, and IsBusy and IsIndexing raise PropertyChanged through SetField.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NorlaVex.FileSystemScanner;
using FindMyFiles.Model.Enums;
using OpenAbExtension.GUI.Performance;
using OpenAbExtension.Linq;
using OpenAbExtension.Performance;
using OpenAbExtension.Sys.DataStructure;

namespace FindMyFiles.Model.Indexer
{
    using System.Collections.Generic;

    using NorlaVex.FileSystemScanner;

    /// <summary>
    /// Better for Huge amounts of file entries.
    /// </summary>
    public partial class DotNetFileIndex : IFileIndex, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>The complete file list.</summary>
        protected LinkedHashList<FileEntry> CompleteFileList { get; set; } = new LinkedHashList<FileEntry>(new FileEntryEqualityComparer());

        /// <summary>The file list lock.</summary>
        private object _fileListLock = new object();

        /// <summary>The files.</summary>
        private List<FileEntry> _files = new List<FileEntry>();

        /// <summary>The mru files.</summary>
        private List<FileEntry> _mruFiles = new List<FileEntry>();

        /// <summary>Returns all indexable drive names based on the drive list retrieved from DriveInfo.GetDrives()</summary>
        /// <returns>A list of indexable drive names</returns>
        public static List<string> IndexableDrives
        {
            get
            {
                // A fresh list is built on every read, so the result reflects drive state at the
                // moment of the call, with names in the form C:\.
                var driveNames = new List<string>();
                foreach (var drive in System.IO.DriveInfo.GetDrives())
                {
                    // Only fixed, removable and network drives qualify; CD-ROM, RAM, unknown and
                    // no-root-directory drive types are skipped.
                    if (drive.DriveType == System.IO.DriveType.Fixed || drive.DriveType == System.IO.DriveType.Removable || drive.DriveType == System.IO.DriveType.Network)
                    {
                        // IsReady drops drives that exist but cannot be read at the moment, such
                        // as a removable slot with no media.
                        if (drive.IsReady)
                        {
                            driveNames.Add(drive.Name);
                        }
                    }
                }
                return driveNames;
            }
        }

        /// <summary>Gets or sets a value indicating whether this instance is busy.</summary>
        /// <value>True if this instance is busy, false if not.</value>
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

        /// <summary>Gets or sets a value indicating whether this instance is indexing.</summary>
        /// <value>True if this instance is indexing, false if not.</value>
        public bool IsIndexing
        {
            get
            {
                return this._isIndexing;
            }

            set
            {
                this.SetField(ref this._isIndexing, value);
                // Indexing drives the busy flag both ways: setting IsIndexing to false also clears
                // IsBusy, even if a Filter or Sort had set it.
                this.IsBusy = value;
            }
        }

        /// <summary>Occurs when a property value changes.</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>This gets called when [property changed].</summary>
        /// <typeparam name="T">Parameter.</typeparam>
        /// <param name="caller">The caller.</param>
        private void OnPropertyChanged<T>([System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            // The name comes from SetField's CallerMemberName, so a setter that goes through
            // SetField reports its own property name; with no subscribers nothing is raised.
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(caller));
        }

        /// <summary>The set field.</summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The new value.</param>
        /// <param name="propertyName">The property name.</param>
        /// <typeparam name="T">Parameter.</typeparam>
        /// <returns>The <see cref="bool"/>.</returns>
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Uses T's default comparer, which for the List properties is reference equality, so
            // assigning the same list instance again raises no event, while a new list with equal
            // contents does.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged<T>(propertyName);
            return true;
        }

        /// <summary>Gets or sets the files.</summary>
        /// <value>The files.</value>
        public List<FileEntry> Files
        {
            get
            {
                return this._files;
            }

            set
            {
                // The change event fires only when the reference differs, but the memory reduction
                // below runs on every assignment, including repeated ones.
                this.SetField(ref this._files, value);

                // So for each Filter / Sort call the memory is cleaned up because we don't need those copies on memory
                ImproveMemoryUsage.ReduceMemoryEx();
            }
        }

        /// <summary>Gets or sets the mru files.</summary>
        /// <value>The mru files.</value>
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

        /// <summary>Inits the specified files.</summary>
        /// <param name="files">The files.</param>
        public void Init(List<FileEntry> files, bool order)
        {
            // order true sorts newest-modified first through the one-argument overload; false
            // keeps the caller's order and builds the complete list on this thread.
            if (order)
            {
                this.Init(files);
                return;
            }

            // Files and, below, MruFiles both end up referencing the caller's list itself rather
            // than copies.
            this.Files = files;
            this.CompleteFileList = new LinkedHashList<FileEntry>(files, new FileEntryEqualityComparer(), false);

            // Reset data bindings
            this.MruFiles = files;
        }

        public void Init(List<FileEntry> files)
        {
            try
            {
                // OrderByDescending produces a new list, so the caller's list is not reordered; an
                // entry modified recently comes before one modified long ago.
                files = files.OrderByDescending(p => p.ModificationTime).ToList(NorlaVex.NtfsScanner.MinCapacity);
                // The hash list is built on a worker thread while Files and MruFiles raise their
                // change events here, so both overlap; each uses the same sorted list.
                var completeListTask = Task.Factory.StartNew(() =>
                {
                    return this.CompleteFileList = new LinkedHashList<FileEntry>(files, new FileEntryEqualityComparer(), false);
                });
                this.Files = files;
                this.MruFiles = files;
                // Waiting guarantees CompleteFileList has been replaced before Init returns, so a
                // following Filter searches the new entries; a failure inside the task surfaces
                // here as AggregateException.
                completeListTask.Wait();
            }
            catch (AggregateException e)
            {
                // After a logged failure, Files and MruFiles already hold the new list while
                // CompleteFileList may still hold the previous entries.
                MinoDor.AbstractApplication.Log.Error("Error during LinkedHashList generation.", e);
            }

            // So our Index is called in high mem usage more often if no indexing process is currently running
            ImproveMemoryUsage.ReduceMemoryEx();
        }

        /// <summary>The filter method will find all files by a given search string.</summary>
        /// <param name="searchString">The search string.</param>
        /// <param name="additionalFilter">Additional filter.</param>
        /// <param name="setFiles">Set collection.</param>
        public void Filter(string searchString, System.Threading.CancellationToken cancel, System.Predicate<FileEntry> additionalFilter = null, bool setFiles = true)
        {
            if (additionalFilter == null)
            {
                // A null predicate becomes one that excludes nothing; entries are dropped where it
                // returns true, in every kind of search.
                additionalFilter = p => false;
            }

            lock (this._fileListLock)
            {
                // A token already cancelled returns before IsBusy is touched; every later return
                // inside the try still passes through the finally block.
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
                        // Files stays unchanged here; the finally block still clears IsBusy.
                        return;
                    }

                    // Wildcards
                    if (searchString.Contains("*") || searchString.Contains("?"))
                    {
                        // The wildcard becomes a case-insensitive regex, e.g. *.txt turns into
                        // \b(?>.*\.txt)\b; the match is unanchored, so notes.txt.bak also matches
                        // because a word boundary follows the t.
                        var regex = new System.Text.RegularExpressions.Regex(this.WildcardToRegex(searchString), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                        // A backslash in the pattern switches matching from the file name to the
                        // full path.
                        if (searchString.Contains("\\"))
                        {
                            this.Files = this.CompleteFileList.Where(p => regex.IsMatch(p.FullPath) && !additionalFilter(p)).ToList();
                        }
                        else
                        {
                            this.Files = this.CompleteFileList.Where(p => regex.IsMatch(p.Name) && !additionalFilter(p)).ToList();
                        }
                    }
                    else
                    {
                        // Lowercasing the search here and each name or path below makes both plain
                        // searches case-insensitive.
                        searchString = searchString.ToLowerInvariant();

                        // Folder search
                        if (searchString.Contains(@"\"))
                        {
                            // Substring match on the lowercased full path, e.g. \docs\ finds every
                            // entry whose path contains that folder segment.
                            var query = this.CompleteFileList.Where(p => p.FullPath.ToLowerInvariant().Contains(searchString) && !additionalFilter(p)).ToList();

                            // setFiles only decides whether IsBusy is cleared before the
                            // assignment; Files is assigned either way, and the finally block
                            // clears IsBusy afterwards.
                            if (setFiles)
                            {
                                this.IsBusy = false;
                            }
                            
                            this.Files = query;
                        }
                        else
                        {
                            // With a filebased search the output barely reaches 800 matches, but my NAS with ~12,5 mio files was a bit slow, so I do unnecessary tolower() calls.
                            var fileQuery = this.CompleteFileList.Where(p => !cancel.IsCancellationRequested && searchString.ToLowerInvariant().Split(' ').All(u => p.Name.ToLowerInvariant().Contains(u)) && !additionalFilter(p)).ToList(100000);
                            // The query above keeps an entry only when every space-separated word
                            // occurs in its lowercased name: rep final matches report_final.pdf
                            // but not report.pdf; a double space yields an empty word that every
                            // name contains, and an empty search matches every entry. Testing the
                            // token inside the predicate stops accepting entries once cancelled,
                            // and this check discards the partial list.
                            if (cancel.IsCancellationRequested)
                            {
                                return;
                            }

                            // When setFiles is true, busy is cleared and the UI gets a chance to
                            // run before Files raises its change.
                            if (setFiles)
                            {
                                this.IsBusy = false;

                                // Give UI chance to catch up
                                UIPerformance.UICatchUp();
                            }
                            this.Files = fileQuery;
                        }
                    }


                    // A cancel arriving after Files was assigned leaves MruFiles on its previous
                    // list.
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }

                    // MruFiles receives the same instance as Files, not a copy, so a later Sort
                    // that replaces Files leaves MruFiles on this unsorted result.
                    this.MruFiles = this.Files;
                }
                catch (System.OperationCanceledException)
                {
                    // Marking the run as cancelled makes the finally block leave IsBusy set.
                    cancelled = true;
                }
                finally
                {
                    // IsBusy is cleared whenever the run was not cancelled.
                    if (!cancelled)
                    {
                        this.IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// A null entry is ignored; the entry goes into the complete list only, so Files and
        /// MruFiles show it after the next Filter.
        /// </summary>
        public void AddFile(FileEntry entry)
        {
            if (entry == null)
            {
                return;
            }
            
            lock (this._fileListLock)
            {
                this.CompleteFileList.AddFirst(entry);
            }
        }

        public void RemoveFile(FileEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            // Like AddFile, this changes only the complete list; Files keeps the entry until the
            // next Filter replaces it.
            lock (this._fileListLock)
            {
                this.CompleteFileList.Remove(entry);
            }
        }

        public void RemoveDrive(string driveName)
        {
            lock (this._fileListLock)
            {
                foreach (var entry in this.CompleteFileList.Where(p => p.FullPath.StartsWith(driveName)).ToList())
                {
                    this.CompleteFileList.Remove(entry);
                }
            }
        }

        public void AddFiles(List<FileEntry> entries, bool isInit = false)
        {
            if (entries == null)
            {
                return;
            }

            // The whole batch is added under one lock, so a Filter waits for the batch rather than
            // seeing part of it; isInit has no effect in this class.
            lock (this._fileListLock)
            {
                foreach (var entry in entries)
                {
                    this.CompleteFileList.Add(entry);
                }
            }
        }

        public List<FileEntry> GetFileEntry(string fileName)
        {
            List<FileEntry> entries = null;
            lock (this._fileListLock)
            {
                // Exact, case-sensitive comparison of Name, so readme.txt does not find
                // README.TXT; the result is null only when CompleteFileList is null, otherwise a
                // new, possibly empty list.
                entries = this.CompleteFileList?.Where(p => p.Name.Equals(fileName)).ToList();
            }

            return entries;
        }

        /// <summary>The wildcard to regex translator.</summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private string WildcardToRegex(string pattern)
        {
            // This replaces * as 0+ chars and ? as 1 char and \b as a word boundary
            var result = System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".");
            // Regex.Escape first turns * and ? into \* and \?, which the replacements turn into .*
            // and . while other characters stay escaped; e.g. a?c becomes \b(?>a.c)\b and matches
            // abc but not ac.
            return $"\\b(?>{result})\\b";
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
                                // The loop variable is copied because the key lambdas run later,
                                // inside ToList; capturing i itself would hand every key the final
                                // value of i, one past the last index.
                                var icounter = i;

                                // First sort statement
                                if (sortingOrder[icounter].IsAscending.GetValueOrDefault())
                                {
                                    // This sorts the current result list, not the complete list; a
                                    // null IsAscending counts as descending.
                                    sortedEnum = this.Files.AsParallel().OrderBy(p => this.FileEntryAttribute(sortingOrder[icounter].AttributeName, p, cancelToken));
                                }
                                else
                                {
                                    sortedEnum = this.Files.AsParallel().OrderByDescending(p => this.FileEntryAttribute(sortingOrder[icounter].AttributeName, p, cancelToken));
                                }
                            }
                            else
                            {
                                // Following
                                var icounter = i;
                                if (sortingOrder[icounter].IsAscending.GetValueOrDefault())
                                {
                                    // Each further attribute only breaks ties left by the earlier
                                    // ones, e.g. Extension then Name groups by extension and
                                    // orders names within each group.
                                    sortedEnum = sortedEnum.ThenBy(p => this.FileEntryAttribute(sortingOrder[icounter].AttributeName, p, cancelToken));
                                }
                                else
                                {
                                    sortedEnum = sortedEnum.ThenByDescending(p => this.FileEntryAttribute(sortingOrder[icounter].AttributeName, p, cancelToken));
                                }
                            }
                        }
                    }

                    // The parallel query runs here; a cancelled token makes FileEntryAttribute
                    // throw, which PLINQ may deliver as OperationCanceledException or
                    // AggregateException, both caught below. With no sort attributes sortedEnum
                    // stays null and Files is kept.
                    sortedList = sortedEnum?.ToList();
                    // Files is replaced only by a run that finished uncancelled; a cancel after
                    // ToList discards the sorted copy.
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
                    // After a cancel IsBusy stays true.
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
        private object FileEntryAttribute(SortableAttribute attribute, FileEntry entry, System.Threading.CancellationToken ct)
        {
            // Checking the token for each key lets a long parallel sort stop between elements.
            ct.ThrowIfCancellationRequested();
            // Keys are returned as object and compared by each key type's own ordering; Extension
            // includes the dot, e.g. .txt, and is empty for names without one.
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
                    // An unlisted attribute gives null for every entry, so that key ranks all
                    // entries as equal.
                    return null;
            }
        }

        /// <summary>The is busy property.</summary>
        private bool _isBusy;

        /// <summary>The is indexing property.</summary>
        private bool _isIndexing;


    }

    /// <summary>
    /// Class for filtering <seealso cref="FileEntry"/>
    /// </summary>
    public class FileEntryEqualityComparer : IEqualityComparer<FileEntry>
    {
        /// <summary>
        /// Returns true if both fileentries have the same full path.
        /// </summary>
        /// <param name="x">First</param>
        /// <param name="y">Second</param>
        /// <returns>Returns true if both fileentries have the same full path.</returns>
        public bool Equals(FileEntry x, FileEntry y)
        {
            // Ordinal, case-sensitive path comparison, so C:\A.txt and c:\a.txt count as different
            // entries; a null FullPath throws.
            return x.FullPath.Equals(y.FullPath);
        }

        /// <summary>
        /// Returns fullpaths hashcode.
        /// </summary>
        /// <param name="obj">Fileentry</param>
        /// <returns>Returns fullpaths hashcode.</returns>
        public int GetHashCode(FileEntry obj)
        {
            // Hashes the same FullPath that Equals compares, so entries equal by path always land
            // in the same bucket.
            return obj.FullPath.GetHashCode();
        }
    }
}
