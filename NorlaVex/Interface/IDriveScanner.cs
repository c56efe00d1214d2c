/*
 * Contract for drive scanners: lazy or list results for one drive, or a list over all drives.
 */
using System.Collections.Generic;
using NorlaVex.FileSystemScanner;

namespace NorlaVex.Interface
{
    public interface IDriveScanner
    {
        IEnumerable<FileEntry> ScanEnumerable(string drive);
        List<FileEntry> Scan(string drive);
        List<FileEntry> ScanAll(bool includeRemovable, bool includeNetworkDrives);
    }
}
