/*
 * Builds an about box from a support-details string, hiding the concrete view type.
 */
using VirtualPuck.View;

namespace VirtualPuck.Application
{
    public interface IAboutDialogFactory
    {
		IAboutBox CreateAboutBox(string supportDetails);
    }
}
