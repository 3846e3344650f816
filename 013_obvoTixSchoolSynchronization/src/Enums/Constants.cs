namespace obvoTix.School.Synchronization.Enums
{
    internal static class Constants
    {
        internal static string PRINTER_JOB_NAME { get { return "obvoTix.School.Synchronization.Printer"; } }
        internal static string COMPUTER_JOB_NAME { get { return "obvoTix.School.Synchronization.Computer"; } }
        internal static string MYSITE_JOB_NAME { get { return "obvoTix.School.Synchronization.MySite"; } }

        internal static string PRINTER_JOB_TITLE { get { return "obvoTix Printer Sychronization Service"; } }
        internal static string COMPUTER_JOB_TITLE { get { return "obvoTix Computer Sychronization Service"; } }
        internal static string MYSITE_JOB_TITLE { get { return "obvoTix MySite Sychronization Service"; } }
    }
}
