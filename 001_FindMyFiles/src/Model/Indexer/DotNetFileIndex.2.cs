using System;
using NorlaVex.FileSystemScanner;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MinoDor;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using OpenAbExtension.Sys.DataStructure;
using OpenAbExtension.GUI.Performance;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NorlaVex;
using MessagePack;
using MessagePack.Resolvers;
using OpenAbExtension;
using OpenAbExtension.Linq;
using LZ4;
using OpenAbExtension.Performance;
using System.IO.Compression;

namespace FindMyFiles.Model.Indexer
{
    /// <summary>
    /// CompleteFileList holds the full index, Files the current filtered or sorted view, and
    /// MruFiles the last completed search. Filter, Sort, the add and remove methods and the cache
    /// methods run under _fileListLock.
    /// </summary>
    public class DotNetFileIndex : IFileIndex, INotifyPropertyChanged
    {
        private object _fileListLock = new object();
        private List<FileSystemScanner.FileEntry> _files = new List<FileSystemScanner.FileEntry>();
        private List<FileSystemScanner.FileEntry> _mruFiles = new List<FileSystemScanner.FileEntry>();

        protected LinkedHashList<FileSystemScanner.FileEntry> CompleteFileList { get; set; } = new LinkedHashList<FileSystemScanner.FileEntry>(new FileEntryEqualityComparer());

        public List<FileSystemScanner.FileEntry> GetFileEntry(string fileName)
        {
            List<FileSystemScanner.FileEntry> res = null;

            lock (_fileListLock)
            {
                // Exact, case-sensitive match on the name only. The result is null only when
                // CompleteFileList is null, and otherwise an empty list when nothing matches.
                res = CompleteFileList?.Where(p => p.Name.Equals(fileName)).ToList();
            }

            return res;
        }

        public static List<string> IndexableDrives
        {
            get
            {
                var drives = new List<string>();

                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType == DriveType.Fixed ||
                        drive.DriveType == DriveType.Removable)
                    {
                        // IsReady is tested first because reading DriveFormat on a drive that
                        // isn't ready throws an IOException.
                        if (drive.IsReady && drive.DriveFormat == "NTFS")
                        {
                            drives.Add(drive.Name);
                        }
                    }
                }

