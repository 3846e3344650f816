using System;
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
