namespace Ordnernamenbereinigung_2._0 {
    partial class MainForm {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.Button scanButton;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button archiveButton;
        private System.Windows.Forms.Button upButton;
        private System.Windows.Forms.Button emptyButton;
        private System.Windows.Forms.Label prefixLabel;
        private System.Windows.Forms.TextBox prefixTextBox;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.treeView = new System.Windows.Forms.TreeView();
            this.scanButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.archiveButton = new System.Windows.Forms.Button();
            this.upButton = new System.Windows.Forms.Button();
            this.emptyButton = new System.Windows.Forms.Button();
            this.prefixLabel = new System.Windows.Forms.Label();
            this.prefixTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.treeView.HideSelection = false;
            this.treeView.Location = new System.Drawing.Point(12, 12);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(560, 436);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            // 
            // scanButton
            // 
            this.scanButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.scanButton.Location = new System.Drawing.Point(584, 12);
            this.scanButton.Name = "scanButton";
            this.scanButton.Size = new System.Drawing.Size(150, 28);
            this.scanButton.Text = "Scannen";
            this.scanButton.Click += new System.EventHandler(this.scanButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.deleteButton.Location = new System.Drawing.Point(584, 60);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(150, 28);
            this.deleteButton.Text = "Löschen";
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // prefixLabel
            // 
            this.prefixLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.prefixLabel.Location = new System.Drawing.Point(584, 100);
            this.prefixLabel.Name = "prefixLabel";
            this.prefixLabel.Size = new System.Drawing.Size(150, 18);
            this.prefixLabel.Text = @"Archiv D:\ZuLang\";
            // 
            // prefixTextBox
            // 
            this.prefixTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.prefixTextBox.Location = new System.Drawing.Point(584, 120);
            this.prefixTextBox.Name = "prefixTextBox";
            this.prefixTextBox.Size = new System.Drawing.Size(150, 22);
            this.prefixTextBox.TextChanged += new System.EventHandler(this.prefixTextBox_TextChanged);
            // 
            // archiveButton
            // 
            this.archiveButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.archiveButton.Location = new System.Drawing.Point(584, 148);
            this.archiveButton.Name = "archiveButton";
            this.archiveButton.Size = new System.Drawing.Size(150, 28);
            this.archiveButton.Text = "Archivieren";
            this.archiveButton.Click += new System.EventHandler(this.archiveButton_Click);
            // 
            // upButton
            // 
            this.upButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.upButton.Location = new System.Drawing.Point(584, 196);
            this.upButton.Name = "upButton";
            this.upButton.Size = new System.Drawing.Size(150, 28);
            this.upButton.Text = "Eine Ebene höher";
            this.upButton.Click += new System.EventHandler(this.upButton_Click);
            // 
            // emptyButton
            // 
            this.emptyButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.emptyButton.Location = new System.Drawing.Point(584, 244);
            this.emptyButton.Name = "emptyButton";
            this.emptyButton.Size = new System.Drawing.Size(150, 28);
            this.emptyButton.Text = "Ordner leeren";
            this.emptyButton.Click += new System.EventHandler(this.emptyButton_Click);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(746, 460);
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.scanButton);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.prefixLabel);
            this.Controls.Add(this.prefixTextBox);
            this.Controls.Add(this.archiveButton);
            this.Controls.Add(this.upButton);
            this.Controls.Add(this.emptyButton);
            this.Name = "MainForm";
            this.Text = "Ordnernamen-Bereinigung";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
