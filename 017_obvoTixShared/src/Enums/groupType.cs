namespace obvoTix.Shared.Enums
{
    public enum groupType
    {
        /// <summary>
        /// Implicit values, ActiveDirectory = 0 to SharePoint = 4.
        /// </summary>
        ActiveDirectory,
        TMG,
        Fileshare,
        Exchange,
        SharePoint,
        activedirectory,
        exchange,
        fileshare,
        firewall,
        global,
        sharepoint,
        team,
        // The directory's own security groups, under the name 007 sends.
        admin = activedirectory,
        // 008's names: an exam's device group is a firewall group, its no-internet group a directory group.
        Device = firewall,
        Other = activedirectory
    }
}
