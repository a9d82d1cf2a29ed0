namespace PoliteMangadexDL.Forms
{
    partial class ThemeExport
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
            tbExport = new TextBox();
            btnCopy = new UIElements.RoundedButton();
            btnClose = new UIElements.RoundedButton();
            SuspendLayout();
            // 
            // tbExport
            // 
            tbExport.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbExport.HideSelection = false;
            tbExport.Location = new Point(12, 12);
            tbExport.Multiline = true;
            tbExport.Name = "tbExport";
            tbExport.ReadOnly = true;
            tbExport.ScrollBars = ScrollBars.Vertical;
            tbExport.Size = new Size(536, 160);
            tbExport.TabIndex = 0;
            // 
            // btnCopy
            // 
            btnCopy.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCopy.Location = new Point(362, 182);
            btnCopy.Name = "btnCopy";
            btnCopy.Size = new Size(90, 28);
            btnCopy.TabIndex = 1;
            btnCopy.Text = "Copy";
            btnCopy.Click += btnCopy_Click;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new Point(458, 182);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(90, 28);
            btnClose.TabIndex = 2;
            btnClose.Text = "Close";
            // 
            // ThemeExport
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnClose;
            ClientSize = new Size(560, 220);
            Controls.Add(tbExport);
            Controls.Add(btnCopy);
            Controls.Add(btnClose);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ThemeExport";
            ShowInTaskbar = false;
            Text = "Export Theme";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private TextBox tbExport;
        private UIElements.RoundedButton btnCopy;
        private UIElements.RoundedButton btnClose;
    }
}
