/*
 * Keeps the program's per-user settings as named values under one subkey of the current user's
 * registry hive, and creates that subkey on first access. Most settings come in Has/Get/Set/Clear
 * groups. Each of these opens a fresh writable handle through VirtualPuckKey, reads or writes one
 * value and closes the handle, so no handle stays open between calls. When a value is absent,
 * reads fall back: strings come back null, integers -1 and flags false, and the window region and
 * window position have fixed defaults. The subkey name is static, so the test hooks redirect every
 * instance at once.
 */
using System;
using Microsoft.Win32;
using NLog;
using VirtualPuck.Application;
using VirtualPuck.Utils;

namespace VirtualPuck.Config
{
    using Registry = Microsoft.Win32.Registry;

    public class WindowsRegistryConfigStore
    {
        /// <summary>
        /// Default subkey path under the current user's hive; __TEST__RestoreVPSubKeyName resets to
        /// it.
        /// </summary>
        private static readonly string DefaultVPSubKeyName = @"Software\\Fenvalor\\VirtualPuck";
        /// <summary>
        /// Static and mutable: every instance and every VirtualPuckKey call reads the current
        /// value, so changing it moves all later reads and writes.
        /// </summary>
        private static string VPSubKeyName = DefaultVPSubKeyName;

        /// <summary>
        /// Points all instances at a separate subkey until __TEST__RestoreVPSubKeyName runs; values
        /// already written under the default path are left where they are.
        /// </summary>
        public static void __TEST__UseAlternateVPSubKeyName()
        {
            VPSubKeyName = @"Software\\__testing__VirtualPuck";
        }
        

        public static void __TEST__RestoreVPSubKeyName()
        {
            VPSubKeyName = DefaultVPSubKeyName;
        }
        

        /// <summary>
        /// Value names inside the subkey; each Has/Get/Set/Clear group below reads and writes one
        /// of them.
        /// </summary>
        public static readonly string ClientIdKey = "ClientId";
        public static readonly string ShowWelcomeScreenKey = "ShowWelcomeScreen";
        public static readonly string VPRegistryHostKey = "VPRegistryHost";
        public static readonly string VPRegistryPortKey = "VPRegistryPort";
        public static readonly string VPRegistryResourcePathKey = "VPRegistryResourcePath";
        public static readonly string DontShowFinishedSharingPopupKey = "DontShowFinishedSharingPopup";
        public static readonly string CaptureSystemInfoKey = "CaptureSystemInfo";
        public static readonly string VPTechSupportDetailsKey = "VPTechSupportDetails";

        public static readonly string StreamingFrameRateKey = "StreamingFrameRate";
        public static readonly string StreamingBitRateKey = "StreamingBitRate";
        public static readonly string StreamingKeyFrameSecondsKey = "StreamingKeyFrameSeconds";
        public static readonly string StreamingQmaxKey = "StreamingQmax";
        public static readonly string StreamingQminKey = "StreamingQmin";
        public static readonly string StreamingProfilingKey = "StreamingProfiling";
        public static readonly string StreamingTracingKey = "StreamingTracing";

        public static readonly string ConnectedWindowRegionKey = "ConnectedWindowRegion";
        public static readonly string ConnectedWindowPositionKey = "ConnectedWindowPosition";
        public static readonly string StreamingAudioCaptureLatencyKey = "StreamingAudioCaptureLatency";
        public static readonly string StreamingAudioSamplingRateKey = "StreamingAudioSamplingRate";
        public static readonly string StreamingAudioBitRateKey = "StreamingAudioBitRate";
        public static readonly string StreamingAudioChannelCountKey = "StreamingAudioChannelCount";
        public static readonly string StreamingAudioBufferSizeMillisecondsKey = "StreamingAudioBufferSizeMilliseconds";
        public static readonly string UserAudioDeviceGuidKey = "UserAudioDeviceGuid";

        /// <summary>
        /// Goes through GetVPRegistryHost, so both an absent value and a missing subkey give false
        /// (the read creates the subkey).
        /// </summary>
        public virtual bool HasVPRegistryHost()
        {
            return GetVPRegistryHost() != null;
        }

