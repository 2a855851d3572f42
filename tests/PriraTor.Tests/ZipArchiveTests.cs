/*
 * Tests PriraTor's ZipArchive wrapper and ZipUtil, reading results back through
 * System.IO.Compression's ZipFile so that entry names and attributes are checked by an independent
 * reader. Each test has its own temporary folder holding the source tree "in", the archive out.zip
 * and the extraction target "out". MakeTree builds files at three depths, and every writing
 * archive is closed by its using block before the file is read back.
 */
using System.IO.Compression;
using PriraTor.IO.Compression;
using ZipArchive = PriraTor.IO.Compression.ZipArchive;
using ZipArchiveMode = PriraTor.IO.Compression.ZipArchiveMode;

namespace PriraTor.Tests
{
    public class ZipArchiveTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly string _zip_path;
        private readonly string _target;

        public ZipArchiveTests()
        {
            _zip_path = Path.Combine(_folder, "out.zip");
            _target = Path.Combine(_folder, "out");
        }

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

        private ZipArchive Open(ZipArchiveMode mode = ZipArchiveMode.Read)
            => new ZipArchive(new FileStream(_zip_path, FileMode.OpenOrCreate, FileAccess.ReadWrite), mode);

        private string[] EntryNames()
        {
            // Listing through System.IO.Compression keeps these checks independent of the
            // wrapper's own Entries property.
            using var zip = ZipFile.OpenRead(_zip_path);
            return zip.Entries.Select(entry => entry.FullName).ToArray();
        }

        [Fact]
        public void CreateZipFromDirectory_ZipsFolderWithSubfolders()
        {
            ZipUtil.CreateZipFromDirectory(MakeTree(), _zip_path);

            // Folder entries end in a slash and come before their contents, with no entry for the
            // source folder itself.
            Assert.Equal(new[] { "a.txt", "sub/", "sub/b.txt", "sub/deep/", "sub/deep/c.txt" }, EntryNames());
        }

        [Fact]
        public void CreateZipFromDirectory_SkipsTheArchiveInsideTheFolder()
        {
            var source = MakeTree();
            var zip_path = Path.Combine(source, "self.zip");

            ZipUtil.CreateZipFromDirectory(source, zip_path);

            using var zip = ZipFile.OpenRead(zip_path);
            Assert.DoesNotContain(zip.Entries, entry => entry.Name == "self.zip");
            Assert.Equal(5, zip.Entries.Count);
        }

        [Fact]
        public void AddFolder_WithNoName_PutsTheFolderNameOnTop()
        {
            var source = MakeTree();
            using (var zip = Open(ZipArchiveMode.Create))
                zip.AddFolder(source);

            var names = EntryNames();
            Assert.All(names, name => Assert.StartsWith("in/", name));
            Assert.Contains("in/sub/deep/c.txt", names);
        }

        [Fact]
        public void AddFolderContents_OfARelativePath_NamesEntriesFromTheFolder()
        {
            var source = Path.GetRelativePath(Directory.GetCurrentDirectory(), MakeTree());
            using (var zip = Open(ZipArchiveMode.Create))
                zip.AddFolderContents(source, "top");

            Assert.Equal(new[] { "top/", "top/a.txt", "top/sub/", "top/sub/b.txt", "top/sub/deep/", "top/sub/deep/c.txt" }, EntryNames());
        }

        [Fact]
        public void AddFile_OfAMissingFile_ThrowsAndLeavesNoEntry()
        {
            using (var zip = Open(ZipArchiveMode.Create))
                Assert.Throws<FileNotFoundException>(() => zip.AddFile(Path.Combine(_folder, "missing.txt")));

            Assert.Empty(EntryNames());
        }

        [Fact]
        public void AddFileAndExtractFileProgress_EndWith100ForEachFile()
        {
            var source = MakeTree();
            var added = new List<string>();
            var extracted = new List<string>();
            using (var zip = Open(ZipArchiveMode.Create))
            {
                zip.BufferSize = 1;
                zip.CompressionLevel = CompressionLevel.NoCompression;
                zip.AddFileProgress += (progress, name, path) => added.Add(progress + " " + name);
                zip.AddFile(Path.Combine(source, "a.txt"));
                zip.AddFolderContents(Path.Combine(source, "sub"), "top");
            }
            using (var zip = Open())
            {
                zip.ExtractFileProgress += (progress, name, path) => extracted.Add(progress + " " + name);
                zip.Extract(_target);
            }

            Assert.Equal(new[] { "100 a.txt", "100 top/b.txt", "100 top/deep/c.txt" }, added);
            Assert.Equal(new[] { "100 a.txt", "100 b.txt", "100 c.txt" }, extracted);
        }

        [Fact]
        public void Dispose_SetsTheDirectoryBitOnFolderEntriesWithNoAttributes()
        {
            using (var zip = Open(ZipArchiveMode.Create))
            {
                zip.CreateDirectoryEntry("empty").ExternalAttributes = 0;
                zip.CreateDirectoryEntry("kept").ExternalAttributes = 0x20;
            }

            using var read = ZipFile.OpenRead(_zip_path);
            Assert.Equal(0x10, read.GetEntry("empty/").ExternalAttributes);
            Assert.Equal(0x20, read.GetEntry("kept/").ExternalAttributes);
        }

