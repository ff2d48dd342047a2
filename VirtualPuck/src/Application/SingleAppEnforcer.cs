/*
 * Allows only one running instance: when the mutex lock cannot be grabbed, it asks the application
 * to shut down and returns false; otherwise it returns true. GrabLock also returns true when its
 * own mutex setup or wait fails.
 */
namespace VirtualPuck.Application
{
    public class SingleAppEnforcer
    {
        private readonly MutexGrabulator mutexGrabulator;
        private readonly SystemExiter systemExiter;

        public SingleAppEnforcer(MutexGrabulator mutexGrabulator, SystemExiter systemExiter)
        {
            this.mutexGrabulator = mutexGrabulator;
            this.systemExiter = systemExiter;
        }

        public virtual bool EnforceSingleAppInstance()
        {
            var grabbedLock = mutexGrabulator.GrabLock();
            if (!grabbedLock)
            {
                systemExiter.Exit();
                return false;
            }

            return true;
        }
    }
}
