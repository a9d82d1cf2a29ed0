namespace PoliteMangadexDL.Forms
{
    /// <summary>
    /// Edits a series' own save name pattern; a blank pattern clears it, so the Options pattern
    /// is used again.
    /// </summary>
    public partial class CustomSaveName : Form
    {
        public string? custom;

        public CustomSaveName(Database.Series series)
        {
            InitializeComponent();
            lblSeries.Text = "Save name pattern for " + series.showName + " (blank uses the one in Options):";
            tbHelp.Text = string.Join("\r\n", NameFormatter.NameHelp);
            tbPattern.Text = series.saveName ?? "";
        }

        private void tbPattern_TextChanged(object sender, EventArgs e)
        {
            // OK stays off while the pattern does not parse.
            try
            {
                if (!string.IsNullOrWhiteSpace(tbPattern.Text))
                    new NameFormatter(tbPattern.Text);
                lblError.Text = "";
                btnOk.Enabled = true;
            }
            catch (NameFormatter.NameFormatterException ex)
            {
                lblError.Text = ex.Message;
                btnOk.Enabled = false;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            custom = string.IsNullOrWhiteSpace(tbPattern.Text) ? null : tbPattern.Text;
        }
    }
}
