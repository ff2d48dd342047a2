using System;
using System.Reflection;

namespace VirtualPuck.Utils
{
    /// <summary>
    /// This utility class wraps direct calls to the system assembly, root point for assembly
    /// meta-data.
    /// </summary>
    /// <remarks>
    /// A compelling side-effect of designing this class with the Adapter Pattern is that wrapping calls
    /// to the system Assembly class, these methods can get un-static-ed (whatever the word for that is.) So that
    /// the class can be mocked and the unit under test can be injected to avoid dependencies on external state.
    /// </remarks>
    public class AssemblyInfoWrapper
    {
        /// <summary>
        /// Gets the version number as a string
        /// </summary>
        public virtual string GetApplicationVersionString()
        {
            // GetCallingAssembly gives the assembly that calls this method, which might not be the
            // one containing this class.
            Assembly assembly = System.Reflection.Assembly.GetCallingAssembly();
            return assembly.GetName().Version.ToString();
        }

        public virtual string GetApplicationNameString()
        {
            // Returns the full display name, with version and culture, not only the short name.
            return Assembly.GetCallingAssembly().GetName().ToString();
        }

        public virtual string GetCopyright()
        {
            // Unlike the two methods above, this reads the executing assembly.
            Object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            String copyright = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            
            return copyright.Replace("Copyright", Properties.Resources.Copyright);
        }

        
    }
}
