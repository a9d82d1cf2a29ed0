namespace PoliteMangadexDL.Forms
{
    /// <summary>
    /// Edits a series' name. With nameLock set the name is kept as an override, so MD's name for
    /// the series does not replace it.
    /// </summary>
    public partial class SeriesName : Form
    {
        public string name = "";
        public bool nameLock;
        // Stays set unless OK was clicked.
        public bool canceled = true;

        public SeriesName(string name)
        {
            InitializeComponent();
            tbName.Text = name;
        }

        private void tbName_TextChanged(object sender, EventArgs e)
        {
            // A series can't be left without a name.
            btnOk.Enabled = !string.IsNullOrWhiteSpace(tbName.Text);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            name = tbName.Text.Trim();
            nameLock = cbLock.Checked;
            canceled = false;
        }
    }
}
