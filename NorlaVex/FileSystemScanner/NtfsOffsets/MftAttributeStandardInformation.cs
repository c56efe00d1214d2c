/*
 * Byte offsets and widths of the fields in resident standard-information data, counted from the
 * start of that data rather than from the attribute header. Each entry is read with
 * LittleEndianToLong, and the four time fields are 8-byte values counted in 100-ns ticks since
 * 1601, which NtfsFileTimeToDateTime turns into DateTime.
 */
namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    public class MftAttributeStandardInformation
    {
        //offsets for resident attributes, add attribute header size to reach resident attribute data zone (0x18 or 24 byte)
        //non-resident attributes have a diffrent format
        public static readonly OffsetAndLength FileCreationTime = new OffsetAndLength(0x0,8);
		public static readonly OffsetAndLength FileModificationTime = new OffsetAndLength(0x8,8);
		public static readonly OffsetAndLength MftModificationTime = new OffsetAndLength(0x10,8);
		public static readonly OffsetAndLength FileAccessTime = new OffsetAndLength(0x18,8);
		public static readonly OffsetAndLength DosPermissions = new OffsetAndLength(0x20,4);
		public static readonly OffsetAndLength MaxNumberOfVersions = new OffsetAndLength(0x24,4);
		public static readonly OffsetAndLength Version = new OffsetAndLength(0x28,4);
		public static readonly OffsetAndLength ClassId = new OffsetAndLength(0x2C,4);
		public static readonly OffsetAndLength OwnerId = new OffsetAndLength(0x30,4);
		public static readonly OffsetAndLength SecurityId = new OffsetAndLength(0x34,4);
		public static readonly OffsetAndLength QuotaCharged = new OffsetAndLength(0x38,8);
		/// <summary>
		/// Last field is 8 bytes at 0x40, so the full layout spans 0x48, or 72, bytes.
		/// </summary>
		public static readonly OffsetAndLength UpdateSequenceNumber = new OffsetAndLength(0x40,8);
    }
}
