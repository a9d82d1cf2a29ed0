using System;
using System.Drawing;
using System.Windows.Forms;

namespace PoliteMangadexDL
{
	/// <summary>
	/// The main window's saved position and size. Settings stores -99999 for a value never
	/// saved.
	/// </summary>
	public class FormPosSetting
	{
		public const int Unset = -99999;

		public Point Location { get; set; } = new Point(Unset, Unset);
		public Size Size { get; set; } = new Size(Unset, Unset);

		private static readonly Random _random = new Random();

		/// <summary>
		/// Restores the window at its saved place and size, at least minWidth x minHeight and kept
		/// on a screen.
		/// With jiggle the window is moved a few pixels (winJiggleMin to winJiggleMax) each time,
		/// and brought to the front.
		/// </summary>
		public void Apply(Form form, bool jiggle, int minWidth, int minHeight)
		{
			Size size = Size.Width > 0 && Size.Height > 0 ? Size : form.Size;
			size = new Size(Math.Max(size.Width, minWidth), Math.Max(size.Height, minHeight));
			Point loc = Location.X != Unset && Location.Y != Unset ? Location : form.Location;

			if (jiggle && Global.settings != null)
			{
				int min = Math.Max(0, Global.settings.winJiggleMin);
				int max = Math.Max(min, Global.settings.winJiggleMax);
				loc.Offset(_random.Next(min, max + 1) * (_random.Next(2) * 2 - 1), _random.Next(min, max + 1) * (_random.Next(2) * 2 - 1));
			}

			Rectangle area = Screen.GetWorkingArea(loc);
			size = new Size(Math.Min(size.Width, area.Width), Math.Min(size.Height, area.Height));
			loc = new Point(Math.Max(area.Left, Math.Min(loc.X, area.Right - size.Width)),
				Math.Max(area.Top, Math.Min(loc.Y, area.Bottom - size.Height)));

			form.StartPosition = FormStartPosition.Manual;
			form.WindowState = FormWindowState.Normal;
			form.Bounds = new Rectangle(loc, size);
			if (jiggle)
				form.BringToFront();
		}

		/// <summary>
		/// Takes the window's place; a minimized or maximized window's bounds are only taken when
		/// asked, since they are not where it is restored to.
		/// </summary>
		public void Save(Form form, bool anyState)
		{
			if (!anyState && form.WindowState != FormWindowState.Normal)
				return;
			Location = form.Location;
			Size = form.Size;
		}
	}
}
