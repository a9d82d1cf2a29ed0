// Stand-in for the MangaDex REST API (/api/...), its login server (/auth/realms/mangadex/.../token), the at-home page
// server (/athome/data/...), the uploads server (/uploads/data/..., /uploads/covers/...) and the program-update page
// (/pmd/...), for local runs and tests. Replies are computed from the data file; follows, read markers, reading
// statuses and tokens are kept in memory. GET /_state shows them; POST /_version?v=X changes the update page version.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandInSite;

public class Site(Data data, int? tokenSeconds, string? version, bool log)
{
    const string OneshotTag = "0234a31e-a729-4e28-9d6a-3f87c4966b9e";
    static readonly string[] DefaultRatings = ["safe", "suggestive", "erotica"];
    static readonly string[] Statuses = ["reading", "on_hold", "plan_to_read", "dropped", "re_reading", "completed"];
    static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    class UserState
    {
        public HashSet<string> Follows = [];
        public Dictionary<string, HashSet<string>> Read = [];
        public Dictionary<string, string> Statuses = [];
    }

    readonly object gate = new();
    readonly int accessSeconds = tokenSeconds ?? data.AccessTokenSeconds;
    string updateVersion = version ?? data.Update.Version;
    readonly Dictionary<string, UserState> users = data.Users.ToDictionary(u => u.Username, u => new UserState { Follows = [.. u.Follows] });
    readonly Dictionary<string, (string user, DateTime expires)> accessTokens = [];
    readonly Dictionary<string, string> refreshTokens = [];
    readonly HashSet<string> failedOnce = [];
    readonly Dictionary<string, Series> series = data.Series.ToDictionary(s => s.Id);
    readonly Dictionary<string, Chap> chapters = data.Series.SelectMany(s => s.Chapters).ToDictionary(c => c.Id);
    readonly Dictionary<string, Chap> hashes = data.Series.SelectMany(s => s.Chapters).ToDictionary(c => c.Hash);

    string Installer => $"PMDL-setup-{updateVersion}.exe";

    public async Task Handle(HttpContext ctx)
    {
        var req = ctx.Request;
        var form = req.HasFormContentType ? await req.ReadFormAsync() : null;
        string body = form == null ? await new StreamReader(req.Body).ReadToEndAsync() : "";
        IResult result;
        lock (gate)
        {
            try
            {
                result = Route(ctx, form, body);
            }
            catch (JsonException e)
            {
                result = Error(400, "bad_request_http_exception", e.Message);
            }
        }
        await result.ExecuteAsync(ctx);
        if (log)
            Console.WriteLine($"{req.Method} {req.Path}{req.QueryString} -> {ctx.Response.StatusCode}");
    }

    IResult Route(HttpContext ctx, IFormCollection? form, string body)
    {
        string[] s = ctx.Request.Path.Value!.Trim('/').Split('/');
        var q = ctx.Request.Query;
        if (s is ["api", var area, ..] && area != "at-home")
        {
            string? user = null;
            string auth = ctx.Request.Headers.Authorization.ToString();
            if (auth.StartsWith("Bearer "))
            {
                if (!accessTokens.TryGetValue(auth[7..], out var t) || t.expires < DateTime.UtcNow)
                    return Error(401, "unauthorized_http_exception", "Token is invalid or has expired");
                user = t.user;
            }
            if (user == null && (area == "user" || s is ["api", "manga", _, "read" or "follow" or "status"]))
                return Error(401, "unauthorized_http_exception", "Not logged in");
            return Api(ctx.Request.Method, s[1..], q, user == null ? null : users[user], body);
        }
        return (ctx.Request.Method, s) switch
        {
            ("GET", ["api", "at-home", "server", var id]) => AtHome(id, ctx.Request.Host.Value!),
            ("POST", ["auth", "realms", "mangadex", "protocol", "openid-connect", "token"]) => Token(form),
            ("GET", ["athome", "data", var hash, var file]) => Page(hash, file, true),
            ("GET", ["uploads", "data", var hash, var file]) => Page(hash, file, false),
            ("GET", ["uploads", "covers", var id, var file]) => CoverImage(id, file),
            ("GET", ["pmd", "index.html"]) => UpdatePage(),
            ("GET", ["pmd", "files", var name]) when name == Installer =>
                Results.Bytes(Encoding.ASCII.GetBytes($"MZ stand-in installer {updateVersion}\n"), "application/octet-stream"),
            ("POST", ["_version"]) => SetVersion(q["v"].ToString()),
            ("GET", ["_state"]) => Results.Json(new { users = users.ToDictionary(u => u.Key, u => new { follows = u.Value.Follows, read = u.Value.Read, statuses = u.Value.Statuses }), version = updateVersion }),
            _ => Error(404, "not_found_http_exception", "Not found"),
        };
    }

