/*
 * Groups a school's classes under its school name.
 */
namespace obvoTix.Shared.Models
{
    using global::System.Collections.Generic;

    public class DtoSchoolGroup
    {
         #region empty constructor

        public DtoSchoolGroup()
        {
            // The list starts empty, so SchoolClasses is non-null unless a caller assigns null.
            this.SchoolClasses = new List<DtoSchoolClass>();
        }

        #endregion
        /// <summary>
        /// Schule
        /// </summary>
        public string School { get; set; }

        /// <summary>
        ///     Schulklassen
        /// </summary>
        public List<DtoSchoolClass> SchoolClasses { get; set; }
    }
}
