/*
 * Form that docks the given WebBrowser to fill its whole client area.
 */
using System.Windows.Forms;

namespace PoliteMangadexDL.Forms
{
  public partial class CF_IE_Browser : Form
  {
    public CF_IE_Browser(WebBrowser _browser )
    {
      InitializeComponent();
      _browser.Dock = DockStyle.Fill;

      Controls.Add( _browser );
    }

  }
}
