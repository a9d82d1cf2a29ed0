using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms
{
    partial class SeriesName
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
            tbName = new TextBox();
            cbLock = new CheckBox();
            btnOk = new RoundedButton();
            btnCancel = new RoundedButton();
            SuspendLayout();
            // 
            // tbName
            // 
            tbName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tbName.Location = new Point(12, 12);
            tbName.Name = "tbName";
            tbName.Size = new Size(476, 23);
            tbName.TabIndex = 0;
            tbName.TextChanged += tbName_TextChanged;
            // 
            // cbLock
            // 
            cbLock.AutoSize = true;
            cbLock.Checked = true;
            cbLock.CheckState = CheckState.Checked;
            cbLock.Location = new Point(12, 45);
            cbLock.Name = "cbLock";
            cbLock.Size = new Size(280, 19);
            cbLock.TabIndex = 1;
            cbLock.Text = "Lock: keep this name when MD's name changes";
            cbLock.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(302, 78);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(90, 28);
            btnOk.TabIndex = 2;
            btnOk.Text = "OK";
            btnOk.Click += btnOk_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(398, 78);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 28);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            // 
            // SeriesName
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(500, 118);
            Controls.Add(tbName);
            Controls.Add(cbLock);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SeriesName";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Series Name";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private TextBox tbName;
        private CheckBox cbLock;
        private RoundedButton btnOk;
        private RoundedButton btnCancel;
    }
}
