/*
 * Switches the system playback device by driving a long-running helper process through its
 * standard input and output. The constructor starts the helper in interactive mode, starts a timer
 * that writes "poke" every five seconds, and creates a SilencePlayer. Each public switch call
 * writes one command line and reads one reply line, treating a reply that begins with "OK" as
 * success. That exchange runs on a background task under a lock shared with the timer, so commands
 * and pokes never interleave. Callers wait no longer than the given timeout, but the task is not
 * cancelled. Dispose ends the helper, the timer and the player.
 */
using CSCore.CoreAudioAPI;
using NLog;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace VirtualPuck.Streaming
{
    public class AudioDeviceManager : IAudioDeviceManager, IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public AudioDeviceManager()
        {
            // Held by command tasks and by the timer tick, so only one of them writes to the
            // helper at a time.
            deviceProcessLock = new Object();
            // Standard input carries commands and standard output carries one-line replies.
            // Standard error is read only when an enable finds output closed.
            deviceProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    // The helper ships beside the program; Windows looks there first, Mono does not.
                    FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AudioDriverSwitcher.exe"),
                    Arguments = "/interactive",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            deviceProcess.Exited += DeviceProcess_Exited;
            logger.Info("Starting AudioDriverSwitcher.exe...");
            // A missing executable makes Start throw out of the constructor, so no manager is
            // created.
            deviceProcess.Start();

            TimerCallback deviceProcessTimerStart = new TimerCallback(DeviceProcessTimer_Tick);
            // Run every five seconds; we don't want the child process's stdout
            // to fill up to the point that it needs a flush, as this will block
            // everything
            deviceProcessTimer = new Timer(deviceProcessTimerStart, null, 0, 5000);

            silencePlayer = new SilencePlayer();
        }

        /// <summary>
        /// The finalizer only stops the player; the helper process and the timer are left alone.
        /// </summary>
        ~AudioDeviceManager()
        {
            if(silencePlayer != null)
            {
                silencePlayer.Stop();
            }
        }

        public void EnableVirtualPuckDevice(int timeout = 2000)
        {
            logger.Info("Attempting to switch to Virtual PUCK audio playback device");
            // Blocks the caller for up to timeout ms. The silence player then starts whether or
            // not the switch worked.
            WrapWithTask(DoEnableVirtualPuckDevice, timeout);

            try
            {
                silencePlayer.Start();
            }
            catch (CoreAudioAPIException e)
            {
                // Only CoreAudioAPIException is caught here; any other exception reaches the
                // caller.
                logger.WarnException("Unable to start silence player (non-fatal)", e);
            }
        }

        public void DisableVirtualPuckDevice(int timeout = 2000)
        {
            logger.Info("Attempting to switch to user's audio playback device");
            WrapWithTask(DoDisableVirtualPuckDevice, timeout);
        }

        public void TryRestoreUserDevice(int timeout = 2000)
        {
            WrapWithTask(DoTryRestoreUserDevice, timeout);
        }

        /// <summary>
        /// The task takes the lock, skips the action if the helper has exited, and logs any error
        /// itself, so Wait never rethrows. The actions receive the timeout but do not use it. If
        /// Wait gives up, for example after 2000 ms, the task may still hold the lock inside
        /// ReadLine, and later commands and pokes queue behind it.
        /// </summary>
        private void WrapWithTask(Action<int> action, int timeout)
        {
            Task work = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        lock (deviceProcessLock)
                        {
                            if (deviceProcess.HasExited)
                            {
                                logger.Error("device switcher process has exited, unable to write command");
                                return;
                            }
                            action(timeout);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.ErrorException("Error in device switcher", e);
                    }
                });

            if (!work.Wait(timeout))
            {
                // action.Method.Name names the Do... method, for example
                // DoEnableVirtualPuckDevice.
                logger.Info("AudioDeviceSwitcher: Did not complete action [{0}] within {1} ms.", action.Method.Name, timeout);
            }
        }

        private void DoEnableVirtualPuckDevice(int timeout)
        {
            logger.Info("DoEnableVirtualPuckDevice - starting");
            deviceProcess.StandardInput.WriteLine("prepare-to-share");

            // EndOfStream blocks until a reply arrives or the helper closes its output. Exactly
            // one line is read per command, so the helper must answer each command with a single
            // line, or later reads will pick up earlier replies.
            if (deviceProcess.StandardOutput.EndOfStream == false)
            {
                string output = deviceProcess.StandardOutput.ReadLine();
                // Any line that starts with "OK" counts as success; the full line is logged either
                // way.
                if (output.StartsWith("OK"))
                {
                    logger.Info("AudioDeviceSwitcher: Successfully set device for sharing: {0}", output);
                    return;
                }
                logger.Info("AudioDeviceSwitcher: Failed to set device for sharing: {0}", output);
            }
            else
            {
                logger.Debug("Error reported by driver switcher, error follows:");
                logger.Debug(deviceProcess.StandardError.ReadToEnd);
            }
        }

        /// <summary>
        /// Same exchange as enable, using "prepare-to-unshare", but nothing from standard error is
        /// logged when output has closed.
        /// </summary>
        private void DoDisableVirtualPuckDevice(int timeout)
        {
            deviceProcess.StandardInput.WriteLine("prepare-to-unshare");
            if (deviceProcess.StandardOutput.EndOfStream == false)
            {
                string output = deviceProcess.StandardOutput.ReadLine();
                if (output.StartsWith("OK"))
                {
                    logger.Info("AudioDeviceSwitcher: Successfully set device for unsharing: {0}", output);
                    return;
                }
                logger.Info("AudioDeviceSwitcher: Failed to set device for unsharing: {0}", output);
            }
        }

        /// <summary>
        /// Same exchange again, using "restore-user-device". The failure log also covers the case
        /// where there was no saved device.
        /// </summary>
        private void DoTryRestoreUserDevice(int timeout)
        {
            deviceProcess.StandardInput.WriteLine("restore-user-device");
            if (deviceProcess.StandardOutput.EndOfStream == false)
            {
                string output = deviceProcess.StandardOutput.ReadLine();
                if (output.StartsWith("OK"))
                {
                    logger.Info("AudioDeviceSwitcher: Restored user device: {0}", output);
                    return;
                }
                logger.Info("AudioDeviceSwitcher: Failed to restore user device (or no device to restore): {0}", output);
            }
        }
        
        private void DeviceProcess_Exited(object sender, EventArgs e)
        {
            logger.Info("AudioDeviceSwitcher: Process has exited");
        }

        /// <summary>
        /// Runs on a thread-pool thread and may wait while a command task holds the lock.
        /// </summary>
        private void DeviceProcessTimer_Tick(object sender)
        {
            // The poke takes turns with commands under deviceProcessLock and, like them, is skipped
            // once the helper has exited; a failure is logged, as it would end the program here.
            try
            {
                lock (deviceProcessLock)
                {
                    if (!deviceProcess.HasExited)
                    {
                        deviceProcess.StandardInput.WriteLine("poke");
                    }
                }
            }
            catch (Exception e)
            {
                logger.ErrorException("Error poking device switcher", e);
            }
        }

        /// <summary>
        /// Sends "exit" and then kills the helper at once, without waiting. The process is released
        /// first, then the timer, then the player.
        /// </summary>
        public void Dispose()
        {
            if(!deviceProcess.HasExited)
            {
                deviceProcess.StandardInput.WriteLine("exit");
                deviceProcess.Kill();
            }

            if (deviceProcess != null)
            {
                deviceProcess.Dispose();
                deviceProcess = null;
            }

            if (deviceProcessTimer != null)
            {
                deviceProcessTimer.Dispose();
                deviceProcessTimer = null;
            }

            if (silencePlayer != null)
            {
                silencePlayer.Dispose();
                silencePlayer = null;
            }
        }
        
        private SilencePlayer silencePlayer;
        private Process deviceProcess;
        private Timer deviceProcessTimer;
        private Object deviceProcessLock;
    }
}
