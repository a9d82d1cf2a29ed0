// PLACEHOLDER until the "Download queue" issue: declarations only, so the program compiles and starts.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PoliteMangadexDL
{
	public class DlQueue
	{
		public class SelectedRowUpdatedArgs : EventArgs { }
		public class ChapterDownloadedEventArgs : EventArgs { public Database.Chapter chapter; }
		public event EventHandler<SelectedRowUpdatedArgs>? SelectedRowUpdatedEvents;
		public event EventHandler<ChapterDownloadedEventArgs>? DownloadedEvents;

		public DlQueue(DataGridView dgv, SiteComplex site, Forms.MainForm form) { }
		public bool AddChapter(Database.Chapter chapter) => false;
		public void SaveRemainingChapters() { }
		public void Start() { }
		public void Stop() { }
		public bool IsRunning() => false;
		public void ClearCompleted() { }
		public void ClearChapters(List<string> ids) { }
		public void UpdateSeries(Database.Series series) { }
		public void UpdateGroup(Database.Group group) { }
		public void UpdateColors() { }
		public void FindNewFavorites(bool getNew) { }
	}
}
