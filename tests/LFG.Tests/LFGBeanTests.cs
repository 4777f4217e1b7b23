/*
 * Checks that stripLFScodes drops caret colour codes and turns caret escape letters into the
 * characters they stand for.
 */
using Live_for_G15.Model;
using Xunit;

namespace Live_for_G15.Tests
{
    public class LFGBeanTests
    {
        [Fact]
        public void StripLFScodesRemovesColoursAndUnescapes()
        {
            Assert.Equal("Ann Lee", LFGBean.stripLFScodes("^1Ann ^7Lee^L"));
            Assert.Equal("|*:\\/?\"<>", LFGBean.stripLFScodes("^v^a^c^d^s^q^t^l^r"));
            // A doubled caret becomes a literal caret, so "^^^v" gives "^" and then the escaped
            // "|".
            Assert.Equal("^1 ^v ^|", LFGBean.stripLFScodes("^^1 ^^v ^^^v"));
        }
    }
}
