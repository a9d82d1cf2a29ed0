// Stand-in for the MangaDex API/auth/at-home/uploads servers and the program-update page, for local runs and tests:
// the data file's shape (users, groups, authors, series with chapters, update page) and a solid-colour PNG maker.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StandInSite;

public class Data
{
    public int AccessTokenSeconds = 900;
    public List<User> Users = [];
    public List<Group> Groups = [];
    public List<Author> Authors = [];
    public List<Series> Series = [];
    public UpdatePage Update = new();

    public static Data Load(string file)
    {
        var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(file), new JsonSerializerOptions(JsonSerializerDefaults.Web) { IncludeFields = true })!;
        foreach (var s in data.Series)
        {
            // Generated chapters: id = first 24 characters of the series id + the number (12 digits).
            for (int n = 1; n <= (s.Generated?.Count ?? 0); n++)
            {
                var g = s.Generated!;
                s.Chapters.Add(new Chap { Id = s.Id[..24] + n.ToString("D12"), Volume = ((n - 1) / 10 + 1).ToString(), Chapter = n.ToString(),
                    Title = $"Chapter {n}", Group = g.Group, UpdatedAt = g.From.AddHours(g.Hours * n), Pages = g.Pages });
            }
            foreach (var c in s.Chapters)
            {
                c.Series = s;
                c.Hash = Md5Hex(c.Id);
            }
        }
        return data;
    }

    public static string Md5Hex(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
}

public class User
{
    public string Username = "", Password = "", ClientId = "", ClientSecret = "";
    public List<string> Follows = [];
}

public class Group
{
    public string Id = "", Name = "";
    public bool Official;
}

public class Author
{
    public string Id = "", Name = "";
}

public class Series
{
    public string Id = "", ContentRating = "safe";
    public Dictionary<string, string> Title = [];
    public bool Oneshot;
    public List<string> Authors = [], Artists = [];
    public Cover? Cover;
    public List<Chap> Chapters = [];
    public Generated? Generated;
}

public class Cover
{
    public string Id = "", FileName = "";
    public int Width = 400, Height = 600;
}

public class Generated
{
    public int Count, Hours = 12, Pages = 2;
    public string? Group;
    public DateTimeOffset From;
}

public class Chap
{
    public string Id = "", Language = "en";
    public string? Volume, Chapter, Title, Group;
    public DateTimeOffset UpdatedAt;
    public int Pages = 3;
    // Failure injection: the /athome host answers 503; these pages answer 404 once; chapter gone; empty page list.
    public bool AthomeFails, Deleted, NoPages;
    public List<int> FailPagesOnce = [], ColorPages = [];
    public Series Series = null!;
    public string Hash = "";

    public string File(int page) => $"{page}-{Data.Md5Hex(Id + "/" + page)[..8]}.png";
}

public class UpdatePage
{
    public string Version = "1.0.0";
    public List<string> Notes = [];
}

public static class Png
{
    public static byte[] Solid(int width, int height, byte r, byte g, byte b)
    {
        // Each row: filter byte 0, then r,g,b per pixel.
        int row = width * 3 + 1;
        var raw = new byte[row * height];
        for (int i = 0; i < raw.Length; i++)
            if (i % row != 0)
                raw[i] = ((i % row - 1) % 3) switch { 0 => r, 1 => g, _ => b };
        var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
            z.Write(raw);
        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        var ihdr = new byte[13];
        BE(ihdr, 0, (uint)width);
        BE(ihdr, 4, (uint)height);
        ihdr[8] = 8; // 8 bits per channel, colour type 2 (RGB)
        ihdr[9] = 2;
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var buf = new byte[data.Length + 12];
        BE(buf, 0, (uint)data.Length);
        Encoding.ASCII.GetBytes(type).CopyTo(buf, 4);
        data.CopyTo(buf, 8);
        uint crc = 0xFFFFFFFF;
        for (int i = 4; i < buf.Length - 4; i++)
        {
            crc ^= buf[i];
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        BE(buf, buf.Length - 4, ~crc);
        s.Write(buf);
    }

    static void BE(byte[] b, int at, uint v)
    {
        b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
    }
}
