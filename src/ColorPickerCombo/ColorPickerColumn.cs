using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ColorPickerCombo
{
  /// <summary>
  /// A grid column whose cells hold a Color, shown as a swatch and its name, and edited by picking
  /// from a drop-down of the named and system colours.
  /// </summary>
  public class ColorPickerColumn : DataGridViewColumn
  {
    public ColorPickerColumn() : base( new ColorPickerCell() ) { }
  }

  public class ColorPickerCell : DataGridViewCell
  {
    public override Type EditType => typeof( ColorPickerEditingControl );
    public override Type ValueType => typeof( Color );
    public override Type FormattedValueType => typeof( string );

    /// <summary>
    /// Named and system colours go by their name, any other colour as #RRGGBB.
    /// </summary>
    public static string ColorName( Color c ) => c.IsNamedColor ? c.Name : $"#{c.R:X2}{c.G:X2}{c.B:X2}";

    public static Color ColorFromName( string name ) => name.StartsWith( "#" )
      ? Color.FromArgb( int.Parse( name.Substring( 1 ), NumberStyles.HexNumber ) | unchecked( (int)0xFF000000 ) )
      : Color.FromName( name );

    protected override object GetFormattedValue( object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
      TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context )
      => value is Color c ? ColorName( c ) : "";

    public override object ParseFormattedValue( object formattedValue, DataGridViewCellStyle cellStyle,
      TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter )
      => ColorFromName( (string)formattedValue );

    public override void InitializeEditingControl( int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle )
    {
      base.InitializeEditingControl( rowIndex, initialFormattedValue, dataGridViewCellStyle );
      ( (ColorPickerEditingControl)DataGridView.EditingControl ).SetColor( GetValue( rowIndex ) is Color c ? c : Color.Empty );
    }

    public override void DetachEditingControl()
    {
      base.DetachEditingControl();
      // Mono's grid leaves the control where it was (its own cells remove it through an internal
      // setter), so it is hidden here; the next edit shows it again.
      if ( DataGridView?.EditingControl?.Parent == DataGridView )
        DataGridView.EditingControl.Visible = false;
    }

    protected override Size GetPreferredSize( Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize )
      => TextRenderer.MeasureText( graphics, GetValue( rowIndex ) is Color c ? ColorName( c ) : "", cellStyle.Font )
         + new Size( ColorPickerEditingControl.SwatchWidth + 12, 8 );

    protected override void Paint( Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
      DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle,
      DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts )
    {
      bool selected = ( cellState & DataGridViewElementStates.Selected ) != 0;
      using ( var brush = new SolidBrush( selected ? cellStyle.SelectionBackColor : cellStyle.BackColor ) )
        graphics.FillRectangle( brush, cellBounds );
      PaintBorder( graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle );
      if ( value is Color c )
        ColorPickerEditingControl.DrawColor( graphics, cellBounds, c, selected ? cellStyle.SelectionForeColor : cellStyle.ForeColor, cellStyle.Font );
    }
  }

  /// <summary>
  /// The drop-down that edits a ColorPickerCell. Picking a colour puts it in the cell at once and
  /// then marks the cell dirty, so a CurrentCellDirtyStateChanged handler reads the new Color from
  /// the cell's Value. Every pick raises that event once.
  /// </summary>
  public class ColorPickerEditingControl : ComboBox, IDataGridViewEditingControl, IDropDownDisplayAdapter
  {
    public const int SwatchWidth = 24;
    private static readonly Color[] _knownColors = Enum.GetValues( typeof( KnownColor ) ).Cast<KnownColor>().Select( Color.FromKnownColor ).ToArray();
    // Mono's NotifyCurrentCellDirty only repaints the cell, and .NET's raises the event only when
    // the cell was not dirty yet; this raises it in the other cases.
    private static readonly MethodInfo _onDirtyStateChanged = typeof( DataGridView ).GetMethod( "OnCurrentCellDirtyStateChanged", BindingFlags.Instance | BindingFlags.NonPublic );
    private int _setting;

    public ColorPickerEditingControl()
    {
      DropDownStyle = ComboBoxStyle.DropDownList;
      DrawMode = DrawMode.OwnerDrawFixed;
      MaxDropDownItems = 16;
      DropDownWidth = 200;
    }

    public static void DrawColor( Graphics g, Rectangle bounds, Color color, Color fore, Font font )
    {
      var swatch = new Rectangle( bounds.X + 3, bounds.Y + 3, SwatchWidth, bounds.Height - 7 );
      using ( var brush = new SolidBrush( color ) )
        g.FillRectangle( brush, swatch );
      using ( var pen = new Pen( fore ) )
        g.DrawRectangle( pen, swatch );
      TextRenderer.DrawText( g, ColorPickerCell.ColorName( color ), font, new Rectangle( swatch.Right + 4, bounds.Y, bounds.Right - swatch.Right - 4, bounds.Height ),
        fore, TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine );
    }

    /// <summary>
    /// Fills the list with the known colours plus this one, and selects it, without telling the grid.
    /// </summary>
    public void SetColor( Color color )
    {
      _setting++;
      Items.Clear();
      if ( !_knownColors.Contains( color ) )
        Items.Add( color );
      Items.AddRange( _knownColors.Cast<object>().ToArray() );
      SelectedItem = color;
      _setting--;
    }

    protected override void OnDrawItem( DrawItemEventArgs e )
    {
      e.DrawBackground();
      if ( e.Index >= 0 )
        DrawColor( e.Graphics, e.Bounds, (Color)Items[e.Index], ( e.State & DrawItemState.Selected ) != 0 ? SystemColors.HighlightText : ForeColor, Font );
    }

    protected override void OnSelectedIndexChanged( EventArgs e )
    {
      base.OnSelectedIndexChanged( e );
      DataGridView grid = EditingControlDataGridView;
      if ( _setting > 0 || grid?.CurrentCell == null )
        return;
      EditingControlValueChanged = true;
      grid.CurrentCell.Value = grid.CurrentCell.ParseFormattedValue( EditingControlFormattedValue, grid.CurrentCell.InheritedStyle, null, null );
      bool wasClean = !grid.IsCurrentCellDirty;
      grid.NotifyCurrentCellDirty( true );
      if ( !wasClean || !grid.IsCurrentCellDirty )
        _onDirtyStateChanged.Invoke( grid, new object[] { EventArgs.Empty } );
      // A handler may restyle the row, which Mono does not repaint by itself.
      grid.InvalidateRow( grid.CurrentCell.RowIndex );
    }

    protected override void OnDropDown( EventArgs e ) { base.OnDropDown( e ); DropDownAppearanceChanged?.Invoke( this, e ); }
    protected override void OnDropDownClosed( EventArgs e ) { base.OnDropDownClosed( e ); DropDownAppearanceChanged?.Invoke( this, e ); }

    // IDropDownDisplayAdapter: the drop-down's appearance is whether its list is shown.
    public Color Color { get => SelectedItem is Color c ? c : Color.Empty; set { if ( !Items.Contains( value ) ) Items.Insert( 0, value ); SelectedItem = value; } }
    public bool HasDropDownAppearance { get => DroppedDown; set => DroppedDown = value; }
    public event EventHandler DropDownAppearanceChanged;
    public Control Adaptee => this;

    // IDataGridViewEditingControl
    public DataGridView EditingControlDataGridView { get; set; }
    public object EditingControlFormattedValue { get => ColorPickerCell.ColorName( Color ); set => Color = ColorPickerCell.ColorFromName( (string)value ); }
    public int EditingControlRowIndex { get; set; }
    public bool EditingControlValueChanged { get; set; }
    public Cursor EditingPanelCursor => Cursors.Default;
    public bool RepositionEditingControlOnValueChange => false;
    public object GetEditingControlFormattedValue( DataGridViewDataErrorContexts context ) => EditingControlFormattedValue;
    public void PrepareEditingControlForEdit( bool selectAll ) { }

    public void ApplyCellStyleToEditingControl( DataGridViewCellStyle style )
    {
      Font = style.Font;
      ForeColor = style.ForeColor;
      BackColor = style.BackColor;
    }

    public bool EditingControlWantsInputKey( Keys keyData, bool dataGridViewWantsInputKey )
      => ( keyData & Keys.KeyCode ) is Keys.Up or Keys.Down or Keys.PageUp or Keys.PageDown or Keys.Home or Keys.End or Keys.F4 || !dataGridViewWantsInputKey;
  }
}
