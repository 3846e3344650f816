/*
 * Lets the user tick school-year, class and student nodes in a tree and sends a delete request for
 * each ticked node through the service connector. The constructor reads the current school year
 * and starts LoadListBoxData, which builds one ListViewSchoolYear per school year with its classes
 * as children and hands them to TreeViewModel.SetTree to fill classesTree. When the delete button
 * is clicked, GetSelectedCheckBoxes walks that tree and ProcessSelectedItems issues the deletions
 * while updating the progress bar and label.
 */
using obvoTix.Administration.CleanUp.Communication;
using obvoTix.Administration.CleanUp.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace obvoTix.Administration.CleanUp
{
    /// <summary>
    /// Interaktionslogik für DeleteClassesWindow.xaml
    /// </summary>
    public partial class DeleteClassesWindow : Window
    {
        private ObservableCollection<ListViewSchoolYear> OC { get; set; }
        private ObservableCollection<Shared.Models.DtoSchoolClass> ChildOC { get; set; }

        private string DeleteMethod = "";
        /// <summary>
        /// Compared with each loaded school year so that the current one can be marked in the tree.
        /// </summary>
        internal string CurrentSchoolYear = "";
        private List<FolderCleanup> DataList = new List<FolderCleanup>();

        public DeleteClassesWindow()
        {
            InitializeComponent();
            CurrentSchoolYear = DirectoryService.GetSchoolYear();
            // The load is started but not awaited, so the constructor returns before the tree is
            // filled; LoadListBoxData hides LoadingProgress once it finishes.
            LoadListBoxData();
        }
       
        private async System.Threading.Tasks.Task LoadListBoxData()
        {
            var directoryService = new DirectoryService();
            var treeData = await directoryService.GetSchoolClassesInSchoolYearAsync();
            OC = new ObservableCollection<ListViewSchoolYear>();

            foreach (var tree in treeData)
            {
                // A new collection per school year gives each year its own class list; after the
                // loop the field holds only the last year's classes.
                ChildOC = new ObservableCollection<Shared.Models.DtoSchoolClass>();
                var item = new ListViewSchoolYear();
                item.SchoolClassYear = tree.SchoolYear;
                // The displayed label gets the current-year suffix, so later code that compares
                // this text with a plain school year no longer matches it.
                if (item.SchoolClassYear == CurrentSchoolYear) item.SchoolClassYear = item.SchoolClassYear + " (aktuelles Schuljahr!)";

                foreach (var classItem in tree.SchoolClasses)
                {
                    ChildOC.Add(classItem);
                }
                item.Children = ChildOC;
                OC.Add(item);
            }
            
            classesTree.ItemsSource = await TreeViewModel.SetTree("Schule", OC);
            LoadingProgress.Visibility = Visibility.Hidden;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {   
            LoadingProgress.Visibility = Visibility.Visible;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private List<TreeViewModel> GetSelectedCheckBoxes()
        {
            var selectedChecksList = new List<TreeViewModel>();
            // Assumes the tree has a single root at index 0, the node created by SetTree, and
            // walks three levels below it.
            var root = (TreeViewModel)classesTree.Items[0];
            
            // Schools
            foreach (var tree in root.Children)
            {
                // Dates
                foreach (var treeDate in tree.Children)
                {
                    // Classes
                    foreach (var treeClass in treeDate.Children)
                    {
                        // Students
                        if (treeClass.HasChildren) { selectedChecksList.AddRange(treeClass.Children.Where(i => i.IsChecked == true)); }
                        // Checked students are added before their checked class, and checked
                        // classes before their checked date node; root-level children themselves
                        // are never collected.
                        if (treeClass.IsChecked == true) selectedChecksList.Add(treeClass);
                    }
                    if (treeDate.IsChecked == true)selectedChecksList.Add(treeDate);
                }
            }
            return selectedChecksList;
        }

        private async void DeleteClasses_Click(object sender, RoutedEventArgs e)
        {
            var cts = new CancellationTokenSource();
            var selectedBoxes = GetSelectedCheckBoxes();            
            if(selectedBoxes.Count > 0)
            {
                await ProcessSelectedItems(selectedBoxes, cts);
            } else
            {
                MessageBox.Show("Es wurden keine Elemente ausgewählt. Bitte wählen Sie Schulen, Klassen und/oder Schüler aus, die Sie Löschen möchten");
            }
        }

        private async System.Threading.Tasks.Task ProcessSelectedItems(List<TreeViewModel> items, CancellationTokenSource cts)
        {
            var connector = new Shared.Communication.ServiceConnector();
            
            DeleteProgressBar.Value = 0;
            DeleteProgress.Visibility = Visibility.Visible;
            int x = 0;
            // Items are processed in descending ClassType value, so which kind of node is deleted
            // first depends on that enum's numbering rather than on the tree order.
            var sortedItems = items.OrderByDescending(i => i.ClassType);
            foreach (TreeViewModel selectedBox in sortedItems)
            {
                // Progress is the share already processed, e.g. with 4 items the bar shows 0, 25,
                // 50 and 75 before each step and is set to 100 after the loop.
                double perc = ((double)x / (double)items.Count) * 100;
                DeleteProgressBar.Value = perc;

                if (selectedBox.ClassType == ClassType.School)
                {
                    DeleteLabel.Content = "Lösche Daten von Schule " + selectedBox.Name + "...";
                    // Delete School
                    connector.DeleteSchool(selectedBox.Name);
                } else if (selectedBox.ClassType == ClassType.Class)
                {
                    // Delete School Class
                    DeleteLabel.Content = "Lösche Daten von Klasse " + selectedBox.Name + "...";
                    // A class is identified by its own name together with its parent node's name.
                    connector.DeleteSchoolClass(selectedBox.Name, selectedBox.Parent.Name);
                } else if (selectedBox.ClassType == ClassType.Student)
                {
                    // Delete Students
                    DeleteLabel.Content = "Lösche Schüler " + selectedBox.Name + "...";
                    connector.DeleteUser<Shared.Models.DtoStudent>(selectedBox.Name);
                }

                x++;
            }
            DeleteProgressBar.Value = 100;
            DeleteLabel.Content = "Vorgang wurde erfolgreich abgeschlossen! Bitte schließen Sie das Fenster...";
        }

        public static string GetSchoolYearFromString(string Text)
        {
            // Matches a run of digits followed by an underscore, either at the start of the text
            // or right after a backslash; only the first match is used.
            Regex oRegEx = new Regex(@"(^\d*_|\\\d*_)");
            Match oMatch = oRegEx.Match(Text);
            if (oMatch.Success)
            {
                // Removes the underscore and backslash, e.g. "12_abc" gives "12" and "dir\34_x"
                // gives "34"; because \d* also allows zero digits, "_abc" matches and yields "".
                return oMatch.Value.Replace("_", "").Replace(@"\", "");
            }
            else
            {
                return "";
            }
        }
    }
}
