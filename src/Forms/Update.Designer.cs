using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms
{
    partial class Update
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            lblVersion = new Label();
            tbNotes = new TextBox();
            btnWebSite = new RoundedButton();
            btnInstall = new RoundedButton();
            btnLater = new RoundedButton();
            SuspendLayout();
            // 
            // lblVersion
            // 
            lblVersion.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblVersion.Location = new Point(12, 9);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new Size(576, 20);
            lblVersion.TabIndex = 0;
            // 
            // tbNotes
            // 
            tbNotes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbNotes.Location = new Point(12, 32);
            tbNotes.Multiline = true;
            tbNotes.Name = "tbNotes";
            tbNotes.ReadOnly = true;
            tbNotes.ScrollBars = ScrollBars.Vertical;
            tbNotes.Size = new Size(576, 260);
            tbNotes.TabIndex = 1;
            tbNotes.TabStop = false;
            // 
            // btnWebSite
            // 
            btnWebSite.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnWebSite.DialogResult = DialogResult.Yes;
            btnWebSite.Location = new Point(12, 302);
            btnWebSite.Name = "btnWebSite";
            btnWebSite.Size = new Size(140, 28);
            btnWebSite.TabIndex = 2;
            btnWebSite.Text = "Open Web Site";
            // 
            // btnInstall
            // 
            btnInstall.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnInstall.DialogResult = DialogResult.OK;
            btnInstall.Location = new Point(302, 302);
            btnInstall.Name = "btnInstall";
            btnInstall.Size = new Size(190, 28);
            btnInstall.TabIndex = 3;
            btnInstall.Text = "Download and Install";
            // 
            // btnLater
            // 
            btnLater.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnLater.DialogResult = DialogResult.Cancel;
            btnLater.Location = new Point(498, 302);
            btnLater.Name = "btnLater";
            btnLater.Size = new Size(90, 28);
            btnLater.TabIndex = 4;
            btnLater.Text = "Not Now";
            // 
            // Update
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnLater;
            ClientSize = new Size(600, 342);
            Controls.Add(lblVersion);
            Controls.Add(tbNotes);
            Controls.Add(btnWebSite);
            Controls.Add(btnInstall);
            Controls.Add(btnLater);
            MinimizeBox = false;
            Name = "Update";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "New Version Available";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label lblVersion;
        private TextBox tbNotes;
        private RoundedButton btnWebSite;
        private RoundedButton btnInstall;
        private RoundedButton btnLater;
    }
}
