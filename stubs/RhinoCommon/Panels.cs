// Stand-in for Rhino's RhinoCommon SDK (compile-time only): just the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.PlugIns;

namespace Rhino.UI
{
    /// <summary>
    /// Remembers which panel types were registered and which of them were opened.
    /// </summary>
    public static class Panels
    {
        private static readonly Dictionary<Guid, Type> Registered = new Dictionary<Guid, Type>();
        private static readonly HashSet<Guid> Opened = new HashSet<Guid>();

        public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, Icon icon, PanelType panelBehavior)
        {
            Registered[panelType.GUID] = panelType;
        }

        public static bool IsPanelVisible(Guid panelId)
        {
            return Opened.Contains(panelId);
        }

        public static void OpenPanel(Guid panelId)
        {
            if (Registered.ContainsKey(panelId))
                Opened.Add(panelId);
        }
    }

    public enum PanelType
    {
        PerDoc,
    }
}