    IResult Api(string method, string[] s, IQueryCollection q, UserState? u, string body)
    {
        string?[] ids = [.. q["ids[]"], .. q["manga[]"]];
        if (ids.Any(id => !Guid.TryParse(id, out _)))
            return Error(400, "validation_exception", "ids must be UUIDs");
        return (method, s) switch
        {
            ("GET", ["auth", "check"]) => Ok(new { isAuthenticated = u != null, roles = new[] { u != null ? "ROLE_MEMBER" : "ROLE_GUEST" }, permissions = Array.Empty<string>() }),
            ("GET", ["user", "follows", "manga", "feed"]) =>
                Collection(Chapters(data.Series.Where(x => u!.Follows.Contains(x.Id)).SelectMany(x => x.Chapters), q).OrderByDescending(c => c.UpdatedAt).Select(ChapterJson), q),
            ("GET", ["user", "follows", "manga"]) => Collection(data.Series.Where(x => u!.Follows.Contains(x.Id)).Select(x => MangaJson(x, q)), q),
            ("GET", ["manga"]) => Collection(data.Series.Where(x => ids.Contains(x.Id) && Ratings(q).Contains(x.ContentRating)).Select(x => MangaJson(x, q)), q),
            (_, ["manga", var id, ..]) when !series.ContainsKey(id) => Error(404, "not_found_http_exception", $"Manga {id} not found"),
            ("GET", ["manga", var id, "feed"]) =>
                Collection(Chapters(series[id].Chapters, q).OrderBy(c => Num(c.Volume)).ThenBy(c => Num(c.Chapter)).Select(ChapterJson), q),
            ("GET", ["manga", var id, "read"]) => Ok(new { data = u!.Read.GetValueOrDefault(id) ?? [] }),
            ("POST", ["manga", var id, "read"]) => MarkRead(u!, id, body),
            ("POST", ["manga", var id, "follow"]) => Ok(new { followed = u!.Follows.Add(id) }),
            ("DELETE", ["manga", var id, "follow"]) => Ok(new { unfollowed = u!.Follows.Remove(id) }),
            ("POST", ["manga", var id, "status"]) => SetStatus(u!, id, body),
            ("GET", ["chapter", var id]) => chapters.TryGetValue(id, out var c) && !c.Deleted
                ? Ok(new { response = "entity", data = ChapterJson(c) }) : Error(404, "not_found_http_exception", $"Chapter {id} not found"),
            ("GET", ["group"]) => Collection(data.Groups.Where(g => ids.Contains(g.Id)).Select(g => new { g.Id, type = "scanlation_group", attributes = new { g.Name, g.Official } }), q),
            ("GET", ["author"]) => Collection(data.Authors.Where(a => ids.Contains(a.Id)).Select(a => new { a.Id, type = "author", attributes = new { a.Name } }), q),
            ("GET", ["cover"]) => Collection(data.Series.Where(x => x.Cover != null && (ids.Contains(x.Cover.Id) || q["manga[]"].Contains(x.Id))).Select(x => new
            {
                x.Cover!.Id, type = "cover_art", attributes = new { x.Cover.FileName, volume = (string?)null, locale = "ja" },
                relationships = new[] { new { id = x.Id, type = "manga" } },
            }), q),
            _ => Error(404, "not_found_http_exception", "Not found"),
        };
    }

