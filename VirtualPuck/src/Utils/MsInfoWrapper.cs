using System.Diagnostics;
using Microsoft.Win32;

namespace VirtualPuck.Utils
{
    /// <summary>
    /// Capture the MS Info application's console output to the specified system file.
    ///
    /// The output path is passed to the system as a single quoted argument.
    /// </summary>
    public class MsInfoWrapper
    {
        private static readonly string MSINFO = "msinfo32.exe";

        public virtual void Start(string outputFile)
        {
            // The path is wrapped in quotes so spaces work. A path containing a quote mark would
            // break the argument.
            Process.Start(MSINFO, "/nfo \"" + outputFile + "\"");
        }
    }
}
