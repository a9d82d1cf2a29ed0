/*
 * Takes a pasted theme string and closes with OK only once the owner's callback accepts it,
 * leaving the text in import.
 */
namespace PoliteMangadexDL.Forms
{
    public partial class ThemeImport : Form
    {
        public string import = "";
        private readonly MainForm.GetThemeFromImportCb _getTheme;

        public ThemeImport(MainForm.GetThemeFromImportCb getTheme)
        {
            InitializeComponent();
            _getTheme = getTheme;
        }

        // A bad string keeps the dialog open and shows why.
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The parsed theme is discarded here; an empty or whitespace message means the string
            // was accepted.
            lblError.Text = _getTheme(tbImport.Text, out _);
            if (!string.IsNullOrWhiteSpace(lblError.Text))
                return;
            import = tbImport.Text;
            DialogResult = DialogResult.OK;
        }
    }
}
