/*
 * Tests EtoWebViewAdapter over a real Eto WebView whose handler is a Moq mock, so page loads are
 * raised by hand and scripts are recorded in _scripts rather than run.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Moq;
using Xunit;

namespace welnoVo.Rhino.Tests
{
    public class EtoWebViewAdapterTests
    {
        // A page load as an Eto platform reports it: Navigated when the new document begins
        // loading, DocumentLoaded when it is done.
        private sealed class LoadingWebView : WebView
        {
            /// <summary>
            /// Raises both events in the order a platform does, so the adapter sees one complete
            /// load.
            /// </summary>
            public void LoadPage(Uri uri)
            {
                OnNavigated(new WebViewLoadedEventArgs(uri));
                OnDocumentLoaded(new WebViewLoadedEventArgs(uri));
            }
        }

        private sealed class TestPlatform : Eto.Platform
        {
            public override string ID => "welnoVo.Tests";
        }

        private readonly List<string> _scripts = new List<string>();
        private readonly LoadingWebView _webView;

        public EtoWebViewAdapterTests()
        {
            var platform = new TestPlatform();
            // Each WebView made under this platform gets a mock whose ExecuteScript appends the
            // script to _scripts and returns the string null.
            platform.Add<WebView.IHandler>(() =>
            {
                var handler = new Mock<WebView.IHandler>();
                handler.Setup(h => h.ExecuteScript(It.IsAny<string>())).Callback<string>(_scripts.Add).Returns("null");
                return handler.Object;
            });
            // Creating the WebView inside the platform context makes Eto take its handler from
            // this test platform.
            using (platform.Context)
                _webView = new LoadingWebView();
        }

        [Fact]
        public void A_new_page_raises_SourceChanged_and_NavigationCompleted()
        {
            var adapter = new EtoWebViewAdapter(_webView);
            string source = null;
            bool? loaded = null;
            adapter.SourceChanged += (_, e) => source = e.Source;
            adapter.NavigationCompleted += (_, e) => loaded = e.IsSuccess;

            _webView.LoadPage(new Uri("https://portal.example/designer"));

            Assert.Equal("https://portal.example/designer", source);
            Assert.True(loaded);
        }

        [Fact]
        public void A_document_script_runs_now_and_again_on_each_new_page()
        {
            var adapter = new EtoWebViewAdapter(_webView);
            adapter.AddScriptToExecuteOnDocumentCreatedAsync("window.x = 1;");

            _webView.LoadPage(new Uri("https://portal.example/dashboard"));

            // Once when added and once more after the page load, so the script is replayed on each
            // new document.
            Assert.Equal(new[] { "window.x = 1;", "window.x = 1;" }, _scripts);
        }
    }
}
