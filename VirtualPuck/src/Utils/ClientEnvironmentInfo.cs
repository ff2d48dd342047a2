using System;

namespace VirtualPuck.Utils
{
    /// <summary>
    /// Collection of CLient environment information to be JSONized for our post-mortem investigation
    /// </summary>
    public class ClientEnvironmentInfo
    {
        public String OSName { get; set; }
        public String OSVersion { get; set; }
        public String OSArchitecture { get; set; }
        public String ComputerManufacturer { get; set; }
        public String ComputerModel { get; set; }
        public String ComputerMemory { get; set; }
        public String CPUName { get; set; }
        public String VideoControllerName { get; set; }
        public String ScreenResolution { get; set; }
    }
}
