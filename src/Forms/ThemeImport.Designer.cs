namespace PoliteMangadexDL.Forms
{
    partial class ThemeImport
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
            lblPrompt = new Label();
            tbImport = new TextBox();
            lblError = new Label();
            btnOK = new UIElements.RoundedButton();
            btnCancel = new UIElements.RoundedButton();
            SuspendLayout();
            // 
            // lblPrompt
            // 
            lblPrompt.AutoSize = true;
            lblPrompt.Location = new Point(12, 9);
            lblPrompt.Name = "lblPrompt";
            lblPrompt.Size = new Size(180, 15);
            lblPrompt.TabIndex = 0;
            lblPrompt.Text = "Paste an exported theme:";
            // 
            // tbImport
            // 
            tbImport.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbImport.Location = new Point(12, 30);
            tbImport.Multiline = true;
            tbImport.Name = "tbImport";
            tbImport.ScrollBars = ScrollBars.Vertical;
            tbImport.Size = new Size(536, 150);
            tbImport.TabIndex = 1;
            // 
            // lblError
            // 
            lblError.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblError.Location = new Point(12, 186);
            lblError.Name = "lblError";
            lblError.Size = new Size(536, 20);
            lblError.TabIndex = 2;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.Location = new Point(362, 212);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(90, 28);
            btnOK.TabIndex = 3;
            btnOK.Text = "Import";
            btnOK.Click += btnOK_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(458, 212);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 28);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Cancel";
            // 
            // ThemeImport
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(560, 250);
            Controls.Add(lblPrompt);
            Controls.Add(tbImport);
            Controls.Add(lblError);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ThemeImport";
            ShowInTaskbar = false;
            Text = "Import Theme";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label lblPrompt;
        private TextBox tbImport;
        private Label lblError;
        private UIElements.RoundedButton btnOK;
        private UIElements.RoundedButton btnCancel;
    }
}
