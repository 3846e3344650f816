namespace obvoTix.DirectoryService.Common
{
    /// <summary>
    /// Name and value pair, as CommonService hands it out.
    /// </summary>
    public class SettingsItem
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
