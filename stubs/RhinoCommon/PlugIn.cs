// Stand-in for Rhino's RhinoCommon SDK (compile-time only): just the members the plug-in calls.
namespace Rhino.PlugIns
{
    /// <summary>
    /// Base of a plug-in class; Rhino creates the one instance when it loads the plug-in.
    /// </summary>
    public abstract class PlugIn
    {
    }
}
