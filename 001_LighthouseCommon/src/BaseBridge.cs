using System;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;

namespace Lighthouse.Common;

public abstract class BaseBridge 
{
  public abstract string GetLocation();
  public abstract void UpdateLocation(string args);

  protected readonly WebView2 webView;
  public string Host;

  protected BaseBridge(WebView2 webView, string host) 
  {
    this.webView = webView;
    Host = host;
    // Requires CoreWebView2 to be initialized first; the page reaches this object under the name
    // "bridge".
    webView.CoreWebView2.AddHostObjectToScript("bridge", this);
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
