/*
 * Bindable state for the connected view: server name, an audio toggle with its text and image, a
 * title, the connected message, and commands for closing the application and disconnecting.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;
using System.Windows.Media.Imaging;

namespace VirtualPuck.ViewModel
{
    public interface IConnectedAndShareViewModel : INotifyPropertyChanged
    {
        RelayCommand CloseApplicationCommand { get; }
        RelayCommand ShouldDisconnectCommand { get; }
        bool ShouldDisconnect { get; }
        string ConnectedServerName { get; set; }

        string AudioEnabledText { get; }
        bool AudioEnabled { get; set; }
        BitmapImage AudioEnabledImage { get; }
        bool DisplayYouAreConnectedMessage { get; set; }

        string TitleText { get; }
    }
}
