/*
 * Returns the local time through a virtual property that subclasses can override.
 */
using System;

namespace VirtualPuck.Utils
{
    public class Clock
    {
        public virtual DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
