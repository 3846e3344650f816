namespace obvoTix.Shared.Enums
{
    /// <summary>
    /// No values are given, so DELETE is 0 and TRANSFER is 5. Moving a member changes the numbers.
    /// </summary>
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
        AllowAccess
    }
}
