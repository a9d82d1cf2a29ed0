/*
 * Builds one list row, a 40-pixel-high panel holding a label; callers place the row by adding
 * pnlNewSeries, then fill it through the setters.
 */
namespace PoliteMangadexDL.Forms
{
    /// <summary>
    /// One row of the New Series tab: a panel holding the series' name.
    /// </summary>
    public class MainNewSeriesPanel
    {
        /// <summary>
        /// Anchored left and right, the row widens with its container.
        /// </summary>
        public readonly Panel pnlNewSeries = new() { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Height = 40, Margin = new Padding(3) };
        private readonly Label _lblName = new() { AutoSize = true, Location = new Point(8, 10) };

        public MainNewSeriesPanel()
        {
            pnlNewSeries.Controls.Add(_lblName);
        }

        public Color BackColor
        {
            get => pnlNewSeries.BackColor;
            set => pnlNewSeries.BackColor = value;
        }

        public void SetBGColor(Color c) => BackColor = c;

        public void SetSeriesName(string name) => _lblName.Text = name;

        /// <summary>
        /// The one-argument overload leaves the label's colour as it was.
        /// </summary>
        public void SetSeriesName(string name, Color c)
        {
            _lblName.Text = name;
            _lblName.ForeColor = c;
        }
    }
}
