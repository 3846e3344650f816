using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ordnernamenbereinigung_2._0;
using Xunit;

namespace Tests
{
    // Runs with the test command's working folder: D:\ is the folder D: under $WINDRIVES.
    public class OrdnernamenBereinigungTests : IDisposable
    {
        const string Project = @"D:\MLData\Tausch\_Projekte\TestProjekt";
        static readonly string Long = Project + string.Concat(Enumerable.Range(1, 5).Select(i => @"\Ein_ziemlich_langer_Ordnername_Nummer_" + i));

        public OrdnernamenBereinigungTests()
        {
            Directory.CreateDirectory(Long + @"\Zu_lang_" + new string('x', 40));
            File.WriteAllText(Long + @"\Zu_lang_" + new string('x', 40) + @"\Notizen.txt", "Notizen");
        }

        public void Dispose()
        {
            Directory.Delete(Project, true);
        }

        static TreeNode ScanAndShow()
        {
            Scan.scan(@"D:\MLData");
            TreeNode top = Scan.read();
            top.Remove();
            new TreeView().Nodes.Add(top);
            return top;
        }

        static TreeNode Find(TreeNode node, string text) =>
            node.Text == text ? node : node.Nodes.Cast<TreeNode>().Select(n => Find(n, text)).FirstOrDefault(n => n != null);

        [Fact]
        public void J002_1_scan_shows_the_too_long_path_in_red_under_the_share_structure()
        {
            TreeNode top = ScanAndShow();

            Assert.Equal("D:", top.Text);
            Assert.Equal(Color.Red, Find(top, "Zu_lang_" + new string('x', 40)).ForeColor);
            Assert.Equal(Color.DimGray, Find(top, "TestProjekt").ForeColor);
            Assert.Equal(Color.Gray, Find(top, "_Projekte").ForeColor);
        }

        [Fact]
        public void J002_2_delete_removes_the_entry_and_only_content_levels_may_be_deleted()
        {
            TreeNode top = ScanAndShow();
            TreeNode entry = Find(top, "Zu_lang_" + new string('x', 40));
            Assert.True(MainForm.canMove(entry));
            Assert.False(MainForm.canMove(Find(top, "TestProjekt")));
            Assert.False(MainForm.canMove(Find(top, "_Projekte")));

            Robocopy.delete(entry.Parent.FullPath, entry.Text, true);
            Scan.removeFromLog(entry.FullPath);

            Assert.False(Directory.Exists(entry.FullPath));
            Assert.Null(Scan.read());
        }

        [Fact]
        public void J002_3_archive_moves_a_file_into_the_prefix_folder()
        {
            string folder = Long + @"\Zu_lang_" + new string('x', 40);
            Robocopy.moveToTooLong(folder, "Notizen.txt", "Test-Archiv", false);

            Assert.False(File.Exists(folder + @"\Notizen.txt"));
            Assert.Equal("Notizen", File.ReadAllText(@"D:\ZuLang\Test-Archiv\Notizen.txt"));
            Directory.Delete(@"D:\ZuLang\Test-Archiv", true);
        }

        [Fact]
        public void J002_4_move_one_level_up_shortens_the_path_and_a_structure_folder_can_only_be_emptied()
        {
            TreeNode top = ScanAndShow();
            TreeNode project = Find(top, "TestProjekt");
            Assert.True(MainForm.canEmpty(project));

            string name = "Zu_lang_" + new string('x', 40);
            Robocopy.moveOneLevelUp(Long, name, true);
            string parent = Long.Substring(0, Long.LastIndexOf('\\'));
            Assert.Equal("Notizen", File.ReadAllText(parent + @"\" + name + @"\Notizen.txt"));
            Assert.False(Directory.Exists(Long + @"\" + name));

            Robocopy.cleanFolder(Project);
            Assert.True(Directory.Exists(Project));
            Assert.Empty(Directory.GetFileSystemEntries(Project));
        }
    }
}
