using System;
using System.IO;
using NorlaVex.Converter;
using NorlaVex.FileSystemScanner.NtfsOffsets;

namespace NorlaVex.Reader
{
    /// <summary>
    /// Reads a volume by sector. A drive letter such as "c" opens the raw volume \\.\c:, which
    /// needs administrator rights on Windows. When the given path is an existing file, that file
    /// is read instead, so an NTFS image file can stand for a volume.
    /// </summary>
    public class DiskReader : IDisposable
    {
        private readonly FileStream _stream;

        public DiskReader(string drive)
        {
            var path = File.Exists(drive) ? drive : @"\\.\" + drive + ":";
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // Sector and cluster sizes come from the boot sector, which is 512 bytes long.
            BytesPerSector = 512;
            var bootSector = Read(0, 512);
            BytesPerSector = (int)ByteOrderConverter.LittleEndianToLong(bootSector, BootSector.BytesPerSector);
            SectorsPerCluster = (int)ByteOrderConverter.LittleEndianToLong(bootSector, BootSector.SectorsPerCluster);
        }

        public int BytesPerSector { get; private set; }

        public int SectorsPerCluster { get; private set; }

        /// <summary>
        /// Moves to the start of the given sector.
        /// </summary>
        public void Seek(long sector)
        {
            _stream.Seek(sector * BytesPerSector, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reads count bytes from the start of the given sector.
        /// </summary>
        public byte[] Read(long sector, int count)
        {
            var buffer = new byte[count];
            Seek(sector);
            Read(buffer, count);
            return buffer;
        }

        /// <summary>
        /// Reads count bytes at the current position into buffer.
        /// </summary>
        public void Read(byte[] buffer, int count)
        {
            _stream.ReadExactly(buffer, 0, count);
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
