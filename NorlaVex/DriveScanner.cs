/*
 * Wraps an NtfsScanner behind the same scanner interface. When a call fails, it disposes that
 * scanner, swaps in a Win32ApiIndexer and retries the same call. The swap stays in the field, so
 * later calls go to the replacement. The duplicate-file-id setting is copied to the NTFS scanner
 * before ScanEnumerable and ScanAll run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaVex.AlternativeScanner;
using NorlaVex.FileSystemScanner;
using NorlaVex.Interface;

namespace NorlaVex
{
    public class DriveScanner : IDriveScanner, IDisposable
    {
        /// <summary>
        /// Starts as an NtfsScanner and becomes a Win32ApiIndexer after a caught failure, with no
        /// path back.
        /// </summary>
        private IDriveScanner _scanner;
        public bool IgnoreDuplicatedFileIds { get; set; }

        public DriveScanner()
        {
            _scanner = new NtfsScanner();
        }
        /// <summary>
        /// Only an NtfsScanner is disposed here; a Win32ApiIndexer held in the field is left alone.
        /// </summary>
        public void Dispose()
        {
            (_scanner as NtfsScanner)?.Dispose();
        }

        public IEnumerable<FileEntry> ScanEnumerable(string drive)
        {
            try
            {
                ((NtfsScanner) _scanner).IgnoreDuplicatedFileIds = IgnoreDuplicatedFileIds;
                return _scanner.ScanEnumerable(drive);
            }
            catch (Exception)
            {
                // fallback
                (_scanner as NtfsScanner)?.Dispose();
                _scanner = new Win32ApiIndexer();
                return _scanner.ScanEnumerable(drive);
            }
        }

        public List<FileEntry> ScanAll(bool includeRemovable = false, bool includeNetworkDrives = false)
        {
            try
            {
                var ntfsScanner = _scanner as NtfsScanner;
                if (ntfsScanner != null)
                    ntfsScanner.IgnoreDuplicatedFileIds = IgnoreDuplicatedFileIds;
                return _scanner.ScanAll(includeRemovable, includeNetworkDrives);
            }
            catch (ArgumentException)
            {
                // fallback
                (_scanner as NtfsScanner)?.Dispose();
                _scanner = new Win32ApiIndexer();
                return _scanner.ScanAll(includeRemovable, includeNetworkDrives);
            }
        }

        public List<FileEntry> Scan(string drive)
        {
            try
            {
                // Unlike the other scans, the duplicate-id setting is not applied before this
                // call.
                return _scanner.Scan(drive).ToList();
            }
            catch (Exception)
            {
                // fallback
                (_scanner as NtfsScanner)?.Dispose();
                _scanner = new Win32ApiIndexer();
                return _scanner.Scan(drive);
            }
        }
    }
}
