/*
 * Pairs a field's byte offset with its byte width, for the offset tables and the little-endian
 * reader.
 */
namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    public struct OffsetAndLength
    {
        public OffsetAndLength(long offset, long length)
        {
            Offset = offset;
            Length = length;
        }

        public long Offset { get; set; }
        public long Length { get; set; }

        /// <summary>
        /// Drops Length and narrows Offset to int, so a table entry can serve directly as an index
        /// or be added to.
        /// </summary>
        public static implicit operator int(OffsetAndLength param)
        {
            return (int)param.Offset;
        }
    }
}
