/*
 * Wraps the native argument object of a resource callback. Getters read a URI, a resource name, a
 * resource type, a requires-update flag and output bytes, and the OutputData setter hands bytes
 * back to the native object. Download, DownloadStringFile and ComputeSha256 call into the native
 * object, and a nonzero status throws BiosealException. Each variable-length result uses the same
 * two calls: a size query with a null buffer and size -1, then a fill into a buffer of the
 * reported size. Text results are decoded as UTF-8 over the size reported by the fill call.
 */
using System;
using System.Runtime.InteropServices;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Holds no cached state. Every property read or write goes straight to the native handle.
    /// </summary>
    public class ResourceCallbackArgs : IDisposable
    {
        #region Import

        // BISEALCALL id3BiosealResourceCallbackArgs_Initialize(OUT BiosealResourceCallbackArgsHandle* phResourceCallbackArgs);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_Initialize(out IntPtr phResourceCallbackArgs);

        // BISEALCALL id3BiosealResourceCallbackArgs_Dispose(INOUT BiosealResourceCallbackArgsHandle* phResourceCallbackArgs);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_Dispose(out IntPtr phResourceCallbackArgs);

        // BISEALCALL id3BiosealResourceCallbackArgs_GetUri(BiosealResourceCallbackArgsHandle hResourceCallbackArgs, OUT char16* pUri, INOUT int *pUriSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_GetUri(IntPtr hresourceCallbackArgs,
                                                                         [Out] Byte[] uri,
                                                                         ref int uriSize);

        // BISEALCALL id3BiosealResourceCallbackArgs_GetResourceName(BiosealResourceCallbackArgsHandle hResourceCallbackArgs, OUT char16* pResourceName, INOUT int *pResourceNameSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_GetResourceName(IntPtr hresourceCallbackArgs,
                                                                                  [Out] Byte[] resourceName,
                                                                                  ref int resourceNameSize);

        // BISEALCALL id3BiosealResourceCallbackArgs_GetResourceType(BiosealResourceCallbackArgsHandle hResourceCallbackArgs, OUT BiosealResourceType* pResourceType);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_GetResourceType(IntPtr hresourceCallbackArgs,
                                                                                  out ResourceType resourceType);

        // BISEALCALL id3BiosealResourceCallbackArgs_GetRequiresUpdate(BiosealResourceCallbackArgsHandle hResourceCallbackArgs, OUT Bool* pRequiresUpdate);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_GetRequiresUpdate(IntPtr hresourceCallbackArgs,
                                                                                    out bool requiresUpdate);

        // BISEALCALL id3BiosealResourceCallbackArgs_GetOutputData(BiosealResourceCallbackArgsHandle hResourceCallbackArgs, OUT Byte* pOutputData, INOUT int *pOutputDataSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_GetOutputData(IntPtr hresourceCallbackArgs,
                                                                                Byte[] outputData,
                                                                                ref int outputDataSize);

        // BISEALCALL id3BiosealResourceCallbackArgs_SetOutputData(BiosealResourceCallbackArgsHandle hResourceCallbackArgs, const Byte* outputData, int outputDataSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_SetOutputData(IntPtr hresourceCallbackArgs,
                                                                                Byte[] outputData,
                                                                                int outputDataSize);

        // BISEALCALL id3BiosealResourceCallbackArgs_Download(BiosealResourceCallbackArgsHandle hResourceCallbackArgs);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_Download(IntPtr hresourceCallbackArgs);

        // BISEALCALL id3BiosealResourceCallbackArgs_DownloadStringFile(BiosealResourceCallbackArgsHandle hResourceCallbackArgs, const Byte* url, OUT char16* pData, INOUT int *pDataSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_DownloadStringFile(IntPtr hresourceCallbackArgs,
                                                                                     Byte[] url,
                                                                                     [Out] Byte[] data,
                                                                                     ref int dataSize);

        // BISEALCALL id3BiosealResourceCallbackArgs_ComputeSha256(BiosealResourceCallbackArgsHandle hResourceCallbackArgs, OUT char16* pResult, INOUT int *pResultSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealResourceCallbackArgs_ComputeSha256(IntPtr hresourceCallbackArgs,
                                                                                [Out] Byte[] result,
                                                                                ref int resultSize);

        #endregion

        /// <summary>
        /// Ensures BiosealAssembly.Initialize(null) has run before the first native call through
        /// this type.
        /// </summary>
        static ResourceCallbackArgs()
        {
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        protected bool disposable = true;

        /// <summary>
        /// Creates an owning native argument object and throws if the native status is nonzero.
        /// </summary>
        public ResourceCallbackArgs()
        {
            int res = id3BiosealResourceCallbackArgs_Initialize(out handle);
            if (res != 0)
            {
                throw new BiosealException(res);
            }
        }

        /// <summary>
        /// A nonzero handle is treated as owned by its source, so disposable is false and Dispose
        /// leaves it alone. Only IntPtr.Zero yields an owning wrapper.
        /// </summary>
        public ResourceCallbackArgs(IntPtr handle)
        {
            this.handle = handle;
            this.disposable = (handle == IntPtr.Zero);
        }

        /// <summary>
        /// Releases the handle only for an owning wrapper. The finalizer calls this too, so an
        /// owning wrapper that is never disposed is released when it is collected.
        /// </summary>
        public void Dispose()
        {
            if (this.disposable)
            {
                id3BiosealResourceCallbackArgs_Dispose(out this.handle);
                GC.SuppressFinalize(this);
            }
        }

        ~ResourceCallbackArgs()
        {
            this.Dispose();
        }

        public IntPtr Handle { get { return this.handle; } }

        /// <summary>
        /// Each getter re-queries the native object on every access, so values set through
        /// OutputData are visible to the next read.
        /// </summary>
        public string Uri { get { return this.GetUri(); } }
        public string ResourceName { get { return this.GetResourceName(); } }
        public ResourceType ResourceType { get { return this.GetResourceType(); } }
        public bool RequiresUpdate { get { return this.GetRequiresUpdate(); } }
        /// <summary>
        /// The getter returns a newly allocated array on each read, so changing that array does not
        /// reach the native object. Writing bytes back requires assigning to the setter.
        /// </summary>
        public Byte[] OutputData { get { return this.GetOutputData(); } set { this.SetOutputData(value); } }


        /// <summary>
        /// A status of -1 from the size query means outputBufferSize holds the needed byte count.
        /// The second call fills a buffer of that size, and any other nonzero status throws.
        /// </summary>
        protected string GetUri()
        {
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealResourceCallbackArgs_GetUri(this.handle, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealResourceCallbackArgs_GetUri(this.handle, outputBuffer, ref outputBufferSize);
            }
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return System.Text.UTF8Encoding.UTF8.GetString(outputBuffer, 0, outputBufferSize);
        }

        /// <summary>
        /// Uses the same size-query-then-fill sequence as GetUri. The decode length is the size
        /// written back by the fill call.
        /// </summary>
        protected string GetResourceName()
        {
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealResourceCallbackArgs_GetResourceName(this.handle, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealResourceCallbackArgs_GetResourceName(this.handle, outputBuffer, ref outputBufferSize);
            }
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return System.Text.UTF8Encoding.UTF8.GetString(outputBuffer, 0, outputBufferSize);
        }

        /// <summary>
        /// The native value is stored straight into the ResourceType enum, so an unnamed value
        /// passes through unchanged.
        /// </summary>
        protected ResourceType GetResourceType()
        {
            int ret;
            ResourceType res;

            ret = id3BiosealResourceCallbackArgs_GetResourceType(this.handle, out res);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return res;
        }

        /// <summary>
        /// The flag comes back through an out bool. It is returned only when the status is 0.
        /// </summary>
        protected bool GetRequiresUpdate()
        {
            int ret;
            bool res;

            ret = id3BiosealResourceCallbackArgs_GetRequiresUpdate(this.handle, out res);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return res;
        }

        /// <summary>
        /// Returns raw bytes without decoding. The array length is the size reported by the size
        /// query.
        /// </summary>
        protected Byte[] GetOutputData()
        {
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealResourceCallbackArgs_GetOutputData(this.handle, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealResourceCallbackArgs_GetOutputData(this.handle, outputBuffer, ref outputBufferSize);
            }
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return outputBuffer;
        }

        /// <summary>
        /// A null array is sent with length 0. Otherwise the full array length is sent.
        /// </summary>
        protected void SetOutputData(Byte[] outputData)
        {
            int ret = id3BiosealResourceCallbackArgs_SetOutputData(this.handle, outputData, (outputData != null) ? outputData.Length : 0);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }
        }

        /// <summary>
        /// Takes no arguments and returns nothing. It only turns a nonzero native status into an
        /// exception.
        /// </summary>
        public void Download()
        {
            int ret = id3BiosealResourceCallbackArgs_Download(this.handle);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }
        }

        /// <summary>
        /// The url is sent as UTF-8 with a '\0' appended, so "a" becomes the two bytes 0x61 0x00;
        /// null is sent as null. Both the size query and the fill call receive the same urlBuffer.
        /// The returned text is decoded as UTF-8 over the size reported by the second call.
        /// </summary>
        public string DownloadStringFile(string url)
        {
            Byte[] urlBuffer = (url != null) ? System.Text.UTF8Encoding.UTF8.GetBytes(url + '\0') : null;
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealResourceCallbackArgs_DownloadStringFile(this.handle, urlBuffer, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealResourceCallbackArgs_DownloadStringFile(this.handle, urlBuffer, outputBuffer, ref outputBufferSize);
            }
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return System.Text.UTF8Encoding.UTF8.GetString(outputBuffer, 0, outputBufferSize);
        }

        /// <summary>
        /// Takes no input from the caller and works only from the native object's state. The result
        /// comes back as text through the size-query-then-fill sequence, not as raw bytes.
        /// </summary>
        public string ComputeSha256()
        {
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealResourceCallbackArgs_ComputeSha256(this.handle, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealResourceCallbackArgs_ComputeSha256(this.handle, outputBuffer, ref outputBufferSize);
            }
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return System.Text.UTF8Encoding.UTF8.GetString(outputBuffer, 0, outputBufferSize);
        }
    }
}
