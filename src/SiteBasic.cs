/*
 * Base for simple sites. It holds one CurlHttpClient as a template and makes relative URLs
 * absolute with BaseUrl. Every request then runs on a fresh copy of that client. Text requests
 * return a status and body, and both non-2xx statuses and curl failures are raised as
 * SiteException. Binary requests return the pooled stream, the timing and the cache state without
 * judging the status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net;
using HtmlAgilityPack;
using System.Web;
using Newtonsoft.Json.Linq;
using static PoliteMangadexDL.NameFormatter;
using static PoliteMangadexDL.Database;

namespace PoliteMangadexDL
{
    public abstract class SiteBasic
    {
        /// <summary>
        /// Must be set by the subclass before any request; the Do* methods throw if it is still
        /// null.
        /// </summary>
        protected CurlHttpClient? client;

        public abstract string Name { get; }

        protected abstract string BaseUrl { get; }

        public delegate void AuthCheck_cb(string info, bool loginOk);
        public abstract bool Login(AuthCheck_cb cb);

        protected virtual string AddDomain(string url)
        {
            // Any URL that starts with "http", https included, is used as is; otherwise leading
            // slashes are trimmed and BaseUrl is put in front with no slash added, so "/a/b"
            // becomes BaseUrl + "a/b".
            if (url.StartsWith("http") == true)
                return url;
            return BaseUrl + url.TrimStart(Global.fslashChar);
        }

        public virtual (HttpStatusCode status, string response) DoGet(string url)
        {
            return DoGetAndPost(url, null, false, null);
        }

        public virtual (HttpStatusCode status, string response) DoDelete(string url)
        {
            return DoGetAndPost(url, null, false, null, true);
        }

        public virtual (HttpStatusCode status, string response) DoPost(string url, string parms)
        {
            return DoGetAndPost(url, parms, false, null);
        }

        public virtual (HttpStatusCode status, string response) DoGetAndPost(string url, string? parms, bool forceUrlEncodedParms = false, Dictionary<string, string>? headers = null, bool doDelete = false, bool ignoreErrors = false)
        {
            if (client == null)
                throw new Exception("Site.cs DoGetAndPost: client is null!");

            if (url.StartsWith("file://"))
            {
                using var r = new System.IO.StreamReader(url[7..]);
                return (HttpStatusCode.OK, r.ReadToEnd());
            }

            url = AddDomain(url);

            try
            {
                // A fresh copy per call means concurrent requests never share one easy handle; the
                // copy's native handle is freed when the using scope ends.
                using var clientCopy = client.ShallowCopy();
                int statusI;
                string responseStr;
                if (doDelete)
                    (statusI, responseStr, _) = clientCopy.DoDeleteLibCurl(url, parms, headers);
                else
                    (statusI, responseStr, _) = clientCopy.DoGetAndPostLibCurl(url, parms!, headers, forceUrlEncodedParms);
                var status = (HttpStatusCode)statusI;
                if (statusI is < 200 or > 299)
                {
                    // With ignoreErrors set, a failing status is returned as OK with an empty
                    // body, so callers see the same result as an empty success.
                    if (ignoreErrors)
                        return (HttpStatusCode.OK, "");

                    Log.Append(RTLog.ELevel.ERROR, "{0}: {1}", url, status);
                    throw new SiteException(status, $"'{url}' failed {status}");
                }

                return (status, responseStr);
            }
            catch (CurlException e)
            {
                // Transport failures are rethrown as SiteException with status 0, so callers need
                // to catch only one exception type.
                throw new SiteException(0, $"Curl Error {e.errorCode} {e.errorString}");
            }
        }

        public virtual (HttpStatusCode status, MemoryStream response, bool cacheHit, long ms) DoGetBinary(string url, int retry, Dictionary<string, string>? headers = null, bool reportResult = false)
        {
            if (client == null)
                throw new Exception("Site.cs DoGetBinary: client is null!");

            url = AddDomain(url);

            // Timing starts before the client copy is made, so ms covers creating the handle as
            // well as the transfer.
            DateTime start = DateTime.Now;

            using var clientCopy = client.ShallowCopy();
            try
            {
                var (status, response, responseHeaders) = clientCopy.DoGetAndPostBinaryLibCurl(url, "", headers);
                DateTime end = DateTime.Now;
                // The header name matches in any case, but the value must begin with uppercase
                // "HIT".
                bool cacheHit = responseHeaders.TryGetValue("X-Cache", out string? cacheStatus) && cacheStatus.StartsWith("HIT");
                return ((HttpStatusCode)status, response, cacheHit, (long)(end - start).TotalMilliseconds);
            }
            catch (CurlException e)
            {
                throw new SiteException(0, $"Curl Error {e.errorCode} {e.errorString}");
            }
        }

        public virtual void SetCookiesFromDb()
        {

        }
    }
}
