using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using NorlaVex;
using Xunit;

namespace FindMyFiles.Tests
{
    /// <summary>
    /// NtfsScanner over Data/ntfs.img.gz, a 2 MiB volume made by mkntfs (512-byte sectors, 4 KiB
    /// clusters) holding readme.txt, Docs\report.txt and Docs\Sub\deep.bin (20000 bytes). Its
    /// $UpCase data is zeroed to keep the file small; the scanner reads only the boot sector and
    /// the MFT.
    /// </summary>
    public class NtfsScannerTests : IDisposable
    {
        // A relative, lower-case file name: DiskReader reads an existing file as the volume, and
        // the first letter "n" serves as the drive letter of the built paths.
        private readonly string _image = "n" + Guid.NewGuid().ToString("N") + ".img";

        public NtfsScannerTests()
        {
            using (var gzip = new GZipStream(File.OpenRead(DataFile()), CompressionMode.Decompress))
            using (var file = File.Create(_image))
            {
                gzip.CopyTo(file);
            }
        }

        public void Dispose() => File.Delete(_image);

        private static string DataFile([CallerFilePath] string source = "")
            => Path.Combine(Path.GetDirectoryName(source), "Data", "ntfs.img.gz");

        [Fact]
        public void Scan_ListsSystemFilesFoldersAndFiles()
        {
            using (var scanner = new NtfsScanner())
            {
                var entries = scanner.Scan(_image);

                var names = entries.Select(e => e.Name).ToList();
                foreach (var name in new[] { "$MFT", "$Bitmap", "$UpCase", "readme.txt", "Docs", "report.txt", "Sub" })
                {
                    Assert.Contains(name, names);
                }
                var deep = entries.Single(e => e.Name == "deep.bin");
                Assert.Equal(20000, deep.RealSize);
                Assert.Equal(entries.Single(e => e.Name == "Sub").Id, deep.ParentId);
                Assert.StartsWith("n:\\Docs", deep.Path);
                Assert.Equal(7, entries.Single(e => e.Name == "report.txt").RealSize);
                Assert.True(deep.ModificationTime.Year >= 2020);
            }
        }

        [Theory]
        [InlineData("Docs")]
        [InlineData("\\Docs")]
        [InlineData("N:\\Docs")]
        public void Scan_WithFolderFilter_KeepsOnlyEntriesBelowIt(string filter)
        {
            using (var scanner = new NtfsScanner())
            {
                var names = scanner.Scan(_image, filter).Select(e => e.Name).ToList();

                Assert.Contains("report.txt", names);
                Assert.Contains("deep.bin", names);
                Assert.DoesNotContain("readme.txt", names);
            }
        }
    }
}
