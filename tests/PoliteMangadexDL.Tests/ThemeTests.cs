/*
 * Exercises the main window's theme features: export and import round trips, the messages for bad
 * import strings, editing colours in the grid, Apply and Cancel, choosing a theme, Set Background,
 * the import dialog, and deleting a built-in theme. Import binds the private static
 * GetThemeFromImport by reflection; it returns an empty string on success and an error text
 * otherwise. Buttons are driven by calling their click handlers through TestSupport.Call, and
 * modal dialogs are answered from WithDialog. Each test builds a shown MainForm on a fresh
 * database file and closes the database at the end.
 */
using ColorPickerCombo;
using PoliteMangadexDL.Forms;
using static PoliteMangadexDL.Forms.MainForm;

namespace PoliteMangadexDL.Tests
{
    public class ThemeTests
    {
        // The callback the import dialog gets.
        private static readonly GetThemeFromImportCb Import = (GetThemeFromImportCb)Delegate.CreateDelegate(typeof(GetThemeFromImportCb),
            typeof(MainForm).GetMethod("GetThemeFromImport", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!);

        // Runs open (which shows dialog T modally) and drives the dialog once it is up.
        private static void WithDialog<T>(Action open, Action<T> drive) where T : Form
        {
            // open blocks while the modal dialog runs its message loop. That loop raises
            // Application.Idle, which is where drive gets to act on the dialog.
            Exception? failure = null;
            EventHandler? idle = null;
            idle = (s, e) =>
            {
                // Idle fires repeatedly, so the handler waits until a visible T exists. It then
                // unsubscribes first so drive runs only once.
                if (Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible) is not T dialog)
                    return;
                Application.Idle -= idle;
                try { drive(dialog); }
                catch (Exception x) { failure = x; dialog.Close(); }
            };
            Application.Idle += idle;
            open();
            // Also unsubscribes in the case where no dialog ever appeared.
            Application.Idle -= idle;
            if (failure != null)
                throw failure;
        }

        private static MainForm NewMainForm()
        {
            TestSupport.NewDbFile();
            var form = new MainForm();
            // Showing the form creates its window and control handles before a test drives its
            // controls.
            form.Show();
            return form;
        }

        [Fact]
        public void ExportThenImportGivesBackTheSameColours()
        {
            using var form = NewMainForm();
            foreach (Theme builtIn in TestSupport.Get<List<Theme>>(form, "_builtInThemes"))
            {
                // Makes each built-in theme current so the export dialog shows its text. Every
                // item's foreground and background must survive the round trip unchanged.
                TestSupport.Call(form, "_setTheme", builtIn.name, true);
                string export = "";
                WithDialog<ThemeExport>(() => TestSupport.Call(form, "btnThemeExport_Click", null, null),
                    d => { export = TestSupport.Get<TextBox>(d, "tbExport").Text; d.Close(); });

                Assert.Equal("", Import(export, out Theme t));
                Assert.Equal(builtIn.name, t.name);
                foreach (eThemeItems item in Enum.GetValues(typeof(eThemeItems)))
                    Assert.Equal((builtIn.items[item].fg, builtIn.items[item].bg), (t.items[item].fg, t.items[item].bg));
            }
            TestSupport.Call(form, "_closeDB");
        }

