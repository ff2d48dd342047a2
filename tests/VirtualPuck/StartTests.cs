/*
 * Checks start-up state that persists in the per-user config. Start wires the welcome callbacks,
 * runs Initialize and returns which callback fired along with the client id. A second Program
 * built with keepUserConfig reads what the first one stored.
 */
using VirtualPuck.Application;
using VirtualPuck.Config;
using VirtualPuck.Streaming;
using Xunit;

namespace VirtualPuck.Tests.VirtualPuck
{
    public class StartTests
    {
        private static (bool Welcomed, bool NotWelcomed, string ClientId) Start(Program program)
        {
            bool welcomed = false, notWelcomed = false;
            program.App.OnNeedsWelcome(() => welcomed = true);
            program.App.OnNoWantWelcome(() => notWelcomed = true);
            program.App.Initialize();
            return (welcomed, notWelcomed, program.Get<IConfigRef>().Config.ClientId);
        }

        [Fact]
        public void WelcomeIsShownUntilTheUserSaysNotAgainAndTheClientIdStays()
        {
            var program = new Program(sim: true);
            var first = Start(program);

            Assert.Equal((true, false), (first.Welcomed, first.NotWelcomed));
            Assert.StartsWith("Client-", first.ClientId);
            // The id generated on first start is the one the registry store holds.
            Assert.Equal(first.ClientId, program.Get<WindowsRegistryConfigStore>().GetClientId());

            program.App.FinishWelcoming(dontShowAgain: true);
            // The first program's worker is stopped before a second Program is built on the same
            // container.
            program.Get<IAppWorker>().Stop();

            var restarted = new Program(sim: true, keepUserConfig: true);
            var second = Start(restarted);
            restarted.Get<IAppWorker>().Stop();

            Assert.Equal((false, true, first.ClientId), second);
        }

        [Fact]
        public void AKeyFrameSettingReadsTheSameUnderADecimalCommaCulture()
        {
            var program = new Program(sim: true);
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\\__testing__VirtualPuck"))
            {
                // Stored as a string, with a dot as the decimal separator.
                key.SetValue(WindowsRegistryConfigStore.StreamingKeyFrameSecondsKey, "0.5");
            }
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the comma is the decimal separator, so a culture-dependent parse of the
            // string would not give 0.5.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(0.5, program.Get<StreamingConfigBuilder>().GetStreamingConfig().keyFrameSeconds);
            }
            finally
            {
                // Culture is per thread, so it is restored for tests that later run on this
                // thread.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
