// Stand-in for Rhino's RhinoCommon SDK (compile-time only): just the members the plug-in calls.
namespace Rhino.DocObjects
{
    public class EarthAnchorPoint
    {
        private double _latitude;
        private double _longitude;
        private bool _isSet;

        public double EarthBasepointLatitude
        {
            get { return _latitude; }
            set { _latitude = value; _isSet = true; }
        }

        public double EarthBasepointLongitude
        {
            get { return _longitude; }
            set { _longitude = value; _isSet = true; }
        }

        /// <summary>
        /// True once a latitude or longitude has been given.
        /// </summary>
        public bool EarthLocationIsSet()
        {
            return _isSet;
        }
    }
}
