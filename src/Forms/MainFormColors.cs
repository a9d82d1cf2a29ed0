/*
 * Theme model and the Colors-tab logic of the main form. A theme maps each eThemeItems entry to a
 * background and foreground pair. _setTheme loads a copy of a named theme into Global.theme, fills
 * dgvColors with one row per item, and calls _applyTheme, which paints every control through
 * ApplyColorsToForm and then fixes up the grid and the other views. The button handlers edit,
 * save, export, import and delete themes, and each ends in _setTheme, _applyTheme or _saveTheme.
 * The counter _ignoreDgvColorChanged is raised around code that changes the theme combo box, so
 * its SelectedIndexChanged handler does nothing during those changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using static PoliteMangadexDL.Database;
using PoliteMangadexDL.UIElements;

namespace PoliteMangadexDL.Forms
{
  public partial class MainForm : Form
  {
    public delegate void ProgressUpdateCb( eProgressType type, string text, int value, int maximum );

    public delegate void RenameSeriesFolderCb( Series series, string newName, bool newH );

    public enum eProgressType
    {
      start,
      progress,
      done,
      error,
      queueStart,
      queueDone,
    }

    public enum eTabs
    {
      DLQueue,
      Series,
      NewSeries,
      Groups,
      Authors,
      OptionsGeneral,
      OptionsLogin,
      OptionsLanguage,
      OptionsSave,
      OptionsAdvanced,
      OptionsColor,
      OptionsNoDb,
    }

    #region Colors
    /// <summary>
    /// Declaration order sets the row order in dgvColors, because _setTheme walks Enum.GetValues;
    /// main must stay first, since btnThemeSetBg_Click reads its colour from row 0.
    /// </summary>
    public enum eThemeItems
    {
      main,
      nav,
      progDone,
      progNone,
      grid,
      list,
      listHeader,
      hiPri,
      loPri,
      done,
      error,
      retry,
      select,
      inactSelect,
      textBox,
      button,
      inactButton,
    }

    public class ThemeItem
    {
      public eThemeItems id;
      public Color bg;
      public Color fg;
    }

    /// <summary>
    /// readOnly turns off the Save and Delete buttons, and btnThemeDelete_Click returns early for
    /// such a theme.
    /// </summary>
    public class Theme
    {
      public string name;
      public bool readOnly;
      public Dictionary<eThemeItems, ThemeItem> items = new Dictionary<eThemeItems, ThemeItem>();

      /// <summary>
      /// A missing entry yields a fresh black-on-white item that is not added to items, so every
      /// lookup returns a value.
      /// </summary>
      public ThemeItem this[eThemeItems which]
      {
        get
        {
          if (items.TryGetValue( which, out ThemeItem item ))
            return item;
          else
            return new ThemeItem {id = which, bg = Color.Black, fg = Color.White};
        }
      }
    }
    #endregion

    #region Updates
    /// <summary>
    /// Returns false when no theme comes back for the name; Global.theme is then null and the grid
    /// is left as it was.
    /// </summary>
    private bool _setTheme( string name, bool save = true )
    {
      // A copy, so grid edits stay out of the stored theme until saved, and Cancel or choosing
      // another theme drops them.
      Global.theme = _copyTheme( _findTheme( name ) );
      if ( null == Global.theme ) return false;

      // Stays raised until the end, so setting cbThemeNames.Text below doesn't re-enter
      // cbThemeNames_SelectedIndexChanged and load the theme a second time.
      _ignoreDgvColorChanged++;

      cbThemeNames.Text = name;
      _themeHasChanges = false;
      btnThemeSave.Enabled = !Global.theme.readOnly;
      btnThemeDelete.Enabled = !Global.theme.readOnly;

      dgvColors.Rows.Clear();
      foreach ( eThemeItems item in Enum.GetValues( typeof( eThemeItems ) ) )
      {
        var idx = dgvColors.Rows.Add();
        var ti = Global.theme[ item ];
        // The info cell holds the ThemeItem object itself, so later handlers can change its
        // colours in place.
        dgvColors[colColorsInfo.Index, idx].Value = ti;
        dgvColors[colColorsName.Index, idx].Value = _themeDesc[item];
        dgvColors[colColorsBg.Index, idx].Value = ti.bg;
        dgvColors[colColorsFg.Index, idx].Value = ti.fg;
        dgvColors[colColorsExample.Index, idx].Value = _themeExample[ item ];
      }

      // The example cells take their colours from the Bg and Fg values just written, so this call
      // must come after the loop.
      _updateGridColors();

      _applyTheme();

      _ignoreDgvColorChanged--;
      return true;
    }

    /// <summary>
    /// Copies a row's Bg and Fg values onto its Example cell style as a preview; a read-only colour
    /// cell leaves that example colour unchanged. The casts expect the cells to hold Color values.
    /// </summary>
    private void _updateGridColorsRow( int rowidx )
    {
      if ( !dgvColors[colColorsBg.Index, rowidx].ReadOnly )
      {
        dgvColors[colColorsExample.Index, rowidx].Style.BackColor = (Color)dgvColors[colColorsBg.Index, rowidx].Value;
      }
      if ( !dgvColors[colColorsFg.Index, rowidx].ReadOnly )
      {
        dgvColors[colColorsExample.Index, rowidx].Style.ForeColor = (Color)dgvColors[colColorsFg.Index, rowidx].Value;
      }
    }

    private void _updateGridColors()
    {
      for ( int rowidx = 0 ; rowidx < dgvColors.RowCount ; rowidx++ )
        _updateGridColorsRow( rowidx );
    }

    /// <summary>
    /// Depth-first walk with an explicit stack that yields the root first and then its descendants.
    /// Children are pushed in Controls order and popped in reverse, so root with children A and B
    /// yields root, B and B's subtree, then A. It runs lazily as the caller enumerates.
    /// </summary>
    private static IEnumerable<Control> GetAllControls( Control root )
    {
      var stack = new Stack<Control>();
      stack.Push( root );
      while ( stack.Any() )
      {
        var control = stack.Pop();

        foreach ( Control child in control.Controls )
        {
          stack.Push( child );
        }
        yield return control;
      }
    }

    private void _applyTheme()
    {
      // This paints dgvColors like any DataGridView with the main background, so the list
      // background below must be set after it.
      ApplyColorsToForm( this );

      // HACK: fix up parts that are different
      dgvColors.BackgroundColor = Global.theme[ eThemeItems.list ].bg;
      foreach ( DataGridViewRow dvr in dgvColors.Rows )
      {
        dvr.DefaultCellStyle.ForeColor = Global.theme[ eThemeItems.main ].fg;
        dvr.DefaultCellStyle.BackColor = Global.theme[ eThemeItems.main ].bg;
      }

      // While header visual styles are on, the system style draws the headers and the HeaderCell
      // colours below don't show.
      dgvColors.EnableHeadersVisualStyles = false;
      foreach ( DataGridViewColumn col in dgvColors.Columns )
      {
        col.HeaderCell.Style.ForeColor = Global.theme[ eThemeItems.listHeader ].fg;
        col.HeaderCell.Style.BackColor = Global.theme[ eThemeItems.listHeader ].bg;
      }

      GroupsUpdateThemeColors();
      SeriesUpdateThemeColors();
      ChaptersUpdateColor();
      _dlQueue.UpdateColors();
    }

    /// <summary>
    /// Also used on the theme dialogs before they are shown. Form is matched with "is" and the
    /// other cases by exact type, so a subclass of, say, TextBox gets nothing unless
    /// _commonControlType lists it. The first matching branch wins.
    /// </summary>
    public static void ApplyColorsToForm( Control parent )
    {
      foreach ( var control in GetAllControls( parent ) )
      {
        var type = control.GetType();
        if ( control is Form || _commonControlType.Contains( type ) )
        {
          control.ForeColor = Global.theme[ eThemeItems.main ].fg;
          control.BackColor = Global.theme[ eThemeItems.main ].bg;
        }
        else if ( type == typeof( MenuStrip ) )
        {
          var menu = (MenuStrip)control;
          menu.ForeColor = Global.theme[ eThemeItems.main ].fg;
          menu.BackColor = Global.theme[ eThemeItems.main ].bg;
          // Colours only the top-level items and their direct drop-down entries; deeper submenus
          // are not reached.
          foreach ( ToolStripMenuItem item in menu.Items )
          {
            item.ForeColor = Global.theme[ eThemeItems.main ].fg;
            item.BackColor = Global.theme[ eThemeItems.main ].bg;
            foreach ( var subItem in item.DropDownItems )
            {
              if ( subItem is ToolStripMenuItem )
              {
                ( ( ToolStripMenuItem )subItem ).ForeColor = Global.theme[ eThemeItems.main ].fg;
                ( ( ToolStripMenuItem )subItem ).BackColor = Global.theme[ eThemeItems.main ].bg;
              }
              else if ( subItem is ToolStripSeparator )
              {
                ( ( ToolStripSeparator )subItem ).ForeColor = Global.theme[ eThemeItems.main ].fg;
                ( ( ToolStripSeparator )subItem ).BackColor = Global.theme[ eThemeItems.main ].bg;
              }
            }
          }
        }
        else if ( type == typeof( TreeView ) )
        {
          control.ForeColor = Global.theme[ eThemeItems.nav ].fg;
          control.BackColor = Global.theme[ eThemeItems.nav ].bg;
        }
        else if ( type == typeof( TextBox ) )
        {
          control.ForeColor = Global.theme[ eThemeItems.textBox ].fg;
          control.BackColor = Global.theme[ eThemeItems.textBox ].bg;
        }
        else if ( type == typeof( RoundedButton ) )
        {
          var btn = (RoundedButton)control;
          btn.ForeColor = Global.theme[ eThemeItems.button ].fg;
          btn.BackColor = Global.theme[ eThemeItems.button ].bg;
          btn.inactiveForeColor = Global.theme[ eThemeItems.inactButton ].fg;
          btn.inactiveBackColor = Global.theme[ eThemeItems.inactButton ].bg;
        }
        else if ( type == typeof( TextProgressBar ) )
        {
          var prog = (TextProgressBar)control;
          // Four new brushes are made on each call.
          prog.ActiveTextBrush = new SolidBrush( Global.theme[ eThemeItems.progDone ].fg );
          prog.InactiveTextBrush = new SolidBrush( Global.theme[ eThemeItems.progNone ].fg );
          prog.ActiveBackBrush = new SolidBrush( Global.theme[ eThemeItems.progDone ].bg );
          prog.InactiveBackBrush = new SolidBrush( Global.theme[ eThemeItems.progNone ].bg );
        }
        else if ( type == typeof( ComboBox ) )
        {
          var cb = (ComboBox)control;
          cb.FlatStyle = FlatStyle.Flat;
          cb.ForeColor = Global.theme[ eThemeItems.main ].fg;
          cb.BackColor = Global.theme[ eThemeItems.main ].bg;
        }
        else if ( type == typeof( DataGridView ) )
        {
          var grid = (DataGridView)control;
          grid.DefaultCellStyle.ForeColor = Global.theme[ eThemeItems.main ].fg;
          grid.DefaultCellStyle.BackColor = Global.theme[ eThemeItems.main ].bg;
          // For dgvColors, _applyTheme later replaces this background with the list colour.
          grid.BackgroundColor = Global.theme[ eThemeItems.main ].bg;
        }
        else if ( type == typeof( ListBox ) )
        {
          var lb = (ListBox)control;
          lb.ForeColor = Global.theme[ eThemeItems.main ].fg;
          lb.BackColor = Global.theme[ eThemeItems.main ].bg;
        }
      }
    }

    /// <summary>
    /// Repaints the form from the current Global.theme without saving it.
    /// </summary>
    private void btnColorsApply_Click(object sender, EventArgs e)
    {
      _applyTheme();
    }

    /// <summary>
    /// Reloads the theme by name, dropping any edits made to the in-memory copy.
    /// </summary>
    private void btnColorsCancel_Click(object sender, EventArgs e)
    {
      _setTheme(Global.theme.name);
    }
    private void cbThemeNames_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The change came from code, not from the user.
      if ( _ignoreDgvColorChanged > 0 ) return;

      if ( _themeHasChanges )
      {
        var res = MessageBox.Show( "Lose changes to current theme?", "Theme Change", MessageBoxButtons.OKCancel );
        if ( res != DialogResult.OK )
        {
          // The list shows the theme that stays.
          _ignoreDgvColorChanged++;
          cbThemeNames.Text = Global.theme.name;
          _ignoreDgvColorChanged--;
          return;
        }
      }

      _ignoreDgvColorChanged++;

      _setTheme( cbThemeNames.Text );
      // Set after loading, so the box shows the name that the loaded theme actually carries.
      cbThemeNames.Text = Global.theme.name;

      // A chosen theme is stored in the settings at once, not just when the theme is saved.
      Global.settings.theme = Global.theme.name;
      Global.settings.Save( Global.db );

      _ignoreDgvColorChanged--;
    }

    /// <summary>
    /// Copies the main row's background to every item in _setBgItems, in both the grid cell and the
    /// ThemeItem object. Example: if main's bg is dark grey, each listed row's Bg cell and preview
    /// turn dark grey, the theme is marked as changed, and the form is repainted.
    /// </summary>
    private void btnThemeSetBg_Click(object sender, EventArgs e)
    {
      var color = (Color)dgvColors[colColorsBg.Index, 0].Value;
      for (int i = 0; i < dgvColors.RowCount; i++ )
      {
        var item = (ThemeItem)dgvColors[colColorsInfo.Index, i].Value;
        if (_setBgItems.Contains(item.id))
        {
          dgvColors[colColorsBg.Index, i].Value = color;
          item.bg = color;
          _updateGridColorsRow( i );
          _themeHasChanges = true;
        }
      }

      _applyTheme();
    }

    private void btnThemeSaveNew_Click( object sender, EventArgs e )
    {
      // All theme names, built-in and user, go to the dialog.
      var names = _builtInThemes.Select( t => t.name ).ToList();
      names.AddRange( _themes.Keys );

      var form = new NewTheme( Global.theme.name, names );
      ApplyColorsToForm( form );
      Global.CenterForm( this, form );
      if ( form.ShowDialog() != DialogResult.OK ) return;

      // The copy keeps any unsaved edits and is always writable, so a read-only built-in theme can
      // serve as its base.
      var t = _copyTheme( Global.theme );
      t.name = form.name;
      t.readOnly = false;
      _themes[form.name] = t;

      _ignoreDgvColorChanged++;

      cbThemeNames.Items.Add( form.name );
      cbThemeNames.Text = form.name;
      _themeHasChanges = false;
      // Loading through _setTheme makes Global.theme a fresh copy and sets the Save and Delete
      // buttons for a writable theme.
      _setTheme( form.name );

      _ignoreDgvColorChanged--;

      _saveTheme();
    }

    private void btnThemeSave_Click( object sender, EventArgs e )
    {
      _saveTheme();
    }
    /// <summary>
    /// Builds "name= item:fgbg:colType:color; item:fgbg:colType:color; =", one entry per database
    /// item. For a theme "Dark" with two items that gives "Dark= a:b:c:d; e:f:g:h; =".
    /// </summary>
    private void btnThemeExport_Click(object sender, EventArgs e)
    {
      var sb = new StringBuilder();

      sb.Append( Global.theme.name );
      sb.Append( "=" );
      foreach ( var dbItem in _getDbItemsForTheme() )
        sb.Append( $" {dbItem.item}:{dbItem.fgbg}:{dbItem.colType}:{dbItem.color};" );
      sb.Append( " =" );

      var form = new ThemeExport( sb.ToString() );
      ApplyColorsToForm( form );
      Global.CenterForm( this, form );
      form.ShowDialog();
    }

    private void btnThemeImport_Click(object sender, EventArgs e)
    {
      // The dialog gets the parser as a callback; after OK the text is parsed again here to get
      // the Theme.
      var form = new ThemeImport( new GetThemeFromImportCb( GetThemeFromImport ) );
      ApplyColorsToForm( form );
      Global.CenterForm( this, form );
      if ( form.ShowDialog() != DialogResult.OK ) return;

      GetThemeFromImport( form.import, out Theme t );
      // A result with a blank name or no items is dropped without changes.
      if ( string.IsNullOrWhiteSpace( t.name ) || t.items.Count == 0 ) return;

      _ignoreDgvColorChanged++;

      // An existing user theme with the same name is replaced, and keeps its one list entry.
      _themes[t.name] = t;
      if ( !cbThemeNames.Items.Contains( t.name ) ) cbThemeNames.Items.Add( t.name );
      cbThemeNames.Text = t.name;
      _themeHasChanges = false;
      _setTheme( t.name );

      _ignoreDgvColorChanged--;

      _saveTheme();
    }

    public delegate string GetThemeFromImportCb(string import, out Theme t);
    #endregion

    #region Delete
    /// <summary>
    /// Checks readOnly itself rather than relying on the disabled button.
    /// </summary>
    private void btnThemeDelete_Click(object sender, EventArgs e)
    {
      if ( Global.theme.readOnly ) return;

      var res = MessageBox.Show( $"Delete Theme '{Global.theme.name}'?  There is no Undo.", "", MessageBoxButtons.OKCancel );
      if ( res != DialogResult.OK ) return;

      // The theme is removed from memory and from the database before the tab is rebuilt.
      _themes.Remove( Global.theme.name );
      Global.db.DeleteTheme( Global.theme.name );

      ColorTabOnNewDb();
    }
    #endregion
  }
}
