using System.Collections.ObjectModel;
using obvoTix.Shared.Models;

namespace obvoTix.Administration.CleanUp.Models
{
    /// <summary>
    /// A school year and its classes, as the class deletion window lists them.
    /// </summary>
    public class ListViewSchoolYear
    {
        public string SchoolClassYear { get; set; }
        public ObservableCollection<DtoSchoolClass> Children { get; set; }
    }
}
