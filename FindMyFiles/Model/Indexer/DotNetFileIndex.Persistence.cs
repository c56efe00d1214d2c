/*
 * Saves the complete file list to a series of numbered cache files and loads it back, with several
 * pairs of save and load methods that use different MessagePack layouts and compression. Every
 * save first deletes the old cache files, then splits CompleteFileList into batches and writes
 * batch n to the cache path with n appended. Every loader reads files 0, 1, 2 and so on, and stops
 * at the first index that has no file. A loader must match the layout its save method wrote: a
 * list per file, one entry after another, or LZ4-compressed entries. All of them run under
 * _fileListLock.
 */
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
using FileSystemScanner = NorlaVex.FileSystemScanner;
using MessagePack;
using MessagePack.Resolvers;
using OpenAbExtension;
using OpenAbExtension.Linq;
using LZ4;
using System.IO.Compression;

namespace FindMyFiles.Model.Indexer
{
    public partial class DotNetFileIndex : IFileIndex, INotifyPropertyChanged
    {
        /// <summary>
        /// This is the base path for the cache files, not a file of its own; "_fileCache + 0" gives
        /// "c:\Temp\fmf.idx0", the first batch file.
        /// </summary>
        private const string _fileCache = "c:\\Temp\\fmf.idx";

        /// <summary>
        /// This uses the per-entry layout, so only LoadFileListIE, which LoadFileList uses, can
        /// read what it writes.
        /// </summary>
        public void SaveFileList()
        {
            SaveFileListIE();
        }

        public void LoadFileList()
        {
            IsIndexing = true;

            // ToList reads every cache file before Init runs, so the iterator finishes and
            // releases its lock and file handles first.
            Init(LoadFileListIE().ToList(), false);

            IsIndexing = false;
        }

