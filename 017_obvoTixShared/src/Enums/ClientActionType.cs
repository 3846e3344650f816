namespace obvoTix.Shared.Enums
{
    /// <summary>
    /// Implicit values run from LockDisplay = 0 to Sync = 34. New members go at the end so numbers
    /// already stored or sent keep their meaning.
    /// </summary>
    public enum ClientActionType
    {
        LockDisplay, 
        Hibernate,
        Standby,
        LogOff,
        Shutdown,
        Reboot,
        BlockInput,
        Unlock,
        ScreenShot,
        RemoteControl,
        ClassMode,
        Initialize,
        UserLogin,
        CheckClassModePassClientInfo,
        MapNetworkDrives,
        WakeOnLan,
        UserSelfAuthentificationInfo,
        SelectSchoolListItems,
        TransferUserData,
        ConfirmUserData,
        ClientInfo,
        ConfirmUserLogin,
        UserLogOff,
        BsaModusOn,
        BsaModusOff,
        UnlockInternetAccess,
        LockInternetAccess,
        UnlockInternetRoomAccess,
        LockInternetRoomAccess,
        UnlockOutlookWebAccess,
        LockOutlookWebAccess,
        UnlockComputerInRoom,
        LockComputerInRoom,
        UserRequestCreate,
        Sync,
        GetUserClientMode,
        SetClassMode,
        UserLogon,
        GetClientInfo,
        WakeUp,
        GetUserNetworkDrives,
        GetSelfAuthUserInfo,
        GetSchoolListItems,
        SetNewSelfAuthUserInfo,
        SetSelfAuthUserInfo,
        LogOffWeb,
        MessageUser,
        // 007's and 013's names for GetClientInfo
        RequestInfo = GetClientInfo,
        GetStatus = GetClientInfo
    }
}
