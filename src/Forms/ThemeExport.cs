/*
 * Shows an exported theme string read-only and preselected, ready to copy by hand or with Copy.
 */
namespace PoliteMangadexDL.Forms
{
    public partial class ThemeExport : Form
    {
        public ThemeExport(string export)
        {
            InitializeComponent();
            tbExport.Text = export;
            tbExport.SelectAll();
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(tbExport.Text);
        }
    }
}
