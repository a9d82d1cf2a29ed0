// Stands in for the CurlThin NuGet package (not served here): the members CurlHttpClient.cs uses,
// over the system libcurl (Debian's libcurl.so.4) by P/Invoke.
using System;
using System.Runtime.InteropServices;
using CurlThin.Enums;
using CurlThin.Native;
using CurlThin.SafeHandles;

namespace CurlThin
{
    public static class CurlResources
    {
        public static string CaBundlePath => "/etc/ssl/certs/ca-certificates.crt";

        // The system libcurl needs nothing unpacked.
        public static void Init()
        {
        }
    }
}

namespace CurlThin.Enums
{
    public enum CURLcode
    {
        OK = 0,
        UNSUPPORTED_PROTOCOL = 1,
        FAILED_INIT = 2,
        URL_MALFORMAT = 3,
        COULDNT_RESOLVE_HOST = 6,
        COULDNT_CONNECT = 7,
        WRITE_ERROR = 23,
        OPERATION_TIMEDOUT = 28,
        SSL_CONNECT_ERROR = 35,
        GOT_NOTHING = 52,
        SEND_ERROR = 55,
        RECV_ERROR = 56,
        PEER_FAILED_VERIFICATION = 60,
        SSL_CACERT_BADFILE = 77,
    }

    // curl_global_init takes a C long.
    public enum CURLglobal : long
    {
        ALL = 3,
    }

    public enum CURLoption
    {
        POST = 47,
        POSTFIELDSIZE = 60,
        SSL_VERIFYPEER = 64,
        SSL_VERIFYHOST = 81,
        NOSIGNAL = 99,
        TIMEOUT_MS = 155,
        URL = 10002,
        POSTFIELDS = 10015,
        REFERER = 10016,
        USERAGENT = 10018,
        HTTPHEADER = 10023,
        COOKIEFILE = 10031,
        CUSTOMREQUEST = 10036,
        CAINFO = 10065,
        ACCEPT_ENCODING = 10102,
        WRITEFUNCTION = 20011,
        HEADERFUNCTION = 20079,
    }

    public enum CURLINFO
    {
        RESPONSE_CODE = 0x200002,
    }
}

namespace CurlThin.SafeHandles
{
    // Owns the handle: Dispose (or the finalizer) frees it with curl_easy_cleanup.
    public sealed class SafeEasyHandle : SafeHandle
    {
        public SafeEasyHandle() : base(IntPtr.Zero, true)
        {
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            CurlNative.Easy.Cleanup(handle);
            return true;
        }
    }

    // Owns the list; CurlNative.Slist.Append hands ownership to the handle it returns.
    public sealed class SafeSlistHandle : SafeHandle
    {
        public static readonly SafeSlistHandle Null = new();

        public SafeSlistHandle() : base(IntPtr.Zero, true)
        {
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            CurlNative.Slist.curl_slist_free_all(handle);
            return true;
        }
    }
}

namespace CurlThin.Native
{
    public static class CurlNative
    {
        private const string Lib = "libcurl.so.4";

        [DllImport(Lib, EntryPoint = "curl_global_init")]
        public static extern CURLcode Init(CURLglobal flags);

        public static class Easy
        {
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nuint DataHandler(IntPtr data, nuint size, nuint nmemb, IntPtr userdata);

            [DllImport(Lib, EntryPoint = "curl_easy_init")]
            public static extern SafeEasyHandle Init();

            [DllImport(Lib, EntryPoint = "curl_easy_cleanup")]
            public static extern void Cleanup(IntPtr handle);

            [DllImport(Lib, EntryPoint = "curl_easy_reset")]
            public static extern void Reset(SafeEasyHandle handle);

            [DllImport(Lib, EntryPoint = "curl_easy_perform")]
            public static extern CURLcode Perform(SafeEasyHandle handle);

            [DllImport(Lib, EntryPoint = "curl_easy_setopt")]
            public static extern CURLcode SetOpt(SafeEasyHandle handle, CURLoption option, string value);

            // Variadic: C long and pointers both travel pointer-sized.
            [DllImport(Lib, EntryPoint = "curl_easy_setopt")]
            public static extern CURLcode SetOpt(SafeEasyHandle handle, CURLoption option, IntPtr value);

            [DllImport(Lib, EntryPoint = "curl_easy_setopt")]
            public static extern CURLcode SetOpt(SafeEasyHandle handle, CURLoption option, DataHandler value);

            public static CURLcode SetOpt(SafeEasyHandle handle, CURLoption option, int value) =>
                SetOpt(handle, option, (IntPtr)value);

            [DllImport(Lib)]
            private static extern CURLcode curl_easy_getinfo(SafeEasyHandle handle, CURLINFO info, out IntPtr value);

            public static CURLcode GetInfo(SafeEasyHandle handle, CURLINFO info, out int value)
            {
                var code = curl_easy_getinfo(handle, info, out IntPtr longValue);
                value = (int)longValue;
                return code;
            }

            [DllImport(Lib)]
            private static extern IntPtr curl_easy_strerror(CURLcode code);

            // The text is libcurl's own static string: not freed.
            public static string StrError(CURLcode code) => Marshal.PtrToStringAnsi(curl_easy_strerror(code));
        }

        public static class Slist
        {
            [DllImport(Lib)]
            private static extern SafeSlistHandle curl_slist_append(IntPtr list, string data);

            [DllImport(Lib)]
            internal static extern void curl_slist_free_all(IntPtr list);

            // curl_slist_append returns the same list head: the old handle stops owning it, so it is freed once.
            public static SafeSlistHandle Append(SafeSlistHandle slist, string data)
            {
                var list = curl_slist_append(slist.DangerousGetHandle(), data);
                if (!list.IsInvalid && !slist.IsInvalid)
                    slist.SetHandleAsInvalid();
                return list;
            }
        }
    }
}
