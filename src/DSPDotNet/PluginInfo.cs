using System;
using System.Reflection;

namespace DSPDotNet
{
    /// <summary>
    /// Encapsulates information about an IDDNPlugin.
    /// </summary>
    public class PluginInfo
    {
        private Type _type;
        private IDDNPlugin _inst;

        /// <summary>
        /// The instance created here serves only Name and About; active chain entries come from
        /// separate CreateInstance calls.
        /// </summary>
        private PluginInfo(Type type)
        {
            _type = type;
            _inst = CreateInstance();
        }

        /// <summary>
        /// Loads a plugin assembly from the specified path and returns a PluginInfo object
        /// representing where it was loaded from if the load was successful.
        /// </summary>
        /// <param name="path">Path of the assembly.</param>
        /// <returns>PluginInfo object if successful, null if failed.</returns>
        public static PluginInfo LoadPlugin(string path)
        {
            // Any failure returns null: not an assembly, no DSPDotNet.DDNPlugin type, a throwing
            // constructor, or a type that is not an IDDNPlugin.
            try
            {
                Assembly assembly = Assembly.LoadFile(path);
                // With throwOnError set, a missing type throws and ends up in the catch, so it
                // cannot become a null type.
                Type type = assembly.GetType("DSPDotNet.DDNPlugin", true);
                return new PluginInfo(type);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Creates a new instance of the IDDNPlugin represented by this PluginInfo.
        /// </summary>
        /// <returns>An IDDNPlugin object of the plugin.</returns>
        public IDDNPlugin CreateInstance()
        {
            return (IDDNPlugin)Activator.CreateInstance(_type);
        }

        /// <summary>
        /// Returns information about the plugin.
        /// </summary>
        /// <returns>Plugin description.</returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Gets the name of the IDDNPlugin represented by this PluginInfo.
        /// </summary>
        public string Name
        {
            get
            {
                return _inst.Name;
            }
        }

        /// <summary>
        /// Displays a custom dialog to the user containing information about this plugin.
        /// </summary>
        /// <param name="useTopMost">Indicates whether the dialog created should be topmost.</param>
        public void About(bool useTopMost)
        {
            _inst.About(useTopMost);
        }
    }
}
