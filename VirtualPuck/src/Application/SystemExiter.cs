/*
 * Shuts down the current WPF application; Exit is virtual, so it can be overridden.
 */
namespace VirtualPuck.Application
{
    public class SystemExiter
    {
        public virtual void Exit()
        {
            System.Windows.Application.Current.Shutdown();
        }
    }
}
