namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    /// <summary>
    /// Field offsets of a resident attribute header.
    /// </summary>
    public class MftResidentAttributeHeaderOffsets
    {
        public static readonly OffsetAndLength LengthOfAttribute = new OffsetAndLength(0x10, 4);
        /// <summary>
        /// Offset of the attribute body from the start of the attribute header.
        /// </summary>
        public static readonly OffsetAndLength OffsetToAttribute = new OffsetAndLength(0x14, 2);
    }
}
