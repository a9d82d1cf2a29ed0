using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms
{
    partial class DeleteWarning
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
            lblWarning = new Label();
            btnOk = new RoundedButton();
            btnCancel = new RoundedButton();
            SuspendLayout();
            // 
            // lblWarning
            // 
            lblWarning.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblWarning.Location = new Point(12, 12);
            lblWarning.Name = "lblWarning";
            lblWarning.Size = new Size(516, 150);
            lblWarning.TabIndex = 0;
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(342, 172);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(90, 28);
            btnOk.TabIndex = 2;
            btnOk.Text = "Delete";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(438, 172);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 28);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel";
            // 
            // DeleteWarning
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(540, 212);
            Controls.Add(lblWarning);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DeleteWarning";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Unfavorite and Forget Series";
            ResumeLayout(false);
        }

        #endregion

        private Label lblWarning;
        private RoundedButton btnOk;
        private RoundedButton btnCancel;
    }
}
