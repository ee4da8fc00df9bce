using VRParserICall;
using Xunit;

namespace Tests.Parser
{
    public class RulesTests
    {
        [Fact]
        public void GetXMLElementData_ReadsFieldText()
        {
            Assert.Equal("42", myData.GetXMLElementData("Id", "<r><Id>42</Id></r>"));
            Assert.Equal("", myData.GetXMLElementData("Name", "<r><Id>42</Id></r>"));
            Assert.Equal("", myData.GetXMLElementData("Id", "<r><Id>42</r>"));
        }
    }
}
