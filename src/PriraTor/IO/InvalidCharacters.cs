/*
 * Strips or replaces characters the current platform forbids in file names or paths, using regex
 * character classes built once from Path.GetInvalidFileNameChars. The path variant exempts the
 * separators and the colon, so folder structure and drive letters survive. The instance methods
 * log at debug level only when a change is needed. The internal static checks run the same tests
 * without logging.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PriraTor.IO
{
    /// <summary>
    /// Logs if invalid characters are detected.
    /// </summary>
    public class InvalidCharacters
    {
        private static readonly char[] _invalidFileNameChars = Path.GetInvalidFileNameChars();
        /// <summary>
        /// '\\', '/' and ':' are taken out of the set, so a path like C:\dir\file keeps its
        /// separators and drive colon.
        /// </summary>
        private static readonly char[] _invalidPathNameChars =
            Path.GetInvalidFileNameChars().Except(new[] { '\\', '/', ':' }).ToArray();

        // Note that the pattern to escape invalid filename characters can't be used when matching the
        // full file path (eg. in Regex.IsMatch) as some characters like \\ actually need to be valid in windows
        private static readonly string _invalidFileNameCharPattern = "[" + string.Join(string.Empty, _invalidFileNameChars
            .Select(c => Regex.Escape(c.ToString()))) + "]";
        /// <summary>
        /// Each character is regex-escaped and joined into a single bracket class, so one match
        /// finds any of them.
        /// </summary>
        private static readonly string _invalidPathNameCharPattern = "[" + string.Join(string.Empty, _invalidPathNameChars
            .Select(c => Regex.Escape(c.ToString()))) + "]";

        private static readonly bool _hasAltDirectorySeparatorChar = Path.AltDirectorySeparatorChar != Path.DirectorySeparatorChar;
        private static readonly string _invalidPathNameCharPatternIncludingAltSep = _hasAltDirectorySeparatorChar
            ? "[" + string.Join(string.Empty, _invalidPathNameChars
                .Concat(new[] { Path.AltDirectorySeparatorChar })
                .Select(c => Regex.Escape(c.ToString()))) + "]"
            : _invalidPathNameCharPattern;

        private readonly ILogger _logger;

        public InvalidCharacters(ILogger logger)
        {
            _logger = logger;
        }

        public string RemoveFromFilename(string file_name)
        {
            // Testing first avoids a log entry and a new string when the name is already valid.
            if (Regex.IsMatch(file_name, _invalidFileNameCharPattern))
            {
                _logger.LogDebug("Removing invalid characters from file name '{file_name:l}'", file_name);
                // Tabs become spaces before the pattern runs, so a tab is kept as a space rather
                // than removed; other matches are deleted, e.g. "a?b.txt" becomes "ab.txt" on
                // Windows.
                return Regex.Replace(file_name.Replace('\t', ' '), _invalidFileNameCharPattern, string.Empty);
            }

            return file_name;
        }

        public string RemoveFromPath(string path)
        {
            if (Regex.IsMatch(path, _invalidPathNameCharPattern))
            {
                _logger.LogDebug("Removing invalid characters from item path '{path:l}'", path);
                return Regex.Replace(path.Replace('\t', ' '), _invalidPathNameCharPattern, string.Empty);
            }

            return path;
        }

        public string ReplaceInFilename(string file_name, string replace_with)
        {
            if (Regex.IsMatch(file_name, _invalidFileNameCharPattern))
            {
                _logger.LogDebug("Replacing invalid characters with '{replace_with:l}' in file name '{file_name:l}'", replace_with, file_name);
                return Regex.Replace(file_name.Replace('\t', ' '), _invalidFileNameCharPattern, replace_with);
            }

            return file_name;
        }

        public string ReplaceInPath(string path, string replace_with)
        {
            if (Regex.IsMatch(path, _invalidPathNameCharPattern))
            {
                _logger.LogDebug("Replacing invalid characters with '{replace_with:l}' in item path '{path:l}'", replace_with, path);
                // Each forbidden character is replaced on its own, e.g. C:\dir\a?b with "_"
                // becomes C:\dir\a_b on Windows.
                return Regex.Replace(path.Replace('\t', ' '), _invalidPathNameCharPattern, replace_with);
            }

            return path;
        }

        internal static bool HasInvalidPathChars(string path)
        {
            return Regex.IsMatch(path, _invalidPathNameCharPattern);
        }

        internal static bool HasInvalidFilenameChars(string file_name)
        {
            return Regex.IsMatch(file_name, _invalidFileNameCharPattern);
        }
    }
}
