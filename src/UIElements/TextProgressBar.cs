using System.Drawing;
using System.Windows.Forms;

namespace PoliteMangadexDL.UIElements
{
	/// <summary>
	/// A progress bar that draws its own text over the bar: CustomText, then "value/maximum" when
	/// ShowNumbers is set.
	/// </summary>
	public class TextProgressBar : ProgressBar
	{
		private string _customText = "";
		public string CustomText
		{
			get => _customText;
			set { _customText = value ?? ""; Invalidate(); }
		}

		private bool _showNumbers;
		public bool ShowNumbers
		{
			get => _showNumbers;
			set { _showNumbers = value; Invalidate(); }
		}

		public Brush ActiveTextBrush { get; set; } = Brushes.White;
		public Brush InactiveTextBrush { get; set; } = Brushes.Black;
		public Brush ActiveBackBrush { get; set; } = Brushes.SteelBlue;
		public Brush InactiveBackBrush { get; set; } = Brushes.LightGray;

		public TextProgressBar()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public string DisplayText => ShowNumbers ? $"{CustomText} {Value}/{Maximum}".Trim() : CustomText;

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle all = ClientRectangle;
			int doneWidth = Maximum > Minimum ? (int)((long)all.Width * (Value - Minimum) / (Maximum - Minimum)) : 0;
			Rectangle done = new Rectangle(all.X, all.Y, doneWidth, all.Height);

			g.FillRectangle(InactiveBackBrush, all);
			g.FillRectangle(ActiveBackBrush, done);

			string text = DisplayText;
			if (text.Length == 0)
				return;
			using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
			// The text is drawn twice, each time clipped to its part of the bar, so it stays
			// readable over both colours.
			Region old = g.Clip;
			g.SetClip(done);
			g.DrawString(text, Font, ActiveTextBrush, all, format);
			g.SetClip(new Rectangle(done.Right, all.Y, all.Width - done.Width, all.Height));
			g.DrawString(text, Font, InactiveTextBrush, all, format);
			g.Clip = old;
		}
	}
}
