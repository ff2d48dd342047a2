/*
 * Controls an about box: show, close, bring to front, set tech-support text, and report closing.
 */
using System;

namespace VirtualPuck.View
{
    public interface IAboutBox
    {
        event Action AboutBoxClosed;

        void Show();
        void Close();
        void BringToFront();
        void SetTechSupportDetails( string details );
    }
}
