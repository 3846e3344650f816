namespace obvoTix.Shared.Models
{
    /// <summary>
    ///     Benutzerklasse vom Type Lehrer
    /// </summary>
    public class DtoTeacher : DtoUser
    {
        #region Properties
        /// <summary>
        ///     Kurzzeichen des Benutzers
        /// </summary>
        public string Initials { get; set; }
        #endregion
    }
}
