using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms
{
    partial class CrashForm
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
            lblTitle = new Label();
            tbInfo = new TextBox();
            tbLog = new TextBox();
            btnCopy = new RoundedButton();
            btnClose = new RoundedButton();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblTitle.Location = new Point(12, 9);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(736, 40);
            lblTitle.TabIndex = 0;
            // 
            // tbInfo
            // 
            tbInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tbInfo.Location = new Point(12, 52);
            tbInfo.Multiline = true;
            tbInfo.Name = "tbInfo";
            tbInfo.ReadOnly = true;
            tbInfo.ScrollBars = ScrollBars.Both;
            tbInfo.Size = new Size(736, 200);
            tbInfo.TabIndex = 1;
            tbInfo.WordWrap = false;
            // 
            // tbLog
            // 
            tbLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbLog.Location = new Point(12, 262);
            tbLog.Multiline = true;
            tbLog.Name = "tbLog";
            tbLog.ReadOnly = true;
            tbLog.ScrollBars = ScrollBars.Both;
            tbLog.Size = new Size(736, 220);
            tbLog.TabIndex = 2;
            tbLog.WordWrap = false;
            // 
            // btnCopy
            // 
            btnCopy.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCopy.BackColor = SystemColors.ControlDark;
            btnCopy.Location = new Point(498, 492);
            btnCopy.Name = "btnCopy";
            btnCopy.Size = new Size(154, 28);
            btnCopy.TabIndex = 3;
            btnCopy.Text = "Copy to Clipboard";
            btnCopy.Click += btnCopy_Click;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.BackColor = SystemColors.ControlDark;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new Point(658, 492);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(90, 28);
            btnClose.TabIndex = 4;
            btnClose.Text = "Close";
            // 
            // CrashForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnClose;
            ClientSize = new Size(760, 532);
            Controls.Add(lblTitle);
            Controls.Add(tbInfo);
            Controls.Add(tbLog);
            Controls.Add(btnCopy);
            Controls.Add(btnClose);
            Name = "CrashForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "PMDL has stopped";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label lblTitle;
        private TextBox tbInfo;
        private TextBox tbLog;
        private RoundedButton btnCopy;
        private RoundedButton btnClose;
    }
}
