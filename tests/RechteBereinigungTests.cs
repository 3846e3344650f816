using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Windows.Forms;
using Rechte_Bereinigung;
using Xunit;

namespace Tests
{
    public class RechteBereinigungTests
    {
        // Builds D:\MLData\<parts...> as the form's tree does: Name = full path, Text = folder name.
        static TreeNode Node(params string[] parts)
        {
            var node = new TreeNode("D:\\MLData") { Name = "D:\\MLData" };
            foreach (var part in parts)
            {
                var child = new TreeNode(part) { Name = node.Name + "\\" + part };
                node.Nodes.Add(child);
                node = child;
            }
            return node;
        }

        // A folder's explicit rule in the NTFS rights stand-in's store.
        internal static void Allow(string folder, string account)
        {
            var rights = NtfsRights.Ntfs.GetAccessControl(new DirectoryInfo(folder));
            NtfsRights.Ntfs.AddAccessRule(rights, new FileSystemAccessRule(account, FileSystemRights.Modify, AccessControlType.Allow));
            NtfsRights.Ntfs.SetAccessControl(new DirectoryInfo(folder), rights);
        }

        [Fact]
        public void J018_1_resets_the_rights_below_the_chosen_class_folder()
        {
            string pupil = @"D:\MLData\Benutzer\Schueler\RBT\5r\rb.pupil";
            Directory.CreateDirectory(pupil);
            Allow(pupil, "rb.pupil");
            Assert.NotEmpty(DirectoryServiceTests.Rights(pupil));

            const string log = @"D:\obvoTix\Logs\Rechte-Bereinigung\SetACL.txt";
            File.Delete(log);

            // The class folder chosen in the form and the button pressed: the script hands it to RightFix and SetACL.
            var form = new MainForm();
            var tree = (TreeView)form.Controls["treeView"];
            tree.SelectedNode = tree.Nodes.Find(@"D:\MLData\Benutzer\Schueler\RBT\5r", true).Single();
            typeof(MainForm).GetMethod("startButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            ServiceTests.Eventually(() => File.Exists(log) && File.ReadAllText(log).Contains("5r/rb.pupil"), 120);
            Assert.Empty(DirectoryServiceTests.Rights(pupil));
        }

        [Fact]
        public void J018_1_class_folder_sets_class_switches_and_both_filters()
        {
            var start = MainForm.scriptStartInfo(Node("Benutzer", "Schueler", "Gymnasium", "5a"));
            string args = start.Arguments;

            Assert.Equal("powershell.exe", start.FileName);
            Assert.StartsWith("-ExecutionPolicy Bypass -NoProfile -Command \"& 'D:\\Skripte\\Rechte-Bereinigung.ps1' -correctionTauschSchularten $false", args);

            Assert.Contains(" -correctionBenutzerSchuelerSchulartKlasse $true", args);
            Assert.Contains(" -correctionBenutzerSchuelerSchulartKlassenSchueler $true", args);
            Assert.Contains(" -correctionBenutzerSchuelerSchulart $false", args);
            Assert.Contains(" -correctionTauschSchularten $false", args);
            Assert.EndsWith(" -filterSchulart 'Gymnasium' -filterKlasse '5a'\"", args);
        }

        [Fact]
        public void J018_1_projects_folder_is_not_taken_for_a_school_type_and_quotes_are_doubled()
        {
            string projects = ScriptParameters.scriptParametersForNode(Node("Tausch", "_Projekte"));
            Assert.Contains(" -correctionTauschProjekte $true", projects);
            Assert.Contains(" -correctionTauschSchularten $false", projects);
            Assert.EndsWith(" -filterSchulart 'empty' -filterKlasse 'empty'", projects);

            string schoolType = ScriptParameters.scriptParametersForNode(Node("Tausch", "Real'schule"));
            Assert.Contains(" -correctionTauschSchularten $true", schoolType);
            Assert.Contains(" -filterSchulart 'Real''schule'", schoolType);
        }

        [Fact]
        public void J018_1_a_selection_without_a_branch_throws()
        {
            Assert.Throws<Exception>(() => ScriptParameters.scriptParametersForNode(Node("Benutzer", "Lehrer")));
            Assert.Throws<Exception>(() => ScriptParameters.scriptParametersForNode(Node("Tausch", "Gymnasium", "Lehrer")));
        }
    }
}
