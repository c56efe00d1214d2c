// Stand-in for the ZetaLongPaths library: only the path helper NorlaVex calls, over System.IO
// strings. ZetaLongPaths handles Windows paths, so the Windows rules apply on every system here:
// '\' and '/' both separate, and a run of separators counts as one.
namespace ZetaLongPaths
{
    public static class ZlpPathHelper
    {
        /// <summary>
        /// The folder part of a file path, such as "c:\dir" for "c:\dir\file" and "c:\" for
        /// "c:\file"; empty when the path has no separator.
        /// </summary>
        public static string GetDirectoryPathNameFromFilePath(string filePath)
        {
            var path = filePath.Replace('/', '\\');
            while (path.Contains("\\\\"))
            {
                path = path.Replace("\\\\", "\\");
            }
            var index = path.LastIndexOf('\\');
            if (index < 0)
            {
                return string.Empty;
            }
            return path.Substring(0, index == 2 && path[1] == ':' ? 3 : index);
        }
    }
}
