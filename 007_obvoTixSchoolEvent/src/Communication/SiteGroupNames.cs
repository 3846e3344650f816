#region Imports
#endregion

namespace obvoTix.School.Event.Communication
{
    /// <summary>
    /// Names of the site groups as they appear in SharePoint; renaming a group there breaks lookups
    /// by these values.
    /// </summary>
    public static class SiteGroupNames
    {
        public static readonly string Benutzer = "Benutzer";
		public static readonly string Reader = "Leser";
    }
}
