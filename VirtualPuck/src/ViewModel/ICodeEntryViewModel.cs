/*
 * Describes the view model for a four-digit code entry, where each digit slot has its text, a
 * focused flag, a look-focused value and a caret-visible flag, alongside the connect button's
 * focus, text and connecting state. Digits come in through AcceptDigit, DeleteDigit and ClearCode,
 * CodeUpdated and CodeSubmitted carry a Code, and the property-change events let bound views
 * refresh.
 */
using System;
using System.ComponentModel;
using VirtualPuck.Application.Data;
using GalaSoft.MvvmLight.Command;

namespace VirtualPuck.ViewModel
{
    public interface ICodeEntryViewModel
    {
        event Action<Code> CodeSubmitted;
        event Action<Code> CodeUpdated;

        RelayCommand SubmitCommand { get; }

        string Digit1 { get; }
        string Digit2 { get; }
        string Digit3 { get; }
        string Digit4 { get; }
        bool IsActive { get; set; }
        bool IsEnabled { get; set; }

        bool Digit1Focused { get; }
        bool Digit2Focused { get; }
        bool Digit3Focused { get; }
        bool Digit4Focused { get; }
        bool ConnectButtonFocused { get; set; }

        /// <summary>
        /// These look-focused values are strings rather than bools, unlike the other per-digit
        /// flags and the connect button's look-focused flag.
        /// </summary>
        string Digit1LooksFocused { get; }
        string Digit2LooksFocused { get; }
        string Digit3LooksFocused { get; }
        string Digit4LooksFocused { get; }

        bool Digit1CaretVisible { get; }
        bool Digit2CaretVisible { get; }
        bool Digit3CaretVisible { get; }
        bool Digit4CaretVisible { get; }

        bool ConnectButtonLooksFocused { get; }
        string ConnectButtonText { get; set; }

        bool Connecting { get; set; }

        void AcceptDigit( int d );
        void DeleteDigit();
        void ClearCode();

        event PropertyChangedEventHandler PropertyChanged;
        event PropertyChangingEventHandler PropertyChanging;
    }
}
