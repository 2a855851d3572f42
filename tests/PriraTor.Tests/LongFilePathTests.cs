/*
 * Tests LongFilePath.Shorten in a temporary folder for each test. A long file name is cut to 259
 * characters in the same folder and keeps its extension. A short path comes back as the same
 * string instance. A shortened name that already exists leads to another free path, and a folder
 * part that is too long throws.
 */
using Microsoft.Extensions.Logging.Abstractions;
using PriraTor.IO;

namespace PriraTor.Tests
{
    public class LongFilePathTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly LongFilePath _long_file_path = new LongFilePath(NullLogger.Instance);

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void Shorten_CutsTheFileNameToTheLimitInTheSameFolder()
        {
            // A 300-character name plus .pdf is far over 259, the largest length
            // PathUtil.IsPathTooLong accepts in PathUtilTests.
            var shortened = _long_file_path.Shorten(Path.Combine(_folder, new string('n', 300) + ".pdf"));

            Assert.Equal(259, shortened.Length);
            Assert.Equal(_folder, Path.GetDirectoryName(shortened));
            Assert.EndsWith(".pdf", shortened);
        }

        [Fact]
        public void Shorten_LeavesAShortPathAsItIs()
        {
            var path = Path.Combine(_folder, "short.pdf");

            // Assert.Same checks reference identity: no new string is built when no cut is needed.
            Assert.Same(path, _long_file_path.Shorten(path));
        }

        [Fact]
        public void Shorten_WhenTheShortenedFileExists_GivesAnotherPath()
        {
            var long_path = Path.Combine(_folder, new string('n', 300) + ".pdf");
            var taken = _long_file_path.Shorten(long_path);
            File.WriteAllText(taken, "");

            var shortened = _long_file_path.Shorten(long_path);

            Assert.NotEqual(taken, shortened);
            Assert.InRange(shortened.Length, 1, 259);
            Assert.False(File.Exists(shortened));
            Assert.Equal(_folder, Path.GetDirectoryName(shortened));
        }

        [Fact]
        public void Shorten_WithAFolderPartTooLong_Throws()
        {
            // Cutting the file name cannot help when the folder alone exceeds the limit, so
            // PathTooLongException is thrown.
            var path = Path.Combine("/" + new string('d', 300), "file.pdf");

            Assert.Throws<PathTooLongException>(() => _long_file_path.Shorten(path));
        }
    }
}
