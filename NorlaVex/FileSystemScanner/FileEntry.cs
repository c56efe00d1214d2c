using System;
using System.Collections.Generic;
using System.IO;
using NorlaVex.FileSystemScanner.NtfsOffsets;

namespace NorlaVex.FileSystemScanner
{
    /// <summary>
    /// One file or folder found by a scanner. It derives from the legacy zNTFS.MFTFile, which
    /// supplies Name, so older code can still cast entries to MFTFile. Public settable properties
    /// and the implicit parameterless constructor let MessagePack's contractless resolver store it.
    /// </summary>
    public class FileEntry : zNTFS.MFTFile
    {
        /// <summary>
        /// For NTFS the MFT record number with the sequence number in the top 16 bits.
        /// </summary>
        public ulong Id { get; set; }
        public ulong ParentId { get; set; }
        /// <summary>
        /// Folder holding the entry, such as "c:\" or "c:\Users\"; some sources leave off the
        /// trailing separator.
        /// </summary>
        public string Path { get; set; }
        public string FullPath => System.IO.Path.Combine(Path, Name);
        public long RealSize { get; set; }
        public long AllocatedSize { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime ModificationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public FileAttributes Attributes { get; set; }
        /// <summary>
        /// The NTFS record flags (see EntryType) or, from other scanners, a FileType value.
        /// </summary>
        public int FileType { get; set; }
        public ulong Usn { get; set; }
        public ulong Quota { get; set; }
    }

    /// <summary>
    /// An entry that also lists where its data lies on the volume; filled when
    /// NtfsScanner.ShouldParseDataRuns is set.
    /// </summary>
    public class FileEntryWithFragments : FileEntry
    {
        /// <summary>
        /// Bytes of all clusters in the data runs.
        /// </summary>
        public long RealSizeFragments { get; set; }
        /// <summary>
        /// Start cluster and length in bytes of each data run.
        /// </summary>
        public List<OffsetAndLength> Fragments { get; set; }
    }

    /// <summary>
    /// FileType values set by NtfsScanner: the flags of the MFT record header (1 in use, 2 directory).
    /// </summary>
    public static class EntryType
    {
        public const int Archive = 1;
        public const int Directory = 3;
    }

    /// <summary>
    /// FileType values set by the Win32 indexer and the file watcher.
    /// </summary>
    public static class FileType
    {
        public const int File = 1;
        public const int Directory = 2;
    }
}
