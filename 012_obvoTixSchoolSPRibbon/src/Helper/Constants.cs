
/*
 * Supplies the fixed name and title strings for a computer synchronization job as read-only,
 * getter-only properties.
 */
namespace obvoTix.School.SPRibbon.Helper
{
    static class Constants
    {
        internal static string COMPUTER_JOB_NAME { get { return "obvoTix.School.Synchronization.Computer"; } }
        internal static string COMPUTER_JOB_TITLE { get { return "obvoTix Computer Sychronization Service"; } }
    }
}
