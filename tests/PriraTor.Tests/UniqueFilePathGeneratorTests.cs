/*
 * Checks how UniqueFilePathGenerator picks free paths in a temporary folder for each test. An
 * existing file gets a version number, either in parentheses or between a given prefix and suffix.
 * A free path is kept, and a batch of paths shares one version.
 */
using Microsoft.Extensions.Logging.Abstractions;
using PriraTor.IO;

namespace PriraTor.Tests
{
    public class UniqueFilePathGeneratorTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly UniqueFilePathGenerator _generator = new UniqueFilePathGenerator(NullLogger.Instance);

        public void Dispose() => Directory.Delete(_folder, true);

        private string InFolder(string name) => Path.Combine(_folder, name);

        private string MakeFile(string name)
        {
            File.WriteAllText(InFolder(name), name);
            return InFolder(name);
        }

        [Fact]
        public void GeneratedPaths_AreVersionedWhenTheFileExists()
        {
            var path = MakeFile("name.txt");

            Assert.Equal(InFolder("name(1).txt"), _generator.GenerateVersionedFilePath(path));
            // The prefix _v and the empty suffix wrap the number, and UniqueFilePath carries
            // version 1 beside the path.
            Assert.Equal(new UniqueFilePath(InFolder("name_v1.txt"), 1), _generator.GenerateUniqueFilePath(path, "_v", ""));
            Assert.Equal(new[] { InFolder("name(1).txt"), InFolder("other(1).txt") },
                _generator.GenerateVersionedFilePaths(new[] { path, InFolder("other.txt") }));
        }

        [Fact]
        public void GenerateVersionedFilePath_KeepsAFreePath_AndCountsOnFromAnExistingVersion()
        {
            var free = InFolder("free.txt");

            Assert.Equal(free, _generator.GenerateVersionedFilePath(free));
            // An existing "(2)" is read as version 2, so the next path is (3) instead of (2)(1).
            Assert.Equal(InFolder("name(3).txt"), _generator.GenerateVersionedFilePath(MakeFile("name(2).txt")));
        }

        [Fact]
        public void GenerateVersionedFilePaths_GivesAllPathsOneSharedVersion()
        {
            MakeFile("a.txt");
            MakeFile("b(1).txt");

            Assert.Equal(new[] { InFolder("a(2).txt"), InFolder("b(2).txt") },
                _generator.GenerateVersionedFilePaths(new[] { InFolder("a.txt"), InFolder("b.txt") }));
            Assert.Equal(new[] { InFolder("c.txt"), InFolder("c(1).txt"), InFolder("c(2).txt") },
                _generator.GenerateVersionedFilePaths(new[] { InFolder("c.txt"), InFolder("c.txt"), InFolder("c.txt") }));
            Assert.Empty(_generator.GenerateVersionedFilePaths(null));
        }
    }
}
