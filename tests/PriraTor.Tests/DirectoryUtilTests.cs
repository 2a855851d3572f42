/*
 * Checks the FileSystemResult values and log levels that DirectoryUtil.Create returns. It also
 * checks the depth limit and the order of DirectoryUtil.EnumerateDirectories. Each test works in
 * its own temporary folder, which Dispose removes.
 */
using Microsoft.Extensions.Logging;
using PriraTor.IO;
using PriraTor.IO.Extensions;

namespace PriraTor.Tests
{
    public class DirectoryUtilTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly RecordingLogger _logger = new RecordingLogger();

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void Create_MakesTheFolder()
        {
            var path = Path.Combine(_folder, "new", "sub");

            Assert.Equal(FileSystemResult.Success, DirectoryUtil.Create(path, _logger));
            Assert.True(Directory.Exists(path));
            Assert.Equal(FileSystemResult.Success, DirectoryUtil.Create(path, _logger));
            Assert.Equal(new[] { LogLevel.Information, LogLevel.Debug }, _logger.Entries.Select(entry => entry.Level));
        }

        [Fact]
        public void Create_MapsEachFailureToItsResult()
        {
            var file = Path.Combine(_folder, "file");
            File.WriteAllText(file, "");

            Assert.Equal(FileSystemResult.DirectoryNotFound, DirectoryUtil.Create(Path.Combine(file, "sub"), _logger));
            Assert.Equal(FileSystemResult.PathTooLong, DirectoryUtil.Create(Path.Combine(_folder, new string('n', 300)), _logger));
            Assert.Equal(FileSystemResult.IllegalCharacters, DirectoryUtil.Create(Path.Combine(_folder, "a\0b"), _logger));
            Assert.Equal(3, _logger.Entries.Count(entry => entry.Level == LogLevel.Warning));
        }

        [Fact]
        public void EnumerateDirectories_StopsAtTheGivenLevel()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "a", "a1", "a2"));
            Directory.CreateDirectory(Path.Combine(_folder, "b"));
            string[] Names(int max_child_level) => DirectoryUtil.EnumerateDirectories(_folder, max_child_level)
                .Select(directory => Path.GetRelativePath(_folder, directory.FullName)).ToArray();

            Assert.Empty(Names(0));
            Assert.Equal(new[] { "a", "b" }, Names(1).Order());
            Assert.Equal(new[] { "a", "a/a1", "a/a1/a2", "b" }, Names(-1).Order());
            var all = Names(-1).ToList();
            Assert.True(all.IndexOf("a") < all.IndexOf("a/a1") && all.IndexOf("a/a1") < all.IndexOf("a/a1/a2"));
            Assert.Equal(Names(2), new DirectoryInfo(_folder).EnumerateDirectories(2).Select(directory => Path.GetRelativePath(_folder, directory.FullName)));
        }
    }
}
