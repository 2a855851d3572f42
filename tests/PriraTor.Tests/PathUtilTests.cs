/*
 * Covers PathUtil's helpers on real and literal paths. They check existence and case, combine and
 * compare paths, and test extensions and validity. They also insert suffixes and timestamps,
 * generate temporary paths, apply the too-long limit and root relative paths. Expected strings use
 * forward slashes and a case-sensitive file system, so the tests assume a Unix-like host.
 */
using PriraTor.IO;

namespace PriraTor.Tests
{
    public class PathUtilTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void PathHelpers_WorkOnRealPaths()
        {
            var file = Path.Combine(_folder, "File.txt");
            File.WriteAllText(file, "");

            Assert.True(PathUtil.Exists(file) && PathUtil.Exists(_folder));
            Assert.Equal(file, PathUtil.CorrectCase(file));
            // The path already has its stored case, so CorrectCase returns it unchanged and
            // TryGetCorrectCase returns false for it.
            Assert.False(PathUtil.TryGetCorrectCase(file, out _));
            Assert.True(PathUtil.IsPathRooted(file));
            Assert.False(PathUtil.IsOnMappedDrive(file));
            Assert.Equal(_folder, PathUtil.GetDirectoryNameAllowingInvalidCharacters(file));
            Assert.Equal(Path.Combine(_folder, "File_1.txt"), PathUtil.AppendTextToFilename(file, "_1"));
            // The timestamp is inserted before the extension as an underscore, a year-month-day
            // block, an underscore and an hour-minute-second block, each part zero-padded.
            Assert.Equal(Path.Combine(_folder, "File_20210203_040506.txt"), PathUtil.AppendOrReplaceTimestampInFilename(file, new DateTime(2021, 2, 3, 4, 5, 6)));
            var temp_folder = PathUtil.GenerateTempFolderPathInTempFolder();
            // Path.GetTempPath ends with a separator that GetDirectoryName drops, hence the added
            // slash.
            Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(temp_folder) + "/");
            Assert.False(PathUtil.Exists(temp_folder));
            Assert.EndsWith(".tmp", PathUtil.GenerateTempFilePathInTempFolder());
            Assert.Equal(_folder, Path.GetDirectoryName(PathUtil.GenerateTempFolderPath(_folder)));
        }

        [Theory]
        [InlineData("/a/b", "/a/", null, "", " b/ ")]
        [InlineData("a/b/c", " a", "/b/", "c\t")]
        [InlineData("/tmp/name .pdf", "/tmp", "name .pdf")]
        [InlineData("", null, "")]
        public void Combine_DropsEmptyPartsAndTrimsBetweenThem(string expected, params string[] parts)
            => Assert.Equal(expected, PathUtil.Combine(parts));

        [Fact]
        public void AreEqual_ComparesWhereThePathsLead()
        {
            var relative = Path.GetRelativePath(Directory.GetCurrentDirectory(), _folder);

            Assert.True(PathUtil.AreEqual(relative, _folder.ToUpperInvariant()));
            Assert.True(PathUtil.AreEqual(Path.Combine(_folder, "sub", ".."), _folder));
            Assert.False(PathUtil.AreEqual(Path.Combine(_folder, "sub"), _folder));
            Assert.False(PathUtil.AreEqual(null, _folder));
        }

        [Theory]
        [InlineData("a.PDF", "pdf", true)]
        [InlineData("a.pdf", ".PDF", true)]
        [InlineData("a.pdf", "txt", false)]
        [InlineData("a", null, false)]
        public void FileHasExtension_TakesTheExtensionWithOrWithoutItsDot(string file_path, string extension, bool expected)
            => Assert.Equal(expected, PathUtil.FileHasExtension(file_path, extension));

        [Theory]
        [InlineData("/tmp/a.txt", true)]
        [InlineData("tmp/a.txt", false)]
        [InlineData("/tmp/", false)]
        [InlineData("/tmp/a\0.txt", false)]
        [InlineData("", false)]
        public void IsValidAbsoluteFilePath_RefusesRelativeFolderAndInvalidPaths(string file_path, bool expected)
            => Assert.Equal(expected, PathUtil.IsValidAbsoluteFilePath(file_path));

        [Fact]
        public void AppendOrReplaceTimestampInFilename_ReplacesAnExistingTimestamp()
            => Assert.Equal("/tmp/f_20210203_040506.txt", PathUtil.AppendOrReplaceTimestampInFilename("/tmp/f_20200101_235959.txt", new DateTime(2021, 2, 3, 4, 5, 6)));

        [Fact]
        public void IsPathTooLong_TurnsAt260CharactersWithTheTerminatingNull()
        {
            Assert.False(PathUtil.IsPathTooLong(new string('a', 259)));
            Assert.True(PathUtil.IsPathTooLong(new string('a', 260)));
        }

        [Fact]
        public void GenerateTempFilePath_GivesAFreePathInTheFolderWithTheExtension()
        {
            var path = PathUtil.GenerateTempFilePath(_folder, "pdf");

            Assert.Equal(_folder, Path.GetDirectoryName(path));
            Assert.EndsWith(".pdf", path);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void GetFullPath_RootsARelativePathAtTheGivenFolder()
        {
            Assert.Equal(Path.Combine(_folder, "sub", "a.txt"), PathUtil.GetFullPath("sub/a.txt", _folder));
            Assert.Equal("/etc/a.txt", PathUtil.GetFullPath("/etc/a.txt", _folder));
        }
    }
}
