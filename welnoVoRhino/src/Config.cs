/*
 * Holds the settings for the web portal the plugin works with: login and dashboard addresses, host
 * lists, batch-export view settings and embedded resource names. The two host checks parse a URL,
 * require HTTPS and then compare its host case-insensitively against a fixed list, so the path,
 * port and query do not affect the result.
 */
using System;

namespace welnoVo.Rhino
{
    internal static class Config
    {
        // URL der Web-App
        public const string LoginUrl = "https://portal.example/";

        public static readonly string[] DashboardPrefixes =
        {
            "https://portal.example/dashboard",
            "https://app.portal.example/dashboard",
            "https://portal.example/designer",
            "https://app.portal.example/designer",
        };

        // Export-Bridge: Host-Whitelist.
        public static readonly string[] BridgeHosts =
        {
            "portal.example",
            "app.portal.example",
        };

        public static readonly string[] ToolbarHosts =
        {
            "portal.example",
            "app.portal.example",
        };

        /// <summary>
        /// Returns false for relative or unparsable URLs and for plain http. The comparison is
        /// whole-host equality, so an unlisted subdomain such as "x.portal.example" does not match.
        /// </summary>
        public static bool IsBridgeOrigin(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return false;
            if (uri.Scheme != Uri.UriSchemeHttps)
                return false;
            foreach (var h in BridgeHosts)
            {
                if (string.Equals(uri.Host, h, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Works like IsBridgeOrigin but checks against ToolbarHosts. The two lists hold the same
        /// hosts now, but editing one does not change the other.
        /// </summary>
        public static bool IsToolbarHost(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return false;
            if (uri.Scheme != Uri.UriSchemeHttps)
                return false;
            foreach (var h in ToolbarHosts)
            {
                if (string.Equals(uri.Host, h, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public const double BatchExportZoomBorder = 1.1;

        public const string BatchExportActiveViewName = "Active View";

        // Embedded resource names used by PluginIcons (Build Action: Embedded Resource).
        public const string PluginIconResource = "plugin-utility.ico";
        public const string PluginImageResource = "icon.png";

        /// <summary>
        /// This is a mutable static, so any code in the assembly can change it at runtime and the
        /// new value is shared across the process.
        /// </summary>
        public static bool ExportCleanup = true;
    }
}
