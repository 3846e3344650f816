namespace obvoTix.Service.Helper
{
    public enum UserType { Student, Teacher, Exam, System, SchoolClass }

    public enum MLTaskStatus { Pending, InProgress, Completed, Error, Delayed }

    public enum JobTypes { Add, Update, Delete }

    public enum TaskActions
    {
        AddObvoTixStudent, AddObvoTixTeacher, AddMySite, AddFileshare, MoveStudent, MoveTeacher, DeleteObvoTixUser,
        DeleteDirectoryUser, DeleteMySite, DeleteFileshare, AddExamSite, AddExamUser, AddExamFileshare, DeleteExamUser, DeleteExamFileshare
    }

    public enum GroupType { ActiveDirectory, Exchange, Fileshare, Firewall, SharePoint }

    public enum LogTypes { EventLog, Filesystem }

    public enum BackendSystems { SharePoint, DirectoryService, ActiveDirectory, Filesystem, MLService, Firewall, Database }

    public enum OnlineStatus { Online, Offline, Partial }

    public enum ShareModes { Normal, Exam }
}
