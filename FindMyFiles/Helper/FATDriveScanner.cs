/*
 * Builds a flat list of file entries by walking a folder tree depth first; the background scanner
 * uses it for drives that are not local NTFS. ScanDrive returns an empty list for a path that does
 * not exist, otherwise it creates one list that every ScanRecursive call appends to.
 */
using NorlaVex.FileSystemScanner;
using System;
using System.Collections.Generic;
using System.IO;

namespace FindMyFiles.Helper
{
    public class FATDriveScanner
    {
        public static List<FileEntry> ScanDrive(string drive)
        {
            var results = new List<FileEntry>();

            if (!Directory.Exists(drive))
                return results;

            ScanRecursive(drive, results);

            return results;
        }

        private static void ScanRecursive(string path, List<FileEntry> results)
        {
            try
            {
                foreach (var file in Directory.GetFiles(path))
                {
                    var info = new FileInfo(file);
                    // Path holds the containing folder, not the full file path, and AllocatedSize
                    // is set to the same length as RealSize; Name is assigned after construction.
                    var entry = new FileEntry
                    {
                        Path = info.DirectoryName,
                        CreationTime = info.CreationTime,
                        ModificationTime = info.LastWriteTime,
                        LastAccessTime = info.LastAccessTime,
                        Attributes = info.Attributes,
                        RealSize = info.Length,
                        AllocatedSize = info.Length,
                        FileType = EntryType.Archive
                    };
                    entry.Name = info.Name;
                    results.Add(entry);
                }
            }
            catch (Exception)
            {
                // Because this return comes before the subfolder loop, a folder whose files cannot
                // be listed is skipped together with all of its subfolders.
                return;
            }

            // Subfolders are visited only after every file of the current folder was added, so
            // entries appear folder by folder.
            foreach (var directory in Directory.GetDirectories(path))
            {
                ScanRecursive(directory, results);
            }
        }
    }
}
