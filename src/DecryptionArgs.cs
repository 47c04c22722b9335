/*
 * Exposes a native decryption-arguments object, held as an opaque handle, to .NET. It gives a
 * readable field name, readable input data, output data that can be read and written, and a
 * string-keyed map of string values. Each variable-length getter first asks the native side for
 * the size and then fills a buffer of that size. Any non-zero status becomes a BiosealException.
 * Keys are listed through a StringArray that the caller owns, and data binding walks that key list
 * to collect the values.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace galnerix.Bioseal
{
    public class DecryptionArgs : IDisposable, System.Collections.IEnumerable, System.ComponentModel.IListSource
    {
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDecryptionArgs_Initialize(out IntPtr phDecryptionArgs);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDecryptionArgs_Dispose(out IntPtr phDecryptionArgs);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDecryptionArgs_GetFieldName(IntPtr hdecryptionArgs, [Out] byte[] fieldName, ref Int32 fieldNameSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDecryptionArgs_GetInputData(IntPtr hdecryptionArgs, byte[] inputData, ref Int32 inputDataSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDecryptionArgs_GetOutputData(IntPtr hdecryptionArgs, byte[] outputData, ref Int32 outputDataSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDecryptionArgs_SetOutputData(IntPtr hdecryptionArgs, byte[] outputData, Int32 outputDataSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDecryptionArgs_GetKeys(IntPtr hdecryptionArgs, IntPtr hkeys);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDecryptionArgs_Get(IntPtr hdecryptionArgs, byte[] key, [Out] byte[] item, ref Int32 itemSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDecryptionArgs_GetCount(IntPtr hdecryptionArgs, out Int32 count);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDecryptionArgs_ContainsKey(IntPtr hdecryptionArgs, byte[] key, out Boolean result);

        /// <summary>
        /// Runs once before the first instance or static member use, so library setup comes before
        /// this type's native calls.
        /// </summary>
        static DecryptionArgs()
        {
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        protected Boolean disposable = true;

        public DecryptionArgs()
        {
            Int32 result = id3BiosealDecryptionArgs_Initialize(out handle);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
        }

        /// <summary>
        /// A non-zero handle makes this a borrowed view: disposable becomes false, so Dispose and
        /// the finalizer leave the native object alone.
        /// </summary>
        public DecryptionArgs(IntPtr handle)
        {
            this.handle = handle;
            this.disposable = handle == IntPtr.Zero;
        }

        /// <summary>
        /// Releases the native object only when this wrapper owns it. The handle is passed by
        /// reference so the native call can rewrite the stored value.
        /// </summary>
        public void Dispose()
        {
            if (disposable)
            {
                id3BiosealDecryptionArgs_Dispose(out handle);
                GC.SuppressFinalize(this);
            }
        }

        ~DecryptionArgs()
        {
            Dispose();
        }

        public IntPtr Handle
        {
            get
            {
                return handle;
            }
        }

        /// <summary>
        /// Same as Get(key); any native failure surfaces as a BiosealException.
        /// </summary>
        public String this[String i]
        {
            get
            {
                return Get(i);
            }
        }

        public Int32 Count
        {
            get
            {
                return GetCount();
            }
        }

        public String FieldName
        {
            get
            {
                return GetFieldName();
            }
        }

        public byte[] InputData
        {
            get
            {
                return GetInputData();
            }
        }

        /// <summary>
        /// Each read returns a new byte array from the native side. A write hands the bytes over,
        /// and writing null sends a null buffer with length 0.
        /// </summary>
        public byte[] OutputData
        {
            get
            {
                return GetOutputData();
            }
            set
            {
                SetOutputData(value);
            }
        }

        /// <summary>
        /// Each read builds a new StringArray that the caller must dispose.
        /// </summary>
        public StringArray Keys
        {
            get
            {
                return GetKeys();
            }
        }

        /// <summary>
        /// Two-step read. The first call passes no buffer and a size of -1, and a result of -1 is
        /// taken as "buffer too small", with the needed byte count written back into fieldNameSize.
        /// For a reported size of 5, a 5-byte array is allocated, the second call fills it, and
        /// those 5 bytes are decoded as UTF-8. Any other non-zero result, from either call, throws.
        /// </summary>
        protected String GetFieldName()
        {
            byte[] fieldName = null;
            Int32 fieldNameSize = -1;

            Int32 result = id3BiosealDecryptionArgs_GetFieldName(handle, fieldName, ref fieldNameSize);
            if (result == -1)
            {
                fieldName = new byte[fieldNameSize];
                result = id3BiosealDecryptionArgs_GetFieldName(handle, fieldName, ref fieldNameSize);
            }
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return Encoding.UTF8.GetString(fieldName, 0, fieldNameSize);
        }

        /// <summary>
        /// Same two-step size query as GetFieldName, but returns the raw bytes. If the first call
        /// already succeeds, no buffer is allocated and null is returned.
        /// </summary>
        protected byte[] GetInputData()
        {
            byte[] inputData = null;
            Int32 inputDataSize = -1;

            Int32 result = id3BiosealDecryptionArgs_GetInputData(handle, inputData, ref inputDataSize);
            if (result == -1)
            {
                inputData = new byte[inputDataSize];
                result = id3BiosealDecryptionArgs_GetInputData(handle, inputData, ref inputDataSize);
            }
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return inputData;
        }

        /// <summary>
        /// Same pattern as GetInputData, applied to the output bytes.
        /// </summary>
        protected byte[] GetOutputData()
        {
            byte[] outputData = null;
            Int32 outputDataSize = -1;

            Int32 result = id3BiosealDecryptionArgs_GetOutputData(handle, outputData, ref outputDataSize);
            if (result == -1)
            {
                outputData = new byte[outputDataSize];
                result = id3BiosealDecryptionArgs_GetOutputData(handle, outputData, ref outputDataSize);
            }
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return outputData;
        }

        protected void SetOutputData(byte[] outputData)
        {
            Int32 result = id3BiosealDecryptionArgs_SetOutputData(handle, outputData, outputData != null ? outputData.Length : 0);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
        }

        /// <summary>
        /// Allocates an owning StringArray and lets the native call fill it; the caller must
        /// dispose the result.
        /// </summary>
        protected StringArray GetKeys()
        {
            StringArray keys = new StringArray();

            Int32 result = id3BiosealDecryptionArgs_GetKeys(handle, keys.Handle);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return keys;
        }

        /// <summary>
        /// The key is encoded as UTF-8 with a trailing NUL so the native side receives a terminated
        /// string; a null key is passed as null. The value is then read by size query and fill. For
        /// example, a reported size of 3 gives a 3-byte buffer decoded as UTF-8.
        /// </summary>
        public String Get(String key)
        {
            byte[] keyBuf;

            keyBuf = key != null ? Encoding.UTF8.GetBytes(key + "\0") : null;
            byte[] item = null;
            Int32 itemSize = -1;

            Int32 result = id3BiosealDecryptionArgs_Get(handle, keyBuf, item, ref itemSize);
            if (result == -1)
            {
                item = new byte[itemSize];
                result = id3BiosealDecryptionArgs_Get(handle, keyBuf, item, ref itemSize);
            }
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return Encoding.UTF8.GetString(item, 0, itemSize);
        }

        public Int32 GetCount()
        {
            Int32 result;
            Int32 count;
            result = id3BiosealDecryptionArgs_GetCount(handle, out count);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return count;
        }

        /// <summary>
        /// Encodes the key as NUL-terminated UTF-8, like Get; the native call writes the answer
        /// into containsKey.
        /// </summary>
        public Boolean ContainsKey(String key)
        {
            byte[] keyBuf;
            keyBuf = key != null ? Encoding.UTF8.GetBytes(key + "\0") : null;

            Int32 result;
            Boolean containsKey;
            result = id3BiosealDecryptionArgs_ContainsKey(handle, keyBuf, out containsKey);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return containsKey;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new DecryptionArgsEnumerator(this);
        }

        Boolean System.ComponentModel.IListSource.ContainsListCollection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a snapshot list of values, not keys. The key array is read once and each key's
        /// value is fetched through Get. The using block disposes the key array even if a lookup
        /// throws.
        /// </summary>
        System.Collections.IList System.ComponentModel.IListSource.GetList()
        {
            System.ComponentModel.BindingList<String> list = new System.ComponentModel.BindingList<String>();
            using (StringArray keys = Keys)
            {
                Int32 count = keys.GetCount();
                for (Int32 k = 0; k < count; ++k)
                {
                    list.Add(Get(keys.Get(k)));
                }
            }
            return list;
        }
    }
}
