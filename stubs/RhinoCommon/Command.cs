// Stand-in for Rhino's RhinoCommon SDK (compile-time only): just the members the plug-in calls.
namespace Rhino.Commands
{
    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    }

    public enum Result
    {
        Success,
    }

    public enum RunMode
    {
        Interactive,
        Scripted,
    }
}
