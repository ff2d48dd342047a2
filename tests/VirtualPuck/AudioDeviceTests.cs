/*
 * Checks that AudioDeviceManager drives its helper process by following the helper's stored-device
 * file. The private deviceProcess field is read by reflection to watch the helper, and
 * XDG_CONFIG_HOME is set before the manager is built so the helper starts with the test's folder.
 * Enabling stores the user's device, disabling removes it, and Dispose must end the helper.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using VirtualPuck.Streaming;
using Xunit;

namespace VirtualPuck.Tests.VirtualPuck
{
    public class AudioDeviceTests
    {
        [Fact]
        public void TheHelperSwitchesToTheVirtualPuckDeviceAndBack()
        {
            // The helper inherits its own AppData folder, where it stores the user's device.
            string appData = Path.Combine(Path.GetTempPath(), "vp-audio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appData);
            // This must be set before the manager starts its helper, because a child process takes
            // its environment at start.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            string stored = Path.Combine(appData, "preferred_default_device.txt");

            var manager = new AudioDeviceManager();
            var helper = (Process)typeof(AudioDeviceManager)
                .GetField("deviceProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            try
            {
                // A restore with nothing stored leaves the helper running and writes no file.
                manager.TryRestoreUserDevice(5000);
                Assert.False(helper.HasExited);
                Assert.False(File.Exists(stored));

                manager.EnableVirtualPuckDevice(5000);
                // The helper acts after the call returns, so the test polls until the file
                // appears.
                Assert.True(Client.Eventually(() => File.Exists(stored)));
                Assert.Equal("6f1e5a3c-0b7d-4d2e-9a41-3c5b2f7e8d01", File.ReadAllText(stored));

                manager.DisableVirtualPuckDevice(5000);
                Assert.True(Client.Eventually(() => !File.Exists(stored)));
            }
            finally
            {
                // The variable is cleared in finally so that later code in this process does not
                // inherit the folder.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
                // The id is read before Dispose so that the process can be looked up afterward.
                int id = helper.Id;
                manager.Dispose();
                // GetProcessById throws ArgumentException when no process has that id, which
                // counts as exited.
                Assert.True(Client.Eventually(() => { try { return Process.GetProcessById(id).HasExited; } catch (ArgumentException) { return true; } }));
            }
        }
    }
}
