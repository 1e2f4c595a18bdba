// Stand-in for Rhino's RhinoCommon SDK (compile-time only): just the members the plug-in calls.
using System;
using Rhino.DocObjects;

namespace Rhino
{
    public class RhinoDoc
    {
        private EarthAnchorPoint _earthAnchorPoint = new EarthAnchorPoint();

        /// <summary>
        /// The stand-in has a single document, which is always the active one.
        /// </summary>
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public static event EventHandler<DocumentEventArgs> DocumentPropertiesChanged;

        public EarthAnchorPoint EarthAnchorPoint
        {
            get { return _earthAnchorPoint; }
            set
            {
                _earthAnchorPoint = value;
                DocumentPropertiesChanged?.Invoke(this, new DocumentEventArgs());
            }
        }
    }

    public class DocumentEventArgs : EventArgs
    {
    }
}
