/*
 * Connects drive scanning to the SQLite repository and the in-memory file index. The read methods
 * return entries already stored in the database, while BackGroundScan rescans every configured
 * drive on a worker thread, using DriveScanner for local NTFS drives and FATDriveScanner for the
 * rest, and feeds each result through ProcessFileIndex into the index. Drives that are not ready
 * are removed from both database and index, and RemoveNonExistent runs after each pass. IsIndexing
 * on the index is raised either per ProcessFileIndex call or once around a whole initial scan.
 */
using AbCommons.Helper;
using OpenAbExtension.Linq;
using NorlaVex;
using NorlaVex.FileSystemScanner;
using NorlaVex.Interface;
using FindMyFiles.Model.Indexer;
using FindMyFiles.Model.SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace FindMyFiles.Helper
{
    public class SQLiteDriveScanner : IDriveScanner
    {
        private ISQLiteRepository _sqliteRepository;
        private IFileIndex _fileIndex;
        /// <summary>
        /// Static, so background scans are serialized across all instances of this class.
        /// </summary>
        private static object _scanLock = new object();

        public SQLiteDriveScanner(IFileIndex fileIndex, ISQLiteRepository sqliteRepository)
        {
            _sqliteRepository = sqliteRepository;
            _fileIndex = fileIndex;
        }

        public List<FileEntry> Scan(string drive)
        {
            return _sqliteRepository.GetFileEntriesByDrives(new List<string> { drive}).ToList();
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
        /// With lockIndexing false the caller keeps control of IsIndexing across several calls, as
        /// BackGroundScan does; isInit is passed on to AddFiles.
        /// </summary>
        public void ProcessFileIndex(List<FileEntry> entries, bool lockIndexing = true, bool isInit = false)
        {
            // Names are stored in lower case and compared after ToLowerInvariant, so matching
            // ignores case.
            var systemFiles = new HashSet<string>
            {
                "$mft", "$mftmirr", "$logfile", "$volume", "$attrdef", "$", "$bitmap",
                "$boot", "$badclus", "$secure", "$upcase", "$extend", "$quota", "$objid",
                "$reparse", "$rmmetadata", "$txflog", ".", "$txf", "$tops", "$txflog.blf",
                "$txflogcontainer00000000000000000001", "$txflogcontainer00000000000000000002"
            };

            if (lockIndexing)
            {
                _fileIndex.IsIndexing = true;
            }

            // Keeps only Archive or Directory entries whose name does not start with "honey." and
            // is not a listed system name; the result list is preallocated for
            // NtfsScanner.MinCapacity entries per drive to index.
            entries = entries.Where(p => !p.Name.StartsWith("honey.") && (p.FileType == EntryType.Archive || p.FileType == EntryType.Directory) &&
                                          !systemFiles.Contains(p.Name.ToLowerInvariant())).ToList(NtfsScanner.MinCapacity * App.Settings.DrivesToIndex.Count);

            _fileIndex.AddFiles(entries, isInit);

            if (lockIndexing)
            {
                _fileIndex.IsIndexing = false;
            }
        }

        /// <summary>
        /// Reads and writes the flag on the settings view model, so the scan state is shared with
        /// it.
        /// </summary>
        public bool IsNotScanning
        {
            get => App.GetSettingsViewModel().IsNotScanning;
            set => App.GetSettingsViewModel().IsNotScanning = value;
        }

        public async Task BackGroundScan(bool initialScan)
        {
            await Task.Run(() =>
            {
                var scanner = new DriveScanner();

                // The lock is held for the whole pass, so a second BackGroundScan waits until the
                // first has finished.
                lock (_scanLock)
                {
                    IsNotScanning = false;

                    // Only an initial scan sets IsIndexing, once for all drives; otherwise the
                    // flag is left as it is, because the per-drive calls pass lockIndexing false.
                    if (initialScan)
                    {
                        _fileIndex.IsIndexing = true;
                    }

                    foreach (var drive in App.Settings.DrivesToIndex)
                    {
                        var driveInfo = new DriveInfo((string)drive);

                        if (driveInfo.IsReady)
                        {
                            if (driveInfo.DriveFormat == "NTFS" && driveInfo.DriveType != DriveType.Network)
                            {
                                // Substring(0, 2) keeps the drive letter and colon, so "C:\"
                                // becomes "C:".
                                ProcessFileIndex(scanner.Scan(drive.ToString().Substring(0, 2)), false);
                            }
                            else
                            {
                                ProcessFileIndex(FATDriveScanner.ScanDrive(drive.ToString()), false);
                            }                           
                        }
                        else
                        {
                            // DriveInfo.Name keeps the trailing backslash, e.g. "C:\", unlike the
                            // two-character form passed to the scanners.
                            App.GetFileSearchViewModel().SQLiteRepository.RemoveDrive(driveInfo.Name);
                            _fileIndex.RemoveDrive(driveInfo.Name);
                        }
                    }

                    if (initialScan)
                    {
                        _fileIndex.IsIndexing = false;
                    }

                    // Runs after every pass, initial or not, before the scanning flag is cleared.
                    _sqliteRepository.RemoveNonExistent();
                    IsNotScanning = true;
                }

            });
        }
    }
}
