/*
 * Holds state shared across the program (settings, database path, name formatters, UI callbacks
 * and theme) plus helpers for file names, form placement and DataGridView sorting and layout. Init
 * must run first, because SanitizeFilename depends on the settings and on the character map it
 * completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL {
  public static class Global {
    //Public
    public const string defaultDbFile = "PMDL.db";
    public static readonly bool LOCAL_DEBUG = false;
    public static bool closing = false;
    public static string dbFile = "";
    public static Settings settings;
    public static readonly Selnotro selnotro = new Selnotro();
    public static Database db;
    public static NameFormatter nameFormatter;
    public static NameFormatter hNameFormatter;
    public static NameFormatter progressFormatter;
    public static NameFormatter executeFormatter;
    public static readonly string lastUrl = "";
    public static readonly string userAgent = "PMDL " + VersionInfo.GetVersionString();
    public const int retryCount = 3;
    /// <summary>
    /// Status codes that end retrying in HttpQueue: a failed attempt with one of these is reported
    /// at once.
    /// </summary>
    public static readonly HashSet<System.Net.HttpStatusCode> dontRetryCodes = new HashSet<System.Net.HttpStatusCode>()
    {
      HttpStatusCode.NotFound, HttpStatusCode.Forbidden, HttpStatusCode.ServiceUnavailable
    };
    /// <summary>
    /// Replacements applied in turn by SanitizeFilename, so "a:b?" becomes "a;b"; SanitizeInit adds
    /// the remaining invalid characters, mapped to empty.
    /// </summary>
    static readonly Dictionary<string, string> _sanitizeChars = new Dictionary<string, string>()
    {
      {":", ";" },
      {"/", "_" },
      {"*", "@" },
      {"?", "" },
      {"\"", "'" },
      {"<", "(" },
      {">", ")" },
      {"|", "_" },
      {"\t", " " },
    };

    public const string UNKNOWN = "<unknown>";

    //Some optimizations
    public static readonly char[] commaChar = new char[1] { ',' };
    public static readonly char[] equalChar = new char[1] { '=' };
    public static readonly char[] periodChar = new char[1] { '.' };
    public static readonly char[] fslashChar = new char[1] { '/' };
    public static readonly char[] semiChar = new char[1] { ';' };
    public static readonly char[] colonChar = new char[1] { ':' };
    public static readonly char[] crlfChar = new char[2] { '\r', '\n' };

    //Out callbacks
    public static MainForm.ProgressUpdateCb progressUpdate;
    public static MainForm.RenameSeriesFolderCb renameSeriesFolder;

    public static DateTime NoTime = new System.DateTime(1999, 1, 1);

    public static MainForm.Theme theme;

    /* Code */

    /// <summary>
    /// Initialize non display settings
    /// </summary>
    public static void Init() {
      settings = new Settings(null);
      dbFile = FindDatabase.Location();
      SanitizeInit();
    }

    /// <summary>
    /// Each invalid file-name character not already mapped is dropped; the backslash entry is then
    /// removed so path separators pass through unchanged.
    /// </summary>
    static void SanitizeInit() {
      foreach(var ch in System.IO.Path.GetInvalidFileNameChars()) {
        if(!_sanitizeChars.ContainsKey(ch.ToString()))
          _sanitizeChars[ch.ToString()] = "";
      }
      _sanitizeChars.Remove("\\");
    }

    public static string SanitizeFilename(string name) {
      // Tildes are replaced only once settings exist; a null name stays null through every step.
      if(Global.settings != null && Global.settings.noTilde)
        name = name?.Replace('~', '_');
      return _sanitizeChars.Aggregate(name, (current, di) => current?.Replace(di.Key, di.Value));
    }

    /// <summary>
    /// Trims spaces around backslashes and drops a period before one, repeating until none remain.
    /// A 450-character name ending ".jpg" keeps its first 396 characters plus ".jpg", so the
    /// extension survives the 400-character cap.
    /// </summary>
    public static string FixFileDirName(string fileName) {
      while(fileName.Contains(" \\"))
        fileName = fileName.Replace(" \\", "\\");
      while(fileName.Contains("\\ "))
        fileName = fileName.Replace("\\ ", "\\");
      while(fileName.Contains(".\\"))
        fileName = fileName.Replace(@".\", @"\");
      if(fileName.Length > 400) {
        var ext = System.IO.Path.GetExtension(fileName);
        fileName = string.Concat(fileName.AsSpan(0, 400 - ext.Length), ext.AsSpan());
      }
      return fileName;
    }

    public static void CenterForm(Form parent, Form child) {
      // The gap is floored at 10, so a child larger than the parent sits 5 pixels in; an 800-wide
      // parent and 400-wide child put the child 200 pixels in.
      var x = Math.Max(parent.Width - child.Width, 10);
      var y = Math.Max(parent.Height - child.Height, 10);
      // Manual placement keeps this position when the child is shown.
      child.StartPosition = FormStartPosition.Manual;
      child.Top = parent.Top + y / 2;
      child.Left = parent.Left + x / 2;
    }

    public static DataGridViewAutoSizeColumnMode[] GetNormalDgvColumnStates(DataGridView dgv) {
      var result = new DataGridViewAutoSizeColumnMode[dgv.Columns.Count];
      for(int i = 0; i < result.Length; i++)
        result[i] = dgv.Columns[i].AutoSizeMode;
      return result;
    }

    /// <summary>
    /// Pass the returned modes to ResumeDgvUpdates to restore each column's auto-size setting.
    /// </summary>
    public static DataGridViewAutoSizeColumnMode[] PauseDgvUpdates(DataGridView dgv) {
      var result = GetNormalDgvColumnStates(dgv);
      dgv.SuspendLayout();
      for(var i = 0; i < result.Length; i++)
        dgv.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
      return result;
    }

    public static void ResumeDgvUpdates(DataGridView dgv, DataGridViewAutoSizeColumnMode[] oldState) {
      for(var i = 0; i < oldState.Length; i++)
        dgv.Columns[i].AutoSizeMode = oldState[i];
      dgv.ResumeLayout();
    }

    /// <summary>
    /// Compares two rows column by column, stopping at the first difference. Checkboxes compare as
    /// bools; text compares numerically when both parse as floats ("9" before "10"), else
    /// ordinally. A null cell ends the comparison at once, ordering first.
    /// </summary>
    public static int DgvNumericSortCols(DataGridView dgv, int row1, int row2, List<DataGridViewColumn> cols) {
      var result = 0;
      foreach(DataGridViewColumn column in cols) {
        if(dgv.Columns[column.Index] is DataGridViewCheckBoxColumn) {
          bool a = (bool)dgv[column.Index, row1].Value;
          bool b = (bool)dgv[column.Index, row2].Value;
          result = a.CompareTo(b);
        } else {
          var a = (string)dgv[column.Index, row1].Value;
          var b = (string)dgv[column.Index, row2].Value;
          if(a == null)
            return (b == null) ? 0 : -1;
          if(b == null)
            return 1;
          if(float.TryParse(a, out var av) && float.TryParse(b, out var bv))
            result = av.CompareTo(bv);
          else
            result = string.Compare(a, b, StringComparison.Ordinal);
        }

        if(result != 0)
          break;
      }
      return result;
    }

    //Call with: control.InvokeIfRequired(delegate{ do stuff });
    public static void InvokeIfRequired(this Control control, MethodInvoker action) {
      // Invoke runs the action synchronously on the control's UI thread.
      if(control.InvokeRequired)
        control.Invoke(action);
      else
        action();
    }
  }
}
