/*
 * Wraps a native date-time array, held as an opaque handle, as a read-only .NET collection. The
 * count and each element are fetched from the native library on every access, and any non-zero
 * status code becomes a BiosealException. Elements come back as new DateTime wrapper objects that
 * the caller owns. The class also supports enumeration and gives an IListSource snapshot for data
 * binding.
 */
using System;
using System.Runtime.InteropServices;

namespace galnerix.Bioseal
{
    public class DateTimeArray : IDisposable, System.Collections.IEnumerable, System.ComponentModel.IListSource
    {
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDateTimeArray_Initialize(out IntPtr phDateTimeArray);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDateTimeArray_Dispose(out IntPtr phDateTimeArray);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDateTimeArray_Get(IntPtr hdateTimeArray, Int32 index, IntPtr hdateTimeItem);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealDateTimeArray_GetCount(IntPtr hdateTimeArray, out Int32 count);

        /// <summary>
        /// Runs once before the first instance is built or a static member is used, so library
        /// setup comes before this type's native calls.
        /// </summary>
        static DateTimeArray()
        {
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        protected Boolean disposable = true;

        public DateTimeArray()
        {
            Int32 result = id3BiosealDateTimeArray_Initialize(out handle);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
        }

        /// <summary>
        /// A non-zero handle leaves disposable false, so neither Dispose nor the finalizer releases
        /// it, and its owner must. A zero handle leaves disposable true.
        /// </summary>
        public DateTimeArray(IntPtr handle)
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
                id3BiosealDateTimeArray_Dispose(out handle);
                GC.SuppressFinalize(this);
            }
        }

        ~DateTimeArray()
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

        public DateTime this[Int32 i]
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
        /// Creates an empty DateTime wrapper and has the native call fill it for index. This is the
        /// namespace's own type, since it has Handle and Dispose. On failure the wrapper is
        /// disposed before throwing; on success the caller owns it.
        /// </summary>
        public DateTime Get(Int32 index)
        {
            DateTime dateTimeItem = new DateTime();
            Int32 result = id3BiosealDateTimeArray_Get(handle, index, dateTimeItem.Handle);
            if (result != 0)
            {
                dateTimeItem.Dispose();
                throw new BiosealException(result);
            }
            return dateTimeItem;
        }

        public Int32 GetCount()
        {
            Int32 result;
            Int32 count;
            result = id3BiosealDateTimeArray_GetCount(handle, out count);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return count;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new DateTimeArrayEnumerator(this);
        }

        Boolean System.ComponentModel.IListSource.ContainsListCollection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a one-off snapshot: the count is read once and each element is fetched through
        /// Get. The wrappers in the list are not disposed here.
        /// </summary>
        System.Collections.IList System.ComponentModel.IListSource.GetList()
        {
            System.ComponentModel.BindingList<DateTime> list = new System.ComponentModel.BindingList<DateTime>();
            Int32 count = GetCount();
            for (Int32 i = 0; i < count; ++i)
            {
                list.Add(Get(i));
            }
            return list;
        }
    }
}
