/*
 * Exercises the file and folder deleters and the bulk-delete helpers in FileUtil and
 * DirectoryUtil, checking both the boolean each returns and the log levels the shared
 * RecordingLogger collects. xUnit builds a new instance for each test, so each test gets its own
 * temporary folder, and Dispose removes it recursively. Failure cases use a system file under
 * /proc that exists but cannot be deleted, so these tests expect a Linux host.
 */
using Microsoft.Extensions.Logging;
using PriraTor.IO;

namespace PriraTor.Tests
{
    public class DeleterTests : IDisposable
    {
        /// <summary>
        /// A procfs entry that exists but cannot be deleted, which drives the deleters down their
        /// failure path without setting up any permissions.
        /// </summary>
        private const string UNDELETABLE_FILE = "/proc/self/status";
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly RecordingLogger _logger = new RecordingLogger();

        /// <summary>
        /// Recursive, so files a test leaves behind go with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        private string MakeFile(string name)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, name);
            return path;
        }

        [Fact]
        public void FileDeleters_DeleteFilesAndLogAtTheirLevel()
        {
            Assert.True(new LoggedSafeFileDeleter(_logger).Delete(MakeFile("a.txt")));
            Assert.True(new InformationLoggedSafeFileDeleter(_logger).Delete(MakeFile("b.txt")));
            Assert.True(new QuietSafeFileDeleter().Delete(MakeFile("c.txt")));
            Assert.True(FileUtil.SafeDeleteFiles(new[] { MakeFile("d.txt") }, new QuietSafeFileDeleter()));
            MakeFile("e.tmp");
            // The folder ends up empty only if this call removes e.tmp through its *.tmp pattern.
            Assert.True(DirectoryUtil.SafeDeleteFiles(_folder, "*.tmp", new QuietSafeFileDeleter()));

            Assert.Empty(Directory.GetFiles(_folder));
            Assert.Equal(new[] { LogLevel.Debug, LogLevel.Information }, _logger.Entries.Select(entry => entry.Level));
        }

        [Fact]
        public void FileDeleters_CountAMissingFileAsDeleted_AndLogNothing()
        {
            var missing = Path.Combine(_folder, "missing.txt");

            Assert.True(new LoggedSafeFileDeleter(_logger).Delete(missing));
            Assert.True(new InformationLoggedSafeFileDeleter(_logger).Delete(missing));
            Assert.True(DirectoryUtil.SafeDeleteFiles(Path.Combine(_folder, "missing"), "*", new LoggedSafeFileDeleter(_logger)));
            Assert.Empty(_logger.Entries);
        }

        [Fact]
        public void FileDeleters_ReturnFalseAndLogAnErrorWhenTheDeleteFails()
        {
            Assert.False(new LoggedSafeFileDeleter(_logger).Delete(UNDELETABLE_FILE));
            Assert.False(new InformationLoggedSafeFileDeleter(_logger).Delete(UNDELETABLE_FILE));

            // The indexes assume that each failed delete writes one entry before its Error entry.
            Assert.Equal(LogLevel.Error, _logger.Entries[1].Level);
            Assert.Equal(LogLevel.Error, _logger.Entries[3].Level);
        }

        [Fact]
        public void SafeDeleteFiles_TriesEveryFileAfterAFailure()
        {
            var after = MakeFile("after.txt");

            Assert.False(FileUtil.SafeDeleteFiles(new[] { UNDELETABLE_FILE, after }, new QuietSafeFileDeleter()));
            Assert.False(File.Exists(after));
            Assert.True(FileUtil.SafeDeleteFiles(null, new QuietSafeFileDeleter()));
        }

        [Fact]
        public void FolderDeleters_DeleteFoldersWithTheirContents()
        {
            // Each folder gets a subfolder so that only a recursive delete can pass;
            // Parent.FullName is the outer folder that is deleted below.
            var logged = Directory.CreateDirectory(Path.Combine(_folder, "logged", "sub")).Parent.FullName;
            var debug_logged = Directory.CreateDirectory(Path.Combine(_folder, "debug", "sub")).Parent.FullName;
            var util = Directory.CreateDirectory(Path.Combine(_folder, "util", "sub")).Parent.FullName;

            Assert.True(new LoggedSafeDirectoryDeleter(_logger).Delete(logged));
            Assert.True(new DebugLoggedSafeDirectoryDeleter(_logger).Delete(debug_logged));
            Assert.True(DirectoryUtil.SafeDelete(util, true, _logger));

            Assert.Empty(Directory.EnumerateFileSystemEntries(_folder));
            // LoggedSafeDirectoryDeleter and DirectoryUtil.SafeDelete log at Information,
            // DebugLoggedSafeDirectoryDeleter at Debug.
            Assert.Equal(new[] { LogLevel.Information, LogLevel.Debug, LogLevel.Information }, _logger.Entries.Select(entry => entry.Level));
        }

        [Fact]
        public void FolderDeleters_OfAMissingFolder_DifferInTheirResult()
        {
            var missing = Path.Combine(_folder, "missing");

            Assert.False(new LoggedSafeDirectoryDeleter(_logger).Delete(missing));
            Assert.True(DirectoryUtil.SafeDelete(missing, true, _logger));
        }

        [Fact]
        public void SafeDelete_NotRecursive_OfAFolderWithFiles_ReturnsFalse()
        {
            MakeFile("a.txt");

            Assert.False(DirectoryUtil.SafeDelete(_folder, false, _logger));
            Assert.True(Directory.Exists(_folder));
            Assert.Equal(LogLevel.Error, _logger.Entries.Last().Level);
        }
    }
}
