namespace welnoVo.Rhino
{
    ///<summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    ///</summary>
    public class welnoVoRhinoPlugin : global::Rhino.PlugIns.PlugIn
    {
        public welnoVoRhinoPlugin()
        {
            // Set when Rhino constructs the plug-in; Instance is null before that, and the
            // command's panel registration depends on it.
            Instance = this;
        }

        // The one and only instance of this plug-in.
        public static welnoVoRhinoPlugin Instance { get; private set; }
    }
}
