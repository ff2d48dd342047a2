/*
 * Reacts to operating-system events by driving the connection module, the sharing module and the
 * main window state. All work happens in handlers attached in the constructor, so the object does
 * nothing of its own after construction. Sleep and network loss end the connection, screen changes
 * and the screensaver stop sharing, and a session switch does both.
 */
using GalaSoft.MvvmLight.Threading;
using NLog;
using VirtualPuck.Application;
using VirtualPuck.Application.Data;
using VirtualPuck.ViewModel;

namespace VirtualPuck.Presenter
{
    public class SystemPresenter
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly ISharingModule sharingModule;
        private readonly IMainViewModel mainViewModel;

        public SystemPresenter(ISystemMonitor systemMonitor, IConnectionModule connectionModule, ISharingModule sharingModule, IMainViewModel mainViewModel, IAppFacade appFacade)
        {
            this.sharingModule = sharingModule;
            this.mainViewModel = mainViewModel;

            // The screen size is read only after the window has loaded. Initialize runs before
            // GetScreenInfo, so the monitor is set up before it is queried.
            mainViewModel.WindowLoaded += () =>
            {
                systemMonitor.Initialize();
                LocalScreenInfo screenInfo = systemMonitor.GetScreenInfo();
                logger.Info("Initializing work area in main view model: {0}", screenInfo);
                SetStreamScreenSize(screenInfo);
            };
            // The monitor is shut down along with the application, through the app facade, rather
            // than by this presenter.
            appFacade.OnShutdown(systemMonitor.Shutdown);

            systemMonitor.Sleep += () =>
            {
                logger.Info("Disconnecting due to system sleep");
                connectionModule.DisconnectFromMediaScape();
            };

            systemMonitor.NetworkUnavailable += () =>
            {
                logger.Info("Disconnecting due to network change");
                connectionModule.DisconnectFromMediaScape();
            };

            // The new size is passed on before sharing stops, so any share started afterwards uses
            // the new dimensions.
            systemMonitor.ScreenInfoChanged += (screenInfo) =>
            {
                logger.Info("Screen resolution changed, updating main view model: {0}", screenInfo);
                SetStreamScreenSize(screenInfo);
                logger.Info("Stopping all sharing due to screen info change");
                sharingModule.StopAllSharing();
            };

            systemMonitor.ScreenSaverActivated += () =>
            {
                logger.Info("Stopping all sharing due to screensaver activation.");
                sharingModule.StopAllSharing();
                // Topmost is dropped while the screensaver runs and restored when it ends, but
                // sharing is not restarted on deactivation.
                mainViewModel.Topmost = false;
            };

            systemMonitor.ScreenSaverDeactivated += () =>
            {
                logger.Info("Setting topmost for screensaver deactivation.");
                mainViewModel.Topmost = true;
            };
            // Unlike the sleep path, this closes the server connection directly and then stops
            // sharing, instead of calling DisconnectFromMediaScape.
            systemMonitor.SessionSwitched += () =>
            {
                logger.Info("Disconnecting due to session switch");
                connectionModule.ShutdownServerConnection();
                sharingModule.StopAllSharing();
            };
        }

        private void SetStreamScreenSize(LocalScreenInfo screenInfo)
        {
            sharingModule.SetStreamSizeFromScreenInfo(screenInfo);
        }
    }
}
