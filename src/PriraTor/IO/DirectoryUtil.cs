/*
 * Static folder helpers that report failure by return value instead of throwing. SafeDeleteFiles
 * lists the matching top-level files and hands them to FileUtil.SafeDeleteFiles with a
 * caller-supplied deleter. Create and SafeDelete catch exceptions, log them, and turn them into a
 * FileSystemResult or false. A folder that is already present, or already absent, counts as
 * success in each case.
 */
using PriraTor.IO.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace PriraTor.IO
{
    public static class DirectoryUtil
    {
        public static bool SafeDeleteFiles(string folder_path, string file_name_pattern, SafeFileDeleter file_deleter)
        {
            // Can't delete files from a folder that doesn't exist (so success is true!)
            if (!Directory.Exists(folder_path))
                return true;

            // Only the folder's own files are matched, not those in subfolders; e.g. pattern
            // "*.log" on a folder holding a.log and sub\b.log yields just a.log.
            var files = Directory.GetFiles(folder_path, file_name_pattern, SearchOption.TopDirectoryOnly);
            return FileUtil.SafeDeleteFiles(files, file_deleter);
        }

        public static FileSystemResult Create(string folder_path, ILogger logger)
        {
            // Each known failure maps to its own result, with the specific exception types caught
            // before the final catch-all, which turns anything else into UnknownError.
            try
            {
                if (Directory.Exists(folder_path))
                {
                    logger.LogDebug($"Directory already exists '{folder_path}'");
                    return FileSystemResult.Success;
                }

                logger.LogInformation($"Creating directory '{folder_path}'");
                Directory.CreateDirectory(folder_path);
                return FileSystemResult.Success;
            }
            catch (UnauthorizedAccessException ex)
            {
                logger.LogWarning(ex, $"Cannot create directory '{folder_path}' because of an I/O error or security error. {ex.Message}");
                return FileSystemResult.Unauthorised;
            }
            catch (DirectoryNotFoundException ex)
            {
                logger.LogWarning(ex, $"Cannot create directory because part of path '{folder_path}' cannot be found. {ex.Message}");
                return FileSystemResult.DirectoryNotFound;
            }
            catch (PathTooLongException ex)
            {
                logger.LogWarning(ex, $"Cannot create directory because the path '{folder_path}' is too long. {ex.Message}");
                return FileSystemResult.PathTooLong;
            }
            catch (ArgumentException ex)
            {
                logger.LogWarning(ex, $"Cannot create directory '{folder_path}' because the name contains illegal characters. {ex.Message}");
                return FileSystemResult.IllegalCharacters;
            }
            catch (Exception ex)
            {
                logger.LogError("{ex}", ex);
                return FileSystemResult.UnknownError;
            }
        }

        public static IEnumerable<DirectoryInfo> EnumerateDirectories(string path, int max_child_level)
        {
            var info = new DirectoryInfo(path);
            return info.EnumerateDirectories(max_child_level);
        }

        public static bool SafeDelete(string folder_path, bool recursive, ILogger logger)
        {
            // Stays true when the folder does not exist, so deleting an absent folder reports
            // success.
            var success = true;

            try
            {
                if (Directory.Exists(folder_path))
                {
                    logger.LogInformation("Deleting directory {directory}", folder_path);
                    // With recursive false, a folder that still holds files or subfolders makes
                    // Directory.Delete throw; the catch below turns that into false.
                    Directory.Delete(folder_path, recursive);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Delete directory {folder} failed. Ex={ex}", folder_path, ex);
                success = false;
            }

            return success;
        }
    }
}
