/*
 * Keeps the in-memory file index in step with file system change events. ChangesCollectedSingle
 * takes a batch of watcher events and turns each one into removals and additions on FileIndex. For
 * removals it uses lookup entries built from the path alone. For additions it uses fresh entries
 * that GetFileEntry reads from disk. ChangesCollectedTest splits the same kind of batch into
 * separate path collections by change type without touching the index.
 */
using AbCommons.Commands;
using FindMyFiles.Helper;
using FindMyFiles.Model;
using FindMyFiles.Model.FilterTypes;
using FindMyFiles.Model.Indexer;
using OpenAbExtension.Linq;
using OpenAbExtension.Sys.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FindMyFiles.ViewModel.ViewModels
{
    public partial class FileSearchViewModel
    {
        public List<FileMediaTypeInformation> FileMediaTypes { get; set; }

        /// <summary>
        /// Handles events in list order, so a later event for the same path sees the index as
        /// earlier events left it. The isDirectory flag applies to the whole batch and sets the
        /// type on every lookup entry built for Changed and Renamed events.
        /// </summary>
        private void ChangesCollectedSingle(object sender, List<FileSystemEventArgs> files, bool isDirectory)
        {
            foreach (FileSystemEventArgs file in files)
            {
                switch (file.ChangeType)
                {
                    case WatcherChangeTypes.Changed:
                        var existsFile = new NorlaVex.FileSystemScanner.FileEntry() { Name = Path.GetFileName(file.FullPath), Path = Path.GetDirectoryName(file.FullPath) };
                        if (isDirectory)
                        {
                            existsFile.FileType = NorlaVex.FileSystemScanner.FileType.Directory;
                            existsFile.Attributes |= FileAttributes.Directory;
                        }
                        else
                        {
                            existsFile.FileType = NorlaVex.FileSystemScanner.FileType.File;
                        }
                        // Removing before adding replaces the old record, so its stored size and
                        // times are dropped rather than kept next to the new one.
                        FileIndex.RemoveFile(existsFile);                        
                        // GetFileEntry returns null when the path is gone or unreadable by now,
                        // and that result is passed on unchanged.
                        FileIndex.AddFile(GetFileEntry(file.FullPath));
                        break;
                    case WatcherChangeTypes.Created:
                        FileIndex.AddFile(GetFileEntry(file.FullPath));
                        break;
                    case WatcherChangeTypes.Deleted:
                        // The path no longer exists on disk, so only its name and parent folder
                        // from the event are used to find the index entry.
                        FileIndex.RemoveFile(new NorlaVex.FileSystemScanner.FileEntry() { Name = Path.GetFileName(file.FullPath), Path = Path.GetDirectoryName(file.FullPath) });
                        break;
                    case WatcherChangeTypes.Renamed:
                        // Renamed events arrive as RenamedEventArgs, whose OldFullPath names the
                        // entry to remove while FullPath is the new location to read.
                        var existsFileWithOldFile = new NorlaVex.FileSystemScanner.FileEntry() { Name = Path.GetFileName((file as RenamedEventArgs).OldFullPath), Path = Path.GetDirectoryName((file as RenamedEventArgs).OldFullPath) };
                        if (isDirectory)
                        {
                            existsFileWithOldFile.FileType = NorlaVex.FileSystemScanner.FileType.Directory;
                            existsFileWithOldFile.Attributes |= FileAttributes.Directory;
                        }
                        else
                        {
                            existsFileWithOldFile.FileType = NorlaVex.FileSystemScanner.FileType.File;
                        }
                        FileIndex.RemoveFile(existsFileWithOldFile);
                        FileIndex.AddFile(GetFileEntry(file.FullPath));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Deleted paths go into a HashSet, so repeated delete events for one path collapse to one
        /// record. Renames are kept as (old path, new path) pairs.
        /// </summary>
        public void ChangesCollectedTest(object sender, List<FileSystemEventArgs> files)
        {
            //Get all changed attributes
            var records = new HashSet<string>();
            var changed = new List<string>();
            var modifiedOrRenamedInformation = new List<Tuple<string, string>>();
            var newFiles = new List<string>();
            foreach (FileSystemEventArgs file in files)
            {
                switch (file.ChangeType)
                {
                    case WatcherChangeTypes.Changed:
                        changed.Add(file.FullPath);
                        break;
                    case WatcherChangeTypes.Created:
                        newFiles.Add(file.FullPath);
                        break;
                    case WatcherChangeTypes.Deleted:
                        records.Add(file.FullPath);
                        break;
                    case WatcherChangeTypes.Renamed:
                        modifiedOrRenamedInformation.Add(new Tuple<string, string>((file as RenamedEventArgs).OldFullPath, file.FullPath));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds an index entry from the current state on disk. The file check runs before the
        /// directory check, so a path that is a file yields FileType.File. Returns null if the path
        /// is neither or if reading its metadata throws.
        /// </summary>
        private NorlaVex.FileSystemScanner.FileEntry GetFileEntry(string fullpath)
        {
            FileInfo fileInfo;
            if (File.Exists(fullpath))
            {
                try
                {
                    // The path can vanish between the Exists check and these property reads, and
                    // the catch below turns that into null.
                    fileInfo = new FileInfo(fullpath);
                    return new NorlaVex.FileSystemScanner.FileEntry()
                    {
                        Name = fileInfo.Name,
                        Path = fileInfo.DirectoryName,
                        CreationTime = fileInfo.CreationTime,
                        ModificationTime = fileInfo.LastWriteTime,
                        Attributes = fileInfo.Attributes,
                        RealSize = fileInfo.Length,
                        LastAccessTime = fileInfo.LastAccessTime,
                        FileType = NorlaVex.FileSystemScanner.FileType.File,
                    };
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else if (Directory.Exists(fullpath))
            {
                try
                {
                    var directoryInfo = new DirectoryInfo(fullpath);
                    // For a root such as C:\, Parent is null, so reading FullName throws and the
                    // catch returns null.
                    return new NorlaVex.FileSystemScanner.FileEntry()
                    {
                        Name = directoryInfo.Name,
                        Path = directoryInfo.Parent.FullName,
                        CreationTime = directoryInfo.CreationTime,
                        ModificationTime = directoryInfo.LastWriteTime,
                        Attributes = directoryInfo.Attributes,
                        RealSize = 0,
                        LastAccessTime = directoryInfo.LastAccessTime,
                        FileType = NorlaVex.FileSystemScanner.FileType.Directory,
                    };
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        private FileWatcher _fileWatcher;
    }
}
