// Stand-in for the MangaDex REST API, its login (token) server, the at-home page-image and uploads (page and cover
// image) servers and the program-update page, for local runs and tests. Serves 127.0.0.1 only.
// Usage: StandInSite [--port N | N] [--data file.json] [--token-seconds N] [--version X.Y.Z] [--log]
using StandInSite;

int port = 5080;
string dataFile = Path.Combine(AppContext.BaseDirectory, "data.json");
int? tokenSeconds = null;
string? version = null;
bool log = false;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port": port = int.Parse(args[++i]); break;
        case "--data": dataFile = args[++i]; break;
        case "--token-seconds": tokenSeconds = int.Parse(args[++i]); break;
        case "--version": version = args[++i]; break;
        case "--log": log = true; break;
        default: port = int.Parse(args[i]); break;
    }
}

var site = new Site(Data.Load(dataFile), tokenSeconds, version, log);
var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
app.Run(site.Handle);
await app.StartAsync();
Console.WriteLine($"StandInSite listening on {app.Urls.First()} (data {dataFile})");
await app.WaitForShutdownAsync();
