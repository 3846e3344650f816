namespace obvoTix.School.PasswordChanger.Communication
{
    /// <summary>
    /// Output-Klasse für diverse Prüfabfragen
    /// </summary>
    internal class User
    {
        #region Properties
        internal string Name { get; set; }
        internal string Group { get; set; }
        internal string Description { get; set; }
        #endregion
    }
}
