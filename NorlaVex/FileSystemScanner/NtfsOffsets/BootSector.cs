namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    /// <summary>
    /// Field offsets of the NTFS boot sector (sector 0 of the volume).
    /// </summary>
    public class BootSector
    {
        public static readonly OffsetAndLength BytesPerSector = new OffsetAndLength(0x0B, 2);
        public static readonly OffsetAndLength SectorsPerCluster = new OffsetAndLength(0x0D, 1);
        /// <summary>
        /// Cluster number (LCN) where the $MFT starts.
        /// </summary>
        public static readonly OffsetAndLength MftOffset = new OffsetAndLength(0x30, 8);
    }
}
