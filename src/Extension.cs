/*
 * Wraps two native objects held as opaque handles: Extension, a named map from strings to strings,
 * and ExtensionList, a map from string keys to Extension objects. Both read straight from the
 * native library and fetch variable-length strings by a size query followed by a fill. Both encode
 * keys as NUL-terminated UTF-8 and turn non-zero status codes into BiosealException.
 * ExtensionList.Get hands out a new Extension that it creates and the native side fills. Both
 * types list their keys through a caller-owned StringArray, which data binding walks to collect
 * values.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Name-plus-map view of one native extension object. It has no setters, so its values come
    /// only from what the native side already holds.
    /// </summary>
    public class Extension : IDisposable, System.Collections.IEnumerable, System.ComponentModel.IListSource
    {
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtension_Initialize(out IntPtr phExtension);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtension_Dispose(out IntPtr phExtension);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtension_GetName(IntPtr hextension, [Out] byte[] name, ref Int32 nameSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtension_GetKeys(IntPtr hextension, IntPtr hkeys);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtension_Get(IntPtr hextension, byte[] key, [Out] byte[] item, ref Int32 itemSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtension_GetCount(IntPtr hextension, out Int32 count);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtension_ContainsKey(IntPtr hextension, byte[] key, out Boolean result);

        /// <summary>
        /// Runs once before the first instance or static member use, so library setup comes before
        /// this type's native calls.
        /// </summary>
        static Extension()
        {
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        protected Boolean disposable = true;

        public Extension()
        {
            Int32 result = id3BiosealExtension_Initialize(out handle);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
        }

        /// <summary>
        /// A non-zero handle marks the wrapper as borrowed. disposable becomes false, so neither
        /// Dispose nor the finalizer releases it; passing zero leaves disposable true.
        /// </summary>
        public Extension(IntPtr handle)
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
                id3BiosealExtension_Dispose(out handle);
                GC.SuppressFinalize(this);
            }
        }

        ~Extension()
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
        /// Same as Get(key), returning the string value stored under that key.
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

        public String Name
        {
            get
            {
                return GetName();
            }
        }

        public StringArray Keys
        {
            get
            {
                return GetKeys();
            }
        }

        /// <summary>
        /// Two-step string read. With no buffer and a size of -1, a -1 result means the native side
        /// has written the needed length into nameSize. For a length of 8, an 8-byte buffer is
        /// allocated, filled by the second call and decoded as 8 UTF-8 bytes. Other non-zero
        /// results throw.
        /// </summary>
        protected String GetName()
        {
            byte[] name = null;
            Int32 nameSize = -1;

            Int32 result = id3BiosealExtension_GetName(handle, name, ref nameSize);
            if (result == -1)
            {
                name = new byte[nameSize];
                result = id3BiosealExtension_GetName(handle, name, ref nameSize);
            }
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return Encoding.UTF8.GetString(name, 0, nameSize);
        }

        /// <summary>
        /// Allocates an owning StringArray for the native call to fill; the caller must dispose the
        /// returned keys.
        /// </summary>
        protected StringArray GetKeys()
        {
            StringArray keys = new StringArray();

            Int32 result = id3BiosealExtension_GetKeys(handle, keys.Handle);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return keys;
        }

        /// <summary>
        /// The key is sent as NUL-terminated UTF-8, or as null for a null key. The value is then
        /// fetched by size query and fill: a -1 first result means itemSize now holds the byte
        /// count, so a buffer of that size is allocated, refilled and decoded as UTF-8.
        /// </summary>
        public String Get(String key)
        {
            byte[] keyBuf;

            keyBuf = key != null ? Encoding.UTF8.GetBytes(key + "\0") : null;
            byte[] item = null;
            Int32 itemSize = -1;

            Int32 result = id3BiosealExtension_Get(handle, keyBuf, item, ref itemSize);
            if (result == -1)
            {
                item = new byte[itemSize];
                result = id3BiosealExtension_Get(handle, keyBuf, item, ref itemSize);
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
            result = id3BiosealExtension_GetCount(handle, out count);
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
            result = id3BiosealExtension_ContainsKey(handle, keyBuf, out containsKey);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return containsKey;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new ExtensionEnumerator(this);
        }

        Boolean System.ComponentModel.IListSource.ContainsListCollection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Snapshot list of values, not keys. The key array is read once and each value is fetched
        /// through Get. The using block disposes the key array even if a lookup throws.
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

    /// <summary>
    /// String-keyed native collection of Extension objects. Unlike Extension, it can be emptied
    /// with Clear, but it has no method that adds entries.
    /// </summary>
    public class ExtensionList : IDisposable, System.Collections.IEnumerable, System.ComponentModel.IListSource
    {
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtensionList_Initialize(out IntPtr phExtensionList);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtensionList_Dispose(out IntPtr phExtensionList);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtensionList_GetKeys(IntPtr hextensionList, IntPtr hkeys);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtensionList_Get(IntPtr hextensionList, byte[] key, IntPtr hextensionItem);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtensionList_GetCount(IntPtr hextensionList, out Int32 count);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtensionList_ContainsKey(IntPtr hextensionList, byte[] key, out Boolean result);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealExtensionList_Clear(IntPtr hextensionList);

        /// <summary>
        /// Runs once before first use, so library setup comes before this type's native calls.
        /// </summary>
        static ExtensionList()
        {
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        protected Boolean disposable = true;

        public ExtensionList()
        {
            Int32 result = id3BiosealExtensionList_Initialize(out handle);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
        }

        /// <summary>
        /// A non-zero handle leaves disposable false, so this wrapper does not release a list it
        /// did not create.
        /// </summary>
        public ExtensionList(IntPtr handle)
        {
            this.handle = handle;
            this.disposable = handle == IntPtr.Zero;
        }

        /// <summary>
        /// Releases the native list only when this wrapper owns it. The handle is passed by
        /// reference so the call can rewrite the stored value.
        /// </summary>
        public void Dispose()
        {
            if (disposable)
            {
                id3BiosealExtensionList_Dispose(out handle);
                GC.SuppressFinalize(this);
            }
        }

        ~ExtensionList()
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
        /// Each access returns a new Extension that the caller must dispose, even when the same key
        /// is used again.
        /// </summary>
        public Extension this[String i]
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

        public StringArray Keys
        {
            get
            {
                return GetKeys();
            }
        }

        protected StringArray GetKeys()
        {
            StringArray keys = new StringArray();

            Int32 result = id3BiosealExtensionList_GetKeys(handle, keys.Handle);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return keys;
        }

        /// <summary>
        /// Creates an owning, natively initialized Extension and lets the native call fill it for
        /// the key, which is sent as NUL-terminated UTF-8 or as null. On failure that new object is
        /// disposed before throwing, so only a successful lookup hands ownership to the caller.
        /// </summary>
        public Extension Get(String key)
        {
            byte[] keyBuf;

            keyBuf = key != null ? Encoding.UTF8.GetBytes(key + "\0") : null;
            Extension extensionItem = new Extension();

            Int32 result = id3BiosealExtensionList_Get(handle, keyBuf, extensionItem.Handle);
            if (result != 0)
            {
                extensionItem.Dispose();
                throw new BiosealException(result);
            }
            return extensionItem;
        }

        public Int32 GetCount()
        {
            Int32 result;
            Int32 count;
            result = id3BiosealExtensionList_GetCount(handle, out count);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return count;
        }

        /// <summary>
        /// Same key encoding as Get; the native call writes the answer into containsKey.
        /// </summary>
        public Boolean ContainsKey(String key)
        {
            byte[] keyBuf;
            keyBuf = key != null ? Encoding.UTF8.GetBytes(key + "\0") : null;

            Int32 result;
            Boolean containsKey;
            result = id3BiosealExtensionList_ContainsKey(handle, keyBuf, out containsKey);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
            return containsKey;
        }

        /// <summary>
        /// Empties the native list through one call. Extension wrappers already returned by Get are
        /// still the caller's to dispose.
        /// </summary>
        public void Clear()
        {
            Int32 result = id3BiosealExtensionList_Clear(handle);
            if (result != 0)
            {
                throw new BiosealException(result);
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new ExtensionListEnumerator(this);
        }
        
        Boolean System.ComponentModel.IListSource.ContainsListCollection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Snapshot of Extension objects fetched key by key. The using block releases the key
        /// array, but the Extension wrappers in the list are new objects left for the list's
        /// consumer to dispose.
        /// </summary>
        System.Collections.IList System.ComponentModel.IListSource.GetList()
        {
            System.ComponentModel.BindingList<Extension> list = new System.ComponentModel.BindingList<Extension>();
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
