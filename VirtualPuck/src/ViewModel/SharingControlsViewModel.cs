/*
 * Backs a set of up to four screen-sharing toggles, plus a hover popover that is shown only while
 * nothing is being shared. Toggling a screen does not change local state. It only raises
 * ShareRequested or UnshareRequested, and only when connected, when the screen exists, and when a
 * handler is attached. The actual sharing state comes back through the SharingToScreens setter,
 * which re-raises every property derived from it. Labels are shifted by ScreenOffset, and screens
 * 2 to 4 are shown according to ScreensAvailable.
 */
using System;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace VirtualPuck.ViewModel
{
    public class SharingControlsViewModel : QViewModelBase, ISharingControlsViewModel, INotifyPropertyChanged
    {
        private int _numScreensAvailable;
        private bool _screen2Visibility;
        private bool _screen3Visibility;
        private bool _screen4Visibility;
        private bool _isMouseOver;
        /// <summary>
        /// These are 1-based screen numbers being shared. The array starts empty so that IsSharing
        /// and the Contains checks have an array to read before any state is pushed in.
        /// </summary>
        private int[] _sharingToScreens;
        private int _screenOffset;
        private bool _isConnected;

        public RelayCommand<bool> MouseOverCommand { get; private set; }

        public SharingControlsViewModel()
        {
            _sharingToScreens = new int[0];
            _isConnected = false;
            // The bound view passes true or false on mouse enter and leave, and this is stored
            // directly as IsMouseOver.
            MouseOverCommand = new RelayCommand<bool>((isMouseOver) => IsMouseOver = isMouseOver);
        }

        public bool IsMouseOver
        {
            get { return _isMouseOver; }

            set
            {
                _isMouseOver = value;
                RaisePropertyChanged(() => IsMouseOver);
                // ShouldShowSharingPopover depends on this value, so its binding is refreshed here
                // as well.
                RaisePropertyChanged(() => ShouldShowSharingPopover);
            }
        }

        public bool ShouldShowSharingPopover
        {
            get
            {
                return !IsSharing && IsMouseOver;
            }
        }

        public int ScreensAvailable
        {
            get { return _numScreensAvailable; }

            set
            {
                _numScreensAvailable = value;
                RaisePropertyChanged(() => ScreensAvailable);

                // Changing the count recalculates which extra screen toggles are visible.
                UpdateScreenVisibility();
            }
        }

        public int ScreenOffset
        {
            get { return _screenOffset; }

            set
            {
                _screenOffset = value;
                RaisePropertyChanged(() => ScreenOffset);
                // Labels are computed from the offset, so each one is re-raised here. For example,
                // an offset of 4 turns the labels 1 to 4 into 5 to 8.
                RaisePropertyChanged(() => Screen1Label);
                RaisePropertyChanged(() => Screen2Label);
                RaisePropertyChanged(() => Screen3Label);
                RaisePropertyChanged(() => Screen4Label);
            }
        }

        // ReSharper disable ExplicitCallerInfoArgument
        public int Screen1Label
        { get { return ScreenOffset + 1; } }
        public int Screen2Label
        { get { return ScreenOffset + 2; } }
        public int Screen3Label
        { get { return ScreenOffset + 3; } }
        public int Screen4Label
        { get { return ScreenOffset + 4; } }
        // ReSharper restore ExplicitCallerInfoArgument

        public bool Screen2Visibility
        {
            get { return _screen2Visibility; }

            set
            {
                _screen2Visibility = value;
                RaisePropertyChanged(() => Screen2Visibility);
            }
        }

        public bool Screen3Visibility
        {
            get { return _screen3Visibility; }

            set
            {
                _screen3Visibility = value;
                RaisePropertyChanged(() => Screen3Visibility);
            }
        }

        public bool Screen4Visibility
        {
            get { return _screen4Visibility; }

            set
            {
                _screen4Visibility = value;
                RaisePropertyChanged(() => Screen4Visibility);
            }
        }

        public int[] SharingToScreens
        {
            get { return _sharingToScreens; }

            set
            {
                _sharingToScreens = value;

                // ReSharper disable ExplicitCallerInfoArgument
                RaisePropertyChanged(() => SharingToScreens);

                // Every SharingScreenN getter, IsSharing and ShouldShowSharingPopover read this
                // array. All of them are re-raised so the toggles and popover match the state that
                // was pushed in.
                RaisePropertyChanged(() => SharingScreen1);
                RaisePropertyChanged(() => SharingScreen2);
                RaisePropertyChanged(() => SharingScreen3);
                RaisePropertyChanged(() => SharingScreen4);

                RaisePropertyChanged(() => IsSharing);
                RaisePropertyChanged(() => ShouldShowSharingPopover);
                // ReSharper restore ExplicitCallerInfoArgument
            }
        }

        /// <summary>
        /// True if currently sharing, false if not
        /// </summary>
        public bool IsSharing
        {
            get { return SharingToScreens.Length > 0; }
        }

        public bool SharingScreen1
        {
            get { return SharingToScreens.Contains(1); }

            // The setter only sends a request. Raising the change afterwards makes the bound
            // toggle re-read the getter, so it shows the real state until SharingToScreens is
            // updated.
            set
            {
                ShareOrUnshare(value, 1);
                RaisePropertyChanged(() => SharingScreen1);
            }
        }

        public bool SharingScreen2
        {
            get { return SharingToScreens.Contains(2); }

            set
            {
                ShareOrUnshare(value, 2);
                RaisePropertyChanged(() => SharingScreen2);
            }
        }

        public bool SharingScreen3
        {
            get { return SharingToScreens.Contains(3); }

            set
            {
                ShareOrUnshare(value, 3);
                RaisePropertyChanged(() => SharingScreen3);
            }
        }

        public bool SharingScreen4
        {
            get { return SharingToScreens.Contains(4); }

            set
            {
                ShareOrUnshare(value, 4);
                RaisePropertyChanged(() => SharingScreen4);
            }
        }

        public bool Connected
        {
            get
            {
                return _isConnected;
            }

            set
            {
                // Change notification is raised only when the value actually changes.
                if (_isConnected != value)
                {
                    _isConnected = value;
                    RaisePropertyChanged(() => Connected);
                }
            }
        }

        private void UpdateScreenVisibility()
        {
            // All three are cleared first so that a lower count hides screens that were shown
            // before. Screen 1 is always shown. For example, a count of 3 shows screens 2 and 3
            // and hides screen 4.
            Screen2Visibility = false;
            Screen3Visibility = false;
            Screen4Visibility = false;

            if (_numScreensAvailable > 1)
            {
                Screen2Visibility = true;
            }
            if (_numScreensAvailable > 2)
            {
                Screen3Visibility = true;
            }
            if (_numScreensAvailable > 3)
            {
                Screen4Visibility = true;
            }
        }

        private void ShareOrUnshare(bool share, int screenNum)
        {
            // A share request is sent only when CanShare passes. In every other case, including
            // share being true with CanShare failing, the unshare check runs, and a request is
            // sent only if CanUnshare passes.
            if (share && CanShare(screenNum))
            {
                if (ShareRequested != null)
                {
                    ShareRequested(screenNum);
                }
            }
            else if (CanUnshare(screenNum))
            {
                if (UnshareRequested != null)
                {
                    UnshareRequested(screenNum);
                }
            }
        }

        private bool CanShare(int screen)
        {
            // This requires a connection, a subscriber, a screen number within the available
            // count, and a screen not already shared. For example, with ScreensAvailable at 2,
            // screen 3 fails.
            return Connected && ShareRequested != null && ScreensAvailable >= screen && !SharingTo(screen);
        }

        private bool CanUnshare(int screen)
        {
            // This mirrors CanShare, except that the screen must currently be shared.
            return Connected && UnshareRequested != null && ScreensAvailable >= screen && SharingTo(screen);
        }

        private bool SharingTo(int screen)
        {
            return _sharingToScreens.Any(t => screen == t);
        }

        /// <summary>
        /// Handlers receive the 1-based screen number the user toggled. Without a subscriber,
        /// CanShare and CanUnshare fail and toggles send nothing.
        /// </summary>
        public event Action<int> ShareRequested;
        public event Action<int> UnshareRequested;
    }
}