        [Fact]
        public void EveryCall_WithNoStream_ThrowsInvalidOperationException()
        {
            using var zip = new ZipArchive();

            Assert.Throws<InvalidOperationException>(() => zip.AddFile(Path.Combine(_folder, "a.txt")));
            Assert.Throws<InvalidOperationException>(() => zip.CreateDirectoryEntry("a"));
            Assert.Throws<InvalidOperationException>(() => zip.Entries);
            Assert.Throws<InvalidOperationException>(() => zip.FileEntries);
            Assert.Throws<InvalidOperationException>(() => zip.FolderEntries);
            Assert.Throws<InvalidOperationException>(() => zip.ExtractFile("a", _target));
            Assert.Throws<InvalidOperationException>(() => zip.Extract(_target));
            Assert.Throws<InvalidOperationException>(() => zip.DeleteFile("a"));
            Assert.Throws<InvalidOperationException>(() => zip.DeleteFolder("a"));
        }

        [Fact]
        public void Entries_AreListedAsFilesAndFolders()
        {
            ZipUtil.CreateZipFromDirectory(MakeTree(), _zip_path);

            using var zip = Open();
            Assert.Equal(5, zip.Entries.Count());
            Assert.Equal(new[] { "a.txt", "sub/b.txt", "sub/deep/c.txt" }, zip.FileEntries.Select(entry => entry.FullName));
            Assert.Equal(zip.FileEntries.Select(entry => entry.FullName), zip.FileNames);
            Assert.Equal(new[] { "sub/", "sub/deep/" }, zip.FolderEntries.Select(entry => entry.FullName));
            Assert.Equal(zip.FolderEntries.Select(entry => entry.FullName), zip.FolderNames);
        }

        [Fact]
        public void ExtractZipToDirectory_RestoresSubfolders()
        {
            ZipUtil.CreateZipFromDirectory(MakeTree(), _zip_path);

            ZipUtil.ExtractZipToDirectory(_zip_path, _target);

            Assert.Equal("a", File.ReadAllText(Path.Combine(_target, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(_target, "sub", "b.txt")));
            Assert.Equal("c", File.ReadAllText(Path.Combine(_target, "sub", "deep", "c.txt")));
            // Five entries in total: the three files plus the sub and sub/deep folders.
            Assert.Equal(5, Directory.EnumerateFileSystemEntries(_target, "*", SearchOption.AllDirectories).Count());
        }

        [Fact]
        public void ExtractFolder_TakesOnlyTheEntriesBelowIt()
        {
            ZipUtil.CreateZipFromDirectory(MakeTree(), _zip_path);

            using (var zip = Open())
                zip.ExtractFolder("sub", _target);

            Assert.Equal(new[] { "b.txt", "deep", Path.Combine("deep", "c.txt") },
                Directory.EnumerateFileSystemEntries(_target, "*", SearchOption.AllDirectories).Select(path => Path.GetRelativePath(_target, path)).Order());
        }

        [Fact]
        public void ExtractFolder_OfAnEntryOutsideTheTarget_Throws()
        {
            // The entry is written with ZipFile so that its name can contain "..".
            using (var raw = ZipFile.Open(_zip_path, System.IO.Compression.ZipArchiveMode.Create))
                raw.CreateEntry("../evil.txt");

            using var zip = Open();
            Assert.Throws<InvalidDataException>(() => zip.Extract(_target));
            Assert.False(File.Exists(Path.Combine(_folder, "evil.txt")));
        }

        [Fact]
        public void ExtractFile_FindsItsEntryWhateverItsCase_AndKeepsItsTime()
        {
            var source = MakeTree();
            var last_write_time = new DateTime(2020, 1, 2, 3, 4, 6);
            File.SetLastWriteTime(Path.Combine(source, "sub", "deep", "c.txt"), last_write_time);
            ZipUtil.CreateZipFromDirectory(source, _zip_path);
            var path = Path.Combine(_target, "c.txt");

            using (var zip = Open())
                zip.ExtractFile("SUB\\DEEP\\C.TXT", path);

            Assert.Equal("c", File.ReadAllText(path));
            Assert.InRange(File.GetLastWriteTime(path), last_write_time.AddSeconds(-2), last_write_time.AddSeconds(2));
        }

        [Fact]
        public void DeleteFileAndFolder_RemoveTheirEntries()
        {
            ZipUtil.CreateZipFromDirectory(MakeTree(), _zip_path);

            using (var zip = Open(ZipArchiveMode.Update))
            {
                zip.DeleteFile("A.TXT");
                zip.DeleteFolder("sub/deep");
            }

            Assert.Equal(new[] { "sub/", "sub/b.txt" }, EntryNames());
        }
    }
}
