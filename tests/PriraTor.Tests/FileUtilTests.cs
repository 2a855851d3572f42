/*
 * Covers FileUtil's byte-order-mark detection from files and buffers and the TextEncodings
 * conversions. It also covers the file facts FileUtil reads: size, creation time, leading bytes
 * and a trailing newline. Further tests cover the stream EnsureReadBytes extension and
 * ClearAttributes. MakeFile writes text with no BOM under a GUID name, so one test can create many
 * files in its own temporary folder.
 */
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using PriraTor.IO;
using PriraTor.IO.Extensions;

namespace PriraTor.Tests
{
    public class FileUtilTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        private string MakeFile(string text)
        {
            var path = Path.Combine(_folder, Guid.NewGuid() + ".txt");
            // UTF8Encoding(false) writes no BOM, so the file's bytes are exactly the text's bytes;
            // for "abc" that gives a size of 3.
            File.WriteAllText(path, text, new UTF8Encoding(false));
            return path;
        }

        [Fact]
        public void DetectEncoding_ReadsTheByteOrderMarkOfAFile()
        {
            var path = Path.Combine(_folder, "utf8.txt");
            // UTF8Encoding(true) writes EF BB BF before the text, which each detection method
            // below maps to UTF-8.
            File.WriteAllText(path, "text", new UTF8Encoding(true));

            Assert.Equal(TextEncodings.Utf8, FileUtil.DetectTextEncoding(path));
            Assert.Equal("UTF8", FileUtil.DetectTextEncoding(path).ToName());
            Assert.Equal(Encoding.UTF8, FileUtil.DetectEncoding(path));
            Assert.Equal(Encoding.UTF8, FileUtil.DetectEncodingOrNull(path));
            Assert.Equal(Encoding.UTF8, FileUtil.DetectEncodingOrDefault(path));
        }

        [Theory]
        [InlineData(new byte[] { 0xfe, 0xff, 0x00 }, TextEncodings.Utf16BE)]
        [InlineData(new byte[] { 0xff, 0xfe, 0x41, 0x00 }, TextEncodings.Utf16LE)]
        [InlineData(new byte[] { 0xff, 0xfe, 0x00, 0x00 }, TextEncodings.Utf32LE)]
        [InlineData(new byte[] { 0xef, 0xbb, 0xbf }, TextEncodings.Utf8)]
        [InlineData(new byte[] { 0x2b, 0x2f, 0x76 }, TextEncodings.Utf7)]
        [InlineData(new byte[] { 0x00, 0x00, 0xfe, 0xff }, TextEncodings.Utf32BE)]
        [InlineData(new byte[] { 0xef, 0xbb }, TextEncodings.Unknown)]
        [InlineData(new byte[] { 0xfe }, TextEncodings.Unknown)]
        [InlineData(new byte[0], TextEncodings.Unknown)]
        public void DetectTextEncoding_KnowsEachByteOrderMark(byte[] buffer, TextEncodings expected)
        {
            Assert.Equal(expected, FileUtil.DetectTextEncoding(buffer));
            // Extra bytes after the mark do not change the result. For EF BB the result stays
            // Unknown because 0x41 does not complete the UTF-8 mark.
            Assert.Equal(expected, FileUtil.DetectTextEncoding(buffer.Concat(new byte[] { 0x41, 0x42 }).ToArray()));
        }

        [Fact]
        public void TextEncodings_OfAnUndefinedValue_Throw()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => ((TextEncodings)42).ToEncoding());
            Assert.Throws<ArgumentOutOfRangeException>(() => ((TextEncodings)42).ToName());
        }

        [Fact]
        public void DetectEncoding_OfAMissingFile_FallsBack()
        {
            var missing = Path.Combine(_folder, "missing.txt");

            Assert.Null(FileUtil.DetectEncodingOrNull(missing));
            Assert.Equal(Encoding.Default, FileUtil.DetectEncodingOrDefault(missing));
        }

        [Fact]
        public void FileFacts_AreReadFromTheFile()
        {
            var path = MakeFile("abc");
            // The range starts a minute early, so small gaps between the clock and the stored
            // creation time do not fail the check.
            var before = DateTime.Now.AddMinutes(-1);

            Assert.Equal(3, FileUtil.GetFileSize(path));
            Assert.InRange(FileUtil.GetCreationDateTime(path).Value, before, DateTime.Now);
            // Asking for 2 of the 3 bytes returns just the first two.
            Assert.Equal("ab"u8.ToArray(), FileUtil.EnsureReadBytes(path, 2));
            Assert.False(FileUtil.FileEndsWithEmptyLine(path, Encoding.UTF8));
        }

        [Theory]
        [InlineData("line\n", true)]
        [InlineData("line\r", true)]
        [InlineData("", false)]
        public void FileEndsWithEmptyLine_LooksAtTheLastCharacter(string text, bool expected)
            => Assert.Equal(expected, FileUtil.FileEndsWithEmptyLine(MakeFile(text), Encoding.UTF8));

        [Fact]
        public void FileFacts_OfAMissingFile_AreNull()
        {
            var missing = Path.Combine(_folder, "missing.txt");

            Assert.Null(FileUtil.GetFileSize(missing));
            Assert.Null(FileUtil.GetCreationDateTime(missing));
        }

        [Fact]
        public void EnsureReadBytes_AtTheEndOfAStream_ReturnsOnlyTheBytesRead()
        {
            using var stream = new MemoryStream(new byte[] { 1, 2, 3 });

            Assert.Equal(new byte[] { 1, 2, 3 }, stream.EnsureReadBytes(10));
            Assert.Empty(stream.EnsureReadBytes(10));
        }

        [Fact]
        public void ClearAttributes_TakesReadOnlyOffAFile()
        {
            var path = MakeFile("x");
            // The file is made read-only first so the check after ClearAttributes can see the flag
            // removed.
            File.SetAttributes(path, FileAttributes.ReadOnly);

            FileUtil.ClearAttributes(path, NullLogger.Instance);

            Assert.False(File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly));
        }
    }
}
