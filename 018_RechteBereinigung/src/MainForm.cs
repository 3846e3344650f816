using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Rechte_Bereinigung {
    public partial class MainForm : Form {
        private const string rootFolder = @"D:\MLData";
        private const string script = @"D:\Skripte\Rechte-Bereinigung.ps1";
        // The script's switches reach down to the class folders (level 4); deeper levels are not shown.
        private const int maxLevel = 4;

        public MainForm() {
            InitializeComponent();
            TreeNode root = new TreeNode(rootFolder) { Name = rootFolder };
            addFolders(root);
            treeView.Nodes.Add(root);
            root.Expand();
        }

        private static void addFolders(TreeNode node) {
            if (node.Level >= maxLevel) {
                return;
            }
            foreach (string folder in Directory.GetDirectories(node.Name)) {
                string name = Path.GetFileName(folder);
                TreeNode child = new TreeNode(name) { Name = node.Name + @"\" + name };
                node.Nodes.Add(child);
                addFolders(child);
            }
        }

        /// <summary>
        /// The switches are PowerShell syntax ($true, quoted strings), so the script is started as a command.
        /// </summary>
        public static ProcessStartInfo scriptStartInfo(TreeNode node) {
            string command = "& '" + script + "'" + ScriptParameters.scriptParametersForNode(node);
            return new ProcessStartInfo("powershell.exe", "-ExecutionPolicy Bypass -NoProfile -Command \"" + command + "\"");
        }

        private void startButton_Click(object sender, EventArgs e) {
            if (treeView.SelectedNode == null) {
                return;
            }
            try {
                Process.Start(scriptStartInfo(treeView.SelectedNode));
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Rechte-Bereinigung");
            }
        }
    }
}
