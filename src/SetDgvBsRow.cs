using System.Data;

namespace PoliteMangadexDL;

/// <summary>
/// Posición en la <see cref="BindingSource"/> (respetando el filtro RowFilter) y viewport del DataGridView.
/// </summary>
internal static class SetDgvBsRow
{
    /// <param name="fromTop">Fila visible en el viewport (0 = fila más arriba).</param>
    public static int To(DataGridView dgv, DataRow row, int fromTop = 2)
    {
        // Only a BindingSource-bound grid is handled; any other data source returns -1 without
        // moving anything.
        if (dgv.DataSource is not BindingSource bs)
        {
            return -1;
        }

        for (var i = 0; i < bs.Count; i++)
        {
            if (bs[i] is DataRowView drv && drv.Row == row)
            {
                bs.Position = i;
                // Scrolls so the row sits fromTop rows below the top, clamped at zero: index 1
                // with fromTop 2 scrolls to row 0.
                var dgvIdx = Math.Max(0, i - fromTop);
                Global.InvokeIfRequired(dgv, () => { dgv.FirstDisplayedScrollingRowIndex = dgvIdx; });
                return i;
            }
        }

        // -1 also when the row is filtered out.
        return -1;
    }
}
