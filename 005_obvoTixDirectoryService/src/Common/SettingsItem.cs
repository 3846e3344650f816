namespace obvoTix.DirectoryService.Common
{
    /// <summary>
    /// Name and value pair. The members are internal, so only this assembly reads or sets them.
    /// </summary>
    public class SettingsItem
    {
        internal string Name { get; set; }
        internal object Value { get; set; }
    }
}
