namespace PoliteMangadexDL.Forms
{
    public partial class NewTheme : Form
    {
        public string name = "";
        private readonly List<string> _namesInUse;

        /// <summary>
        /// OK stays disabled while the name is empty, already in use, or has an '=' (the export
        /// format's separator).
        /// </summary>
        public NewTheme(string currentName, List<string> namesInUse)
        {
            InitializeComponent();
            _namesInUse = namesInUse;
            tbName.Text = currentName;
            tbName_TextChanged(null, EventArgs.Empty);
        }

        private void tbName_TextChanged(object? sender, EventArgs e)
        {
            name = tbName.Text.Trim();
            lblError.Text = name.Length == 0 ? "Enter a name for the theme."
                : _namesInUse.Contains(name) ? "That name is already in use."
                : name.Contains('=') ? "A name can't contain '='." : "";
            btnOK.Enabled = lblError.Text.Length == 0;
        }
    }
}
