using System;
using System.Linq;
using System.Management;
using System.Windows;

namespace VirtualPuck.Utils
{
    public class ClientEnvironmentInfoLoader
    {

        public ClientEnvironmentInfo GetClientEnvironmentInfo() {
            ClientEnvironmentInfo info = new ClientEnvironmentInfo();

            // Each query keeps only the first result. On a machine with several processors or
            // video controllers, only one is reported.
            ManagementObject mo = GetManagementInfo("Win32_OperatingSystem", "Caption", "Version", "OSArchitecture");
            info.OSName = (string)mo["Caption"];
            info.OSVersion = (string)mo["Version"];
            info.OSArchitecture = (string)mo["OSArchitecture"];

            mo = GetManagementInfo("Win32_ComputerSystem", "Manufacturer", "Model", "TotalPhysicalMemory");
            info.ComputerManufacturer = (string)mo["Manufacturer"];
            info.ComputerModel = (string)mo["Model"];
            // Bytes are divided by 1024*1024*1024; for example 17,179,869,184 bytes becomes 16 GB,
            // with the remainder dropped.
            info.ComputerMemory = ((ulong)mo["TotalPhysicalMemory"] / 1024 / 1024 / 1024) + " GB";

            mo = GetManagementInfo("Win32_Processor", "Name");
            info.CPUName = (string)mo["Name"];

            mo = GetManagementInfo("Win32_VideoController", "Description");
            info.VideoControllerName = (string)mo["Description"];

            // The primary screen's full width and height, taskbar included.
            info.ScreenResolution = SystemParameters.PrimaryScreenWidth + "x" + SystemParameters.PrimaryScreenHeight;

            return info;
        }

        private ManagementObject GetManagementInfo(string moName, params string[] keys)
        {
            string keysText = string.Join(",", keys);
            string query = String.Format("SELECT {0} FROM {1}",keysText, moName);

            // First throws when the query returns nothing. The searcher and its results are
            // disposed here; the returned object stays usable.
            using (var searcher = new ManagementObjectSearcher(query))
            using (var results = searcher.Get())
            {
                return results.Cast<ManagementObject>().First();
            }
        }

    }
}
