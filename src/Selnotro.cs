/*
 * Checks a remote page for a newer release of the program. If one is found, it shows a dialog that
 * either opens the site in a browser or downloads and launches the installer. It reuses
 * SiteBasic's request helpers, creating the client on first use. HtmlAgilityPack reads the
 * version, release notes and installer link out of the page's div elements. The version comparison
 * is numeric on major.minor.build when the server string parses that way, and a plain string
 * inequality otherwise.
 */
using HtmlAgilityPack;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;
using System;
using PoliteMangadexDL.Forms;
using System.IO;

namespace PoliteMangadexDL
{
    public class Selnotro : SiteBasic
    {
        public override string Name { get { return "selnotro.example"; } }

        protected override string BaseUrl => MangaDexComplex.UpdateUrl;

        /// <summary>
        /// No sign-in is needed here, so this reports success without calling cb.
        /// </summary>
        public override bool Login(AuthCheck_cb cb)
        {
            return true;
        }

        /// <summary>
        /// Compares field by field and stops at the first difference; for example, 1.4.2 against
        /// 1.10.0 gives true at the minor field because 10 &gt; 4, and identical versions give
        /// false.
        /// </summary>
        private static bool IsNewerVersion(int oldMajor, int oldMinor, int oldBuild, int newMajor, int newMinor, int newBuild)
        {
            if (newMajor > oldMajor)
                return true;
            if (newMajor < oldMajor)
                return false;

            if (newMinor > oldMinor)
                return true;
            if (newMinor < oldMinor)
                return false;

            if (newBuild > oldBuild)
                return true;
            return false;
        }

        /// <summary>
        /// Returns false when no update is offered or the check fails, and true once the dialog has
        /// been shown, whatever happens after that.
        /// </summary>
        public bool checkForPmdUpdate(MainForm main)
        {
            if (client == null)
                client = new CurlHttpClient(Global.userAgent, BaseUrl);

            Log.Append(RTLog.ELevel.OK, "Checking for PoliteMangadexDL program update");

            // The time is recorded before the request, so a check that fails still counts as a
            // check.
            if (Global.settings != null)
                Global.settings.lastUpdateCheck = System.DateTime.Now;

            string str;
            try
            {
                // "index.html" has no scheme, so AddDomain puts BaseUrl in front; any non-2xx
                // status throws and ends up in the catch.
                str = DoGet("index.html").Item2;
            }
            catch (Exception e)
            {
                Log.Append(RTLog.ELevel.ERROR, "Couldn't check for new version: {0}", e.Message);
                return false;
            }

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(str);

            HtmlNode version_node = doc.DocumentNode.SelectSingleNode(".//div[@class='version']");
            if (version_node == null || !version_node.Attributes.Contains("version"))
            {
                Log.Append(RTLog.ELevel.ERROR, "Version info not found at https://selnotro.example/pmd/index.html");
                return false;
            }

            string serverVersion = version_node.Attributes["version"].Value ?? "";

            System.Version? v = VersionInfo.GetVersion();
            if (v == null)
                return false;

            string myVersion = $"{v.Major}.{v.Minor}.{v.Build}";

            string[] parts = serverVersion.Split(Global.periodChar);
            // A server string such as "1.4" has only two parts and falls through to the string
            // test, where any difference from, say, "1.4.2" counts as an update.
            if (parts.Length == 3 && int.TryParse(parts[0], out int major) && int.TryParse(parts[1], out int minor) && int.TryParse(parts[2], out int build))
            {
                if (!IsNewerVersion(v.Major, v.Minor, v.Build, major, minor, build))
                    return false;
            }
            else if (serverVersion == myVersion)
                return false;

            // Without release notes no dialog is shown, even when the version is newer.
            var updateList = doc.DocumentNode.SelectNodes(".//div[@class='vnotes']");
            if (updateList == null)
                return false;

            Update u = new(serverVersion, updateList);
            MainForm.ApplyColorsToForm(u);
            Global.CenterForm(main, u);
            DialogResult r = u.ShowDialog();
            switch (r)
            {
                // Yes opens the update site through the shell, so the user's default browser
                // handles it.
                case DialogResult.Yes:
                    try
                    {
                        Process.Start(new ProcessStartInfo { FileName = BaseUrl, UseShellExecute = true });
                    }
                    catch (Exception e)
                    {
                        Log.Append(RTLog.ELevel.ERROR, "Not allowed to launch your browser ({0}), please go to {1}.", e.Message, BaseUrl);
                    }
                    break;

                case DialogResult.OK:
                    var p = doc.DocumentNode.SelectSingleNode(".//div[@class='installer']/a");
                    if (p == null)
                    {
                        Log.Append(RTLog.ELevel.ERROR, "Installer link not found - please report it to the baka selnotro@selnotro.example");
                        return true;
                    }

                    var href = p.Attributes["href"];
                    if (href == null)
                    {
                        Log.Append(RTLog.ELevel.ERROR, "Installer href link not found - please report it to the baka selnotro@selnotro.example");
                        return true;
                    }

                    // href is appended to BaseUrl with no slash added, and Uri then normalises the
                    // result.
                    string fullUrl = new Uri(BaseUrl + href.Value).AbsoluteUri;
                    var (status, stream, cacheHit, ms) = DoGetBinary(fullUrl, 0);
                    if (status != HttpStatusCode.OK || stream.Length == 0)
                    {
                        Log.Append(RTLog.ELevel.ERROR, "Error downloading installer - please try from {0} and let the baka selnotro@selnotro.example know", BaseUrl);
                        return true;
                    }

                    // Turning forward slashes into the platform separator lets GetFileName take
                    // the last segment, so "dl/setup.exe" gives "setup.exe"; an href that ends in
                    // a slash gives an empty name.
                    string installerName = Path.GetFileName(href.Value.Replace('/', Path.DirectorySeparatorChar));
                    if (string.IsNullOrEmpty(installerName))
                    {
                        CurlHttpClient.DiscardBinaryStream(stream);
                        Log.Append(RTLog.ELevel.ERROR, "Installer href link not usable - please try from {0} and let the baka selnotro@selnotro.example know", BaseUrl);
                        return true;
                    }

                    // FileMode.Create overwrites any earlier download of the same name in the temp
                    // folder.
                    string downloadedFile = Path.Combine(Path.GetTempPath(), installerName);
                    try
                    {
                        using (FileStream fs = new(downloadedFile, FileMode.Create))
                        {
                            // Writing the download left the stream positioned at its end, so it
                            // must be rewound before copying.
                            stream.Position = 0;
                            stream.CopyTo(fs);
                            fs.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Append(RTLog.ELevel.ERROR, "Upgrade failed: {0}\r\n Please try from {1} and let the baka selnotro@selnotro.example know", e.Message, BaseUrl);
                        CurlHttpClient.DiscardBinaryStream(stream);
                        return true;
                    }
                    // Once written to disk the bytes are no longer needed, so the stream is
                    // disposed rather than pooled.
                    CurlHttpClient.DiscardBinaryStream(stream);

                    try
                    {
                        Process.Start(downloadedFile);
                        // The application closes only after the installer process has started; if
                        // Start throws, the app keeps running.
                        Application.Exit();
                    }
                    catch (Exception e)
                    {
                        Log.Append(RTLog.ELevel.ERROR, "Installer launch failed: ({0}). Please manually install from {1}.", e.Message, BaseUrl);
                        return true;
                    }

                    break;
            }
            return true;
        }
    }
}
