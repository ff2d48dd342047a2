/*
 * Turns an Alt+F4 key event into the main view model's close-window command.
 */
using System.Windows.Input;
using VirtualPuck.ViewModel;

namespace VirtualPuck.Utils
{
    public class AppCloserHelper
    {
        public static void CloseAppIfAltF4Pressed(KeyEventArgs e, object dataContext) {
            // WPF reports Alt+F4 as Key.System, with the real key in SystemKey. The event is not
            // marked handled here.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                MainViewModel model = dataContext as MainViewModel;
                // Nothing happens when the data context is not a MainViewModel.
                if (model != null)
                {
                    model.CloseWindowCommand.Execute(null);
                }
            }

        }

    }

}