        /// <summary>
        /// RegistryKey.GetValue returns null for an absent value, and that null is returned as is;
        /// a value stored with a non-string kind fails the cast and throws.
        /// </summary>
        public virtual string GetVPRegistryHost()
        {
            RegistryKey vpKey = VirtualPuckKey;
            string vpRegistryHost = (string)vpKey.GetValue(VPRegistryHostKey);
            vpKey.Close();
            return vpRegistryHost;
        }

        public virtual void SetVPRegistryHost(string value)
        {
            SetKeyValue(VPRegistryHostKey, value, RegistryValueKind.String);
        }

        public virtual void ClearVPRegistryHost()
        {
            ClearKeyValue(VPRegistryHostKey);
        }

        public virtual bool HasVPTechSupportDetails()
        {
            return GetVPTechSupportDetails() != null;
        }

        public virtual string GetVPTechSupportDetails()
        {
            RegistryKey vpKey = VirtualPuckKey;
            string details = (string)vpKey.GetValue(VPTechSupportDetailsKey);
            vpKey.Close();
            return details;
        }

        public virtual void SetVPTechSupportDetails(string value)
        {
            SetKeyValue(VPTechSupportDetailsKey, value, RegistryValueKind.String);
        }

        public virtual void ClearVPTechSupportDetails()
        {
            ClearKeyValue(VPTechSupportDetailsKey);
        }

        /// <summary>
        /// Tests the raw value for null instead of calling GetVPRegistryPort, because that method's
        /// -1 for absent cannot be told apart from a stored -1.
        /// </summary>
        public virtual bool HasVPRegistryPort()
        {
            RegistryKey vpKey = VirtualPuckKey;
            int? vpPort = (int?)vpKey.GetValue(VPRegistryPortKey);
            vpKey.Close();
            return vpPort != null;
        }

        /// <summary>
        /// Returns -1 when no port is stored, so a freshly created subkey gives -1 and a stored
        /// 8080 gives 8080.
        /// </summary>
        public virtual int GetVPRegistryPort()
        {
            RegistryKey vpKey = VirtualPuckKey;
            int? vpPort = (int?)vpKey.GetValue(VPRegistryPortKey);
            vpKey.Close();
            if (vpPort != null)
                return (int)vpPort;
            return -1;
        }

        /// <summary>
        /// Written as a DWORD, so the int? cast in the getters can unbox it.
        /// </summary>
        public virtual void SetVPRegistryPort(int value)
        {
            SetKeyValue(VPRegistryPortKey, value, RegistryValueKind.DWord);
        }

        public virtual void ClearVPRegistryPort()
        {
            ClearKeyValue(VPRegistryPortKey);
        }

        public virtual bool HasVPRegistryResourcePath()
        {
            return GetVPRegistryResourcePath() != null;
        }

        public virtual string GetVPRegistryResourcePath()
        {
            RegistryKey vpKey = VirtualPuckKey;
            string vpResourcePath = (string)vpKey.GetValue(VPRegistryResourcePathKey);
            vpKey.Close();
            return vpResourcePath;
        }

        public virtual void SetVPRegistryResourcePath(string value)
        {
            SetKeyValue(VPRegistryResourcePathKey, value, RegistryValueKind.String);
        }

        public virtual void ClearVPRegistryResourcePath()
        {
            ClearKeyValue(VPRegistryResourcePathKey);
        }
        
        public virtual bool HasClientId()
        {
            return GetClientId() != null;
        }

        public virtual string GetClientId()
        {
            RegistryKey vpKey = VirtualPuckKey;
            string vpClientId = (string)vpKey.GetValue(ClientIdKey);
            vpKey.Close();
            return vpClientId;
        }

        public virtual void SetClientId(string value)
        {
            SetKeyValue(ClientIdKey, value, RegistryValueKind.String);
        }
        public virtual void ClearClientId()
        {
            ClearKeyValue(ClientIdKey);
        }

