/*
 * Checks that PluginIcons exposes the embedded 32 by 32 icon and PNG image.
 */
using System.Drawing;
using Xunit;

namespace welnoVo.Rhino.Tests
{
    public class PluginIconsTests
    {
        [Fact]
        public void Icon_is_the_embedded_plugin_icon_not_the_system_fallback()
        {
            var icon = PluginIcons.Icon;

            // Reference inequality with SystemIcons.Application shows the icon did not fall back
            // to the system default.
            Assert.NotSame(SystemIcons.Application, icon);
            Assert.Equal(new Size(32, 32), icon.Size);
        }

        [Fact]
        public void Image_is_the_embedded_png()
        {
            var image = PluginIcons.Image;

            Assert.NotNull(image);
            Assert.Equal(new Size(32, 32), image.Size);
        }
    }
}
