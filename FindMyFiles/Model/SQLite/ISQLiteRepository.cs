/*
 * Contract for keeping file entries in a SQLite database: adding and deleting entries singly or in
 * batches, querying by extension, name, drive or search expression, and removing whole drives or
 * entries no longer present. It also creates tables, clears the database, keeps a key-value store
 * of general info with a last-change record, and converts dates to and from ISO 8601 strings.
 */
using NorlaVex.FileSystemScanner;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace FindMyFiles.Model.SQLite
{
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
        /// <summary>
        /// The background scanner calls this once at the end of each scan pass.
        /// </summary>
        void RemoveNonExistent();
        void RemoveDrive(string driveName);
        void CreateDBTables(SQLiteConnection conn);
        void ClearDatabase();
        /// <summary>
        /// The methods that take a SQLiteConnection let a caller reuse one open connection, such as
        /// one returned by Connect.
        /// </summary>
        void SetGeneralInfo(string key, string value, SQLiteConnection conn);
        void UpdateDBLastChange(SQLiteConnection conn);
        string GetGeneralInfo(string key, SQLiteConnection conn);
        DateTime GetDateTimeFromTimeISO8601(string SqlDateString);
        string GetDateTimeISO8601(DateTime date);
    }
}
