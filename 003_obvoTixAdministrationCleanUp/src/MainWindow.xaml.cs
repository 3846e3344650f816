/*
 * Finds leftover data by comparing several sources and lets an administrator delete it. It
 * compares directory user lists, SharePoint user lists, class and project lists, SharePoint site
 * collections and firewall entries, and flags anything that has no matching owner. The constructor
 * checks authorization and system status first. The start button then runs an asynchronous scan
 * that refills five orphan collections and shows their counts on list entries. Clicking an entry
 * passes the matching collection to a deletion dialog, so those collections only hold meaningful
 * data after a scan has finished. Other buttons start background synchronisations or launch
 * external cleanup tools, and a confirmed deletion reruns the scan to refresh the counts.
 */
using System; 
using System.IO; 
using System.Windows; 
using System.Windows.Controls; 
using Microsoft.Win32; 
using System.Collections.Generic; 
using System.Threading.Tasks;
using obvoTix.Shared; 
using obvoTix.Administration.CleanUp.Communication; 
using System.Threading; 
using Microsoft.SharePoint.Client; 
using System.Windows.Media; 
using obvoTix.Shared.Models;
using obvoTix.Administration.CleanUp.Models;
using System.Linq; 
using System.Diagnostics; 
using Newtonsoft.Json; 
using System.Security.Principal; 
using System.IO.Compression; 
using System.Collections; 

