using System.Runtime.InteropServices;

namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    /// <summary>
    /// The leading fields of an attribute header, laid out as on disk so it can be marshalled
    /// straight from a record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MftResidentUnnamedAttributeHeader
    {
        public int AttributeType;
        public int Length;
    }
}
