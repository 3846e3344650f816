using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace obvoTix.Administration.CleanUp.Models
{
    /// <summary>
    /// A check box node of the class deletion tree: the root, then the school years, their schools,
    /// the schools' classes and the classes' pupils (by username).
    /// </summary>
    public class TreeViewModel : INotifyPropertyChanged
    {
        private bool? isChecked = false;

        public TreeViewModel(string name, ClassType classType, TreeViewModel parent)
        {
            Name = name;
            ClassType = classType;
            Parent = parent;
            Children = new List<TreeViewModel>();
        }

        public string Name { get; }
        public ClassType ClassType { get; }
        public TreeViewModel Parent { get; }
        public List<TreeViewModel> Children { get; }
        public bool HasChildren => Children.Count > 0;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static Task<IEnumerable<TreeViewModel>> SetTree(string name, ObservableCollection<ListViewSchoolYear> schoolYears)
        {
            return Task.Run(() =>
            {
                var root = new TreeViewModel(name, ClassType.School, null);
                foreach (ListViewSchoolYear schoolYear in schoolYears)
                {
                    var year = new TreeViewModel(schoolYear.SchoolClassYear, ClassType.School, root);
                    root.Children.Add(year);
                    foreach (var school in schoolYear.Children.GroupBy(c => c.School))
                    {
                        var schoolNode = new TreeViewModel(school.Key, ClassType.School, year);
                        year.Children.Add(schoolNode);
                        foreach (var schoolClass in school)
                        {
                            var classNode = new TreeViewModel(schoolClass.Title, ClassType.Class, schoolNode);
                            schoolNode.Children.Add(classNode);
                            classNode.Children.AddRange((schoolClass.Students ?? new List<Shared.Models.DtoStudent>()).Select(s => new TreeViewModel(s.Username, ClassType.Student, classNode)));
                        }
                    }
                }
                return (IEnumerable<TreeViewModel>)new[] { root };
            });
        }
    }
}
