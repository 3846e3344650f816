using System.Collections.Generic;

namespace obvoTix.Shared.Models
{
    /// <summary>
    /// Carries one school class with its school, firewall, fileshare and student details.
    /// SchoolYear has an internal setter, so only code inside this assembly can assign it, and
    /// other assemblies can only read it.
    /// </summary>
    public class DtoSchoolClass
    {
        #region construction
        
        public DtoSchoolClass()
        {
            // Students starts as an empty list rather than null, so callers can add to it straight
            // away. FirewallCategories and Fileshare get no such default and stay null until
            // assigned. The public setter still lets Students be replaced with null.
            Students = new List<DtoStudent>();
        }
        
        #endregion construction


        #region public members

        /// <summary>
        /// ID of current class
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// ID of current class´s school 
        /// </summary>
        public int SchoolID { get; set; }

        /// <summary>
        /// Title of given class represented by current object instance
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Shortname of school given class from instance belongs to.
        /// </summary>
        public string School { get; set; }

        /// <summary>
        /// Long school name of school given class from instance belongs to.
        /// </summary>
        public string SchoolLong { get; set; }


        /// <summary>
        /// Security group of given class represented by instance.
        /// </summary>
        public string SecurityGroup { get; set; }

        /// <summary>
        /// Firewall group of given class represented by instance.
        /// </summary>
        public string FirewallGroup { get; set; }

        /// <summary>
        /// Firewall description of given class represented by instance.
        /// </summary>
        public string FirewallDescription { get; set; }

        /// <summary>
        /// Firewall categories of given class represented by instance.
        /// </summary>
        public List<string> FirewallCategories { get; set; }

        /// <summary>
        /// Fileshare of given class represented by instance.
        /// </summary>
        public DtoFileshare Fileshare { get; set; }


        /// <summary>
        /// FileshareSecurity
        ///  |-> whether you set Deny, Deny added, or Allow obvoTix at login servers
        /// </summary>
        public string FileshareSecurity { get; set; }

        /// <summary>
        /// Whether or not internet is blocked for given class represented by instance.
        /// </summary>
        public bool IsInternetLocked { get; set; }

        /// <summary>
        /// MySite of given school represented by this instance.
        /// </summary>
        public string MySite { get; set; }

        /// <summary>
        /// SchoolYear (for instance '2011-2012') which represents the currently active school 
        /// year determined by the servers date.
        /// </summary>
        public string SchoolYear { get; internal set; }

        /// <summary>
        /// Students belonging to given class, represented by instance.
        /// </summary>
        public List<DtoStudent> Students { get; set; }

        #endregion public members        
    }
}
