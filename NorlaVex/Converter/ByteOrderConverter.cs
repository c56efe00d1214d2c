/*
 * Static helpers that turn Windows and NTFS time values into milliseconds or DateTime, and read
 * little-endian integers of 1, 2, 4 or 8 bytes from a buffer at offsets taken from the NTFS offset
 * tables.
 */
using NorlaVex.FileSystemScanner.NtfsOffsets;
using System;

namespace NorlaVex.Converter
{
    class ByteOrderConverter
    {
        public static long FileTimeToMillisec(long filetime)
        {
            // Shifts from 100-ns ticks since 1601 to ticks since 1970; negative results use
            // floored division, so -1 maps to -1 and -10001 to -2 rather than 0 and -1.
            filetime -= 116444736000000000;
            if (filetime < 0)
            {
                filetime = -1 - (-filetime - 1) / 10000;
            }
            else
            {
                filetime /= 10000;
            }
            return filetime;
        }

        public static DateTime NtfsFileTimeToDateTime(ulong fileTime)
        {
            DateTime dt = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            try
            {
                // AddTicks throws for results outside DateTime's range; a value above
                // long.MaxValue turns negative after the cast.
                dt = dt.AddTicks((long)fileTime);
            }
            catch (Exception)
            {
                //bad time, return invalid timestamp
                return new DateTime(1990, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }
            return dt;
        }

        public static DateTime FileTimeToDate(long fileTime)
        {
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Treats the value as seconds since 1970 UTC, e.g. 86400 gives 2 January 1970.
            return dt.AddSeconds(fileTime);
        }

        internal static long LittleEndianToLong(byte[] buffer, OffsetAndLength offset, int additionalOffset = 0)
        {
            // The implicit int conversion takes Offset, so field (0x00, 8) with additionalOffset
            // 24 reads 8 bytes starting at byte 24.
            return LittleEndianToLong(buffer, offset + additionalOffset, offset.Length);
        }

        internal static long LittleEndianToLong(byte[] buffer, int offset, long length)
        {
            if (BitConverter.IsLittleEndian)
            {
                if (length == 1)
                {
                    return buffer[offset];
                    
                }
                else 
                if (length == 2)
                {
                    // The 2- and 4-byte reads are signed, so bytes FF FF give -1, not 65535.
                    return BitConverter.ToInt16(buffer, offset);
                }
                else
                if (length == 4)
                {
                    return BitConverter.ToInt32(buffer, offset);
                }
                else if (length == 8)
                {
                    return BitConverter.ToInt64(buffer, offset); ;
                }
            }
            else
            {
                byte[] bytes = new byte[length];
                Array.Copy(buffer, offset, bytes, 0, length);
                return BitConverter.ToInt64(bytes, 0);
            }

            // Reached on a little-endian host for any length other than 1, 2, 4 or 8, such as 3,
            // which yields 0.
            return 0;
        }
    }
}
