/*
 * Wraps a native array of strings, held as an opaque handle, as an indexed read-only collection.
 * Elements are fetched on demand by a size query followed by a fill, then decoded from UTF-8.
 * Membership is tested on the native side, and non-zero status codes become BiosealException.
 * DecryptionArgs, Extension and ExtensionList return instances of this type to list their keys.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace galnerix.Bioseal
{
    public class StringArray : IDisposable, System.Collections.IEnumerable, System.ComponentModel.IListSource
    {
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealStringArray_Initialize(out IntPtr phStringArray);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealStringArray_Dispose(out IntPtr phStringArray);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealStringArray_Get(IntPtr hstringArray, Int32 index, [Out] byte[] item, ref Int32 itemSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealStringArray_GetCount(IntPtr hstringArray, out Int32 count);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealStringArray_Contains(IntPtr hstringArray, byte[] item, out Boolean result);

        /// <summary>
        /// Runs once before the first instance or static member use, so library setup comes before
        /// this type's native calls.
        /// </summary>
        static StringArray()
        {
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        protected Boolean disposable = true;

        public StringArray()
        {
            Int32 result = id3BiosealStringArray_Initialize(out handle);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
        }

        /// <summary>
        /// A non-zero handle leaves disposable false, so Dispose and the finalizer do not release
        /// an array owned elsewhere. A zero handle leaves disposable true.
        /// </summary>
        public StringArray(IntPtr handle)
        {
            this.handle = handle;
            this.disposable = handle == IntPtr.Zero;
        }

        /// <summary>
        /// Releases the native array only when this wrapper owns it. The handle is passed by
        /// reference so the native call can rewrite the stored value.
        /// </summary>
        public void Dispose()
        {
            if (disposable)
            {
                id3BiosealStringArray_Dispose(out handle);
                GC.SuppressFinalize(this);
            }
        }

        ~StringArray()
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

        public String this[Int32 i]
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

        /// <summary>
        /// The index goes straight to the native side with no range check here. The first call
        /// passes no buffer and a size of -1, and a -1 result means the needed byte count is now in
        /// itemSize. For a count of 4, a 4-byte buffer is allocated, filled by the second call and
        /// decoded as 4 UTF-8 bytes. Other non-zero statuses throw.
        /// </summary>
        public String Get(Int32 index)
        {
            byte[] item = null;
            Int32 itemSize = -1;

            Int32 result = id3BiosealStringArray_Get(handle, index, item, ref itemSize);
            if (result == -1)
            {
                item = new byte[itemSize];
                result = id3BiosealStringArray_Get(handle, index, item, ref itemSize);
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
            result = id3BiosealStringArray_GetCount(handle, out count);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return count;
        }

        /// <summary>
        /// The item is sent as UTF-8 with a trailing NUL so the native side gets a terminated
        /// string; a null item is passed as null. The native call writes the answer into contains.
        /// </summary>
        public Boolean Contains(String item)
        {
            byte[] itemBuf;
            itemBuf = item != null ? Encoding.UTF8.GetBytes(item + "\0") : null;

            Int32 result;
            Boolean contains;
            result = id3BiosealStringArray_Contains(handle, itemBuf, out contains);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return contains;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new StringArrayEnumerator(this);
        }

        Boolean System.ComponentModel.IListSource.ContainsListCollection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Snapshot of the strings: the count is read once and each element is fetched through Get.
        /// Later native changes do not reach the returned list.
        /// </summary>
        System.Collections.IList System.ComponentModel.IListSource.GetList()
        {
            System.ComponentModel.BindingList<String> list = new System.ComponentModel.BindingList<String>();
            Int32 count = GetCount();
            for (Int32 i = 0; i < count; ++i)
            {
                list.Add(Get(i));
            }
            return list;
        }
    }
}
