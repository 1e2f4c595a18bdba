using System;
using System.Runtime.InteropServices;
using RhinoCommon = global::Rhino;

namespace welnoVo.Rhino
{
    [Guid("3f8a9d2e-6b1c-4e7f-a5d3-8c9b2e4f6a1d")]
    public class WelnoVoRhinoPanelHost : RhinoWindows.Controls.WpfElementHost
    {
        private RhinoWebView _webView;

        public WelnoVoRhinoPanelHost(uint docSn)
            : base(CreateWebView(), null)
        {
            // Child is the RhinoWebView passed to the base constructor; the cast yields null if it
            // is anything else.
            _webView = Child as RhinoWebView;
            MinimumSize = new System.Drawing.Size(900, 700);
            // Each new panel replaces the one the command reloads, so with several documents only
            // the latest panel is targeted.
            WelnoVoCommand.RegisterPanelInstance(this);
        }

        private static RhinoWebView CreateWebView()
        {
            return new RhinoWebView();
        }

        public void ReloadWebView()
        {
            // WebView2 can be used only on the thread that made it, and the command calls this from
            // a thread-pool thread, so the reload is handed to the web view's own dispatcher.
            _webView?.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Silently does nothing before the browser exists; reload errors are swallowed.
                    _webView.Browser?.Reload();
                }
                catch (Exception) { }
            }));
        }
    }
}
