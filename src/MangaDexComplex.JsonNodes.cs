using System.Collections.Concurrent;
using System.IO.Compression;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Web;
using System.Windows.Forms;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PoliteMangadexDL;

public partial class MangaDexComplex : SiteComplex
{
	// The relationships array of a manga node, directly or from its data
	private static dynamic? _findRelationships(dynamic node)
	{
		// A top-level list wins over one in the data section, which is consulted only when the top
		// level has none.
		if (node.relationships != null)
		{
			return node.relationships;
		}
		if (node.data != null)
		{
			// Still null when the data section lacks relationships.
			return node.data.relationships;
		}
		return null;
	}

	// The id of a node, directly or from its data
	private static string? _findId(dynamic node)
	{
		if (node.id != null)
		{
			return node.id;
		}
		if (node.data != null)
		{
			return (string)node.data.id;
		}
		return null;
	}
}