        /// <summary>
        /// True for any stored value of any kind or content; a stored 0 still counts as present.
        /// </summary>
        public virtual bool HasShowWelcomeScreen()
        {
            RegistryKey key = VirtualPuckKey;
            Object value = key.GetValue(ShowWelcomeScreenKey);
            key.Close();
            return value != null;
        }

        /// <summary>
        /// Lifted comparison: null (absent) and any number but 1 give false, so a stored 0 and a
        /// stored 2 both read as false.
        /// </summary>
        public virtual bool GetShowWelcomeScreen()
        {
            RegistryKey key = VirtualPuckKey;
            int? value = (int?)key.GetValue(ShowWelcomeScreenKey);
            key.Close();
            return value == 1;
        }

        /// <summary>
        /// Writes DWORD 1 for true and 0 for false, which matches the getter's test for 1.
        /// </summary>
        public virtual void SetShowWelcomeScreen(bool value)
        {
            int intValue = value ? 1 : 0;
            SetKeyValue(ShowWelcomeScreenKey, intValue, RegistryValueKind.DWord);
        }

        public virtual void ClearShowWelcomeScreen()
        {
            ClearKeyValue(ShowWelcomeScreenKey);
        }

        /// <summary>
        /// Removes the current subkey and its values; the false argument makes a missing subkey a
        /// no-op rather than an error. The next VirtualPuckKey access recreates it empty.
        /// </summary>
        public static void __TEST__DestroyVirtualPuckSubKey()
        {
            Registry.CurrentUser.DeleteSubKey(VPSubKeyName, false);
        }
        
        /// <summary>
        /// Presence test only; a stored 0 counts as present.
        /// </summary>
        public virtual bool HasDontShowFinishedSharingPopup()
        {
            RegistryKey key = VirtualPuckKey;
            Object value = key.GetValue(DontShowFinishedSharingPopupKey);
            key.Close();
            return value != null;
        }

        /// <summary>
        /// Reads false when the value is absent or holds anything other than 1.
        /// </summary>
        public virtual bool GetDontShowFinishedSharingPopup()
        {
            RegistryKey key = VirtualPuckKey;
            int? value = (int?) key.GetValue(DontShowFinishedSharingPopupKey);
            key.Close();
            return value == 1;
        }

        public virtual void SetDontShowFinishedSharingPopup(bool value)
        {
            int intValue = value ? 1 : 0;
            SetKeyValue(DontShowFinishedSharingPopupKey, intValue, RegistryValueKind.DWord);
        }

        public virtual void ClearDontShowFinishedSharingPopup()
        {
            ClearKeyValue(DontShowFinishedSharingPopupKey);
        }

        /// <summary>
        /// Always true, because GetConnectedWindowRegion supplies its own fallback.
        /// </summary>
        public virtual bool HasConnectedWindowRegion()
        {
            return true;
        }

        /// <summary>
        /// Parses the stored enum name; a null (absent) or unrecognised string makes TryParse fail,
        /// and the result falls back to Region.Top.
        /// </summary>
        public virtual Region GetConnectedWindowRegion()
        {
            RegistryKey key = VirtualPuckKey;
            var stringValue = (string) key.GetValue(ConnectedWindowRegionKey);
            key.Close();

            Region regionValue;
            bool success = Enum.TryParse(stringValue, out regionValue);
            return success ? regionValue : Region.Top;
        }

        public virtual void SetConnectedWindowRegion(Region value)
        {
            // Stored by enum name, the form that Enum.TryParse reads back.
            SetKeyValue(ConnectedWindowRegionKey, value.ToString(), RegistryValueKind.String);
        }

        public virtual void ClearConnectedWindowRegion()
        {
            ClearKeyValue(ConnectedWindowRegionKey);
        }

        /// <summary>
        /// Always true, because the getter supplies 500 when nothing is stored.
        /// </summary>
        public virtual bool HasConnectedWindowPosition()
        {
            return true;
        }

        /// <summary>
        /// Stored in thousandths: an absent value defaults to 500, which gives 0.5, and a stored
        /// 250 gives 0.25.
        /// </summary>
        public virtual double GetConnectedWindowPosition()
        {
            RegistryKey key = VirtualPuckKey;
            int value = (int)key.GetValue(ConnectedWindowPositionKey, 500);
            key.Close();
            return (double)value/1000;
        }

