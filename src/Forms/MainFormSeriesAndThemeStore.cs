/*
 * Handles series events and menu actions on the main form, and builds, loads and saves colour
 * themes for the colours tab. Chapter rechecks pass a set of stored chapter ids through the site
 * callback: each reported chapter is removed from the set, and when the callback gets a null
 * chapter, every id still in the set is deleted. The favourite recheck works the same way with a
 * dictionary of stored favourite flags. Built-in themes are parsed from import strings and user
 * themes come from the database. A user theme is saved under the scratch name "=temp=" and then
 * renamed. The _ignoreDgvColorChanged counter keeps the colour grid's handler quiet while the grid
 * or theme list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using ColorPickerCombo;

namespace PoliteMangadexDL.Forms
{
	public partial class MainForm : Form
	{
		//---------------------------------------------------------------------

		private void _seriesCover_cb(object sender, SiteComplex.CoverUpdateEventArgs e)
		{
			Database.Series	series = e.series;
			// image is null when the event carries no stream.
			byte[]			image = e.stream?.ToArray();

			// Only with limitCovers set is the image decoded and size-checked; otherwise the bytes
			// are stored as received.
			if (Global.settings.limitCovers)
			{
				// ensure it's a valid image
				try
				{
					using Bitmap	bm = (Bitmap)_imgConverter.ConvertFrom(image);
					// Resizes when either side is over the limit, e.g. with a limit of 512 an
					// 800x600 cover is resized but a 500x400 one is kept.
					if (bm.Height > Global.settings.limitCoversSize || bm.Width > Global.settings.limitCoversSize)
						image = ResizeImageToBytes(bm, Global.settings.limitCoversSize);

					Log.Append(RTLog.ELevel.NORMAL, $"Got new cover image for {series.name}");
				}
				catch
				{
					Log.Append(RTLog.ELevel.ERROR, "  Series '{0}' cover invalid, ignoring", series.name);
					// A cover that fails to decode or resize is dropped: the image id and
					// fixedImage flag are cleared and a null image is saved below.
					series.imageId		= "";
					series.fixedImage	= false;
					image = null;
				}
			}

			Global.db.SaveSeriesImage(series.id, image);
			Global.db.SaveSeries(series);
			// UI work is marshalled to the tabs control's thread because this callback may arrive
			// on another thread.
			Global.InvokeIfRequired(tabs, () => 
			{
				// The cover is reloaded only if it is on screen: the Series tab showing this
				// series, or the queue tab whose last selected row belongs to it.
				if (tabs.SelectedIndex == (int)eTabs.Series && chaptersSeries != null && series.id == chaptersSeries.id)
					LoadCover();
				else if (tabs.SelectedIndex == (int)eTabs.DLQueue)
				{
					var rows = dgvQueue.SelectedRows;
					if (rows.Count>0)
					{
						var s = (Database.Series)rows[rows.Count-1].Cells["series"].Value;
						if (s == series)
							LoadCover();
					}
				}
			});
		}

		//---------------------------------------------------------------------

		private class recheckChaptersInfo
		{
			/// <summary>
			/// chapterIds starts as every stored chapter id of the series; dlNew says whether
			/// missing chapters should be queued.
			/// </summary>
			public HashSet<string>	chapterIds;
			public bool				dlNew;
		};

		/// <summary>
		/// Called once per chapter reported by the site, then once with a null chapter to finish
		/// the recheck.
		/// </summary>
		private void _recheckChapters_cb(Database.Chapter chapter, object userData)
		{
			recheckChaptersInfo	info = (recheckChaptersInfo)userData;
			if (info == null)
				return;

			// Null chapter: any id still in the set was not reported by the site, so that chapter
			// is logged and deleted.
			if (chapter == null)
			{
				Database.Series	series = null;
				foreach (var chapterId in info.chapterIds)
				{
					chapter = Global.db.GetChapter(chapterId);
					// All ids come from one series, so the series is looked up once from the first
					// chapter.
					if (series == null)
						series = Global.db.GetSeries(chapter.series);
					// If the series can't be found the chapter is skipped, not deleted, and the
					// lookup is retried on the next id.
					if (series == null)
						continue;

					// Values for progressFormatter so the log names the chapter the same way as
					// progress output; the H marker is set only for h series.
					NameFormatter.ValuesDict	dict = new NameFormatter.ValuesDict();
					dict[NameFormatter.eVariable.series]  = series.showName;
					dict[NameFormatter.eVariable.volume] = chapter.volume;
					dict[NameFormatter.eVariable.chapter] = chapter.chapter;
					if (series.h) dict[NameFormatter.eVariable.HSeries] = "H";

					Log.Append(RTLog.ELevel.WARNING, "Chapter '{0}' gone, removing", Global.progressFormatter.Format(dict, null));
					Global.db.DeleteChapter(chapterId);
				}
			}
			else
			{
				// Removing a reported id keeps that chapter out of the deletion sweep at the end.
				if (info.chapterIds != null && info.chapterIds.Contains(chapter.id))
					info.chapterIds.Remove(chapter.id);

				// The chapter is added to the chapters grid only when that series is the one
				// displayed.
				if (chaptersSeries != null && chapter.series == chaptersSeries.id)
				{
					Global.InvokeIfRequired(dgvChapters, () =>
					{
						AddChapterToSeriesTab(chapter);
					});
				}

				// queue any we don't have yet (but don't start new ones if stuff are currently downloading)
				if (chapter != null  &&  info != null  &&  !chapter.got  &&  (info.dlNew || Global.settings.getOldChapters))
				{
					// Queued only if not downloaded yet and either this recheck allows new
					// downloads or old chapters are wanted in general.
					_dlQueue.AddChapter(chapter);

					// we should start 'em going... unless currently downloading.
					_dlQueue.Start();
				}
			}
		}

		//---------------------------------------------------------------------

		private void unfavoriteSeriesInfoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The row stays in the table; the view's filter hides it unless unfavorited series are
			// shown.
			foreach (Database.Series series in _selectedSeries())
			{
				series.favorite = false;
				Global.db.SaveSeries(series);
				UpdateSeriesGrid(series);

				// The series is unfollowed on the site as well as unfavourited locally.
				_mangadex.UnfollowSeries(series);
			}
			dgvSeries.Refresh();
		}

		private void favoriteSeriesInfoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			foreach (Database.Series series in _selectedSeries())
			{
				series.favorite = true;
				UpdateSeriesGrid(series);
				Global.db.SaveSeries(series);

				_mangadex.FollowSeries(series);
			}
			dgvSeries.Refresh();
		}

		private void unfavoriteDeleteSeriesInfoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Deleting is refused while the queue runs; the message box is shown from a task so
			// this handler returns at once.
			if (_dlQueue.IsRunning())
			{
				Task.Run(() =>
				{
					MessageBox.Show("Can't delete series and chapters while downloading.", "Currently Downloading", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				});
				return;
			}

			var f = new Forms.DeleteWarning(deleteWarning);
			ApplyColorsToForm(f);
			if (f.ShowDialog() != DialogResult.OK)
				return;

			foreach (Database.Series series in _selectedSeries())
			{
				_mangadex.UnfollowSeries(series);

				// DeleteSeries returns the ids of the series' chapters, which are then removed
				// from the download queue.
				var		chapterIds = Global.db.DeleteSeries(series.id);
				_dlQueue.ClearChapters(chapterIds);

				// The grid row is found by its key in _dtSeries and removed only if present.
				if (_dtSeries.Rows.Find(series.id) is DataRow row)
					_dtSeries.Rows.Remove(row);
			}
		}

		// The Series objects of the selected rows, gathered first because changing a row can
		// drop it from the filtered view.
		private List<Database.Series> _selectedSeries()
		{
			List<Database.Series>	list = new List<Database.Series>();
			// Rows not bound to a DataRowView holding a Series are skipped.
			foreach (DataGridViewRow r in dgvSeries.SelectedRows)
				if (r.DataBoundItem is DataRowView drv && drv[dtSeriesSeries.Ordinal] is Database.Series series)
					list.Add(series);
			return list;
		}

		private void menuSeriesCopyName_Click(object sender, EventArgs e)
		{
			List<string>	names = new List<string>();
			foreach (DataGridViewRow r in dgvSeries.SelectedRows)
				names.Add((string)r.Cells[this.colSeriesName.Index].Value);
			// Names are joined one per line, in the grid's SelectedRows order.
			Clipboard.SetText(string.Join("\r\n", names));
		}

		private void menuSeriesRecheckFavorites_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(string.Join("\r\n", recheckSeriesText), "Recheck Favorites?", MessageBoxButtons.YesNo) == DialogResult.No)
				return;

			// update search for our favorite list to see if any are missing
			List<Database.Series>		series = Global.db.GetAllSeries();
			// Reset here and counted up by _CheckFavoriteSeries_cb for each series the site
			// reports.
			_seriesCount = 0;
			// Maps every stored series id to its favourite flag; the callback takes this
			// dictionary back as userData and removes ids from it.
			Dictionary<string, bool>	weFave = series.ToDictionary(s => s.id, s => s.favorite);
			_mangadex.CheckFavoriteSeries(weFave, _CheckFavoriteSeries_cb);
		}

		/// <summary>
		/// Called per followed series found on the site, then with null to finish.
		/// </summary>
		private void _CheckFavoriteSeries_cb(Database.Series series, object userData)
		{
			Dictionary<string, bool> weFave = (Dictionary<string, bool>)userData;
			if (series != null)
			{
				// found it
				_seriesCount ++;
				// wasFavorite is the stored favorite flag. A false value means a
				// series the site follows that is not yet a favourite here.
				if (weFave.TryGetValue(series.id, out var wasFavorite))
				{
					// it was found, so remove it from our potential 'mark for unfollow' list
					weFave.Remove(series.id);

					// Series stored here but not favourited are saved as passed in and their grid
					// rows refreshed; site series with no stored id are only counted.
					if (!wasFavorite)
					{
						Log.Append(RTLog.ELevel.NORMAL, "Favorited:      {0}", series.showName);
						Global.db.SaveSeries(series);
						UpdateSeriesGrid(series);
					}
				}
			}
			else
			{
				// Keys left are stored series the site did not report; any still favourited is
				// unfavourited. E.g. stored {A:true, B:false, C:true}, site reports A and B: A and
				// B are removed, B is saved, then C is unfavourited.
				foreach (string seriesId in weFave.Keys)
				{
					Database.Series	unfave = Global.db.GetSeries(seriesId);
					if (unfave == null)
						continue;

					if (unfave.favorite)
					{
						unfave.favorite = false;
						Log.Append(RTLog.ELevel.NORMAL, "UN-favorited: {0} {1}", unfave.id, unfave.showName);
						UpdateSeriesGrid(unfave);
						Global.db.SaveSeries(unfave);
					}
				}

				Log.Append(RTLog.ELevel.OK, "Favorite Series Check OK: {0} series", _seriesCount);
			}
		}

		private void recheckKnownAuthorsArtistsSLOWToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The prompt shows the current count of stored authors/artists.
			var		msg = String.Format("Recheck all {0} known artists/authors at Mangadex?\r\n\r\nThis might take a little while.", Global.db.GetAllAuthorsCount());
			if (MessageBox.Show(msg, "Recheck Artists/Authors?", MessageBoxButtons.YesNo) == DialogResult.No)
				return;

			_mangadex.RecheckKnownAuthors(null);
		}

		private void recheckKnownGroupsSLOWToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var		msg = String.Format("Recheck all {0} known translation groups at Mangadex?\r\n\r\nThis might take a little while.", Global.db.GetAllGroupsCount());
			if (MessageBox.Show(msg, "Recheck Translation Groups?", MessageBoxButtons.YesNo) == DialogResult.No)
				return;

			_mangadex.RecheckKnownGroups(null);
		}

		private void downloadOneshotsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Oneshots are added without favouriting; the URL menu item passes true.
			_getSeriesUrlCommon(false);
		}

		private void addSeriesFromURLToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_getSeriesUrlCommon(true);
		}

		private void _getSeriesUrlCommon(bool favorite)
		{
			var f = new Forms.URLsDialog(favorite);
			Global.CenterForm(this, f);
			ApplyColorsToForm(f);
			if (f.ShowDialog() != DialogResult.OK)
				return;

			// Lines are split on Global.crlfChar with empty entries dropped; whitespace-only lines
			// are skipped below.
			foreach (var url in f.tbUrls.Text.Split(Global.crlfChar, StringSplitOptions.RemoveEmptyEntries))
			{
				// Links to the .com domain are rewritten to .org before reSeriesId is matched.
				var	u = url.Trim().Replace(".com/", ".org/");
				if (string.IsNullOrWhiteSpace(u))
				{
					continue;
				}
				_GetNewSeriesFromUrl(u, favorite);
			}
		}

		public void _GetNewSeriesFromUrl(string url, bool favorite)
		{
			var		match = reSeriesId.Match(url);
			if (!match.Success)
			{
				Log.Append(RTLog.ELevel.ERROR, url + " didn't match 'http(s)://mangadex.org/title/xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx");
				return;
			}
			// The series id is taken from capture group 2 of reSeriesId.
			var		id = match.Groups[2].Value;

			// we need the series name and make sure it isn't already in our db
			var series = Global.db.GetSeries(id);
			// Unknown ids get a new stored series with an empty name and the default new-series
			// priority.
			if (series == null)
			{
				series = new Database.Series()
				{
					id			= id,
					favorite	= favorite,
					priority	= Global.settings.newPri,
					name		= "",
				};
				Global.db.SaveSeries(series);
			}
			else if (series.favorite == false  &&  favorite == true)
			{
				// An existing series can be promoted to favourite here but is never unfavourited
				// by a non-favourite add.
				series.favorite = favorite;
				Global.db.SaveSeries(series);
			}

			_mangadex.GetSeriesInfo(new List<Database.Series>() { series }, null, favorite);

			if (favorite)
				_mangadex.FollowSeries(series);

			// dlNew is true for non-favourite adds or when old chapters are wanted; a favourite
			// added with getOldChapters off has none of its missing chapters queued by
			// _recheckChapters_cb.
			_recheckChapters(series, (Global.settings.getOldChapters || !favorite));
		}

		/// <summary>
		/// Builds the set of stored chapter ids that _recheckChapters_cb will prune, then asks the
		/// site for the series' chapters.
		/// </summary>
		private void _recheckChapters(Database.Series series, bool dlNew)
		{
			// this may be a newly created or existing series, so rather than wiping
			// out the existing chapters, we create a list of chapters that we have
			// and make sure they exist on the server.

			List<Database.Chapter>	chapters = Global.db.GetAllChaptersForSeries(series.id);
			HashSet<string>			chapterIds = new HashSet<string>(chapters.Select(c => c.id));
			if (chaptersSeries != null  &&  chaptersSeries.id == series.id)
			{
				// The displayed chapter grid is emptied because the callback re-adds each reported
				// chapter to it.
				_dtChapters.Rows.Clear();
				chapterRows.Clear();
			}

			_mangadex.GetSeriesChapters(series, dlNew, new SiteComplex.NewChapter_cb(_recheckChapters_cb), new recheckChaptersInfo() { chapterIds = chapterIds, dlNew = dlNew });
		}

		private void overrideSeriesNameToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Exactly one selected row is required.
			if (dgvSeries.SelectedRows.Count != 1)
			{
				MessageBox.Show("Select a single row for name change");
				return;
			}

			Database.Series		series = _selectedSeries()[0];

			Forms.SeriesName	f = new Forms.SeriesName(series.showName);
			ApplyColorsToForm(f);
			Global.CenterForm(this, f);
			if (f.ShowDialog() != DialogResult.OK)
				return;

			// The dialog's canceled flag is checked in addition to its DialogResult.
			if (f.canceled)
				return;

			// A locked name goes into forceName and leaves name alone; an unlocked one replaces
			// name and clears forceName.
			if (f.nameLock)
			{
				series.forceName = f.name;
			}
			else
			{
				series.name = f.name;
				series.forceName = null;
			}
			Global.db.SaveSeries(series);

			UpdateSeriesGrid(series);
			// Queue entries for the series are updated with the new name.
			_dlQueue.UpdateSeries(series);
		}

		// Shared by cbShowUnfavorited and cbShowOneshots: the boxes only change the view's base
		// filter.
		private void cbShowSeries_CheckedChanged(object sender, EventArgs e)
		{
			// seriesFilterBox may still be null, in which case nothing happens.
			seriesFilterBox?.SetDvFilterPfx(_GetSeriesFilterPfx());
		}

		private void linkLabelFavorites_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Opens the link text through the shell; a failure to launch is logged, not
				// thrown.
				Process.Start(new ProcessStartInfo()
				{
					FileName	= linkLabelFavorites.Text,
					UseShellExecute = true,
				});
			}
			catch (Exception x)
			{
				Log.Append(RTLog.ELevel.ERROR, "Can't launch browser: {0}", x.Message);
			}
		}

		//---------------------------------------------------------------------

		private void ColorTabInit()
		{
			// colors
			dgvColors.DefaultCellStyle.ForeColor = Color.Black;
			dgvColors.DefaultCellStyle.BackColor = Color.White;

			// Hidden column holding each row's ThemeItem object, read back by
			// DgvColors_CurrentCellDirtyStateChanged.
			colColorsInfo = new DataGridViewColumn() { Visible = false, CellTemplate = new DataGridViewTextBoxCell() };
			dgvColors.Columns.Add(colColorsInfo);

			colColorsName = new DataGridViewTextBoxColumn() { ReadOnly = true, Name = "colColorsName", HeaderText = "Name", AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells };
			dgvColors.Columns.Add(colColorsName);

			// Colour picker columns come from the ColorPickerCombo library.
			colColorsBg = new ColorPickerCombo.ColorPickerColumn() { Name = "colColorsBg", HeaderText = "Back Color", AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells };
			dgvColors.Columns.Add(colColorsBg);

			colColorsFg = new ColorPickerCombo.ColorPickerColumn() { Name = "colColorsFg", HeaderText = "Fore Color", AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells };
			dgvColors.Columns.Add(colColorsFg);

			colColorsExample = new DataGridViewTextBoxColumn() { ReadOnly = true, Name = "colColorsExample", HeaderText = "Example", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
			dgvColors.Columns.Add(colColorsExample);

			// fill out our theme items and their defaults
			_themeDesc = new()
			{
				{ eThemeItems.main,			"Main Color" },
				{ eThemeItems.nav,			"Navigation Tree" },
				{ eThemeItems.progDone,		"Progress Bar Complete" },
				{ eThemeItems.progNone,		"Progress Bar Incomplete" },
				{ eThemeItems.grid,			"Grid Lines" },
				{ eThemeItems.list,			"Normal Series/Chapters" },
				{ eThemeItems.listHeader,	"List Headers" },
				{ eThemeItems.hiPri,		"High Priority" },
				{ eThemeItems.loPri,		"Low Priority" },
				{ eThemeItems.done,			"Downloaded" },
				{ eThemeItems.error,		"Errors" },
				{ eThemeItems.retry,		"Retry" },
				{ eThemeItems.select,		"Selected Rows" },
				{ eThemeItems.inactSelect,	"Selected Rows - Inactive" },
				{ eThemeItems.textBox,		"Text Entry" },
				{ eThemeItems.button,		"Button" },
				{ eThemeItems.inactButton,	"Inactive Button" }
            };

			_themeExample = new()
			{
				{ eThemeItems.main,			"Most empty areas and text" },
				{ eThemeItems.nav,			"Navigation tree (upper left)" },
				{ eThemeItems.progDone,		"Progress bar complete" },
				{ eThemeItems.progNone,		"Progress bar incomplete" },
				{ eThemeItems.grid,			"Grid lines between rows and columns" },
				{ eThemeItems.list,			"Normal series/chapters in lists" },
				{ eThemeItems.listHeader,	"List header entry" },
				{ eThemeItems.hiPri,		"High priority series/chapters" },
				{ eThemeItems.loPri,		"Low priority series/chapters" },
				{ eThemeItems.done,			"Successfully downloaded chapter" },
				{ eThemeItems.error,		"Chapter download and other errors" },
				{ eThemeItems.retry,		"Chapters that will be retried" },
				{ eThemeItems.select,		"Selected series/chapters - active list" },
				{ eThemeItems.inactSelect,	"Selected series/chapters - inactive list" },
				{ eThemeItems.textBox,		"Text boxes for options and filters" },
				{ eThemeItems.button,		"Buttons to click" },
				{ eThemeItems.inactButton,	"Buttons you can't click" }
            };

			// Built-in themes are parsed from the _knownThemes import strings and marked
			// read-only; parse error text is ignored.
			foreach (var import in _knownThemes)
			{
				GetThemeFromImport(import, out Theme t);
				t.readOnly = true;
				_builtInThemes.Add(t);
			}

			// The handlers are hooked only after the first load, so choosing the initial theme
			// runs without them.
			ColorTabOnNewDb();

			dgvColors.CurrentCellDirtyStateChanged += DgvColors_CurrentCellDirtyStateChanged;
			cbThemeNames.SelectedIndexChanged += cbThemeNames_SelectedIndexChanged;
		}

		private void ColorTabOnNewDb()
		{
			// don't respond to changes as we rebuild the GUI table
			_ignoreDgvColorChanged ++;

			_themeHasChanges = false;
			_themes.Clear();

			if (Global.db != null)
			{
				var		themeNames = Global.db.GetAllThemeNames();
				foreach (var theme in themeNames)
				{
					// "=temp=" is the scratch name used by _saveTheme and is never listed as a
					// user theme.
					if (theme == "=temp=")
						continue;

					Theme	t = _getThemeFromDb(theme);
					if (t != null)
						_themes.Add(theme, t);
				}
			}

			_populateCbThemeNames();

			// Falls back to "*Perfect Blue" when no theme is set or the saved one can't be set.
			if (Global.settings.theme == null  ||  !_setTheme(Global.settings.theme, true))
				_setTheme("*Perfect Blue", true);

			_ignoreDgvColorChanged --;
		}

		/// <summary>
		/// Returns null when the database gives no item list for the name.
		/// </summary>
		private Theme _getThemeFromDb(string name)
		{
			var		items = Global.db.GetThemeItems(name);
			if (items == null)
				return null;

			Theme		t = new Theme()
			{
				name		= name,
				readOnly	= false,
				items		= new Dictionary<eThemeItems, ThemeItem>(),
			};

			foreach (var item in items)
				_addDbItemToTheme(t, item);

			return t;
		}

		/// <summary>
		/// Merges one stored fg or bg colour into t; returns "" on success or an error text. A new
		/// item starts as white on black.
		/// </summary>
		private static string _addDbItemToTheme(Theme t, Database.ThemeItem dbItem)
		{
			if (!Enum.TryParse(dbItem.item, out eThemeItems	id))
				return "Unknown Item";

			ThemeItem	themeItem;
			if (!t.items.TryGetValue(id, out themeItem))
			{
				themeItem = new ThemeItem() { id = id, bg = Color.Black, fg = Color.White };
			}

			Color	clr;
			switch (dbItem.colType)
			{
			case "rgb":
				// Needs '#' and six hex digits; later characters are ignored. E.g. "#1A2B3C" gives
				// red 26, green 43, blue 60.
				if (dbItem.color.Length < 7  ||  dbItem.color[0] != '#')
					return "bad #RGB color";

				if (!int.TryParse(dbItem.color.Substring(1, 2), System.Globalization.NumberStyles.HexNumber, null, out int r))
					return "bad #RGB red";

				if (!int.TryParse(dbItem.color.Substring(3, 2), System.Globalization.NumberStyles.HexNumber, null, out int g))
					return "bad #RGB green";

				if (!int.TryParse(dbItem.color.Substring(5, 2), System.Globalization.NumberStyles.HexNumber, null, out int b))
					return "bad #RGB blue";

				clr = Color.FromArgb(r, g, b);
				break;

			case "sys":
				// "sys" colours are looked up by name as public static properties of SystemColors,
				// "name" colours as properties of Color.
				var	prop = typeof(SystemColors).GetProperty(dbItem.color, BindingFlags.Static | BindingFlags.Public);
				if (prop == null)
					return "Unknown SystemColor";

				clr = (Color)prop.GetValue(null, null);
				break;

			case "name":
				prop = typeof(Color).GetProperty(dbItem.color, BindingFlags.Static | BindingFlags.Public);
				if (prop == null)
					return "Unknown named Color";

				clr = (Color)prop.GetValue(null, null);
				break;

			default:
				return "Unknown color type";
			}

			// On an fgbg error the item is not stored; an item already in t, though, has already
			// been looked up and is not replaced.
			switch (dbItem.fgbg)
			{
			case "fg":	themeItem.fg = clr;		break;
			case "bg":	themeItem.bg = clr;		break;
			default:	return "Not 'fg' or 'bg'";
			}

			t.items[themeItem.id] = themeItem;
			return "";
		}

		/// <summary>
		/// Newlines are stripped first. Splitting on Global.equalChar must give three parts with an
		/// empty last one: name, item list, nothing after the closing '='. Items split on
		/// Global.semiChar, each into four Global.colonChar fields: item, fg/bg, colour type,
		/// colour. Parsing stops at the first bad item, leaving t partly filled.
		/// </summary>
		private static string GetThemeFromImport(string import, out Theme t)
		{
			t = new Theme();
			import = import.Replace("\r", "").Replace("\n", "").Trim();
			var p = import.Split(Global.equalChar);
			if (p.Length != 3 || !string.IsNullOrWhiteSpace(p[2]))
				return "Invalid string - did you include the closing '='?";

            t.name = p[0].Trim();
			t.readOnly = false;
			p = p[1].Split(Global.semiChar);
			foreach (var item in p)
			{
				if (string.IsNullOrWhiteSpace(item))
				{
					continue;
				}

                var f = item.Split(Global.colonChar);
				if (f.Length != 4)
				{
					return $"Invalid: {item}";
				}

                Database.ThemeItem	ti = new()
				{
					item		= f[0].Trim(),
					fgbg		= f[1].Trim(),
					colType		= f[2].Trim(),
					color		= f[3].Trim()
				};

				string	s = _addDbItemToTheme(t, ti);
				if (!string.IsNullOrWhiteSpace(s))
					return $"Invalid: {item} - {s}";
			}

			return "";
		}

		/// <summary>
		/// System colours are stored by name, then named colours, else as "#RRGGBB" upper-case hex
		/// (e.g. 26,43,60 gives "#1A2B3C"); alpha is dropped.
		/// </summary>
		private void _fillDbItemColor(Color color, Database.ThemeItem item)
		{
			if (color.IsSystemColor)
			{
				item.colType	= "sys";
				item.color		= color.Name;
			}
			else if (color.IsNamedColor)
			{
				item.colType = "name";
				item.color	 = color.Name;
			}
			else
			{
				item.colType	= "rgb";
				item.color		= $"#{color.R:X2}{color.G:X2}{color.B:X2}";
			}
		}

		private List<Database.ThemeItem> _getDbItemsForTheme()
		{
			List<Database.ThemeItem> items = new List<Database.ThemeItem>();
			foreach (var item in Global.theme.items)
			{
				// Transparent sides are not written, so such an item stores only its other colour.
				if (item.Value.fg != Color.Transparent)
				{
					Database.ThemeItem	dbItem = new Database.ThemeItem() { item = item.Key.ToString(), fgbg = "fg" };
					_fillDbItemColor(item.Value.fg, dbItem);
					items.Add(dbItem);
				}

				if (item.Value.bg != Color.Transparent)
				{
					Database.ThemeItem dbItem = new Database.ThemeItem() { item = item.Key.ToString(), fgbg = "bg" };
					_fillDbItemColor(item.Value.bg, dbItem);
					items.Add(dbItem);
				}
			}
			return items;
		}

		private void _saveTheme()
		{
			// Grid edits are pulled into Global.theme before it is copied and written.
			_applyTheme();						// snag any colors they changed in the GUI
			var	name = Global.theme.name;
			_themes[name] = _copyTheme(Global.theme);

			// New rows are written under "=temp=" first; the old theme is deleted and the scratch
			// one renamed only after that write.
			Global.db.DeleteTheme("=temp=");
			var themeItems = _getDbItemsForTheme();
			Global.db.SaveThemeItems("=temp=", themeItems);
			Global.db.DeleteTheme(name);
			Global.db.RenameTheme("=temp=", name);
			_themeHasChanges = false;
        }

		private void _populateCbThemeNames()
		{
			_ignoreDgvColorChanged ++;
			cbThemeNames.Items.Clear();
			// Built-in themes are listed before user themes.
			foreach (var theme in _builtInThemes)
				cbThemeNames.Items.Add(theme.name);
			foreach (var theme in _themes)
				cbThemeNames.Items.Add(theme.Key);
			_ignoreDgvColorChanged --;
        }

		private void DgvColors_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			if (_ignoreDgvColorChanged > 0)
				return;

			// The row's ThemeItem comes from the hidden info column; only edits in the back or
			// fore colour columns change it and mark the theme as changed.
			ThemeItem	item = (ThemeItem)dgvColors[colColorsInfo.Index, dgvColors.CurrentCell.RowIndex].Value;
			if (dgvColors.CurrentCell.ColumnIndex == colColorsBg.Index)
			{
				item.bg = (Color)dgvColors[dgvColors.CurrentCell.ColumnIndex, dgvColors.CurrentCell.RowIndex].Value;
			}
			else if  (dgvColors.CurrentCell.ColumnIndex == colColorsFg.Index)
			{
				item.fg = (Color)dgvColors[dgvColors.CurrentCell.ColumnIndex, dgvColors.CurrentCell.RowIndex].Value;
			}
			else
			{
				return;
			}

			_updateGridColorsRow(dgvColors.CurrentCell.RowIndex);
			_themeHasChanges = true;
        }

		private Theme _findTheme(string name)
		{
			// Built-in themes win over a user theme of the same name; null is returned when
			// neither matches.
			foreach (var theme in _builtInThemes)
				if (theme.name == name)
					return theme;
			_themes.TryGetValue(name, out Theme t);
			return t;
		}
	}
}
