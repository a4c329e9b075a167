/*
 * Checks DidAPI's static lookups between site names, DidEnum values, numbers and addresses, and
 * how it adds a scheme to links that start with //.
 */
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
            // Each name must survive the trip to a DidEnum and back, so the two lookups have to
            // stay in step.
            foreach (var name in new[] { "87g", "3h3", "downxia", "downbank", "downwn", "jishu", "aidown" })
            {
                Assert.Equal(name, DidAPI.GetEngSiteByDid(DidAPI.GetDidBySite(name)));
            }
            Assert.Equal(DidAPI.DidEnum.gDownBank, DidAPI.GetDidBySite("downxing.com"));
            // Name matching is case-sensitive, so upper-case 87G is unknown.
            Assert.Equal(DidAPI.DidEnum.gUnKnown, DidAPI.GetDidBySite("87G"));
            // Not every enum member has an English site name; g87GSW gives the empty string.
            Assert.Equal("", DidAPI.GetEngSiteByDid(DidAPI.DidEnum.g87GSW));
        }

        [Fact]
        public void SiteApiAndUrlWithAndWithoutLocal()
        {
            Assert.Equal("http://www.portal-one-local.example/", DidAPI.GetSiteApi(0, true));
            // The API address of the first sites follows the settable default.
            string old = DidAPI.DefaultAPIUrl_gDownBank;
            // DefaultAPIUrl_gDownBank is static and shared by every test, so the finally block
            // restores it even when an assertion throws.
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
            // Undefined numbers have no address.
            Assert.Equal("", DidAPI.GetSiteApi(42, true));
        }

        [Fact]
        public void AndIdsAndDidNumbers()
        {
            Assert.Equal(new[] { 1, -1 }, new[] { 0, 42 }.Select(DidAPI.GetAndId));
            Assert.Equal(DidAPI.DidEnum.gDownBank, DidAPI.GetDid(7));
            Assert.Equal(DidAPI.DidEnum.gUnKnown, DidAPI.GetDid(42));
        }

        [Fact]
        public void GetUrlGivesProtocolRelativeLinksTheirScheme()
        {
            // A //-link gets https: for the two site hosts shown and http: for another host; a //
            // inside a path is left as it is.
            Assert.Equal("https://img.portal-one.example/a.png", DidAPI.GetUrl("//img.portal-one.example/a.png"));
            Assert.Equal("https://down.portal-seven.example/f.apk", DidAPI.GetUrl("//down.portal-seven.example/f.apk"));
            Assert.Equal("http://cdn.other.example/a.png", DidAPI.GetUrl("//cdn.other.example/a.png"));
            Assert.Equal("/a//b.png", DidAPI.GetUrl("/a//b.png"));
        }
    }
}
