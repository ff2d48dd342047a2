/*
 * Overlays values stored in the Windows registry onto a configuration and returns the result. Each
 * of the nine settings is checked with its own Has call and copied only when present, so settings
 * the registry lacks keep the target's value. For example, with only a client id stored, just
 * ClientId changes.
 */
namespace VirtualPuck.Config
{
    public class ConfigMerger
    {
        public virtual ConfigStruct MergeRegistryConfigOnto(WindowsRegistryConfigStore registryConfig, ConfigStruct targetConfig)
        {
            var config = targetConfig;
            if (registryConfig.HasClientId())
            {
                config.ClientId = registryConfig.GetClientId();
            }
            if (registryConfig.HasShowWelcomeScreen())
            {
                config.ShowWelcomeScreen = registryConfig.GetShowWelcomeScreen();
            }
            if (registryConfig.HasVPRegistryHost())
            {
                config.VPRegistryHost = registryConfig.GetVPRegistryHost();
            }
            if (registryConfig.HasVPRegistryPort())
            {
                config.VPRegistryPort = registryConfig.GetVPRegistryPort();
            }
            if (registryConfig.HasVPRegistryResourcePath())
            {
                config.VPRegistryResourcePath = registryConfig.GetVPRegistryResourcePath();
            }
            if (registryConfig.HasDontShowFinishedSharingPopup())
            {
                config.DontShowFinishedSharingPopup = registryConfig.GetDontShowFinishedSharingPopup();
            }
            if (registryConfig.HasVPTechSupportDetails())
            {
                config.VPTechSupportDetails = registryConfig.GetVPTechSupportDetails();
            }
            if (registryConfig.HasConnectedWindowRegion())
            {
                config.ConnectedWindowRegion = registryConfig.GetConnectedWindowRegion();
            }
            if (registryConfig.HasConnectedWindowPosition())
            {
                config.ConnectedWindowPosition = registryConfig.GetConnectedWindowPosition();
            }
            // For every setting it holds, the registry value takes the place of the target's
            // value.
            return config;
        }
    }
}
