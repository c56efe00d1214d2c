/*
 * Builds a small folder tree and a SQLite database under a fresh temporary folder, then scans it,
 * stores it and searches it. The scan result feeds both the repository tests and SqliteFileIndex,
 * whose AddFiles writes through to the same repository. Files holds the result of the last Filter
 * or Sort. Dispose deletes the whole folder, database and log included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AbCommons.Helper;
using FindMyFiles.Helper;
using FindMyFiles.Model;
using FindMyFiles.Model.Enums;
using FindMyFiles.Model.Indexer;
using FindMyFiles.Model.SQLite;
using MinoDor;
using NorlaVex.FileSystemScanner;
using Xunit;

namespace FindMyFiles.Tests
{
    /// <summary>
    /// The folder walk, the SQLite repository and SqliteFileIndex as FileSearchViewModel joins
    /// them, on a temporary folder tree and a temporary database.
    /// </summary>
    public class IndexTests : IDisposable
    {
        /// <summary>
        /// The "N" GUID gives 32 hex digits, so every test instance gets its own folder and
        /// database.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fmf" + Guid.NewGuid().ToString("N"));
        private readonly SQLiteRepository _repository;

        public IndexTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Docs", "Sub"));
            File.WriteAllText(Path.Combine(_dir, "Docs", "report_final.txt"), "12345");
            File.WriteAllText(Path.Combine(_dir, "Docs", "Sub", "notes.log"), "1");
            // Sizes 5, 1 and 3000 characters; the size filter and the size sort below rely on
            // these three values.
            File.WriteAllText(Path.Combine(_dir, "big.bin"), new string('x', 3000));
            // Log is static on AbstractApplication, so each test instance points it at a log
            // inside its own folder.
            AbstractApplication.Log = new Log(Path.Combine(_dir, "log.txt"));
            _repository = new SQLiteRepository(Path.Combine(_dir, "index.db"));
        }

        public void Dispose() => Directory.Delete(_dir, true);

        private static FileEntry Entry(string path, string name, long size = 0)
            => new FileEntry { Path = path, Name = name, AllocatedSize = size, FileType = EntryType.Archive };

        [Fact]
        public void FolderWalk_ListsEveryFileAsFile()
        {
            // Only files are listed, so the folders Docs and Sub do not appear among the names.
            var entries = FATDriveScanner.ScanDrive(_dir);

            Assert.Equal(new[] { "big.bin", "notes.log", "report_final.txt" }, entries.Select(e => e.Name).OrderBy(n => n));
            Assert.All(entries, e => Assert.Equal(EntryType.Archive, e.FileType));
            // A folder that does not exist yields an empty list rather than an exception.
            Assert.Empty(FATDriveScanner.ScanDrive(Path.Combine(_dir, "missing")));
        }

        [Fact]
        public void Repository_StoresReadsAndRemovesADrive()
        {
            _repository.AddFileEntries(FATDriveScanner.ScanDrive(_dir));
            // With an empty path the full name is split on storing: the test expects name "Docs"
            // and path "D:\Docs".
            _repository.AddFileEntry(Entry("", "D:\\Docs\\Docs", 7));

            Assert.Equal(4, _repository.GetAllFileEntries().Count());
            var stored = _repository.GetFileEntriesByDrive("D:\\").Single();
            Assert.Equal(("Docs", "D:\\Docs", 7L), (stored.Name, stored.Path, stored.AllocatedSize));

            // Removing the scanned folder drops its three files and keeps the D: entry.
            _repository.RemoveDrive(_dir);
            Assert.Equal("D:\\Docs", _repository.GetAllFileEntries().Single().Path);
        }

        [Fact]
        public void Repository_GeneralInfoKeepsTheLastValue()
        {
            using (var conn = _repository.Connect())
            {
                // Setting the same key twice keeps only the later value, "2".
                _repository.SetGeneralInfo("DbVersion", "1", conn);
                _repository.SetGeneralInfo("DbVersion", "2", conn);
                _repository.UpdateDBLastChange(conn);

                Assert.Equal("2", _repository.GetGeneralInfo("DbVersion", conn));
                // UpdateDBLastChange stores LastChanged as ISO 8601 text, which must parse back to
                // a local time within a minute of now.
                var lastChange = _repository.GetDateTimeFromTimeISO8601(_repository.GetGeneralInfo("LastChanged", conn));
                Assert.True(DateTime.Now - lastChange < TimeSpan.FromMinutes(1));
            }
        }

        [Fact]
        public void Index_SearchesByWordsWildcardAndPath()
        {
            var index = new SqliteFileIndex(_repository);
            index.AddFiles(FATDriveScanner.ScanDrive(_dir));
            // AddFiles also writes the entries to the repository, which now holds the three
            // scanned files.
            Assert.Equal(3, _repository.GetAllFileEntries().Count());

            string[] Search(string text, Predicate<FileEntry> exclude = null)
            {
                index.Filter(text, CancellationToken.None, exclude);
                return index.Files.Select(e => e.Name).OrderBy(n => n).ToArray();
            }

            // Words match case-insensitively and in any order, and an entry must hold all of them.
            Assert.Equal(new[] { "report_final.txt" }, Search("FINAL rep"));
            Assert.Equal(3, Search("").Length);
            Assert.Equal(new[] { "notes.log" }, Search("*.LOG"));
            Assert.False(index.IsBusy);

            index.AddFiles(new List<FileEntry> { Entry("C:\\Docs", "a.txt"), Entry("C:\\Other", "b.txt") });
            // Text with a separator is matched against the folder path, case-insensitively, so
            // b.txt under C:\Other is dropped.
            Assert.Equal(new[] { "a.txt" }, Search("c:\\docs"));
            Assert.Equal(new[] { "a.txt" }, Search("c:\\docs*.txt"));

            // The extra filter drops entries in every kind of search.
            Predicate<FileEntry> small = e => e.AllocatedSize < 100;
            // The predicate drops entries it returns true for: report_final.txt (5), notes.log
            // (1), a.txt and b.txt (0) go, big.bin (3000) stays.
            Assert.Equal(new[] { "big.bin" }, Search("*.*", small));
            // The path search applies the predicate too: a.txt has size 0 and is dropped.
            Assert.Empty(Search("c:\\docs", small));

            index.RemoveDrive(_dir);
            Assert.Equal(new[] { "a.txt", "b.txt" }, Search(""));
        }

        [Fact]
        public void Index_SortsByAColumnAndReversesIt()
        {
            var index = new SqliteFileIndex(_repository);
            index.AddFiles(FATDriveScanner.ScanDrive(_dir), true);
            index.Filter("", CancellationToken.None);

            index.Sort(new List<SortAttribute> { new SortAttribute(SortableAttribute.Size) { IsAscending = true } }, CancellationToken.None);
            // Ascending size follows the written lengths 1, 5 and 3000.
            Assert.Equal(new[] { "notes.log", "report_final.txt", "big.bin" }, index.Files.Select(e => e.Name));

            index.Sort(new List<SortAttribute> { new SortAttribute(SortableAttribute.Size) { IsAscending = false } }, CancellationToken.None);
            Assert.Equal(new[] { "big.bin", "report_final.txt", "notes.log" }, index.Files.Select(e => e.Name));
            Assert.False(index.IsBusy);
        }
    }
}
