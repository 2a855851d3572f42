using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PriraTor.IO
{
    /// <summary>
    /// The system uses subversioning to ensure file paths are unique, e.g. when the file path 'dir/dir/util.dll' already exists it is
    /// then named as 'dir/dir/util(1).dll'. This is useful when moving or copying files to a new location ensuring that
    /// file that already exist in the new location don't get overwritten causing data loss.
    /// </summary>
    public class UniqueFilePathGenerator
    {
        private readonly ILogger _logger;
        private const string SUBVERSION_PREFIX = "(";
        private const string SUBVERSION_POSTFIX = ")";
        private const string SUBVERSION_PREFIX_REGEX = @"\(";
        private const string SUBVERSION_POSTFIX_REGEX = @"\)";

        /// <summary>
        /// Generates a unique file path by applying a subversion to the end of the file name.
        /// </summary>
        /// <param name="logger"></param>
        public UniqueFilePathGenerator(ILogger logger)
            => _logger = logger;

        /// <summary>
        /// Creates a unique filename, e.g. 'filename(1)' from an original filename 'filename', if the original filename already exists.
        /// </summary>
        /// <param name="target_file_path"></param>
        /// <returns></returns>
        public string GenerateVersionedFilePath(string target_file_path, int starting_version_number = 0)
            => GenerateUniqueFilePath(target_file_path, SUBVERSION_PREFIX, SUBVERSION_POSTFIX, starting_version_number).Path;

        /// <summary>
        /// Given an array of file paths, returns an array of file paths where all the file paths are unique, resolving any duplicate file paths with a subversion.
        /// Note that the pattern '(#subversion #sequential)' which is appended to the filename, which can result in a different subversion to any input file path that includes this pattern.
        /// </summary>
        /// <param name="file_paths"></param>
        /// <returns></returns>
        public IEnumerable<string> GenerateVersionedFilePaths(IEnumerable<string> file_paths)
        {
            // Any failure while numbering the paths is logged, and an empty sequence is returned
            // instead of a partial list.
            try
            {
                if (file_paths == null)
                    return new List<string>();

                var input_file_paths = file_paths.ToArray();
                var output_file_paths = Enumerable.Repeat<string>(null, input_file_paths.Length).ToList();
                var subversion = 0;
                // This starts true so the loop runs at least once.
                var has_subversioned_any_file = true;

                // Loop through file path and naming each unique, if a duplicate path then subversion the filename by incrementing the number appended to the name
                while (has_subversioned_any_file)
                {
                    has_subversioned_any_file = false;
                    for (var i = 0; i < input_file_paths.Length; i++)
                    {
                        var unique_file_path = GenerateUniqueFilePath(input_file_paths[i], SUBVERSION_PREFIX, SUBVERSION_POSTFIX, subversion);
                        output_file_paths[i] = unique_file_path.Path;
                        // Passes repeat until a full pass keeps one shared version number. The
                        // first path is excluded from the check because its version is always
                        // taken on as the starting point for the next path.
                        has_subversioned_any_file = has_subversioned_any_file || (i > 0 && unique_file_path.Version != subversion);       // Also subversion the first path
                        // The version carries over to the next path, so later paths never use a
                        // lower number than earlier ones in the same pass.
                        subversion = unique_file_path.Version;
                        // A path already given to an earlier entry is numbered on past it; that
                        // number is not carried over, so the shared version stays as it was.
                        for (var duplicate_version = unique_file_path.Version + 1; output_file_paths.Take(i).Contains(output_file_paths[i]); duplicate_version++)
                            output_file_paths[i] = GenerateUniqueFilePath(input_file_paths[i], SUBVERSION_PREFIX, SUBVERSION_POSTFIX, duplicate_version).Path;
                    }
                }

                return output_file_paths;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Only numbers the path when the target already exists or a starting version above 0 is
        /// requested. Otherwise the path is returned unchanged with the given version.
        /// </summary>
        public UniqueFilePath GenerateUniqueFilePath(string target_file_path, string leading_text, string trailing_text, int starting_version_number = 0)
        {
            string new_file_path;
            var subversion_prefix_regex = Regex.Escape(leading_text);
            var subversion_postfix_regex = Regex.Escape(trailing_text);
            var version = starting_version_number;

            if (File.Exists(target_file_path) || version > 0)
            {
                _logger.LogInformation("Generating unique file path for file '{target_file_path:l}'", target_file_path);

                // An existing suffix such as "(2)" is stripped first so numbering continues from
                // it, giving "name(3)" rather than "name(2)(1)".
                var existing_version = GetFileSubVersion(target_file_path, subversion_prefix_regex, subversion_postfix_regex);
                if (existing_version > -1)
                {
                    target_file_path = RemoveFileSubVersion(target_file_path, subversion_prefix_regex, subversion_postfix_regex);
                    // The higher of the requested version and the existing version is kept.
                    if (version <= 0 || version < existing_version)
                        version = existing_version;
                }

                // Apply version subversion if this has been specified
                if (version != 0)
                    new_file_path = AppendVersionSuffixToFilename(target_file_path, leading_text, trailing_text, version);
                else
                    new_file_path = target_file_path;

                // Increment file version until a unique filename is generated
                while (File.Exists(new_file_path))
                {
                    version++;
                    // Each candidate is built from the stripped base name, so suffixes never pile
                    // up.
                    new_file_path = AppendVersionSuffixToFilename(target_file_path, leading_text, trailing_text, version);
                }
            }
            else
                new_file_path = target_file_path;

            return new UniqueFilePath(new_file_path, version);
        }

        private static string AppendVersionSuffixToFilename(string file_path, string leading_text, string trailing_text, int version_number)
            => PathUtil.AppendTextToFilename(file_path, string.Format("{0}{1}{2}", leading_text, version_number, trailing_text));

        /// <summary>
        /// Retrieves the version that was appended to the end of a filename, e.g. returns 2 for the filename 'filename(2)'
        /// </summary>
        /// <param name="file_path"></param>
        /// <param name="subversion_prefix_regex">Should be escaped for a regular expression</param>
        /// <param name="subversion_postfix_regex">Should be escaped for a regular expression</param>
        /// <returns></returns>
        private static int GetFileSubVersion(string file_path, string subversion_prefix_regex = SUBVERSION_PREFIX_REGEX, string subversion_postfix_regex = SUBVERSION_POSTFIX_REGEX)
        {
            var filename_regex = $@"{subversion_prefix_regex}[0-9]+{subversion_postfix_regex}$";
            var match = Regex.Match(Path.GetFileNameWithoutExtension(file_path), filename_regex);
            if (match.Success)
            {
                // All non-digits are removed, so the delimiters may be any text. A digit string
                // too large for an int fails to parse and is treated as having no version.
                var subversion = Regex.Replace(match.Value, @"[^0-9]", string.Empty);
                var version = -1;
                if (int.TryParse(subversion, out version))
                    return version;
            }
            return -1;
        }

        private static string RemoveFileSubVersion(string file_path, string subversion_prefix_regex = SUBVERSION_PREFIX_REGEX, string subversion_postfix_regex = SUBVERSION_POSTFIX_REGEX)
        {
            var filename_regex = $@"{subversion_prefix_regex}[0-9]+{subversion_postfix_regex}$";
            var filename = Path.GetFileNameWithoutExtension(file_path);
            var extension = Path.GetExtension(file_path);
            // PathUtil.Combine trims trailing spaces from the base name, for example "name
            // (2).pdf" becomes "name.pdf".
            return PathUtil.Combine(Path.GetDirectoryName(file_path), Regex.Replace(filename, filename_regex, string.Empty) + extension);
        }
    }

    public record UniqueFilePath(string Path, int Version);
}
