using Microsoft.Extensions.Logging;
using System.IO;

namespace PriraTor.IO
{
    /// <summary>
    /// Windows file paths limit the combined length of the folder path and file path to a maximum of 260 characters.
    /// In practice this can be much higher using UNC path format or by setting a Windows registry key, but not all
    /// file systems recognise these, such as SharePoint and Azure blob storage.
    /// This class will shorten a long file path to the maximum (260) limit allowed by Windows, including by renaming
    /// the filename to a temporary filename if necessary.
    /// </summary>
    public class LongFilePath
    {
        private readonly ILogger _logger;
        public LongFilePath(ILogger logger)
            => _logger = logger;

        /// <summary>
        /// Shortens a long file path to the maximum 260 character limit by truncating the filename and renaming it to include a unique subversion if needed.
        /// </summary>
        /// <param name="file_path"></param>
        /// <param name="ensure_unique_path"></param>
        /// <returns></returns>
        public string Shorten(string file_path, bool ensure_unique_path = true)
        {
            // Return the original path unless longer than the standard 260 character MaxPath:
            if (!PathUtil.IsPathTooLong(file_path))
                return file_path;

            // The trailing separator is included in the directory length, so the limit check below
            // already allows for the separator.
            var directory_path = PathUtil.GetDirectoryNameAllowingInvalidCharacters(file_path) + Path.DirectorySeparatorChar;
            var filename = Path.GetFileNameWithoutExtension(file_path);
            var file_extension = Path.GetExtension(file_path);
            // Add 1 to account for path_folder_separator between path_folder and path_filename:
            var max_filename_length = PathUtil.MaxPathLength - directory_path.Length - 1;
            // No room is left for any filename once the folder, separator and terminating null are
            // counted.
            if (max_filename_length <= 0)
                throw new PathTooLongException("Unable to shorten long file path, folder component is too long");
            // The extension is always kept in full, so only the base filename is truncated. For
            // example, with a 200 character folder plus separator and a ".pdf" extension, 260 -
            // 201 - 1 - 4 = 54 characters remain for the base name.
            max_filename_length -= file_extension.Length;
            if (max_filename_length <= 0)
                throw new PathTooLongException($"Unable to shorten long file path '{file_path}', not enough characters remaining to include file extension");
            // The substring stays in range because the path was too long, which makes the base
            // filename longer than the space left for it.
            var shortened_filename = filename.Substring(0, max_filename_length);
            var new_file_path = Path.Combine(directory_path, shortened_filename + file_extension);
            // With uniqueness disabled, the shortened path may point at an existing file that
            // would be overwritten.
            if (!ensure_unique_path || !File.Exists(new_file_path))
            {
                _logger.LogInformation("Shortened long file path '{file_path:l}' to '{new_file_path:l}'", file_path, new_file_path);
                return new_file_path;
            }

            // Shorten it further, with assurance that the new file path is unique
            max_filename_length -= 3; // Allow for a subversion component, e.g. '(0)'
            // Each pass drops one more character from the base name, because the subversion number
            // can grow beyond the three characters reserved above.
            for (; max_filename_length > 0; max_filename_length--)
            {
                shortened_filename = filename.Substring(0, max_filename_length);
                new_file_path = Path.Combine(directory_path, shortened_filename + file_extension);
                // A new generator is created on each pass; it shares this class's logger.
                new_file_path = new UniqueFilePathGenerator(_logger).GenerateVersionedFilePath(new_file_path);
                if (!PathUtil.IsPathTooLong(new_file_path))
                {
                    _logger.LogInformation($"Shortened long file path '{file_path}' to '{new_file_path}' using subversioning");
                    return new_file_path;
                }
            }

            // Throw an exception if the new file path is still too long, otherwise the file will not be processed
            throw new PathTooLongException($"Unable to shorten long file path '{file_path}', base filename is too short to subversion");
        }
    }
}
