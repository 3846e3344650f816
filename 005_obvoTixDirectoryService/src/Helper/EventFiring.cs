/*
 * Turns off SharePoint item event firing when constructed and turns it back on in Dispose, so a
 * using block can run list updates without triggering item event receivers.
 */
using Microsoft.SharePoint;
using System;

namespace obvoTix.DirectoryService.Helper
{
    public class EventFiring : SPItemEventReceiver, IDisposable
    {
        [Obsolete]
        public void DisableEventFiring()
        {
            this.EventFiringEnabled = false;
        }

        [Obsolete]
        public void EnableEventFiring()
        {
            this.EventFiringEnabled = true;
        }

        public EventFiring()
        {
            this.EventFiringEnabled = false;
        }

        public void Dispose()
        {
            this.EventFiringEnabled = true;
        }
    }
}
