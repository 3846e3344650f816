namespace obvoTix.Shared.Models
{
    using global::System.Collections.Generic;

    /// <summary>
    ///     Gruppierung der Schulklassen nach Schuljahr
    /// </summary>
    public class DtoSchoolYearGroup
    {
        #region empty constructor

        /// <summary>
        /// SchoolClasses starts as an empty list, so callers can Add without checking for null. The
        /// setter can still replace it with null.
        /// </summary>
        public DtoSchoolYearGroup()
        {
            this.SchoolClasses = new List<DtoSchoolClass>();
        }

        #endregion

        /// <summary>
        ///     Schuljahr
        /// </summary>
        public string SchoolYear { get; set; }

        /// <summary>
        ///     Schulklassen
        /// </summary>
        public List<DtoSchoolClass> SchoolClasses { get; set; }
    }
}