        /// <summary>
        /// Each file holds one MessagePack array of up to 100,000 entries, so LoadFileListDirect or
        /// LoadFileListThroughMemStream reads it, and the per-entry loaders do not.
        /// </summary>
        public void SaveFileListWithMemStream()
        {
            lock (_fileListLock)
            {
                DeleteFileList();

                var count = 0;

                var chunks = CompleteFileList.Batch(100000);

                foreach (var chunk in chunks)
                {
                    using (var stream = new MemoryStream())
                    {
                        MessagePackSerializer.Serialize(stream, chunk.ToList());
                        // The position is reset to the start of the buffer; otherwise CopyTo would
                        // start at the end and write an empty file.
                        stream.Position = 0;


                        // FileMode.Create truncates any file already at this index.
                        using (var fileStream = new FileStream(_fileCache + count, FileMode.Create))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// This writes the same list layout as SaveFileListWithMemStream, but gzip-compressed and
        /// in batches of 300,000.
        /// </summary>
        public void SaveFileListGzip()
        {
            lock (_fileListLock)
            {
                DeleteFileList();

                var count = 0;

                var chunks = CompleteFileList.Batch(300000);

                foreach (var chunk in chunks)
                {
                    using (var stream = new MemoryStream())
                    {
                        // The gzip stream is closed first, so its last block and footer are in
                        // the buffer before it is copied to the file.
                        using (var zipStream = new GZipStream(stream, CompressionLevel.Fastest, true))
                        {
                            MessagePackSerializer.Serialize(zipStream, chunk.ToList());
                        }

                        using (var fileStream = new FileStream(_fileCache + count, FileMode.Create))
                        {
                            stream.Position = 0;
                            stream.CopyTo(fileStream);
                        }
                    }
                    count++;
                }
            }

        }

        /// <summary>
        /// Because this is an iterator, the lock is taken when enumeration starts and held across
        /// each yield until the enumeration ends or is disposed.
        /// </summary>
        internal IEnumerable<FileSystemScanner.FileEntry> LoadFileListIE()
        {
            lock (_fileListLock)
            {
                // This sets a process-wide default, so later MessagePack calls that name no
                // resolver also use the contractless resolver, which serializes FileEntry members
                // without attributes.
                MessagePackSerializer.SetDefaultResolver(ContractlessStandardResolver.Instance);

                var count = 0;

                while (File.Exists(_fileCache + count))
                {


                    using (FileStream fileStream = new FileStream(_fileCache + count, FileMode.Open))
                    {

                        fileStream.Position = 0;
                        // A file is a plain run of serialized entries with no count, so the loop
                        // reads until the position reaches the file's length.
                        while (fileStream.Position < fileStream.Length)
                        {
                            // The true argument makes each call read exactly one object, so the
                            // position lands on the start of the next entry.
                            yield return MessagePackSerializer.Deserialize<FileSystemScanner.FileEntry>(fileStream, true);
                        }

                    }

                    count++;
                }
            }
        }

        /// <summary>
        /// Only consecutive indexes from 0 are deleted. This matters because the loaders stop at
        /// the first gap: if an old save left files 0 to 2 and a new save wrote only file 0, a
        /// stale file 1 would be read back.
        /// </summary>
        private void DeleteFileList()
        {
            for (int i = 0; File.Exists(_fileCache + i); i++)
            {
                File.Delete(_fileCache + i);
            }
        }

        /// <summary>
        /// This reads files from SaveFileListIELz4. Each file is read whole into memory and
        /// decompressed fully into a byte array, and then its entries are yielded one at a time.
        /// </summary>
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

                            using (var lz4Stream = new LZ4Stream(memStream, LZ4StreamMode.Decompress, LZ4StreamFlags.None, 1024 * 1024))
                            {
                                using (var ms = new MemoryStream())
                                {
                                    lz4Stream.CopyTo(ms);
                                    byteArray = ms.ToArray();

                                    ms.Position = 0;



                                    using (var stream = new MemoryStream(byteArray))
                                    {
                                        // The decompressed bytes are a run of entries with no
                                        // count, as in LoadFileListIE, so reading continues until
                                        // the buffer is used up.
                                        while (stream.Position < stream.Length)
                                        {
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

        /// <summary>
        /// Entries are written one after another straight into the file stream, 200,000 per file,
        /// with no enclosing array; this is the layout LoadFileListIE expects.
        /// </summary>
        public void SaveFileListIE()
        {
            lock (_fileListLock)
            {
                DeleteFileList();

                var count = 0;
                // The resolver is set before writing, so the bytes match what LoadFileListIE reads
                // with the same resolver.
                MessagePackSerializer.SetDefaultResolver(ContractlessStandardResolver.Instance);


                var chunks = CompleteFileList.Batch(200000);
                foreach (var chunk in chunks)
                {
                    using (var fileStream = new FileStream(_fileCache + count, FileMode.Create))
                    {
                        foreach (var entry in chunk)
                        {
                            MessagePackSerializer.Serialize(fileStream, entry);
                        }
                    }
                    count++;
                }

            }
        }

        /// <summary>
        /// This writes the per-entry layout through LZ4 into a memory buffer, which is then copied
        /// to the file; only LoadFileListIELz4 decodes it.
        /// </summary>
        public void SaveFileListIELz4()
        {
            lock (_fileListLock)
            {
                DeleteFileList();

                var count = 0;

                var chunks = CompleteFileList.Batch(200000);

                foreach (var chunk in chunks)
                {
                    using (var fileStream = new FileStream(_fileCache + count, FileMode.Create))
                    {
                        using (var memStream = new MemoryStream())
                        {
                            // Closing the LZ4 stream writes its last block; the isolated inner stream
                            // stays open to be copied afterwards.
                            using (var lz4Stream = new LZ4Stream(memStream, LZ4StreamMode.Compress, LZ4StreamFlags.IsolateInnerStream, 1024 * 1024))
                            {
                                foreach (var entry in chunk)
                                {
                                    MessagePackSerializer.Serialize(lz4Stream, entry);
                                }
                            }

                            // After the LZ4 stream closes, the buffer position is at its end, so
                            // it is rewound before the copy.
                            memStream.Position = 0;

                            memStream.CopyTo(fileStream);
                        }
                    }
                    count++;
                }
            }

        }

        /// <summary>
        /// This writes the same per-entry layout as SaveFileListIE, but collects each batch in
        /// memory and writes it to the file in one copy.
        /// </summary>
        public void SaveFileListIEMemory()
        {
            lock (_fileListLock)
            {
                DeleteFileList();

                var count = 0;

                var chunks = CompleteFileList.Batch(200000);

                foreach (var chunk in chunks)
                {
                    using (var fileStream = new FileStream(_fileCache + count, FileMode.Create))
                    {
                        using (var memStream = new MemoryStream())
                        {
                            foreach (var entry in chunk)
                            {
                                MessagePackSerializer.Serialize(memStream, entry);
                            }

                            memStream.Position = 0;

                            memStream.CopyTo(fileStream);
                        }
                    }


                    count++;
                }
            }
        }

        /// <summary>
        /// Each batch is serialized as one list straight into the file, which is the layout
        /// LoadFileListDirect and LoadFileListThroughMemStream read.
        /// </summary>
        public void SaveFileListDirect()
        {
            lock (_fileListLock)
            {
                DeleteFileList();

                var count = 0;

                var chunks = CompleteFileList.Batch(300000);

                foreach (var chunk in chunks)
                {
                    using (var fileStream = new FileStream(_fileCache + count, FileMode.Create))
                    {
                        MessagePackSerializer.Serialize(fileStream, chunk.ToList());
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// All files are deserialized as lists and appended in index order, so the result keeps the
        /// saved order; with no cache files it returns an empty list.
        /// </summary>
        public List<FileSystemScanner.FileEntry> LoadFileListDirect()
        {
            lock (_fileListLock)
            {
                var entries = new List<FileSystemScanner.FileEntry>();

                var count = 0;

                while (File.Exists(_fileCache + count))
                {
                    using (FileStream fileStream = new FileStream(_fileCache + count, FileMode.Open))
                    {
                        // This reads one whole list per file, so it cannot read files written by
                        // the per-entry savers.
                        entries.AddRange(MessagePackSerializer.Deserialize<List<FileSystemScanner.FileEntry>>(fileStream));
                    }
                    count++;
                }

                return entries;
            }
        }

        /// <summary>
        /// This reads the same list layout as LoadFileListDirect, but copies each file into memory
        /// before deserializing it.
        /// </summary>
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
                            entries.AddRange(MessagePackSerializer.Deserialize<List<FileSystemScanner.FileEntry>>(memStream));
                        }
                    }
                    count++;
                }

                return entries;
            }


        }

        /// <summary>
        /// Only index 0 is checked, because every save numbers from 0 and every loader begins
        /// there.
        /// </summary>
        public bool DoesFileListExists()
        {
            return File.Exists(_fileCache + 0);
        }
    }
}
