/*
 * Log severity levels, where the English aliases share values with the German names.
 */
namespace obvoTix.Shared.Enums
{
    public enum LogLevels
    {
        Info,
        Warnung,
        Fehler,
        Information = Info,
        Warning = Warnung,
        Error = Fehler,
        Debug,
        Success,
        Verbose,
        Informational
    }
}
