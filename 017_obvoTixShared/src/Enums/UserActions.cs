/*
 * Enumerates the user actions a log entry records.
 */
namespace obvoTix.Shared.Enums
{
    public enum UserActions
    {
        Logon = 0,
        /// <summary>
        /// Implicitly 1.
        /// </summary>
        Logoff
    }
}
