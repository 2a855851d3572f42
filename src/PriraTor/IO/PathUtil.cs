using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PriraTor.IO
{
    public static class PathUtil
    {
        /// <summary>
        /// File path components are often separated by backslashes, with the Linux filesystem optionally using forward slashes instead.
        /// </summary>
        private static readonly bool _hasAltDirectorySeparatorChar = Path.AltDirectorySeparatorChar != Path.DirectorySeparatorChar;
        /// <summary>
        /// This field is not read anywhere in this class.
        /// </summary>
        private static readonly bool _hasVolumeSeparatorChar = Path.VolumeSeparatorChar != Path.DirectorySeparatorChar;
        private static readonly char[] _pathStartTrimChars = new[] { ' ', '\t', };
        /// <summary>
        /// Trailing spaces, tabs and separators are trimmed from every part. Leading separators are
        /// kept only on the first part, so rooted and UNC prefixes such as "\\server" survive.
        /// </summary>
        private static readonly char[] _pathTrimChars = _hasAltDirectorySeparatorChar ? new[] { ' ', '\t', Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, } :
                    new[] { ' ', '\t', Path.DirectorySeparatorChar, };

        /// <summary>
        /// Combine and normalize the parts of a file path.
        /// </summary>
        /// <param name="paths">Parts of the file path.</param>
        /// <returns>The combined file path.</returns>
        public static string Combine(params string[] paths)
        {
            if (paths == null || paths.Length == 0)
                return string.Empty;
            // Null and empty parts are dropped, so Combine("a", null, "b") gives "a\b" on Windows.
            paths = paths.Where(p => !string.IsNullOrEmpty(p)).ToArray();
            if (paths.Length == 0)
                return string.Empty;

            var directory_separator = Path.DirectorySeparatorChar;
            if (_hasAltDirectorySeparatorChar)
            {
                var alt_directory_separator = Path.AltDirectorySeparatorChar;
                // The joining separator is whichever one the parts already use more often. On a
                // tie, the platform separator is used.
                if (paths.Sum(path => path.Count(c => c == directory_separator)) < paths.Sum(path => path.Count(c => c == alt_directory_separator)))
                    directory_separator = alt_directory_separator;
            }

            // The first path in the sequence is not preceeded by a path_folder_separator so need to be specifically separated here ..
            paths[0] = paths[0].TrimStart(_pathStartTrimChars);
            // A bare root such as "C:\" loses its trailing separator here, but it is restored by
            // the join that follows when there are more parts.
            paths[0] = paths[0].TrimEnd(_pathTrimChars);
            // .. and then trimmed of combined preceeding and trailing path separators further along 
            for (var i = 1; i < paths.Length; i++)
            {
                paths[i] = paths[i].Trim(_pathTrimChars);
            }

            return string.Join(directory_separator.ToString(), paths);
        }

        /// <summary>
        /// Returns a path matches the case of the actual file or folder on a disk, with this also included in the path of each ancestor folder. 
        /// Useful for checking if the case of a specfic file exists which is needed for when case sensitive Azure Blob storage is used.
        /// </summary>
        /// <param name="path">File path to check.</param>
        /// <param name="top_level_only">Only correct the case of the last component of the path.</param>
        /// <returns>The path with its case corrected, or the original path if this could not be confirmed, e.g. the path does not exist.</returns>
        public static string CorrectCase(string path, bool top_level_only = false) =>
            TryGetCorrectCase(path, out var correct_case_path, top_level_only) ?
            correct_case_path : path;

        /// <summary>
        /// Returns True if a path matches the case of the actual file or folder on a disk, and returns False if not or the path does not exist.
        /// </summary>
        /// <param name="path">File path to check.</param>
        /// <param name="top_level_only">Only correct the case of the last component of the path.</param>
        /// <returns></returns>
        public static bool TryGetCorrectCase(string path, out string corrected_path, bool top_level_only = false)
        {
            // Only works when DirectorySeparatorChar is '\'
            if (Path.DirectorySeparatorChar != '\\')
            {
                corrected_path = null;
                return false;
            }

            corrected_path = null;
            // A DirectoryInfo is created even for a file path so the same Parent walk works for
            // both files and folders.
            var directory = new DirectoryInfo(path);
            if (!(File.Exists(path) || directory.Exists))
                return false;

            var parent_folders = new List<string>();
            // The walk goes from the leaf up to the root, collecting each on-disk name in reverse
            // order.
            for (DirectoryInfo parent_directory; (parent_directory = directory.Parent) != null; directory = parent_directory)
            {
                // Passing the name as a search pattern returns the entry with its true on-disk
                // case. A name containing wildcard characters could match a different entry.
                var directory_listing = parent_directory.EnumerateFileSystemInfos(directory.Name).First();
                if (top_level_only)
                {
                    // The first iteration handles the leaf itself, so FullName here carries the
                    // corrected leaf name but keeps the ancestors as given.
                    corrected_path = directory_listing.FullName;
                    return true;
                }

                parent_folders.Add(directory_listing.Name);
            }

            // The root folder of a drive like C:\ is always capitalised, otherwise title case, eg. C:\Myfolder\Otherfolder
            var root_path = directory.FullName;
            // A drive letter root such as "c:\" becomes "C:\". Other roots, such as UNC shares,
            // are title cased per segment.
            if (root_path.Contains(":"))
                root_path = root_path.ToUpper();
            else
            {
                var root_parts = root_path.Split(System.IO.Path.DirectorySeparatorChar);
                root_path = string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), root_parts.Select(part => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(part.ToLower(CultureInfo.CurrentCulture))));
            }

            // Some drives (such as a network location) aren't listed off the root, and for these the original root path is kept
            if (!Directory.Exists(root_path))
                root_path = directory.FullName;

            // If not checking the top level folder_path, then repeat this operation for all subfolder_paths.
            parent_folders.Add(root_path);
            // Folders were collected leaf first, so the list is reversed to put the root first
            // before combining.
            parent_folders.Reverse();
            corrected_path = Combine(parent_folders.ToArray());
            return true;
        }

        /// <summary>
        /// Returns True if the file paths are equal, accounting for case differences
        /// </summary>
        /// <param name="first_path">First file path to compare.</param>
        /// <param name="second_path">Second file path to compare.</param>
        /// <returns>True if the file paths are equal, otherwise False.</returns>
        public static bool AreEqual(string first_path, string second_path)
            => AreEqual(first_path, second_path, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Returns True if the file paths are equal with the specified comparison type.
        /// </summary>
        /// <param name="first_path">First file path to compare.</param>
        /// <param name="second_path">Second file path to compare.</param>
        /// <param name="comparison_type">Specify case sensititivity or cultural difference</param>
        /// <returns></returns>
        public static bool AreEqual(string first_path, string second_path, StringComparison comparison_type)
        {
            try
            {
                // Both paths are resolved to full paths first, so relative and "..\" forms of the
                // same location compare equal.
                return Path.GetFullPath(first_path).Equals(Path.GetFullPath(second_path), comparison_type);
            }
            catch (Exception)
            {
                // Null, empty or malformed paths make GetFullPath throw; they are reported as not
                // equal rather than raising an error.
                return false;
            }
        }

        /// <summary>
        /// Indicates whether the specified path string contains a file extension.
        /// </summary>
        /// <param name="file_path">The path to check</param>
        /// <param name="extension">The specific file extension to check.</param>
        /// <returns>True if the path has a file extension, otherwise False.</returns>
        public static bool FileHasExtension(string file_path, string extension)
            => PathUtil.FileHasExtension(file_path, new[] { extension });

        /// <summary>
        /// Indicates whether the specified path string contains one of the file extensions listed.
        /// </summary>
        /// <param name="file_path">The path to check</param>
        /// <param name="extensions">List of the file extensions to check.</param>
        /// <returns>True if the path has is one of the given file extensions, otherwise False.</returns>
        public static bool FileHasExtension(string file_path, IEnumerable<string> extensions)
        {
            var file_extension = Path.GetExtension(file_path);
            // Extensions are accepted with or without a leading dot, so "pdf" and ".pdf" both
            // match "a.PDF". A path with no extension gives "", which never equals the "."
            // produced for a null entry.
            return extensions.Any(extension => string.Equals(StandardiseFileExtension(extension), file_extension, StringComparison.CurrentCultureIgnoreCase));
        }

        private static string StandardiseFileExtension(string extension)
            => "." + extension?.TrimStart('.');

        /// <summary>
        /// Determines whether the given path refers to an existing file or folder
        /// </summary>
        /// <param name="item_path">The path to test.</param>
        /// <returns>true if path refers to an existing file or folder; otherwise, false.</returns>
        public static bool Exists(string item_path)
            => Directory.Exists(item_path) || File.Exists(item_path);

        /// <summary>
        /// Generates a temporary filename.
        /// </summary>
        /// <param name="extension">The extension of the temporary filename, defaults to 'tmp'</param>
        /// <returns>The filename, with a random 11 character filename component and given or default extension.</returns>
        private static string GenerateTempFileName(string extension = DEFAULT_TEMP_EXTENSION)
            => Path.ChangeExtension(Path.GetRandomFileName(), extension);

        private const string DEFAULT_TEMP_EXTENSION = "tmp";
        /// <summary>
        /// The limit counts the terminating null, so a usable path is at most 259 characters.
        /// </summary>
        internal const int MaxPathLength = 260;

        /// <summary>
        /// Generates a temporary file path within the given directory
        /// </summary>
        /// <param name="folder_path">Path to the containing folder of the temp file, this will not be created.</param>
        /// <param name="extension">File Extension</param>
        /// <returns>The generated path. Note: this path and file will not be created</returns>
        public static string GenerateTempFilePath(string folder_path, string extension = DEFAULT_TEMP_EXTENSION)
        {
            // The path is only checked for existence, not created, so another process may take the
            // same name before the caller uses it.
            string file_path;
            var attempts = 0;
            do
            {
                file_path = Path.Combine(folder_path, GenerateTempFileName(extension));
                attempts++;
                // After 100 collisions the method gives up rather than looping indefinitely in a
                // crowded folder.
                if (attempts > 100)
                    throw new IOException($"Unable to create a unique temporary file name under path '{folder_path}'.");
            } while (Exists(file_path));

            return file_path;
        }

        /// <summary>
        /// Generates a temporary folder path within the given directory
        /// </summary>
        /// <param name="parent_folder_path">Path to the parent folder of the temp folder.</param>
        /// <returns>The generated path. Note: this path and folder will not be created</returns>
        public static string GenerateTempFolderPath(string parent_folder_path)
        {
            // The same 100-attempt limit and unreserved-name caveat apply as for temporary files.
            string folder_path;
            var attempts = 0;
            do
            {
                folder_path = Path.Combine(parent_folder_path, Path.GetRandomFileName());
                attempts++;
                if (attempts > 100)
                    throw new IOException($"Unable to create a unique temporary folder name under path '{parent_folder_path}'.");
            } while (Exists(folder_path));

            return folder_path;
        }

        /// <summary>
        /// Generates a temporary folder path within the current system temp folder
        /// </summary>
        /// <returns>The generated path. Note: this path and folder will not be created</returns>
        public static string GenerateTempFolderPathInTempFolder()
            => GenerateTempFolderPath(System.IO.Path.GetTempPath());

        /// <summary>
        /// Generates a temporary file path within the current system temp folder
        /// </summary>
        /// <returns>The generated path. Note: this path and folder will not be created</returns>
        public static string GenerateTempFilePathInTempFolder(string extension = DEFAULT_TEMP_EXTENSION)
            => GenerateTempFilePath(System.IO.Path.GetTempPath(), extension);

        /// <summary>
        /// Converts a relative file path to an absolute file path, based off the current working directory combined with the relative file path if needed
        /// </summary>
        /// <param name="path">The file path to return in absolute expression</param>
        /// <param name="current_directory">The current working directory</param>
        /// <returns>An absolute file path</returns>
        public static string GetFullPath(string path, string current_directory)
        {
            // Combine relative path with the workgroup path, as the current working directory may not be the workgroup folder itself if this is running as a Windows Service
            if (!IsPathRooted(path))
                path = Combine(current_directory, path);
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// On Windows, a path is rooted only when it starts with a drive letter and colon, "\\" or
        /// "//". This means "\folder" counts as relative here, unlike with Path.IsPathRooted.
        /// </summary>
        public static bool IsPathRooted(string path)
        {
            // Need this override for .NET core as System.IO.Path has its own bug with Windows UNC network shares. 
            // This was a bug in .NET Framework which was fixed with the next version of .NET core (netcoreapp3.0)
            if (Path.DirectorySeparatorChar == '\\')
                return Regex.IsMatch(path, @"^([a-zA-Z]:|\\\\|//)");
            return Path.IsPathRooted(path);
        }

        /// <summary>
        /// Validates that file path is an absolute path with a valid filename and valid characters
        /// </summary>
        /// <param name="file_path">File path to check</param>
        /// <returns>True if path is a valid file path, else false</returns>
        public static bool IsValidAbsoluteFilePath(string file_path)
        {
            // Any exception raised while checking is reported as an invalid path rather than
            // thrown.
            try
            {
                if (string.IsNullOrEmpty(file_path))
                    return false;

                // Must be an absolute file path, and contain no invalid characters
                if (!PathUtil.IsPathRooted(file_path))
                    return false;
                if (InvalidCharacters.HasInvalidPathChars(file_path))
                    return false;

                // The file must have a filename
                var filename = Path.GetFileName(file_path);
                // A path ending in a separator has an empty filename, so it refers to a folder and
                // is rejected.
                if (string.IsNullOrEmpty(filename))
                    return false;

                // The filename must also have valid characters
                if (InvalidCharacters.HasInvalidFilenameChars(filename))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether the current folder or file path references a mapped network drive with an associated network path.
        /// </summary>
        /// <param name="path">The file or folder path to check.</param>
        /// <returns>True if the file or folder is on a mapped network drive, else False, including if the drive cannot be determined.</returns>
        public static bool IsOnMappedDrive(string path)
        {
            var directory_root = Directory.GetDirectoryRoot(path);
            // Drive names include the trailing separator, for example "Z:\", which matches
            // GetDirectoryRoot. A root that is not among the drives, such as a UNC share, returns
            // false.
            return System.IO.DriveInfo.GetDrives().FirstOrDefault(d => string.Equals(d.Name, directory_root, StringComparison.CurrentCultureIgnoreCase))?.DriveType == System.IO.DriveType.Network;
        }

        public static string GetDirectoryNameAllowingInvalidCharacters(string path)
        {
            // .NET will throw an exception when encountering invalid characters, however we want to find parent paths of possibly containing
            // invalid characters so will exclude these characters. Also ignore .NET preserving any trailing path separator characters.

            // e.g. path of 'dir/dir/<file>.ext' will return 'dir/dir' and path of 'dir/dir/' will return 'dir/dir'
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            // Both separator kinds are searched, so mixed "dir/dir\file" paths split at the last
            // one of either kind.
            var index_of_last_separator = path.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            if (index_of_last_separator < 0)
                return string.Empty;
            // Only the text before the last separator is kept, so "C:\file" returns "C:" without
            // its backslash.
            return path.Substring(0, index_of_last_separator);
        }


        /// <summary>
        /// The default pattern only recognises timestamps of the form "_20yyMMdd_HHmmss" at the end
        /// of the base name. A custom date_format needs a matching regex, otherwise repeated calls
        /// append timestamps one after another.
        /// </summary>
        public static string AppendOrReplaceTimestampInFilename(string file_path, DateTime date_time, string date_format = "_yyyyMMdd_HHmmss", string existing_timestamp_regex = "_20\\d{6}_[0-2]\\d([0-5]\\d){2}$")
        {
            var filename = Path.GetFileNameWithoutExtension(file_path);
            // Removing any existing timestamp first means a renamed file gets a new timestamp
            // instead of a second one.
            filename = Regex.Replace(filename, existing_timestamp_regex, string.Empty);
            file_path = Path.Combine(GetDirectoryNameAllowingInvalidCharacters(file_path), filename + Path.GetExtension(file_path));
            return AppendTextToFilename(file_path, date_time.ToString(date_format));
        }

        public static string AppendTextToFilename(string file_path, string text_to_append)
            => Path.Combine(GetDirectoryNameAllowingInvalidCharacters(file_path), Path.GetFileNameWithoutExtension(file_path) + text_to_append + Path.GetExtension(file_path));

        public static bool IsPathTooLong(string path)
            => path.Length + 1 > MaxPathLength; // The terminating null character adds +1 to the length
    }
}
