/*
 * Keeps at most one About box open. The first request builds one through the factory with the
 * configured tech support details, and later requests bring that same box to the front. The box's
 * closed event clears the stored reference.
 */
using VirtualPuck.Config;
using VirtualPuck.View;

namespace VirtualPuck.Application
{
    public class AboutDialogShower
    {
        private readonly IAboutDialogFactory dialogFactory;
        private readonly IConfigRef config;
        private IAboutBox aboutBox;

        public AboutDialogShower(IAboutDialogFactory dialogFactory, IConfigRef config)
        {
            this.dialogFactory = dialogFactory;
            this.config = config;
        }

        public virtual void OpenAboutDialog()
        {
            if (aboutBox != null)
            {
                aboutBox.BringToFront();
                return;
            }

            aboutBox = dialogFactory.CreateAboutBox(config.Config.VPTechSupportDetails);
            aboutBox.AboutBoxClosed += HandleAboutBoxClosed;
            aboutBox.Show();
        }

        void HandleAboutBoxClosed()
        {
            aboutBox.AboutBoxClosed -= HandleAboutBoxClosed;
            // Clearing lets the next OpenAboutDialog build a new box instead of reusing a closed
            // one.
            aboutBox = null;
        }

        public virtual void CloseDialog()
        {
            if (aboutBox != null)
            {
                aboutBox.Close();
            }
        }
    }
}
