using System;
using System.IO;
using System.Windows.Forms;

namespace Ordnernamenbereinigung_2._0 {
    public partial class MainForm : Form {
        private const string startPath = @"D:\MLData";

        public MainForm() {
            InitializeComponent();
            prefixTextBox.Text = DateTime.Now.ToString("yyyy-MM-dd");
            loadTree();
        }

        private void loadTree() {
            treeView.SelectedNode = null;
            treeView.Nodes.Clear();
            TreeNode top = Scan.read();
            if (top != null) {
                // read() builds the tree under an unnamed root; the top node "D:" moves into the view.
                top.Remove();
                treeView.Nodes.Add(top);
                top.ExpandAll();
            }
            showActions();
        }

        /// <summary>
        /// Level and path as Scan gives them to its rules: the unnamed root of read() makes every
        /// level one deeper than in the view, and each path ends with a backslash.
        /// </summary>
        internal static bool canMove(TreeNode node) {
            return node != null && Scan.isSupported(node.Level + 1, node.FullPath + @"\");
        }

        /// <summary>
        /// At the secondary-action level the folder belongs to the share's structure and stays:
        /// it can only be emptied.
        /// </summary>
        internal static bool canEmpty(TreeNode node) {
            return node != null && (canMove(node) || Scan.hasSecondaryAction(node.Level + 1, node.FullPath + @"\"))
                && Directory.Exists(node.FullPath);
        }

        private void showActions() {
            TreeNode node = treeView.SelectedNode;
            deleteButton.Enabled = canMove(node);
            archiveButton.Enabled = canMove(node) && prefixTextBox.Text.Trim() != "";
            upButton.Enabled = canMove(node);
            emptyButton.Enabled = canEmpty(node);
        }

        private void act(Action<string, string, bool> action) {
            TreeNode node = treeView.SelectedNode;
            Cursor = Cursors.WaitCursor;
            action(node.Parent.FullPath, node.Text, Directory.Exists(node.FullPath));
            Scan.removeFromLog(node.FullPath);
            Cursor = Cursors.Default;
            loadTree();
        }

        private void scanButton_Click(object sender, EventArgs e) {
            Cursor = Cursors.WaitCursor;
            Scan.scan(startPath);
            Cursor = Cursors.Default;
            loadTree();
        }

        private void deleteButton_Click(object sender, EventArgs e) {
            act(Robocopy.delete);
        }

        private void archiveButton_Click(object sender, EventArgs e) {
            string prefix = prefixTextBox.Text.Trim();
            act((upper, name, isFolder) => Robocopy.moveToTooLong(upper, name, prefix, isFolder));
        }

        private void upButton_Click(object sender, EventArgs e) {
            act(Robocopy.moveOneLevelUp);
        }

        private void emptyButton_Click(object sender, EventArgs e) {
            act((upper, name, isFolder) => Robocopy.cleanFolder(upper + @"\" + name));
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e) {
            showActions();
        }

        private void prefixTextBox_TextChanged(object sender, EventArgs e) {
            showActions();
        }
    }
}
