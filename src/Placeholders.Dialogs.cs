// PLACEHOLDER until the "Dialogs" and "Program update check" issues: declarations only, so
// the program compiles and starts.
using System.Collections.Generic;
using System.Windows.Forms;

namespace PoliteMangadexDL.Forms
{
	public class AuthorsFix : Form { }
	public class DeleteWarning : Form { public DeleteWarning(List<string> lines) { } }
	public class URLsDialog : Form { public TextBox tbUrls = new(); public URLsDialog(bool favorite) { } }
	public class SeriesName : Form { public string name = ""; public bool nameLock; public bool canceled = true; public SeriesName(string name) { } }
	public class CustomSaveName : Form { public string? custom; public CustomSaveName(Database.Series series) { } }
	public class CrashForm : Form { public CrashForm(string title, string log) { } public void Append(string text) { } }
	public class Update : Form { public Update(string version, HtmlAgilityPack.HtmlNodeCollection notes) { } }
	public class MainNewSeriesPanel
	{
		public Panel pnlNewSeries = new();
		public System.Drawing.Color BackColor { get; set; }
		public void SetBGColor(System.Drawing.Color c) { }
		public void SetSeriesName(string name) { }
		public void SetSeriesName(string name, System.Drawing.Color c) { }
	}
}
