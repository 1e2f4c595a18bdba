/*
 * Pins down Config.IsBridgeOrigin with sample URLs: https on a listed host passes whatever the
 * letter case or path.
 */
using Xunit;

namespace welnoVo.Rhino.Tests
{
    public class ConfigTests
    {
        [Theory]
        [InlineData("https://portal.example/")]
        [InlineData("HTTPS://App.Portal.EXAMPLE/designer")]
        public void IsBridgeOrigin_accepts_https_urls_on_a_listed_host(string url)
        {
            Assert.True(Config.IsBridgeOrigin(url));
        }

        /// <summary>
        /// Each row fails one rule: http, an unlisted subdomain, a longer host beginning with a
        /// listed one, no scheme, no host, null.
        /// </summary>
        [Theory]
        [InlineData("http://portal.example/")]
        [InlineData("https://x.portal.example/")]
        [InlineData("https://portal.example.evil.test/")]
        [InlineData("portal.example/dashboard")]
        [InlineData("https://")]
        [InlineData(null)]
        public void IsBridgeOrigin_rejects_other_schemes_hosts_and_unparsable_urls(string url)
        {
            Assert.False(Config.IsBridgeOrigin(url));
        }
    }
}
