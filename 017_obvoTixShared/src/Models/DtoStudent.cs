namespace obvoTix.Shared.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    ///     Benutzerklasse vom Type Student
    /// </summary>
    public class DtoStudent : DtoUser
    {
        #region Properties

        /// <summary>
        ///     Schulklasse
        /// </summary>
        [Display(Name = "Schulklasse")]
        [Required]
        public string SchoolClass { get; set; }

        /// <summary>
        ///     Schuljahr
        /// </summary>
        [Display(Name = "Schuljahr")]
        [Required]
        public string SchoolYear { get; set; }

        /// <summary>
        ///     Entweder true - der Internetzugriff ist gesperrt ODER false - der Internerzugriff ist nicht gesperrt
        /// </summary>
        public bool? IsInternetLocked { get; set; }

        /// <summary>
        ///     Informationen zur Internetsperre
        /// </summary>
        /// <remarks>
        ///     Element kann null sein
        /// </remarks>
        public List<string> InternetLockInfo { get; set; }

        #endregion
    }
}
