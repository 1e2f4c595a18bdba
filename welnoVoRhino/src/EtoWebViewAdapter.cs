using Eto.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace welnoVo.Rhino
{
    /// <summary>
    /// Adapts an Eto.Forms.WebView to <see cref="IWebViewAdapter"/>.
    /// Posts JSON messages by dispatching a message event in the page.
    /// </summary>
    public sealed class EtoWebViewAdapter : IWebViewAdapter
    {
        private readonly global::Eto.Forms.WebView _webView;
        private bool _isInitialized;
        private readonly List<string> _documentScripts = new List<string>();

        public EtoWebViewAdapter(global::Eto.Forms.WebView webView)
        {
            _webView = webView ?? throw new ArgumentNullException(nameof(webView));
            _webView.MessageReceived += OnMessageReceived;
            _webView.Navigated += OnNavigated;
            _webView.DocumentLoaded += (_, _) =>
                NavigationCompleted?.Invoke(this, new NavigationCompletedEventArgs { IsSuccess = true });
        }

        /// <summary>
        /// Eto has no document-created hook: the registered scripts run again when a new page has
        /// begun loading, then SourceChanged reports its URL.
        /// </summary>
        private void OnNavigated(object sender, global::Eto.Forms.WebViewLoadedEventArgs e)
        {
            foreach (var script in _documentScripts)
                _webView.ExecuteScript(script);

            SourceChanged?.Invoke(this, new SourceChangedEventArgs { Source = e.Uri?.ToString() });
        }

        private void OnMessageReceived(object sender, global::Eto.Forms.WebViewMessageEventArgs e)
        {
            try
            {
                var json = ReadMessagePayload(e);
                if (string.IsNullOrEmpty(json))
                    return;

                WebMessageReceived?.Invoke(this, new WebMessageReceivedEventArgs
                {
                    WebMessageAsJson = json
                });
            }
            catch
            {
                // Swallow message parse errors from the embedded page
            }
        }

        /// <summary>
        /// The payload property is found by name through reflection because its name and type vary
        /// across Eto platform bindings. The first non-null match wins, in the order Data, Message,
        /// Json.
        /// </summary>
        private static string ReadMessagePayload(global::Eto.Forms.WebViewMessageEventArgs e)
        {
            if (e == null)
                return null;

            var type = e.GetType();
            foreach (var name in new[] { "Data", "Message", "Json" })
            {
                var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (prop == null)
                    continue;

                var value = prop.GetValue(e);
                // Byte payloads are taken as UTF-8 text; anything else is converted with ToString.
                if (value is byte[] bytes)
                    return Encoding.UTF8.GetString(bytes);

                if (value != null)
                    return value.ToString();
            }

            return null;
        }

        public void Navigate(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            try
            {
                _webView.Url = new Uri(url);
            }
            catch (UriFormatException)
            {
                // Invalid URL — leave the current page
            }
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            if (string.IsNullOrEmpty(script))
                return Task.FromResult("null");

            try
            {
                // A null script result maps to the JSON literal "null", so callers always get a
                // parseable string.
                return Task.FromResult(_webView.ExecuteScript(script) ?? "null");
            }
            catch (Exception ex)
            {
                // Script failures come back as a JSON object {"error": message} rather than as a
                // faulted task.
                return Task.FromResult(JsonConvert.SerializeObject(new { error = ex.Message }));
            }
        }

        public void PostWebMessageAsJson(string json)
        {
            if (string.IsNullOrEmpty(json))
                return;

            try
            {
                // Base64 keeps quotes, backslashes and line breaks in the JSON from breaking the
                // single-quoted script literal. atob yields one character per byte, so the bytes
                // are decoded as UTF-8 in the page and non-ASCII text arrives as written.
                var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                _webView.ExecuteScript(
                    "(function(){try{var s=new TextDecoder().decode(Uint8Array.from(atob('" + b64 + "'),function(c){return c.charCodeAt(0);})); window.dispatchEvent(new MessageEvent('message',{data:s}));}catch(e){}})();");
            }
            catch
            {
                // Ignore delivery failures
            }
        }

        public Task AddScriptToExecuteOnDocumentCreatedAsync(string script)
        {
            // This runs against the current document now and on each later page (OnNavigated).
            if (!string.IsNullOrEmpty(script))
            {
                _documentScripts.Add(script);
                _webView.ExecuteScript(script);
            }

            return Task.CompletedTask;
        }

        public event EventHandler<NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<SourceChangedEventArgs> SourceChanged;
        public event EventHandler<WebMessageReceivedEventArgs> WebMessageReceived;

        public string Source => _webView.Url?.ToString() ?? string.Empty;

        public void Reload()
        {
            // Setting Url to its current value triggers the reload; with no page loaded, nothing
            // happens.
            var url = _webView.Url;
            if (url != null)
                _webView.Url = url;
        }

        public void GoBack()
        {
            try
            {
                _webView.GoBack();
            }
            catch
            {
                // GoBack may be unavailable depending on platform bindings
            }
        }

        public bool CanGoBack
        {
            get
            {
                try
                {
                    // CanGoBack is read through reflection because the platform binding may not
                    // expose it; if it is missing or not a bool, the result is false.
                    var prop = _webView.GetType().GetProperty("CanGoBack", BindingFlags.Public | BindingFlags.Instance);
                    if (prop?.PropertyType == typeof(bool))
                        return (bool)prop.GetValue(_webView);
                }
                catch
                {
                }

                return false;
            }
        }

        public bool IsInitialized => _isInitialized;

        /// <summary>
        /// Initialization performs no loading. It only sets the flag and raises a successful
        /// NavigationCompleted, so OnLocationChanged can post right after this call.
        /// </summary>
        public Task InitializeAsync()
        {
            _isInitialized = true;
            NavigationCompleted?.Invoke(this, new NavigationCompletedEventArgs { IsSuccess = true });
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Event arguments used when navigation is completed.
    /// </summary>
    public class NavigationCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether the navigation was successful.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Gets or sets the exception that occurred during navigation, if any.
        /// </summary>
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Event arguments used when the source of the web view has changed.
    /// </summary>
    public class SourceChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the new source URI of the web view.
        /// </summary>
        public string Source { get; set; }
    }

    /// <summary>
    /// Event arguments used when a web message is received.
    /// </summary>
    public class WebMessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the web message as a JSON string.
        /// </summary>
        public string WebMessageAsJson { get; set; }

        /// <summary>
        /// Tries to get the web message as a string.
        /// </summary>
        /// <returns>The web message as a string.</returns>
        public string TryGetWebMessageAsString() => WebMessageAsJson;
    }
}
