/*
 * Backs the connected and share view with the server name, audio support, and text and icon
 * derived from the audio flag. The title depends on whether the "connected" message is shown.
 * These setters always raise notifications, including for derived properties, without comparing
 * old and new values. ShouldDisconnectCommand latches ShouldDisconnect to true, and nothing here
 * resets it.
 */
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Command;
using VirtualPuck.Properties;

namespace VirtualPuck.ViewModel
{
	public class ConnectedAndShareViewModel : QViewModelBase, IConnectedAndShareViewModel
	{
		public const string ShouldDisconnectPropertyName = "ShouldDisconnect";

		private string _connectedServerName;
		private bool _audioEnabled;

		public bool ShouldDisconnect { get; private set; }

		private bool _displayYouAreConnected = true;

		public ConnectedAndShareViewModel()
		{
			// Once set, ShouldDisconnect stays true; running the command again only re-raises the
			// notification.
			ShouldDisconnectCommand = new RelayCommand(() =>
				{
					this.ShouldDisconnect = true;
					this.RaisePropertyChanged(ShouldDisconnectPropertyName);
				});
		}

		public string ConnectedServerName
		{
			get { return _connectedServerName; }
			set
			{
				_connectedServerName = value;

				RaisePropertyChanged(() => this.ConnectedServerName);
			}
		}

		public bool AudioEnabled
		{
			get { return _audioEnabled; }
			set
			{
				_audioEnabled = value;

				RaisePropertyChanged(() => AudioEnabled);
				// AudioEnabledText and AudioEnabledImage are computed from this flag, so their
				// bindings are notified too.
				RaisePropertyChanged(() => AudioEnabledText);
				RaisePropertyChanged(() => AudioEnabledImage);
			}
		}

		public string AudioEnabledText
		{
			get { return _audioEnabled ? Resources.AudioSupported : Resources.AudioNotSupported; }
		}

        public BitmapImage AudioEnabledImage
        {
            get 
            { 
                // A new BitmapImage is created on every get. The relative path is resolved against
                // the application's base location. Without audio there is no image.
                return _audioEnabled 
                    ? new BitmapImage(new System.Uri(@"Skins\resources\audio-icon.png", System.UriKind.Relative)) 
                    : null; 
            }
        }

		public RelayCommand ShouldDisconnectCommand { get; private set; }

		public bool DisplayYouAreConnectedMessage
		{
			get { return _displayYouAreConnected; }
			set
			{
				_displayYouAreConnected = value;

				RaisePropertyChanged(() => DisplayYouAreConnectedMessage);
				// TitleText is computed from this flag; e.g. setting it false switches the title
				// to the Share resource.
				RaisePropertyChanged(() => TitleText);
			}
		}

		public string TitleText
		{
			get
			{
				return DisplayYouAreConnectedMessage ? Resources.YouAreNowConnectedTo : Resources.Share;
			}
		}
	}
}
