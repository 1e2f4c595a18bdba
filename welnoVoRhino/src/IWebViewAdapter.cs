namespace welnoVo.Rhino
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Defines the contract for an embedded web browser (WebView) within the plugin.
    /// </summary>
    public interface IWebViewAdapter
    {
        /// <summary>
        /// Navigates the WebView to the specified URL.
        /// </summary>
        /// <param name="url">The URL to navigate to.</param>
        void Navigate(string url);

        /// <summary>
        /// Executes a JavaScript snippet in the context of the current page.
        /// </summary>
        /// <param name="script">The JavaScript code to execute.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task<string> ExecuteScriptAsync(string script);

        /// <summary>
        /// Posts a JSON message to the embedded web content.
        /// </summary>
        /// <param name="json">The JSON string to send.</param>
        void PostWebMessageAsJson(string json);

        /// <summary>
        /// Registers a script that runs each time a new document is created, so it applies to later
        /// navigations as well as the current page. Call it before Navigate so the first page also
        /// gets the script.
        /// </summary>
        Task AddScriptToExecuteOnDocumentCreatedAsync(string script);

        /// <summary>
        /// Occurs when the WebView navigation has completed.
        /// </summary>
        event EventHandler<NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// Occurs when the WebView’s source URL changes.
        /// </summary>
        event EventHandler<SourceChangedEventArgs> SourceChanged;

        /// <summary>
        /// Occurs when a web message is received from the web content.
        /// </summary>
        event EventHandler<WebMessageReceivedEventArgs> WebMessageReceived;

        /// <summary>
        /// Gets the current source URL of the WebView.
        /// </summary>
        string Source { get; }

        /// <summary>
        /// Reloads current page.
        /// </summary>
        void Reload();

        /// <summary>
        /// Navigates to the previous entry in the history. Check CanGoBack first, because this
        /// contract does not say what happens when there is no earlier entry.
        /// </summary>
        void GoBack();

        /// <summary>
        /// Gets a value indicating whether the history has an earlier entry, so GoBack can move
        /// somewhere.
        /// </summary>
        bool CanGoBack { get; }

        /// <summary>
        /// Starts the initialization process of the WebView.
        /// </summary>
        Task InitializeAsync();

        /// <summary>
        /// Gets a value indicating whether the WebView initialization process has completed.
        /// </summary>
        bool IsInitialized { get; }
    }
}
