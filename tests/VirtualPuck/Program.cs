/*
 * Builds the client's object graph in the shared MvvmLight container so tests can resolve and
 * drive real application classes. The constructor resets the container, points the common service
 * locator at it and prepares the per-user registry store. It then registers every interface,
 * choosing either the simulated or the networked registry and server. Tests reach instances
 * through Get, and App is their entry point.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using VirtualPuck.Application;
using VirtualPuck.Application.Data;
using VirtualPuck.Config;
using VirtualPuck.Messages;
using VirtualPuck.Messages.Handlers;
using VirtualPuck.Model;
using VirtualPuck.Registry;
using VirtualPuck.Server;
using VirtualPuck.Streaming;
using VirtualPuck.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VirtualPuck.Tests.VirtualPuck
{
    /// <summary>
    /// The program's classes joined as ViewModelLocator registers them, less the WPF views and view
    /// models, which do not load under Mono. The per-user config starts empty.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// SimpleIoc.Default is static, so every Program shares it and a new Program's Reset drops
        /// the previous one's registrations; tests in this assembly run one at a time, so no two
        /// reset it at once.
        /// </summary>
        public readonly SimpleIoc Ioc = SimpleIoc.Default;

        public Program(bool sim, bool keepUserConfig = false)
        {
            Ioc.Reset();
            // Code that resolves through ServiceLocator.Current gets the same container as Get.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            WindowsRegistryConfigStore.__TEST__UseAlternateVPSubKeyName();
            // Passing keepUserConfig lets a second Program read what the first stored, as
            // StartTests does with the client id and the welcome choice.
            if (!keepUserConfig)
            {
                WindowsRegistryConfigStore.__TEST__DestroyVirtualPuckSubKey();
            }

            Ioc.Register<IStreamingTool, StreamingTool>();
            // sim selects the in-process SimRegistry and SimServer; otherwise the networked
            // Registry and Server are registered.
            if (sim)
            {
                Ioc.Register<IRegistry, SimRegistry>();
                Ioc.Register<IServer, SimServer>();
            }
            else
            {
                Ioc.Register<IRegistry, Registry.Registry>();
                Ioc.Register<IServer, Server.Server>();
            }
            Ioc.Register<IAudioDeviceManager, StubbedAudioDeviceManager>();

            // The environment log reads WPF's screen size, so it is the one part left out.
            Ioc.Register<ClientEnvironmentInfoLogger, SilentEnvironmentInfoLogger>();
            Ioc.Register<IAppFacade, AppFacade>();
            Ioc.Register<IAppWorker, AppWorker>();
            Ioc.Register<ISharingModule, SharingModuleWorker>();
            Ioc.Register<ISharingModuleInterface, SharingModule>();
            Ioc.Register<IConnectionModule, ConnectionModuleWorker>();
            Ioc.Register<IConnectionModuleInterface, ConnectionModule>();
            Ioc.Register<IScheduler, Scheduler>();
            Ioc.Register<AppState>();
            Ioc.Register<ClientStatusHandler>();
            Ioc.Register<StartStreamingHandler>();
            Ioc.Register<ConnectConfirmedHandler>();
            Ioc.Register<StopStreamingHandler>();
            Ioc.Register<DisconnectHandler>();
            Ioc.Register<InvalidCodeHandler>();
            Ioc.Register<NotConnectedHandler>();
            Ioc.Register<MaxClientCountExceededHandler>();
            Ioc.Register<ServerNotificationHandler>();
            Ioc.Register<ServerConnectionFactory>();
            Ioc.Register<MessageChannel>();
            Ioc.Register<MessageParser>();
            Ioc.Register<MessageRestClient>();
            Ioc.Register<JsonRestClient>();
            Ioc.Register<IConfigRef, ConfigRef>();
            Ioc.Register<ConfigModule>();
            Ioc.Register<WindowsRegistryConfigStore>();
            Ioc.Register<DefaultConfigStore>();
            Ioc.Register<ConfigMerger>();
            Ioc.Register<WelcomeModule>();
            Ioc.Register<HeartbeatHandler>();
            Ioc.Register<Clock>();
            Ioc.Register<ImmediateThreadWorker>();
            Ioc.Register<ScheduledActionFactory>();
            Ioc.Register<SingleAppEnforcer>();
            Ioc.Register<MutexGrabulator>();
            Ioc.Register<SystemExiter>();
            Ioc.Register<ScreenSizeScaler>();
            Ioc.Register<AssemblyInfoWrapper>();
            Ioc.Register<StreamingConfigBuilder>();
            Ioc.Register<MousePositionServiceFactory>();
            // The true argument makes SimpleIoc build these instances now, resolving their
            // constructor dependencies at once, so every type they depend on must already be
            // registered above.
            Ioc.Register<MessageHandler>(true);
            Ioc.Register<AnticipationManager>(true);
        }

        /// <summary>
        /// SimpleIoc hands back one cached instance per type, so repeated calls return the same
        /// object.
        /// </summary>
        public T Get<T>() => Ioc.GetInstance<T>();

        public IAppFacade App => Get<IAppFacade>();

        private class SilentEnvironmentInfoLogger : ClientEnvironmentInfoLogger
        {
            /// <summary>
            /// The base is given null; the override below does nothing, so the base is never asked
            /// to log.
            /// </summary>
            public SilentEnvironmentInfoLogger() : base(null)
            {
            }

            public override void LogClientEnvironmentInfo()
            {
            }
        }
    }
}
