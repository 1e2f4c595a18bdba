using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace welnoVo.Rhino
{
    /// <summary>
    /// The welnoVo panel's content: a WebView2 that shows the web app, with the bridge attached.
    /// </summary>
    public class RhinoWebView : UserControl
    {
        private Bridge _bridge;

        public WebView2 Browser { get; }

        public RhinoWebView()
        {
            Browser = new WebView2();
            Content = Browser;
            InitializeBrowser();
        }

        private async void InitializeBrowser()
        {
            try
            {
                // WebView2 keeps its user data beside the host's exe by default, and Rhino's own
                // folder is not writable.
                var userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "welnoVo");
                var environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                await Browser.EnsureCoreWebView2Async(environment);

                // The bridge needs a live CoreWebView2; it is created before the first navigation so
                // that navigation already passes through its origin check.
                _bridge = new Bridge(Browser);
                Browser.CoreWebView2.Navigate(Config.LoginUrl);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[welnoVo] WebView2 init: {ex}");
            }
        }
    }
}
