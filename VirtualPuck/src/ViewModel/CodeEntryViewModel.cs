/*
 * View model for entering a four-digit code. AcceptDigit and DeleteDigit edit one string, which is
 * split into four bindable single-character properties. After each edit, UpdateCode refreshes
 * those digits and raises CodeUpdated. UpdateFocus then moves focus to the first empty box, or to
 * the connect button once all four are filled. The focus flags combine with IsActive into derived
 * "looks focused" and caret properties, and RaiseDerivedEvents raises their notifications
 * together. Submit passes the current code to CodeSubmitted; CanSubmit allows it only with four
 * digits, a subscriber and Connecting false.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;
using VirtualPuck.Application.Data;
using VirtualPuck.Properties;

namespace VirtualPuck.ViewModel
{
	public class CodeEntryViewModel : QViewModelBase, ICodeEntryViewModel
	{
        #region Static Properties

        /// <summary>
        /// Property-name strings passed to RaisePropertyChanged; each must match the public
        /// property it names, or bindings miss the notification.
        /// </summary>
        public static readonly string IsActivePropertyName = "IsActive";
        public static readonly string IsEnabledPropertyName = "IsEnabled";

		public static readonly string Digit1PropertyName = "Digit1";
		public static readonly string Digit2PropertyName = "Digit2";
		public static readonly string Digit3PropertyName = "Digit3";
		public static readonly string Digit4PropertyName = "Digit4"; 

		public static readonly string Digit1FocusedPropertyName = "Digit1Focused";
		public static readonly string Digit2FocusedPropertyName = "Digit2Focused";
		public static readonly string Digit3FocusedPropertyName = "Digit3Focused";
		public static readonly string Digit4FocusedPropertyName = "Digit4Focused"; 

		public static readonly string ConnectButtonFocusedPropertyName = "ConnectButtonFocused";

        public static readonly string Digit1LooksFocusedPropertyName = "Digit1LooksFocused";
        public static readonly string Digit2LooksFocusedPropertyName = "Digit2LooksFocused";
        public static readonly string Digit3LooksFocusedPropertyName = "Digit3LooksFocused";
        public static readonly string Digit4LooksFocusedPropertyName = "Digit4LooksFocused"; 

        public static readonly string Digit1CaretVisiblePropertyName = "Digit1CaretVisible";
        public static readonly string Digit2CaretVisiblePropertyName = "Digit2CaretVisible";
        public static readonly string Digit3CaretVisiblePropertyName = "Digit3CaretVisible";
        public static readonly string Digit4CaretVisiblePropertyName = "Digit4CaretVisible"; 

        public static readonly string ConnectButtonTextPropertyName = "ConnectButtonText";
        public static readonly string ConnectButtonLooksFocusedPropertyName = "ConnectButtonLooksFocused";

        #endregion

        /// <summary>
        /// Displayed digits, each one character or empty; UpdateCode always derives them from
        /// _codeString.
        /// </summary>
        private string _digit1;
        private string _digit2;
        private string _digit3;
        private string _digit4;
		
		/// <summary>
		/// UpdateFocus leaves exactly one of these flags true, chosen by the code length.
		/// </summary>
		private bool _digit1Focused;
        private bool _digit2Focused;
        private bool _digit3Focused;
        private bool _digit4Focused;
		private bool _connectButtonFocused;
		
		private string _connectButtonText = Resources.Connect;
        private bool _isActive;
		private bool _isEnabled;
		
        /// <summary>
        /// The typed code, 0 to 4 characters, each '0' to '9'; the digit properties and the focus
        /// are derived from it.
        /// </summary>
        private string _codeString;

		/// <summary>
		/// CanSubmit requires a subscriber because Submit invokes this event directly.
		/// </summary>
		public event Action<Code> CodeSubmitted;
		/// <summary>
		/// Raised by UpdateCode after each accepted digit, deletion or clear, with the current
		/// code, which may be shorter than four digits.
		/// </summary>
		public event Action<Code> CodeUpdated;

		public RelayCommand SubmitCommand { get; private set; }
		
        public CodeEntryViewModel()
        {
			// In the designer nothing is initialised, so SubmitCommand, the digits and _codeString
			// stay null.
			if (IsInDesignMode)
				return;

			// Must exist before UpdateFocus, which calls RaiseCanExecuteChanged on it when the
			// code is full.
			SubmitCommand = new RelayCommand(Submit, CanSubmit);
			
			// _codeString must be non-null before UpdateCode and UpdateFocus read its Length.
			this._codeString = "";
            this.UpdateCode();

			this.UpdateFocus();
        }

		private void UpdateCode()
		{
			// Each box gets the character at its position or an empty string; e.g. "37" gives
			// Digit1 "3", Digit2 "7", and empty Digit3 and Digit4.
			if (this._codeString.Length >= 1)	
				this.Digit1 = this._codeString.Substring(0, 1);
			else
				this.Digit1 = "";

			if (this._codeString.Length >= 2)	
				this.Digit2 = this._codeString.Substring(1, 1);
			else
				this.Digit2 = "";
			if (this._codeString.Length >= 3)	
				this.Digit3 = this._codeString.Substring(2, 1);
			else
				this.Digit3 = "";
			if (this._codeString.Length >= 4)	
				this.Digit4 = this._codeString.Substring(3, 1);
			else
				this.Digit4 = "";
			
			// Raised only when a handler is attached, which cannot yet be the case during the
			// constructor.
			if (this.CodeUpdated != null)
				this.CodeUpdated(this.CurrentCode());
		}
		
		private void UpdateFocus()
		{
			// All flags are cleared first so that only one is true afterwards. Each setter
			// notifies only if its value actually changes.
			this.Digit1Focused = false;
			this.Digit2Focused = false;
			this.Digit3Focused = false;
			this.Digit4Focused = false;
			this.ConnectButtonFocused = false;
			
			// Lengths 0 to 3 focus the next empty box, e.g. length 2 focuses Digit3; length 4
			// focuses the connect button.
			switch (this._codeString.Length)
			{
				case 0:   this.Digit1Focused = true; break;
				case 1:   this.Digit2Focused = true; break;
				case 2:   this.Digit3Focused = true; break;
				case 3:   this.Digit4Focused = true; break;
				default:
					// Only a full code can make CanSubmit true, so the command's enabled state is
					// re-queried here.
					this.SubmitCommand.RaiseCanExecuteChanged();
					this.ConnectButtonFocused = true; 
					break;
			}
		}

		/* Bindable Properties*/
		public string Digit1 
		{ 
			get { return this._digit1; }
			private set { 
				// Each setter returns early on an equal value, so notifications fire only on real
				// changes.
				if(this._digit1 == value) return;
				this._digit1 = value;
				this.RaisePropertyChanged(Digit1PropertyName); 
			} 
		}
		
		public string Digit2 
		{ 
			get { return this._digit2; }
			private set { 
				if(this._digit2 == value) return;
				this._digit2 = value;
				this.RaisePropertyChanged(Digit2PropertyName); 
			} 
		}
		
		public string Digit3 
		{ 
			get { return this._digit3; }
			private set { 
				if(this._digit3 == value) return;
				this._digit3 = value;
				this.RaisePropertyChanged(Digit3PropertyName); 
			} 
		}
		
		public string Digit4 
		{ 
			get { return this._digit4; }
			private set { 
				if(this._digit4 == value) return;
				this._digit4 = value;
				this.RaisePropertyChanged(Digit4PropertyName); 
			} 
		}
		
		public bool IsActive
		{
			get { return this._isActive; }
			set { 
				if(this._isActive == value) return;
				this._isActive = value;
                this.RaisePropertyChanged(IsActivePropertyName); 
				// The looks-focused, caret and connect-button properties depend on IsActive, so
				// they are re-notified too.
				this.RaiseDerivedEvents();
			}
		}
		
		public bool IsEnabled
		{
			get { return this._isEnabled; }
			set { 
				if(this._isEnabled == value) return;
                this._isEnabled = value;
                this.RaisePropertyChanged(IsEnabledPropertyName); 
				this.RaiseDerivedEvents();
			}
		}
		
		public bool Digit1Focused
		{
			get { return this._digit1Focused; }
			private set { 
				if(this._digit1Focused == value) return;
				this._digit1Focused = value;
                this.RaisePropertyChanged(Digit1FocusedPropertyName); 
				this.RaiseDerivedEvents();
			}
		}
		
		public bool Digit2Focused
		{
			get { return this._digit2Focused; }
			private set { 
				if(this._digit2Focused == value) return;
				this._digit2Focused = value;
                this.RaisePropertyChanged(Digit2FocusedPropertyName); 
				this.RaiseDerivedEvents();
			}
		}
		
		public bool Digit3Focused
		{
			get { return this._digit3Focused; }
			private set { 
				if(this._digit3Focused == value) return;
				this._digit3Focused = value;
				this.RaisePropertyChanged(Digit3FocusedPropertyName); 
				this.RaiseDerivedEvents();
			}
		}
		
		public bool Digit4Focused
		{
			get { return this._digit4Focused; }
			private set { 
				if(this._digit4Focused == value) return;
				this._digit4Focused = value;
				this.RaisePropertyChanged(Digit4FocusedPropertyName); 
				this.RaiseDerivedEvents();
			}
		}
		
		public bool ConnectButtonFocused
		{
			get { return this._connectButtonFocused; }
			set { 
				if(this._connectButtonFocused == value) return;
				this._connectButtonFocused = value;
				this.RaisePropertyChanged(ConnectButtonFocusedPropertyName); 
				this.RaiseDerivedEvents();
			}
		}
		
		public string Digit1LooksFocused
		{
			// Returns the string "Yes" or "No", not a bool; "Yes" only while the view model is
			// active and this box holds focus.
			get { return (this.IsActive && this.Digit1Focused) ? "Yes" : "No"; }
		}
		
		public string Digit2LooksFocused
		{
			get { return (this.IsActive && this.Digit2Focused) ? "Yes" : "No"; }
		}
		
		public string Digit3LooksFocused
		{
			get { return (this.IsActive && this.Digit3Focused) ? "Yes" : "No"; }
		}
		
		public string Digit4LooksFocused
		{
			get { return (this.IsActive && this.Digit4Focused) ? "Yes" : "No"; }
		}

        public bool Digit1CaretVisible
        {
            // True exactly when the matching LooksFocused property returns "Yes".
            get { return this.Digit1LooksFocused == "Yes"; }
        }

        public bool Digit2CaretVisible
        {
            get { return this.Digit2LooksFocused == "Yes"; }
        }

        public bool Digit3CaretVisible
        {
            get { return this.Digit3LooksFocused == "Yes"; }
        }

        public bool Digit4CaretVisible
        {
            get { return this.Digit4LooksFocused == "Yes"; }
        }
		
        public bool ConnectButtonLooksFocused
        {
            get { return (this.IsActive && this.ConnectButtonFocused); }
        }

        public string ConnectButtonText
        {
            get { return this._connectButtonText; }
            set
            {
                if (this._connectButtonText == value) return;
                this._connectButtonText = value;
                this.RaisePropertyChanged(ConnectButtonTextPropertyName);
            }
        }
		
		/// <summary>
		/// Raises all nine derived notifications at once, because IsActive and each focus flag feed
		/// several of them.
		/// </summary>
		private void RaiseDerivedEvents()
		{
            RaisePropertyChanged(Digit1LooksFocusedPropertyName);
            RaisePropertyChanged(Digit2LooksFocusedPropertyName);
            RaisePropertyChanged(Digit3LooksFocusedPropertyName);
            RaisePropertyChanged(Digit4LooksFocusedPropertyName);

            RaisePropertyChanged(Digit1CaretVisiblePropertyName);
            RaisePropertyChanged(Digit2CaretVisiblePropertyName);
            RaisePropertyChanged(Digit3CaretVisiblePropertyName);
            RaisePropertyChanged(Digit4CaretVisiblePropertyName);

            RaisePropertyChanged(ConnectButtonLooksFocusedPropertyName);
		}
		/* Button Handlers */

		public void AcceptDigit(int d)
		{
			// Ignored while inactive or disabled, or when d is outside 0 to 9. A fifth digit is
			// also dropped, so the code never exceeds four characters.
			if(!this.IsActive || !this.IsEnabled || d < 0 || d > 9) return;
			
			if(this._codeString.Length < 4)
			{
				// Appends the digit's decimal text, e.g. "12" with 7 gives "127".
				this._codeString = string.Format("{0}{1}", this._codeString, d);
				
				this.UpdateCode();

				this.UpdateFocus();
			}
		}

		public void DeleteDigit()
		{
			// Uses the same guard as AcceptDigit; deleting from an empty code does nothing.
			if(!this.IsActive || !this.IsEnabled) return;
			
			if(this._codeString.Length > 0)
			{
				this._codeString = this._codeString.Substring(0, this._codeString.Length - 1);

				this.UpdateCode();

				this.UpdateFocus();
			}
		}
        
        /// <summary>
        /// Unlike AcceptDigit and DeleteDigit, this ignores IsActive and IsEnabled. It always runs
        /// UpdateCode, so CodeUpdated fires even if the code was already empty.
        /// </summary>
        public void ClearCode()
        {
            this._codeString = "";
            
            this.UpdateCode();
            
            this.UpdateFocus();
		}

		/// <summary>
		/// Read by CanSubmit; while true, submitting is disabled.
		/// </summary>
		public bool Connecting { get; set; }
	
		private bool CanSubmit()
		{
			return !this.Connecting && this._codeString.Length == 4 && this.CodeSubmitted != null;
		}
	
		public void Submit()
		{
			// Called through SubmitCommand, this runs only after CanSubmit has passed.
			this.CodeSubmitted(this.CurrentCode());
		}

		private Code CurrentCode()
		{
			// Builds a new Code on each call, so a handler's copy is unaffected by later edits.
			var code = new Code
						{
							Value = this._codeString
						};
	
			return code;
		}

		/// <summary>
		/// Explicit implementation that forwards the interface event to the PropertyChanging event
		/// declared on QViewModelBase.
		/// </summary>
		event PropertyChangingEventHandler ICodeEntryViewModel.PropertyChanging
		{
			add { base.PropertyChanging += value; }
			remove { base.PropertyChanging -= value; }
		}
	}
}
