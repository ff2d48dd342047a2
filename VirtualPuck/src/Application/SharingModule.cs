/*
 * SharingModule records in AppState which screens the user wants to share, passes share and
 * unshare requests to the server, and starts the streaming tool and an optional mouse sender when
 * the server asks for a stream. Initialize hooks AppState screen status changes and turns them
 * into SharingStatusChanged plus the show or hide signal of RemindFinishedSharing.
 * SharingModuleWorker wraps an ISharingModuleInterface and routes every call and every re-raised
 * event through IAppWorker.Do. Its Initialize attaches the forwarders and then initializes the
 * inner module.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NLog;

using VirtualPuck.Application.Data;
using VirtualPuck.Config;
using VirtualPuck.Model;
using VirtualPuck.Streaming;

using VirtualPuck.Utils;

namespace VirtualPuck.Application
{
    public class SharingModule : ISharingModuleInterface, ISharingModule
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly AppState appState;
        private readonly IServer server;
        private readonly IStreamingTool streamingTool;
        private readonly IConfigRef configRef;
        private readonly ConfigModule configModule;
        private readonly ScreenSizeScaler screenSizeScaler;
        private readonly StreamingConfigBuilder streamingConfigBuilder;
        private readonly MousePositionServiceFactory mousePositionServiceFactory;
        private MousePositionService mousePositionService;
        private readonly WindowsRegistryConfigStore winRegistry;

        /// <summary>
        /// The registry is read on every access. A TEST_SendMouse value of 1 turns mouse sending
        /// on, and any value other than 1 or -1 turns it off. At -1 the default applies: on outside
        /// dev mode, off in dev mode.
        /// </summary>
        private bool SendMouse
        {
            get
            {
                var reg = winRegistry.GetIntValue("TEST_SendMouse");
                if (reg != -1) return (reg == 1);
                return !RuntimeConfig.IsDevMode();
            }
        }

        public virtual event Action<Int32[]> SharingStatusChanged;
        public virtual event Action DontShowFinishedSharingPopup;
        public event Action<Boolean> RemindFinishedSharing;

        public SharingModule(
            AppState appState,
            IServer server,
            IStreamingTool streamingTool,
            IConfigRef configRef,
            ConfigModule configModule,
            ScreenSizeScaler screenSizeScaler,
            StreamingConfigBuilder streamingConfigBuilder,
            MousePositionServiceFactory mousePositionServiceFactory,
            WindowsRegistryConfigStore winRegistry)
        {
            this.appState = appState;
            this.server = server;
            this.streamingTool = streamingTool;
            this.configRef = configRef;
            this.configModule = configModule;
            this.screenSizeScaler = screenSizeScaler;
            this.streamingConfigBuilder = streamingConfigBuilder;
            this.mousePositionServiceFactory = mousePositionServiceFactory;
            this.winRegistry = winRegistry;
        }

        /// <summary>
        /// Each call adds one more AppState handler, so calling this twice raises every event
        /// twice.
        /// </summary>
        public void Initialize()
        {
            appState.ScreenStatusChanged += (oldStatus, screenStatus) =>
                {
                    // The handler gets the status from before and after the change. Comparing the
                    // two separates "sharing stopped just now" from "was never sharing".
                    var screensSharedToOrAnticipated = screenStatus.ScreensSharedToOrAnticipated();
                    if (SharingStatusChanged != null)
                        SharingStatusChanged(screensSharedToOrAnticipated);

                    if (screensSharedToOrAnticipated.Any()) // We're currently sharing, remove any notifications
                    {
                        if (RemindFinishedSharing != null)
                            RemindFinishedSharing(false);
                    }
                    else if (appState.Connected &&
                             oldStatus.ScreensSharedToOrAnticipated().Any()) // We were just sharing, and stopped
                    {
                        // Only the show path checks the config opt-out. The hide path above runs
                        // for any subscriber, so an open reminder is always cleared once sharing
                        // resumes.
                        if (!configRef.Config.DontShowFinishedSharingPopup && RemindFinishedSharing != null)
                        {
                            RemindFinishedSharing(true);
                        }
                    }
                };
        }

        /// <summary>
        /// The screen is marked as anticipated before the server is asked. StartStreamingToPort
        /// only streams while some sharing is anticipated, so this order lets the server's later
        /// stream request pass that check.
        /// </summary>
        public virtual void StartSharingToScreen(Int32 screen)
        {
            if (appState.IsSharingOrAnticipating(screen))  // We're already sharing, so don't bother.
                return;
            appState.AnticipateSharingTo(screen);
            server.ShareToScreen(screen);
        }


        public virtual void StopSharingToScreen(Int32 screen)
        {
            if (!appState.IsSharingOrAnticipating(screen))  // We're not sharing, so don't bother.
                return;
            appState.UnanticipateSharingTo(screen);
            server.UnshareToScreen(screen);
        }

        /// <summary>
        /// Replaces the whole shared set with the server's list, and duplicates collapse. For
        /// example, [2, 2, 3] becomes {2, 3}. A null array makes the HashSet constructor throw.
        /// </summary>
        public virtual void UpdateScreenStatus(Int32 numberOfScreens, Int32 screenOffset, Int32[] sharingToScreens)
        {
            appState.NumberOfScreens = numberOfScreens;
            appState.ScreenOffset = screenOffset;
            appState.ScreensSharedTo = new HashSet<int>(sharingToScreens);
        }

        public virtual void StartStreamingToPort(Int32 videoPort, Int32 mouseUdpPort, StreamingMode mode)
        {
            // The mode is stored even when the request is ignored below, so it still applies to
            // the next stream that does start.
            streamingConfigBuilder.ConfiguredStreamingMode = mode;

            if (appState.IsAnySharingAnticipated())
            {
                streamingConfigBuilder.AudioEnabled = true;
                String receiver = "<null>";
                if (RuntimeConfig.IsDevMode())
                {
                    RuntimeConfig config = new RuntimeConfig();
                    receiver = "tcp://" + config.ReceiverAddress + ":" + config.ReceiverAVPort;
                }
                else
                {
                    receiver = "tcp://" + appState.MediaScapeAddress + ":" + videoPort;
                }
                streamingTool.EnsureStreaming(receiver, streamingConfigBuilder.GetStreamingConfig());

                // The mouse sender always targets MediaScapeAddress, including in dev mode where
                // the video goes to the RuntimeConfig receiver.
                if (SendMouse)
                {
                    // A fresh service is built each time and the one it replaces is stopped;
                    // StopStreaming stops and drops it.
                    mousePositionService?.Stop();
                    mousePositionService = mousePositionServiceFactory.Build();
                    mousePositionService.Start(appState.MediaScapeAddress, mouseUdpPort);
                }
            }
            else
            {
                // Reached when the server requests a stream but no screen is anticipated. No
                // stream starts and the mouse sender is left as it is.
                Logger.Info("Ignoring the server's command to stream to port {0}, because user has not indicated a desire to share recently.", videoPort);
            }

        }

        /// <summary>
        /// The mouse sender is stopped before the stream ends, and the shared set is emptied last.
        /// Screens that are only anticipated are not touched here.
        /// </summary>
        public virtual void StopStreaming()
        {
            if (mousePositionService != null)
            {
                mousePositionService.Stop();
                mousePositionService = null;
            }
            streamingTool.EnsureNotStreaming();
            appState.ScreensSharedTo = new HashSet<int>();
        }

        /// <summary>
        /// Goes through StopSharingToScreen for each screen, so each one is unanticipated and the
        /// server is told to unshare it.
        /// </summary>
        public void StopAllSharing()
        {
            var screens = appState.ScreensSharedToOrAnticipated();
            screens.Each(screen => StopSharingToScreen(screen));
        }

        /// <summary>
        /// Stores the opt-out flag and then hides the reminder. The reminder is hidden whether the
        /// flag is true or false.
        /// </summary>
        public void DismissFinishedSharingReminder(Boolean flag)
        {
            configModule.SetDontShowFinishedSharingPopup(flag);
            if (RemindFinishedSharing != null)
                RemindFinishedSharing(false);
        }

        public void SetStreamSizeFromScreenInfo(LocalScreenInfo screenInfo)
        {
            // The constrained size is kept in the builder and logged. Nothing is restarted here.
            streamingConfigBuilder.StreamSize = screenSizeScaler.ConstrainTo1080p(screenInfo);
            Logger.Info("Setting screen size in streamingConfigBuilder to width={0} height={1}",
                streamingConfigBuilder.StreamSize.Width,
                streamingConfigBuilder.StreamSize.Height);
        }
    }

    /// <summary>
    /// Gives the ISharingModule surface of an ISharingModuleInterface, with every method call and
    /// every forwarded event run through appWorker.Do instead of on the caller's thread.
    /// </summary>
    public class SharingModuleWorker : ISharingModule
    {
        private readonly IAppWorker appWorker;
        private readonly ISharingModuleInterface sharingModule;

        public SharingModuleWorker(IAppWorker appWorker, ISharingModuleInterface sharingModule)
        {
            this.appWorker = appWorker;
            this.sharingModule = sharingModule;
        }

        /// <summary>
        /// The forwarders are attached before the inner Initialize hooks AppState. That way a
        /// status change raised from then on already has a path to this wrapper's subscribers.
        /// </summary>
        public void Initialize()
        {
            sharingModule.SharingStatusChanged += (screens => appWorker.Do(() =>
                {
                    // Subscribers are checked when the queued work runs, not when the inner event
                    // fires.
                    if (SharingStatusChanged != null)                    
                        SharingStatusChanged(screens);
                }));

            sharingModule.RemindFinishedSharing += (flag => appWorker.Do(()=>
                {
                    if (RemindFinishedSharing != null)
                        RemindFinishedSharing(flag);
                }));                

            sharingModule.DontShowFinishedSharingPopup += (() => appWorker.Do(() =>
                {
                    if (DontShowFinishedSharingPopup != null)
                        DontShowFinishedSharingPopup();
                }));               

            sharingModule.Initialize();
        }

        public void StartSharingToScreen(Int32 screen)
        {
            appWorker.Do(() => sharingModule.StartSharingToScreen(screen));
        }

        public void StopSharingToScreen(Int32 screen)
        {
            appWorker.Do(() => sharingModule.StopSharingToScreen(screen));
        }

        public void UpdateScreenStatus(Int32 numberOfScreens, Int32 screenOffset, Int32[] sharingToScreens)
        {
            appWorker.Do(() => sharingModule.UpdateScreenStatus(numberOfScreens, screenOffset, sharingToScreens));
        }

        public void StartStreamingToPort(Int32 videoPort, Int32 mouseUdpPort, StreamingMode mode)
        {
            appWorker.Do(() => sharingModule.StartStreamingToPort(videoPort, mouseUdpPort, mode));
        }

        public void StopStreaming()
        {
            appWorker.Do(() => sharingModule.StopStreaming());
        }

        public void StopAllSharing()
        {
            appWorker.Do(() => sharingModule.StopAllSharing());
        }

        public void DismissFinishedSharingReminder(Boolean flag)
        {
            appWorker.Do(() => sharingModule.DismissFinishedSharingReminder(flag));
        }

        public void SetStreamSizeFromScreenInfo(LocalScreenInfo screenInfo)
        {
            appWorker.Do(() => sharingModule.SetStreamSizeFromScreenInfo(screenInfo));
        }

        public event Action<Int32[]> SharingStatusChanged;
        public event Action DontShowFinishedSharingPopup;
        public event Action<Boolean> RemindFinishedSharing;

    }
}
