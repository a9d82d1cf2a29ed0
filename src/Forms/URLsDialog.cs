namespace PoliteMangadexDL.Forms
{
    /// <summary>
    /// Takes MD series URLs, one a line, for series that are favorited or only downloaded.
    /// </summary>
    public partial class URLsDialog : Form
    {
        public URLsDialog(bool favorite)
        {
            InitializeComponent();
            if (favorite)
            {
                Text = "Add Favorite Series from URLs";
                lblInfo.Text = "MD series URLs, one a line. These series will be favorited, here and at MD, and their chapters queued as for any favorite.";
            }
            else
            {
                Text = "Download Series from URLs";
                lblInfo.Text = "MD series URLs, one a line. All chapters of these series will be downloaded, but the series will not be favorited.";
            }
        }
    }
}
