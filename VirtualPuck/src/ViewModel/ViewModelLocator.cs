using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using NLog;
using VirtualPuck.Registry;
using VirtualPuck.Server;
using VirtualPuck.Streaming;
using VirtualPuck.Utils;
using VirtualPuck.Application;
using VirtualPuck.Model;
using VirtualPuck.Messages.Handlers;
using VirtualPuck.Config;
using VirtualPuck.Application.Data;
using VirtualPuck.Messages;
using VirtualPuck.View;
using VirtualPuck.Presenter;

namespace VirtualPuck.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator {

        //do the registering in the locator + mediator
        static ViewModelLocator() {
            // This must run before any GetInstance call, so that ServiceLocator.Current resolves
            // from SimpleIoc.Default; every property getter below depends on it.
            ServiceLocator.SetLocatorProvider(
                () => SimpleIoc.Default
            );

            //for WPF acceptable design harness, no streaming
            bool betaRun = false;
            // The WPF designer also runs this static constructor, so design mode always gets the
            // stubbed streaming tool, whatever betaRun says.
            if (ViewModelBase.IsInDesignModeStatic || betaRun) {
                // The logger is a static field initializer, and those run before the static
                // constructor body even though the field is declared further down, so it can be
                // used here.
                logger.Info("!!!\n!!! DO NOT WANT STREAMING: streaming is disabled via a silly boolean var in ViewModelLocator, check it.\n!!!\n");
                SimpleIoc.Default.Register<IStreamingTool, StubbedStreamingTool>();
            } else {
                SimpleIoc.Default.Register<IStreamingTool, StreamingTool>();
            }

            //register registry and server
            if (RuntimeConfig.IsSimMode() || RuntimeConfig.IsDevMode()) {
                // Both simulation and development mode use the simulated registry and server.
                SimpleIoc.Default.Register<IRegistry, SimRegistry>();
                SimpleIoc.Default.Register<IServer, SimServer>();
            } else {
                SimpleIoc.Default.Register<IRegistry, Registry.Registry>();
                SimpleIoc.Default.Register<IServer, Server.Server>();
            }

            // AudioDeviceManager uses Microsoft Core Audio API, that doesn't exist outside of Microsoft Windows
            if (RuntimeConfig.IsSimMode()) {
                // Only simulation mode stubs audio. Development mode still uses the real
                // AudioDeviceManager, so it needs a machine with Core Audio.
                SimpleIoc.Default.Register<IAudioDeviceManager, StubbedAudioDeviceManager>();
            } else {
                SimpleIoc.Default.Register<IAudioDeviceManager, AudioDeviceManager>();
            }


            //view models
            SimpleIoc.Default.Register<IMainViewModel, MainViewModel>();
            // SimpleIoc caches one instance per type, so each view model is shared by every
            // binding that asks for it.
            SimpleIoc.Default.Register<ISettingsViewModel, SettingsViewModel>();
            SimpleIoc.Default.Register<IConnectedAndShareViewModel, ConnectedAndShareViewModel>();
            SimpleIoc.Default.Register<ICodeEntryViewModel, CodeEntryViewModel>();
            SimpleIoc.Default.Register<ISharingControlsViewModel, SharingControlsViewModel>();
            SimpleIoc.Default.Register<IConnectedWindowViewModel, ConnectedWindowViewModel>();

            //1. app
            SimpleIoc.Default.Register<ClientEnvironmentInfoLoader>(); //read/update os info
            SimpleIoc.Default.Register<ClientEnvironmentInfoLogger>(); //logs os info in nlog.txt
            SimpleIoc.Default.Register<IAppFacade, AppFacade>(); //interface to the application: call UI stuffs etc
            SimpleIoc.Default.Register<IAppWorker, AppWorker>(); //implementation of the application: make worker threads
            SimpleIoc.Default.Register<ISharingModule, SharingModuleWorker>(); //module worker - main thread - has a config notification socket, too
            SimpleIoc.Default.Register<ISharingModuleInterface, SharingModule>(); //interface to worker thread via mediator
            SimpleIoc.Default.Register<IConnectionModule, ConnectionModuleWorker>(); //module worker - req/rep thread
            SimpleIoc.Default.Register<IConnectionModuleInterface, ConnectionModule>(); //interface to worker thread via mediator

            //sys mon
            SimpleIoc.Default.Register<ISystemMonitor, SystemMonitor>(); //monitors the os, socket ass and system's stuff
            SimpleIoc.Default.Register<ISystemEventProxy, SystemEventProxy>();
            SimpleIoc.Default.Register<ISystemParameterProxy, SystemParameterProxy>();
            SimpleIoc.Default.Register<ISystemPowerManagerProxy, SystemPowerManagerProxy>();
            SimpleIoc.Default.Register<IScheduler, Scheduler>();

            //2. UI
            SimpleIoc.Default.Register<IAboutDialogFactory, AboutDialogFactory>(); //create about box and udpates it
            SimpleIoc.Default.Register<INotificationBoxFactory, NotificationBoxFactory>(); //creates on demand

            //2.1 state
            SimpleIoc.Default.Register<AppState>(); //holds state

            //3. protocol
            //3.1 msg handlers
            SimpleIoc.Default.Register<ClientStatusHandler>(); //server to client(s) message
            SimpleIoc.Default.Register<StartStreamingHandler>();
            SimpleIoc.Default.Register<ConnectConfirmedHandler>();
            SimpleIoc.Default.Register<StopStreamingHandler>(); //C2C msg
            SimpleIoc.Default.Register<DisconnectHandler>();
            SimpleIoc.Default.Register<InvalidCodeHandler>();
            SimpleIoc.Default.Register<NotConnectedHandler>();
            SimpleIoc.Default.Register<DisconnectHandler>();
            SimpleIoc.Default.Register<MaxClientCountExceededHandler>();
            SimpleIoc.Default.Register<ServerNotificationHandler>();

            //3.2 server connection
            SimpleIoc.Default.Register<ServerConnectionFactory>();
            SimpleIoc.Default.Register<MessageChannel>();
            SimpleIoc.Default.Register<VirtualPuck.Messages.MessageParser>();
            SimpleIoc.Default.Register<MessageRestClient>();
            SimpleIoc.Default.Register<JsonRestClient>();

            //5. config ops
            SimpleIoc.Default.Register<IConfigRef, ConfigRef>();
            SimpleIoc.Default.Register<ConfigModule>();
            SimpleIoc.Default.Register<UserData>();
            SimpleIoc.Default.Register<ConfigSerializer>();
            SimpleIoc.Default.Register<WindowsRegistryConfigStore>();
            SimpleIoc.Default.Register<DefaultConfigStore>();
            SimpleIoc.Default.Register<ConfigMerger>();

            SimpleIoc.Default.Register<WelcomeModule>();
            SimpleIoc.Default.Register<HeartbeatHandler>();
            SimpleIoc.Default.Register<Clock>();

            SimpleIoc.Default.Register<ImmediateThreadWorker>();
            SimpleIoc.Default.Register<UIThreadWorker>();
            SimpleIoc.Default.Register<ScheduledActionFactory>();

            SimpleIoc.Default.Register<PopupClickDetector>();
            SimpleIoc.Default.Register<ParentFinder>();
            SimpleIoc.Default.Register<SingleAppEnforcer>(); //main thread: only allow one instance to run
            SimpleIoc.Default.Register<MutexGrabulator>();
            SimpleIoc.Default.Register<SystemExiter>(); //lets main thread gracefully exit
            SimpleIoc.Default.Register<ScreenSaverDetector>(); //system status report to server
            SimpleIoc.Default.Register<ScreenSizeScaler>();
            
            SimpleIoc.Default.Register<AssemblyInfoWrapper>();
            SimpleIoc.Default.Register<AboutDialogShower>();
            SimpleIoc.Default.Register<IAboutBox, AboutBox>();

            SimpleIoc.Default.Register<NotificationBoxShower>();
            SimpleIoc.Default.Register<INotificationBox, NotificationBox>();

            SimpleIoc.Default.Register<StreamingConfigBuilder>();
            SimpleIoc.Default.Register<MousePositionServiceFactory>();

            //MVVMLight: registering view models for Main-Window (desktop) messaging
            SimpleIoc.Default.Register<AboutPresenter>(true);
            SimpleIoc.Default.Register<VirtualPuck.Messages.Handlers.MessageHandler>(true);
            SimpleIoc.Default.Register<MainPresenter>(true);
            SimpleIoc.Default.Register<ServerNotificationPresenter>(true);
            SimpleIoc.Default.Register<SystemPresenter>(true);
            // This is created last among the eager registrations, so all of its dependencies must
            // be registered before it.
            SimpleIoc.Default.Register<AnticipationManager>(true); //InitSwitch::mainThread::ctor
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public IMainViewModel Main
        {
            // This resolves the same cached instance on every read, so rebinding does not create a
            // new view model.
            get
            {
                // The static constructor has already run by the time this getter runs, so the
                // registration exists here.
                return ServiceLocator.Current.GetInstance<IMainViewModel>();
            }
        }

        /// <summary>
        /// Gets the Settings property.
        /// </summary>
        public ISettingsViewModel Settings
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ISettingsViewModel>();
            }
        }

        public IConnectedAndShareViewModel ConnectedAndShareViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IConnectedAndShareViewModel>();
            }
        }


        public ISharingControlsViewModel SharingControlsViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ISharingControlsViewModel>();
            }
        }


        public IConnectedWindowViewModel ConnectedWindowViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IConnectedWindowViewModel>();
            }
        }

        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup() {
            //not being used at the moment
        }

        ///logger
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
