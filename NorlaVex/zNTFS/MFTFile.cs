/*
 * Legacy file record holding only a name and a timestamp, marked obsolete in favour of FileEntry.
 */
using System;

namespace zNTFS
{
    [Obsolete("Just for legacy reasons, use NorlaVex.FileSystemScanner.FileEntry instead!")]
    public class MFTFile
    {
        public virtual string Name { get; set; }
        [Obsolete("Just for legacy reasons, use ModificationTime instead")]
        public virtual System.DateTime Filetime { get; set; }
    }
}