namespace obvoTix.Administration.CleanUp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Captured once when the type is initialised and lower-cased; it appears in the start,
        /// denied-start and exit log lines.
        /// </summary>
        private static string user = WindowsIdentity.GetCurrent().Name.ToLower();
        /// <summary>
        /// Created anew for each scan in StartCleanup_Click and stays null until the first scan,
        /// which the cancel button relies on to decide whether to exit the application.
        /// </summary>
        private CancellationTokenSource cts = null;
        /// <summary>
        /// Filled by the scan and read by DeleteOrphanedWindow_Click; cleared at the start of every
        /// scan.
        /// </summary>
        private List<string> OrphanedWorkspaces = new List<string>();
        private List<string> OrphanedMySites = new List<string>();
        /// <summary>
        /// Replaced wholesale by the firewall query result during the scan, so the Clear at scan
        /// start only matters if that query fails.
        /// </summary>
        private List<string> firewallFiles = new List<string>();
        private List<ListItem> OrphanedUsers = new List<ListItem>();
        /// <summary>
        /// Not cleared at scan start because the scan reassigns it from the "OrphanedStudents"
        /// query before extending it.
        /// </summary>
        private List<FolderCleanup> OrphanedDirectories = new List<FolderCleanup>();

        public MainWindow()
        {
            this.InitializeComponent();
            // The handler is static, so it can only use the static user field; it writes the
            // matching "ended" log line when the process exits.
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);

            try
            {
                // Start. Let's Go!
                if (!DirectoryService.IsAuthenticated())
                {
                    DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", "---- Bereinigungs-Tool wurde versucht vom Benutzer " + user + " am Computer " + Environment.MachineName + " gestartet zu werden! ----", LogLevels.Warning, LogTypes.Filesystem);
                    MessageBox.Show("Sie sind leider nicht autorisiert diese Anwendung auszuführen!", "Anmeldung", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Application.Current.Shutdown();
                }
                else
                {
                    DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", "---- Bereinigungs-Tool wurde vom Benutzer " + user + " am Computer " + Environment.MachineName + " gestartet! ----", LogLevels.Information, LogTypes.Filesystem);
                    List<SystemStatus> systemStatusList = new List<SystemStatus>();
                    systemStatusList = DirectoryService.GetSystemStatus();
                    // Any system reporting IsOnline false blocks scanning: its name is listed in
                    // red and the start button is disabled, while the other buttons stay usable.
                    IEnumerable<SystemStatus> OfflineSystems = systemStatusList.Where(s => !s.IsOnline);
                    if (OfflineSystems != null && OfflineSystems.ToList().Count > 0)
                    {
                        // The label is cleared first and then one line is appended per offline
                        // system, e.g. two offline systems give two "… ist offline!" lines.
                        ProgessStatus.Content = "";
                        foreach (var item in OfflineSystems)
                        {
                            ProgessStatus.Content += $"{item.System} ist offline!\n";
                            ProgessStatus.Foreground = Brushes.Red;
                        }
                        StartCleanup.IsEnabled = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while logging or reading the status is treated as the whole
                // backend being unreachable, so the entire grid is disabled rather than just the
                // start button.
                ProgessStatus.Content = $"obvoTix ist offline!\n";
                ProgessStatus.Content += $"Bitte prüfen Sie den DirectoryService!";
                ProgessStatus.Foreground = Brushes.Red;
                MainGrid.IsEnabled = false;
            }
        }

        /// <summary>
        /// Only logs; it cannot touch the UI because it is static and runs during process exit.
        /// </summary>
        private static void OnProcessExit(object sender, EventArgs e)
        {
            DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", "---- Bereinigungs-Tool wurde vom Benutzer " + user + " am Computer " + Environment.MachineName + " beendet! ----", LogLevels.Information, LogTypes.Filesystem);
        }

        private void StartCleanup_Click(object sender, RoutedEventArgs e)
        {
            CleanupProgress.IsIndeterminate = true;
            CleanupProgress.Visibility = Visibility.Visible;
            CleanupProgress.Value = 0;
            // Resets the status colour to grey in case the constructor or a previous run left it
            // red.
            ProgessStatus.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#666666");
            ProgessStatus.Content = "Scan läuft...";
            StartCleanup.IsEnabled = false;
            // Forces the dispatcher to process pending work so the indeterminate bar and "Scan
            // läuft..." text are rendered before the scan begins.
            DoEvents();

            cts = new CancellationTokenSource();
            // The returned task is not awaited. The handler returns at the scan's first await,
            // continuations resume on the UI thread so the scan may update controls directly, and
            // the scan catches its own exceptions.
            CleanupOrphanedItemsAsync(cts.Token);
        }

        #region CleanupOrphanedItems
        /// <summary>
        /// Always returns true; the outcome (success, cancellation or error) is reported only
        /// through StatusLabel and the log. The token reaches every fetch except the system-account
        /// and folder-path queries.
        /// </summary>
        private async Task<bool> CleanupOrphanedItemsAsync(CancellationToken ct)
        {

            try
            {
                // Create new DirectoryService-Object
                var directoryService = new DirectoryService();

                // create and empy/fill necessary Lists
                List<string> StatusBoxItems = new List<string>();
                // Clears results from a previous scan so counts do not accumulate across reruns.
                OrphanedWorkspaces.Clear();
                firewallFiles.Clear();
                OrphanedUsers.Clear();
                OrphanedMySites.Clear();

                DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", "--- Neuer Bereinigungsprozess gestartet ---", LogLevels.Information, LogTypes.Filesystem);
                CleanupProgress.Value = 0;
                CleanupProgress.IsIndeterminate = true;

                // Every entry is reset to its plain caption and disabled so stale counts cannot be
                // clicked while the scan runs; each is re-enabled only if its new count is
                // non-zero.
                CleanOrphanedStudentDirectories.Content = $"Verwaiste Verzeichnisse von Schülern";
                CleanOrphanedStudentDirectories.IsEnabled = false;

                CleanOrphanedWorkspaces.Content = $"Verwaiste Arbeitsbereiche (Klassen- & Projekt-MySites)";
                CleanOrphanedWorkspaces.IsEnabled = false;

                CleanOrphanedMySites.Content = $"Verwaiste MySites von Schülern & Lehrern";
                CleanOrphanedMySites.IsEnabled = false;

                CleanOrphanedUsers.Content = $"Verwaiste Schüler & Lehrer in der Schulkonsole";
                CleanOrphanedUsers.IsEnabled = false;

                CleanOrphanedFirewallFiles.Content = $"Verwaiste Elemente der Octogate Firewall";
                CleanOrphanedFirewallFiles.IsEnabled = false;

                // System accounts are excluded later when SharePoint users are checked for
                // orphans.
                var SystemAccounts = await directoryService.GetSystemAccountsAsync();
                DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", SystemAccounts.Count.ToString() + " Systemkonten den Einstellungen geladen!", LogLevels.Information, LogTypes.Filesystem);

                // Get Students
                CleanupProgress.Value = 5;
                ProgessStatus.Content = "Lade Schüler...";
                // Items expose Username and MySite, which the user and MySite checks below compare
                // against.
                var Students = await directoryService.GetStudentUsernamesAsync(ct);
                DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", Students.Count.ToString() + " Schüler aus dem Active Directory geladen!", LogLevels.Information, LogTypes.Filesystem);

                // Get Students from SharePoint
                CleanupProgress.Value = 14;
                var StudentsFromSharePoint = await directoryService.GetUsersFromSharePointAsync(UserType.Student, ct);
                DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", StudentsFromSharePoint.Count.ToString() + " Schüler aus SharePoint geladen!", LogLevels.Information, LogTypes.Filesystem);

                // Get Teachers
                CleanupProgress.Value = 42;
                ProgessStatus.Content = "Lade Lehrer...";
                var Teachers = await directoryService.GetTeacherUsernamesAsync(ct);
                DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", Teachers.Count.ToString() + " Lehrer aus dem Active Directory geladen!", LogLevels.Information, LogTypes.Filesystem);

                // Get Teachers from SharePoint
                CleanupProgress.Value = 28;
                var TeachersFromSharePoint = await directoryService.GetUsersFromSharePointAsync(UserType.Teacher, ct);
                DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", TeachersFromSharePoint.Count.ToString() + " Lehrer aus Active Directory geladen!", LogLevels.Information, LogTypes.Filesystem);

                // Get School classes
                CleanupProgress.Value = 56;
                ProgessStatus.Content = "Lade Schulorganisation...";
                var SchoolClasses = await directoryService.GetSchoolClassesAsync(ct);
                DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", SchoolClasses.Count.ToString() + " Klassen aus Schulkonsole geladen!", LogLevels.Information, LogTypes.Filesystem);

                // Get Projects
                CleanupProgress.Value = 70;
                var Projects = await directoryService.GetProjectsAsync(ct);
                DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", Projects.Count.ToString() + " Projekte aus Schulkonsole geladen!", LogLevels.Information, LogTypes.Filesystem);

                // Get SPSites
                CleanupProgress.Value = 70;
                var MySites = await directoryService.GetSiteCollectionsAsync("MySites", ct);
                DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", MySites.Count.ToString() + " MySites aus SharePoint geladen!", LogLevels.Information, LogTypes.Filesystem);

                // Get Workspaces
                CleanupProgress.Value = 84;
                var Workspaces = await directoryService.GetSiteCollectionsAsync("Workspaces", ct);
                DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", Workspaces.Count.ToString() + " Workspaces aus SharePoint geladen!", LogLevels.Information, LogTypes.Filesystem);


                #region Cleanup Orphaned Student Directories

                CleanupProgress.Value = 100;
                ProgessStatus.Content = "Analyse läuft...";

                DirectoryService.WriteLog("Bereinigung", "LÖSCHEN", "Analysiere verwaiste Schülerverzeichnisse...", LogLevels.Information, LogTypes.Filesystem);
                // Starts from the folders the service already reports as orphaned, then appends
                // folders from the "AllStudents" query whose User is "Verwaist!" and whose path is
                // not yet in the list. The comparison ignores case, so "\\srv\A" and "\\SRV\a"
                // count as one folder. ToList runs before AddRange, so each candidate is compared
                // only against the list as it was before this step.
                OrphanedDirectories = await directoryService.GetFolderPathsAsync("OrphanedStudents");
                //Foreach all students (maybe not neccessary, but it actually works that way). Folders are not in AD anymore. 
                OrphanedDirectories.AddRange(
                    (await directoryService.GetFolderPathsAsync("AllStudents")).Where(
                        f => f.User == "Verwaist!"
                        && OrphanedDirectories.Where(
                            od => od.Path.ToLower() == f.Path.ToLower()).Count() == 0
                        ).ToList());

                // Bold plus a count prefix marks the entry as scanned, e.g. "3 - Verwaiste
                // Verzeichnisse von Schülern".
                CleanOrphanedStudentDirectories.FontWeight = FontWeights.Bold;
                CleanOrphanedStudentDirectories.Content = $"{OrphanedDirectories.Count} - Verwaiste Verzeichnisse von Schülern";
                if (OrphanedDirectories.Count > 0)
                    CleanOrphanedStudentDirectories.IsEnabled = true;

                #endregion

                #region Cleanup Orphaned Workspaces (Classes & Projects)

                DirectoryService.WriteLog("Bereinigung", "LÖSCHEN", "Analysiere verwaiste Arbeitsbereiche...", LogLevels.Information, LogTypes.Filesystem);

                foreach (var Workspace in Workspaces)
                {
                    string WorkspaceName = Workspace.ToLower().Substring(Workspace.LastIndexOf('/') + 1, Workspace.Length - Workspace.LastIndexOf('/') - 1);
                    // The root site collection is never flagged. Any other workspace is orphaned
                    // when its name matches neither a class nor a project, using each collection's
                    // own Contains against the lower-cased name.
                    if (Workspace.ToLower() != "https://arbeitsbereiche" && !SchoolClasses.Contains(WorkspaceName) && !Projects.Contains(WorkspaceName))
                        OrphanedWorkspaces.Add(Workspace);
                }
                CleanOrphanedWorkspaces.FontWeight = FontWeights.Bold;
                CleanOrphanedWorkspaces.Content = $"{OrphanedWorkspaces.Count} - Verwaiste Arbeitsbereiche (Klassen- & Projekt-MySites)";
                if (OrphanedWorkspaces.Count > 0)
                    CleanOrphanedWorkspaces.IsEnabled = true;

                #endregion

                #region Cleanup Orphaned MySites

                DirectoryService.WriteLog("Bereinigung", "LÖSCHEN", "Analysiere verwaiste MySites...", LogLevels.Information, LogTypes.Filesystem);

                foreach (var MySite in MySites)
                {
                    if (MySite.ToLower() != "https://mysites" && Students.Where(s => s.MySite.ToLower() == MySite.ToLower()).Count() == 0
                        && Teachers.Where(t => t.MySite.ToLower() == MySite.ToLower()).Count() == 0)
                        OrphanedMySites.Add(MySite);
                }

                CleanOrphanedMySites.FontWeight = FontWeights.Bold;
                CleanOrphanedMySites.Content = $"{OrphanedMySites.Count} - Verwaiste MySites von Schülern & Lehrern";
                if (OrphanedMySites.Count > 0)
                    CleanOrphanedMySites.IsEnabled = true;

                #endregion

                #region Cleanup Orphaned Users

                DirectoryService.WriteLog("Bereinigung", "LÖSCHEN", "Analysiere verwaiste Schüler...", LogLevels.Information, LogTypes.Filesystem);
                foreach (var StudentFromSharePoint in StudentsFromSharePoint)
                {
                    // A SharePoint student with a username is orphaned when no directory student
                    // has that username in lower case and it is not a system account. Items
                    // without a username are skipped here and handled by the next statement.
                    if (StudentFromSharePoint["Benutzername"] != null && !Students.Exists(s => s.Username == StudentFromSharePoint["Benutzername"].ToString().ToLower()) && !SystemAccounts.Contains(StudentFromSharePoint["Benutzername"].ToString().ToLower()))
                        OrphanedUsers.Add(StudentFromSharePoint);
                }
                // Also flags every SharePoint student missing its network-drive or username field,
                // regardless of the directory check above.
                OrphanedUsers.AddRange(StudentsFromSharePoint.Where(t => t["Netzlaufwerk"] == null || t["Benutzername"] == null));

                DirectoryService.WriteLog("Bereinigung", "LÖSCHEN", "Analysiere verwaiste Lehrer...", LogLevels.Information, LogTypes.Filesystem);
                foreach (var TeacherFromSharePoint in TeachersFromSharePoint)
                {
                    // Same rule as for students, applied to teachers against the directory teacher
                    // list.
                    if (TeacherFromSharePoint["Benutzername"] != null && !Teachers.Exists(t => t.Username == TeacherFromSharePoint["Benutzername"].ToString().ToLower()) && !SystemAccounts.Contains(TeacherFromSharePoint["Benutzername"].ToString().ToLower()))
                        OrphanedUsers.Add(TeacherFromSharePoint);
                }
                OrphanedUsers.AddRange(TeachersFromSharePoint.Where(t => t["Netzlaufwerk"] == null || t["Benutzername"] == null));

                CleanOrphanedUsers.FontWeight = FontWeights.Bold;
                CleanOrphanedUsers.Content = $"{OrphanedUsers.Count} - Verwaiste Schüler & Lehrer in der Schulkonsole";
                if (OrphanedUsers.Count > 0)
                    CleanOrphanedUsers.IsEnabled = true;

                #endregion

                #region Cleanup Orphaned Firewall Files

                DirectoryService.WriteLog("Bereinigung", "LÖSCHEN", "Analysiere verwaiste Firewall-Dateien...", LogLevels.Information, LogTypes.Filesystem);
                // The service returns the orphaned firewall entries directly; no comparison
                // happens here.
                firewallFiles = await directoryService.GetOrphanedFirewallFilesAsync(ct);
                CleanOrphanedFirewallFiles.FontWeight = FontWeights.Bold;
                CleanOrphanedFirewallFiles.Content = $"{firewallFiles.Count} - Verwaiste Elemente der Octogate Firewall";
                if (firewallFiles.Count > 0)
                    CleanOrphanedFirewallFiles.IsEnabled = true;

                #endregion

                // Reached only when every fetch and analysis step completed without throwing.
                StatusLabel.Content = "Vorgang wurde erfolgreich abgeschlossen!";
                
            }
            catch (OperationCanceledException)
            {
                // A fetch that observes the cancelled token ends up here; entries already analysed
                // keep their counts and enabled state.
                StatusLabel.Content = "Vorgang wurde abgebrochen!";
                DirectoryService.WriteLog("Bereinigung", "LÖSCHEN", "Vorgang wurde abgebrochen!", LogLevels.Warning, LogTypes.Filesystem);
            }
            catch (Exception ex)
            {
                // Any other failure shows its message and is logged as an error; entries analysed
                // before the failure stay enabled.
                StatusLabel.Content = $"Fehler: {ex.Message}";
                DirectoryService.WriteLog("Bereinigung", "LÖSCHEN", ex.Message, LogLevels.Error, LogTypes.Filesystem);
            }
            finally
            {
                // Runs on every outcome, so the start button is always re-enabled and relabelled
                // for a rescan.
                CleanupProgress.Value = 100;
                CleanupProgress.IsIndeterminate = false;
                ProgessStatus.Content = "Scan abgeschlossen";
                StartCleanup.Content = "Scan erneut starten";
                StartCleanup.IsEnabled = true;
            }
            

            return true;
        }
        #endregion

        /// <summary>
        /// Invoke is synchronous and runs an empty delegate at Background priority, below rendering
        /// and input. It therefore returns only after higher-priority queued work, such as layout
        /// and rendering, has been processed.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(delegate { }));
        }

        #region Buttons

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Before the first scan cts is null, the call throws NullReferenceException, and the
            // application exits with code 0. The button therefore acts as "exit" until a scan has
            // been started, and as "cancel" afterwards.
            try { cts.Cancel(); } catch (NullReferenceException) { Application.Current.Shutdown(0); }
            // Re-enabled at once, even though the running scan stops only when a fetch observes
            // the cancellation.
            StartCleanup.IsEnabled = true;
        }

        private void ShowDeleteDirectoryWindow_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)e.Source;
            // The clicked button's Tag, lower-cased, chooses which folder type the modal dialog
            // works on.
            string folderType = btn.Tag.ToString();
            DeleteDirectoryWindow window = new DeleteDirectoryWindow(folderType.ToLower());
            window.ShowDialog();
        }

        private void ShowDeleteStructureWindow_Click(object sender, RoutedEventArgs e)
        {
            DeleteClassesWindow window = new DeleteClassesWindow();
            window.ShowDialog();
        }

        private void StartTeacherSync_Click(object sender, RoutedEventArgs e)
        {
            // Choosing Cancel returns before any service call; otherwise the teacher sync is
            // requested and a confirmation is shown.
            var result = MessageBox.Show($"Die Synchronisation erfordert viele System-Ressourcen. Bitte stellen Sie sicher, dass kein Schulbetrieb während der Synchronisation stattfindet, da es sonst zu erheblichen Performance-Problemen und darüberhinaus zu Fehlern kommen kann", "Warnung", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.Cancel)
                return;
            var service = new DirectoryService();
            service.SyncTeachers();
            MessageBox.Show("Die Synchronisation wurde erfolgreich gestartet und läuft im Hintergrund weiter!");
        }

        private void StartStudentSync_Click(object sender, RoutedEventArgs e)
        {

            // Same confirmation flow as the teacher sync, for students.
            var result = MessageBox.Show($"Die Synchronisation erfordert viele System-Ressourcen. Bitte stellen Sie sicher, dass kein Schulbetrieb während der Synchronisation stattfindet, da es sonst zu erheblichen Performance-Problemen und darüberhinaus zu Fehlern kommen kann", "Warnung", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.Cancel)
                return;
            var service = new DirectoryService();
            service.SyncStudents();
            MessageBox.Show("Die Synchronisation wurde erfolgreich gestartet und läuft im Hintergrund weiter!");
        }

        private void StartPermissionCleanup_Click(object sender, RoutedEventArgs e)
        {

            // Starts an external tool at a fixed path without waiting for it to finish.
            Process.Start("D:\\obvoTix\\Apps\\Rechte_Bereinigung.exe");
        }

        private void StartLongFoldernameCleanup_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("D:\\obvoTix\\Apps\\Ordnernamen_Bereinigung.exe");
        }

        private void DeleteOrphanedWindow_Click(object sender, RoutedEventArgs e)
        {
            // The clicked entry's Name chooses which scan result goes to the dialog; the case
            // labels must match the entries' names in lower case.
            var listBoxItem = ((ListBoxItem)e.Source);
            List<string> listOfItemsToDelete = new List<string>();

            switch (listBoxItem.Name.ToLower())
            {
                case "cleanorphanedworkspaces":
                    // Passes the field's own list object to the dialog, not a copy.
                    listOfItemsToDelete = OrphanedWorkspaces;
                    break;
                case "cleanorphanedfirewallfiles":
                    listOfItemsToDelete = firewallFiles;
                    break;
                case "cleanorphanedusers":
                    // Orphaned users are SharePoint list items rather than strings, so they are
                    // passed through the other dialog constructor below.
                    break;
                case "cleanorphanedmysites":
                    listOfItemsToDelete = OrphanedMySites;
                    break;
                case "cleanorphanedstudentdirectories":
                    // Only the folder paths are passed; the owner information in each
                    // FolderCleanup is dropped.
                    foreach (var item in OrphanedDirectories)
                        listOfItemsToDelete.Add(item.Path);
                    break;
                // An unrecognised name leaves the list empty, so the dialog opens with nothing to
                // delete.
                default:
                    break;
            }

            DeleteOrphanedWindow window;
            if (listBoxItem.Name.ToLower() == "cleanorphanedusers")
                window = new DeleteOrphanedWindow(listBoxItem.Name.ToLower(), OrphanedUsers);
            else
                window = new DeleteOrphanedWindow(listBoxItem.Name.ToLower(), listOfItemsToDelete);

            var dialogResult = window.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true reruns the scan to refresh
            // counts, while closing the dialog or cancelling it leaves the current results as they
            // are.
            if (dialogResult == true)
                StartCleanup_Click(sender, e);
        }
        #endregion
    }
}
