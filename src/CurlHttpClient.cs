/*
 * Wraps one libcurl easy handle to run a single blocking HTTP GET, POST or DELETE at a time. The
 * body goes into a pooled MemoryStream and the headers into a case-insensitive dictionary. Each
 * public Do* method takes a stream from the binary or text pool and hands it to
 * ExecuteCurlRequest. That method resets the handle, sets options and headers, points the native
 * write and header callbacks at the stream and dictionary through instance fields, and performs
 * the transfer. Text results are decoded as UTF-8 and their stream goes straight back to its pool.
 * Binary results give the stream to the caller, who must return or discard it.
 */
using CurlThin;
using CurlThin.Enums;
using CurlThin.Native;
using CurlThin.SafeHandles;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace PoliteMangadexDL
{
    /// <summary>
    /// Carries the libcurl result code alongside its message, so callers that wrap it can report
    /// both.
    /// </summary>
    public class CurlException : Exception
    {
        public readonly CURLcode errorCode;
        public readonly string errorString;

        public CurlException(CURLcode code, string message) : base(message)
        {
            errorCode = code;
            errorString = message;
        }
    }

    public class CurlHttpClient : IDisposable
    {
        private readonly SafeEasyHandle _easy;
        private readonly string _userAgent;
        private readonly string _baseUrl;
        /// <summary>
        /// Both callback delegates are kept in fields so they stay reachable while native curl may
        /// call through them; a delegate created inline could be collected while the handle still
        /// holds its pointer.
        /// </summary>
        private readonly CurlNative.Easy.DataHandler _writeDelegate;
        private readonly CurlNative.Easy.DataHandler _headerDelegate;

        /// <summary>
        /// The pools are shared by every instance, which is why they are concurrent queues; binary
        /// streams leave the class with the caller, while text streams are always returned
        /// internally.
        /// </summary>
        private static readonly ConcurrentQueue<MemoryStream> _responseStreamBinaryPool = new();
        private static readonly ConcurrentQueue<MemoryStream> _responseStreamTextPool = new();
        /// <summary>
        /// Set only for the length of one Perform call, so the write callback knows where to put
        /// bytes; null outside it.
        /// </summary>
        private MemoryStream? _responseStream;
        private Dictionary<string, string>? _responseHeadersDict;

        /// <summary>
        /// Runs once per process before the class is first used; if global curl init fails, the
        /// exception leaves the type unusable for the rest of the process.
        /// </summary>
        static CurlHttpClient()
        {
            CurlResources.Init();
            var curlCode = CurlNative.Init(CURLglobal.ALL);
            if (curlCode != CURLcode.OK)
                throw new Exception($"CurlHttpClient Init failed {curlCode}");
        }

        public CurlHttpClient(string userAgent, string baseUrl)
        {
            _userAgent = userAgent;
            _baseUrl = baseUrl;
            // Each instance owns its own easy handle, and a handle runs only one transfer at a
            // time.
            _easy = CurlNative.Easy.Init();
            CurlNative.Easy.SetOpt(_easy, CURLoption.COOKIEFILE, "");

            _writeDelegate = WriteCallbackImpl;
            _headerDelegate = HeaderCallbackImpl;
        }

        /// <summary>
        /// A reused stream is truncated and rewound so no bytes from an earlier response reach the
        /// next one; a new stream starts with 16 KiB capacity and is counted in _binaryAllocated.
        /// </summary>
        private static MemoryStream GetBinaryResponseStream()
        {
            if (_responseStreamBinaryPool.TryDequeue(out MemoryStream? stream))
            {
                stream.SetLength(0);
                stream.Position = 0;
            }
            else
            {
                stream = new(16 * 1024);
                _binaryAllocated++;
            }
            return stream;
        }

        /// <summary>
        /// The caller hands back a stream from DoGetAndPostBinaryLibCurl for reuse; it stays
        /// counted as allocated.
        /// </summary>
        public static void ReturnBinaryStream(MemoryStream stream)
        {
            _responseStreamBinaryPool.Enqueue(stream);
        }

        private static MemoryStream GetTextResponseStream()
        {
            if (_responseStreamTextPool.TryDequeue(out MemoryStream? stream))
            {
                stream.SetLength(0);
                stream.Position = 0;
            }
            else
            {
                stream = new(16 * 1024);
                _textAllocated++;
            }
            return stream;
        }

        private static void ReturnTextStream(MemoryStream stream)
        {
            _responseStreamTextPool.Enqueue(stream);
        }

        /// <summary>
        /// For a stream that will not come back to the pool: it is disposed and removed from the
        /// count, which keeps CheckReturnStreams balanced.
        /// </summary>
        public static void DiscardBinaryStream(MemoryStream stream)
        {
            stream.Dispose();
            _binaryAllocated--;
        }

        private static int _binaryAllocated = 0, _textAllocated = 0;
        /// <summary>
        /// Logs OK only when every stream ever created for each pool is back in it; for example, 3
        /// allocated with 3 in pool is OK, but 3 allocated with 2 in pool means one is still held,
        /// and the lines log at DEBUG.
        /// </summary>
        public static void CheckReturnStreams()
        {
            var level = _binaryAllocated == _responseStreamBinaryPool.Count && _textAllocated == _responseStreamTextPool.Count
                ? RTLog.ELevel.OK : RTLog.ELevel.DEBUG;

            Log.Append(level, $"Binary: {_binaryAllocated} allocated, {_responseStreamBinaryPool.Count} in pool");
            Log.Append(level, $"Text:   {_textAllocated} allocated, {_responseStreamTextPool.Count} in pool");
        }

        /// <summary>
        /// Builds a new client with the same user agent and referer but a fresh easy handle, so a
        /// request can run without sharing this instance's handle or its in-progress guard.
        /// </summary>
        public CurlHttpClient ShallowCopy()
        {
            return new(_userAgent, _baseUrl);
        }

        /// <summary>
        /// An empty parms makes this a GET; the returned stream belongs to the caller until
        /// ReturnBinaryStream or DiscardBinaryStream.
        /// </summary>
        public (int status, MemoryStream response, Dictionary<string, string> responseHeaders) DoGetAndPostBinaryLibCurl(string url, string parms, Dictionary<string, string>? requestHeaders = null)
        {
            var responseStream = GetBinaryResponseStream();
            var (status, responseHeaders) = ExecuteCurlRequest(responseStream, url, parms, requestHeaders);
            return (status, responseStream, responseHeaders);
        }

        public (int status, string response, Dictionary<string, string> responseHeaders) DoGetAndPostLibCurl(string url, string parms, Dictionary<string, string>? requestHeaders = null, bool forceUrlEncodedParms = false)
        {
            var responseStream = GetTextResponseStream();
            var (status, responseHeaders) = ExecuteCurlRequest(responseStream, url, parms, requestHeaders, forceUrlEncodedParms);
            // ToArray copies the whole body before the stream goes back to the pool, so later
            // reuse of the stream cannot change the returned string.
            var response = Encoding.UTF8.GetString(responseStream.ToArray());
            ReturnTextStream(responseStream);
            return (status, response, responseHeaders);
        }

        public (int status, string response, Dictionary<string, string> responseHeaders) DoDeleteLibCurl(
            string url,
            string? parms = null,
            Dictionary<string, string>? requestHeaders = null)
        {
            var responseStream = GetTextResponseStream();
            var (status, responseHeaders) = ExecuteCurlRequest(responseStream, url, parms, requestHeaders, delete: true);
            var response = Encoding.UTF8.GetString(responseStream.ToArray());
            ReturnTextStream(responseStream);
            return (status, response, responseHeaders);
        }

        /// <summary>
        /// Holds the URL of the running request, or empty when idle; a non-empty value blocks a
        /// second request on the same handle.
        /// </summary>
        private string _inProgress = "";

        private unsafe nuint WriteCallbackImpl(IntPtr data, nuint size, nuint nmemb, IntPtr user)
        {
            // curl gives the chunk as size times nmemb, for example 1 × 4096 = 4096 bytes;
            // returning that same count tells curl everything was consumed, and any other value
            // makes it abort the transfer.
            int realsize = (int)size * (int)nmemb;
            var s = new ReadOnlySpan<byte>(data.ToPointer(), realsize);
            // With no stream set, the bytes are dropped but still reported as consumed.
            _responseStream?.Write(s);
            return (nuint)realsize;
        }

        // One header line a call, "Name: value" and its CRLF; the status line and the blank line have no colon.
        private unsafe nuint HeaderCallbackImpl(IntPtr data, nuint size, nuint nmemb, IntPtr user)
        {
            int realsize = (int)size * (int)nmemb;
            string line = Encoding.ASCII.GetString((byte*)data.ToPointer(), realsize);
            int colon = line.IndexOf(':');
            if (colon > 0 && _responseHeadersDict != null)
                _responseHeadersDict[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            return (nuint)realsize;
        }

        private (int status, Dictionary<string, string> responseHeaders) ExecuteCurlRequest(
            MemoryStream stream,
            string url,
            string? parms,
            Dictionary<string, string>? requestHeaders = null,
            bool forceUrlEncodedParms = false,
            bool delete = false)
        {
            // Rejects reentry while a request on this instance is still running, before any state
            // is touched.
            if (_inProgress != "")
                throw new Exception($"Trying to get '{url}' but doing '{_inProgress}'!");
            _inProgress = url;
            // Reset clears every option left from the previous request, so each call sets
            // everything it needs again below.
            CurlNative.Easy.Reset(_easy);

            SafeSlistHandle headerList = SafeSlistHandle.Null;
            IntPtr postBuffer = IntPtr.Zero;
            try
            {
                // Set URL
                CurlNative.Easy.SetOpt(_easy, CURLoption.URL, url);
                // The 30 000 ms limit covers the whole transfer, both connecting and downloading
                // the body.
                var timeout_msec = 30 * 1000;
                CurlNative.Easy.SetOpt(_easy, CURLoption.TIMEOUT_MS, timeout_msec);
                // Stops libcurl from using signals for its timeouts, which matters when handles
                // run on several threads.
                CurlNative.Easy.SetOpt(_easy, CURLoption.NOSIGNAL, 1);
                CurlNative.Easy.SetOpt(_easy, CURLoption.CAINFO, CurlResources.CaBundlePath); // Provide certificate bundle
                CurlNative.Easy.SetOpt(_easy, CURLoption.SSL_VERIFYPEER, 1);
                CurlNative.Easy.SetOpt(_easy, CURLoption.SSL_VERIFYHOST, 2);
                // An empty string asks libcurl to offer every encoding it supports and to decode
                // the body before it reaches the write callback.
                CurlNative.Easy.SetOpt(_easy, CURLoption.ACCEPT_ENCODING, "");

                // Configuring user agent
                if (!string.IsNullOrEmpty(_userAgent))
                    CurlNative.Easy.SetOpt(_easy, CURLoption.USERAGENT, _userAgent);

                if (!string.IsNullOrEmpty(_baseUrl))
                    CurlNative.Easy.SetOpt(_easy, CURLoption.REFERER, _baseUrl);

                // Set Headers
                headerList = CurlNative.Slist.Append(SafeSlistHandle.Null, "Accept-Language: en-US,en;q=0.5");
                headerList = CurlNative.Slist.Append(headerList, "TE: trailers");

                // Content-Type is sent only when there is a body; a DELETE never sends one.
                if (!delete && !string.IsNullOrWhiteSpace(parms))
                {
                    var contentType = forceUrlEncodedParms ? "application/x-www-form-urlencoded" : "application/json";
                    headerList = CurlNative.Slist.Append(headerList, "Content-Type: " + contentType);
                }

                if (requestHeaders != null)
                {
                    headerList = requestHeaders.Aggregate(headerList, (current, h) =>
                    {
                        return CurlNative.Slist.Append(current, $"{h.Key}: {h.Value}");
                    });
                }

                // The native header list must outlive Perform, so it is freed only in the finally
                // block.
                CurlNative.Easy.SetOpt(_easy, CURLoption.HTTPHEADER, headerList.DangerousGetHandle());

                if (delete)
                {
                    CurlNative.Easy.SetOpt(_easy, CURLoption.CUSTOMREQUEST, "DELETE");
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(parms))
                    {
                        CurlNative.Easy.SetOpt(_easy, CURLoption.POST, 1);
                        // A literal "{}" is sent as an empty POST body of size 0; any other text
                        // is sent as its UTF-8 bytes.
                        var bytes = Encoding.UTF8.GetBytes(parms == "{}" ? "" : parms);
                        // libcurl does not copy POSTFIELDS data, so the bytes go into unmanaged
                        // memory that stays valid until the finally block frees it.
                        postBuffer = Marshal.AllocHGlobal(bytes.Length);
                        Marshal.Copy(bytes, 0, postBuffer, bytes.Length);
                        CurlNative.Easy.SetOpt(_easy, CURLoption.POSTFIELDS, postBuffer);
                        CurlNative.Easy.SetOpt(_easy, CURLoption.POSTFIELDSIZE, bytes.Length);
                    }
                }

                // Set response function
                CurlNative.Easy.SetOpt(_easy, CURLoption.WRITEFUNCTION, _writeDelegate);
                CurlNative.Easy.SetOpt(_easy, CURLoption.HEADERFUNCTION, _headerDelegate);

                _responseStream = stream;
                // A new dictionary is made for every request, so the one returned to a caller is
                // never written to again by a later request.
                _responseHeadersDict = new(StringComparer.OrdinalIgnoreCase);

                // Perform request
                CURLcode code = CurlNative.Easy.Perform(_easy);

                // Only transport failures throw; any HTTP status, including 4xx and 5xx, returns
                // normally for the caller to judge.
                if (code != CURLcode.OK)
                    throw new CurlException(code, $"{CurlNative.Easy.StrError(code)}");

                // Get status code
                CurlNative.Easy.GetInfo(_easy, CURLINFO.RESPONSE_CODE, out int statusCode);

                _inProgress = "";
                return (statusCode, _responseHeadersDict);
            }
            finally
            {
                // Runs on success and on throw alike, so the instance becomes idle again and
                // native memory is released whatever Perform did.
                _inProgress = "";
                if (headerList != null && !headerList.IsInvalid)
                    headerList.Dispose();

                if (postBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(postBuffer);

                // Detaches the stream, so the instance keeps no reference to a stream now owned by
                // the caller or the pool.
                _responseStream = null;
    }
        }

        /// <summary>
        /// Frees the native easy handle; the pooled streams are static and are not touched.
        /// </summary>
        public void Dispose()
        {
            if (!_easy.IsInvalid)
                _easy.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