        /// <summary>
        /// Import strings take the form name=entries=, where each entry is item:fg-or-bg:type:value
        /// followed by a semicolon. Each row breaks one part, and the message names the offending
        /// entry and the part that failed.
        /// </summary>
        [Theory]
        [InlineData("x=main:fg:name:Black;", "Invalid string - did you include the closing '='?")]
        [InlineData("x=main:fg:Black;=", "Invalid: main:fg:Black")]
        [InlineData("x=nope:fg:name:Black;=", "Invalid: nope:fg:name:Black - Unknown Item")]
        [InlineData("x=main:fg:rgb:123456;=", "Invalid: main:fg:rgb:123456 - bad #RGB color")]
        [InlineData("x=main:fg:rgb:#GG0000;=", "Invalid: main:fg:rgb:#GG0000 - bad #RGB red")]
        [InlineData("x=main:fg:rgb:#00GG00;=", "Invalid: main:fg:rgb:#00GG00 - bad #RGB green")]
        [InlineData("x=main:fg:rgb:#0000GG;=", "Invalid: main:fg:rgb:#0000GG - bad #RGB blue")]
        [InlineData("x=main:fg:sys:window;=", "Invalid: main:fg:sys:window - Unknown SystemColor")]
        [InlineData("x=main:fg:name:Blackish;=", "Invalid: main:fg:name:Blackish - Unknown named Color")]
        [InlineData("x=main:fg:hsv:1;=", "Invalid: main:fg:hsv:1 - Unknown color type")]
        [InlineData("x=main:mid:name:Black;=", "Invalid: main:mid:name:Black - Not 'fg' or 'bg'")]
        public void ABadImportStringSaysWhy(string import, string error)
        {
            Assert.Equal(error, Import(import, out _));
        }

        // Save As New (the dialog refuses a name in use), pick a colour in the grid's drop-down, Save;
        // reading the themes back from the database gives the edited colour.
        [Fact]
        public void AThemeEditedInTheGridIsSavedAndReadBack()
        {
            using var form = NewMainForm();
            WithDialog<NewTheme>(() => TestSupport.Call(form, "btnThemeSaveNew_Click", null, null), d =>
            {
                var ok = TestSupport.Get<Button>(d, "btnOK");
                // OK starts disabled before any name is typed.
                Assert.False(ok.Enabled);
                TestSupport.Get<TextBox>(d, "tbName").Text = "Mine";
                ok.PerformClick();
            });
            // Saving as new makes the new theme current.
            Assert.Equal("Mine", Global.theme.name);

            var grid = TestSupport.Get<DataGridView>(form, "dgvColors");
            // Grid rows follow eThemeItems order, so casting main gives its row; the cell is in
            // the background column.
            grid.CurrentCell = grid[TestSupport.Get<ColorPickerColumn>(form, "colColorsBg").Index, (int)eThemeItems.main];
            grid.BeginEdit(false);
            ((IDropDownDisplayAdapter)grid.EditingControl).Color = Color.Red;
            Assert.Equal(Color.Red, Global.theme[eThemeItems.main].bg);
            TestSupport.Call(form, "btnThemeSave_Click", null, null);

            // ColorTabOnNewDb reloads _themes from the database, so the asserts check the stored
            // theme, including an item that was not edited.
            TestSupport.Call(form, "ColorTabOnNewDb");
            var mine = TestSupport.Get<Dictionary<string, Theme>>(form, "_themes")["Mine"];
            Assert.Equal(Color.Red, mine[eThemeItems.main].bg);
            Assert.Equal(Color.White, mine[eThemeItems.select].fg);
            TestSupport.Call(form, "_closeDB");
        }

        [Fact]
        public void CancelDropsAnEditThatWasApplied()
        {
            using var form = NewMainForm();
            var grid = TestSupport.Get<DataGridView>(form, "dgvColors");
            grid.CurrentCell = grid[TestSupport.Get<ColorPickerColumn>(form, "colColorsFg").Index, (int)eThemeItems.nav];
            grid.BeginEdit(false);
            ((IDropDownDisplayAdapter)grid.EditingControl).Color = Color.Red;
            // Apply pushes the edited nav foreground onto the tree's ForeColor. Cancel must then
            // undo both the theme value and the control colour.
            TestSupport.Call(form, "btnColorsApply_Click", null, null);
            Assert.Equal(Color.Red, TestSupport.Get<TreeView>(form, "tvMain").ForeColor);

            TestSupport.Call(form, "btnColorsCancel_Click", null, null);
            Assert.Equal(Color.Black, Global.theme[eThemeItems.nav].fg);
            Assert.Equal(Color.Black, TestSupport.Get<TreeView>(form, "tvMain").ForeColor);
            TestSupport.Call(form, "_closeDB");
        }

