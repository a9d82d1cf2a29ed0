namespace PoliteMangadexDL.Forms
{
    /// <summary>
    /// Reports an unhandled exception: the version, the lines appended by the handler and the
    /// program's log, all of which can be copied for a bug report.
    /// </summary>
    public partial class CrashForm : Form
    {
        public CrashForm(string title, string log)
        {
            InitializeComponent();
            lblTitle.Text = title + "\r\nAn unexpected error stopped the program; the details are also in " + ExceptionLogger.LogPath();
            tbLog.Text = log;
        }

        public void Append(string text)
        {
            tbInfo.AppendText(text + "\r\n");
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(lblTitle.Text + "\r\n" + tbInfo.Text + "\r\n" + tbLog.Text);
        }
    }
}
