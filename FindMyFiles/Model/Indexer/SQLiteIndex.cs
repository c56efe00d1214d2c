/*
 * Stores scanned file entries in a SQLite table and reads them back through caller-supplied SQL.
 * The database is either a file on disk or an in-memory database. Every new connection to :memory:
 * gets its own empty database, so in-memory mode keeps one connection for the object's whole life.
 * File mode opens a fresh connection for each read in getList, and Close drops the shared one.
 * Open or OpenOrCreate must run before CreateTable, addIndex, CreateDBIndex or Cleanup, which all
 * use the shared connection.
 */
namespace FindMyFiles.Model.Indexer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using System.Text;
    using System.Threading;
    using NorlaVex.FileSystemScanner;
    using Helper;

    public class SQLiteIndex
    {
        private const string MemDbString = ":memory:";

        /// <summary>
        /// Given to each connection as DefaultTimeout, the default timeout for commands created on
        /// it.
        /// </summary>
        private const int ConnectionDefaultTimeout = 1000;

        /// <summary>
        /// Data source used by CreateAndOpenConnection: Open stores the path or :memory:, while
        /// OpenOrCreate stores the given path as is.
        /// </summary>
        private string _dbFile;

        /// <summary>
        /// Shared connection. In memory mode, replacing it (as OpenOrCreate always does) leaves
        /// this object with a new, empty database.
        /// </summary>
        private SQLiteConnection _connection;

        private readonly bool _useMemDb;

        private string _insertCommand = "INSERT INTO indextable (path, fileName, filetype) VALUES(@path,@fileName,@handleTypeChar)";

        private StringBuilder sb = new StringBuilder("INSERT INTO indextable (path, fileName, filetype) ");

        public SQLiteIndex(bool useMemoryDatabase)
        {
            this._useMemDb = useMemoryDatabase;
        }

        /// <summary>
        /// Opens an existing database. A null path throws ArgumentNullException in both modes, and
        /// in file mode a missing file throws FileNotFoundException instead of being created. An
        /// existing connection is reused: in memory mode whenever one is present, in file mode only
        /// while its state is Open. Connection failures arrive wrapped in a SQLiteException.
        /// </summary>
        public void Open(string db)
        {
            try
            {
                if (db != null)
                {
                    if (!File.Exists(db) && !this._useMemDb)
                    {
                        throw new FileNotFoundException(db);
                    }
                    else
                    {
                        this._dbFile = this._useMemDb ? MemDbString : db;
                        try
                        {
                            if (this._useMemDb)
                            {
                                // For in-memory DBs we must use the same connection
                                if (this._connection == null)
                                {
                                    this._connection = this.CreateAndOpenConnection();
                                }
                            }
                            else
                            {
                                if (this._connection == null)
                                {
                                    this._connection = this.CreateAndOpenConnection();
                                }
                                else if (this._connection.State != ConnectionState.Open)
                                {
                                    this._connection = this.CreateAndOpenConnection();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            throw new SQLiteException("Error", e);
                        }
                    }
                }
                else
                {
                    throw new ArgumentNullException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Makes up to three attempts, pausing 100 ms after the first and second failures. The
        /// third failure throws with the connection string in the message and the last error as the
        /// inner exception.
        /// </summary>
        private SQLiteConnection CreateAndOpenConnection()
        {
            var connectionString = "Data Source=" + this._dbFile;

            // Try 3 times. If it doesn't work, the system is in a really bad state anyway
            for (var c = 1; c <= 3; c++)
            {
                try
                {
                    var conn = new SQLiteConnection(connectionString) { DefaultTimeout = ConnectionDefaultTimeout };
                    conn.Open();

                    return conn;
                }
                catch (Exception e)
                {
                    if (c >= 3)
                    {
                        throw new Exception($"Exception while creating connection. Connection string: '{connectionString}'.", e);
                    }

                    Thread.Sleep(100);
                }
            }

            // The loop always returns or throws on its third pass; this line only gives C# a final
            // statement on every path.
            throw new Exception($"Exception while creating connection. Connection string: '{connectionString}'.");
        }

        /// <summary>
        /// Opens the database, first creating an empty file if none exists, which SQLite then
        /// treats as a new database. In memory mode the path may be null; it is only stored, and
        /// the connection always uses :memory:. Unlike Open, this always replaces the shared
        /// connection with a new one.
        /// </summary>
        public void OpenOrCreate(string db, string[] drives = null)
        {
            if (db != null || this._useMemDb)
            {
                try
                {
                    if (File.Exists(db) || this._useMemDb)
                    {
                        this._dbFile = db;
                    }
                    else
                    {
                        File.Create(db).Close();
                        this._dbFile = db;
                    }
                }
                catch (Exception e)
                {
                    throw new IOException("File not exists and can´t be created", e);
                }

                try
                {
                    var connectionString = "Data Source=" + (this._useMemDb ? MemDbString : this._dbFile);
                    this._connection = new SQLiteConnection(connectionString) { DefaultTimeout = ConnectionDefaultTimeout };
                    this._connection.Open();
                }
                catch (Exception e)
                {
                    throw new SQLiteException("Error initialing Database '" + this._connection.ConnectionString + "': ", e);
                }
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Rebuilds indextable from scratch. The drop discards all existing rows together with the
        /// table's indexes, which lets CreateDBIndex run again afterwards.
        /// </summary>
        public void CreateTable()
        {
            try
            {
                var sql = "DROP TABLE IF EXISTS indextable";

                using (var dropCommand = this._connection.CreateCommand())
                {
                    dropCommand.CommandType = CommandType.Text;
                    dropCommand.CommandText = sql;
                    dropCommand.ExecuteScalar();
                }

                StringBuilder sb;

                var query = "PRAGMA case_sensitive_like = OFF;CREATE TABLE IF NOT EXISTS ";

                sb = new StringBuilder(string.Concat(query));
                sb.Append("indextable");

                // Name, Path and FullPath reject NULL by failing the insert. getList casts every
                // column straight to a .NET type, so the declared types and those casts must stay
                // in step. A NULL in any column it reads makes reading that row throw.
                var command = @"([Name] TEXT NOT NULL ON CONFLICT FAIL,
                [Path] TEXT NOT NULL ON CONFLICT FAIL,
                [FullPath] TEXT NOT NULL ON CONFLICT FAIL,
                [RealSize] LARGEINT,
                [AllocatedSize] LARGEINT,
                [LastAccessTime] DATETIME,
                [ModificationTime] DATETIME,
                [CreationTime] DATETIME,
                [ParentId] LARGEUINT,
                [FileType] INT,
                [Usn] LARGEUINT,
                [Id] LARGEUINT,
                [Quota] LARGEUINT);";

                sb.Append(command);

                var createCommand = sb.ToString();
                using (var cmd = this._connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = createCommand;
                    cmd.ExecuteScalar();
                }
            }
            catch (Exception e)
            {
                throw new SQLiteException("Error", e);
            }
        }

        /// <summary>
        /// Adds case-insensitive indexes on Path, Name and FullPath. The statements have no IF NOT
        /// EXISTS, so a second call fails unless CreateTable has dropped the table in between.
        /// </summary>
        public void CreateDBIndex()
        {
            StringBuilder s = new StringBuilder();
            s.Append("CREATE INDEX IDX_indextable_path ON indextable(Path collate nocase);");
            s.Append("CREATE INDEX IDX_indextable_fileName ON indextable(Name collate nocase);");
            s.Append("CREATE INDEX IDX_indextable_filetype ON indextable(FullPath collate nocase);");

            string sql = s.ToString();

            using (var dropCommand = this._connection.CreateCommand())
            {
                dropCommand.CommandType = CommandType.Text;
                dropCommand.CommandText = sql;
                dropCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// File mode closes and clears the connection so the next Open makes a new one. Memory mode
        /// keeps it open, because closing it would discard the database.
        /// </summary>
        public void Close()
        {
            if (this._connection != null)
            {
                if (!this._useMemDb)
                {
                    this._connection.Close();
                    this._connection = null;
                }
            }
        }

        /// <summary>
        /// VACUUM rebuilds the database to reclaim free pages; any error comes back wrapped in a
        /// SQLiteException.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                using (var cmd = new SQLiteCommand("Vacuum", this._connection))
                {
                    cmd.ExecuteScalar();
                }
            }
            catch (Exception e)
            {
                throw new SQLiteException("Error", e);
            }
        }


        /// <summary>
        /// Runs the given SQL and maps each row to a FileEntry, so the query must return the twelve
        /// columns read below (FullPath is not read back). An example is SELECT * FROM indextable
        /// WHERE Name LIKE '%report%'. Up to three attempts are made 50 ms apart, each starting a
        /// new list so rows from a failed attempt are not kept. The last failure throws with the
        /// SQL text as its message.
        /// </summary>
        public List<FileEntry> getList(string command)
        {
            const int maxAttempts = 3;

            for (var attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {   
                    List<FileEntry> lst = new List<FileEntry>();
                    // In file mode each attempt opens its own connection and closes it after
                    // reading; in memory mode only the shared connection can see the data.
                    var connection = this._useMemDb ? this._connection : this.CreateAndOpenConnection();

                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = command;
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                FileEntry fileEntry = new FileEntry();
                                fileEntry.Name = (string)reader["Name"];
                                fileEntry.Path = (string)reader["Path"];
                                fileEntry.RealSize = (long)reader["RealSize"];
                                fileEntry.AllocatedSize = (long)reader["AllocatedSize"];
                                fileEntry.LastAccessTime = (DateTime)reader["LastAccessTime"];
                                fileEntry.ModificationTime = (DateTime)reader["ModificationTime"];
                                fileEntry.CreationTime = (DateTime)reader["CreationTime"];
                                // In the default unchecked context this reinterprets the stored
                                // 64-bit value, so -1 becomes 18446744073709551615.
                                fileEntry.ParentId = (ulong)(long)reader["ParentId"];
                                fileEntry.FileType = (int)reader["FileType"];
                                fileEntry.Usn = (ulong)(long)reader["Usn"];
                                fileEntry.Id = (ulong)(long)reader["Id"];
                                fileEntry.Quota = (ulong)(long)reader["Quota"];
                                lst.Add(fileEntry);
                            }
                        }
                    }

                    if (!this._useMemDb)
                    {
                        connection.Close();
                        connection = null;
                    }

                    return lst;
                }
                catch (Exception e)
                {
                    if (attempt >= maxAttempts)
                    {
                        throw new Exception(command ?? "empty command", e);
                    }

                    Thread.Sleep(50);
                }
            }

            // Not reached, because the last attempt already throws.
            throw new Exception(command + " Using MemDb: " + this._useMemDb + " Connection: " + this._connection.ConnectionString);
        }

        /// <summary>
        /// Inserts every entry in one transaction on the shared connection, so either all rows are
        /// committed or, when an insert fails, the transaction is disposed uncommitted and the
        /// error is rethrown as a SQLiteException. The lock serialises calls on the same instance.
        /// An empty list returns before any transaction starts.
        /// </summary>
        public void addIndex(List<FileEntry> entries)
        {
            lock (this)
            {
                if (entries.Count == 0)
                {
                    return;
                }
                try
                {
                    using (var trans = this._connection.BeginTransaction())
                    {
                        foreach (var fileEntry in entries)
                        {
                            using (var command = this.GetInsertCommand(fileEntry))
                            {
                                command.ExecuteScalar();
                            }
                        }

                        trans.Commit();
                    }
                }
                catch (Exception e)
                {
                    throw new SQLiteException("Error", e);
                }
            }
        }

        /// <summary>
        /// Builds a parameterised insert for one entry, binding all thirteen columns by name. The
        /// caller owns the command and must dispose it. Because it is created on the shared
        /// connection, it runs inside the transaction open there.
        /// </summary>
        private SQLiteCommand GetInsertCommand(FileEntry entry)
        {
            StringBuilder sb = new StringBuilder("INSERT INTO indextable (Name, Path, FullPath, RealSize, AllocatedSize, LastAccessTime, ModificationTime, CreationTime, ParentId, FileType, Usn, Id, Quota) ");
            sb.Append("VALUES(");
            sb.Append("@Name, @Path, @FullPath, @RealSize, @AllocatedSize, @LastAccessTime, @ModificationTime, @CreationTime, @ParentId, @FileType, @Usn, @Id, @Quota");
            sb.Append(")");

            string sql = sb.ToString();

            var cmd = this._connection.CreateCommand();

            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Add(new SQLiteParameter("@Name", entry.Name));
            cmd.Parameters.Add(new SQLiteParameter("@Path", entry.Path));
            cmd.Parameters.Add(new SQLiteParameter("@FullPath", entry.FullPath));
            cmd.Parameters.Add(new SQLiteParameter("@RealSize", entry.RealSize));
            cmd.Parameters.Add(new SQLiteParameter("@AllocatedSize", entry.AllocatedSize));
            cmd.Parameters.Add(new SQLiteParameter("@LastAccessTime", entry.LastAccessTime));
            cmd.Parameters.Add(new SQLiteParameter("@ModificationTime", entry.ModificationTime));
            cmd.Parameters.Add(new SQLiteParameter("@CreationTime", entry.CreationTime));
            cmd.Parameters.Add(new SQLiteParameter("@ParentId", entry.ParentId));
            cmd.Parameters.Add(new SQLiteParameter("@FileType", entry.FileType));
            cmd.Parameters.Add(new SQLiteParameter("@Usn", entry.Usn));
            cmd.Parameters.Add(new SQLiteParameter("@Id", entry.Id));
            cmd.Parameters.Add(new SQLiteParameter("@Quota", entry.Quota));

            return cmd;
        }



        /// <summary>
        /// Prepares text for SQL literals by doubling single quotes and turning [ into [[], which a
        /// GLOB pattern matches as a literal bracket. For example, it's [draft] becomes it''s
        /// [[]draft], and null stays null.
        /// </summary>
        public static string EscapeCharacters(string s)
        {
            return s?.Replace("'", "''").Replace("[", "[[]");
        }
    }
}
