namespace PoliteMangadexDL.Forms
{
    /// <summary>
    /// Shows the warning lines before series are unfavorited and forgotten; OK goes ahead.
    /// </summary>
    public partial class DeleteWarning : Form
    {
        public DeleteWarning(List<string> lines)
        {
            InitializeComponent();
            lblWarning.Text = string.Join("\r\n", lines);
        }
    }
}
