/*
 * Lets the user move folder entries of one cleanup category from a left list to a right list and
 * then clean up or delete each moved entry. The constructor stores the lower-cased method text,
 * and Window_Loaded awaits LoadListBoxData, which picks the folder list for that method, then
 * binds and groups it. AddButton_Click and RemoveButton_Click keep DataList, CleanupList and
 * RightListBox in step and rebind the left list through ApplyDataBinding. DeleteItems_Click walks
 * CleanupList and calls DirectoryService for each entry.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Linq;
using obvoTix.Administration.CleanUp.Communication;

namespace obvoTix.Administration.CleanUp
{
    /// <summary>
    /// Interaktionslogik für DeleteDirectoryWindow.xaml
    /// </summary>
    public partial class DeleteDirectoryWindow : Window
    {
        private string DeleteMethod = "";
        private List<FolderCleanup> DataList = new List<FolderCleanup>();
        /// <summary>
        /// Holds exactly the entries shown in RightListBox; this list, not the list box, drives the
        /// delete run.
        /// </summary>
        private List<FolderCleanup> CleanupList = new List<FolderCleanup>();

        public DeleteDirectoryWindow(string Method)
        {
            InitializeComponent();
            // Lower-casing lets the switch labels below match regardless of the caller's
            // capitalisation.
            DeleteMethod = Method.ToLower();
            LoadingProgress.Visibility = Visibility.Visible;
        }

        private async System.Threading.Tasks.Task LoadListBoxData()
        {
            var directoryService = new DirectoryService();
            // Each known method text selects the key passed to GetFolderPathsAsync; any other text
            // leaves an empty list, so the window shows nothing to clean.
            switch (DeleteMethod)
            {
                case "schülerverzeichnisse bereinigen":
                    DataList = await directoryService.GetFolderPathsAsync("AllStudents");
                    break;
                case "lehrerverzeichnisse bereinigen":
                    DataList = await directoryService.GetFolderPathsAsync("AllTeachers");
                    break;
                case "klassenarbeiten bereinigen":
                    DataList = await directoryService.GetFolderPathsAsync("DeleteExams");
                    break;
                case "klassen bereinigen":
                    DataList = await directoryService.GetFolderPathsAsync("DeleteClasses");
                    break;
                case "projekte bereinigen":
                    DataList = await directoryService.GetFolderPathsAsync("DeleteProjects");
                    break;
                default:
                    DataList = new List<FolderCleanup>();
                    break;

            }
            LoadingProgress.Visibility = Visibility.Hidden;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {   
            await LoadListBoxData();
            LeftListBox.ItemsSource = DataList;

            // The service result may be null, in which case no grouping is set up.
            if (DataList != null)
            {
                var view = (CollectionView)CollectionViewSource.GetDefaultView(LeftListBox.ItemsSource);
                PropertyGroupDescription groupDescription = null;
                // Student folders are grouped by class, class and teacher folders by school; the
                // remaining methods show an ungrouped list.
                switch (DeleteMethod)
                {
                    case "schülerverzeichnisse bereinigen":
                        groupDescription = new PropertyGroupDescription("SchoolClass");
                        break;
                    case "klassen bereinigen":
                    case "lehrerverzeichnisse bereinigen":
                        groupDescription = new PropertyGroupDescription("School");
                        break;
                }
                if (groupDescription != null) view.GroupDescriptions.Add(groupDescription);
            }
        }

        private void LeftListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Any press of the A key while the left list has focus selects every entry.
            if(e.Key == Key.A)
            {
                LeftListBox.SelectAll();
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Add items to right list box
            if (LeftListBox.SelectedItems.Count > 0)
            {
                foreach (FolderCleanup item in LeftListBox.SelectedItems)
                {
                    // The right list box is filled through Items directly, while the left one is
                    // bound to DataList, so both need separate updates.
                    RightListBox.Items.Add(item);
                    CleanupList.Add(item);
                    if (DataList != null) { 
                        DataList.Remove(item); 
                    }
                }
            }
            ApplyDataBinding();
        }

        private void ApplyDataBinding()
        {
            // DataList is a plain List, which sends no change notifications, so the source is
            // detached and reattached and the view refreshed to show added or removed entries.
            LeftListBox.ItemsSource = null;
            LeftListBox.ItemsSource = DataList;
            LeftListBox.Items.Refresh();
            CollectionView collectView = (CollectionView)CollectionViewSource.GetDefaultView(LeftListBox.ItemsSource);
            collectView.Refresh();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Remove item from right list box
            var items = new List<FolderCleanup>();
            if (RightListBox.SelectedItems.Count > 0)
            {
                // The selection is copied first because removing entries from RightListBox.Items
                // changes SelectedItems during the loop.
                items = RightListBox.SelectedItems.OfType<FolderCleanup>().ToList();

                foreach(FolderCleanup item in items)
                {
                    RightListBox.Items.Remove(item);
                    CleanupList.Remove(item);
                    if (DataList != null) { 
                        // Returned entries are appended to the end of DataList rather than
                        // restored to their earlier position.
                        DataList.Add(item); 
                    }
                }
            }
            ApplyDataBinding();
        }

        private async void DeleteItems_Click(object sender, RoutedEventArgs e)
        {
            var directoryService = new DirectoryService();
            var cts = new CancellationTokenSource();
            int x = 0;

            // Bereinigung verwaister Elemente
            if (CleanupList.Exists(c => c.User == "Verwaist!"))
            {
                var msgResult = MessageBox.Show("Sie möchten verwaiste Elemente bereinigen. Verwaiste Elemente werden beim Bereinigen komplett gelöscht. Sind sie sicher, dass Sie fortfahren möchten?", "Verwaiste Elemente bereinigen", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (msgResult == MessageBoxResult.No) return;
            }

            DeleteProgressBar.Value = 0;
            DeleteProgress.Visibility = Visibility.Visible;
            foreach (FolderCleanup item in CleanupList)
            {
                // Same progress scheme as the class window: with 5 entries the bar shows 0, 20,
                // 40, 60 and 80 before each step and then 100.
                double perc = ((double)x / (double)CleanupList.Count) * 100;
                DeleteProgressBar.Value = perc;
                DeleteLabel.Content = "Bereinige Daten von " + item.User + " (" + item.SchoolClass + ")";

                if(item.User == "Verwaist!")
                {
                    // Orphaned entries have their folder paths deleted, while all others go
                    // through the cleanup call; both are awaited one at a time, in list order.
                    await directoryService.DeleteFolderPathsAsync(item.Path, cts.Token);
                } else
                {
                    await directoryService.CleanupFolderPathsAsync(item.Path, cts.Token);
                }
            
                x++;
            }
            DeleteProgressBar.Value = 100;
            DeleteLabel.Content = "Vorgang erfolgreich abgeschlossen!";
            // The close button is enabled only after every entry has been processed.
            closeButton.IsEnabled = true;
        }

        private void cancelButton_Click (object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
