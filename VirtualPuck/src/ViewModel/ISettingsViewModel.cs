/*
 * Bindable settings popover state: a default and an editable address, visibility flags for the
 * popover and an invalid-address warning, and commands to show, update and close.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;

namespace VirtualPuck.ViewModel
{
    public interface ISettingsViewModel : INotifyPropertyChanged
    {
        RelayCommand CloseApplicationCommand { get;}
        RelayCommand ShowSettingsCommand { get; }
        RelayCommand UpdateSettingsCommand { get; }

        string DefaultSasAddress { get; }
        string SasAddress { get; set;}
        bool PopoverVisible { get; set; }
        bool InvalidAddressVisible { get; set;}
        bool SettingsApplied { get;}
        string UpdateOrRestoreButtonText { get;}
    }
}
