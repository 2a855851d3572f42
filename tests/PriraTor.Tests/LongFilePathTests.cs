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
            var shortened = _long_file_path.Shorten(Path.Combine(_folder, new string('n', 300) + ".pdf"));

            Assert.Equal(259, shortened.Length);
            Assert.Equal(_folder, Path.GetDirectoryName(shortened));
            Assert.EndsWith(".pdf", shortened);
        }
    }
}
