namespace PoliteMangadexDL.Forms
{
    partial class NewTheme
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
            lblName = new Label();
            tbName = new TextBox();
            lblError = new Label();
            btnOK = new UIElements.RoundedButton();
            btnCancel = new UIElements.RoundedButton();
            SuspendLayout();
            // 
            // lblName
            // 
            lblName.AutoSize = true;
            lblName.Location = new Point(12, 15);
            lblName.Name = "lblName";
            lblName.Size = new Size(42, 15);
            lblName.TabIndex = 0;
            lblName.Text = "Name:";
            // 
            // tbName
            // 
            tbName.Location = new Point(70, 12);
            tbName.Name = "tbName";
            tbName.Size = new Size(278, 23);
            tbName.TabIndex = 1;
            tbName.TextChanged += tbName_TextChanged;
            // 
            // lblError
            // 
            lblError.Location = new Point(70, 42);
            lblError.Name = "lblError";
            lblError.Size = new Size(278, 20);
            lblError.TabIndex = 2;
            // 
            // btnOK
            // 
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(162, 76);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(90, 28);
            btnOK.TabIndex = 3;
            btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(258, 76);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 28);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Cancel";
            // 
            // NewTheme
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(360, 116);
            Controls.Add(lblName);
            Controls.Add(tbName);
            Controls.Add(lblError);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "NewTheme";
            ShowInTaskbar = false;
            Text = "Save Theme As";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label lblName;
        private TextBox tbName;
        private Label lblError;
        private UIElements.RoundedButton btnOK;
        private UIElements.RoundedButton btnCancel;
    }
}
