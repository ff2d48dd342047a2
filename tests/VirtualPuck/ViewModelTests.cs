/*
 * Checks view models and dialog showers without WPF windows. The settings test drives
 * SettingsViewModel against the Program's config module and registry store. Dialogs records, on a
 * single fake, every call the about and notification showers make. The code entry and sharing
 * controls tests check which input each view model accepts and which events it raises.
 */
using System.Collections.Generic;
using VirtualPuck.Application;
using VirtualPuck.Config;
using VirtualPuck.View;
using VirtualPuck.ViewModel;
using Xunit;

namespace VirtualPuck.Tests.VirtualPuck
{
    public class ViewModelTests
    {
        [Fact]
        public void SettingsStoreTheRegistryHostPerUserAndRefuseABadAddress()
        {
            var program = new Program(sim: true);
            program.Get<ConfigModule>().Initialize();
            var store = program.Get<WindowsRegistryConfigStore>();
            var settings = new SettingsViewModel(program.Get<ConfigModule>(), program.Get<IConfigRef>());

            settings.ShowSettingsCommand.Execute(null);
            Assert.True(settings.PopoverVisible);
            // Opening the popover shows the default registry address when none is stored.
            Assert.Equal(settings.DefaultSasAddress, settings.SasAddress);

            settings.SasAddress = "vp-registry.corp";
            settings.UpdateSettingsCommand.Execute(null);
            // Applying a host closes the popover, saves the host in the per-user store and updates
            // the live config.
            Assert.Equal((false, true), (settings.PopoverVisible, settings.SettingsApplied));
            Assert.Equal("vp-registry.corp", store.GetVPRegistryHost());
            Assert.Equal("vp-registry.corp", program.Get<IConfigRef>().Config.VPRegistryHost);

            settings.ShowSettingsCommand.Execute(null);
            settings.SasAddress = "";
            // An empty address turns the button into restore-default, and applying it removes the
            // stored host so the config falls back to the default.
            Assert.Equal(Properties.Resources.SettingsRestoreDefault, settings.UpdateOrRestoreButtonText);
            settings.UpdateSettingsCommand.Execute(null);
            Assert.False(store.HasVPRegistryHost());
            Assert.Equal(settings.DefaultSasAddress, program.Get<IConfigRef>().Config.VPRegistryHost);

            settings.ShowSettingsCommand.Execute(null);
            settings.SasAddress = "10.0.0.300";
            settings.UpdateSettingsCommand.Execute(null);
            // An invalid address shows the error and keeps the popover open; closing the popover
            // discards the entry and brings back the default.
            Assert.Equal((true, true), (settings.InvalidAddressVisible, settings.PopoverVisible));
            settings.PopoverVisible = false;
            Assert.Equal(settings.DefaultSasAddress, settings.SasAddress);
        }

        /// <summary>
        /// One object implements all four interfaces and returns itself from both factories, so
        /// every call lands in Calls in order; Close also raises AboutBoxClosed.
        /// </summary>
        private class Dialogs : IAboutDialogFactory, INotificationBoxFactory, IAboutBox, INotificationBox
        {
            public readonly List<string> Calls = new List<string>();
            public event System.Action AboutBoxClosed;

            public IAboutBox CreateAboutBox(string supportDetails) { Calls.Add("create about " + supportDetails); return this; }
            public INotificationBox CreateNotificationBox(string message) { Calls.Add("create notice " + message); return this; }
            public void Show() => Calls.Add("show");
            public void Close() { Calls.Add("close"); AboutBoxClosed(); }
            public void BringToFront() => Calls.Add("bring to front");
            public void SetTechSupportDetails(string details) => Calls.Add("details " + details);
        }

        [Fact]
        public void OneAboutBoxAtATimeAndEachServerNoticeInABox()
        {
            var program = new Program(sim: true);
            program.Get<ConfigModule>().Initialize();
            var dialogs = new Dialogs();
            var about = new AboutDialogShower(dialogs, program.Get<IConfigRef>());

            about.OpenAboutDialog();
            about.OpenAboutDialog();
            about.CloseDialog();
            about.OpenAboutDialog();
            new NotificationBoxShower(dialogs).OpenNotificationBox("Room closes at 6");

            string details = Properties.Resources.PleaseContactYourSystemAdmin;
            // A second open while a box exists only brings it to front, the open after CloseDialog
            // creates a new box, and the notice gets its own box.
            Assert.Equal(new[] { "create about " + details, "show", "bring to front", "close", "create about " + details, "show",
                "create notice Room closes at 6", "show" }, dialogs.Calls);
        }

        [Fact]
        public void TheCodeEntryTakesFourDigitsWhileActiveAndSubmitsThem()
        {
            var entry = new CodeEntryViewModel();
            string submitted = null;
            entry.CodeSubmitted += code => submitted = code.Value;
            System.Func<string> digits = () => entry.Digit1 + entry.Digit2 + entry.Digit3 + entry.Digit4;

            entry.AcceptDigit(1);
            // Digits are ignored until the entry is active and enabled.
            Assert.Equal("", digits());

            entry.IsActive = entry.IsEnabled = true;
            foreach (int digit in new[] { 1, 2, 3, 4, 5 }) entry.AcceptDigit(digit);
            // The fifth digit is dropped because four are already held.
            Assert.Equal("1234", digits());
            entry.DeleteDigit();
            // With three digits submitting is disabled; a fourth digit enables it again.
            Assert.False(entry.SubmitCommand.CanExecute(null));
            entry.AcceptDigit(7);
            entry.SubmitCommand.Execute(null);
            Assert.Equal("1237", submitted);
        }

        [Fact]
        public void TheSharingControlsAskToShareOnlyScreensTheRoomHas()
        {
            var controls = new SharingControlsViewModel { Connected = true, ScreensAvailable = 2 };
            var requests = new List<string>();
            controls.ShareRequested += screen => requests.Add("share " + screen);
            controls.UnshareRequested += screen => requests.Add("unshare " + screen);

            controls.SharingScreen2 = true;
            // Screen 3 is beyond ScreensAvailable, so only screen 2 raises a request.
            controls.SharingScreen3 = true;
            controls.SharingToScreens = new[] { 2 };
            // SharingToScreens from the server sets the per-screen flags, leaving screen 1 clear
            // and marking screen 2 and IsSharing.
            Assert.Equal((false, true, true), (controls.SharingScreen1, controls.SharingScreen2, controls.IsSharing));
            controls.SharingScreen2 = false;
            controls.Connected = false;
            // Once disconnected, ticking a screen raises no request, so only the share and unshare
            // of screen 2 are recorded.
            controls.SharingScreen1 = true;

            Assert.Equal(new[] { "share 2", "unshare 2" }, requests);
        }
    }
}
