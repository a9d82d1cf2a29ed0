using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace PoliteMangadexDL
{
	/// <summary>
	/// The site's API requests: every one carries the bearer token from the login, and an expired
	/// token is renewed on a 401 and the request tried once more.
	/// </summary>
	public class MangaDexBasic : SiteBasic
	{
		private readonly object _tokenLock = new();

		public override string Name => "MangaDex";

		protected override string BaseUrl => MangaDexComplex.ApiUrl;

		public MangaDexBasic()
		{
			client = new CurlHttpClient(Global.userAgent, BaseUrl);
		}

		/// <summary>
		/// Gets tokens with the stored refresh token, else with the user's name and password and
		/// the API client's id and secret. The callback hears how it went.
		/// </summary>
		public override bool Login(AuthCheck_cb cb)
		{
			cb($"Logging in to {Name}", false);
			bool ok = _renewTokens();
			cb(ok ? $"Logged in to {Name}" : $"Login to {Name} failed", ok);
			return ok;
		}

		private bool _renewTokens()
		{
			Settings? s = Global.settings;
			if (s == null)
				return false;
			lock (_tokenLock)
			{
				return (!string.IsNullOrEmpty(s.refreshToken) && _getTokens(s, $"grant_type=refresh_token&refresh_token={_enc(s.refreshToken)}")) ||
					_getTokens(s, $"grant_type=password&username={_enc(s.username)}&password={_enc(s.password)}");
			}
		}

		private static string _enc(string? value) => Uri.EscapeDataString(value ?? "");

		private bool _getTokens(Settings s, string grant)
		{
			try
			{
				// The token endpoint takes a form, the one request that isn't JSON.
				var (_, page) = base.DoGetAndPost(MangaDexComplex.AuthUrl,
					$"{grant}&client_id={_enc(s.apiKeyName)}&client_secret={_enc(s.apiSecret)}", forceUrlEncodedParms: true);
				dynamic json = JsonConvert.DeserializeObject(page);
				string? access = json?.access_token;
				if (string.IsNullOrEmpty(access))
					return false;
				s.authToken = access;
				s.refreshToken = (string?)json.refresh_token ?? s.refreshToken;
				return true;
			}
			catch (Exception e)
			{
				Log.Append(RTLog.ELevel.WARNING, "{0} login: {1}", Name, e.Message);
				return false;
			}
		}

		private static Dictionary<string, string> _withToken(Dictionary<string, string>? headers)
		{
			var result = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
			if (!string.IsNullOrEmpty(Global.settings?.authToken))
				result["Authorization"] = "Bearer " + Global.settings.authToken;
			return result;
		}

		public override (HttpStatusCode status, string response) DoGetAndPost(string url, string? parms, bool forceUrlEncodedParms = false,
			Dictionary<string, string>? headers = null, bool doDelete = false, bool ignoreErrors = false)
		{
			try
			{
				return base.DoGetAndPost(url, parms, forceUrlEncodedParms, _withToken(headers), doDelete, ignoreErrors);
			}
			catch (SiteException e) when (e.rspCode == HttpStatusCode.Unauthorized && _renewTokens())
			{
				return base.DoGetAndPost(url, parms, forceUrlEncodedParms, _withToken(headers), doDelete, ignoreErrors);
			}
		}
	}
}
