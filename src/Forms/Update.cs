using HtmlAgilityPack;

namespace PoliteMangadexDL.Forms
{
    /// <summary>
    /// Offers a newer version: Yes opens the web site, OK downloads and runs the installer,
    /// Cancel does nothing.
    /// </summary>
    public partial class Update : Form
    {
        public Update(string version, HtmlNodeCollection notes)
        {
            InitializeComponent();
            lblVersion.Text = "Version " + version + " is available. What's new:";
            // Each text node of the notes on its own line, so list items don't run together.
            tbNotes.Text = string.Join("\r\n", notes.SelectMany(n => n.DescendantsAndSelf())
                .Where(n => n.NodeType == HtmlNodeType.Text)
                .Select(n => HtmlEntity.DeEntitize(n.InnerText).Trim())
                .Where(s => s.Length > 0));
        }
    }
}
