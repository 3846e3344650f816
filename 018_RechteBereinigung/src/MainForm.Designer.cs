namespace Rechte_Bereinigung {
    partial class MainForm {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.Button startButton;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.treeView = new System.Windows.Forms.TreeView();
            this.startButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.treeView.HideSelection = false;
            this.treeView.Location = new System.Drawing.Point(12, 12);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(460, 400);
            // 
            // startButton
            // 
            this.startButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.startButton.Location = new System.Drawing.Point(322, 420);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(150, 28);
            this.startButton.Text = "Rechte bereinigen";
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(484, 460);
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.startButton);
            this.Name = "MainForm";
            this.Text = "Rechte-Bereinigung";
            this.ResumeLayout(false);
        }
    }
}
