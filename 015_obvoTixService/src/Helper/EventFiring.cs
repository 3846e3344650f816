/*
 * Switches SharePoint item event firing off on construction and on again in Dispose, meant for a
 * using block around list deletes.
 */
using Microsoft.SharePoint;
using System;

namespace obvoTix.Service.Helper
{
    public class EventFiring : SPItemEventReceiver, IDisposable
    {
        public EventFiring()
        {
            EventFiringEnabled = false;
        }

        public void Dispose()
        {
            EventFiringEnabled = true;
        }
    }
}
