namespace PoliteMangadexDL
{
	// Defines stuff peculiar to Mangadex
	public partial class MangaDexComplex : SiteComplex
	{
	}
}
