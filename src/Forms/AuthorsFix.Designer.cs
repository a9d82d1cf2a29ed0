using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms
{
    partial class AuthorsFix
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
            lblInfo = new Label();
            btnOk = new RoundedButton();
            btnCancel = new RoundedButton();
            SuspendLayout();
            // 
            // lblInfo
            // 
            lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblInfo.Location = new Point(12, 12);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(456, 110);
            lblInfo.TabIndex = 0;
            lblInfo.Text = "This reads the list of your favorite series at MD again to see which authors and artists they have.\r\n\r\nAuthors/Artists that none of your favorite series have any more will then be deleted from PMDL, and the list of items waiting to be fetched is cleared first.\r\n\r\nThis may take a while.";
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(282, 132);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(90, 28);
            btnOk.TabIndex = 1;
            btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(378, 132);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 28);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancel";
            // 
            // AuthorsFix
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(480, 172);
            Controls.Add(lblInfo);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AuthorsFix";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Fix Authors/Artists";
            ResumeLayout(false);
        }

        #endregion

        private Label lblInfo;
        private RoundedButton btnOk;
        private RoundedButton btnCancel;
    }
}
