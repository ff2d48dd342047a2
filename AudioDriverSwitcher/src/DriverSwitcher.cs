/*
 * Switches the default playback device between the user's device and the VP device. It keeps the
 * user's device id in a text file in the roaming application data folder so the device can be
 * restored later, even by another process. SetDeviceForSharing stores the current default, makes
 * the VP device the default, then copies the communications device's volume and mute onto the VP
 * device and the VP session, either at once or when a matching session appears. Three subscription
 * fields, shared by SetVolumeCallbacks, DestroyVolumeCallbacks, RestoreDefault and Dispose, then
 * mirror VP device changes onto the session. RestoreDefault reads the id back, makes that device
 * the default, deletes the file, drops the subscriptions and copies the session's volume and mute
 * back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AudioSwitcher.AudioApi;
using AudioSwitcher.AudioApi.CoreAudio;
using AudioSwitcher.AudioApi.Observables;
using AudioSwitcher.AudioApi.Session;
using NLog;

namespace AudioDriverSwitcher
{
    /// <summary>
    /// Program treats this type apart from other exceptions: it reports it as an ERROR reply or
    /// exit code -1, while other exceptions give -3.
    /// </summary>
    [Serializable]
    public class DriverSwitcherException : Exception
    {
        public DriverSwitcherException(string message)
            : base(message)
        {
        }

        public DriverSwitcherException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor that [Serializable] exception types need under runtime
        /// serialization.
        /// </summary>
        protected DriverSwitcherException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    public class DriverSwitcher : IDisposable
    {
        /// <summary>
        /// The session name is matched as a substring of session display names, while the device
        /// name must equal a device's InterfaceName exactly.
        /// </summary>
        static string VpSessionName = "Virtual PUCK";
        private static string VpDeviceName = "Fenvalor Virtual PUCK";
        private static string DefaultDeviceFileName = "preferred_default_device.txt";

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Computed once per instance. StoreDefault, RestoreDefault and /store, /restore runs in
        /// separate processes all share this per-user file.
        /// </summary>
        private string FileLocation =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                         DefaultDeviceFileName);

        /// <summary>
        /// Shared by StoreDefault, SetDeviceForSharing, GetVpDevice and GetUserDevice. Dispose
        /// nulls it, so none of these can run after disposal.
        /// </summary>
        private CoreAudioController audioController;
        /// <summary>
        /// Set by SetDeviceForSharing and read by RestoreDefault and the volume and mute callbacks.
        /// RestoreDefault does not clear it.
        /// </summary>
        private IAudioSession vpSession;

        /// <summary>
        /// A null field means no active subscription. SetVolumeCallbacks only subscribes into null
        /// fields, so repeated syncs never stack handlers.
        /// </summary>
        private IDisposable volumeChangedSubscription;
        private IDisposable muteChangedSubscription;
        private IDisposable sessionCreatedSubscription;

        public DriverSwitcher()
        {
            logger.Debug("Initializing DriverSwitcher");
            audioController = new CoreAudioController();
        }

        /// <summary>
        /// Overwrites any earlier stored id. With no active default playback device, or with the VP
        /// device as the default, the file is left as it was.
        /// </summary>
        public void StoreDefault()
        {
            logger.Debug("Storing current default audio device to [{0}]", FileLocation);
            // Only active devices are searched. Because the VP device is excluded from the match,
            // a VP default yields null rather than falling through to another device.
            CoreAudioDevice d = audioController.GetPlaybackDevices(AudioSwitcher.AudioApi.DeviceState.Active)
                                               .FirstOrDefault(o => o.IsDefaultDevice && o.InterfaceName != VpDeviceName);
            if (d != null)
            {
                logger.Debug("Got device: [{0}] with id [{1}]", d.FullName, d.Id);
                // The Guid is written in its default string form, which Guid.Parse in
                // RestoreDefault reads back.
                File.WriteAllText(FileLocation, d.Id.ToString());
            }
            else
            {
                logger.Debug("Got device: NULL");
            }
        }

        /// <summary>
        /// A missing file raises FileNotFoundException, an IOException, which is logged as a
        /// warning, and the method returns normally. Unparsable contents raise FormatException from
        /// Guid.Parse, which is wrapped in DriverSwitcherException. InstallationMode also makes the
        /// device the communications default.
        /// </summary>
        public void RestoreDefault(bool InstallationMode = false)
        {
            try
            {
                logger.Debug("Attempting to read default device from [{0}]", FileLocation);
                string id = File.ReadAllText(FileLocation);
                // A separate controller from audioController, disposed when the block ends.
                using (var controller = new CoreAudioController())
                {
                    // Searching every state finds the stored device even when it is unplugged or
                    // disabled; SetAsDefault then decides whether it can be used.
                    CoreAudioDevice d = controller.GetDevice(Guid.Parse(id),
                                                             AudioSwitcher.AudioApi.DeviceState.Active |
                                                             AudioSwitcher.AudioApi.DeviceState.Unplugged |
                                                             AudioSwitcher.AudioApi.DeviceState.Disabled |
                                                             AudioSwitcher.AudioApi.DeviceState.NotPresent);
                    logger.Debug("Restoring default user device of [{0}] with id [{1}]", d?.FullName, id);
                    // Short-circuits: a null d gives false without any call, and
                    // SetAsDefaultCommunications runs only in installation mode and only after
                    // SetAsDefault succeeded. For example, InstallationMode false and SetAsDefault
                    // true gives success true.
                    bool success = d != null && d.SetAsDefault() && (!InstallationMode || d.SetAsDefaultCommunications());
                    if (!success)
                    {
                        // Thrown inside the try, so the catch below rethrows it unchanged instead
                        // of wrapping it a second time.
                        throw new DriverSwitcherException(
                            String.Format("Failed to restore default user device of [{0}] with id [{1}]", d?.FullName,
                                          id));
                    }

                    logger.Debug("Deleting file [{0}]...", FileLocation);
                    // Deleted only after a successful switch, so a failed restore leaves the id
                    // for a retry. A repeated call then finds no file and takes the IOException
                    // path.
                    File.Delete(FileLocation);

                    // Ends mirroring onto the session and any pending wait for a session to be
                    // created, before the values flow back the other way.
                    DestroyVolumeCallbacks();

                    // vpSession stays null if no VP session was ever found. In that case the user
                    // device keeps its own volume and mute.
                    if (vpSession != null)
                    {
                        logger.Debug("Syncing user device volume and mute to the VP Session...");
                        d.Volume = vpSession.Volume;
                        d.Mute(vpSession.IsMuted);
                    }
                }
            }
            catch (IOException e)
            {
                // Also the normal result of restoring when nothing was stored, for example a
                // second restore in a row.
                logger.Warn(
                    String.Format("IO error reading default device from [{0}] (not fatal)", FileLocation), e);
            }
            catch (DriverSwitcherException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Covers a malformed id from Guid.Parse and failures from the audio API, including
                // the volume write-back.
                throw new DriverSwitcherException("Failed to restore preferred default audio device", e);
            }
        }

        /// <summary>
        /// StoreDefault must run before the switch, because once the VP device is the default
        /// StoreDefault finds no device to record.
        /// </summary>
        public void SetDeviceForSharing()
        {
            StoreDefault();
            CoreAudioDevice device = GetVpDevice();
            if (device != null && device.SetAsDefault())
            {
                // The communications default is the source of the user's volume and mute for the
                // sync.
                CoreAudioDevice commDevice = audioController.DefaultPlaybackCommunicationsDevice;

                // Only sessions active right now are searched; the first display name containing
                // the session name wins.
                vpSession = device.SessionController.ActiveSessions().FirstOrDefault(
                    s => s.DisplayName.Contains(VpSessionName));

                if (vpSession != null)
                {
                    logger.Debug("Found VP Session on the first try");
                    SyncVolumeSettings(vpSession, device, commDevice);
                }
                else
                {
                    logger.Debug(
                        "VP Session not found. Creating subscription to sync volume settings in case the session is created later...");
                    // SyncVolumeSettings sets volumeChangedSubscription, so the check in the
                    // handler limits the sync to the first matching session. The subscription
                    // stays until DestroyVolumeCallbacks.
                    sessionCreatedSubscription = device.SessionController.SessionCreated.Subscribe(
                        s =>
                            {
                                if (s.DisplayName.Contains(VpSessionName) && volumeChangedSubscription == null)
                                {
                                    logger.Debug("Found VP Session");
                                    vpSession = s;
                                    SyncVolumeSettings(vpSession, device, commDevice);
                                }
                            });
                }
            }
            else
            {
                device = GetUserDevice();
                vpSession = device?.SessionController.FirstOrDefault(s => s.DisplayName.Contains(VpSessionName));

                // Reached when the VP device is missing or SetAsDefault fails. StoreDefault has
                // already run, so the file still holds the user's device.
                throw new DriverSwitcherException("Failed to set VP device as default");
            }
        }

        /// <summary>
        /// The parameter shadows the vpSession field, while the callbacks set up at the end write
        /// through the field. For example, a user device at volume 40 and unmuted leaves the VP
        /// device and the session at 40 and unmuted.
        /// </summary>
        private void SyncVolumeSettings(IAudioSession vpSession, CoreAudioDevice vpDevice, CoreAudioDevice userDevice)
        {
            logger.Debug("Syncing volumes/mute states from [{0}] to device [{1}] and session [{2}]", userDevice.FullName,
                         vpDevice.FullName, vpSession.DisplayName);
            vpDevice.Volume = userDevice.Volume;
            vpSession.Volume = userDevice.Volume;
            vpSession.IsMuted = userDevice.IsMuted;
            vpDevice.Mute(userDevice.IsMuted);

            SetVolumeCallbacks(vpDevice);
        }

        /// <summary>
        /// An explicit implementation, so callers must cast to IDisposable, as Program does.
        /// </summary>
        void IDisposable.Dispose()
        {
            logger.Debug("Disposing...");
            audioController.Dispose();
            audioController = null;
            DestroyVolumeCallbacks();
        }

        /// <summary>
        /// Among active devices, returns the first whose InterfaceName equals the VP name exactly,
        /// or null.
        /// </summary>
        private CoreAudioDevice GetVpDevice()
        {
            CoreAudioDevice device = audioController
                .GetPlaybackDevices(AudioSwitcher.AudioApi.DeviceState.Active)
                .FirstOrDefault(d => d.InterfaceName == VpDeviceName);

            if (device != null)
            {
                logger.Debug("Found VP device: [{0}] with id [{1}]", device.FullName, device.Id);
            }
            else
            {
                logger.Debug("Found VP device: NULL");
            }
            return device;
        }

        /// <summary>
        /// No state filter is passed; returns the current communications default, or null.
        /// </summary>
        private CoreAudioDevice GetUserDevice()
        {
            CoreAudioDevice device = audioController
                .GetPlaybackDevices()
                .FirstOrDefault(o => o.IsDefaultCommunicationsDevice);

            if (device != null)
            {
                logger.Debug("Got user device: [{0}] with id [{1}]", device.FullName, device.Id);
            }
            else
            {
                logger.Debug("Got user device: NULL");
            }
            return device;
        }

        /// <summary>
        /// Each field is nulled after disposal, so calling this twice does nothing more and
        /// SetVolumeCallbacks can subscribe again.
        /// </summary>
        private void DestroyVolumeCallbacks()
        {
            if (volumeChangedSubscription != null)
            {
                volumeChangedSubscription.Dispose();
                volumeChangedSubscription = null;
            }
            if (muteChangedSubscription != null)
            {
                muteChangedSubscription.Dispose();
                muteChangedSubscription = null;
            }
            if (sessionCreatedSubscription != null)
            {
                sessionCreatedSubscription.Dispose();
                sessionCreatedSubscription = null;
            }
            logger.Debug("Destroyed volume and mute callbacks");
        }

        /// <summary>
        /// The handlers read the vpSession field when each event fires, so they always write to the
        /// current session.
        /// </summary>
        private void SetVolumeCallbacks(CoreAudioDevice device)
        {
            logger.Debug("Setting volume and mute callbacks for VP Audio Session according to device [{0}]...",
                         device.FullName);
            if (volumeChangedSubscription == null)
            {
                volumeChangedSubscription = device.VolumeChanged.Subscribe(x => { vpSession.Volume = x.Device.Volume; });
                logger.Debug("Subscribed volume");
            }
            if (muteChangedSubscription == null)
            {
                muteChangedSubscription = device.MuteChanged.Subscribe(x => { vpSession.IsMuted = x.Device.IsMuted; });
                logger.Debug("Subscribed mute state");
            }
        }
    }
}
