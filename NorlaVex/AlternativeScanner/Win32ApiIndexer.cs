/*
 * Lists the files and directories under a drive root through the Win32
 * FindFirstFileEx/FindNextFile calls and turns each hit into a FileEntry. ScanAll picks ready NTFS
 * drives and hands each drive letter to ScanEnumerable, which appends ":\" and starts the
 * recursive iterator FindAllFilesInInternal. That iterator walks one directory per call, recursing
 * into subdirectories and yielding their contents before the directory's own entry. A counter on
 * the instance numbers the entries, and each directory passes its Id down to children that arrive
 * without a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NorlaVex.FileSystemScanner;
using System.IO;
using NorlaVex.Interface;

namespace NorlaVex.AlternativeScanner
{
    public class Win32ApiIndexer : IDriveScanner
    {
        #region "Win32 imports"
        /// <summary>
        /// Detail level for FindFirstFileEx; the basic level leaves the short 8.3 name unfilled,
        /// and this code never reads that name.
        /// </summary>
        private enum FindexInfoLevels
        {
           // ReSharper disable once UnusedMember.Local
           FindExInfoStandard = 0,

           // ReSharper disable once UnusedMember.Local
           FindExInfoBasic = 1
        }

        private enum FindexSearchOps
        {
            FindExSearchNameMatch = 0,

            // ReSharper disable once UnusedMember.Local
            FindExSearchLimitToDirectories = 1,

            // ReSharper disable once UnusedMember.Local
            FindExSearchLimitToDevices = 2
        }

        public const int FindFirstExCaseSensitive = 0x00000001;
        /// <summary>
        /// Passed as dwAdditionalFlags when the OS version check below passes, asking the API to
        /// fetch directory entries in bigger batches.
        /// </summary>
        public const int FindFirstExLargeFetch = 0x00000002;

        /// <summary>
        /// Managed mirror of WIN32_FIND_DATA; field order and sizes must stay as they are, because
        /// the marshaller copies the native record field by field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct Win32FindData
        {
            public readonly uint dwFileAttributes;
            private readonly System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            private readonly System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            private readonly System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public readonly uint nFileSizeHigh;
            public readonly uint nFileSizeLow;
            private readonly uint dwReserved0;
            private readonly uint dwReserved1;
            /// <summary>
            /// Fixed 260-character buffer for the long name; the 14-character field after it holds
            /// the 8.3 name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public readonly string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            private readonly string cAlternateFileName;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFileEx(string lpFileName,
            FindexInfoLevels fInfoLevelId,
            out Win32FindData lpFindFileData,
            FindexSearchOps fSearchOp,
            IntPtr lpSearchFilter,
            int dwAdditionalFlags);

        [DllImport("kernel32.dll")]
        private static extern bool FindClose(IntPtr hFindFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool FindNextFile(IntPtr hFindFile, out Win32FindData lpFindFileData);
        #endregion

        /// <summary>
        /// Running counter shared by all scans on this instance: it is never reset, so Ids start at
        /// 1 and keep rising across later scans.
        /// </summary>
        private int _id;
        public IEnumerable<FileEntry> ScanEnumerable(string directory)
        {
            // The argument is taken as a bare drive letter, so "C" becomes "C:\"; the path must
            // end with a separator because the iterator appends "*" to it and stores it as the
            // Path of each entry.
            directory += ":\\";
            return FindAllFilesInInternal(directory);
        }

        /// <summary>
        /// Lazy iterator: nothing is opened until enumeration starts, and each nested directory
        /// level keeps its own find handle open while its children are enumerated. Entries come out
        /// in post-order, a directory after all of its contents.
        /// </summary>
        public IEnumerable<FileEntry> FindAllFilesInInternal(string directory)
        {
            Win32FindData findData;
            IntPtr findHandle;

            var level = FindexInfoLevels.FindExInfoStandard;
            var additionalFlags = 0;

            // Major 6 needs minor 1 or above, while any major of 7 or higher passes; otherwise the
            // standard level and no extra flags are used.
            if (Environment.OSVersion.Version.Major >= 6 && Environment.OSVersion.Version.Minor >= 1 ||
                Environment.OSVersion.Version.Major >= 7)
            {
                level = FindexInfoLevels.FindExInfoBasic;
                additionalFlags = FindFirstExLargeFetch;
            }

            // The "*" pattern matches every name in this directory; the first match arrives
            // through findData, so the do/while below handles it before calling FindNextFile.
            findHandle = FindFirstFileEx(directory + "*",
                                         level,
                                         out findData,
                                         FindexSearchOps.FindExSearchNameMatch,
                                         IntPtr.Zero,
                                         additionalFlags);
            Marshal.GetLastWin32Error();
            
            // An invalid handle reads as -1; the IntPtr width picks the conversion, since ToInt32
            // would overflow on a 64-bit handle. In either case no entry is produced.
            if (IntPtr.Size == 4 && findHandle.ToInt32() == -1)
            {
                
            }
            else if (IntPtr.Size == 8 && findHandle.ToInt64() == -1)
            {
                yield break;
            }
            else
            {
                try
                {
                    do
                    {
                        // Everything without the directory attribute is yielded as a file.
                        if ((findData.dwFileAttributes & (uint)FileAttributes.Directory) != (uint)FileAttributes.Directory) //not folder
                        {
                            _id++;
                            // The 64-bit size joins the two halves: high 1 and low 5 give
                            // 4294967296 + 5 = 4294967301. Id takes the counter after its
                            // increment.
                            yield return new FileEntry()
                            {
                                Name = findData.cFileName,
                                Path = directory,
                                RealSize = ((long)(findData.nFileSizeHigh) << 32) + findData.nFileSizeLow,
                                Id = (ulong)_id,
                                FileType = FileType.File,
                                Attributes = (FileAttributes)findData.dwFileAttributes
                            };
                        }
                        else
                        {
                            // Skips the "." and ".." entries and any directory that is a reparse
                            // point, so junctions and symbolic links are neither listed nor
                            // descended into.
                            if (findData.cFileName != "." && findData.cFileName != ".." && (findData.dwFileAttributes & (uint)FileAttributes.ReparsePoint) == 0 && (findData.dwFileAttributes & (uint)FileAttributes.Directory) != 0) //not reparse and folder
                            {
                                // The Id is taken before recursing, so a directory's Id is lower
                                // than the Ids of everything inside it.
                                _id++;
                                var entry = new FileEntry()
                                {
                                    Name = findData.cFileName,
                                    Path = directory,
                                    RealSize = 0,
                                    Id = (ulong)_id,
                                    FileType = FileType.Directory,
                                    Attributes = (FileAttributes)findData.dwFileAttributes
                                };

                                // Builds the child path with a trailing separator, e.g. "C:\" and
                                // "Users" give "C:\Users\".
                                var subFiles = FindAllFilesInInternal(Path.Combine(directory, findData.cFileName) + Path.DirectorySeparatorChar);
                                foreach (var subFile in subFiles)
                                {
                                    // Deeper entries already got their parent from the nested
                                    // call, so only entries still at 0 take this directory's Id.
                                    if (subFile.ParentId == 0)
                                    {
                                        subFile.ParentId = entry.Id;
                                    }
                                    yield return subFile;
                                }

                                // Yielded only after its whole subtree, so a consumer sees
                                // children before their parent; entries of the starting directory
                                // keep ParentId 0.
                                yield return entry;
                            }
                        }
                    } while (FindNextFile(findHandle, out findData));
                }
                finally
                {
                    // Runs also when a caller stops the enumeration early or an exception leaves it.
                    FindClose(findHandle);
                }
            }
        }
        /// <summary>
        /// Reports every drive as supported without checking anything.
        /// </summary>
        public bool CanRunOnDrive(string drive)
        {
            return true;
        }

        public List<FileEntry> ScanAll(bool includeRemovable = false, bool includeNetworkDrives = false)
        {
            var resultList = new List<FileEntry>();
            foreach (var drive in DriveInfo.GetDrives())
            {
                List<FileEntry> driveFileEnumResult = null;
                // Both flags act as one switch: either of them widens the set to fixed, removable
                // and network drives; with neither, only fixed drives count. The drive must also
                // be ready and formatted NTFS, and each drive is fully read into a list before the
                // next.
                if (includeRemovable || includeNetworkDrives)
                {
                    if ((drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Network) && drive.IsReady)
                    {
                        if (drive.DriveFormat == "NTFS")
                        {
                            // Only the first character of the drive name, the letter, is passed
                            // on, since ScanEnumerable adds ":\" itself.
                            driveFileEnumResult = ScanEnumerable(drive.Name[0].ToString()).ToList();
                            resultList.AddRange(driveFileEnumResult);
                        }
                    }
                }
                else
                {
                    if (drive.DriveType == DriveType.Fixed && drive.IsReady)
                    {
                        if (drive.DriveFormat == "NTFS")
                        {
                            driveFileEnumResult = ScanEnumerable(drive.Name[0].ToString()).ToList();
                            resultList.AddRange(driveFileEnumResult);
                        }
                    }
                }
            }
                return resultList;
        }

        /// <summary>
        /// Expects a drive letter as ScanEnumerable does, not a full path, and reads the whole tree
        /// into a list.
        /// </summary>
        public List<FileEntry> Scan(string drive)
        {
            return ScanEnumerable(drive).ToList();
        }
    }
}
