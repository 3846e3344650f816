namespace obvoTix.DirectoryService.Classes
{
    /// <summary>
    /// Used to specify blacklist or whitelist
    /// </summary>
    public enum FirewallType
    {
      /// <summary>Specified to create a blacklist</summary>
      Blacklist,
      /// <summary>Specified to create a whitelist</summary>
      Whitelist
    }
}
