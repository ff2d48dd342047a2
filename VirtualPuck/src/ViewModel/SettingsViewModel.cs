/*
 * Holds the state behind a settings popover where the user edits one address, checks it, and
 * writes it to the configuration. The text box starts from the live config value, captured as the
 * old address each time the popover opens, and is reloaded whenever the config changes unless the
 * user has already applied an edit. Closing the popover without applying puts the old address
 * back. The SettingsApplied flag is what tells close-and-revert apart from close-after-apply, so
 * it must be set before the popover is hidden.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using VirtualPuck.Config;
using VirtualPuck.Properties;

namespace VirtualPuck.ViewModel
{
    public class SettingsViewModel : QViewModelBase, ISettingsViewModel, INotifyPropertyChanged
    {
        private readonly ConfigModule _configModule;
        private readonly IConfigRef _configRef;

        private bool _popoverVisible;
        private string _oldAddress = string.Empty;
        private string _sasAddress;
        private bool _invalidAddressVisible;

        public RelayCommand ShowSettingsCommand { get; private set; }
        public RelayCommand UpdateSettingsCommand { get; private set; }

        public SettingsViewModel(ConfigModule configModule, IConfigRef configRef)
        {
            SettingsApplied = false;
            _configModule = configModule;
            _configRef = configRef;

            // The command can run only while the popover is hidden. Clearing SettingsApplied and
            // re-reading the config before showing means each session starts from the current
            // stored host.
            ShowSettingsCommand = new RelayCommand(() =>
            {
                SettingsApplied = false;
                ResetSasAddress();

                PopoverVisible = true;
            },
                                                   () => !PopoverVisible);

            UpdateSettingsCommand = new RelayCommand(() =>
            {
                // The default is written to the field, not the property. This skips the setter, so
                // no change notification is raised and InvalidAddressVisible is not cleared here.
                if (string.IsNullOrEmpty(SasAddress))
                {
                    // If the user hits the button without entering anything, 
                    // make it the default.
                    _sasAddress = DefaultSasAddress;
                }

                if (AddressIsValid(SasAddress))
                {
                    // SettingsApplied must be true before PopoverVisible is set to false, or the
                    // PopoverVisible setter would revert SasAddress to the old value before it is
                    // saved.
                    SettingsApplied = true;
                    PopoverVisible = false;
                    _configModule.SetVpRegistryHost(SasAddress);
                }
                else
                {
                    InvalidAddressVisible = true;
                }
            },
                                                     () => _oldAddress != SasAddress && !InvalidAddressVisible);

            // This must come after both commands exist, because the SasAddress setter calls
            // UpdateSettingsCommand.RaiseCanExecuteChanged.
            ResetSasAddress();

            configRef.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Config")
                {
                    // Once an edit has been applied, later config notifications do not overwrite
                    // the text until ShowSettingsCommand clears the flag again.
                    if (!SettingsApplied)
                    {
                        ResetSasAddress();
                    }
                }
            };
        }

        public string SasAddress
        {
            get
            {
                return _sasAddress;
            }

            set
            {
                // Any edit hides the invalid-address message, which re-enables the update command.
                InvalidAddressVisible = false;

                _sasAddress = value;
                RaisePropertyChanged(() => SasAddress);
                RaisePropertyChanged(() => UpdateOrRestoreButtonText);
                UpdateSettingsCommand.RaiseCanExecuteChanged();
            }
        }

        public bool PopoverVisible
        {
            get
            {
                return _popoverVisible;
            }

            set
            {
                _popoverVisible = value;

                // Hiding the popover without an applied edit discards what the user typed by
                // restoring the address captured when the popover opened.
                if (!_popoverVisible && !SettingsApplied)
                {
                    SasAddress = _oldAddress;
                }

                RaisePropertyChanged(() => PopoverVisible);
            }
        }

        public bool InvalidAddressVisible
        {
            get
            {
                return _invalidAddressVisible;
            }

            set
            {
                _invalidAddressVisible = value;
                RaisePropertyChanged(() => InvalidAddressVisible);
            }
        }

        public bool SettingsApplied { get; private set; }

        public string DefaultSasAddress
        {
            get
            {
                return DefaultConfigStore.DefaultConfig.VPRegistryHost;
            }
        }

        public string UpdateOrRestoreButtonText
        {
            get
            {
                // An empty text box switches the button to the restore-default label. This matches
                // the update command, which substitutes DefaultSasAddress for empty input.
                return !string.IsNullOrEmpty(SasAddress)
                    ? Properties.Resources.SettingsUpdate
                    : Properties.Resources.SettingsRestoreDefault;				   
            }
        }

        private void ResetSasAddress()
        {
            // This records the baseline that the update command's CanExecute compares against and
            // that a cancelled popover restores.
            _oldAddress = _configRef.Config.VPRegistryHost;
            SasAddress = _oldAddress;
        }

        private bool AddressIsValid(string address)
        {
            // Any letter makes the address count as a host name, and it is accepted without
            // further checks. Only letter-free input is parsed as an IP address. For example,
            // "::1" has no letters, so it goes to TryParse, which accepts it.
            bool containsLetters = address.Any(char.IsLetter);
            if (!containsLetters)
            {
                var validIP = false;

                try
                {
                    IPAddress addr;
                    validIP = IPAddress.TryParse(address, out addr);
                }
                catch (ArgumentNullException)
                {
                    // ip is null, invalid
                }
                catch (ArgumentException)
                {
                    // ip is invalid
                }

                return validIP;
            }

            return true;
        }
    }
}