    static string?[] Ratings(IQueryCollection q) => q["contentRating[]"].Count > 0 ? q["contentRating[]"].ToArray() : DefaultRatings;

    static IEnumerable<Chap> Chapters(IEnumerable<Chap> list, IQueryCollection q)
    {
        var langs = q["translatedLanguage[]"];
        var ratings = Ratings(q);
        return list.Where(c => (langs.Count == 0 || langs.Contains(c.Language)) && ratings.Contains(c.Series.ContentRating));
    }

    static double Num(string? text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : -1;

    static IResult Collection(IEnumerable<object> items, IQueryCollection q)
    {
        var all = items.ToList();
        int limit = int.TryParse(q["limit"], out int l) && l > 0 ? l : 100;
        int offset = int.TryParse(q["offset"], out int o) && o > 0 ? o : 0;
        return Ok(new { response = "collection", data = all.Skip(offset).Take(limit), limit, offset, total = all.Count });
    }

    static object Rel(string id, string type, object? attributes) =>
        attributes == null ? new { id, type } : new { id, type, attributes };

    object MangaJson(Series s, IQueryCollection q)
    {
        var includes = q["includes[]"];
        object? Name(string kind, string id) => includes.Contains(kind) ? new { data.Authors.First(a => a.Id == id).Name } : null;
        var rels = s.Authors.Select(a => Rel(a, "author", Name("author", a)))
            .Concat(s.Artists.Select(a => Rel(a, "artist", Name("artist", a)))).ToList();
        if (s.Cover != null)
            rels.Add(Rel(s.Cover.Id, "cover_art", includes.Contains("cover_art") ? new { s.Cover.FileName } : null));
        var tags = s.Oneshot ? new[] { new { id = OneshotTag, type = "tag", attributes = new { name = new { en = "Oneshot" }, group = "format" } } } : [];
        return new { s.Id, type = "manga", attributes = new { s.Title, s.ContentRating, tags, status = "ongoing" }, relationships = rels };
    }

    static object ChapterJson(Chap c)
    {
        var rels = new List<object>();
        if (c.Group != null)
            rels.Add(new { id = c.Group, type = "scanlation_group" });
        rels.Add(new { id = c.Series.Id, type = "manga" });
        return new
        {
            c.Id, type = "chapter",
            attributes = new { volume = c.Volume, chapter = c.Chapter, title = c.Title, translatedLanguage = c.Language, externalUrl = (string?)null,
                pages = c.NoPages ? 0 : c.Pages, version = 1, createdAt = c.UpdatedAt, publishAt = c.UpdatedAt, readableAt = c.UpdatedAt, updatedAt = c.UpdatedAt },
            relationships = rels,
        };
    }

    static IResult MarkRead(UserState u, string id, string body)
    {
        var json = JsonNode.Parse(body);
        if (!u.Read.TryGetValue(id, out var read))
            u.Read[id] = read = [];
        foreach (var c in json?["chapterIdsRead"]?.AsArray() ?? [])
            read.Add((string)c!);
        foreach (var c in json?["chapterIdsUnread"]?.AsArray() ?? [])
            read.Remove((string)c!);
        return Ok(new { });
    }

    static IResult SetStatus(UserState u, string id, string body)
    {
        string? status = (string?)JsonNode.Parse(body)?["status"];
        if (status != null && !Statuses.Contains(status))
            return Error(400, "validation_exception", $"Unknown status {status}");
        if (status == null)
            u.Statuses.Remove(id);
        else
            u.Statuses[id] = status;
        return Ok(new { });
    }

    IResult AtHome(string id, string host)
    {
        if (!chapters.TryGetValue(id, out var c) || c.Deleted)
            return Error(404, "not_found_http_exception", $"Chapter {id} not found");
        var files = c.NoPages ? [] : Enumerable.Range(1, c.Pages).Select(c.File).ToArray();
        return Ok(new { baseUrl = $"http://{host}/athome", chapter = new { hash = c.Hash, data = files, dataSaver = files } });
    }

    IResult Page(string hash, string file, bool atHome)
    {
        if (!hashes.TryGetValue(hash, out var c) || c.Deleted || c.NoPages || !int.TryParse(file.Split('-')[0], out int n)
            || n < 1 || n > c.Pages || file != c.File(n))
            return Results.NotFound();
        if (atHome && c.AthomeFails)
            return Results.StatusCode(503);
        if (c.FailPagesOnce.Contains(n) && failedOnce.Add($"{c.Id}/{n}"))
            return Results.NotFound();
        // Grey pages (level 255 - page number); the pages listed in colorPages are red-tinted.
        byte v = (byte)(255 - n);
        return Results.Bytes(c.ColorPages.Contains(n) ? Png.Solid(80, 120, v, 40, 40) : Png.Solid(80, 120, v, v, v), "image/png");
    }

    IResult CoverImage(string id, string file)
    {
        if (!series.TryGetValue(id, out var s) || s.Cover == null || !file.StartsWith(s.Cover.FileName))
            return Results.NotFound();
        int w = s.Cover.Width, h = s.Cover.Height;
        string thumb = file[s.Cover.FileName.Length..];
        if (thumb is ".512.jpg" or ".256.jpg")
        {
            int t = int.Parse(thumb[1..4]);
            if (t < w)
                (w, h) = (t, h * t / w);
        }
        else if (thumb != "")
            return Results.NotFound();
        byte[] rgb = Convert.FromHexString(id[..6]);
        return Results.Bytes(Png.Solid(w, h, rgb[0], rgb[1], rgb[2]), "image/png");
    }

    IResult Token(IFormCollection? f)
    {
        string? grant = f?["grant_type"];
        if (grant is not ("password" or "refresh_token"))
            return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
        User? user = grant == "password" ? data.Users.FirstOrDefault(u => u.Username == f!["username"] && u.Password == f["password"])
            : refreshTokens.TryGetValue(f!["refresh_token"].ToString(), out var name) ? data.Users.First(u => u.Username == name) : null;
        if (user == null || user.ClientId != f!["client_id"] || user.ClientSecret != f["client_secret"])
            return Results.Json(new { error = "invalid_grant", error_description = "Invalid user credentials" }, statusCode: 400);
        string access = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24)), refresh = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
        accessTokens[access] = (user.Username, DateTime.UtcNow.AddSeconds(accessSeconds));
        refreshTokens[refresh] = user.Username;
        return Results.Json(new { access_token = access, expires_in = accessSeconds, refresh_expires_in = 2592000, refresh_token = refresh, token_type = "Bearer", scope = "openid groups profile email" });
    }

    IResult UpdatePage()
    {
        var html = new StringBuilder("<!DOCTYPE html>\n<html><head><title>Program update</title></head><body>\n");
        html.Append($"<div class=\"version\" version=\"{WebUtility.HtmlEncode(updateVersion)}\">Version {WebUtility.HtmlEncode(updateVersion)}</div>\n");
        foreach (string note in data.Update.Notes)
            html.Append($"<div class=\"vnotes\">{note}</div>\n");
        html.Append($"<div class=\"installer\"><a href=\"files/{Installer}\">Download the installer</a></div>\n</body></html>\n");
        return Results.Content(html.ToString(), "text/html");
    }

    IResult SetVersion(string v)
    {
        updateVersion = v;
        return Results.Text(v);
    }

    static IResult Ok(object reply)
    {
        var json = JsonSerializer.SerializeToNode(reply, Web)!.AsObject();
        json.Insert(0, "result", "ok");
        return Results.Json(json);
    }

    static IResult Error(int status, string title, string detail) =>
        Results.Json(new { result = "error", errors = new[] { new { id = Guid.NewGuid(), status, title, detail } } }, statusCode: status);
}
