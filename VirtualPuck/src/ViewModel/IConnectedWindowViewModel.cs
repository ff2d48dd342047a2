/*
 * Bindable state for the connected window; the two mouse-over commands take a bool parameter, and
 * OnConnected is called on connection.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;

namespace VirtualPuck.ViewModel
{
    public interface IConnectedWindowViewModel : INotifyPropertyChanged
    {
        int ConnectedTransitionDuration { get; }
        RelayCommand<bool> MouseOverWindowCommand { get; }
        RelayCommand<bool> MouseOverStatusCommand { get; }
        bool DisconnectAndQuitPopupVisible { get; set; }
        bool IsActive { get; }
        void OnConnected();
    }
}