        /// <summary>
        /// Scales to thousandths so the getter's division restores the value; for example 0.25 is
        /// written as 250 and read back as 0.25.
        /// </summary>
        public virtual void SetConnectedWindowPosition(double value)
        {
            SetKeyValue(ConnectedWindowPositionKey, value*1000, RegistryValueKind.DWord);
        }

        public virtual void ClearConnectedWindowPosition()
        {
            ClearKeyValue(ConnectedWindowPositionKey);
        }

        /// <summary>
        /// Same presence test as the other flags: any stored value counts.
        /// </summary>
        public virtual bool HasCaptureSystemInfo()
        {
            RegistryKey key = VirtualPuckKey;
            Object value = key.GetValue(CaptureSystemInfoKey);
            key.Close();
            return value != null;
        }

        /// <summary>
        /// Only a stored 1 reads as true; absent or any other number gives false.
        /// </summary>
        public virtual bool GetCaptureSystemInfo()
        {
            RegistryKey key = VirtualPuckKey;
            int? value = (int?) key.GetValue(CaptureSystemInfoKey);
            key.Close();
            return value == 1;
        }

        public virtual void SetCaptureSystemInfo(bool value)
        {
            int intValue = value ? 1 : 0;
            SetKeyValue(CaptureSystemInfoKey, intValue, RegistryValueKind.DWord);
        }

        public virtual void ClearCaptureSystemInfo()
        {
            ClearKeyValue(CaptureSystemInfoKey);
        }

        /// <summary>
        /// Presence test on the device GUID value; its content is not checked.
        /// </summary>
        public virtual bool HasUserAudioDevice()
        {
            RegistryKey key = VirtualPuckKey;
            Object value = key.GetValue(UserAudioDeviceGuidKey);
            key.Close();
            return value != null;
        }

        /// <summary>
        /// Returns the stored string or null; the string is not parsed into a Guid here.
        /// </summary>
        public virtual string GetUserAudioDeviceGuid()
        {
            RegistryKey key = VirtualPuckKey;
            var guid = (string)key.GetValue(UserAudioDeviceGuidKey);
            key.Close();
            return guid;
        }

        public virtual void SetUserAudioDeviceGuid(string guid)
        {
            SetKeyValue(UserAudioDeviceGuidKey, guid, RegistryValueKind.String);
        }

        public virtual void ClearUserAudioDeviceGuid()
        {
            ClearKeyValue(UserAudioDeviceGuidKey);
        }

        /// <summary>
        /// The streaming numbers below have getters only in this class; each one returns -1 through
        /// GetIntValue when its value is absent.
        /// </summary>
        public virtual int StreamingFrameRate()
        {
            return GetIntValue(StreamingFrameRateKey);
        }

        public virtual int StreamingBitRate()
        {
            return GetIntValue(StreamingBitRateKey);
        }

        /// <summary>
        /// The key-frame interval is kept as a string value and parsed by GetDoubleValue, so
        /// fractions such as 2.5 can be stored.
        /// </summary>
        public virtual double StreamingKeyFrameSeconds()
        {
            return GetDoubleValue(StreamingKeyFrameSecondsKey);
        }

        public virtual int StreamingQmax()
        {
            return GetIntValue(StreamingQmaxKey);
        }

        public virtual int StreamingQmin()
        {
            return GetIntValue(StreamingQminKey);
        }

        public virtual int StreamingAudioCaptureLatency()
        {
            return GetIntValue(StreamingAudioCaptureLatencyKey);
        }

        public virtual int StreamingAudioSamplingRate()
        {
            return GetIntValue(StreamingAudioSamplingRateKey);
        }

        public virtual int StreamingAudioBitRate()
        {
            return GetIntValue(StreamingAudioBitRateKey);
        }

        public virtual int StreamingAudioChannelCount()
        {
            return GetIntValue(StreamingAudioChannelCountKey);
        }

