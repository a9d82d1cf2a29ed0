namespace PoliteMangadexDL.Forms
{
    /// <summary>
    /// Asks before the favourite series are checked again and orphaned authors/artists deleted.
    /// </summary>
    public partial class AuthorsFix : Form
    {
        public AuthorsFix()
        {
            InitializeComponent();
        }
    }
}
