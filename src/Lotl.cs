/*
 * Wraps a native LOTL object that is held through an opaque handle. Each member calls a C export
 * in id3Bioseal.dll, and any non-zero status becomes a BiosealException. The parameterless
 * constructor creates its own handle, while the IntPtr constructor adopts an existing one without
 * owning it. Text results come back in two calls: a length query, then a fill into a buffer of
 * that length.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace galnerix.Bioseal
{
    public class Lotl : IDisposable
    {
        // C declarations

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealLotl_Initialize(out IntPtr phLotl);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealLotl_Dispose(out IntPtr phLotl);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealLotl_GetLog(IntPtr hlotl, IntPtr hlog);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealLotl_GetIsTsl(IntPtr hlotl, out bool isTsl);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealLotl_GetUrl(IntPtr hlotl, byte[] lotlData, int lotlDataSize, byte[] manifestId, byte[] iac, [Out] byte[] url, ref int urlSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealLotl_GetManifestUrl(IntPtr hlotl, byte[] tslData, int tslDataSize, [Out] byte[] url, ref int urlSize);

        // C# code
        static Lotl()
        {
            // Runs once before Lotl is first used, so library-wide setup happens before any
            // id3BiosealLotl_* call.
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// Decides whether Dispose releases the handle; false for adopted non-zero handles.
        /// </summary>
        protected bool disposable = true;

        // Constructor
        public Lotl()
        {
            int ret = id3BiosealLotl_Initialize(out handle);
            if (ret != 0)
                throw new BiosealException(ret);
        }
        public Lotl(IntPtr handle)
        {
            this.handle = handle;
            // An adopted non-zero handle is left undisposed; only a zero handle keeps disposal
            // enabled.
            this.disposable = handle == IntPtr.Zero;
        }
        // Destructor
        public void Dispose()
        {
            if (this.disposable)
            {
                // Releases the handle only when owned, then suppresses finalization so ~Lotl does
                // not release it a second time.
                id3BiosealLotl_Dispose(out this.handle);
                GC.SuppressFinalize(this);
            }
        }
        ~Lotl()
        {
            Dispose();
        }

        // Variables
        public IntPtr Handle
        {
            get { return this.handle; }
        }
        public Log Log
        {
            get { return GetLog(); }
        }
        public bool IsTsl
        {
            get { return GetIsTsl(); }
        }

        // Methods
        protected Log GetLog()
        {
            Log log = new Log();

            // Gives the native call the handle of a freshly created Log and returns that same
            // wrapper; a failure throws before the wrapper is returned.
            int ret = id3BiosealLotl_GetLog(this.handle, log.Handle);

            if (ret != 0)
                throw new BiosealException(ret);

            return log;
        }
        protected bool GetIsTsl()
        {
            int ret;
            bool isTsl;

            ret = id3BiosealLotl_GetIsTsl(this.handle, out isTsl);

            if (ret != 0)
                throw new BiosealException(ret);

            return isTsl;
        }
        public string GetUrl(byte[] lotlData, string manifestId, string iac)
        {
            // Strings go out as UTF-8 with a trailing '\0' because the export takes no length for
            // them, and null stays a null pointer; "FR" becomes the bytes 46 52 00.
            byte[] manifestIdArray = manifestId != null ? System.Text.Encoding.UTF8.GetBytes(manifestId + '\0') : null;
            byte[] iacArray = iac != null ? System.Text.Encoding.UTF8.GetBytes(iac + '\0') : null;

            byte[] urlArray = null;
            // A null buffer with size -1 makes the first call a length query.
            int urlArraySize = -1;
            int ret = id3BiosealLotl_GetUrl(this.handle, lotlData, lotlData != null ? lotlData.Length : 0, manifestIdArray, iacArray, urlArray, ref urlArraySize);

            // A -1 status means a buffer is needed, with urlArraySize now holding its byte count,
            // e.g. 25. A 25-byte array is allocated and the call is repeated with the same inputs.
            if (ret == -1)
            {
                urlArray = new byte[urlArraySize];
                ret = id3BiosealLotl_GetUrl(this.handle, lotlData, lotlData != null ? lotlData.Length : 0, manifestIdArray, iacArray, urlArray, ref urlArraySize);
            }

            if (ret != 0)
                throw new BiosealException(ret);

            // Only the reported byte count is decoded as UTF-8.
            return System.Text.Encoding.UTF8.GetString(urlArray, 0, urlArraySize);
        }
        public string GetManifestUrl(byte[] tslData)
        {
            byte[] urlArray = null;
            int urlArraySize = -1;
            // Same length-query-then-fill pattern as GetUrl, taking only the TSL bytes as input.
            int ret = id3BiosealLotl_GetManifestUrl(this.handle, tslData, tslData != null ? tslData.Length : 0, urlArray, ref urlArraySize);

            if (ret == -1)
            {
                urlArray = new byte[urlArraySize];
                ret = id3BiosealLotl_GetManifestUrl(this.handle, tslData, tslData != null ? tslData.Length : 0, urlArray, ref urlArraySize);
            }

            if (ret != 0)
                throw new BiosealException(ret);

            return System.Text.Encoding.UTF8.GetString(urlArray, 0, urlArraySize);
        }
    }
}
