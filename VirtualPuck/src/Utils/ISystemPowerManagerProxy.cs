/*
 * Interface with one operation, ClaimScreen, placed over system power management.
 */
namespace VirtualPuck.Utils
{
    public interface ISystemPowerManagerProxy
    {
        void ClaimScreen();
    }
}
