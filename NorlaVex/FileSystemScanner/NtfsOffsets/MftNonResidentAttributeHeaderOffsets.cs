namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    /// <summary>
    /// Field offsets of a non-resident attribute header.
    /// </summary>
    public class MftNonResidentAttributeHeaderOffsets
    {
        /// <summary>
        /// Offset of the data runs from the start of the attribute header.
        /// </summary>
        public static readonly OffsetAndLength OffsetToDataruns = new OffsetAndLength(0x20, 2);
        public static readonly OffsetAndLength AllocatedSizeOfAttribute = new OffsetAndLength(0x28, 8);
        public static readonly OffsetAndLength RealSizeOfAttribute = new OffsetAndLength(0x30, 8);
    }
}
