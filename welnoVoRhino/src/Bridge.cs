using System;
using Rhino;
using System.Linq;
using Rhino.DocObjects;
using System.Runtime.InteropServices;
using Rhino.Geometry;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;


namespace welnoVo.Rhino
{
    /// <summary>
    /// Represents a geographical location with latitude and longitude coordinates.
    /// </summary>
    public class Location
    {
        public double lat { get; set; }

        public double lng { get; set; }


    }

    public abstract class BaseBridge
    {
        public string Host;
        protected readonly WebView2 webView;
        private bool _bridgeAttached;

        public abstract string GetLocation();
        public abstract void UpdateLocation(string args);

        protected BaseBridge(WebView2 webView, string host)
        {
            this.webView = webView;
            Host = host;

            // Attach to navigation events to register/unregister the bridge
            webView.CoreWebView2.NavigationStarting += (_, args) =>
            {
                // NavigationStarting fires before the new page loads, so the bridge is already gone
                // when an untrusted page's scripts run. It is added only once the trusted page has
                // committed, or is still shown after a navigation ends, so a pending or cancelled
                // navigation never hands it to the page still shown.
                if (!Config.IsBridgeOrigin(args.Uri))
                    UpdateBridgeRegistration(args.Uri);
            };
            webView.CoreWebView2.ContentLoading += (_, _) => UpdateBridgeRegistration(webView.CoreWebView2.Source);
            webView.CoreWebView2.NavigationCompleted += (_, _) => UpdateBridgeRegistration(webView.CoreWebView2.Source);

            // Initial registration for the current URL
            UpdateBridgeRegistration(webView.CoreWebView2.Source);
        }

        private void UpdateBridgeRegistration(string url)
        {
            try
            {
                bool isBridgeOrigin = Config.IsBridgeOrigin(url);

                // The host object is added only when the new URL passes Config.IsBridgeOrigin and
                // removed when it does not, so pages from other origins never see "bridge"; the
                // flag keeps add and remove from running twice.
                if (isBridgeOrigin && !_bridgeAttached)
                {
                    // Register bridge on the required origin
                    webView.CoreWebView2.AddHostObjectToScript("bridge", this);
                    _bridgeAttached = true;
                }
                else if (!isBridgeOrigin && _bridgeAttached)
                {
                    // Unregister bridge when navigating away from the required origin
                    webView.CoreWebView2.RemoveHostObjectFromScript("bridge");
                    _bridgeAttached = false;
                }
            }
            catch (Exception) { }
        }





        

        /// <summary>
        /// Should be called to send Message to JS when location has changed
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        public void OnLocationChanged(double latitude, double longitude)
        {

            var coreWebView2 = webView.CoreWebView2;
            // Throws before CoreWebView2 exists; the caller above catches it.
            if (coreWebView2 == null)
                throw new InvalidOperationException("WebView2 is not initialized.");

            var location = new Location
            {
                lat = latitude,
                lng = longitude,
            };


            // Serialised as {"type":"location:changed","data":{"lat":..,"lng":..}} with the
            // property names as written.
            var message = new
            {
                type = "location:changed",
                data = location
            };
            coreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(message));
        
        }
    }





    /// <summary>
    /// AutoDispatch with ComVisible is what lets AddHostObjectToScript expose the public members to
    /// JavaScript through IDispatch.
    /// </summary>
    [
    ComVisible(true),
    ClassInterface(ClassInterfaceType.AutoDispatch)
    ]
    public class Bridge : BaseBridge
    {


        public Bridge(WebView2 webView) : base(webView, "RHINO")
        {
           RhinoDoc.DocumentPropertiesChanged += RhinoDoc_DocumentPropertiesChanged;
        }

        public override string GetLocation()
        {
            try
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc == null)
                    return null;
                EarthAnchorPoint earthAnchorPoint = doc.EarthAnchorPoint;
                // Null is returned both when no document is open and when no earth location is
                // set, so the page cannot tell these apart.
                if (!earthAnchorPoint.EarthLocationIsSet())
                    return null;

                var location = new Location
                {
                    lat = earthAnchorPoint.EarthBasepointLatitude,
                    lng = earthAnchorPoint.EarthBasepointLongitude
                };

                return JsonConvert.SerializeObject(location);

            }
            catch (Exception){ // nothing to do
            }
            return null;
        }

        public override void UpdateLocation(string args)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(args))
                    return;
                // Malformed JSON throws and is swallowed below; missing fields stay 0, so {} sets
                // the position to 0,0.
                var location = JsonConvert.DeserializeObject<Location>(args);
                if (location == null)
                    return;
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc == null)
                    return;
                // The document's own anchor is changed and assigned back, so its other settings
                // (elevation, base point, north) are kept; only latitude and longitude change.
                var earthAnchorPoint = doc.EarthAnchorPoint;
                earthAnchorPoint.EarthBasepointLatitude = location.lat;
                earthAnchorPoint.EarthBasepointLongitude = location.lng;
                doc.EarthAnchorPoint = earthAnchorPoint;

            }
            catch (Exception) { // nothing to do
            }
        }


        /// <summary>
        /// Raised for any document property change, not only location, so the page can receive the
        /// same position repeatedly.
        /// </summary>
        private void RhinoDoc_DocumentPropertiesChanged(object sender, DocumentEventArgs e)
        {
            try { 
            var document = RhinoDoc.ActiveDoc;
            if (document == null)
                return;
            // As in GetLocation, a document with no earth location set sends nothing, so the page
            // never takes the default position for a location.
            EarthAnchorPoint earthAnchorPoint = document.EarthAnchorPoint;
            if (!earthAnchorPoint.EarthLocationIsSet())
                return;
            OnLocationChanged(earthAnchorPoint.EarthBasepointLatitude, earthAnchorPoint.EarthBasepointLongitude);
            } catch (Exception) { // nothing to do
            }
        }

        

    }
}
