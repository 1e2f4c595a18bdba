using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace welnoVo.Rhino
{
    /// <summary>
    /// Loads the plugin icon/image from embedded resources. Falls back to the system application icon.
    /// </summary>
    internal static class PluginIcons
    {
        /// <summary>
        /// Lazy loads once per process on first access and caches the result, including a fallback.
        /// </summary>
        private static readonly Lazy<System.Drawing.Icon> _icon = new Lazy<System.Drawing.Icon>(LoadIcon);
        private static readonly Lazy<System.Drawing.Bitmap> _image = new Lazy<System.Drawing.Bitmap>(LoadImage);

        public static System.Drawing.Icon Icon => _icon.Value;
        public static System.Drawing.Bitmap Image => _image.Value;

        private static System.Drawing.Icon LoadIcon()
        {
            try
            {
                // OpenResource returns null when no resource name matches, which falls through to
                // the system icon.
                using (var stream = OpenResource(Config.PluginIconResource))
                {
                    if (stream != null) return new System.Drawing.Icon(stream);
                }
            }
            catch (Exception) { }
            return System.Drawing.SystemIcons.Application;
        }

        private static System.Drawing.Bitmap LoadImage()
        {
            try
            {
                // A Bitmap reads from its stream for its whole life, so the stream is not closed;
                // the image is cached for the process.
                var stream = OpenResource(Config.PluginImageResource);
                if (stream != null) return new System.Drawing.Bitmap(stream);
            }
            catch (Exception) { }
            // Callers must handle null here; unlike the icon there is no default image.
            return null;
        }

        // Resource names look like "<RootNamespace>.<logical path with dots>".
        // Match by file-name suffix and read through the executing assembly.
        private static Stream OpenResource(string fileName)
        {
            var asm = Assembly.GetExecutingAssembly();
            // Suffix match without a leading dot, so "icon.png" also matches "myicon.png"; the
            // first match in manifest order wins.
            var name = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));
            return name == null ? null : asm.GetManifestResourceStream(name);
        }
    }
}
