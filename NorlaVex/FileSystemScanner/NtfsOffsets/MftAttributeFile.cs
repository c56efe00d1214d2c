using NorlaVex.FileSystemScanner.NtfsOffsets;

namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    /// <summary>
    /// Field offsets of the NTFS file name attribute body, each paired with its byte width for the
    /// little-endian readers.
    /// </summary>
    public class MftAttributeFile
    {
        //offsets for resident attributes, add attribute header size to reach resident attribute data zone (0x18 or 24 byte)
        //non-resident attributes have a diffrent format
        public static readonly OffsetAndLength FileReferenceToParent = new OffsetAndLength(0x00, 8);
        /// <summary>
        /// Offsets skip 0x18, so the 8 bytes there are not read by any field listed here.
        /// </summary>
        public static readonly OffsetAndLength FileCreationTime = new OffsetAndLength(0x08, 8);
        public static readonly OffsetAndLength FileModificationTime = new OffsetAndLength(0x10, 8);
        public static readonly OffsetAndLength FileAccessTime = new OffsetAndLength(0x20, 8);
        public static readonly OffsetAndLength AllocatedSize = new OffsetAndLength(0x28, 8);
        public static readonly OffsetAndLength RealSize = new OffsetAndLength(0x30, 8);
        public static readonly OffsetAndLength FileFlags = new OffsetAndLength(0x38, 4);
        /// <summary>
        /// Length is counted in characters, not bytes; the name that follows takes twice this many
        /// bytes.
        /// </summary>
        public static readonly OffsetAndLength FileNameLength = new OffsetAndLength(0x40, 1);
        /// <summary>
        /// Plain int rather than OffsetAndLength because the name length varies and comes from
        /// FileNameLength.
        /// </summary>
        public const int FileName = 0x42; //0x42 or 66 every other byte
    }
}
