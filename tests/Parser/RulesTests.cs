/*
 * Checks three of the parser's text rules on sample inputs: the consent marker read from a
 * recording's file name, the masking of a caller number, and the text of one element of an XML
 * record.
 */
using VRParserICall;
using Xunit;

namespace Tests.Parser
{
    public class RulesTests
    {
        /// <summary>
        /// Traced from the rows, the last marker decides: $#9 gives 2 and $#8 gives 1. A last $#7
        /// gives 3 after an earlier $#8 or $#9, and 0 when it stands alone.
        /// </summary>
        [Theory]
        [InlineData("call.C12", 0)]
        [InlineData("call$#9.C12", 2)]
        [InlineData("call$#8.C12", 1)]
        [InlineData("call$#7.C12", 0)]
        [InlineData("a$#8b$#9.C12", 2)]
        [InlineData("a$#9b$#8.C12", 1)]
        [InlineData("a$#7b$#8.C12", 1)]
        [InlineData("a$#8b$#7.C12", 3)]
        [InlineData("a$#7b$#9.C12", 2)]
        [InlineData("a$#9b$#7.C12", 3)]
        [InlineData("a$#8b$#7c$#9.C12", 2)]
        [InlineData("a$#8b$#9c$#7.C12", 3)]
        [InlineData("a$#9b$#7c$#8.C12", 1)]
        public void GetConsent_LastMarkerWins(string fileName, int permission)
        {
            Assert.Equal(permission, Helper.getConsent(fileName));
        }

        [Theory]
        [InlineData("07700900123", "077009*****")]
        [InlineData("12345", "12345")]
        [InlineData("anonymous", "anonymous")]
        [InlineData("0123abcde", "0123abcde")]
        public void MaskedString_MasksTheLastFiveDigitsOfLongNumbers(string cli, string masked)
        {
            // The 11-digit number keeps its first six characters and has its last five starred;
            // the shorter number and the texts with letters stay as they are.
            Assert.Equal(masked, Helper.MaskedString(cli));
        }

        [Theory]
        [InlineData("Id", "<r><Id>42</Id></r>", "42")]
        [InlineData("Name", "<r><Id>42</Id></r>", "")]
        [InlineData("Id", "<r><Id>42</r>", "")]
        public void GetXMLElementData_ReadsTheFieldText(string field, string record, string text)
        {
            // A missing element and malformed XML both give an empty string.
            Assert.Equal(text, myData.GetXMLElementData(field, record));
        }
    }
}
