/*
 * Gathers the machine's environment details through the loader, serializes them to a single JSON
 * string and writes it to the NLog log at Info level.
 */
using System;
using Newtonsoft.Json;
using NLog;

namespace VirtualPuck.Utils
{
    public class ClientEnvironmentInfoLogger
    {
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly ClientEnvironmentInfoLoader clientEnvironmentInfoLoader;

        public ClientEnvironmentInfoLogger(ClientEnvironmentInfoLoader clientEnvironmentInfoLoader)
        {
            this.clientEnvironmentInfoLoader = clientEnvironmentInfoLoader;
        }

        public virtual void LogClientEnvironmentInfo()
        {
            // Any exception from the loader's WMI queries propagates to the caller, and nothing is
            // logged.
            String info = JsonConvert.SerializeObject(this.clientEnvironmentInfoLoader.GetClientEnvironmentInfo());
            logger.Info(info);
        }
    }
}
