namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    /// <summary>
    /// Type code (such as 0x30 for $FILE_NAME) and total length of one attribute in a record.
    /// </summary>
    public class AttributeTypeAndLength
    {
        public int AttributeType { get; set; }
        public int Length { get; set; }
    }
}
