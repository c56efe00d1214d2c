using NorlaVex.FileSystemScanner;
using FindMyFiles.Properties;
using OpenAbExtension.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using zNTFS;

namespace FindMyFiles.Model.SQLite
{
    /// <summary>
    /// Persistent store for file entries. SqliteFileIndex pairs every single add or remove with a
    /// call here, made under its list lock.
    /// </summary>
    public interface ISQLiteRepository
    {
        SQLiteConnection Connect();
        void AddFileEntry(FileEntry fileEntry);
        void AddFileEntries(IList<FileEntry> fileEntries);
        void DeleteFileEntry(FileEntry fileEntry);
        void DeleteFileEntries(IList<FileEntry> fileEntries);
        void DeleteFileEntry(int fileEntryId);
        IEnumerable<FileEntry> GetFileEntriesByExtensions(IList<string> extensions);
        IEnumerable<FileEntry> GetFileEntriesByNames(IList<string> names);
        IEnumerable<FileEntry> SearchFileEntries(string searchExpression);
        void DeleteFileEntriesByDriveName(string driveName);
        IEnumerable<FileEntry> GetFileEntriesByDrive(string driveName);
        IEnumerable<FileEntry> GetFileEntriesByDrives(IList<string> drives);
        IEnumerable<FileEntry> GetAllFileEntries();
        void RemoveNonExistent();
        void RemoveDrive(string driveName);
        void CreateDBTables(SQLiteConnection conn);
        void ClearDatabase();
        void SetGeneralInfo(string key, string value, SQLiteConnection conn);
        void UpdateDBLastChange(SQLiteConnection conn);
        string GetGeneralInfo(string key, SQLiteConnection conn);
        /// <summary>
        /// Dates are stored as ISO 8601 strings. This method and GetDateTimeISO8601 convert in each
        /// direction.
        /// </summary>
        DateTime GetDateTimeFromTimeISO8601(String SqlDateString);
        string GetDateTimeISO8601(DateTime date);
    }
}
