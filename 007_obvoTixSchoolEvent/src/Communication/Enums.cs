/*
 * Defines the firewall object scopes, collection kinds, log targets and log levels used by the
 * event communication code.
 */
namespace obvoTix.School.Event.Communication {
    internal enum FirewallObjectType {
        Project,
        Class,
        Global
    }

    internal enum CollectionType {
        MyStudent,
        MyTeacher,
        SchoolClass,
        Project
    }

    public enum LogTypes {
        EventLog,
        Filesystem
    }

    public enum LogLevels {
        Information,
        Warning,
        Error
    }
}