                return drives;
            }
        }

        private bool _isBusy = false;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetField(ref _isBusy, value);
        }

        private bool _isIndexing = false;

        public bool IsIndexing
        {
            get => _isIndexing;
            set
            {
                SetField(ref _isIndexing, value);
                // IsBusy follows IsIndexing in both directions.
                IsBusy = value;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged<T>([CallerMemberName] string caller = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // For list properties this is reference equality, so assigning the same list instance
            // raises no PropertyChanged.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged<T>(propertyName);
            return true;
        }

        private const string _fileCache = "c:\\Temp\\fmf.idx";

        public List<FileSystemScanner.FileEntry> Files
        {
            get { return _files; }
            set
            {
                SetField(ref _files, value);
                // Runs on every assignment, even when SetField found the value unchanged.
                ImproveMemoryUsage.ReduceMemoryEx();
            }
        }

        public List<FileSystemScanner.FileEntry> MruFiles
        {
            get { return _mruFiles; }
            set { SetField(ref _mruFiles, value); }
        }



        public void Init(List<FileSystemScanner.FileEntry> files, bool order)
        {
            if (order)
            {
                Init(files);
            }
            else
            {
                // All three are built from the same list instance, and Files and MruFiles hold the
                // very same reference.
                Files = files;
                CompleteFileList = new LinkedHashList<FileSystemScanner.FileEntry>(files, new FileEntryEqualityComparer(), false);
                MruFiles = files;
            }

        }

        public void Init(List<FileSystemScanner.FileEntry> files)
        {
            try
            {
                // Newest modification first. This is the order in which Files, MruFiles and
                // CompleteFileList all start.
                files = files.OrderByDescending(p => p.ModificationTime).ToList(NtfsScanner.MinCapacity);
                // CompleteFileList is built on a worker while Files and MruFiles are set. Wait
                // ensures it is assigned before Init returns. A failure there surfaces as an
                // AggregateException, which is logged while Files keeps the new list.
                var taskLinkedHashList = Task.Factory.StartNew(() => CompleteFileList = new LinkedHashList<FileSystemScanner.FileEntry>(files, new FileEntryEqualityComparer(), false));
                Files = files;
                MruFiles = files;
                taskLinkedHashList.Wait();
            }
            catch (AggregateException e)
            {
                AbstractApplication.Log.Error("Error during LinkedHashList generation.", e);
            }

            ImproveMemoryUsage.ReduceMemoryEx();
        }

        public void Filter(string searchString, CancellationToken cancel,
            Predicate<FileSystemScanner.FileEntry> additionalFilter = null, bool setFiles = true)
        {

            if (additionalFilter == null)
            {
                // An additionalFilter that returns true excludes an entry, and the default
                // excludes nothing. It is consulted only in the plain-name search below.
                additionalFilter = p => false;
            }

            lock (_fileListLock)
            {
                // Checked before IsBusy is touched, so an already cancelled call leaves the busy
                // state as it was.
                if (cancel.IsCancellationRequested)
                    return;

                var cancelledException = false;

                try
                {
                    IsBusy = true;

                    cancel.ThrowIfCancellationRequested();


                    if (CompleteFileList == null)
                    {
                        // The finally block still clears IsBusy for this early return when
                        // setFiles is true.
                        return;
                    }


                    if (searchString.Contains("*") || searchString.Contains("?"))
                    {

                        // Wildcard search is case-insensitive. A pattern containing a backslash is
                        // matched against FullPath, otherwise against Name.
                        var regex = new Regex(WildcardToRegex(searchString), RegexOptions.Compiled | RegexOptions.IgnoreCase);

                        if (searchString.Contains("\\"))
                        {
                            Files = CompleteFileList
                                .Where(p => regex.IsMatch(p.FullPath)).ToList();
                        }
                        else
                        {
                            Files = CompleteFileList
                                .Where(p => regex.IsMatch(p.Name)).ToList();

                        }
                    }
                    else
                    {


                        searchString = searchString.ToLowerInvariant();

                        if (searchString.Contains("\\"))
                        {
                            var files = CompleteFileList
                                .Where(p => p.FullPath.ToLowerInvariant().Contains(searchString)).ToList();

                            if (setFiles)
                            {
                                IsBusy = false;
                            }
                            Files = files;
                        }
                        else
                        {

                            // Every space-separated term must occur in the name,
                            // case-insensitively, so "rep pdf" matches "Report.pdf". Repeated
                            // spaces yield empty terms, which match anything. Once cancelled, the
                            // Where rejects all remaining entries and the result is discarded
                            // below.
                            var pages = CompleteFileList
                                .Where(p => !cancel.IsCancellationRequested && searchString.ToLowerInvariant().Split(' ')
                                                .All(u => p.Name.ToLowerInvariant().Contains(u)) &&
                                            !additionalFilter(p))
                                .ToList(100000);


                            if (cancel.IsCancellationRequested)
                                return;


                            // IsBusy is cleared before Files changes, so the UI can leave its busy
                            // state first.
                            if (setFiles)
                            {
                                IsBusy = false;
                                UIPerformance.UICatchUp();
                            }

                            Files = pages;

                        }

                    }

                    if (cancel.IsCancellationRequested)
                        return;

                    // MruFiles keeps the last completed result and is not updated by a cancelled
                    // search.
                    MruFiles = Files;

                }
                catch (TaskCanceledException)
                {
                    cancelledException = true;
                }
                finally
                {
                    if (!cancelledException)
                    {
                        if (setFiles)
                        {
                            IsBusy = false;
                        }

                    }
                }
            }
        }

        public void AddFile(FileSystemScanner.FileEntry entry)
        {
            if (entry == null)
                return;

            lock (_fileListLock)
            {
                // New entries go to the front through AddFirst, while AddFiles uses Add.
                CompleteFileList.AddFirst(entry);
            }
        }

        public void RemoveFile(FileSystemScanner.FileEntry entry)
        {
            if (entry == null)
                return;

            lock (_fileListLock)
            {
                CompleteFileList.Remove(entry);
            }
        }


        public void AddFiles(List<FileSystemScanner.FileEntry> entries)
        {
            if (entries == null)
                return;

            lock (_fileListLock)
            {
                foreach (var entry in entries)
                {
                    CompleteFileList.Add(entry);
                }
            }
        }


        /// <summary>
        /// Regex.Escape turns * and ? into \* and \?, which are then replaced, so "*.txt" becomes
        /// \b(?&gt;.*\.txt)\b. No ^ or $ is added, so the match may lie anywhere in the text
        /// between word boundaries.
        /// </summary>
        private string WildcardToRegex(string pattern)
        {
            return "\\b(?>" + Regex.Escape(pattern)
                                   .Replace(@"\*", ".*")
                                   .Replace(@"\?", ".") + ")\\b";
        }

        /// <summary>
        /// Sorts the current filtered Files, not CompleteFileList. The first attribute is the
        /// primary key and each later one only breaks ties. For example, [Extension ascending, Size
        /// descending] groups entries by extension, then lists the largest first within each group.
        /// </summary>
        public void Sort(List<SortAttribute> sortingOrder, CancellationToken cancelToken)
        {

            lock (_fileListLock)
            {
                IsBusy = true;
                bool cancelledException = false;
                List<FileSystemScanner.FileEntry> items = null;

                try
                {

                    OrderedParallelQuery<FileSystemScanner.FileEntry> orderedItems = null;

                    for (int i = 0; i < sortingOrder.Count; i++)
                    {
                        if (cancelToken.IsCancellationRequested)
                        {
                            continue;
                        }

                        if (i == 0)
                        {
                            // Copy the index into a local. The key lambdas run later, when ToList
                            // forces the sort, and capturing i itself would by then read
                            // sortingOrder.Count and index past the end.
                            int i1 = i;


                            if (sortingOrder[i1].IsAscending == true)
                            {

                                orderedItems = Files.AsParallel().OrderBy(p => FileEntryAttribute(sortingOrder[i1].AttributeName, p, cancelToken));
                            }
                            else
                            {

                                orderedItems = Files.AsParallel().OrderByDescending(p => FileEntryAttribute(sortingOrder[i1].AttributeName, p, cancelToken));
                            }
                        }
                        else
                        {

                            // Same per-iteration copy as above, because the ThenBy keys are also
                            // evaluated only when ToList runs.
                            int i1 = i;
                            if (sortingOrder[i1].IsAscending == true)
                            {
                                orderedItems = orderedItems.ThenBy(p => FileEntryAttribute(sortingOrder[i1].AttributeName, p, cancelToken));
                            }
                            else
                            {
                                orderedItems = orderedItems.ThenByDescending(p => FileEntryAttribute(sortingOrder[i1].AttributeName, p, cancelToken));
                            }
                        }
                    }

                    // ToList is where PLINQ actually sorts and calls FileEntryAttribute. A
                    // cancellation thrown there can arrive wrapped in an AggregateException, hence
                    // both catch blocks. With an empty sortingOrder, orderedItems stays null and
                    // Files is left as it was.
                    items = orderedItems?.ToList();

                    if (sortingOrder.Count != 0)
                    {
                        if (!cancelToken.IsCancellationRequested)
                        {
                            if (orderedItems != null)
                            {
                                Files = items;
                            }

                        }

                    }
                }
                catch (OperationCanceledException)
                {
                    cancelledException = true;
                }
                catch (AggregateException)
                {
                    cancelledException = true;
                }
                finally
                {
                    // On cancellation IsBusy is not reset here and stays true.
                    if (!cancelledException)
                    {
                        IsBusy = false;
                    }
                }
            }
        }



        /// <summary>
        /// Keys of one attribute always share one type, so the default comparer can order them.
        /// Extension gives an empty string for names without one. An unlisted attribute yields null
        /// for every entry and so leaves the order unchanged.
        /// </summary>
        private object FileEntryAttribute(SortableAttributeEnum attribute, FileSystemScanner.FileEntry entry, CancellationToken ct)
        {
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
                    return entry.AllocatedSize;
                case SortableAttributeEnum.Extension:
                    return Path.GetExtension(entry.Name);
            }

            return null;
        }

        public void SaveFileList()
        {
            SaveFileListIE();
        }

        public void LoadFileList()
        {
            IsIndexing = true;

            // ToList drains LoadFileListIE, releasing its lock before Init runs. Passing false
            // keeps the stored order instead of re-sorting by modification time.
            Init(LoadFileListIE().ToList(), false);

            IsIndexing = false;
        }

        public void SaveFileListWithMemStream()
        {
            lock (_fileListLock)
            {
                var count = 0;

                var chuncks = CompleteFileList.Batch(100000);

                foreach (var enumerable in chuncks)
                {
                    using (var stream = new MemoryStream())
                    {
                        // The whole chunk is written as one serialized list. That is the layout
                        // LoadFileListDirect and LoadFileListThroughMemStream read, not the
                        // per-entry layout of LoadFileListIE.
                        MessagePackSerializer.Serialize(stream, enumerable.ToList());
                        stream.Position = 0;


                        using (var fileStream2 = new FileStream(_fileCache + count, FileMode.Create))
                        {
                            stream.CopyTo(fileStream2);
                        }
                    }
                    count++;
                }
            }
        }

        public void SaveFileListGzip()
        {
            lock (_fileListLock)
            {
                var count = 0;

                var chuncks = CompleteFileList.Batch(300000);

                foreach (var enumerable in chuncks)
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var zipStream = new GZipStream(stream, CompressionLevel.Fastest))
                        {
                            MessagePackSerializer.Serialize(zipStream, enumerable.ToList());

                            using (var fileStream2 = new FileStream(_fileCache + count, FileMode.Create))
                            {
                                stream.Position = 0;
                                stream.CopyTo(fileStream2);
                            }
                        }
                    }
                    count++;
                }
            }

        }

        /// <summary>
        /// The lock is taken on the first MoveNext and held until the enumeration completes or the
        /// enumerator is disposed. Callers should consume it fully on one thread, as LoadFileList
        /// does with ToList.
        /// </summary>
        internal IEnumerable<FileSystemScanner.FileEntry> LoadFileListIE()
        {
            lock (_fileListLock)
            {
                // Same resolver as SaveFileListIE, so entries are read with the layout they were
                // written with.
                MessagePackSerializer.SetDefaultResolver(ContractlessStandardResolver.Instance);

                var count = 0;

                while (File.Exists(_fileCache + count))
                {


                    using (FileStream fileStream = new FileStream(_fileCache + count, FileMode.Open))
                    {

                        FileStream gs = fileStream;

                        gs.Position = 0;
                        while (gs.Position < gs.Length)
                        {
                            // Passing readStrict as true makes the call consume only the bytes of
                            // one entry, so Position lands on the start of the next one.
                            yield return MessagePackSerializer.Deserialize<FileSystemScanner.FileEntry>(gs, true);
                        }

                    }

                    count++;
                }
            }
        }

        private void DeleteFileList()
        {
            for (int i = 0; File.Exists(_fileCache + i); i++)
            {
                File.Delete(_fileCache + i);
            }
        }

        internal IEnumerable<FileSystemScanner.FileEntry> LoadFileListIELz4()
        {
            lock (_fileListLock)
            {
                var count = 0;

                while (File.Exists(_fileCache + count))
                {

                    byte[] byteArray;
                    using (var fileStream = new FileStream(_fileCache + count, FileMode.Open))
                    {
                        using (var memStream = new MemoryStream())
                        {
                            fileStream.CopyTo(memStream);
                            memStream.Position = 0;

                            using (var gs = new LZ4Stream(memStream, CompressionMode.Decompress, LZ4StreamFlags.None, 1024 * 1024))
                            {
                                using (var ms = new MemoryStream())
                                {
                                    gs.CopyTo(ms);
                                    byteArray = ms.ToArray();

                                    ms.Position = 0;



                                    using (var stream = new MemoryStream(byteArray))
                                    {
                                        while (stream.Position < stream.Length)
                                        {
                                            // The decompressed chunk is parsed entry by entry, the
                                            // layout SaveFileListIELz4 writes.
                                            yield return MessagePackSerializer.Deserialize<FileSystemScanner.FileEntry>(stream, true);
                                        }
                                    }

                                }
                            }
                        }
                    }



                    count++;
                }
            }
        }

        public void SaveFileListIE()
        {
            lock (_fileListLock)
            {
                // Chunk files are numbered from 0 and the loaders stop at the first missing
                // number, so old chunks are removed first. For example, saving 450,000 entries in
                // batches of 200,000 writes fmf.idx0 to fmf.idx2, and a leftover fmf.idx3 from a
                // larger earlier save would otherwise be read back as well.
                DeleteFileList();

                var count = 0;
                // This sets the process-wide default resolver, which also applies to every later
                // MessagePack call that relies on the default. LoadFileListIE sets the same one,
                // so the layout read matches the layout written.
                MessagePackSerializer.SetDefaultResolver(ContractlessStandardResolver.Instance);


                var chunks = CompleteFileList.Batch(200000);
                foreach (var chunk in chunks)
                {
                    using (var fileStream = new FileStream(_fileCache + count, FileMode.Create))
                    {
                        FileStream fs = fileStream;

                        foreach (var entry in chunk)
                        {
                            // Entries are written one after another with no list header, and
                            // LoadFileListIE reads this layout back entry by entry.
                            MessagePackSerializer.Serialize(fs, entry);
                        }
                    }
                    count++;
                }

            }
        }

        public void SaveFileListIELz4()
        {
            lock (_fileListLock)
            {
                DeleteFileList();

                var count = 0;

                var chuncks = CompleteFileList.Batch(200000);

                foreach (var chunk in chuncks)
                {
                    using (var fileStream = new FileStream(_fileCache + count, FileMode.Create))
                    {
                        using (var memStream = new MemoryStream())
                        {
                            using (var lz4Stream = new LZ4Stream(memStream, CompressionMode.Compress, LZ4StreamFlags.None, 1024 * 1024))
                            {
                                foreach (var entry in chunk)
                                {
                                    MessagePackSerializer.Serialize(lz4Stream, entry);
                                }

                                memStream.Position = 0;

                                memStream.CopyTo(fileStream);
                            }
                        }
                    }
                    count++;
                }
            }

        }

        public void SaveFileListIEMemory()
        {
            lock (_fileListLock)
            {
                var count = 0;

                var chuncks = CompleteFileList.Batch(200000);

                foreach (var chunk in chuncks)
                {
                    using (var fileStream = new FileStream(_fileCache + count, FileMode.Create))
                    {
                        using (var memStream = new MemoryStream())
                        {
                            MemoryStream ms = memStream;

                            foreach (var entry in chunk)
                            {
                                MessagePackSerializer.Serialize(ms, entry);
                            }

                            ms.Position = 0;

                            ms.CopyTo(fileStream);
                        }
                    }


                    count++;
                }
            }
        }

        public void SaveFileListDirect()
        {
            lock (_fileListLock)
            {
                var count = 0;

                var chuncks = CompleteFileList.Batch(300000);

                foreach (var enumerable in chuncks)
                {
                    using (var fileStream = new FileStream(_fileCache + count, FileMode.Create))
                    {
                        // One serialized list per chunk file, the layout LoadFileListDirect reads.
                        MessagePackSerializer.Serialize(fileStream, enumerable.ToList());
                    }
                    count++;
                }
            }
        }

        public List<FileSystemScanner.FileEntry> LoadFileListDirect()
        {
            lock (_fileListLock)
            {
                var entries = new List<FileSystemScanner.FileEntry>();

                var count = 0;

                while (File.Exists(_fileCache + count))
                {
                    using (FileStream fileStream2 = new FileStream(_fileCache + count, FileMode.Open))
                    {
                        FileStream fs2 = fileStream2;
                        entries.AddRange(MessagePackSerializer.Deserialize<List<FileSystemScanner.FileEntry>>(fs2));
                    }
                    count++;
                }

                return entries;
            }
        }

        public List<FileSystemScanner.FileEntry> LoadFileListThroughMemStream()
        {
            lock (_fileListLock)
            {
                var entries = new List<FileSystemScanner.FileEntry>();

                var count = 0;

                while (File.Exists(_fileCache + count))
                {
                    using (var fileStream = new FileStream(_fileCache + count, FileMode.Open))
                    {
                        using (var memStream = new MemoryStream())
                        {

                            fileStream.CopyTo(memStream);
                            memStream.Position = 0;
                            MemoryStream fs2 = memStream;
                            entries.AddRange(MessagePackSerializer.Deserialize<List<FileSystemScanner.FileEntry>>(fs2));
                        }
                    }
                    count++;
                }

                return entries;
            }


        }

        public bool DoesFileListExists()
        {
            // Only chunk 0 is checked, matching the loaders, which stop at the first missing
            // number.
            return File.Exists(_fileCache + 0);
        }
    }

    /// <summary>
    /// Two entries count as the same file when their FullPath strings are equal. The comparison is
    /// ordinal and case-sensitive, so paths differing only in case are different entries.
    /// </summary>
    public class FileEntryEqualityComparer : IEqualityComparer<FileSystemScanner.FileEntry>
    {
        public bool Equals(FileSystemScanner.FileEntry x, FileSystemScanner.FileEntry y)
        {
            return x.FullPath.Equals(y.FullPath);
        }

        public int GetHashCode(FileSystemScanner.FileEntry obj)
        {
            return obj.FullPath.GetHashCode();
        }
    }
}
