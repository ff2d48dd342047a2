/*
 * Tests the AudioDriverSwitcher program by its exit codes, its reply lines and whether its
 * stored-device file exists. Most tests run it as a separate process through SwitcherRun, and each
 * test gets its own config folder. The last test calls the program's entry point inside this
 * process, so that another thread can hold the program's named mutex the way a running instance
 * would. Exit codes from a separate process are compared by their low byte only, because a process
 * exit status keeps just one byte on some platforms.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace VirtualPuck.Tests.AudioDriverSwitcher
{
    public class AudioDriverSwitcherTests
    {
        /// <summary>
        /// The device id the switcher is expected to report as the user's current device; tests
        /// compare the stored file's contents against it.
        /// </summary>
        private const string UserDeviceId = "6f1e5a3c-0b7d-4d2e-9a41-3c5b2f7e8d01";
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets a fresh AppData
        /// folder.
        /// </summary>
        private readonly SwitcherRun switcher = new SwitcherRun();

        [Fact]
        public void StoreThenRestoreKeepsTheUserDeviceAcrossRuns()
        {
            // "/store" writes the current device id into the stored file and exits with 0.
            Assert.Equal(0, switcher.Run("/store", "", out _));
            Assert.Equal(UserDeviceId, File.ReadAllText(switcher.StoredFile));

            // Restoring deletes the stored file. A second restore with nothing stored, given in
            // upper case, still exits with 0, so the argument's case does not matter.
            Assert.Equal(0, switcher.Run("/restore", "", out _));
            Assert.False(File.Exists(switcher.StoredFile));
            Assert.Equal(0, switcher.Run("/RESTORE", "", out _));
        }

        [Fact]
        public void InteractiveModeAnswersEachCommand()
        {
            // Six commands give five replies because "poke" gets no reply line. The unknown word
            // "what" gets an ERROR reply, and the session goes on after it.
            int exit = switcher.Run("/interactive",
                "prepare-to-share\npoke\nwhat\nprepare-to-unshare\nrestore-user-device\nexit\n", out string output);

            Assert.Equal(0, exit);
            Assert.Equal(new[]
            {
                "OK Set sharing device",
                "ERROR Invalid Usage Parameter: [what]",
                "OK Restored user device",
                "OK Restored user device",
                "OK Exiting"
            }, output.Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            // prepare-to-unshare already restored the device, so no stored file is left after
            // exit.
            Assert.False(File.Exists(switcher.StoredFile));
        }

        [Fact]
        public void InteractiveModeRestoresTheDeviceWhenInputCloses()
        {
            // Input ends right after one prepare, so the program sees its standard input close
            // while the sharing device is set.
            int exit = switcher.Run("/interactive", "prepare-to-share\n", out string output);

            // -3 is the exit code for input closing; it is compared by its low byte.
            Assert.Equal(-3 & 0xff, exit & 0xff);
            // The first line is the OK reply to prepare-to-share; the second line is the ABORT.
            Assert.StartsWith("ABORT", output.Trim().Split('\n')[1]);
            Assert.False(File.Exists(switcher.StoredFile));
        }

        [Fact]
        public void InteractiveModeRestoresTheDeviceAfterTenSilentSeconds()
        {
            using (var process = switcher.Start("/interactive"))
            {
                // Two prepares in a row both answer OK, and the stored file still holds the user's
                // device id afterwards.
                for (int i = 0; i < 2; i++)
                {
                    process.StandardInput.WriteLine("prepare-to-share");
                    Assert.Equal("OK Set sharing device", process.StandardOutput.ReadLine());
                }
                Assert.Equal(UserDeviceId, File.ReadAllText(switcher.StoredFile));

                // The test sends nothing more, so the next line comes from the program aborting on
                // its own after the silence.
                Assert.StartsWith("ABORT Did not receive a signal", process.StandardOutput.ReadLine());
                Assert.True(process.WaitForExit(5000));
                // A timeout ends the program with -2, unlike the -3 it returns when input closes.
                Assert.Equal(-2 & 0xff, process.ExitCode & 0xff);
                Assert.False(File.Exists(switcher.StoredFile));
            }
        }

        [Fact]
        public void BadCommandsAndASecondInstanceAreRefused()
        {
            // The entry point is called by reflection, and the int it returns is the exit code.
            var main = typeof(global::AudioDriverSwitcher.Reader).Assembly.EntryPoint;
            Func<string[], int> run = args => (int)main.Invoke(null, new object[] { args });

            // Mono shares no named mutex between processes, so the running instance is another thread.
            using (var held = new ManualResetEvent(false))
            using (var release = new ManualResetEvent(false))
            {
                // The held event ensures that the thread owns the mutex before the program runs;
                // release keeps it held until the assertion is done.
                var owner = new Thread(() =>
                {
                    using (var mutex = new Mutex(false, @"Global\Fenvalor Virtual PUCK AudioDriverSwitcher"))
                    {
                        mutex.WaitOne();
                        held.Set();
                        release.WaitOne();
                        mutex.ReleaseMutex();
                    }
                });
                owner.Start();
                held.WaitOne();
                // With the mutex held, the result is -1 even for "/bogus", which on its own gives
                // -2 below. The instance check therefore comes before the arguments are checked.
                Assert.Equal(-1, run(new[] { "/bogus" }));
                release.Set();
                owner.Join();
            }

            // -2 means an unknown argument, and -3 means no argument or more than one.
            Assert.Equal(-2, run(new[] { "/bogus" }));
            Assert.Equal(-3, run(new string[0]));
            Assert.Equal(-3, run(new[] { "/store", "/restore" }));
        }
    }
}
