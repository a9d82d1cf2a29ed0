namespace PoliteMangadexDL.Forms;

public partial class MainForm
{
    /// <summary>
    /// Fills the table with sample rows in set colors, once, on first view; rows start at 1, so
    /// table row 0 is left for whatever control is already there.
    /// </summary>
    private void InitNewSeries ()
    {
        if (_initedNewSeries)
            return;
        _initedNewSeries = true;

        int row = 1;

        MainNewSeriesPanel panel = new ();
        tblNewSeries.Controls.Add (panel.pnlNewSeries, 0, row++);
        panel.SetBGColor (Color.Pink);

        MainNewSeriesPanel panel2 = new ();
        panel2.SetBGColor (Color.Yellow);
        panel2.SetSeriesName ("My Little Hamster Can't Be This Yandere", Color.Red);
        tblNewSeries.Controls.Add (panel2.pnlNewSeries, 0, row++);

        MainNewSeriesPanel panel3 = new ();
        panel3.SetSeriesName ("Burnt Out OL and Caring Tentacle Beast");
        panel3.BackColor = Color.Green;
        tblNewSeries.Controls.Add (panel3.pnlNewSeries, 0, row++);

        MainNewSeriesPanel panel4 = new ();
        panel4.BackColor = Color.Red;
        tblNewSeries.Controls.Add (panel4.pnlNewSeries, 0, row++);

        // Selection starts at the first control in the table; the arrow keys below move it from
        // this index.
        _currentRow = 0;
        tblNewSeries.Controls [_currentRow].Select ();
    }

    /// <summary>
    /// Up and Down step through the table's controls and stop at either end; taking the key as an
    /// input key keeps it from moving focus out of the table, so the table goes on receiving keys.
    /// </summary>
    private void tblNewSeries_PreviewKeyDown (object sender, PreviewKeyDownEventArgs e)
    {
        Log.Append (RTLog.ELevel.DEBUG, e.KeyCode.ToString () + " " + _currentRow.ToString ());
        switch (e.KeyCode) {
        case Keys.Up:
            if (_currentRow <= 0)
                break;
            _currentRow--;
            tblNewSeries.Controls [_currentRow].Select ();
            tblNewSeries.Select ();
            e.IsInputKey = true;
            break;
        case Keys.Down:
            if (_currentRow >= tblNewSeries.Controls.Count - 1)
                break;
            _currentRow++;
            tblNewSeries.Controls [_currentRow].Select ();
            tblNewSeries.Select ();
            e.IsInputKey = true;
            break;
        }
    }
}
