namespace PoliteMangadexDL.Forms
{
    partial class F1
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
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            tabControl1 = new TabControl();
            tabPage1 = new TabPage();
            tabPage2 = new TabPage();
            splitContainer1 = new SplitContainer();
            listF1Tab = new ListBox();
            dgvF1 = new DataGridView();
            colF1Key = new DataGridViewTextBoxColumn();
            colF1Function = new DataGridViewTextBoxColumn();
            tabControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvF1).BeginInit();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Location = new Point(421, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new Size(8, 8);
            tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            tabPage1.Location = new Point(4, 24);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(0, 0);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "tabPage1";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            tabPage2.Location = new Point(4, 24);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(0, 0);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "tabPage2";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(listF1Tab);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(dgvF1);
            splitContainer1.Size = new Size(774, 510);
            splitContainer1.SplitterDistance = 155;
            splitContainer1.TabIndex = 1;
            // 
            // listF1Tab
            // 
            listF1Tab.Dock = DockStyle.Fill;
            listF1Tab.Font = new Font("Segoe UI", 11.142858F, FontStyle.Regular, GraphicsUnit.Point);
            listF1Tab.FormattingEnabled = true;
            listF1Tab.ItemHeight = 20;
            listF1Tab.Location = new Point(0, 0);
            listF1Tab.Name = "listF1Tab";
            listF1Tab.Size = new Size(155, 510);
            listF1Tab.TabIndex = 0;
            listF1Tab.SelectedIndexChanged += listF1Tab_SelectedIndexChanged;
            // 
            // dgvF1
            // 
            dgvF1.AllowUserToAddRows = false;
            dgvF1.AllowUserToDeleteRows = false;
            dgvF1.AllowUserToResizeColumns = false;
            dgvF1.AllowUserToResizeRows = false;
            dgvF1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvF1.ColumnHeadersVisible = false;
            dgvF1.Columns.AddRange(new DataGridViewColumn[] { colF1Key, colF1Function });
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Window;
            dataGridViewCellStyle1.Font = new Font("Segoe UI", 11.142858F, FontStyle.Regular, GraphicsUnit.Point);
            dataGridViewCellStyle1.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.False;
            dgvF1.DefaultCellStyle = dataGridViewCellStyle1;
            dgvF1.Dock = DockStyle.Fill;
            dgvF1.Location = new Point(0, 0);
            dgvF1.Name = "dgvF1";
            dgvF1.ReadOnly = true;
            dgvF1.RowHeadersVisible = false;
            dgvF1.RowTemplate.Height = 25;
            dgvF1.Size = new Size(615, 510);
            dgvF1.TabIndex = 0;
            // 
            // colF1Key
            // 
            colF1Key.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            colF1Key.HeaderText = "Keys";
            colF1Key.Name = "colF1Key";
            colF1Key.ReadOnly = true;
            colF1Key.Width = 5;
            // 
            // colF1Function
            // 
            colF1Function.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colF1Function.HeaderText = "Function";
            colF1Function.Name = "colF1Function";
            colF1Function.ReadOnly = true;
            // 
            // F1
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(774, 510);
            Controls.Add(splitContainer1);
            Controls.Add(tabControl1);
            Name = "F1";
            Text = "PMDL Keyboard Shortcuts";
            FormClosing += F1_FormClosing;
            tabControl1.ResumeLayout(false);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dgvF1).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private SplitContainer splitContainer1;
        private ListBox listF1Tab;
        private DataGridView dgvF1;
        private DataGridViewTextBoxColumn colF1Key;
        private DataGridViewTextBoxColumn colF1Function;
    }
}
