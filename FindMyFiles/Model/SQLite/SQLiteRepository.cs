/*
 * Stores scanned file entries in a SQLite database file and reads them back as FileEntry objects.
 * Each public operation opens its own connection through Connect and closes it when done. Connect
 * creates the schema the first time the file is missing. Most writing methods take one static lock
 * shared by every instance, while reads run without it. File times are stored as ISO 8601 text and
 * a UTC Timestamp per row records when it was last written; RemoveNonExistent uses that Timestamp
 * to drop rows not refreshed recently. Rows come back through ParseFileEntry, which splits
 * FullPath on backslashes into Path and Name.
 */
using MinoDor;
using NorlaVex.FileSystemScanner;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FindMyFiles.Model.SQLite
{
    public class SQLiteRepository:ISQLiteRepository
    {
        /// <summary>
        /// Scalar SQL function named REGEXP with two arguments. SQLite turns "X REGEXP Y" into
        /// regexp(Y, X), so args[0] is the pattern and args[1] is the value tested. In RemoveDrive
        /// this means args[0] is the built pattern and args[1] is FullPath.
        /// </summary>
        [SQLiteFunction(Name = "REGEXP", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class MyRegEx : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return System.Text.RegularExpressions.Regex.IsMatch(Convert.ToString(args[1]), Convert.ToString(args[0]));
            }
        }
        /// <summary>
        /// Path of the SQLite database file; set once by the constructor and used by every Connect
        /// call.
        /// </summary>
        private string _dbPath;
        
        /// <summary>
        /// Rejects a null, empty or whitespace-only path with a plain Exception. It does not check
        /// that the file exists, because Connect creates it on demand.
        /// </summary>
        public SQLiteRepository(string dBFilePath)
        {
            if (string.IsNullOrEmpty(dBFilePath) || string.IsNullOrWhiteSpace(dBFilePath))
                throw new Exception("Db Path is set to a wrong value!");

            _dbPath = dBFilePath;
        }

        /// <summary>
        /// Returns an open connection that the caller must close. The existence check has to come
        /// before Open, because opening a connection on a missing path creates an empty file and
        /// the check would then always pass. For a new file the schema is built, and then a fresh
        /// connection is opened and returned instead of the one used for the build. An exception is
        /// logged and the current value of conn is returned instead of being thrown; that value is
        /// null if the constructor failed.
        /// </summary>
        public SQLiteConnection Connect()
        {
            SQLiteConnection conn = null;
            try
            {
                bool createDBTables = false;
                if (new FileInfo(_dbPath).Exists == false)
                    createDBTables = true;

                conn = new SQLiteConnection("Data Source=" + _dbPath + ";Version=3;");
                conn.Open();

                if (createDBTables)
                {
                    this.CreateDBTables(conn); // Create Database Structure, if it does not exist
                    conn.Close();
                    conn.Dispose();
                    conn = new SQLiteConnection("Data Source=" + _dbPath + ";Version=3;");
                    conn.Open();
                    return conn;
                }

            }
            catch (Exception ex)
            {
                AbstractApplication.Log.Error("Could not connect to Database", ex);
            }
            return conn;

        }
        /// <summary>
        /// Wraps the single entry in a one-item list so it follows the same locked, transactional
        /// path as a batch.
        /// </summary>
        public void AddFileEntry(FileEntry fileEntry)
        {
            AddFileEntries(new List<FileEntry>() { fileEntry });
        }

        /// <summary>
        /// Prepares one INSERT OR REPLACE command and reuses it for every entry. The eight
        /// parameters are added with placeholder values only so that their positions exist;
        /// InsertReplaceFileEntry_Transaction then overwrites them by index. The order of the
        /// AddWithValue calls must therefore match indexes 0 to 7 there. FullPath is UNIQUE, so
        /// adding a path that is already stored replaces that row. The replacement row gets a new
        /// AUTOINCREMENT Id and a refreshed Timestamp.
        /// </summary>
        public void AddFileEntries(IList<FileEntry> fileEntries)
        {
            lock (fileOperationsLock)
            {
                var startTime = DateTime.Now;
                SQLiteConnection conn = null;
                SQLiteTransaction sqlite_trans = null;
                SQLiteCommand sqlite_cmd = null;
                try
                {
                    conn = Connect();
                    sqlite_trans = conn.BeginTransaction();
                    sqlite_cmd = conn.CreateCommand();
                    sqlite_cmd.CommandText = "INSERT OR REPLACE INTO Files(FullPath,AllocatedSize,LastAccessTime,ModificationTime,CreationTime,FileTypeId,Attributes,Timestamp) VALUES(@FullPath,@AllocatedSize,@LastAccessTime,@ModificationTime,@CreationTime,@FileTypeId,@Attributes,@Timestamp)";
                    sqlite_cmd.Parameters.AddWithValue("@FullPath", "");
                    sqlite_cmd.Parameters.AddWithValue("@AllocatedSize", "");
                    sqlite_cmd.Parameters.AddWithValue("@LastAccessTime", "");
                    sqlite_cmd.Parameters.AddWithValue("@ModificationTime", "");
                    sqlite_cmd.Parameters.AddWithValue("@CreationTime", "");
                    sqlite_cmd.Parameters.AddWithValue("@FileTypeId", "");  
                    sqlite_cmd.Parameters.AddWithValue("@Attributes", "");
                    sqlite_cmd.Parameters.AddWithValue("@Timestamp", ""); //Last time we modified it.
                    sqlite_cmd.Transaction = sqlite_trans;
                    for (int i = 0; i < fileEntries.Count; i++)
                    {
                        // Commits in batches of 100000 rows and opens a new transaction that the
                        // shared command is then bound to. For example, 250000 entries commit at
                        // i=100000 and at i=200000, and the last 50000 are committed in finally.
                        // The i != 0 test skips a commit before the first row.
                        if (i != 0 && i % 100000 == 0)
                        {
                            sqlite_trans.Commit();
                            sqlite_trans.Dispose();

                            sqlite_trans = conn.BeginTransaction();
                            sqlite_cmd.Transaction = sqlite_trans;
                        }

                        InsertReplaceFileEntry_Transaction(fileEntries[i], ref conn, ref sqlite_cmd);
                    }
                }
                catch (Exception ex)
                {
                    AbstractApplication.Log.Error(ex);
                    return;
                }
                finally
                {
                    // Finally also runs after the catch returns, so the rows executed before an
                    // exception are still committed. Each cleanup call has its own try, because
                    // any of these objects may still be null if Connect or BeginTransaction
                    // failed.
                    try { sqlite_trans.Commit(); } catch (Exception ex) { }
                    try { sqlite_trans.Dispose(); } catch (Exception ex) { }

                    try { sqlite_cmd.Dispose(); } catch (Exception ex) { }
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    try { conn.Close(); } catch (Exception ex) { }
                    try { conn.Dispose(); } catch (Exception ex) { }
                }
                var endTime = DateTime.Now;
                var totalTime = new TimeSpan(endTime.Subtract(startTime).Ticks);
            }
        }
        /// <summary>
        /// Fills the shared command's parameters by position and executes it inside the caller's
        /// current transaction. An exception for one entry is logged and swallowed, so the batch
        /// loop goes on with the next entry. The three file times are written with the
        /// offset-bearing ISO 8601 format that GetDateTimeFromTimeISO8601 parses back.
        /// </summary>
        private void InsertReplaceFileEntry_Transaction(FileEntry fileEntry, ref SQLiteConnection conn, ref SQLiteCommand sqlite_cmd)
        {
            try
            {
                sqlite_cmd.Parameters[0].Value = fileEntry.FullPath;
                sqlite_cmd.Parameters[1].Value = fileEntry.AllocatedSize;
                sqlite_cmd.Parameters[2].Value = GetDateTimeISO8601(fileEntry.LastAccessTime);
                sqlite_cmd.Parameters[3].Value = GetDateTimeISO8601(fileEntry.ModificationTime);
                sqlite_cmd.Parameters[4].Value = GetDateTimeISO8601(fileEntry.CreationTime);
                sqlite_cmd.Parameters[5].Value = fileEntry.FileType;
                sqlite_cmd.Parameters[6].Value = (int)fileEntry.Attributes;
                // Timestamp is the current UTC time in "yyyy-MM-dd HH:mm:ss" form, the same shape
                // SQLite's datetime() produces. This lets RemoveNonExistent compare it directly
                // with datetime('now'), which is also UTC.
                sqlite_cmd.Parameters[7].Value = GetSqliteDateTime(DateTime.Now.ToUniversalTime());
                sqlite_cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                AbstractApplication.Log.Error(ex);
            }
        }
        private void DeleteFileEntry_Transaction(FileEntry fileEntry, ref SQLiteConnection conn, ref SQLiteCommand sqlite_cmd)
        {
            try
            {
                sqlite_cmd.Parameters[0].Value = fileEntry.FullPath;
                sqlite_cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                AbstractApplication.Log.Error(ex);
            }
        }

        public void DeleteFileEntry(FileEntry fileEntry)
        {
            DeleteFileEntries(new List<FileEntry>() { fileEntry });
        }

        /// <summary>
        /// Mirrors AddFileEntries: one reused DELETE command, a commit every 100000 rows, and a
        /// final commit in finally. Rows deleted before an exception are kept deleted.
        /// </summary>
        public void DeleteFileEntries(IList<FileEntry> fileEntries)
        {
            lock (fileOperationsLock)
            {
                SQLiteConnection conn = null;
                SQLiteCommand sqlite_cmd = null;
                SQLiteTransaction sqlite_trans = null;
                try
                {
                    conn = this.Connect();
                    sqlite_cmd = conn.CreateCommand();
                    sqlite_cmd.CommandText = "DELETE FROM Files Where FullPath=@FullPath";
                    sqlite_cmd.Parameters.AddWithValue("@FullPath", "");
                    sqlite_trans = conn.BeginTransaction();
                    sqlite_cmd.Transaction = sqlite_trans;
                    for (int i = 0; i < fileEntries.Count; i++)
                    {
                        if (i != 0 && i % 100000 == 0)
                        {
                            sqlite_trans.Commit();
                            sqlite_trans.Dispose();

                            sqlite_trans = conn.BeginTransaction();
                            sqlite_cmd.Transaction = sqlite_trans;
                        }

                        DeleteFileEntry_Transaction(fileEntries[i], ref conn, ref sqlite_cmd);
                    }
                }
                catch (Exception ex)
                {
                    AbstractApplication.Log.Error(ex);
                }
                finally
                {
                    try { sqlite_trans.Commit(); } catch (Exception ex) { }
                    try { sqlite_trans.Dispose(); } catch (Exception ex) { }

                    try { sqlite_cmd.Dispose(); } catch (Exception ex) { }
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    try { conn.Close(); } catch (Exception ex) { }
                    try { conn.Dispose(); } catch (Exception ex) { }
                }
            }
        }

        /// <summary>
        /// Deletes by row Id. Because INSERT OR REPLACE assigns a new Id whenever a path is
        /// re-added, an Id stays valid only until its path is written again.
        /// </summary>
        public void DeleteFileEntry(int fileEntryId)
        {
            lock (fileOperationsLock)
            {
                SQLiteConnection conn = null;
                try
                {
                    conn = this.Connect();
                    SQLiteTransaction trans = conn.BeginTransaction();
                    SQLiteCommand sqlite_cmd = conn.CreateCommand();
                    sqlite_cmd.Transaction = trans;
                    sqlite_cmd.CommandText = "DELETE FROM Files Where Id=@Id";
                    sqlite_cmd.Parameters.AddWithValue("@Id", fileEntryId);
                    sqlite_cmd.ExecuteNonQuery();
                    trans.Commit();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    AbstractApplication.Log.Error(ex);
                }
                finally
                {
                    try { conn.Close(); } catch (Exception ex) { }
                }
            }


        }

        /// <summary>
        /// Prefix match with LIKE under NOCASE collation. For example, driveName "C:\" becomes the
        /// pattern "C:\%", which removes every path that starts with "c:\" or "C:\". A '%' or '_'
        /// inside driveName acts as a LIKE wildcard. A backslash has no escape meaning here,
        /// because no ESCAPE clause is given.
        /// </summary>
        public void DeleteFileEntriesByDriveName(string driveName)
        {
            lock (fileOperationsLock)
            {
                SQLiteConnection conn = null;
                try
                {
                    conn = this.Connect();
                    SQLiteTransaction trans = conn.BeginTransaction();
                    SQLiteCommand sqlite_cmd = conn.CreateCommand();
                    sqlite_cmd.Transaction = trans;

                    sqlite_cmd.CommandText = "DELETE FROM Files Where FullPath LIKE @Pattern COLLATE NOCASE;";
                    sqlite_cmd.Parameters.AddWithValue("@Pattern", driveName + "%");
                    sqlite_cmd.ExecuteNonQuery();
                    trans.Commit();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    AbstractApplication.Log.Error(ex);
                }
                finally
                {
                    try { conn.Close(); } catch (Exception ex) { }
                }
            }
        }



        /// <summary>
        /// Collects results for each drive in turn, each through its own connection. Overlapping
        /// prefixes such as "C:\" and "C:\Temp" return the shared rows twice.
        /// </summary>
        public IEnumerable<FileEntry> GetFileEntriesByDrives(IList<string> drives)
        {
            List<FileEntry> results = new List<FileEntry>();
            foreach (var drive in drives)
            {
                results.AddRange(GetFileEntriesByDrive(drive));
            }
            return results;
        }

        /// <summary>
        /// Same prefix rule as DeleteFileEntriesByDriveName, but it takes no lock. The SELECT
        /// column order must match the indexes read by ParseFileEntry. If a row fails to parse, the
        /// loop stops and the entries parsed so far are returned.
        /// </summary>
        public IEnumerable<FileEntry> GetFileEntriesByDrive(string driveName)
        {
            SQLiteConnection conn = null;
            List<FileEntry> entries = new List<FileEntry>();
            try
            {
                conn = this.Connect();
                SQLiteCommand sqlite_cmd = conn.CreateCommand();
                sqlite_cmd.CommandText = "Select FullPath,AllocatedSize,LastAccessTime,ModificationTime,CreationTime,FileTypeId,Attributes from files Where FullPath LIKE @Pattern COLLATE NOCASE; ";
                sqlite_cmd.Parameters.AddWithValue("@Pattern", driveName + "%");
                SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
                while (sqlite_datareader.Read())
                {
                    entries.Add(this.ParseFileEntry(sqlite_datareader));
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                AbstractApplication.Log.Error(ex);
                return entries;
            }
            finally
            {
                try { conn.Close(); } catch (Exception ex) { }
            }
            return entries.AsEnumerable();
        }

        /// <summary>
        /// Reads every row of Files into memory before returning, through the same column order and
        /// parse path as the other readers.
        /// </summary>
        public IEnumerable<FileEntry> GetAllFileEntries()
        {
            SQLiteConnection conn = null;
            List<FileEntry> entries = new List<FileEntry>();
            try
            {
                conn = this.Connect();
                SQLiteCommand sqlite_cmd = conn.CreateCommand();
                sqlite_cmd.CommandText = "Select FullPath,AllocatedSize,LastAccessTime,ModificationTime,CreationTime,FileTypeId,Attributes from files";
                SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
                while (sqlite_datareader.Read())
                {
                    entries.Add(this.ParseFileEntry(sqlite_datareader));
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                AbstractApplication.Log.Error(ex);
                return entries;
            }
            finally
            {
                try { conn.Close(); } catch (Exception ex) { }
            }

            return entries.AsEnumerable();
        }
        /// <summary>
        /// Runs one suffix query per extension on a single connection. Each reader is closed before
        /// the command is reused, and the parameters are cleared each time. A missing dot is added,
        /// so "txt" becomes the pattern "%.txt", which also matches "C:\a\NOTES.TXT". Supplying
        /// both "txt" and ".txt" returns the same rows twice.
        /// </summary>
        public IEnumerable<FileEntry> GetFileEntriesByExtensions(IList<string> extensions)
        {
            SQLiteConnection conn = null;
            List<FileEntry> entries = new List<FileEntry>();
            try
            {
                conn = this.Connect();
                SQLiteCommand sqlite_cmd = conn.CreateCommand();
                for(int i = 0; i < extensions.Count; i++)
                {
                    string extension = extensions[i];
                    if(!extension.StartsWith("."))
                    {
                        extension = "." + extension;
                    }
                    sqlite_cmd.CommandText = "Select FullPath,AllocatedSize,LastAccessTime,ModificationTime,CreationTime,FileTypeId,Attributes from files Where FullPath LIKE @Pattern COLLATE NOCASE;";
                    sqlite_cmd.Parameters.Clear();
                    sqlite_cmd.Parameters.AddWithValue("@Pattern", "%" + extension);
                    SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
                    while (sqlite_datareader.Read())
                    {
                        entries.Add(this.ParseFileEntry(sqlite_datareader));
                    }
                    try
                    {
                        sqlite_datareader.Close();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                AbstractApplication.Log.Error(ex);
                return entries;
            }
            finally
            {
                try { conn.Close(); } catch (Exception ex) { }
            }

            return entries.AsEnumerable();
        }

        /// <summary>
        /// Suffix match with no separator check. For example, the name "a.txt" yields "%a.txt",
        /// which matches both "C:\x\a.txt" and "C:\x\data.txt". A path that matches several names
        /// is added once per match.
        /// </summary>
        public IEnumerable<FileEntry> GetFileEntriesByNames(IList<string> names)
        {
            SQLiteConnection conn = null;
            List<FileEntry> entries = new List<FileEntry>();
            try
            {
                conn = this.Connect();
                SQLiteCommand sqlite_cmd = conn.CreateCommand();
                for (int i = 0; i < names.Count; i++)
                {
                    sqlite_cmd.CommandText = "Select FullPath,AllocatedSize,LastAccessTime,ModificationTime,CreationTime,FileTypeId,Attributes from files Where FullPath LIKE @Pattern COLLATE NOCASE;";
                    sqlite_cmd.Parameters.Clear();
                    sqlite_cmd.Parameters.AddWithValue("@Pattern", "%" + names[i]);
                    SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
                    while (sqlite_datareader.Read())
                    {
                        entries.Add(this.ParseFileEntry(sqlite_datareader));
                    }
                    try
                    {
                        sqlite_datareader.Close();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                AbstractApplication.Log.Error(ex);
                return entries;
            }
            finally
            {
                try { conn.Close(); } catch (Exception ex) { }
            }
            return entries.AsEnumerable();
        }

        /// <summary>
        /// searchExpression is inserted verbatim as the WHERE condition, so the caller must pass
        /// complete SQL text over the Files columns. " COLLATE NOCASE" is appended after it and
        /// binds to the last operand. For example, "FullPath LIKE '%.log'" runs as "... Where
        /// FullPath LIKE '%.log' COLLATE NOCASE;".
        /// </summary>
        public IEnumerable<FileEntry> SearchFileEntries(string searchExpression)
        {
            SQLiteConnection conn = null;
            List<FileEntry> entries = new List<FileEntry>();
            try
            {
                conn = this.Connect();
                SQLiteCommand sqlite_cmd = conn.CreateCommand();
                sqlite_cmd.CommandText = "Select FullPath,AllocatedSize,LastAccessTime,ModificationTime,CreationTime,FileTypeId,Attributes from files Where " + searchExpression + " COLLATE NOCASE;";
                SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
                while (sqlite_datareader.Read())
                {
                    entries.Add(this.ParseFileEntry(sqlite_datareader));
                }
                try
                {
                    sqlite_datareader.Close();
                }
                catch (Exception ex)
                {
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                AbstractApplication.Log.Error(ex);
                return entries;
            }
            finally
            {
                try { conn.Close(); } catch (Exception ex) { }
            }

            return entries.AsEnumerable();
        }


        /// <summary>
        /// Deletes through the REGEXP function, with the pattern anchored at the start of FullPath.
        /// Backslashes are doubled so that "C:\" becomes "^C:\\", which matches one literal
        /// backslash. Other regex characters in driveName keep their regex meaning. The match is
        /// case-sensitive, unlike DeleteFileEntriesByDriveName.
        /// </summary>
        public void RemoveDrive(string driveName)
        {
            lock (fileOperationsLock)
            {
                SQLiteConnection conn = null;
                try
                {
                    conn = this.Connect();

                    SQLiteTransaction trans = conn.BeginTransaction();
                    SQLiteCommand sqlite_cmd = conn.CreateCommand();
                    sqlite_cmd.Transaction = trans;

                    sqlite_cmd.CommandText = "DELETE FROM Files where FullPath REGEXP @Pattern";
                    sqlite_cmd.Parameters.AddWithValue("@Pattern", "^" + driveName.Replace("\\", "\\\\"));
                    sqlite_cmd.ExecuteNonQuery();
                    trans.Commit();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    AbstractApplication.Log.Error(ex);
                }
                finally
                {
                    try { conn.Close(); } catch (Exception ex) { }
                }
            }
        }

        /// <summary>
        /// Keeps only rows whose Timestamp was written within the last 30 minutes of UTC time. A
        /// row stamped at 10:00 UTC is deleted by a call made after 10:30 UTC. Entries must
        /// therefore be re-added through AddFileEntries shortly before this runs, or they are
        /// removed.
        /// </summary>
        public void RemoveNonExistent()
        {
            lock (fileOperationsLock)
            {
                SQLiteConnection conn = null;
                try
                {
                    conn = this.Connect();

                    SQLiteTransaction trans = conn.BeginTransaction();
                    SQLiteCommand sqlite_cmd = conn.CreateCommand();
                    sqlite_cmd.Transaction = trans;

                    sqlite_cmd.CommandText = "DELETE FROM Files where datetime(Files.Timestamp) < datetime('now','-30 minute');";
                    sqlite_cmd.ExecuteNonQuery();
                    trans.Commit();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    AbstractApplication.Log.Error(ex);
                }
                finally
                {
                    try { conn.Close(); } catch (Exception ex) { }
                }
            }
        }

        internal static string GENERAL_INFO_VERSION_KEY = "DbVersion";
        /// <summary>
        /// GeneralInfo key under which UpdateDBLastChange stores its time.
        /// </summary>
        static private string GENERAL_INFO_LAST_CHANGED_KEY = "LastChanged";
        internal static string GENERAL_INFO_REVISION_KEY = "DbRevision";
        internal static int CURRENT_DATABASE_VERSION = 1;
        internal static int CURRENT_DATABASE_REVISION = 1;

        #region Setup SQLite Database and handle general info

        /// <summary>
        /// Runs the whole schema as one multi-statement script inside its own BEGIN/COMMIT. Every
        /// CREATE uses IF NOT EXISTS, so running it again on an existing database changes nothing.
        /// The UNIQUE constraint on Files.FullPath is the conflict target INSERT OR REPLACE depends
        /// on, and the UNIQUE constraint on GeneralInfo.key is what SetGeneralInfo's ON CONFLICT
        /// clause needs. In this class the FileTypes, FileAttributes and FileId_FileAttributesId
        /// tables are only emptied, by ClearDatabase.
        /// </summary>
        public void CreateDBTables(SQLiteConnection conn)
        {
            string query = @"
            BEGIN TRANSACTION;
            CREATE TABLE IF NOT EXISTS 'FileTypes' (
	            'Id'	INTEGER NOT NULL,
	            'TypeName'	TEXT NOT NULL UNIQUE,
	            PRIMARY KEY('Id')
            );
            CREATE TABLE IF NOT EXISTS 'FileAttributes' (
	            'Id'	INTEGER NOT NULL,
	            'AttributeName'	INTEGER NOT NULL,
	            PRIMARY KEY('Id')
            );
            CREATE TABLE IF NOT EXISTS 'FileId_FileAttributesId' (
	            'FileId'	INTEGER NOT NULL,
	            'FileAttributeId'	INTEGER NOT NULL,
	            PRIMARY KEY('FileId','FileAttributeId')
            );
            CREATE TABLE IF NOT EXISTS 'GeneralInfo' (
	            'key'	TEXT UNIQUE,
	            'value'	TEXT
            );
            CREATE TABLE IF NOT EXISTS 'Files' (
	            'Id'	INTEGER NOT NULL,
	            'FullPath'	TEXT NOT NULL UNIQUE,
	            'AllocatedSize'	INTEGER NOT NULL DEFAULT 0,
	            'LastAccessTime'	TEXT NOT NULL,
	            'ModificationTime'	TEXT NOT NULL,
	            'CreationTime'	TEXT NOT NULL,
	            'FileTypeId'	INTEGER NOT NULL,
	            'Timestamp'	TEXT NOT NULL,
	            'Attributes'	INTEGER NOT NULL,
	            PRIMARY KEY('Id' AUTOINCREMENT)
            );
            CREATE INDEX IF NOT EXISTS 'Date_Index' ON 'Files' (
	            'CreationTime'	DESC,
	            'FullPath',
	            'AllocatedSize',
	            'LastAccessTime',
	            'ModificationTime',
	            'FileTypeId',
	            'Timestamp'
            );
            CREATE INDEX IF NOT EXISTS 'Name_Index' ON 'Files' (
	            'FullPath',
	            'AllocatedSize',
	            'LastAccessTime',
	            'ModificationTime',
	            'CreationTime',
	            'FileTypeId',
	            'Timestamp'
            );
            COMMIT;
            ";
            var command = conn.CreateCommand();
            command.CommandText = query;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Empties all five tables but keeps the schema, and takes no lock. Each DELETE commits on
        /// its own because no transaction is open. Any exception ends the sequence and is
        /// discarded, so the tables after the failing one keep their rows.
        /// </summary>
        public void ClearDatabase()
        {
            SQLiteConnection conn = null;
            try
            {
                conn = this.Connect();
                
                SQLiteCommand FileAttrCommand = conn.CreateCommand();
                FileAttrCommand.CommandText = "DELETE FROM FileAttributes";
                FileAttrCommand.ExecuteNonQuery();

                SQLiteCommand FileIdFileAttrIdCommand = conn.CreateCommand();
                FileIdFileAttrIdCommand.CommandText = "DELETE FROM FileId_FileAttributesId";
                FileIdFileAttrIdCommand.ExecuteNonQuery();

                SQLiteCommand FileTypesCommand = conn.CreateCommand();
                FileTypesCommand.CommandText = "DELETE FROM FileTypes";
                FileTypesCommand.ExecuteNonQuery();

                SQLiteCommand FilesCommand = conn.CreateCommand();
                FilesCommand.CommandText = "DELETE FROM Files";
                FilesCommand.ExecuteNonQuery();

                SQLiteCommand GeneralInfoCommand = conn.CreateCommand();
                GeneralInfoCommand.CommandText = "DELETE FROM GeneralInfo";
                GeneralInfoCommand.ExecuteNonQuery();

                conn.Close();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                try { conn.Close(); } catch (Exception ex) { }
            }



        }
        /// <summary>
        /// Upsert on the caller's connection, which it neither opens nor closes. ON CONFLICT(key)
        /// works only because GeneralInfo.key is UNIQUE. A null or whitespace key throws
        /// ArgumentOutOfRangeException before any SQL runs.
        /// </summary>
        public void SetGeneralInfo(string key, string value, SQLiteConnection conn)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentOutOfRangeException("key", "\"key\" may not be empty or null, as it must be unique.");

            var command = conn.CreateCommand();
            command.CommandText = "INSERT INTO GeneralInfo(key,value) VALUES (@key, @value) ON CONFLICT(key) DO UPDATE SET value=excluded.value";
            command.Parameters.AddWithValue("@key", key);
            command.Parameters.AddWithValue("@value", value);
            command.ExecuteNonQuery();
        }
        /// <summary>
        /// Stores the current local time in ISO 8601 form, with its UTC offset, under the
        /// LastChanged key.
        /// </summary>
        public void UpdateDBLastChange(SQLiteConnection conn)
        {
            this.SetGeneralInfo(SQLiteRepository.GENERAL_INFO_LAST_CHANGED_KEY, GetDateTimeISO8601(DateTime.Now), conn);
        }

        /// <summary>
        /// Returns string.Empty when the key is absent. The UNIQUE key allows at most one matching
        /// row, so the loop reads at most one value. The reader is closed, but the connection stays
        /// the caller's to manage.
        /// </summary>
        public string GetGeneralInfo(string key, SQLiteConnection conn)
        {
            SQLiteCommand sqlite_cmd = conn.CreateCommand();
            sqlite_cmd.CommandText = "SELECT key,value FROM GeneralInfo where key = @key";
            sqlite_cmd.Parameters.AddWithValue("@key", key);
            SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
            string value = string.Empty;
            while (sqlite_datareader.Read())
            {
                value = sqlite_datareader.GetString(1);
            }
            sqlite_datareader.Close();
            return value;
        }


        /// <summary>
        /// The "K" specifier accepts "Z", an offset such as "+02:00", or nothing. With an offset or
        /// "Z", ParseExact returns the matching local time. The write format has no fractional
        /// seconds, so times read back are truncated to whole seconds.
        /// </summary>
        public DateTime GetDateTimeFromTimeISO8601(string SqlDateString)
        {
            return DateTime.ParseExact(SqlDateString, "yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Invariant culture fixes the separators, whatever the machine's culture settings. The
        /// caller is expected to pass a UTC value, as InsertReplaceFileEntry_Transaction does.
        /// </summary>
        public string GetSqliteDateTime(DateTime date)
        {
            // Used for Timestamp row
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// The "K" output depends on DateTime.Kind: "Z" for Utc, "+hh:mm" for Local, and nothing
        /// for Unspecified. A file time's offset is kept only if its Kind is set.
        /// </summary>
        public string GetDateTimeISO8601(DateTime date)
        {
            return date.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture);
        }
        #endregion

        #region Parse Sqlite DataReader
        /// <summary>
        /// Reads only column 0 and derives Path and Name through FileInfo rather than by splitting
        /// the string.
        /// </summary>
        private FileEntry ParseFileEntrySmall(SQLiteDataReader sqlite_datareader)
        {
            FileEntry data = new FileEntry();
            FileInfo info = new FileInfo(sqlite_datareader.GetString(0));
            data.Path = info.Directory.FullName;
            data.Name = info.Name;
            return data;
        }
        /// <summary>
        /// Expects values boxed as the SQLite provider returns them, in the same column order as
        /// the SELECT lists. INTEGER columns arrive as long, so FileType and Attributes are unboxed
        /// to long before being narrowed to int.
        /// </summary>
        private FileEntry ParseFileEntryArray(object[] array)
        {
            FileEntry data = new FileEntry();
            string FullPath = (string)array[0];
            data.AllocatedSize = (long)array[1];

            data.LastAccessTime = GetDateTimeFromTimeISO8601((string)array[2]);

            data.ModificationTime = GetDateTimeFromTimeISO8601((string)array[3]);

            data.CreationTime = GetDateTimeFromTimeISO8601((string)array[4]);

            data.FileType = (int)(long)array[5];
            data.Attributes = (FileAttributes)(int)(long)array[6];
            var split = FullPath.Split('\\');
            data.Name = split[split.Length - 1];
            data.Path = FullPath.Substring(0, Math.Max(FullPath.LastIndexOf('\\'), 0));
            return data;
        }
        /// <summary>
        /// Column indexes 0 to 6 must match the order of the SELECT lists. For "C:\dir\a.txt", Name
        /// is "a.txt" and Path is "C:\dir". For "C:\a.txt", Path is "C:", with no trailing
        /// backslash. For a path with no backslash, LastIndexOf returns -1, Math.Max turns that
        /// into 0, and Path becomes "".
        /// </summary>
        private FileEntry ParseFileEntry(SQLiteDataReader sqlite_datareader)
        {
            FileEntry data = new FileEntry();
            string FullPath = sqlite_datareader.GetString(0);
            data.AllocatedSize = sqlite_datareader.GetInt64(1);

            data.LastAccessTime = GetDateTimeFromTimeISO8601(sqlite_datareader.GetString(2));

            data.ModificationTime = GetDateTimeFromTimeISO8601(sqlite_datareader.GetString(3));

            data.CreationTime = GetDateTimeFromTimeISO8601(sqlite_datareader.GetString(4));

            data.FileType = sqlite_datareader.GetInt32(5);
            data.Attributes = (FileAttributes)sqlite_datareader.GetInt32(6);
            var split = FullPath.Split('\\');
            data.Name = split[split.Length-1];
            data.Path = FullPath.Substring(0, Math.Max(FullPath.LastIndexOf('\\'), 0));
            return data;
        }
        #endregion


        /// <summary>
        /// Static, so it is shared by every SQLiteRepository in the process, even ones with
        /// different database paths. Only the insert and delete methods acquire it. The read
        /// methods and ClearDatabase do not.
        /// </summary>
        static private readonly object fileOperationsLock = new object();
    }
}
