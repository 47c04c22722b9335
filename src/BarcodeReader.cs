/*
 * Wraps a native barcode reader handle from id3Bioseal.dll. The constructor either creates a
 * handle or adopts one, Decode passes raw bytes to that handle, and OutputData reads the reader's
 * output bytes back with a size query followed by a fill call. Each native call returns an int
 * status, and a nonzero status that is not the buffer-size signal becomes a BiosealException.
 */
using System;
using System.Runtime.InteropServices;

namespace galnerix.Bioseal
{
    public class BarcodeReader : IDisposable
    {
        #region Import

        // BISEALCALL id3BiosealBarcodeReader_Initialize(OUT BiosealBarcodeReaderHandle* phBarcodeReader);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBarcodeReader_Initialize(out IntPtr phBarcodeReader);

        // BISEALCALL id3BiosealBarcodeReader_Dispose(INOUT BiosealBarcodeReaderHandle* phBarcodeReader);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBarcodeReader_Dispose(out IntPtr phBarcodeReader);

        // BISEALCALL id3BiosealBarcodeReader_GetOutputData(BiosealBarcodeReaderHandle hBarcodeReader, OUT Byte* pOutputData, INOUT int *pOutputDataSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBarcodeReader_GetOutputData(IntPtr hbarcodeReader,
                                                                         Byte[] outputData,
                                                                         ref int outputDataSize);

        // BISEALCALL id3BiosealBarcodeReader_Decode(BiosealBarcodeReaderHandle hBarcodeReader, const Byte *data, int dataSize, OUT Bool *pResult);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBarcodeReader_Decode(IntPtr hbarcodeReader,
                                                                  Byte[] data,
                                                                  int dataSize,
                                                                  out bool result);

        #endregion

        /// <summary>
        /// Runs once, before the first instance is built or any static member such as a DllImport
        /// is used, so BiosealAssembly.Initialize(null) precedes every native call made through
        /// this type.
        /// </summary>
        static BarcodeReader()
        {
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// Records whether this wrapper owns the handle; only an owning wrapper releases it in
        /// Dispose.
        /// </summary>
        protected bool disposable = true;

        /// <summary>
        /// Allocates a fresh native reader. On a nonzero status the constructor throws, so no
        /// half-built object reaches the caller.
        /// </summary>
        public BarcodeReader()
        {
            int res = id3BiosealBarcodeReader_Initialize(out handle);
            if (res != 0)
            {
                throw new BiosealException(res);
            }
        }

        /// <summary>
        /// A nonzero handle is treated as owned elsewhere, so disposable becomes false and Dispose
        /// never releases it. Passing IntPtr.Zero gives a disposable wrapper.
        /// </summary>
        public BarcodeReader(IntPtr handle)
        {
            this.handle = handle;
            this.disposable = (handle == IntPtr.Zero);
        }

        /// <summary>
        /// The handle goes out by reference so the native side can overwrite it. SuppressFinalize
        /// runs only on the owning path; for a non-owning wrapper the finalizer still runs but does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.disposable)
            {
                id3BiosealBarcodeReader_Dispose(out this.handle);
                GC.SuppressFinalize(this);
            }
        }

        ~BarcodeReader()
        {
            this.Dispose();
        }

        public IntPtr Handle { get { return this.handle; } }

        public Byte[] OutputData { get { return this.GetOutputData(); }}
        
        /// <summary>
        /// The first call sends a null buffer with size -1. A return of -1 means outputBufferSize
        /// now holds the needed length, so an array of that length is allocated and the call is
        /// repeated. Any other nonzero status throws.
        /// </summary>
        protected Byte[] GetOutputData()
        {
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealBarcodeReader_GetOutputData(this.handle, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealBarcodeReader_GetOutputData(this.handle, outputBuffer, ref outputBufferSize);
            }
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return outputBuffer;
        }

        /// <summary>
        /// A null array is sent with length 0. The bool is returned only when the status is 0;
        /// otherwise the call throws.
        /// </summary>
        public bool Decode(Byte[] data)
        {
            int ret;
            bool result;

            ret = id3BiosealBarcodeReader_Decode(this.handle, data, (data != null) ? data.Length : 0, out result);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return result;
        }
    }
}
