// PLACEHOLDER until the "Colour themes" issue: declarations only, so the program compiles and starts.
using System.Collections.Generic;
using System.Windows.Forms;

namespace PoliteMangadexDL.Forms
{
	public partial class MainForm
	{
		private static readonly string[] _knownThemes = {
		    "*Perfect Blue= main:fg:name:Black; main:bg:rgb:#DCE6F2; nav:fg:name:Black; nav:bg:rgb:#C5D5EA; progDone:fg:name:White; progDone:bg:rgb:#2E5C8A; progNone:fg:name:Black; progNone:bg:rgb:#DCE6F2; grid:fg:rgb:#9FB6D3; grid:bg:rgb:#DCE6F2; list:fg:name:Black; list:bg:name:White; listHeader:fg:name:Black; listHeader:bg:rgb:#C5D5EA; hiPri:fg:rgb:#00008B; hiPri:bg:rgb:#E8F0FF; loPri:fg:name:Gray; loPri:bg:name:White; done:fg:name:DarkGreen; done:bg:rgb:#E6F4E6; error:fg:name:DarkRed; error:bg:rgb:#FBE3E3; retry:fg:rgb:#8A5A00; retry:bg:rgb:#FFF4D6; select:fg:name:White; select:bg:rgb:#3A6EA5; inactSelect:fg:name:Black; inactSelect:bg:rgb:#B0C4DE; textBox:fg:name:Black; textBox:bg:name:White; button:fg:name:White; button:bg:rgb:#3A6EA5; inactButton:fg:name:Gray; inactButton:bg:rgb:#C8D2DE; =",
		};
	}

	public class NewTheme : Form { public string name = ""; public NewTheme(string current, List<string> names) { } }
	public class ThemeExport : Form { public ThemeExport(string text) { } }
	public class ThemeImport : Form { public string import = ""; public ThemeImport(MainForm.GetThemeFromImportCb cb) { } }
}

namespace ColorPickerCombo
{
	public class ColorPickerColumn : DataGridViewColumn
	{
		public ColorPickerColumn() : base(new DataGridViewTextBoxCell()) { }
	}
}
