/*
 * Builds the application configuration from built-in defaults overlaid with values stored in the
 * Windows registry, and publishes the result through a shared ConfigRef that notifies bindings
 * when the value is replaced. ConfigModule.Initialize does the merge. Each of its setters writes
 * one value to the registry and then runs Initialize again, so the published config is rebuilt as
 * a whole instead of being patched. ConfigStruct is a value type with property-by-property
 * equality, and ConfigSerializer reads and writes it as JSON.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using NLog;
using VirtualPuck.Utils;

namespace VirtualPuck.Config
{
    public class DefaultConfigStore
    {
        /// <summary>
        /// This value is static and built once per process, so the ClientId suffix is a new GUID on
        /// each run and is shared by every DefaultConfigStore instance.
        /// </summary>
        public static ConfigStruct DefaultConfig = new ConfigStruct
        {
            VPRegistryHost = "registry-host.example",
            VPRegistryPort = 5002,
            VPRegistryResourcePath = "registry",
            ClientId = "Client-" + Guid.NewGuid().ToString(),
            ShowWelcomeScreen = true,
            DontShowFinishedSharingPopup = false,
            VPTechSupportDetails = VirtualPuck.Properties.Resources.PleaseContactYourSystemAdmin,
            ConnectedWindowRegion = Region.Top,
            ConnectedWindowPosition = 0.5
        };

        /// <summary>
        /// Returns a copy of DefaultConfig because ConfigStruct is a value type, so changing the
        /// returned value does not alter the static field.
        /// </summary>
        public virtual ConfigStruct Config
        {
            get { return DefaultConfig; }
        }
    }

    public struct ConfigStruct
    {
        public string VPRegistryHost { get; set; }
        public int VPRegistryPort { get; set; }
        public string VPRegistryResourcePath { get; set; }
        public bool ShowWelcomeScreen { get; set; }
        public string ClientId { get; set; }
        public bool DontShowFinishedSharingPopup { get; set; }
        public string VPTechSupportDetails { get; set; }
        public Region ConnectedWindowRegion { get; set; }
        public double ConnectedWindowPosition { get; set; }

        /// <summary>
        /// Compares all nine properties; strings compare by value, and a null string equals only
        /// another null.
        /// </summary>
        public bool Equals(ConfigStruct other)
        {
            return string.Equals(VPRegistryHost, other.VPRegistryHost) && VPRegistryPort == other.VPRegistryPort &&
                   string.Equals(VPRegistryResourcePath, other.VPRegistryResourcePath) &&
                   ShowWelcomeScreen.Equals(other.ShowWelcomeScreen) &&
                   string.Equals(ClientId, other.ClientId) &&
                   DontShowFinishedSharingPopup.Equals(other.DontShowFinishedSharingPopup) &&
                   string.Equals(VPTechSupportDetails, other.VPTechSupportDetails) &&
                   ConnectedWindowRegion == other.ConnectedWindowRegion &&
                   ConnectedWindowPosition == other.ConnectedWindowPosition;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is ConfigStruct && Equals((ConfigStruct)obj);
        }

        /// <summary>
        /// The result comes from Equals(ConfigStruct), which compares the same nine properties.
        /// </summary>
        public static bool operator ==(ConfigStruct a, ConfigStruct b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if ((object)a == null || (object)b == null)
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(ConfigStruct a, ConfigStruct b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Combines the same properties that Equals uses, so equal values hash alike. Multiplying
        /// by 397 wraps silently inside unchecked, and null strings contribute 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (VPRegistryHost != null ? VPRegistryHost.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ VPRegistryPort;
                hashCode = (hashCode * 397) ^ (VPRegistryResourcePath != null ? VPRegistryResourcePath.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ShowWelcomeScreen.GetHashCode();
                hashCode = (hashCode * 397) ^ (ClientId != null ? ClientId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DontShowFinishedSharingPopup.GetHashCode();
                hashCode = (hashCode * 397) ^ (VPTechSupportDetails != null ? VPTechSupportDetails.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ConnectedWindowRegion.GetHashCode();
                hashCode = (hashCode * 397) ^ ConnectedWindowPosition.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Lists VPRegistryResourcePath before VPRegistryPort, which differs from the
            // declaration order.
            return string.Format("VPRegistryHost: {0}, VPRegistryResourcePath: {1}, VPRegistryPort: {2}, ShowWelcomeScreen: {3}, ClientId: {4}, DontShowFinishedSharingPopup: {5}, VPTechSupportDetails: {6}, ConnectedWindowRegion: {7}, ConnectedWindowPosition: {8} ", VPRegistryHost, VPRegistryResourcePath, VPRegistryPort, ShowWelcomeScreen, ClientId, DontShowFinishedSharingPopup, VPTechSupportDetails, ConnectedWindowRegion.ToString(), ConnectedWindowPosition);
        }
    }

    public class ConfigModule
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IConfigRef configRef;
        private readonly WindowsRegistryConfigStore windowsRegistryConfigStore;
        private readonly DefaultConfigStore defaultConfigStore;
        private readonly ConfigMerger configMerger;
        private readonly AssemblyInfoWrapper assemblyInfoWrapper;

        public ConfigModule(IConfigRef configRef, WindowsRegistryConfigStore windowsRegistryConfigStore, DefaultConfigStore defaultConfigStore, ConfigMerger configMerger, AssemblyInfoWrapper assemblyInfoWrapper)
        {
            this.configRef = configRef;
            this.windowsRegistryConfigStore = windowsRegistryConfigStore;
            this.defaultConfigStore = defaultConfigStore;
            this.configMerger = configMerger;
            this.assemblyInfoWrapper = assemblyInfoWrapper;
        }

        /// <summary>
        /// Rebuilds the config from a fresh copy of the defaults plus the current registry values,
        /// then replaces configRef.Config in one assignment, which raises a single PropertyChanged.
        /// </summary>
        public virtual void Initialize()
        {
            logger.Info("Starting VirtualPuck version: {0}", assemblyInfoWrapper.GetApplicationVersionString());
            ConfigStruct defaultConfig = defaultConfigStore.Config;
            ConfigStruct mergedConfig = configMerger.MergeRegistryConfigOnto(windowsRegistryConfigStore, defaultConfig);
            // Stores the ClientId generated for this process only when the registry has none, so
            // an id already stored there is kept.
            if(!windowsRegistryConfigStore.HasClientId()) {
                windowsRegistryConfigStore.SetClientId(defaultConfig.ClientId);
            }
            configRef.Config = mergedConfig;
        }

        public virtual void Cleanup()
        {
            
        }

        /// <summary>
        /// Each setter persists one value and then reruns Initialize, so configRef subscribers see
        /// the change at once as a complete new ConfigStruct.
        /// </summary>
        public virtual void SetShowWelcomeScreen(bool welcomeInFuture)
        {
            windowsRegistryConfigStore.SetShowWelcomeScreen(welcomeInFuture);
            Initialize();
        }

        public virtual void SetDontShowFinishedSharingPopup(bool flag)
        {
            windowsRegistryConfigStore.SetDontShowFinishedSharingPopup(flag);
            Initialize();
        }

        public virtual void SetVpRegistryHost(string newHost)
        {
            // A host equal to the default is not stored; any stored host is cleared instead.
            if(newHost == defaultConfigStore.Config.VPRegistryHost) {
                windowsRegistryConfigStore.ClearVPRegistryHost();
            } else {
                windowsRegistryConfigStore.SetVPRegistryHost(newHost);
            }
            
            Initialize();
        }

        public virtual void SetConnectedWindowRegion(Region region)
        {
            windowsRegistryConfigStore.SetConnectedWindowRegion(region);
            Initialize();
        }

        public virtual void SetConnectedWindowPosition(double position)
        {
            windowsRegistryConfigStore.SetConnectedWindowPosition(position);
            Initialize();
        }
    }

    public class ConfigRef : IConfigRef, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as default(ConfigStruct), with null strings, zero port and position and false
        /// flags, until ConfigModule.Initialize assigns a merged value.
        /// </summary>
        private ConfigStruct _configStruct;

        public ConfigRef()
        {
            _configStruct = new ConfigStruct();
        }

        #region Notifiy Changes

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public virtual ConfigStruct Config
        {
            get
            {
                return _configStruct;
            }
            set
            {
                _configStruct = value;
                // The property name, here "Config", is read from the lambda instead of being
                // written as a string.
                RaisePropertyChanged(() => Config);
            }
        }

        /// <summary>
        /// Takes the member name from the lambda body and raises PropertyChanged with it. A body
        /// that is not member access throws ArgumentException, but only when there is a subscriber,
        /// because the check sits inside the null test.
        /// </summary>
        protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
        {
            if (PropertyChanged != null)
            {
                var memberExpression = propertyExpression.Body as System.Linq.Expressions.MemberExpression;
                if (memberExpression == null)
                {
                    throw new ArgumentException("propertyExpression should represent access to a member");
                }

                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(memberExpression.Member.Name));
            }
        }

        #endregion
    }

    public class ConfigSerializer
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Returns null instead of throwing when the file cannot be read or parsed, after logging
        /// the error; properties absent from the JSON keep their default values.
        /// </summary>
        public virtual ConfigStruct? LoadConfig(string path)
        {
            try {
                string contents = File.ReadAllText(path);
                return JsonConvert.DeserializeObject<ConfigStruct>(contents);
            } catch(Exception e) {
                logger.ErrorException("Failed to load config from file", e);
                return null;
            }
        }

        /// <summary>
        /// Writes indented JSON and replaces any existing file; unlike LoadConfig, I/O errors
        /// propagate to the caller.
        /// </summary>
        public virtual void SaveConfig(ConfigStruct c, string path)
        {
            string json = JsonConvert.SerializeObject(c, Formatting.Indented);
            File.WriteAllText(path, json);
        }
    }
}
