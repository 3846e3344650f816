using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.SharePoint.Client;
using obvoTix.Administration.CleanUp.Communication;

namespace obvoTix.Administration.CleanUp
{
    /// <summary>
    /// Shows the orphaned items of one group of the scan (the list box item's name) and deletes them;
    /// the dialog result is true once they were deleted.
    /// </summary>
    public partial class DeleteOrphanedWindow : Window
    {
        private readonly string group;
        private readonly List<string> items = new List<string>();
        private readonly List<ListItem> users = new List<ListItem>();

        public DeleteOrphanedWindow(string group, List<string> items)
        {
            InitializeComponent();
            this.group = group;
            this.items = items;
            ItemsList.ItemsSource = items;
        }

        public DeleteOrphanedWindow(string group, List<ListItem> users)
        {
            InitializeComponent();
            this.group = group;
            this.users = users;
            ItemsList.ItemsSource = users.Select(u => u["Benutzername"] ?? u["Title"]).ToList();
        }

        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var directoryService = new DirectoryService();
            var ct = new CancellationTokenSource().Token;
            DeleteButton.IsEnabled = false;
            try
            {
                foreach (ListItem user in users)
                    await directoryService.DeleteUserItemAsync(user, ct);
                foreach (string item in items)
                {
                    DeleteLabel.Content = "Lösche " + item + "...";
                    switch (group)
                    {
                        case "cleanorphanedstudentdirectories":
                            await directoryService.DeleteFolderPathsAsync(item, ct);
                            break;
                        case "cleanorphanedfirewallfiles":
                            await directoryService.DeleteFileAsync(item, ct);
                            break;
                        case "cleanorphanedmysites":
                        case "cleanorphanedworkspaces":
                            await directoryService.DeleteSiteCollectionAsync(item, ct);
                            break;
                    }
                }
                DirectoryService.WriteLog("Bereinigung", "LÖSCHEN", (items.Count + users.Count) + " verwaiste Elemente gelöscht (" + group + ")", LogLevels.Information, LogTypes.Filesystem);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                DeleteLabel.Content = $"Fehler: {ex.Message}";
                DirectoryService.WriteLog("Bereinigung", "LÖSCHEN", ex.Message, LogLevels.Error, LogTypes.Filesystem);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
