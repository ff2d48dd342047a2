using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace VirtualPuck.ViewModel
{
	public class QViewModelBase : ViewModelBase
	{
        public RelayCommand CloseApplicationCommand { get; private set; }

		public event PropertyChangingEventHandler PropertyChanging;

		/// <summary>
		/// The dispatcher must be captured before any CheckBeginInvokeOnUI call, and every view
		/// model derives from this class.
		/// </summary>
		public QViewModelBase()
		{
			DispatcherHelper.Initialize();

			// Closes only the main window. Shutdown then follows the application's shutdown mode.
			CloseApplicationCommand = new RelayCommand(() => System.Windows.Application.Current.MainWindow.Close());
		}

		// very irritating that the base class does not
		// defend on UI thread manipulation generally.  
		// This should probably become a general accepted practice
		// for any UI-rendering code
		public override void RaisePropertyChanged(string propertyName)
		{
			// When raised from a background thread, the notification is delivered later, after
			// this call has returned.
			DispatcherHelper.CheckBeginInvokeOnUI(() => base.RaisePropertyChanged(propertyName));
		}

		public override void RaisePropertyChanged<T>(string propertyName, T oldValue, T newValue, bool broadcast)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() => base.RaisePropertyChanged(propertyName, oldValue, newValue, broadcast));
		}

		public override void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() => base.RaisePropertyChanged(propertyExpression));
		}
	}
}
