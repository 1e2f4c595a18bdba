using System;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;

namespace Lighthouse.Common;

public abstract class BaseBridge 
{
  public abstract string GetLocation();
  public abstract void UpdateLocation(string args);
  // The pages that may reach the bridge; each derived bridge names its trusted origins.
  protected abstract bool IsBridgeOrigin(string url);

  protected readonly WebView2 webView;
  public string Host;
  private bool _bridgeAttached;

  protected BaseBridge(WebView2 webView, string host) 
  {
    this.webView = webView;
    Host = host;
    // Requires CoreWebView2 to be initialized first; the page reaches this object under the name
    // "bridge", and only while the page shown passes IsBridgeOrigin. It is removed before a page
    // of another origin loads, and added only once a trusted page has committed (ContentLoading)
    // or is still shown after a navigation ends, so a pending or cancelled navigation never hands
    // it to the page still shown.
    webView.CoreWebView2.NavigationStarting += (_, args) =>
    {
      if (!IsBridgeOrigin(args.Uri))
        UpdateBridgeRegistration(args.Uri);
    };
    webView.CoreWebView2.ContentLoading += (_, _) => UpdateBridgeRegistration(webView.CoreWebView2.Source);
    webView.CoreWebView2.NavigationCompleted += (_, _) => UpdateBridgeRegistration(webView.CoreWebView2.Source);
    UpdateBridgeRegistration(webView.CoreWebView2.Source);
  }

  private void UpdateBridgeRegistration(string url)
  {
    var isBridgeOrigin = IsBridgeOrigin(url);
    if (isBridgeOrigin && !_bridgeAttached)
      webView.CoreWebView2.AddHostObjectToScript("bridge", this);
    else if (!isBridgeOrigin && _bridgeAttached)
      webView.CoreWebView2.RemoveHostObjectFromScript("bridge");
    _bridgeAttached = isBridgeOrigin;
  }

  public void OnLocationChanged(double latitude, double longitude) 
  {
    var coreWebView2 = webView.CoreWebView2;
    // Posting fails without a live CoreWebView2, so this throws.
    if (coreWebView2 == null)
    {
      throw new InvalidOperationException("WebView2 is not initialized.");
    }

    var location = new Location(){lat = latitude, lng = longitude};
    // "params" is a C# keyword, so "@" is needed; the JSON key is "params".
    var message = new {message = "location:changed", @params = location};
    coreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(message));
  }
}
