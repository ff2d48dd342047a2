/*
 * Bindable state for choosing which screens to share. Up to four screens each have a sharing flag
 * and a numeric label, while only screens 2 to 4 have a visibility flag. ShareRequested and
 * UnshareRequested carry an int, and SharingToScreens is an int array that is replaced as a whole
 * through its setter.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;

namespace VirtualPuck.ViewModel
{
    public interface ISharingControlsViewModel : INotifyPropertyChanged
    {
        int[] SharingToScreens { get; set; }
        RelayCommand<bool> MouseOverCommand { get; }

        bool Screen2Visibility { get; }
        bool Screen3Visibility { get; }
        bool Screen4Visibility { get; }

        bool SharingScreen1 { get; }
        bool SharingScreen2 { get; }
        bool SharingScreen3 { get; }
        bool SharingScreen4 { get; }

        int Screen1Label { get; }
        int Screen2Label { get; }
        int Screen3Label { get; }
        int Screen4Label { get; }

        bool IsSharing { get; }
        bool Connected { get; set; }

        /// <summary>
        /// Both are settable integers, so the screen count and offset are supplied from outside the
        /// view model.
        /// </summary>
        int ScreensAvailable { get; set; }
        int ScreenOffset { get; set; }

        /// <summary>
        /// Should show displays a popover when you are up and sharing
        /// </summary>
        bool ShouldShowSharingPopover { get; }

        event Action<int> ShareRequested;
        event Action<int> UnshareRequested;
    }
}