        [Fact]
        public void AChosenThemeIsAppliedAndKeptInSettings()
        {
            using var form = NewMainForm();
            // Setting SelectedItem applies the theme to the tree and saves its name. A new
            // Settings read from the database proves the name was stored.
            TestSupport.Get<ComboBox>(form, "cbThemeNames").SelectedItem = "*Dark";
            Assert.Equal(ColorTranslator.FromHtml("#252526"), TestSupport.Get<TreeView>(form, "tvMain").BackColor);
            Assert.Equal("*Dark", new Settings(Global.db).theme);
            TestSupport.Call(form, "_closeDB");
        }

        [Fact]
        public void SetBackgroundCopiesTheMainBackground()
        {
            using var form = NewMainForm();
            TestSupport.Call(form, "btnThemeSetBg_Click", null, null);
            // Only these four backgrounds follow main. select keeps its own background, which
            // differs from main in the starting theme.
            Assert.All([eThemeItems.nav, eThemeItems.list, eThemeItems.listHeader, eThemeItems.textBox],
                item => Assert.Equal(Global.theme[eThemeItems.main].bg, Global.theme[item].bg));
            Assert.NotEqual(Global.theme[eThemeItems.main].bg, Global.theme[eThemeItems.select].bg);
            TestSupport.Call(form, "_closeDB");
        }

        [Fact]
        public void ImportShowsWhyAStringIsBadThenAddsAndSavesTheTheme()
        {
            using var form = NewMainForm();
            WithDialog<ThemeImport>(() => TestSupport.Call(form, "btnThemeImport_Click", null, null), d =>
            {
                var text = TestSupport.Get<TextBox>(d, "tbImport");
                text.Text = "Mine= main:fg:name:Redish; =";
                TestSupport.Get<Button>(d, "btnOK").PerformClick();
                // The entry text is quoted untrimmed, so the space after '=' shows up as the
                // second space after "Invalid:". The dialog stays open for another try.
                Assert.Equal("Invalid:  main:fg:name:Redish - Unknown named Color", TestSupport.Get<Label>(d, "lblError").Text);
                text.Text = "Mine= main:fg:name:Red; =";
                TestSupport.Get<Button>(d, "btnOK").PerformClick();
            });
            // A valid string ends the dialog, makes the theme current and saves it.
            Assert.Equal(Color.Red, Global.theme[eThemeItems.main].fg);
            Assert.Contains("Mine", Global.db.GetAllThemeNames());
            // The theme gives no selection colours: the selected tree node is drawn with the fallback.
            var tree = TestSupport.Get<TreeView>(form, "tvMain");
            tree.SelectedNode = tree.Nodes[0];
            // Drawing the selected node into an off-screen bitmap must complete without throwing,
            // even though the theme has no selection colours.
            using (var bitmap = new Bitmap(200, 20))
            using (var graphics = Graphics.FromImage(bitmap))
                TestSupport.Call(form, "tvMain_DrawNode", tree,
                    new DrawTreeNodeEventArgs(graphics, tree.SelectedNode, new Rectangle(0, 0, 200, 20), TreeNodeStates.Selected));
            TestSupport.Call(form, "_closeDB");
        }

        [Fact]
        public void ABuiltInThemeCannotBeDeleted()
        {
            using var form = NewMainForm();
            TestSupport.Call(form, "_setTheme", "*Dark", true);
            // Deleting a built-in theme leaves it current and still listed.
            TestSupport.Call(form, "btnThemeDelete_Click", null, null);
            Assert.Equal("*Dark", Global.theme.name);
            Assert.Contains("*Dark", TestSupport.Get<ComboBox>(form, "cbThemeNames").Items.Cast<string>());
            TestSupport.Call(form, "_closeDB");
        }
    }
}
