/*
 * Holds fixed German user messages as read-only properties: one for a successful login and one for
 * a successful start of the class test mode.
 */
namespace obvoTix.School.Client.Enums
{
    internal static class MESSAGE
    {
        internal static string LOGIN_SUCESS
        {
            get
            {
                return "Das Login wurde erfolgreich durchgeführt";
            }
        }
        internal static string CLASS_MODE_SUCESS
        {
            get
            {
                return "Der Klassenarbeitsmodus wurde erfolgreich gestartet!";
            }
        }
    }
}
