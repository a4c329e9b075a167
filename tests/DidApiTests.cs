using JallaNix.API;
using Xunit;

namespace JallaNix.Tests
{
    public class DidApiTests
    {
        [Fact]
        public void SiteNamesAndDidsMapBothWays()
        {
            foreach (var name in new[] { "87g", "3h3", "downxia", "downbank", "downwn", "jishu", "aidown" })
            {
                Assert.Equal(name, DidAPI.GetEngSiteByDid(DidAPI.GetDidBySite(name)));
            }
            Assert.Equal(DidAPI.DidEnum.gDownBank, DidAPI.GetDidBySite("downxing.com"));
            Assert.Equal(DidAPI.DidEnum.gUnKnown, DidAPI.GetDidBySite("87G"));
            Assert.Equal("", DidAPI.GetEngSiteByDid(DidAPI.DidEnum.g87GSW));
        }
    }
}
