/*
 * Builds the concrete AboutBox view for a given support-details string, behind the factory
 * interface.
 */
using VirtualPuck.View;

namespace VirtualPuck.Application
{
    internal class AboutDialogFactory : IAboutDialogFactory
    {
        public IAboutBox CreateAboutBox(string supportDetails)
        {
            return new AboutBox(supportDetails);
        }
    }
}
