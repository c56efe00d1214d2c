using NorlaVex.FileSystemScanner;
using NorlaVex.Interface;
using FindMyFiles.Model.Indexer;
using FindMyFiles.Model.SQLite;
using OpenAbExtension.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace FindMyFiles.Helper
{
    /// <summary>
    /// Folder-walk scanner for drives that are not scanned through the NTFS table. It recurses
    /// depth-first.
    /// </summary>
    public class FATDriveScanner
    {
        public static List<FileEntry> ScanDrive(string drive)
        {
            var collectedFileEntries = new List<FileEntry>();

            // A missing root gives an empty list rather than an exception.
            if (!Directory.Exists(drive))
            {
                return collectedFileEntries;
            }

            ScanRecursive(drive, collectedFileEntries);

            return collectedFileEntries;
        }

        private static void ScanRecursive(string path, List<FileEntry> results)
        {
            try
            {
                // Any exception while listing or reading files, such as denied access, skips this
                // folder and all its subfolders, because the return comes before GetDirectories.
                var files = Directory.GetFiles(path);
                foreach (var item in files)
                {
                    var fi = new FileInfo(item);
                    var fileEntry = new FileEntry
                    {
                        ModificationTime = fi.LastWriteTime,
                        Name = fi.Name,
                        Path = fi.DirectoryName,
                        CreationTime = fi.CreationTime,
                        LastAccessTime = fi.LastAccessTime,
                        RealSize = fi.Length,
                        AllocatedSize = fi.Length,
                        Attributes = fi.Attributes
                    };
                    results.Add(fileEntry);
                }
            }
            catch (Exception)
            {
                return;
            }

            // Outside the try, so an exception here propagates up through the recursion.
            var directories = Directory.GetDirectories(path);
            foreach (var item in directories)
            {
                ScanRecursive(item, results);
            }
        }
    }

    /// <summary>
    /// Scan and ScanAll read entries back from the repository, not from the disk.
    /// </summary>
    public class SQLiteDriveScanner : IDriveScanner
    {
        ISQLiteRepository _sqliteRepository;
        IFileIndex _fileIndex;
        public SQLiteDriveScanner(IFileIndex fileIndex, ISQLiteRepository sqliteRepository)
        {
            _sqliteRepository = sqliteRepository;
            _fileIndex = fileIndex;
        }

        public List<FileEntry> Scan(string drive)
        {
            return _sqliteRepository.GetFileEntriesByDrives(new List<string>() { drive }).ToList();
        }

        public IEnumerable<FileEntry> ScanEnumerable(string drive)
        {
            return Scan(drive).AsEnumerable();
        }

        public List<FileEntry> ScanAll(bool includeRemovable, bool includeNetworkDrives)
        {
            return _sqliteRepository.GetAllFileEntries().ToList();
        }

        public void SetIsIndexing(bool isIndexing)
        {
            _fileIndex.IsIndexing = isIndexing;
        }

        /// <summary>
        /// Drops names starting with "honey.", entries other than directories and files, and NTFS
        /// metadata names. Names are lower-cased first, so "$MFT" is matched. Passing lockIndexing
        /// false leaves IsIndexing to the caller.
        /// </summary>
        public void ProcessFileIndex(List<FileEntry> entries, bool lockIndexing = true, bool isInit = false)
        {
            var systemFiles = new HashSet<string>
            {
                "$mft", "$mftmirr", "$logfile", "$volume", "$attrdef", "$", "$bitmap", "$boot", "$badclus", "$secure",
                "$upcase", "$extend", "$quota", "$objid", "$reparse", "$rmmetadata", "$txflog", ".", "$txf", "$tops",
                "$txflog.blf", "$txflogcontainer00000000000000000001", "$txflogcontainer00000000000000000002"
            };

            if (lockIndexing)
            {
                _fileIndex.IsIndexing = true;
            }
            entries = entries.Where(
                p => !p.Name.StartsWith("honey.")
                && (p.FileType == FileType.Directory || p.FileType == FileType.File)
                && !systemFiles.Contains(p.Name.ToLowerInvariant())).ToList(NorlaVex.NtfsScanner.MinCapacity * App.Settings.DrivesToIndex.Count);
            _fileIndex.AddFiles(entries, isInit);
            if (lockIndexing) { _fileIndex.IsIndexing = false; }
        }

        /// <summary>
        /// Static, so background scans from every instance run one at a time.
        /// </summary>
        private static object _scanLock = new object();

        public bool IsNotScanning
        {
            get
            {
                return App.GetSettingsViewModel().IsNotScanning;
            }
            set
            {
                App.GetSettingsViewModel().IsNotScanning = value;
            }
        }

        /// <summary>
        /// Runs on the thread pool. IsNotScanning is false for the whole pass. NTFS drives that are
        /// not network drives use the table scan; all others use the folder walk.
        /// </summary>
        public async Task BackGroundScan(bool initialScan)
        {
            await Task.Run(() =>
            {
                var defaultScanner = new NorlaVex.DriveScanner();
                lock (_scanLock)
                {
                    IsNotScanning = false;
                    if (initialScan)
                    {
                        _fileIndex.IsIndexing = true;
                    }
                    foreach (var drive in App.Settings.DrivesToIndex)
                    {
                        var driveInfo = new DriveInfo(drive.ToString()); 

                        if (driveInfo.IsReady)
                        {
                            if (driveInfo.DriveFormat == "NTFS" && driveInfo.DriveType != DriveType.Network)
                            {
                                // Substring(0, 2) turns "C:\" into "C:".
                                ProcessFileIndex(defaultScanner.Scan(drive.ToString().Substring(0, 2)), lockIndexing:false);
                            }
                            else
                            {
                                ProcessFileIndex(FATDriveScanner.ScanDrive(drive.ToString().Substring(0, 2)), lockIndexing: false);
                            }
                        }
                        else
                        {
                            // A drive that is not ready is removed from both the repository and
                            // the in-memory list.
                            App.GetFileSearchViewModel().SQLiteRepository.RemoveDrive(driveInfo.Name);
                            _fileIndex.RemoveDrive(driveInfo.Name);
                        }
                    }
                    if (initialScan)
                    {
                        _fileIndex.IsIndexing = false;
                    }
                    // Runs after every configured drive has been processed.
                    _sqliteRepository.RemoveNonExistent();
                    IsNotScanning = true;
                }
            });
        }
    }
} 
