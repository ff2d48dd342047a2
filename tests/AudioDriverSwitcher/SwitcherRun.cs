/*
 * Starts AudioDriverSwitcher.exe from the test output folder with its standard input and output
 * redirected. XDG_CONFIG_HOME points at a fresh temporary folder, which is where StoredFile looks
 * for the program's file. Start leaves the process running for interactive tests. Run writes all
 * the input, closes standard input so the program sees the input end, then reads all the output
 * and returns the exit code.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace VirtualPuck.Tests.AudioDriverSwitcher
{
    /// <summary>Runs AudioDriverSwitcher.exe as its own process, with its own AppData folder.</summary>
    public class SwitcherRun
    {
        public readonly string AppData = Path.Combine(Path.GetTempPath(), "ads-" + Guid.NewGuid().ToString("N"));

        public string StoredFile => Path.Combine(AppData, "preferred_default_device.txt");

        public Process Start(string argument)
        {
            Directory.CreateDirectory(AppData);
            var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AudioDriverSwitcher.exe"), argument)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // StoredFile expects the program to keep its file directly in this folder.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = AppData;
            return Process.Start(info);
        }

        public int Run(string argument, string input, out string output)
        {
            using (var process = Start(argument))
            {
                process.StandardInput.Write(input);
                // Closing standard input is what ends interactive mode when the input script has
                // no "exit".
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // the child while the test waits.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
