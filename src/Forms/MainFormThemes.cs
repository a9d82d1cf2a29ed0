/*
 * Holds the built-in colour themes as export text and a helper that makes independent copies of a
 * theme. Each string starts with the theme name and "=", then lists entries of the form item:fg or
 * bg:kind:value, ending with a closing "=". The kinds are name (a named colour), rgb (a hex
 * colour) and sys (a system colour). Every built-in name starts with "*", and each theme sets both
 * colours for every item. The "*System" theme takes most of its colours from the system palette,
 * so it follows the current system settings.
 */
namespace PoliteMangadexDL.Forms;

public partial class MainForm
{
    // The built-in themes, read-only, as export strings (see btnThemeExport_Click). "*Perfect Blue" is
    // the fallback when the stored theme is missing. Each sets fg and bg for every eThemeItems item.
    private static readonly string[] _knownThemes =
    [
        """
        *Perfect Blue=
          main:fg:name:Black;         main:bg:rgb:#DCE6F2;
          nav:fg:name:Black;          nav:bg:rgb:#C5D5EA;
          progDone:fg:name:White;     progDone:bg:rgb:#2E5C8A;
          progNone:fg:name:Black;     progNone:bg:rgb:#DCE6F2;
          grid:fg:rgb:#9FB6D3;        grid:bg:rgb:#DCE6F2;
          list:fg:name:Black;         list:bg:name:White;
          listHeader:fg:name:Black;   listHeader:bg:rgb:#C5D5EA;
          hiPri:fg:rgb:#00008B;       hiPri:bg:rgb:#E8F0FF;
          loPri:fg:name:Gray;         loPri:bg:name:White;
          done:fg:name:DarkGreen;     done:bg:rgb:#E6F4E6;
          error:fg:name:DarkRed;      error:bg:rgb:#FBE3E3;
          retry:fg:rgb:#8A5A00;       retry:bg:rgb:#FFF4D6;
          select:fg:name:White;       select:bg:rgb:#3A6EA5;
          inactSelect:fg:name:Black;  inactSelect:bg:rgb:#B0C4DE;
          textBox:fg:name:Black;      textBox:bg:name:White;
          button:fg:name:White;       button:bg:rgb:#3A6EA5;
          inactButton:fg:name:Gray;   inactButton:bg:rgb:#C8D2DE;
        =
        """,
        """
        *Dark=
          main:fg:rgb:#E0E0E0;        main:bg:rgb:#1E1E1E;
          nav:fg:rgb:#D4D4D4;         nav:bg:rgb:#252526;
          progDone:fg:name:White;     progDone:bg:rgb:#0E639C;
          progNone:fg:rgb:#D4D4D4;    progNone:bg:rgb:#333337;
          grid:fg:rgb:#3F3F46;        grid:bg:rgb:#1E1E1E;
          list:fg:rgb:#DCDCDC;        list:bg:rgb:#252526;
          listHeader:fg:rgb:#E0E0E0;  listHeader:bg:rgb:#333337;
          hiPri:fg:rgb:#9CDCFE;       hiPri:bg:rgb:#1E2A3C;
          loPri:fg:rgb:#808080;       loPri:bg:rgb:#252526;
          done:fg:rgb:#8FD18F;        done:bg:rgb:#1E3320;
          error:fg:rgb:#F48771;       error:bg:rgb:#3C1E1E;
          retry:fg:rgb:#E5C07B;       retry:bg:rgb:#3A3320;
          select:fg:name:White;       select:bg:rgb:#094771;
          inactSelect:fg:rgb:#E0E0E0; inactSelect:bg:rgb:#3A3D41;
          textBox:fg:rgb:#E0E0E0;     textBox:bg:rgb:#2D2D30;
          button:fg:name:White;       button:bg:rgb:#0E639C;
          inactButton:fg:rgb:#808080; inactButton:bg:rgb:#3A3A3A;
        =
        """,
        """
        *Light Grey=
          main:fg:name:Black;         main:bg:rgb:#E8E8E8;
          nav:fg:name:Black;          nav:bg:rgb:#DADADA;
          progDone:fg:name:White;     progDone:bg:name:DimGray;
          progNone:fg:name:Black;     progNone:bg:rgb:#E8E8E8;
          grid:fg:name:Silver;        grid:bg:rgb:#E8E8E8;
          list:fg:name:Black;         list:bg:name:WhiteSmoke;
          listHeader:fg:name:Black;   listHeader:bg:name:Gainsboro;
          hiPri:fg:name:Navy;         hiPri:bg:rgb:#F0F4FA;
          loPri:fg:name:Gray;         loPri:bg:name:WhiteSmoke;
          done:fg:name:DarkGreen;     done:bg:rgb:#E8F3E8;
          error:fg:name:DarkRed;      error:bg:rgb:#F8E4E4;
          retry:fg:rgb:#8A5A00;       retry:bg:rgb:#FAF0DC;
          select:fg:name:White;       select:bg:rgb:#5A5A5A;
          inactSelect:fg:name:White;  inactSelect:bg:name:Gray;
          textBox:fg:name:Black;      textBox:bg:name:White;
          button:fg:name:White;       button:bg:rgb:#6E6E6E;
          inactButton:fg:name:DarkGray; inactButton:bg:name:Gainsboro;
        =
        """,
        """
        *System=
          main:fg:sys:ControlText;    main:bg:sys:Control;
          nav:fg:sys:WindowText;      nav:bg:sys:Window;
          progDone:fg:sys:HighlightText; progDone:bg:sys:Highlight;
          progNone:fg:sys:ControlText; progNone:bg:sys:Control;
          grid:fg:sys:ControlDark;    grid:bg:sys:Window;
          list:fg:sys:WindowText;     list:bg:sys:Window;
          listHeader:fg:sys:ControlText; listHeader:bg:sys:Control;
          hiPri:fg:sys:HotTrack;      hiPri:bg:sys:Window;
          loPri:fg:sys:GrayText;      loPri:bg:sys:Window;
          done:fg:name:DarkGreen;     done:bg:sys:Window;
          error:fg:name:DarkRed;      error:bg:sys:Window;
          retry:fg:name:DarkGoldenrod; retry:bg:sys:Window;
          select:fg:sys:HighlightText; select:bg:sys:Highlight;
          inactSelect:fg:sys:HighlightText; inactSelect:bg:sys:GrayText;
          textBox:fg:sys:WindowText;  textBox:bg:sys:Window;
          button:fg:sys:HighlightText; button:bg:sys:Highlight;
          inactButton:fg:sys:GrayText; inactButton:bg:sys:ControlLight;
        =
        """,
    ];

    /// <summary>
    /// Returns null for null input. Otherwise it builds a new dictionary with a new ThemeItem for
    /// each entry, so editing the copy's items never changes the original theme. The keys, id, fg
    /// and bg are assigned as they stand. readOnly is copied too, so a copy of a built-in theme
    /// stays read-only until the caller clears it.
    /// </summary>
    private static Theme _copyTheme(Theme t) => t == null ? null : new Theme
    {
        name = t.name,
        readOnly = t.readOnly,
        items = t.items.ToDictionary(i => i.Key, i => new ThemeItem { id = i.Value.id, fg = i.Value.fg, bg = i.Value.bg }),
    };
}
