using System.IO.Compression;
using PriraTor.IO.Compression;
using ZipArchive = PriraTor.IO.Compression.ZipArchive;
using ZipArchiveMode = PriraTor.IO.Compression.ZipArchiveMode;

namespace PriraTor.Tests
{
    public class ZipArchiveTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        private string MakeTree()
        {
            var source = Path.Combine(_folder, "in");
            Directory.CreateDirectory(Path.Combine(source, "sub", "deep"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            File.WriteAllText(Path.Combine(source, "sub", "deep", "c.txt"), "c");
            return source;
        }

        private ZipArchive Open(string zip_path, ZipArchiveMode mode = ZipArchiveMode.Read)
            => new ZipArchive(new FileStream(zip_path, mode == ZipArchiveMode.Read ? FileMode.Open : FileMode.OpenOrCreate, mode == ZipArchiveMode.Read ? FileAccess.Read : FileAccess.ReadWrite), mode);

        [Fact]
        public void CreateZipFromDirectory_ZipsFolderWithSubfolders()
        {
            var zip_path = Path.Combine(_folder, "out.zip");
            ZipUtil.CreateZipFromDirectory(MakeTree(), zip_path);

            using var zip = Open(zip_path);
            Assert.Equal(new[] { "a.txt", "sub/b.txt", "sub/deep/c.txt" }, zip.FileNames.OrderBy(n => n));
            Assert.Equal(new[] { "sub/", "sub/deep/" }, zip.FolderNames.OrderBy(n => n));
        }

        [Fact]
        public void ExtractZipToDirectory_RestoresSubfolders()
        {
            var zip_path = Path.Combine(_folder, "out.zip");
            var target = Path.Combine(_folder, "out");
            ZipUtil.CreateZipFromDirectory(MakeTree(), zip_path);

            ZipUtil.ExtractZipToDirectory(zip_path, target);

            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Assert.Equal("c", File.ReadAllText(Path.Combine(target, "sub", "deep", "c.txt")));
            Assert.Equal(5, Directory.EnumerateFileSystemEntries(target, "*", SearchOption.AllDirectories).Count());
        }
    }
}
