/*
 * Round-trips a three-entry DotNetFileIndex through each of its save and load formats, then checks
 * its text filter. Each test starts from the constructor's list and two stale cache chunks, and
 * Dispose removes the chunk files again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using FindMyFiles.Model.Indexer;
using MessagePack;
using NorlaVex.FileSystemScanner;
using Xunit;

namespace FindMyFiles.Tests
{
    /// <summary>
    /// DotNetFileIndex saves its list to the fixed cache path "c:\Temp\fmf.idx" + chunk number,
    /// which on this machine is a file of that name in the working folder.
    /// </summary>
    public class DotNetFileIndexTests : IDisposable
    {
        private const string Cache = "c:\\Temp\\fmf.idx";
        private readonly DotNetFileIndex _index = new DotNetFileIndex();

        public DotNetFileIndexTests()
        {
            // Three entries, file0.txt to file2.txt in C:\Docs, with sizes 0 to 2; AssertNames
            // expects the names in this order.
            var files = Enumerable.Range(0, 3).Select(i => new FileEntry { Path = "C:\\Docs", Name = "file" + i + ".txt", AllocatedSize = i }).ToList();
            _index.Init(files, false);
            // Chunks left from an older, larger save must not be read back.
            File.WriteAllText(Cache + "0", "stale");
            File.WriteAllText(Cache + "1", "stale");
        }

        public void Dispose()
        {
            // Deletes chunk files counting up from 0 until a number has no file, so the stale
            // chunks 0 and 1 go even when a test saves nothing.
            for (var i = 0; File.Exists(Cache + i); i++) File.Delete(Cache + i);
        }

        private static void AssertNames(IEnumerable<FileEntry> loaded)
            => Assert.Equal(new[] { "file0.txt", "file1.txt", "file2.txt" }, loaded.Select(e => e.Name));

        [Fact]
        public void EverySaveFormatLoadsBack()
        {
            _index.SaveFileList();
            _index.LoadFileList();
            AssertNames(_index.Files);

            _index.SaveFileListIEMemory();
            AssertNames(_index.LoadFileListIE().ToList());

            _index.SaveFileListIELz4();
            AssertNames(_index.LoadFileListIELz4().ToList());

            _index.SaveFileListDirect();
            AssertNames(_index.LoadFileListDirect());

            _index.SaveFileListWithMemStream();
            AssertNames(_index.LoadFileListThroughMemStream());

            _index.SaveFileListGzip();
            // After the gzip save only chunk 0 may be left; the constructor's stale chunk 1 must
            // be gone.
            Assert.False(File.Exists(Cache + "1"));
            using (var gzip = new GZipStream(File.OpenRead(Cache + "0"), CompressionMode.Decompress))
            {
                // Reads the gzip chunk directly as one MessagePack list of FileEntry, without the
                // index's own loaders.
                AssertNames(MessagePackSerializer.Deserialize<List<FileEntry>>(gzip));
            }
        }

        [Fact]
        public void FilterWithoutSettingFilesClearsBusy()
        {
            // With the last argument false, the filter must still leave only file1.txt in Files
            // and end with IsBusy cleared.
            _index.Filter("file1", CancellationToken.None, null, false);

            Assert.Equal("file1.txt", _index.Files.Single().Name);
            Assert.False(_index.IsBusy);
        }
    }
}
