/*
 * Declares four shared enums: audit action kinds, fileshare kinds, login modes, and internet
 * access states.
 */
namespace obvoTix.Shared.Enums
{
    public enum ActionType
    {
        DELETE, CREATE, UPDATE, LOGIN, LOGOFF, TRANSFER
    }

    public enum FileshareTypes
    {
        Personal,
        Share,
        Exam
    }

    public enum LoginType
    {
        USER_AUTHENTIFICATION,
        CLASS_MODE
    }

    public enum InternetAccessLockType
    {
        DenyAccess,
        AllowAccess,
        // the names the ribbon and system pages (012, 014) use
        Lock = DenyAccess,
        Locked = DenyAccess,
        Sperren = DenyAccess,
        NOACCESS = DenyAccess,
        Unlock = AllowAccess,
        Unlocked = AllowAccess,
        Freigeben = AllowAccess,
        ACCESS = AllowAccess,
        Unlimited = AllowAccess
    }
}
