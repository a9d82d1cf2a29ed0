using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace PoliteMangadexDL.Tests
{
    /// <summary>
    /// The stand-in site (stubs/StandInSite, built by test.sh) run on a free port for one test, with
    /// PMDL_SITE pointing the program at it, and Global.settings holding the stand-in user's login and
    /// no delay between requests.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        public const string User = "pmdl-tester", Password = "Lantern-Tide-42",
            ClientId = "personal-client-89f7c635-7ec9-4279-8965-fee86212ac26-1f0c2a7e", Secret = "Xb7QmT2vR9sLk4NwZp6YhC3dFg8JeA1u";

        private readonly Process _process;
        public readonly string Url;

        public StandIn(string? dataFile = null, string extraArgs = "")
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "StandInSite")))
                dir = Path.GetDirectoryName(dir) ?? throw new DirectoryNotFoundException("stubs/StandInSite");
            string dll = Path.Combine(dir, "stubs", "StandInSite", "bin", "Debug", "net10.0", "StandInSite.dll");
            string data = dataFile == null ? "" : $"--data \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataFile)}\" ";
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port 0 {data}{extraArgs}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            })!;
            string? line = _process.StandardOutput.ReadLine();
            Match m = Regex.Match(line ?? "", @"listening on (http://\S+)");
            if (!m.Success)
                throw new InvalidOperationException("stand-in did not start: " + line);
            Url = m.Groups[1].Value;
            Environment.SetEnvironmentVariable(MangaDexComplex.SiteEnvVar, Url);
        }

        /// <summary>
        /// Settings of a fresh database, with the stand-in user's login.
        /// </summary>
        public static Settings NewSettings()
        {
            TestSupport.NewDbFile();
            // No main window here to show progress.
            Global.progressUpdate = null;
            Global.db = new Database();
            Global.db.Init(Global.dbFile);
            Global.settings = LogIn(new Settings(Global.db) { lastTime = new DateTime(2026, 1, 1) });
            return Global.settings;
        }

        /// <summary>
        /// The stand-in user's login and no delay between requests, in the given settings.
        /// </summary>
        public static Settings LogIn(Settings s)
        {
            (s.username, s.password, s.apiKeyName, s.apiSecret) = (User, Password, ClientId, Secret);
            s.delayMin = s.delayMax = 0;
            return s;
        }

        /// <summary>
        /// The stand-in's record of follows, read markers and statuses.
        /// </summary>
        public string State()
        {
            using var client = new CurlHttpClient("test", Url);
            return client.DoGetAndPostLibCurl(Url + "/_state", "").response;
        }

        /// <summary>
        /// The version the stand-in's update page offers.
        /// </summary>
        public void SetUpdateVersion(string version)
        {
            using var client = new CurlHttpClient("test", Url);
            client.DoGetAndPostLibCurl(Url + "/_version?v=" + Uri.EscapeDataString(version), "{}");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(MangaDexComplex.SiteEnvVar, null);
            try { _process.Kill(); } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }
}