        public virtual int StreamingAudioBufferSizeMilliseconds()
        {
            return GetIntValue(StreamingAudioBufferSizeMillisecondsKey);
        }

        /// <summary>
        /// True only when the DWORD holds 1; an absent value becomes -1 in GetIntValue and so reads
        /// as false.
        /// </summary>
        public virtual bool GetStreamingProfiling()
        {
            return GetBoolValue(StreamingProfilingKey);
        }

        public virtual void SetStreamingProfiling(bool value)
        {
            int intValue = value ? 1 : 0;
            SetKeyValue(StreamingProfilingKey, intValue, RegistryValueKind.DWord);
        }

        public virtual bool GetStreamingTracing()
        {
            return GetBoolValue(StreamingTracingKey);
        }

        public virtual void SetStreamingTracing(bool value)
        {
            int intValue = value ? 1 : 0;
            SetKeyValue(StreamingTracingKey, intValue, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Each get opens a new writable handle that the caller owns and must Close; the callers in
        /// this class close it once their read or write is done. Throws ApplicationException when
        /// the subkey can be neither opened nor created.
        /// </summary>
        protected RegistryKey VirtualPuckKey
        {
            get
            {
                // Opened with writable set to true, so the same handle serves reads and writes.
                RegistryKey vpKey =
                    Registry.CurrentUser.OpenSubKey(VPSubKeyName, true);
                if (vpKey == null)
                {
                    // CreateSubKey's handle is closed and the key is reopened for writing, so
                    // both paths return the same kind of handle.
                    Registry.CurrentUser.CreateSubKey(VPSubKeyName).Close();

                    vpKey =
                        Registry.CurrentUser.OpenSubKey(VPSubKeyName, true);
                    if (vpKey == null)
                        throw new ApplicationException("Cannot access or create registry key " + VPSubKeyName);
                }
                return vpKey;
            }
        }

        /// <summary>
        /// The kind sets the stored registry type (DWord for numbers and flags, String for text and
        /// enum names), and the matching getter must cast to that type.
        /// </summary>
        protected void SetKeyValue(String keyName, Object value, RegistryValueKind kind)
        {
            RegistryKey vpKey = VirtualPuckKey;
            vpKey.SetValue(keyName, value, kind);
            vpKey.Close();
        }

        protected void ClearKeyValue(String keyName)
        {
            RegistryKey vpKey = VirtualPuckKey;
            try
            {
                // DeleteValue throws when the value does not exist. The empty catch makes clearing
                // an absent setting a no-op and ignores any other exception as well, and Close
                // still runs afterwards.
                vpKey.DeleteValue(keyName);
            }
            catch (Exception)
            {
            }
            vpKey.Close();
        }

        /// <summary>
        /// Not virtual, unlike the named getters. Returns -1 when the value is absent, so a stored
        /// -1 reads the same as a missing one. A value of string kind fails the int? cast and
        /// throws.
        /// </summary>
        public int GetIntValue(String keyString)
        {
            RegistryKey vpKey = VirtualPuckKey;
            int? value = (int?)vpKey.GetValue(keyString, null);
            vpKey.Close();

            if (value != null)
                return (int)value;

            return -1;
        }

        /// <summary>
        /// Built on GetIntValue: only 1 is true, so absent (-1), 0 and 2 all give false.
        /// </summary>
        public virtual bool GetBoolValue(String keyString)
        {
            int value = GetIntValue(keyString);
            return value == 1;
        }

        /// <summary>
        /// Expects a string value and returns -1 when it is absent. For example, a stored 2.5 gives
        /// 2.5.
        /// </summary>
        public double GetDoubleValue(String keyString)
        {
            RegistryKey vpKey = VirtualPuckKey;
            var stringValue = (string) vpKey.GetValue(keyString, null);
            vpKey.Close();

            double value;
            if (stringValue != null)
            {
                try
                {
                    // Parses with the invariant culture, so "0.5" is a half under every culture.
                    value = double.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // A failed parse returns the same -1 as a missing value, so a stored "fast"
                    // gives -1.
                    value = -1;
                }
            }
            else
            {
                return -1;
            }
            return value;
        }
    }
}
