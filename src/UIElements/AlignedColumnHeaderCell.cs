using System.Drawing;
using System.Windows.Forms;

namespace PoliteMangadexDL.UIElements
{
	/// <summary>
	/// A column header drawn with its own alignment and without room kept for the sort glyph, so
	/// a centred or right-aligned header lines up with the cells below it.
	/// </summary>
	public class AlignedColumnHeaderCell : DataGridViewColumnHeaderCell
	{
		public DataGridViewContentAlignment Alignment { get; set; } = DataGridViewContentAlignment.MiddleLeft;

		public override object Clone()
		{
			var c = (AlignedColumnHeaderCell)base.Clone();
			c.Alignment = Alignment;
			return c;
		}

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
			DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
			DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
			DataGridViewPaintParts paintParts)
		{
			base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
				errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

			if ((paintParts & DataGridViewPaintParts.ContentForeground) == 0 || formattedValue is not string text)
				return;
			Rectangle b = BorderWidths(advancedBorderStyle);
			Rectangle r = new Rectangle(cellBounds.X + b.Left + 2, cellBounds.Y + b.Top, cellBounds.Width - b.Left - b.Right - 4, cellBounds.Height - b.Top - b.Bottom);
			TextRenderer.DrawText(graphics, text, cellStyle.Font, r, cellStyle.ForeColor, Flags(Alignment));
		}

		private static TextFormatFlags Flags(DataGridViewContentAlignment a)
		{
			TextFormatFlags f = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
			string s = a.ToString();
			f |= s.EndsWith("Center") ? TextFormatFlags.HorizontalCenter : s.EndsWith("Right") ? TextFormatFlags.Right : TextFormatFlags.Left;
			f |= s.StartsWith("Top") ? TextFormatFlags.Top : s.StartsWith("Bottom") ? TextFormatFlags.Bottom : TextFormatFlags.VerticalCenter;
			return f;
		}

		/// <summary>
		/// Gives the column an aligned header; with alignCells its cells take the same alignment.
		/// </summary>
		public static AlignedColumnHeaderCell Replace(DataGridViewColumn col, DataGridViewContentAlignment alignment, bool alignCells)
		{
			var cell = new AlignedColumnHeaderCell { Alignment = alignment, Value = col.HeaderText };
			cell.Style = col.HeaderCell.Style.Clone();
			col.HeaderCell = cell;
			if (alignCells)
				col.DefaultCellStyle.Alignment = alignment;
			return cell;
		}

		/// <summary>
		/// Centres the check-box columns of the grid: their cells with centerCb, their headers
		/// with centerHeader. Returns how many columns were changed.
		/// </summary>
		public static int CenterDgvCbCols(DataGridView dgv, bool centerCb = true, bool centerHeader = true)
		{
			int n = 0;
			foreach (DataGridViewColumn col in dgv.Columns)
			{
				if (col is not DataGridViewCheckBoxColumn)
					continue;
				if (centerCb)
					col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
				if (centerHeader && col.HeaderCell is not AlignedColumnHeaderCell)
					Replace(col, DataGridViewContentAlignment.MiddleCenter, false);
				n++;
			}
			return n;
		}
	}
}
