namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    /// <summary>
    /// Field offsets shared by resident and non-resident attribute headers.
    /// </summary>
    public class MftAttributeHeaderOffsets
    {
        /// <summary>
        /// 0xFFFFFFFF, read as -1, ends the attribute list.
        /// </summary>
        public static readonly OffsetAndLength AttributeType = new OffsetAndLength(0x00, 4);
        public static readonly OffsetAndLength Length = new OffsetAndLength(0x04, 4);
        public static readonly OffsetAndLength NonResidentFlag = new OffsetAndLength(0x08, 1);
    }
}
