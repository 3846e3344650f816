using System.Collections.Generic;

namespace obvoTix.Service.Models
{
    /// <summary>
    /// Classes of one school; the list starts empty.
    /// </summary>
    public class SchoolGroup
    {
        public SchoolGroup() { SchoolClasses = new List<SchoolClass>(); }
        public string School { get; set; }
        public List<SchoolClass> SchoolClasses { get; set; }
    }
}
