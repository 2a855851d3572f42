/*
 * Checks that InvalidCharacters removes or replaces characters that are not allowed in file names
 * or paths. It logs one Debug entry for each value it changes and leaves valid input as it is,
 * with no log entry.
 */
using Microsoft.Extensions.Logging;
using PriraTor.IO;

namespace PriraTor.Tests
{
    public class InvalidCharactersTests
    {
        private readonly RecordingLogger _logger = new RecordingLogger();
        private readonly InvalidCharacters _invalid_characters;

        public InvalidCharactersTests() => _invalid_characters = new InvalidCharacters(_logger);

        [Fact]
        public void InvalidCharacters_AreRemovedOrReplacedInNamesAndPaths()
        {
            Assert.Equal("ab.txt", _invalid_characters.RemoveFromFilename("a/b.txt"));
            Assert.Equal("/tmp/ab.txt", _invalid_characters.RemoveFromPath("/tmp/a\0b.txt"));
            Assert.Equal("a_b.txt", _invalid_characters.ReplaceInFilename("a/b.txt", "_"));
            Assert.Equal("/tmp/a_b.txt", _invalid_characters.ReplaceInPath("/tmp/a\0b.txt", "_"));
            // Each of the four calls changed its input, which gives four Debug entries.
            Assert.Equal(4, _logger.Entries.Count(entry => entry.Level == LogLevel.Debug));
        }

        [Fact]
        public void ValidNamesAndPaths_ComeBackUnchanged_AndNothingIsLogged()
        {
            // A tab on its own is kept, yet the test below shows a tab becoming a space once
            // another invalid character is present in the same value.
            Assert.Equal("a\tb.txt", _invalid_characters.RemoveFromFilename("a\tb.txt"));
            Assert.Equal("/tmp/a b.txt", _invalid_characters.RemoveFromPath("/tmp/a b.txt"));
            Assert.Equal("a b.txt", _invalid_characters.ReplaceInFilename("a b.txt", "_"));
            Assert.Equal("/tmp/a.txt", _invalid_characters.ReplaceInPath("/tmp/a.txt", "_"));
            Assert.Empty(_logger.Entries);
        }

        [Fact]
        public void Replacing_TurnsATabIntoASpace_AndReplacesEachInvalidCharacter()
        {
            Assert.Equal("a b", _invalid_characters.RemoveFromFilename("a\tb/"));
            Assert.Equal("a b__c", _invalid_characters.ReplaceInFilename("a\tb//c", "_"));
            Assert.Equal("/a b__c", _invalid_characters.ReplaceInPath("/a\tb\0\0c", "_"));
        }
    }
}
