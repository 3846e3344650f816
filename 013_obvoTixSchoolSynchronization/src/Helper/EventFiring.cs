namespace obvoTix.School.Synchronization.Helper
{
    using Microsoft.SharePoint;

    /// <summary>
    /// Class to disable Eventfiring
    /// </summary>
    public class EventFiring : SPItemEventReceiver
    {
        /// <summary>
        /// Disables the handle event firing.
        /// </summary>
        public void DisableHandleEventFiring()
        {
            // Turns off item events on this thread, so updates the jobs make do not trigger the
            // list's event receivers again.
            this.EventFiringEnabled = false;
        }

        /// <summary>
        /// Enables the handle event firing.
        /// </summary>
        public void EnableHandleEventFiring()
        {
            // Must follow every disable call, or later item updates on this thread stay silent.
            this.EventFiringEnabled = true;
        }
    }
}
