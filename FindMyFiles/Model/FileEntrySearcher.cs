/*
 * Filters an in-memory list of file entries by the text the user typed and returns a new list. A
 * `*` or `?` turns the text into a case-insensitive regex, and a backslash switches matching from
 * the file name to the full path.
 */
using NorlaVex.FileSystemScanner;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace FindMyFiles.Model
{
    public class FileEntrySearcher
    {
        public List<FileEntry> UpdateFiles(string searchString, System.Threading.CancellationToken cancel, List<FileEntry> files)
        {
            // A null list yields null rather than an empty list.
            if (files == null)
            {
                return null;
            }

            // If the user typed star or question mark, he want to use wildcards
            if (searchString.Contains("*") || searchString.Contains("?"))
            {
                Regex regex = new Regex(WildcardToRegex(searchString), RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (searchString.Contains("\\"))
                {
                    files = files.Where(p => regex.IsMatch(p.FullPath)).ToList();
                }
                else
                {
                    files = files.Where(p => regex.IsMatch(p.Name)).ToList();
                }
            }                
            // If the user typed backslash, the full path is searched
            else if (searchString.Contains("\\"))
            {
                // Both plain-text branches use ordinal `Contains`, so they are case-sensitive,
                // unlike the wildcard branch.
                files = files.Where(p => p.FullPath.Contains(searchString)).ToList();
            }
            else
            {
                files = files.Where(p => p.Name.Contains(searchString)).ToList();
            }

            return files;
        }

        private string WildcardToRegex(string pattern)
        {
            // Worked example: `*.txt` escapes to `\*\.txt` and becomes `\b(?>.*\.txt)\b`, an
            // atomic group bounded by word boundaries.
            return @"\b(?>" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", @".") + ")\\b";
        }
    }
}
