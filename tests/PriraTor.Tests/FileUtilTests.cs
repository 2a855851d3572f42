using PriraTor.IO;

namespace PriraTor.Tests
{
    public class FileUtilTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void FileFacts_OfAMissingFile_AreNull()
        {
            var missing = Path.Combine(_folder, "missing.txt");

            Assert.Null(FileUtil.GetFileSize(missing));
            Assert.Null(FileUtil.GetCreationDateTime(missing));
        }
    }
}
