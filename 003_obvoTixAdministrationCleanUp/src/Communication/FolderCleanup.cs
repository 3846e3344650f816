namespace obvoTix.Administration.CleanUp.Communication
{
    /// <summary>
    /// A folder as Core.svc lists it for clean-up (Cleanup/Folders/{method}); User is "Verwaist!" when no account owns it.
    /// </summary>
    public class FolderCleanup
    {
        public string School { get; set; }
        public string SchoolClass { get; set; }
        public string Path { get; set; }
        public string User { get; set; }
    }

    /// <summary>
    /// One back-end system and whether it answers (Settings/SystemStatus).
    /// </summary>
    public class SystemStatus
    {
        public string System { get; set; }
        public bool IsOnline { get; set; }
    }
}
