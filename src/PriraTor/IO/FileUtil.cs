/*
 * File helpers that catch or avoid common failures: clearing read-only, system and hidden
 * attributes, deleting many files through a SafeFileDeleter, detecting a text file's encoding from
 * its byte order mark, and size and creation-time lookups that return null. Encoding detection
 * asks EnsureReadBytes for four bytes, opening the file with wide sharing, then matches them
 * against known markers in DetectTextEncoding(byte[]). The OrNull and OrDefault variants check
 * that the file exists first; DetectEncoding does not, so a missing file surfaces as the
 * FileStream's exception.
 */
using PriraTor.IO.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PriraTor.IO
{
    public static class FileUtil
    {
        public static void ClearAttributes(string file_path, ILogger logger)
        {
            // Any failure, such as a missing file, is logged and swallowed, so the caller gets no
            // signal.
            try
            {
                var attributes = File.GetAttributes(file_path);
                // Masks out only these three flags and keeps the rest; e.g. ReadOnly | Archive
                // becomes Archive, while a plain Archive file is left alone and nothing is
                // written.
                var unreadonly = attributes
                    & ~FileAttributes.ReadOnly
                    & ~FileAttributes.System
                    & ~FileAttributes.Hidden;

                if (attributes != unreadonly)
                {
                    logger.LogDebug($"Clearing attributes on file '{file_path}'");
                    File.SetAttributes(file_path, unreadonly);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("{ex}", ex);
            }
        }

        /// <summary>
        /// Attempts to delete each file provided
        /// </summary>
        /// <returns>True if all files are sucessfully deleted</returns>
        public static bool SafeDeleteFiles(IEnumerable<string> files_to_delete, SafeFileDeleter file_deleter)
        {
            if (files_to_delete == null)
                return true;

            var all_success = true;
            foreach (var file_path in files_to_delete)
            {
                // &= keeps going after a failure, so every file is still attempted and a single
                // false makes the result false; a null entry is passed on as an empty string.
                all_success &= file_deleter.Delete(file_path ?? string.Empty);
            }

            return all_success;
        }

        public static Encoding DetectEncodingOrNull(string path) => File.Exists(path) ?
            DetectTextEncoding(path).ToEncoding() : null;

        public static Encoding DetectEncodingOrDefault(string path) => File.Exists(path) ?
            DetectTextEncoding(path).ToEncoding() : Encoding.Default;

        public static Encoding DetectEncoding(string path) => DetectTextEncoding(path).ToEncoding();

        public static TextEncodings DetectTextEncoding(string path) => DetectTextEncoding(EnsureReadBytes(path, 4));

        /// <summary>
        /// A buffer of zero or one byte skips every test and yields Unknown; a null buffer throws
        /// on Length.
        /// </summary>
        public static TextEncodings DetectTextEncoding(byte[] buffer)
        {
            // https://en.wikipedia.org/wiki/Byte_order_mark
            if (buffer.Length > 1)
            {
                if (buffer[0] == 0xfe && buffer[1] == 0xff)
                    return TextEncodings.Utf16BE;

                // FF FE begins both UTF-16 LE and UTF-32 LE, so two zero bytes after it select
                // UTF-32 LE and anything else falls back to UTF-16 LE.
                if (buffer[0] == 0xff && buffer[1] == 0xfe)
                {
                    // This can also indicate UTF32-LE, so we need the last 2 bytes to know for sure
                    if (buffer.Length >= 4 && buffer[2] == 0x00 && buffer[3] == 0x00)
                        return TextEncodings.Utf32LE;

                    return TextEncodings.Utf16LE;
                }

                if (buffer.Length >= 3 && buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf)
                    return TextEncodings.Utf8;

                if (buffer.Length >= 3 && buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76)
                    return TextEncodings.Utf7;

                if (buffer.Length >= 4 && buffer[0] == 0x00 && buffer[1] == 0x00 && buffer[2] == 0xfe
                    && buffer[3] == 0xff)
                    return TextEncodings.Utf32BE;
            }

            // Could be ascii (ASCII had no BOM), or could be a UTF-8/16/32 file without a BOM?
            return TextEncodings.Unknown;
        }

        public static bool FileEndsWithEmptyLine(string path, Encoding encoding)
        {
            // Reads the whole file; an empty file gives LastOrDefault's '\0', so the result is
            // false.
            var last_char = File.ReadAllText(path, encoding).LastOrDefault();
            return last_char == '\r' || last_char == '\n';
        }

        /// <summary>
        /// Cross-platform implementation returns null if file doesn't exist
        /// </summary>
        public static long? GetFileSize(string path)
        {
            if (path == null) return null;

            try
            {
                var file = new FileInfo(path);
                // FileInfo.Length throws FileNotFoundException for a missing file, which becomes
                // null; other errors, such as lack of access, still propagate.
                return file.Length;
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Cross-platform implementation returns null if file doesn't exist
        /// </summary>
        public static DateTime? GetCreationDateTime(string path)
        {
            // File.GetCreationTime gives 1601-01-01 rather than throwing for a missing file.
            if (path == null || !File.Exists(path)) return null;

            try
            {
                return File.GetCreationTime(path);
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads bytes from the file. Share to anyone with handle also open, including delete permission!
        /// </summary>
        public static byte[] EnsureReadBytes(string path, int count)
        {
            const FileAccess access = FileAccess.Read;

            // Other handles may read, write or delete the file while it is open here, so reading
            // does not fail on a file another process holds open; FileMode.Open requires the file
            // to exist already.
            const FileShare share = FileShare.Delete | FileShare.Read | FileShare.Write;

            using (var stream = new FileStream(path, FileMode.Open, access, share))
                return stream.EnsureReadBytes(count);
        }
    }
}
