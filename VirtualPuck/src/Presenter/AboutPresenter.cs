/*
 * Subscribes the about dialog to the view model in its constructor: AboutClicked opens the dialog
 * and ShutdownRequested closes it.
 */
using VirtualPuck.Application;
using VirtualPuck.ViewModel;

namespace VirtualPuck.Presenter
{
    public class AboutPresenter
    {
        public AboutPresenter(IMainViewModel viewModel, AboutDialogShower aboutDialogShower)
        {
            viewModel.AboutClicked += aboutDialogShower.OpenAboutDialog;
            viewModel.ShutdownRequested += aboutDialogShower.CloseDialog;
        }
    }
}
