/*
 * Receives SiteComplex events and routes each one to the grids and the download queue. Grid and
 * queue updates are marshalled onto the form's thread through _this.
 */
using System.Windows.Forms;

namespace PoliteMangadexDL {
  public partial class MainForm : Form {
    #region Site updates

    public void SeriesUpdate(object sender, SiteComplex.SeriesUpdateEventArgs e) {
      Global.InvokeIfRequired(_this, delegate {
        _this.UpdateSeriesGrid(e.series);
        _dlQueue.UpdateSeries(e.series);
      });
    }

    public void ChapterUpdate(object sender, SiteComplex.ChapterUpdateEventArgs e) {
      // Queuing happens outside the marshalled block. It is skipped when the chapter is not
      // flagged for download or the dontAddToQueue setting is on.
      if (e.download && !Global.settings.dontAddToQueue)
        _dlQueue.AddChapter(e.chapter);
      Global.InvokeIfRequired(_this, delegate {
        _this.AddChapterToSeriesTab(e.chapter);
      });
    }

    public void FavoritesDone(object sender, SiteComplex.FavoritesDoneEventArgs e) {
      // With the start setting on get, the queue starts. Otherwise only the download button is
      // updated, with false.
      if (Global.settings.start == Settings.eStart.get) {
        _dlQueue.Start();
      } else {
        _updateDlButton(false);
      }
    }

    public void GroupUpdate(object sender, SiteComplex.GroupUpdateEventArgs e) {
      Global.InvokeIfRequired(_this, delegate {
        _this.UpdateGroupGrid(e.group);
        _dlQueue.UpdateGroup(e.group);
      });
    }

    public void AuthorUpdate(object sender, SiteComplex.AuthorUpdateEventArgs e) {
      Global.InvokeIfRequired(_this, delegate {
        _this.UpdateAuthorGrid(e.author);
      });
    }

    #endregion
  }
}
