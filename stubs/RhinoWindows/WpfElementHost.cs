// Stand-in for Rhino's RhinoWindows assembly (compile-time only): just the members the plug-in calls.
using System.Windows;
using System.Windows.Forms.Integration;

namespace RhinoWindows.Controls
{
    /// <summary>
    /// Hosts a WPF element in a Windows Forms panel.
    /// </summary>
    public class WpfElementHost : ElementHost
    {
        public WpfElementHost(FrameworkElement element, object viewModel)
        {
            element.DataContext = viewModel;
            Child = element;
        }
    }
}
