using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorlaVex.Converter;
using NorlaVex.FileSystemScanner;
using NtfsOffsets = NorlaVex.FileSystemScanner.NtfsOffsets;
using NorlaVex.Helper;
using NorlaVex.Reader;
using ZetaLongPaths;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace NorlaVex
{
    public class NtfsScanner : IDisposable, Interface.IDriveScanner
    {
        private TaskFactory _taskFactory = new TaskFactory();

        #region variables
        private long _off = 0;


        private long GetMftSectorFromBootSector(byte[] bootSector)
        {
            //the offset to the mft sector in the ntfs bootsector
            var mftOffset = ByteOrderConverter.LittleEndianToLong(bootSector, NtfsOffsets.BootSector.MftOffset, 0);
            var sectorsPerCluster = ByteOrderConverter.LittleEndianToLong(bootSector, NtfsOffsets.BootSector.SectorsPerCluster, 0);
            // The boot sector stores the MFT start as a cluster number. Multiplying by sectors per
            // cluster turns it into a sector, which is the unit DiskReader.Read takes here.
            return mftOffset * sectorsPerCluster;
        }

        public bool IsNtfs(string drive)
        {
            try
            {
                var driveInfo = new DriveInfo(drive);
                return driveInfo.IsReady && driveInfo.DriveFormat == "NTFS";
            }
            catch (Exception)
            {
                return false;
            }
        }

        private readonly IntPtr _attributePtr = Marshal.AllocHGlobal(24);

        private void AddFileAttributeInformationsToEntry(int offset, byte[] mftEntry, FileEntry entry)
        {
            var fileOffset = offset + (int)ByteOrderConverter.LittleEndianToLong(mftEntry,
                NtfsOffsets.MftResidentAttributeHeaderOffsets.OffsetToAttribute, offset);
            if (fileOffset < 0 || fileOffset + NtfsOffsets.MftAttributeFile.FileName > mftEntry.Length)
            {
                return;
            }
            // Get the length of the FN string (0x40)
            var fileNameLength = mftEntry[fileOffset + NtfsOffsets.MftAttributeFile.FileNameLength];
            // The name is stored as UTF-16, two bytes per character, starting 66 bytes into the
            // $FILE_NAME body. The whole name must fit in the 1024-byte record before it is
            // decoded.
            if (fileOffset + NtfsOffsets.MftAttributeFile.FileName + fileNameLength * 2 > mftEntry.Length)
            {
                return;
            }

            // Get the FN string
            var currentCandidate = System.Text.Encoding.Unicode.GetString(mftEntry, fileOffset + NtfsOffsets.MftAttributeFile.FileName, fileNameLength * 2);

            // A record can carry several $FILE_NAME attributes, such as a short 8.3 name and a
            // long name. The longer candidate normally wins. If the current name is not 8
            // characters and the candidate is at most 12, the candidate only replaces it when the
            // current name has no space.
            if (null == entry.Name)
            {
                entry.Name = currentCandidate;
            }
            else if (entry.Name.Length < currentCandidate.Length)
            {
                if (entry.Name.Length != 8
                    && currentCandidate.Length <= 12)
                {
                    if (!entry.Name.Contains(' '))
                    {
                        entry.Name = currentCandidate;
                    }
                }
                else
                {
                    entry.Name = currentCandidate;
                }
            }

            entry.RealSize = ByteOrderConverter.LittleEndianToLong(mftEntry,
                NtfsOffsets.MftAttributeFile.RealSize, fileOffset);

            entry.ParentId = (ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                NtfsOffsets.MftAttributeFile.FileReferenceToParent, fileOffset);

            entry.AllocatedSize = ByteOrderConverter.LittleEndianToLong(mftEntry,
                NtfsOffsets.MftAttributeFile.AllocatedSize, fileOffset);

            entry.Attributes =
                TransformAttributes((NtfsOffsets.MftAttributeFileFlags)ByteOrderConverter.LittleEndianToLong(mftEntry,
                    NtfsOffsets.MftAttributeFile.FileFlags, fileOffset));

            // Timestamps from $STANDARD_INFORMATION are set unconditionally elsewhere. Here they
            // only fill slots still at MinValue, so $FILE_NAME times act as a fallback.
            if (entry.LastAccessTime == DateTime.MinValue)
                entry.LastAccessTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                    NtfsOffsets.MftAttributeFile.FileAccessTime, fileOffset));
            if (entry.CreationTime == DateTime.MinValue)
                entry.CreationTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                    NtfsOffsets.MftAttributeFile.FileCreationTime, fileOffset));
            if (entry.ModificationTime == DateTime.MinValue)
                entry.ModificationTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                    NtfsOffsets.MftAttributeFile.FileModificationTime, fileOffset));
        }

        private static FileAttributes TransformAttributes(NtfsOffsets.MftAttributeFileFlags flags)
        {
            FileAttributes retVal = 0;
            if ((flags & NtfsOffsets.MftAttributeFileFlags.System) == NtfsOffsets.MftAttributeFileFlags.System) { retVal |= FileAttributes.System; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.Hidden) == NtfsOffsets.MftAttributeFileFlags.Hidden) { retVal |= FileAttributes.Hidden; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.ReadOnly) == NtfsOffsets.MftAttributeFileFlags.ReadOnly) { retVal |= FileAttributes.ReadOnly; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.Archive) == NtfsOffsets.MftAttributeFileFlags.Archive) { retVal |= FileAttributes.Archive; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.Device) == NtfsOffsets.MftAttributeFileFlags.Device) { retVal |= FileAttributes.Device; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.Normal) == NtfsOffsets.MftAttributeFileFlags.Normal) { retVal |= FileAttributes.Normal; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.Temporary) == NtfsOffsets.MftAttributeFileFlags.Temporary) { retVal |= FileAttributes.Temporary; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.SparseFile) == NtfsOffsets.MftAttributeFileFlags.SparseFile) { retVal |= FileAttributes.SparseFile; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.ReparsePoint) == NtfsOffsets.MftAttributeFileFlags.ReparsePoint) { retVal |= FileAttributes.ReparsePoint; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.Compressed) == NtfsOffsets.MftAttributeFileFlags.Compressed) { retVal |= FileAttributes.Compressed; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.Offline) == NtfsOffsets.MftAttributeFileFlags.Offline) { retVal |= FileAttributes.Offline; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.NotContentIndexed) == NtfsOffsets.MftAttributeFileFlags.NotContentIndexed) { retVal |= FileAttributes.NotContentIndexed; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.Encrypted) == NtfsOffsets.MftAttributeFileFlags.Encrypted) { retVal |= FileAttributes.Encrypted; }
            if ((flags & NtfsOffsets.MftAttributeFileFlags.Directory) == NtfsOffsets.MftAttributeFileFlags.Directory) { retVal |= FileAttributes.Directory; }
            return retVal;
        }

        private void AddDataAttributeInformationsToEntry(int offset, byte[] mftEntry, int BytesPerCluster, FileEntry entry)
        {
            // Non-resident data stores its sizes in the non-resident header and its clusters as
            // data runs. Resident data lives inside the record, so its fragment list is empty.
            if (ByteOrderConverter.LittleEndianToLong(mftEntry,
                NtfsOffsets.MftAttributeHeaderOffsets.NonResidentFlag, offset) == 1)
            {
                entry.RealSize = ByteOrderConverter.LittleEndianToLong(mftEntry,
                    NtfsOffsets.MftNonResidentAttributeHeaderOffsets.RealSizeOfAttribute, offset);
                entry.AllocatedSize = ByteOrderConverter.LittleEndianToLong(mftEntry,
                    NtfsOffsets.MftNonResidentAttributeHeaderOffsets.AllocatedSizeOfAttribute, offset);

                if (ShouldParseDataRuns)
                {
                    var datarun = MFTDataRuns(mftEntry, offset);
                    try
                    {
                        ((FileEntryWithFragments)entry).RealSizeFragments = datarun.Sum(p => p.Length) * BytesPerCluster;
                    }
                    catch (Exception)
                    {
                    }
                    ((FileEntryWithFragments)entry).Fragments =
                        datarun.Select(p => new NtfsOffsets.OffsetAndLength(p.Place, p.Length * BytesPerCluster)).ToList();
                }
            }
            else
            {
                entry.RealSize = ByteOrderConverter.LittleEndianToLong(mftEntry,
                    NtfsOffsets.MftResidentAttributeHeaderOffsets.LengthOfAttribute, offset);

                if (ShouldParseDataRuns)
                {
                    ((FileEntryWithFragments)entry).Fragments = new List<NtfsOffsets.OffsetAndLength>();
                }
            }
        }

        private void AddStandardInformationToEntry(int offset, byte[] mftEntry, FileEntry entry)
        {
            var soffset = offset + (int)ByteOrderConverter.LittleEndianToLong(mftEntry,
            NtfsOffsets.MftResidentAttributeHeaderOffsets.OffsetToAttribute, offset);

            entry.LastAccessTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                NtfsOffsets.MftAttributeStandardInformation.FileAccessTime, soffset));
            entry.CreationTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                NtfsOffsets.MftAttributeStandardInformation.FileCreationTime, soffset));
            entry.ModificationTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                NtfsOffsets.MftAttributeStandardInformation.FileModificationTime, soffset));
            entry.Usn = (ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                NtfsOffsets.MftAttributeStandardInformation.UpdateSequenceNumber, soffset);
            entry.Quota = (ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                NtfsOffsets.MftAttributeStandardInformation.QuotaCharged, soffset);
        }

        private static char[] _invalidChars = Path.GetInvalidPathChars();

        private void AddIndexAllocationToEntry(int offset, byte[] mftEntry, FileEntry entry)
        {
        }

        public static int MinCapacity = 0;

        public bool OnlyDeletedFiles { get; set; }

        public bool ShouldParseDataRuns { get; set; }

        #endregion
        private FileEntry GetFileEntryFromMftEntry(byte[] mftEntry, int bytesPerCluster)
        {
            FileEntry fileEntry;
            if (ShouldParseDataRuns)
            {
                fileEntry = new FileEntryWithFragments();
            }
            else
            {
                fileEntry = new FileEntry();
            }
            // Every record starts with the ASCII signature "FILE" (70, 73, 76, 69); any other
            // header means a free, uninitialised or damaged record. Those are skipped and give no
            // entry.
            if (mftEntry[0] == 70 && mftEntry[1] == 73 && mftEntry[2] == 76 && mftEntry[3] == 69)
            {
                var flags = ByteOrderConverter.LittleEndianToLong(mftEntry, NtfsOffsets.Mft.FileType, 0);
                // Flag 1 marks a record in use and 3 a directory in use. 0 marks a freed record,
                // so only those are kept when scanning for deleted files.
                if ((OnlyDeletedFiles == false && (flags == EntryType.Archive || flags == EntryType.Directory))
                    || (OnlyDeletedFiles && flags == 0))
                {
                    var recordNumber = (ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                        NtfsOffsets.Mft.MftRecordNumber, 0);

                    var seqVal = (ulong)ByteOrderConverter.LittleEndianToLong(mftEntry,
                        NtfsOffsets.Mft.SequenceValue, 0);

                    var updateSequenceNumber = (ushort)ByteOrderConverter.LittleEndianToLong(mftEntry,
                        NtfsOffsets.Mft.UpdateSequenceNumber, 0);
                    var originalSectorEnd = (char)ByteOrderConverter.LittleEndianToLong(mftEntry,
                        NtfsOffsets.Mft.UpdateSequenceArray, 0);

                    var usaBytes = BitConverter.GetBytes(updateSequenceNumber);

                    // Multi-sector transfer fixup: the last two bytes of the first 512-byte sector
                    // hold the update sequence number on disk. When they match, the saved original
                    // bytes are written back over them. Only the first sector is restored; the
                    // bytes at 1022/1023 are left as read.
                    if (mftEntry[510] == usaBytes[0] &&
                        mftEntry[511] == usaBytes[1])
                    {
                        var originalSectorEndBytes = BitConverter.GetBytes(originalSectorEnd);
                        mftEntry[510] = originalSectorEndBytes[0];
                        mftEntry[511] = originalSectorEndBytes[1];
                    }
                    // The sequence value goes into the top 16 bits above the 48-bit record number,
                    // the same layout as the parent reference stored in $FILE_NAME. For example
                    // record 5 with sequence 5 gives 0x0005000000000005. This lets ParentId values
                    // match Id values in the path lookup.
                    seqVal = seqVal << 48;
                    fileEntry.Id = recordNumber + seqVal;
                    fileEntry.FileType =
                        (int)ByteOrderConverter.LittleEndianToLong(mftEntry, NtfsOffsets.Mft.FileType, 0);
                    var attributeOffset = (int)ByteOrderConverter.LittleEndianToLong(mftEntry,
                        NtfsOffsets.Mft.FirstAttribute, 0);
                    // attributeOffset has to track the same attribute that GetAttributesEx
                    // reports. The running sum of lengths is what keeps the two lists aligned.
                    foreach (var attribute in GetAttributesEx(mftEntry))
                    {
                        if (attribute.AttributeType == 0x30)
                        {
                            AddFileAttributeInformationsToEntry(attributeOffset, mftEntry, fileEntry);
                        }
                        else if (attribute.AttributeType == 0x10)
                        {
                            AddStandardInformationToEntry(attributeOffset, mftEntry, fileEntry);
                        }
                        else if (attribute.AttributeType == 0x80)
                        {
                            AddDataAttributeInformationsToEntry(attributeOffset, mftEntry, bytesPerCluster, fileEntry);
                            // This skips the offset advance, so every attribute after $DATA is
                            // read at the $DATA offset. Any change here changes which bytes later
                            // $FILE_NAME or $STANDARD_INFORMATION handlers see.
                            continue;
                        }
                        attributeOffset += attribute.Length;
                    }
                }
            }

            // Records with no $FILE_NAME, or with an empty name, return null and never reach the
            // result list.
            return string.IsNullOrEmpty(fileEntry.Name) ? null : fileEntry;
        }

        private enum NtfsAttribute : uint
        {
            StandardInformation = 0x10000000u,
            AttributeList = 0x20000000u,
            FileName = 0x30000000u,
            ObjectId = 0x40000000u,
            SecurityDescripter = 0x50000000u,
            VolumeName = 0x60000000u,
            VolumeInformation = 0x70000000u,
            Data = 0x80000000u,
            IndexRoot = 0x90000000u,
            IndexAllocation = 0xA0000000u,
            Bitmap = 0xB0000000u,
            ReparsePoint = 0xC0000000u,
            EaInformation = 0xD0000000u,
            Ea = 0xE0000000u,
            LoggedUtilityStream = 0x10000u
        }

        private List<NtfsScanner.DataRun> GetMftFileDataruns(DiskReader reader)
        {
            var bootSector = reader.Read(0, 512);
            var MftSector = GetMftSectorFromBootSector(bootSector);
            var mft = reader.Read(MftSector, 1024);
            // The $MFT record is itself the first entry at MftSector. Summing the lengths of the
            // attributes before $DATA (0x80) gives that attribute's offset, and its runs list
            // where the whole MFT lies on disk.
            var allattributesLength = GetAttributesEx(mft).TakeWhile(p => p.AttributeType != 0x80).Sum(p => p.Length);
            var attributeOffset =
                allattributesLength
                + (int)ByteOrderConverter.LittleEndianToLong(mft, NtfsOffsets.Mft.FirstAttribute, 0);
            return MFTDataRuns(mft, attributeOffset);
        }

        private bool IsScanable(string drive)
        {
            // Reading the raw volume needs an NTFS format and backup and restore privileges. If
            // either is missing the scan returns an empty result instead of throwing. An existing
            // file is taken as an NTFS image, which DiskReader reads without privileges.
            if (File.Exists(drive) || IsNtfs(drive) && Privileges.HasBackupAndRestorePrivileges)
            {
                return true;
            }
            return false;
        }

        public List<FileEntry> ScanAll(bool includeRemovable = false, bool includeNetworkDrives = false)
        {
            List<FileEntry> fileEntries = new List<FileEntry>();
            var drives = DriveInfo.GetDrives();
            foreach (var drive in drives)
            {
                List<FileEntry> myFileEntries = null;
                // Any include flag widens the scan to fixed, removable and network drives
                // together. Without either flag only fixed NTFS drives are scanned.
                if (includeRemovable | includeNetworkDrives)
                {
                    if (drive.DriveType == DriveType.Fixed
                        || drive.DriveType == DriveType.Removable
                        || drive.DriveType == DriveType.Network)
                    {
                        if (drive.IsReady && drive.DriveFormat == "NTFS")
                        {
                            myFileEntries = Scan(drive.Name[0].ToString()).ToList();
                            fileEntries.AddRange(myFileEntries);
                        }
                    }
                }
                else
                {
                    if (drive.DriveType == DriveType.Fixed && drive.IsReady && drive.DriveFormat == "NTFS")
                    {
                        myFileEntries = Scan(drive.Name[0].ToString()).ToList();
                        fileEntries.AddRange(myFileEntries);
                    }
                }
            }
            return fileEntries;
        }

        private static bool IsValidFilename(string testName)
        {
            if (testName.IndexOfAny(_invalidChars) >= 0)
            {
                return false;
            }
            return true;
        }

        private string NormaliseDrive(string drive)
        {
            drive = drive.ToLower();

            if (drive.EndsWith(Path.VolumeSeparatorChar.ToString()))
            {
                drive = drive.Remove(drive.Length - 1, 1);
            }

            return drive;
        }

        public List<FileEntry> Scan(string drive, string pathFilter)
        {
            drive = NormaliseDrive(drive);
            // The filter is made absolute with the drive letter as the built paths have it. For
            // example "users", "\users" or "C:\users" on drive "c" become "c:\users".
            pathFilter = pathFilter.StartsWith(drive[0] + ":", StringComparison.OrdinalIgnoreCase)
                ? pathFilter.Substring(2)
                : pathFilter;
            pathFilter = drive[0] + ":\\" + pathFilter.TrimStart('\\');

            return Scan(drive).FindAll(entry => entry.FullPath.StartsWith(pathFilter));
        }

        private IEnumerable<FileEntry> ScanInternal(string drive)
        {
            drive = NormaliseDrive(drive);

            var fileEntries = new ConcurrentQueue<FileEntry>();

            if (IsScanable(drive))
            {
                using (var reader = new DiskReader(drive))
                {
                    // Each MFT data run is read on its own thread with its own DiskReader, so the
                    // seek positions of different runs cannot interfere. Entries arrive in a
                    // ConcurrentQueue in no fixed order.
                    System.Threading.Tasks.Parallel.ForEach(GetMftFileDataruns(reader), (dr) =>
                    {
                        using (var innerReader = new DiskReader(drive))
                        {
                            innerReader.Seek(dr.Place * innerReader.SectorsPerCluster);
                            var offset = 0;
                            do
                            {
                                byte[] mftEntry = new byte[1024];
                                innerReader.Read(mftEntry, 1024);
                                // _off is shared by all parallel iterations, so it only holds
                                // whichever record was written last.
                                _off = dr.Place * innerReader.SectorsPerCluster * innerReader.BytesPerSector + offset;

                                AddMftEntryToList(innerReader, fileEntries, mftEntry);
                                offset += 1024;
                            }
                            while ((((offset / innerReader.BytesPerSector) / innerReader.SectorsPerCluster) < dr.Length));
                        }
                    });
                }
            }
            return fileEntries;
        }

        public bool IgnoreDuplicatedFileIds { get; set; }

        public List<FileEntry> Scan(string drive)
        {
            List<FileEntry> entries;
            if (NtfsScanner.MinCapacity == 0)
            {
                entries = ScanInternal(drive).ToList();
            }
            else
            {
                entries = ScanInternal(drive).ToList(NtfsScanner.MinCapacity);
            }
            CreatePaths(entries, drive[0].ToString());
            return entries;
        }
        
        public IEnumerable<FileEntry> ScanEnumerable(String drive)
        {
            var entries = ScanInternal(drive).ToList();
            return CreatePathsEnumerable(entries, drive[0].ToString());
        }

        private IEnumerable<FileEntry> CreatePathsEnumerable(List<FileEntry> entries, string drive)
        {
            Dictionary<ulong, FileEntry> lookUpTable;
            try
            {
                // ToDictionary throws ArgumentException on a repeated Id. With
                // IgnoreDuplicatedFileIds set, the first entry for each Id is kept. Otherwise the
                // exception is rethrown with up to five duplicate groups attached (four when there
                // are more than five).
                lookUpTable = entries.ToDictionary(p => p.Id, o => o);
            }
            catch (ArgumentException) when (IgnoreDuplicatedFileIds)
            {
                lookUpTable = new Dictionary<ulong, FileEntry>();
                for (int i = 0; i < entries.Count; i++)
                {
                    if (!lookUpTable.ContainsKey(entries[i].Id))
                    {
                        lookUpTable.Add(entries[i].Id, entries[i]);
                    }
                }
            }
            catch (Exception e)
            {
                Exception ex = new Exception("Problem generating the dictionary, probably same file id's", e);

                //duplicate file ids
                var fileIDsDuplicates = (from x in entries
                                         group x by x.Id into g
                                         where g.Count() > 1
                                         select g).ToList();
                if (fileIDsDuplicates.Count > 5)
                {
                    fileIDsDuplicates = fileIDsDuplicates.Take(4).ToList();
                }

                ex.Data.Add("Entries", fileIDsDuplicates);
                throw ex;
            }

            foreach (var entry in entries)
            {
                FileEntry currentEntry = entry;
                var pathName = string.Empty;
                pathName = currentEntry.Name;

                if (currentEntry.Name != null && currentEntry.Name.Equals("."))
                {
                    continue;
                }

                // Traverse the tree to the root directory.
                while (lookUpTable.TryGetValue(currentEntry.ParentId, out currentEntry))
                {
                    // Root directory
                    if (currentEntry.Id == currentEntry.ParentId)
                    {
                        break;
                    }
                    else if (currentEntry.Path != null)
                    {
                        pathName = currentEntry.FullPath + pathName;
                        // FullPath starts with the drive prefix, such as "c:\". Cutting the first
                        // 3 characters avoids a doubled prefix when the drive is added again
                        // below.
                        pathName = pathName.Substring(3);
                        break;
                    }

                    // Subdirectory
                    pathName = currentEntry.Name + Path.DirectorySeparatorChar + pathName;

                    
                }
                pathName = drive + ":\\" + pathName;
                try
                {
                    entry.Path = ZlpPathHelper.GetDirectoryPathNameFromFilePath(pathName);
                    // A root path such as "C:\" already ends with a separator, so only longer
                    // paths get one added.
                    if (entry.Path.Count() != 3)
                    {
                        entry.Path = entry.Path + Path.DirectorySeparatorChar;
                    }
                }
                catch (Exception)
                {
                    continue;
                }
                yield return entry;
            }
            // The method is an iterator, so this line only runs once the caller enumerates every
            // entry.
            GC.Collect();
        }

        private void CreatePaths(List<FileEntry> entries, string drive)
        {
            Dictionary<ulong, FileEntry> lookUpTable;
            try
            {
                lookUpTable = entries.ToDictionary(p => p.Id, o => o);
            }
            catch (ArgumentException) when (IgnoreDuplicatedFileIds)
            {
                lookUpTable = new Dictionary<ulong, FileEntry>();
                for (int i = 0; i < entries.Count; i++)
                {
                    if (!lookUpTable.ContainsKey(entries[i].Id))
                    {
                        lookUpTable.Add(entries[i].Id, entries[i]);
                    }
                }
            }
            catch (Exception e)
            {
                Exception ex = new Exception("Problem generating the dictionary, probably same file id's", e);

                //duplicate file ids
                var fileIDsDuplicates = (from x in entries
                                         group x by x.Id into g
                                         where g.Count() > 1
                                         select g).ToList();
                if (fileIDsDuplicates.Count > 5)
                {
                    fileIDsDuplicates = fileIDsDuplicates.Take(4).ToList();
                }

                ex.Data.Add("Entries", fileIDsDuplicates);
                throw ex;
            }

            foreach (var entry in entries)
            {
                FileEntry currentEntry = entry;
                string pathName = string.Empty;
                pathName = currentEntry.Name;
                // Traverse the tree to the root directory.
                while (lookUpTable.TryGetValue(currentEntry.ParentId, out currentEntry))
                {
                    // Root directory
                    if (currentEntry.Id == currentEntry.ParentId)
                    {
                        break;
                    }
                    else if (currentEntry.Path != null)
                    {
                        pathName = Path.Combine(currentEntry.Path, currentEntry.Name, pathName);
                        // A Path of length 4 is a root with a doubled separator, such as "c:\\".
                        // Other cached paths have a 3-character drive prefix and a trailing
                        // separator to trim.
                        if ((currentEntry.Path.Length == 4))
                        {
                            pathName = pathName.Substring(4, pathName.Length - 4);
                        }
                        else
                        {
                            pathName = pathName.Substring(3, pathName.Length - 4);
                        }
                        break;
                    }

                    // Subdirectory
                    if (!string.Empty.Equals(currentEntry.Name))
                    {
                        pathName = Path.Combine(currentEntry.Name, pathName);
                    }
                }
                pathName = drive + ":\\" + pathName;
                try
                {
                    // A trailing separator is added to every path. A root then comes out as 4
                    // characters and is cut back to "C:\".
                    entry.Path = ZlpPathHelper.GetDirectoryPathNameFromFilePath(pathName) + Path.DirectorySeparatorChar;
                    if (entry.Path.Length == 4)
                    {
                        entry.Path = entry.Path.Substring(0, 3);
                    }
                }
                catch (Exception)
                {
                    // The entry keeps a null Path and is dropped below, as ScanEnumerable skips it.
                }
            }
            entries.RemoveAll(p => p.Path == null);
            GC.Collect();
        }

        private void AddMftEntryToList(DiskReader reader, ConcurrentQueue<FileEntry> fileEntries, byte[] mftEntry)
        {
            var entry = GetFileEntryFromMftEntry(mftEntry, reader.SectorsPerCluster * reader.BytesPerSector);
            if (entry != null)
            {
                fileEntries.Enqueue(entry);
            }
        }


        public void Dispose()
        {
            Marshal.FreeHGlobal(_attributePtr);
        }



        public class DataRun
        {
            public DataRun(byte[] buffer)
            {
                // The low nibble of the header byte gives the byte count of the run length, and
                // the high nibble the byte count of the signed cluster offset. Counts above 8
                // cannot fit in a long, so the run stays zero.
                var size = buffer[0] % 16;
                var head = buffer[0] / 16;
                if (size > 8 || head > 8)
                {
                    return;
                }
                var buff = new byte[8];
                var head_buff = new byte[8];
                Array.Copy(buffer, 1, buff, 0, size);
                Array.Copy(buffer, 1 + size, head_buff, 0, head);

                _length = BitConverter.ToInt64(buff, 0);

                if (_length < 0)
                {
                    _length = 0;
                }

                // A set top bit in the highest offset byte makes the offset negative. The value is
                // stored as a magnitude, its two's complement within `head` bytes, with IsNegative
                // set. For example the one byte 0xFE gives 2, negative.
                if (head > 0 && head_buff[head - 1] >= 0x80)
                {
                    _place = BitConverter.ToInt64(head_buff, 0);
                    _place = (_place ^ (long)Math.Pow(256, head) - 1) + 1;
                    _isNegative = true;
                    return;
                }

                _place = BitConverter.ToInt64(head_buff, 0);
            }

            public long Place
            {
                get
                {
                    return _place;
                }
                set
                {
                    _place = value;
                }
            }

            public long Length
            {
                get
                {
                    return _length;
                }
            }

            long _place;
            long _length;
            bool _isNegative;

            public bool IsNegative
            {
                get
                {
                    return _isNegative;
                }
            }
        }

        public List<DataRun> MFTDataRuns(byte[] buffer, int attributeOffset)
        {
            var retVal = new List<DataRun>();

            var runOffset = (int)ByteOrderConverter.LittleEndianToLong(buffer, NtfsOffsets.MftNonResidentAttributeHeaderOffsets.OffsetToDataruns, attributeOffset);
            var attlength = ByteOrderConverter.LittleEndianToLong(buffer, NtfsOffsets.MftAttributeHeaderOffsets.Length, attributeOffset);

            while (attributeOffset + runOffset >= 0
                   && attributeOffset + runOffset < buffer.Length
                   && buffer[attributeOffset + runOffset] != 0)
            {
                var run_header = buffer[attributeOffset + runOffset];
                var run_length = (run_header & 0xF) + (run_header >> 4) + 1;

                // A run that would reach the end of the attribute, or run past the buffer, ends
                // parsing. The byte 0 that ends the run list is checked before this.
                if (runOffset + run_length >= attlength
                    || attributeOffset + runOffset + run_length > buffer.Length)
                {
                    break;
                }

                var dr = new byte[run_length];
                Array.Copy(buffer, attributeOffset + runOffset, dr, 0, run_length);

                var datarun = new DataRun(dr);

                retVal.Add(datarun);

                runOffset += run_length;
            }

            // Each run's offset is relative to the previous run. This pass turns them into
            // absolute cluster numbers; the first run is already absolute. Example: runs at +100,
            // then -2, become 100 and 98.
            var previousOffset = 0L;
            foreach (var run in retVal)
            {
                if (previousOffset != 0)
                {
                    run.Place = previousOffset + (run.IsNegative ? (run.Place) * -1 : run.Place);
                    previousOffset = run.Place;
                }
                else
                {
                    previousOffset = run.Place;
                }
            }

            return retVal;
        }

        private List<NtfsOffsets.AttributeTypeAndLength> GetAttributesEx(byte[] buffer)
        {
            List<NtfsOffsets.AttributeTypeAndLength> attributes = new List<NtfsOffsets.AttributeTypeAndLength>();

            var offset = (int)ByteOrderConverter.LittleEndianToLong(buffer, NtfsOffsets.Mft.FirstAttribute, 0);
            NtfsOffsets.AttributeTypeAndLength att;
            do
            {
                if (offset < 0 || offset + 8 > buffer.Length)
                {
                    break;
                }
                att = new NtfsOffsets.AttributeTypeAndLength();
                att.AttributeType = (int)ByteOrderConverter.LittleEndianToLong(buffer, NtfsOffsets.MftAttributeHeaderOffsets.AttributeType, offset);
                att.Length = (int)ByteOrderConverter.LittleEndianToLong(buffer, NtfsOffsets.MftAttributeHeaderOffsets.Length, offset);
                attributes.Add(att);
                if (att.Length <= 0)
                {
                    break;
                }
                offset += att.Length;
            } while (att.AttributeType != -1
                     && offset <= 1000);

            return attributes;
        }

        private List<NtfsOffsets.MftResidentUnnamedAttributeHeader> GetAttributes(byte[] buffer)
        {
            List<NtfsOffsets.MftResidentUnnamedAttributeHeader> attributes = new List<NtfsOffsets.MftResidentUnnamedAttributeHeader>();

            var offset = (int)ByteOrderConverter.LittleEndianToLong(buffer, NtfsOffsets.Mft.FirstAttribute, 0);

            NtfsOffsets.MftResidentUnnamedAttributeHeader att;
            do
            {
                att = new NtfsOffsets.MftResidentUnnamedAttributeHeader();

                try
                {
                    Marshal.Copy(buffer, offset, _attributePtr, 24);
                    att = (NtfsOffsets.MftResidentUnnamedAttributeHeader)Marshal.PtrToStructure(_attributePtr, att.GetType());
                }
                catch (Exception)
                {

                }
                attributes.Add(att);
                if (att.Length <= 0)
                {
                    break;
                }
                offset += att.Length;
            } while (att.AttributeType != -1
                     && offset <= 1000);

            return attributes;
        }
    }
}
