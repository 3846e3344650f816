/*
 * Defines the two choices for where log output goes: event log or filesystem.
 */
namespace obvoTix.School.SPRibbon.Communication
{
    public enum LogTypes
    {
        EventLog,
        Filesystem
    }
}
