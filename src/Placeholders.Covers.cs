// PLACEHOLDER until the "Covers" issue: declarations only, so the program compiles
// and starts.
namespace PoliteMangadexDL.Forms;

public partial class MainForm
{
    private void _loadCoverCb(object? state) { }
    private static byte[] ResizeImageToBytes(Bitmap bm, int maxSide) => [];
    private void menuSeriesRecheckCovers_Click(object sender, EventArgs e) { }
    private void btnResizeCovers_Click(object sender, EventArgs e) { }
}
