/*
 * Tests Wildcard matching on names, on file paths and on the files in a folder. In a pattern, ?
 * stands for one character, * for any run of characters and | separates alternatives. Regex
 * symbols are taken literally, and each call chooses whether case matters.
 */
using PriraTor.IO;

namespace PriraTor.Tests
{
    public class WildcardTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void Wildcard_MatchesFileNamesAndFiles()
        {
            File.WriteAllText(Path.Combine(_folder, "a.txt"), "");
            File.WriteAllText(Path.Combine(_folder, "b.pdf"), "");

            Assert.True(new Wildcard("*.TXT").MatchesFilename(Path.Combine(_folder, "a.txt"), true));
            Assert.Equal(new[] { Path.Combine(_folder, "a.txt") }, new Wildcard("*.txt").MatchingFilesInFolder(_folder));
            // The third argument is an exclusion pattern: b* does not exclude a.txt, but a* does.
            Assert.True(Wildcard.MatchesFilenameAndNotExclusions("/x/a.txt", "*.txt", "b*", false));
            Assert.False(Wildcard.MatchesFilenameAndNotExclusions("/x/a.txt", "*.txt", "a*", false));
        }

        [Theory]
        [InlineData("a?c", "abc", true)]
        [InlineData("a?c", "ac", false)]
        [InlineData("a*", "abcd", true)]
        [InlineData("*.txt|*.pdf", "a.pdf", true)]
        [InlineData("*.txt|*.pdf", "a.doc", false)]
        [InlineData("*.*", "noextension", true)]
        [InlineData("a.c", "abc", false)]
        [InlineData("a+(b)", "a+(b)", true)]
        [InlineData("a+b", "aab", false)]
        [InlineData("ABC", "abc", false)]
        public void MatchesName_FollowsTheWildcardRules(string pattern, string name, bool expected)
            => Assert.Equal(expected, new Wildcard(pattern).MatchesName(name, false));

        [Fact]
        public void MatchesName_IgnoresCaseWhenAsked()
            => Assert.True(new Wildcard("ABC").MatchesName("abc", true));

        [Fact]
        public void MatchingFilesInFolder_OfAMissingFolder_IsEmpty()
            => Assert.Empty(new Wildcard("*").MatchingFilesInFolder(Path.Combine(_folder, "missing")));
    }
}
