using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace obvoTix.School.Event.Communication
{
    /// <summary>
    /// Exposes EventFiringEnabled so code outside a receiver can suspend list events on the current
    /// thread.
    /// </summary>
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
