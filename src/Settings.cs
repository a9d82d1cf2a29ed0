/*
 * Holds all user settings in public fields, loaded from a Database in the constructor and written
 * back by Save under the same keys. Every value is stored as a string: booleans as "yes"/"no",
 * numbers parsed with fallbacks and clamped, lists comma-joined. Credentials and tokens are
 * protected on write with Windows DPAPI for the current user, or kept as prefixed plain text on
 * other systems. They are unwrapped on load only after the raw values have been read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using static System.Security.Cryptography.ProtectedData;

namespace PoliteMangadexDL
{
	public class Settings
	{
		/// <summary>
		/// Readonly, so loading and saving change its Location and Size in place.
		/// </summary>
		public readonly FormPosSetting formPos = new();

		public string? dbVersion;
		public string? username;
		public string? password;
		public string? apiKeyName;
		public string? apiSecret;
		public string? cookies;
		public string? authToken;
		public string? refreshToken;
		public DateTime lastTime;
		public string? saveDir;
		public string? saveHDir;
		public string? saveFormat; // only if it's a zip type. May be 'directory' for directory types
		public string? saveName;
		public string? hSaveName;
		public bool noTilde;
		public bool chapInitialPad;
		public List<string>? getLanguages;
		public List<string>? titleLanguages;
		public string? theme;
		public bool execute;
		public string? executeCmd;
		public bool renameFolder;
		public bool noNameChanges;
		public bool skipGifs;
		public bool skipLastColor;
		public int skipLastColorPages;
		public bool dontAddToQueue;
		public bool checkSeries;
		public string? checkSeriesWhen;
		public TimeSpan checkSeriesDays;

		/// <summary>
		/// Parsed by name from the startAction setting and saved with ToString, so renaming a
		/// member makes stored values fail to parse and fall back to none.
		/// </summary>
		public enum eStart
		{
			noLogin,
			none,
			check,
			get
		}

		public eStart start;
		public bool doSchedule;
		public int scheduleHours;
		public int delayMin;
		public int delayMax;
		public bool pmdUpdate;
		public DateTime lastUpdateCheck;
		public bool regetAllGroups;
		public bool showHelpOnce;
		public bool oneshotCheckDone;
		public bool getOldChapters;
		public bool showCovers;
		public bool showCoversH;
		public bool showCoversOneshot;
		public bool limitCovers;
		public int limitCoversSize;
		public bool retryErrors;
		public int retryTimes;

		public int newPri;
		public int newPriH;

		public bool winJiggle1;
		public bool winJiggle2;
		public int winJiggleMin;
		public int winJiggleMax;

		/// <summary>
		/// Prepended before protecting so that _Decrypt can tell a value this class produced from
		/// any other bytes that happen to decrypt.
		/// </summary>
		private const string encPfx = "!@#";
		private readonly byte[] optionalEntropy = {0, 0, 0, 0}; // entropy placeholder


		public Settings(Database db)
		{
			// With no database every field keeps its default: null strings and lists, false and
			// zero.
			if (db == null)
				return;

			// The default save directory is a manga folder beside the database file, or under My
			// Documents when no database path is known. If neither gives a directory, the
			// constructor stops and loads nothing.
			string? pmdir = Global.dbFile != null ? Path.GetDirectoryName(Global.dbFile) : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

			if (pmdir == null)
				return;

			pmdir = Path.Combine(pmdir, "manga");

			// Falls back to the older dbformat key, then to old.
			dbVersion = db.GetSetting("dbVersion", db.GetSetting("dbformat", "old"));
			username = db.GetSetting("username", "");
			password = db.GetSetting("password", "");
			apiKeyName = db.GetSetting("apiKeyName", "");
			apiSecret = db.GetSetting("apiSecret", "");
			authToken = db.GetSetting("authToken", "");
			refreshToken = db.GetSetting("refreshToken", "");
			cookies = db.GetSetting("cookies", "");
			saveDir = db.GetSetting("saveDir", pmdir);
			saveHDir = db.GetSetting("saveHDir", "");
			saveFormat = db.GetSetting("saveFormat", ".cbz");
			noTilde = db.GetSetting("noTilde", "no") == "yes";
			chapInitialPad = db.GetSetting("chapInitialPad", "yes") == "yes";
			regetAllGroups = db.GetSetting("regetAllGroups", "yes") == "yes";
			oneshotCheckDone = db.GetSetting("oneshotCheckDone", "no") == "yes";
			showHelpOnce = db.GetSetting("showHelpOnce", "yes") == "yes";

			saveName = db.GetSetting("saveName", @"{%s}\{%s}{ v%02v}{ c%03c}{ %t}{ - %03p}{ [%g]}{%e}");
			hSaveName = db.GetSetting("hSaveName", "");

			execute = db.GetSetting("execute", "no") == "yes";
			executeCmd = db.GetSetting("executeCmd", "\"yourprogram.exe\" \"{pri}\" \"{filename}\"");
			renameFolder = db.GetSetting("renameFolder", "no") == "yes";
			noNameChanges = db.GetSetting("noNameChanges", "no") == "yes";
			skipGifs = db.GetSetting("skipGifs", "no") == "yes";
			skipLastColor = db.GetSetting("skipLastColor", "no") == "yes";
			dontAddToQueue = db.GetSetting("dontAddToQueue", "no") == "yes";

			saveFormat = db.GetSetting("saveFormat", ".cbz");
			checkSeries = db.GetSetting("checkSeries", "yes") == "yes";
			checkSeriesWhen = db.GetSetting("checkSeriesWhen", "1,m");
			// Must follow the checkSeriesWhen read, because it derives checkSeriesDays from that
			// field.
			calcCheckSeriesDays();

			// TryParse sets the out value to 0 on failure, so each fallback assignment like this
			// one restores the intended default.
			if (!int.TryParse(db.GetSetting("skipLastColorPages", "3"), out skipLastColorPages))
				skipLastColorPages = 3;

			theme = db.GetSetting("theme", "*Perfect Blue");

			string? langs = db.GetSetting("languages", "");

			if(langs != null)
			{
				// Empty entries are dropped, so a blank setting yields an empty list, which the
				// check below turns into en.
				getLanguages =  langs.Split(Global.commaChar, StringSplitOptions.RemoveEmptyEntries).ToList();

				// Replace 'gb' with 'en' as mangadex changed and PMDL didn't get updated when that happened

				if(getLanguages.Contains("gb"))
				{
					getLanguages.Remove("gb");
					getLanguages.Add("en");
				}

				// Just in case

				if (getLanguages.Count == 0)
					getLanguages.Add("en");
			}

			langs = db.GetSetting("titleLanguages", "");

			if(langs != null)
			{
				titleLanguages = langs.Split(Global.commaChar, StringSplitOptions.RemoveEmptyEntries).ToList();

				// An empty stored list falls back to five default title languages.
				if (titleLanguages.Count == 0)
					titleLanguages.AddRange(new[] {"en", "jp", "kr", "cn", "hk"});
			}

			pmdir = db.GetSetting("lastTime", "");
			// A missing value means now; any parsed time is then raised to a fixed earliest date.
			lastTime = string.IsNullOrWhiteSpace(pmdir) ? DateTime.Now : Database.DateTimeParse(pmdir);

			if (lastTime < new DateTime(2022, 1, 1))
				lastTime = new DateTime(2022, 1, 1);

			if (!Enum.TryParse(db.GetSetting("startAction", "none"), out start))
				start = eStart.none;

			doSchedule = db.GetSetting("doSchedule", "no") == "yes";

			if (!int.TryParse(db.GetSetting("scheduleHours", "2"), out scheduleHours))
				scheduleHours = 2;

			if (!int.TryParse(db.GetSetting("delayMin", "1"), out delayMin))
				delayMin = 1;

			if (!int.TryParse(db.GetSetting("delayMax", "1"), out delayMax))
				delayMax = 1;

			int swap;

			// Keeps delayMin no larger than delayMax; for example, stored values 5 and 2 load as 2
			// and 5.
			if (delayMin > delayMax)
			{
				swap = delayMin;
				delayMin = delayMax;
				delayMax = swap;
			}

			winJiggle1 = db.GetSetting("winJiggle1", "yes") == "yes";
			winJiggle2 = db.GetSetting("winJiggle2", "yes") == "yes";

			if (!int.TryParse(db.GetSetting("winJiggleMin", "10"), out winJiggleMin))
				winJiggleMin = 10;

			if (!int.TryParse(db.GetSetting("winJiggleMax", "30"), out winJiggleMax))
				winJiggleMax = 30;

			if (winJiggleMin > winJiggleMax)
			{
				swap = winJiggleMax;
				winJiggleMax = winJiggleMin;
				winJiggleMin = swap;
			}

			getOldChapters = db.GetSetting("getOldChapters", "yes") == "yes";
			pmdUpdate = db.GetSetting("pmdUpdate", "yes") == "yes";
			pmdir = db.GetSetting("lastUpdateTime", "");
			// When no check was ever recorded, the last update check is treated as seven days ago.
			lastUpdateCheck = string.IsNullOrWhiteSpace(pmdir) ? DateTime.Now - TimeSpan.FromDays(7) : Database.DateTimeParse(pmdir);

			showCovers = db.GetSetting("showCovers", "yes") == "yes";
			showCoversH = db.GetSetting("showCoversH", "yes") == "yes";
			showCoversOneshot = db.GetSetting("showCoversOneshot", "yes") == "yes";
			limitCovers = db.GetSetting("limitCovers", "yes") == "yes";

			if (!int.TryParse(db.GetSetting("limitCoverSize", "500"), out limitCoversSize))
				limitCoversSize = 500;

			retryErrors = db.GetSetting("retryErrors", "yes") == "yes";

			if (!int.TryParse(db.GetSetting("retryTimes", "10"), out retryTimes))
				retryTimes = 10;

			// The retry count is capped at 100.
			if (retryTimes > 100)
				retryTimes = 100;

			if (!int.TryParse(db.GetSetting("newPri", "0"), out newPri))
				newPri = 0;

			// Priorities are clamped to the range -5 to 5; for example, 9 loads as 5 and -8 loads
			// as -5.
			if (newPri < -5)
				newPri = -5;

			if (newPri > 5)
				newPri = 5;

			if (!int.TryParse(db.GetSetting("newPriH", "0"), out newPriH))
				newPriH = 0;

			if (newPriH < -5)
				newPriH = -5;

			if (newPriH > 5)
				newPriH = 5;

			// A missing key parses the -99999 default, while a stored value that does not parse
			// becomes FormPosSetting.Unset.
			if (!int.TryParse(db.GetSetting("formX", "-99999"), out int x))
				x = FormPosSetting.Unset;

			if (!int.TryParse(db.GetSetting("formY", "-99999"), out int y))
				y = FormPosSetting.Unset;

			if (!int.TryParse(db.GetSetting("formWidth", "-99999"), out int width))
				width = FormPosSetting.Unset;

			if (!int.TryParse(db.GetSetting("formHeight", "-99999"), out int height))
				height = FormPosSetting.Unset;

			formPos.Location = new Point(x, y);
			formPos.Size = new Size(width, height);

			// Runs last, on the stored strings already read into these same fields, replacing each
			// with its plain form.
			password = _Decrypt(password);
			apiSecret = _Decrypt(apiSecret);
			authToken = _Decrypt(authToken);
			refreshToken = _Decrypt(refreshToken);
			cookies = _Decrypt(cookies);
		}

		/// <summary>
		/// Converts checkSeriesWhen, a count and a unit letter d, w or m, into checkSeriesDays. For
		/// example, "1,m" gives 30 days, "2,w" gives 14 and "5,d" gives 5, while an unknown unit
		/// keeps the count as days. A null value, or one without exactly two parts, gives 30. A
		/// count that fails to parse gives 0, because TryParse zeroes days.
		/// </summary>
		public void calcCheckSeriesDays()
		{
			uint days = 30;

			if (checkSeriesWhen != null)
			{
				string[] parts = checkSeriesWhen.Split(',');

				if (parts.Length == 2)
				{
					if (uint.TryParse(parts[0], out days))
					{
						switch (parts[1])
						{
							case "d":
								break;

							case "w":
								days *= 7;
								break;

							case "m":
								days *= 30;
								break;
						}
					}
				}
			}

			checkSeriesDays = TimeSpan.FromDays(days);
		}

		/// <summary>
		/// Writes back every key the constructor reads. Secrets go through _Encrypt, times are
		/// converted to UTC in Database.TimeFormat, and null language lists are written as empty
		/// strings.
		/// </summary>
		public void Save(Database db)
		{
			db.SaveSetting("dbVersion", dbVersion);
			db.SaveSetting("username", username);
			db.SaveSetting("password", _Encrypt(password));
			db.SaveSetting("apiKeyName", apiKeyName);
			db.SaveSetting("apiSecret", _Encrypt(apiSecret));
			db.SaveSetting("cookies", _Encrypt(cookies));
			db.SaveSetting("authToken", _Encrypt(authToken));
			db.SaveSetting("refreshToken", _Encrypt(refreshToken));
			db.SaveSetting("lastTime", lastTime.ToUniversalTime().ToString(Database.TimeFormat));
			db.SaveSetting("saveDir", saveDir);
			db.SaveSetting("saveHDir", saveHDir);
			db.SaveSetting("saveFormat", saveFormat);
			db.SaveSetting("noTilde", noTilde ? "yes" : "no");
			db.SaveSetting("chapInitialPad", chapInitialPad ? "yes" : "no");
			db.SaveSetting("regetAllGroups", regetAllGroups ? "yes" : "no");
			db.SaveSetting("showHelpOnce", showHelpOnce ? "yes" : "no");
			db.SaveSetting("oneshotCheckDone", oneshotCheckDone ? "yes" : "no");

			db.SaveSetting("saveName", saveName);
			db.SaveSetting("hSaveName", hSaveName);

			db.SaveSetting("startAction", start.ToString());
			db.SaveSetting("doSchedule", doSchedule ? "yes" : "no");
			db.SaveSetting("scheduleHours", scheduleHours.ToString());
			db.SaveSetting("delayMin", delayMin.ToString());
			db.SaveSetting("delayMax", delayMax.ToString());
			db.SaveSetting("winJiggle1", winJiggle1 ? "yes" : "no");
			db.SaveSetting("winJiggle2", winJiggle2 ? "yes" : "no");
			db.SaveSetting("winJiggleMin", winJiggleMin.ToString());
			db.SaveSetting("winJiggleMax", winJiggleMax.ToString());
			db.SaveSetting("pmdUpdate", pmdUpdate ? "yes" : "no");
			db.SaveSetting("getOldChapters", getOldChapters ? "yes" : "no");
			db.SaveSetting("lastUpdateTime", lastUpdateCheck.ToUniversalTime().ToString(Database.TimeFormat));
			db.SaveSetting("showCovers", showCovers ? "yes" : "no");
			db.SaveSetting("showCoversH", showCoversH ? "yes" : "no");
			db.SaveSetting("showCoversOneshot", showCoversOneshot ? "yes" : "no");
			db.SaveSetting("limitCovers", limitCovers ? "yes" : "no");
			db.SaveSetting("limitCoverSize", limitCoversSize.ToString());
			db.SaveSetting("retryErrors", retryErrors ? "yes" : "no");
			db.SaveSetting("retryTimes", retryTimes.ToString());
			db.SaveSetting("newPri", newPri.ToString());
			db.SaveSetting("newPriH", newPriH.ToString());
			db.SaveSetting("execute", execute ? "yes" : "no");
			db.SaveSetting("executeCmd", executeCmd);
			db.SaveSetting("renameFolder", renameFolder ? "yes" : "no");
			db.SaveSetting("noNameChanges", noNameChanges ? "yes" : "no");
			db.SaveSetting("skipGifs", skipGifs ? "yes" : "no");
			db.SaveSetting("skipLastColor", skipLastColor ? "yes" : "no");
			db.SaveSetting("skipLastColorPages", skipLastColorPages.ToString());
			db.SaveSetting("dontAddToQueue", dontAddToQueue ? "yes" : "no");
			db.SaveSetting("theme", theme);
			db.SaveSetting("languages", string.Join(",", getLanguages ?? new List<string>()));
			db.SaveSetting("titleLanguages", string.Join(",", titleLanguages ?? new List<string>()));
			db.SaveSetting("formX", formPos.Location.X.ToString());
			db.SaveSetting("formY", formPos.Location.Y.ToString());
			db.SaveSetting("formWidth", formPos.Size.Width.ToString());
			db.SaveSetting("formHeight", formPos.Size.Height.ToString());

			db.SaveSetting("checkSeries", checkSeries ? "yes" : "no");
			db.SaveSetting("checkSeriesWhen", checkSeriesWhen);
		}

		/// <summary>
		/// Stores the chapter ids as one comma-joined value under dlqChapters; an empty list stores
		/// an empty string.
		/// </summary>
		public static void SaveDlqChapters(Database db, List<string> chapterIds)
		{
			db.SaveSetting("dlqChapters", string.Join(",", chapterIds));
		}

		/// <summary>
		/// Null gives an empty string. On Windows the UTF-16 bytes of the prefix plus the text are
		/// protected for the current user and Base64-encoded; elsewhere the text is stored in the
		/// clear behind raw:.
		/// </summary>
		public string? _Encrypt(string? intext)
		{
			if (intext == null)
				return "";

			if (OperatingSystem.IsWindows())
			{
				return Convert.ToBase64String(
					Protect(
						Encoding.Unicode.GetBytes(encPfx + intext),
						optionalEntropy,
						DataProtectionScope.CurrentUser
					)
				);
			}

			return "raw:" + intext;
		}

		/// <summary>
		/// Reverses _Encrypt. Null gives an empty string, and on systems other than Windows any
		/// value without the raw: marker is returned as stored.
		/// </summary>
		public string? _Decrypt(string? intext)
		{
			if (intext == null)
				return "";

			// Checked before the OS test, so raw values written on another system still load on
			// Windows.
			if (intext.StartsWith("raw:"))
				return intext.Substring(4);

			if (!OperatingSystem.IsWindows())
				return intext;

			try
			{
				string decrypted = Encoding.Unicode.GetString(
					Unprotect(
						Convert.FromBase64String(intext),
						optionalEntropy,
						DataProtectionScope.CurrentUser
					)
				);

				// A value another user protected, or one that is corrupt or not Base64, yields "",
				// so the user has to enter the credential again.
				return decrypted.StartsWith(encPfx) ? decrypted.Substring(encPfx.Length) : "";
			}
			catch (CryptographicException)
			{
				return "";
			}
			catch (FormatException)
			{
				return "";
			}
		}
	}
}
