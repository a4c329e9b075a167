using System.Linq;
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

        [Fact]
        public void SiteApiAndUrlWithAndWithoutLocal()
        {
            Assert.Equal("https://www.portal-one.example/", DidAPI.GetSiteApi(DidAPI.DidEnum.g3H3));
            Assert.Equal("http://www.portal-one-local.example/", DidAPI.GetSiteApi(0, true));
            Assert.Equal("http://gsapi.portal-four.example/", DidAPI.GetSiteApi((int)DidAPI.DidEnum.gDownXia));
            Assert.Equal("https://www.portal-four.example/", DidAPI.GetSiteUrl(DidAPI.DidEnum.gDownXia));
            Assert.Equal("http://www.portal-four-local.example/", DidAPI.GetSiteUrl(2, true));
            Assert.Equal(DidAPI.GetSiteUrl(DidAPI.DidEnum.g87G, true), DidAPI.GetSiteUrl(DidAPI.DidEnum.g87GSW, true));
            Assert.Equal("http://portal-six.example", DidAPI.GetSiteUrl(DidAPI.DidEnum.gAiDown, true));
            Assert.Equal("http://app.portal-seven.example:1987/", DidAPI.GetSiteApi(DidAPI.DidEnum.gJiShu, true));
            // The API address of the first sites follows the settable default.
            string old = DidAPI.DefaultAPIUrl_gDownBank;
            DidAPI.DefaultAPIUrl_gDownBank = "https://api.elsewhere.example/";
            try
            {
                Assert.Equal("https://api.elsewhere.example/", DidAPI.GetSiteApi(7));
                Assert.Equal("https://www.portal-three.example/", DidAPI.GetSiteUrl(7));
            }
            finally
            {
                DidAPI.DefaultAPIUrl_gDownBank = old;
            }
            // Undefined numbers and unknown sites have no address.
            Assert.Equal("", DidAPI.GetSiteApi(42, true));
            Assert.Equal("", DidAPI.GetSiteUrl(42));
            Assert.Equal("", DidAPI.GetSiteApi(DidAPI.DidEnum.gUnKnown));
            Assert.Equal("", DidAPI.GetSiteUrl(DidAPI.DidEnum.fgTaoGo, true));
        }

        [Fact]
        public void AndIdsAndDidNumbers()
        {
            Assert.Equal(new[] { 1, 2, 4, 8, 16, 32, -1, -1 }, new[] { 0, 1, 2, 7, 8, 9, 6, 42 }.Select(DidAPI.GetAndId));
            Assert.Equal(DidAPI.DidEnum.gDownBank, DidAPI.GetDid(7));
            Assert.Equal(DidAPI.DidEnum.fgTaoGo, DidAPI.GetDid(10));
            Assert.Equal(DidAPI.DidEnum.gUnKnown, DidAPI.GetDid(42));
        }

        [Fact]
        public void GetUrlGivesProtocolRelativeLinksTheirScheme()
        {
            Assert.Equal("https://img.portal-one.example/a.png", DidAPI.GetUrl("//img.portal-one.example/a.png"));
            Assert.Equal("https://down.portal-seven.example/f.apk", DidAPI.GetUrl("//down.portal-seven.example/f.apk"));
            Assert.Equal("http://cdn.other.example/a.png", DidAPI.GetUrl("//cdn.other.example/a.png"));
            Assert.Equal("/a//b.png", DidAPI.GetUrl("/a//b.png"));
        }
    }
}
