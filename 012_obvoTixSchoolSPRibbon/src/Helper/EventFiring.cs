/*
 * Wraps the inherited EventFiringEnabled flag in two methods that switch SharePoint item event
 * firing off and back on.
 */
using Microsoft.SharePoint;

namespace obvoTix.School.SPRibbon.Helper
{
    public class EventFiring : SPItemEventReceiver
    {
        public void DisableHandleEventFiring()
        {
            this.EventFiringEnabled = false;
        }

        public void EnableHandleEventFiring()
        {
            this.EventFiringEnabled = true;
        }
    }
}
