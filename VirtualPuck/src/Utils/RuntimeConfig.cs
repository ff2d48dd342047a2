using System;

namespace VirtualPuck.Utils
{
    class RuntimeConfig
    {
        private bool debugModeEnabled;
        private bool simModeEnabled;
        private bool devModeEnabled;

        private string receiverAddress = "0.0.0.0";
        private int receiverAVPort = 5000;
        
        public bool IsDebugModeEnabled
        {
            get { return debugModeEnabled; }
        }

        public bool IsSimModeEnabled
        {
            get { return simModeEnabled; }
        }

        public bool IsDevModeEnabled
        {
            get { return devModeEnabled; }
        }

        public string ReceiverAddress
        {
            get { return receiverAddress; }
        }

        public int ReceiverAVPort
        {
            get { return receiverAVPort; }
        }

        public static bool IsDebugMode()
        {
            RuntimeConfig config = new RuntimeConfig();
            return config.IsDebugModeEnabled;
        }
        
        public static bool IsSimMode()
        {
            RuntimeConfig config = new RuntimeConfig();
            return config.IsSimModeEnabled;
        }

        public static bool IsDevMode()
        {
            RuntimeConfig config = new RuntimeConfig();
            return config.IsDevModeEnabled;
        }

        public static string GetReceiverAddress()
        {
            return new RuntimeConfig().receiverAddress;
        }

        public static int GetReceiverAVPort()
        {
            return new RuntimeConfig().receiverAVPort; 
        }

        public RuntimeConfig()
        {
            // set any command line flags that may influence what's available
            ParseCommandLineArgs();
        }

        /// <summary>
        /// --host and --port take the following argument only when --dev has already been seen. So
        /// "--dev --port 6000" sets 6000, while "--port 6000 --dev" keeps 5000.
        /// </summary>
        private void ParseCommandLineArgs()
        {
            string lastArg = "";
            // The first entry is the program path, which matches no flag.
            string[] args = Environment.GetCommandLineArgs();
            args.Each(arg =>
            {
                // Once dev mode is on, a value that follows --host or --port is consumed here and
                // is not itself tested as a flag.
                if (IsDevModeEnabled && lastArg == "--host")
                {
                    receiverAddress = new string(arg.ToCharArray());
                }
                else if (IsDevModeEnabled && lastArg == "--port")
                {
                    // A non-numeric value throws FormatException out of the constructor, and so
                    // out of every static accessor.
                    receiverAVPort = Int32.Parse(new string(arg.ToCharArray()));
                }
                else if (arg.Equals("--debug"))
                {
                    debugModeEnabled = true;
                }
                else if (arg.Equals("--sim"))
                {
                    simModeEnabled = true;
                }
                else if (arg.Equals("--dev"))
                {
                    devModeEnabled = true;
                }

                lastArg = arg;
            });
        }
    }
}
