using Lighthouse.Common;
using Newtonsoft.Json;
using System;

namespace welnoVo.Rhino
{
    /// <summary>
    /// Provides a base class for cross-platform bridge communication between the application and the web view.
    /// </summary>
    public abstract class CrossPlatformBaseBridge
    {
        protected readonly IWebViewAdapter webViewAdapter;

        /// <summary>
        /// Derived bridges return the current location in their own format; this base class never
        /// calls it.
        /// </summary>
        public abstract string GetLocation();
        public abstract void UpdateLocation(string args);

        public string Host { get; protected set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="CrossPlatformBaseBridge"/> class.
        /// </summary>
        /// <param name="webViewAdapter">The web view adapter used to interact with the web view.</param>
        /// <param name="host">The host URI of the web application.</param>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="webViewAdapter"/> is null.</exception>
        protected CrossPlatformBaseBridge(IWebViewAdapter webViewAdapter, string host)
        {
            // The adapter must exist before the handler is attached below, so a null fails here
            // rather than on the event subscription.
            this.webViewAdapter = webViewAdapter ?? throw new ArgumentNullException(nameof(webViewAdapter));
            Host = host;
            // Subscribing in the constructor means derived overrides of OnWebMessageReceived can
            // run before the derived constructor body has finished.
            webViewAdapter.WebMessageReceived += OnWebMessageReceived;
        }

        public void OnLocationChanged(double latitude, double longitude)
        {
            // Posting before the page is ready would drop the message, so the caller gets an
            // exception instead.
            if (webViewAdapter == null || !webViewAdapter.IsInitialized)
            {
                throw new InvalidOperationException("WebView is not initialized.");
            }


            var location = new Location
            {
                lat = latitude,
                lng = longitude
            };

            // The page receives {"eventName":"location:changed","args":{"lat":..,"lng":..}}; both
            // names are the contract with the script.
            var messageToSend = new { eventName = "location:changed", args = location };
            webViewAdapter.PostWebMessageAsJson(JsonConvert.SerializeObject(messageToSend));
        }

        /// <summary>
        /// When overridden in a derived class, called when a web message is received.
        /// </summary>
        /// <param name="sender">The source of the web message.</param>
        /// <param name="e">An object that contains the event data.</param>

        protected virtual void OnWebMessageReceived(object sender, WebMessageReceivedEventArgs e)
        {
        }
    }
}
