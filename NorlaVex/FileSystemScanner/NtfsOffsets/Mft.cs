namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    /// <summary>
    /// Field offsets of the header of an MFT FILE record (NTFS 3.1).
    /// </summary>
    public class Mft
    {
        public static readonly OffsetAndLength SequenceValue = new OffsetAndLength(0x10, 2);
        public static readonly OffsetAndLength FirstAttribute = new OffsetAndLength(0x14, 2);
        /// <summary>
        /// Record flags: 1 in use, 2 directory.
        /// </summary>
        public static readonly OffsetAndLength FileType = new OffsetAndLength(0x16, 2);
        public static readonly OffsetAndLength MftRecordNumber = new OffsetAndLength(0x2C, 4);
        /// <summary>
        /// The update sequence array starts at 0x30: first the update sequence number, that also
        /// ends each sector on disk, then the original last two bytes of each sector.
        /// </summary>
        public static readonly OffsetAndLength UpdateSequenceNumber = new OffsetAndLength(0x30, 2);
        public static readonly OffsetAndLength UpdateSequenceArray = new OffsetAndLength(0x32, 2);
    }
}
