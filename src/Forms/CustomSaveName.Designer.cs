using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms
{
    partial class CustomSaveName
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
            lblSeries = new Label();
            tbPattern = new TextBox();
            lblError = new Label();
            tbHelp = new TextBox();
            btnOk = new RoundedButton();
            btnCancel = new RoundedButton();
            SuspendLayout();
            // 
            // lblSeries
            // 
            lblSeries.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblSeries.AutoEllipsis = true;
            lblSeries.Location = new Point(12, 9);
            lblSeries.Name = "lblSeries";
            lblSeries.Size = new Size(576, 20);
            lblSeries.TabIndex = 0;
            // 
            // tbPattern
            // 
            tbPattern.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tbPattern.Location = new Point(12, 32);
            tbPattern.Name = "tbPattern";
            tbPattern.Size = new Size(576, 23);
            tbPattern.TabIndex = 1;
            tbPattern.TextChanged += tbPattern_TextChanged;
            // 
            // lblError
            // 
            lblError.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblError.Location = new Point(12, 60);
            lblError.Name = "lblError";
            lblError.Size = new Size(576, 20);
            lblError.TabIndex = 2;
            // 
            // tbHelp
            // 
            tbHelp.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tbHelp.Location = new Point(12, 84);
            tbHelp.Multiline = true;
            tbHelp.Name = "tbHelp";
            tbHelp.ReadOnly = true;
            tbHelp.ScrollBars = ScrollBars.Vertical;
            tbHelp.Size = new Size(576, 250);
            tbHelp.TabIndex = 3;
            tbHelp.TabStop = false;
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(402, 344);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(90, 28);
            btnOk.TabIndex = 4;
            btnOk.Text = "OK";
            btnOk.Click += btnOk_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(498, 344);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 28);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Cancel";
            // 
            // CustomSaveName
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(600, 384);
            Controls.Add(lblSeries);
            Controls.Add(tbPattern);
            Controls.Add(lblError);
            Controls.Add(tbHelp);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            MinimizeBox = false;
            Name = "CustomSaveName";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Custom Save Name";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label lblSeries;
        private TextBox tbPattern;
        private Label lblError;
        private TextBox tbHelp;
        private RoundedButton btnOk;
        private RoundedButton btnCancel;
    }
}
