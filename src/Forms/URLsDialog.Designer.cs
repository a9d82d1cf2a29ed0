using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms
{
    partial class URLsDialog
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
            tbUrls = new TextBox();
            btnOk = new RoundedButton();
            btnCancel = new RoundedButton();
            SuspendLayout();
            // 
            // lblInfo
            // 
            lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblInfo.Location = new Point(12, 9);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(576, 40);
            lblInfo.TabIndex = 0;
            // 
            // tbUrls
            // 
            tbUrls.AcceptsReturn = true;
            tbUrls.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbUrls.Location = new Point(12, 52);
            tbUrls.Multiline = true;
            tbUrls.Name = "tbUrls";
            tbUrls.ScrollBars = ScrollBars.Both;
            tbUrls.Size = new Size(576, 200);
            tbUrls.TabIndex = 1;
            tbUrls.WordWrap = false;
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(402, 262);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(90, 28);
            btnOk.TabIndex = 2;
            btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(498, 262);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 28);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            // 
            // URLsDialog
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(600, 302);
            Controls.Add(lblInfo);
            Controls.Add(tbUrls);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            MinimizeBox = false;
            Name = "URLsDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label lblInfo;
        public TextBox tbUrls;
        private RoundedButton btnOk;
        private RoundedButton btnCancel;
    }
}
