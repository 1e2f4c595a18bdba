/*
 * Registers a per-document panel when the command object is created, and when run, opens that
 * panel and reloads its web view if it was hidden. The panel host reports itself through
 * RegisterPanelInstance from its constructor. The command keeps only the latest instance in a
 * static field, which a delayed thread-pool task then uses to call ReloadWebView.
 */
using System;
using global::Rhino.Commands;
using global::Rhino.UI;
using RhinoCommon = global::Rhino;

namespace welnoVo.Rhino
{
    public class WelnoVoCommand : global::Rhino.Commands.Command
    {
        /// <summary>
        /// Holds the most recently constructed panel host. If several documents each have their own
        /// panel, a reload reaches only the last one built.
        /// </summary>
        private static WelnoVoRhinoPanelHost _currentPanelInstance;

        public WelnoVoCommand()
        {
            global::Rhino.UI.Panels.RegisterPanel(
                welnoVoRhinoPlugin.Instance,
                typeof(WelnoVoRhinoPanelHost),
                "welnoVo Panel",
                PluginIcons.Icon,
                PanelType.PerDoc);
        }

        public override string EnglishName => "WelnoVoCommand";

        protected override global::Rhino.Commands.Result RunCommand(
            global::Rhino.RhinoDoc doc,
            global::Rhino.Commands.RunMode mode)
        {
            var panelGuid = typeof(WelnoVoRhinoPanelHost).GUID;
            // Visibility is read before OpenPanel, so the reload happens only when this run
            // actually shows the panel.
            var wasVisible = global::Rhino.UI.Panels.IsPanelVisible(panelGuid);

            if (mode == RunMode.Interactive)
            {
                // In interactive mode the panel is opened even if it is already visible, but the
                // reload is scheduled only when it was hidden.
                global::Rhino.UI.Panels.OpenPanel(panelGuid);
                if (!wasVisible)
                {
                    // The delay gives the newly opened panel time to construct and register itself
                    // before reloading; the continuation runs on a thread-pool thread, and the panel
                    // hands the reload to its web view's dispatcher.
                    System.Threading.Tasks.Task.Delay(500).ContinueWith(_ =>
                    {
                        try
                        {
                            ReloadPanelSafe();
                        }
                        catch (Exception) { }
                    });
                }
            }
            else
            {
                if (!wasVisible)
                {
                    global::Rhino.UI.Panels.OpenPanel(panelGuid);
                    // This continuation has no outer try, so exceptions are caught only inside
                    // ReloadPanelSafe.
                    System.Threading.Tasks.Task.Delay(500).ContinueWith(_ => { ReloadPanelSafe(); });
                }
            }

            return Result.Success;
        }

        internal static void RegisterPanelInstance(WelnoVoRhinoPanelHost instance)
        {
            _currentPanelInstance = instance;
        }

        private void ReloadPanelSafe()
        {
            try
            {
                // The field is null until a panel host has been built, and in that case nothing is
                // reloaded.
                _currentPanelInstance?.ReloadWebView();
            }
            catch (Exception) { }
        }
    }
}
