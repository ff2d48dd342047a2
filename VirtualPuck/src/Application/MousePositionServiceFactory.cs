/*
 * Creates a new MousePositionService; Build is virtual, so it can be overridden.
 */
namespace VirtualPuck.Application
{
    public class MousePositionServiceFactory
    {
        public virtual MousePositionService Build()
        {
            return new MousePositionService();
        }
    }
}
