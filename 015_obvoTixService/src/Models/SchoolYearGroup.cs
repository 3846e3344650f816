using System.Collections.Generic;

namespace obvoTix.Service.Models
{
    /// <summary>
    /// Classes of one school year; the list starts empty.
    /// </summary>
    public class SchoolYearGroup
    {
        public SchoolYearGroup() { SchoolClasses = new List<SchoolClass>(); }
        public string SchoolYear { get; set; }
        public List<SchoolClass> SchoolClasses { get; set; }
    }
}
