/*
 * Decides when the connected window counts as active and when the disconnect-and-quit popup is
 * shown. IsActive is true while the mouse is over the window or the menu, and for 3500 ms after
 * OnConnected. Entering the status or menu area takes effect at once. Leaving waits on a 500 ms
 * one-shot timer whose handler posts the change to the UI thread, so a brief exit does not hide
 * the popup. The popup is visible while the mouse is over either the status or the menu area.
 */
using System.Timers;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace VirtualPuck.ViewModel
{
	public class ConnectedWindowViewModel : QViewModelBase, IConnectedWindowViewModel
	{
		public const string DisconnectAndQuitPopupVisiblePropertyName = "DisconnectAndQuitPopupVisible";
		public const string ConnectedPropertyName = "Connected";

		/// <summary>
		/// In milliseconds; also exposed to the view through ConnectedTransitionDuration.
		/// </summary>
		private const int CONNECTED_TRANSITION_DURATION = 3500;
		private bool _connectedDelayActive;
		private const int MOUSE_OVER_DEBOUNCE_DELAY = 500;
		private bool _isMouseOverWindow;
		private bool _disconnectAndQuitPopupVisible;
		private bool _isMouseOverStatus;
		private bool _isMouseOverMenu;

		public RelayCommand<bool> MouseOverWindowCommand { get; private set; }
		public RelayCommand<bool> MouseOverStatusCommand { get; private set; }
		public RelayCommand<bool> MouseOverMenuCommand { get; private set; }
		
		public int ConnectedTransitionDuration
		{
			get { return CONNECTED_TRANSITION_DURATION; }
		}

		/// <summary>
		/// With AutoReset false, each timer fires at most once per Start. Stopping it on re-entry
		/// cancels a pending delayed leave.
		/// </summary>
		private readonly Timer connectedTimer = new Timer(CONNECTED_TRANSITION_DURATION) { AutoReset = false };
		private readonly Timer mouseOverStatusTimer = new Timer(MOUSE_OVER_DEBOUNCE_DELAY) { AutoReset = false };
		private readonly Timer mouseOverMenuTimer = new Timer(MOUSE_OVER_DEBOUNCE_DELAY) { AutoReset = false };
		
		public ConnectedWindowViewModel()
		{
			MouseOverWindowCommand = new RelayCommand<bool>(isMouseOver =>
			{
				IsMouseOverWindow = isMouseOver;
			});

			MouseOverStatusCommand = new RelayCommand<bool>(isMouseOver =>
			{
				IsMouseOverStatus = isMouseOver;
			});

			MouseOverMenuCommand = new RelayCommand<bool>(isMouseOver =>
			{
				IsMouseOverMenu = isMouseOver;
			});
		}

		public void OnConnected()
		{
			ConnectedDelayActive = true;
			// Each handler removes itself when it runs, so handlers do not pile up over connects.
			ElapsedEventHandler onElapsed = null;
			// Runs on a timer thread; the QViewModelBase override of RaisePropertyChanged posts
			// the IsActive notification to the UI thread.
			onElapsed = delegate { connectedTimer.Elapsed -= onElapsed; ConnectedDelayActive = false; };
			connectedTimer.Elapsed += onElapsed;
			connectedTimer.Start();
		}

		private bool ConnectedDelayActive
		{
			get { return _connectedDelayActive; }
			set
			{
				_connectedDelayActive = value;
				RaisePropertyChanged(() => IsActive);
			}
		}

		public bool IsActive
		{
			// Hovering over the status area does not count here; only the window, the menu and the
			// post-connect delay do.
			get { return IsMouseOverWindow || IsMouseOverMenu || ConnectedDelayActive; }
		}

		private bool IsMouseOverWindow
		{
			get { return _isMouseOverWindow; }
			set
			{
				_isMouseOverWindow = value;
				RaisePropertyChanged(() => IsActive);
			}
		}

		private bool IsMouseOverMenu
		{
			get { return _isMouseOverMenu; }
			set
			{
				if (value)
				{
					// Stopping the timer cancels a pending delayed leave, so leaving and quickly
					// re-entering keeps the popup open.
					mouseOverMenuTimer.Stop();
					_isMouseOverMenu = value;
					RaisePropertyChanged(() => IsActive);
					DisconnectAndQuitPopupVisible = _isMouseOverStatus || _isMouseOverMenu;
				}
				else
				{
					// Starts the 500 ms countdown before the leave is applied.
					mouseOverMenuTimer.Start();
					// A handler is subscribed on every leave and removes itself when it runs. It
					// captures the value false and posts to the UI thread.
					ElapsedEventHandler onElapsed = null;
					onElapsed = delegate
					{
						mouseOverMenuTimer.Elapsed -= onElapsed;
						DispatcherHelper.CheckBeginInvokeOnUI(() =>
						{
							// Here value is false; the write happens on the UI thread after the
							// delay.
							_isMouseOverMenu = value;
							RaisePropertyChanged(() => IsActive);
							// Recomputed from both flags; e.g. leaving the menu while the status
							// area is still hovered keeps the popup visible.
							DisconnectAndQuitPopupVisible = _isMouseOverStatus || _isMouseOverMenu;
						});
					};
					mouseOverMenuTimer.Elapsed += onElapsed;
				}
			}
		}

		/// <summary>
		/// Follows the same enter-at-once, leave-after-delay pattern as IsMouseOverMenu, using its
		/// own timer.
		/// </summary>
		private bool IsMouseOverStatus
		{
			get { return _isMouseOverStatus; }
			set
			{
				if (value)
				{
					mouseOverStatusTimer.Stop();
					_isMouseOverStatus = value;
					RaisePropertyChanged(() => IsActive);
					DisconnectAndQuitPopupVisible = _isMouseOverStatus || _isMouseOverMenu;
				}
				else
				{
					mouseOverStatusTimer.Start();
					ElapsedEventHandler onElapsed = null;
					onElapsed = delegate
					{
						mouseOverStatusTimer.Elapsed -= onElapsed;
						DispatcherHelper.CheckBeginInvokeOnUI(() =>
						{
							_isMouseOverStatus = value;
							RaisePropertyChanged(() => IsActive);
							DisconnectAndQuitPopupVisible = _isMouseOverStatus || _isMouseOverMenu;
						});
					};
					mouseOverStatusTimer.Elapsed += onElapsed;
				}
			}
		}

		public bool DisconnectAndQuitPopupVisible
		{
			get { return _disconnectAndQuitPopupVisible; }
			set
			{
				// Both hover paths recompute this on every change, so the early return skips
				// repeated notifications.
				if (_disconnectAndQuitPopupVisible == value) return;
				_disconnectAndQuitPopupVisible = value;

				RaisePropertyChanged(DisconnectAndQuitPopupVisiblePropertyName);
			}
		}
	}
}
