using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PriraTor.IO
{
    /// <summary>
    /// Matches names against DOS-style patterns in which '?' is one character, '*' is any run and
    /// '|' separates alternative patterns.
    /// </summary>
    public class Wildcard
    {
        readonly string _pattern;

        public Wildcard(string pattern)
        {
            _pattern = pattern;
        }

        public bool MatchesFilename(string file_path, bool ignore_case)
        {
            if (file_path == null || _pattern == null)
                return false;

            // The file path may have subversion of a file in the form /path/(0)/filename.ext, so consider just the filename when matching
            file_path = System.IO.Path.GetFileName(file_path);
            return MatchesName(file_path, ignore_case);
        }

        public bool MatchesName(string text_value, bool ignore_case = true) => MatchesName(text_value, _pattern, ignore_case);

        /// <summary>
        /// Performs a wild-card match of a text value, and returns True if matched, else False
        /// </summary>
        /// <param name="text_value"></param>
        /// <param name="wildcard_pattern"></param>
        /// <param name="ignore_case"></param>
        /// <returns></returns>
        static bool MatchesName(string text_value, string wildcard_pattern, bool ignore_case = true)
        {
            // Handle the special case where *.* is interpreted as .*, as it really means *
            if (Regex.IsMatch(wildcard_pattern, @"(^|.*\|)\*\.\*($|\|.*)"))
                wildcard_pattern = "^.+$";
            else
            {
                // The capture group keeps the delimiters in the result, so each wildcard token
                // becomes its own part and literal text between them can be escaped separately.
                var parts = Regex.Split(wildcard_pattern, @"(\.|\?|\*|\|)");
                for (var i = 0; i < parts.Length; i++)
                {
                    if (Regex.IsMatch(parts[i], @"(\.|\?|\*|\|)"))
                        parts[i] = parts[i].Replace(".", @"\.").Replace('?', '.').Replace("*", ".*").Replace("|", "$|^");
                    else if (!string.IsNullOrEmpty(parts[i]))
                        parts[i] = Regex.Escape(parts[i]);
                }
                wildcard_pattern = string.Join(string.Empty, parts);
                wildcard_pattern = @"^" + wildcard_pattern + @"$";
            }
            if (ignore_case)
                return Regex.IsMatch(text_value, wildcard_pattern, RegexOptions.IgnoreCase);
            else
                return Regex.IsMatch(text_value, wildcard_pattern);
        }

        /// <summary>
        /// Searches a folder path for matching file paths, and returns all such file paths, or an empty array if none found
        /// </summary>
        /// <param name="folder_path"></param>
        /// <returns></returns>
        public string[] MatchingFilesInFolder(string folder_path)
        {
            // A missing folder returns an empty array instead of throwing.
            if (Directory.Exists(folder_path))
            {
                // Empty, "*" and "*.*" patterns skip regex matching entirely and return every
                // file.
                if (string.IsNullOrEmpty(_pattern) || _pattern == "*" || _pattern == "*.*")
                    return Directory.GetFiles(folder_path);
                else
                    return Directory.GetFiles(folder_path).Where(file_path => MatchesFilename(Path.GetFileName(file_path), true)).ToArray();
            }
            return Array.Empty<string>();
        }

        /// <summary>
        /// Returns True if the path is a file that matches the pattern, and does not match an exclusion pattern, else False
        /// </summary>
        /// <param name="file_path"></param>
        /// <param name="wildcard_pattern"></param>
        /// <param name="exclusion_pattern"></param>
        /// <param name="ignore_case"></param>
        /// <returns></returns>
        public static bool MatchesFilenameAndNotExclusions(string file_path, string wildcard_pattern, string exclusion_pattern, bool ignore_case)
        {
            // First check this folder is not to be excluded
            if (!string.IsNullOrEmpty(exclusion_pattern) && new Wildcard(exclusion_pattern).MatchesFilename(file_path, ignore_case))
                return false;

            return new Wildcard(wildcard_pattern).MatchesFilename(file_path, ignore_case);
        }
    }
}
