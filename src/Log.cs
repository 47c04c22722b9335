/*
 * Exposes a native log as a .NET collection. LogItem wraps one entry and reads its timestamp,
 * message, type and error code from the native handle on every property access. Log counts
 * entries, copies one entry by index into a fresh LogItem, and exports the whole log as JSON or
 * HTML text. LogEnumerator and the IListSource list both walk indices through Log.Get, so each
 * item they yield is a new LogItem with its own native handle. Text crosses the boundary as UTF-8
 * bytes, obtained with a size-query call followed by a fill call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Nothing is cached. Each property read calls the native side again, so reading Message twice
    /// repeats both native calls.
    /// </summary>
    public class LogItem : IDisposable
    {
        #region Import

        // BISEALCALL id3BiosealLogItem_Initialize(OUT BiosealLogItemHandle* phLogItem);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLogItem_Initialize(out IntPtr phLogItem);


        // BISEALCALL id3BiosealLogItem_Dispose(INOUT BiosealLogItemHandle* phLogItem);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLogItem_Dispose(out IntPtr phLogItem);

        // BISEALCALL id3BiosealLogItem_GetTimestamp(BiosealLogItemHandle hLogItem, OUT int64 *pTimestamp);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLogItem_GetTimestamp(IntPtr hlogItem,
                                                            out long timestamp);

        // BISEALCALL id3BiosealLogItem_GetMessage(BiosealLogItemHandle hLogItem, OUT char16 *pMessage, INOUT int *pMessageSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLogItem_GetMessage(IntPtr hlogItem,
                                                                [Out] Byte[] message,
                                                                ref int messageSize);

        // BISEALCALL id3BiosealLogItem_GetItemType(BiosealLogItemHandle hLogItem, OUT BiosealLogItemType *pItemType);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLogItem_GetItemType(IntPtr hlogItem,
                                                                    out LogItemType itemType);

        // BISEALCALL id3BiosealLogItem_GetErrorCode(BiosealLogItemHandle hLogItem, OUT BiosealError *pErrorCode);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLogItem_GetErrorCode(IntPtr hlogItem,
                                                                    out BiosealError errorCode);

        #endregion

        /// <summary>
        /// Ensures BiosealAssembly.Initialize(null) has run before any native call through LogItem.
        /// </summary>
        static LogItem()
        {
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// True for wrappers that created their own handle or were given IntPtr.Zero; only those
        /// release the handle.
        /// </summary>
        protected bool disposable = true;

        public LogItem()
        {
            int res = id3BiosealLogItem_Initialize(out handle);
            if (res != 0)
            {
                throw new BiosealException(res);
            }
        }

        /// <summary>
        /// Adopts an existing handle. Only IntPtr.Zero makes the wrapper disposable, so a nonzero
        /// handle supplied here stays owned by its source.
        /// </summary>
        public LogItem(IntPtr handle)
        {
            this.handle = handle;
            this.disposable = (handle == IntPtr.Zero);
        }

        /// <summary>
        /// Release happens only for owning wrappers. The finalizer also routes here, so an owning
        /// LogItem that is never disposed is released when it is collected.
        /// </summary>
        public void Dispose()
        {
            if (this.disposable)
            {
                id3BiosealLogItem_Dispose(out this.handle);
                GC.SuppressFinalize(this);
            }
        }

        ~LogItem()
        {
            this.Dispose();
        }

        public IntPtr Handle { get { return this.handle; } }

        /// <summary>
        /// Each property forwards to a getter below, which throws BiosealException on a nonzero
        /// native status.
        /// </summary>
        public long Timestamp { get { return this.GetTimestamp(); } }
        public string Message { get { return this.GetMessage(); } }
        public LogItemType ItemType { get { return this.GetItemType(); } }
        public BiosealError ErrorCode { get { return this.GetErrorCode(); } }

        protected long GetTimestamp()
        {
            int ret;
            long res;

            ret = id3BiosealLogItem_GetTimestamp(this.handle, out res);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return res;
        }

        /// <summary>
        /// The first call sends a null buffer with size -1. A status of -1 reports the needed byte
        /// count in outputBufferSize, and the sized buffer is then filled. Decoding uses the size
        /// written back by the second call, not the array length: if 11 is written back into a
        /// 12-byte array, only 11 bytes are decoded.
        /// </summary>
        protected string GetMessage()
        {
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealLogItem_GetMessage(this.handle, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealLogItem_GetMessage(this.handle, outputBuffer, ref outputBufferSize);
            }

            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return System.Text.UTF8Encoding.UTF8.GetString(outputBuffer, 0, outputBufferSize);
        }

        protected LogItemType GetItemType()
        {
            int ret;
            LogItemType res;

            // The native value is stored straight into the enum. A value with no named LogItemType
            // member is still returned unchanged.
            ret = id3BiosealLogItem_GetItemType(this.handle, out res);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return res;
        }

        protected BiosealError GetErrorCode()
        {
            int ret;
            BiosealError res;

            // This only reads the error code held by the entry. The returned BiosealError is data;
            // it is thrown only when the call's own status is nonzero.
            ret = id3BiosealLogItem_GetErrorCode(this.handle, out res);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return res;
        }
    }

    /// <summary>
    /// Supports foreach through IEnumerable and data binding through IListSource. Both read the
    /// entry count from the native log when they start.
    /// </summary>
    public class Log : IDisposable, IEnumerable, IListSource
    {
        #region Import

        // BISEALCALL id3BiosealLog_Initialize(OUT BiosealLogHandle* phLog);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLog_Initialize(out IntPtr phLog);


        // BISEALCALL id3BiosealLog_Dispose(INOUT BiosealLogHandle* phLog);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLog_Dispose(out IntPtr phLog);

        // BISEALCALL id3BiosealLog_Get(BiosealLogHandle hLog, int index, OUT BiosealLogItemHandle hLogItemItem);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLog_Get(IntPtr hlog,
                                                     int index,
                                                     IntPtr hlogItemItem);

        // BISEALCALL id3BiosealLog_GetCount(BiosealLogHandle hLog, OUT int *pCount);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLog_GetCount(IntPtr hlog,
                                                          out int count);

        // BISEALCALL id3BiosealLog_ExportToJson(BiosealLogHandle hLog, const Byte *indentation, Bool debug, OUT char16 *pResult, INOUT int *pResultSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLog_ExportToJson(IntPtr hlog,
                                                              Byte[] indentation,
                                                              bool debug,
                                                              [Out] Byte[] result,
                                                              ref int resultSize);

        // BISEALCALL id3BiosealLog_ExportToHtml(BiosealLogHandle hLog, Bool debug, OUT char16 *pResult, INOUT int *pResultSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLog_ExportToHtml(IntPtr hlog,
                                                              bool debug,
                                                              [Out] Byte[] result,
                                                              ref int resultSize);

        #endregion

        static Log()
        {
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        protected bool disposable = true;

        /// <summary>
        /// Creates an owning native log; the constructor throws if the native status is nonzero.
        /// </summary>
        public Log()
        {
            int res = id3BiosealLog_Initialize(out handle);
            if (res != 0)
            {
                throw new BiosealException(res);
            }
        }

        /// <summary>
        /// Same ownership rule as LogItem: only IntPtr.Zero produces a wrapper that Dispose will
        /// release.
        /// </summary>
        public Log(IntPtr handle)
        {
            this.handle = handle;
            this.disposable = (handle == IntPtr.Zero);
        }

        /// <summary>
        /// Releases the native log only when this wrapper owns it. LogItem objects already returned
        /// by Get keep their own handles and are disposed separately.
        /// </summary>
        public void Dispose()
        {
            if (this.disposable)
            {
                id3BiosealLog_Dispose(out this.handle);
                GC.SuppressFinalize(this);
            }
        }

        ~Log()
        {
            this.Dispose();
        }

        public IntPtr Handle { get { return this.handle; } }
        /// <summary>
        /// The indexer and Count are shorthands for Get and GetCount, so each use makes a native
        /// call.
        /// </summary>
        public LogItem this[int i] { get { return this.Get(i); } }
        public int Count { get { return this.GetCount(); } }

        /// <summary>
        /// Creates an owning LogItem first, then asks the native log to fill that item's handle
        /// with the entry at index. On failure the new item is disposed before throwing, so its
        /// native handle is released at once instead of at finalization. On success the caller owns
        /// the returned item.
        /// </summary>
        public LogItem Get(int index) 
        {
            LogItem res = new LogItem();
            int ret = id3BiosealLog_Get(this.handle, index, res.Handle);
            if (ret != 0)
            {
                res.Dispose();
                throw new BiosealException(ret);
            }

            return res;
        }

        public int GetCount()
        {
            int ret;
            int res;

            ret = id3BiosealLog_GetCount(this.handle, out res);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return res;
        }

        /// <summary>
        /// Indentation is sent as UTF-8 with a '\0' appended, so two spaces become the three bytes
        /// 0x20 0x20 0x00; a null string is sent as null. The same indentationBuffer and debug flag
        /// go to both the size query and the fill call, so both calls see the same arguments.
        /// </summary>
        public string ExportToJson(string indentation, bool debug)
        {
            Byte[] indentationBuffer = (indentation != null) ? System.Text.UTF8Encoding.UTF8.GetBytes(indentation + '\0') : null;
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealLog_ExportToJson(this.handle, indentationBuffer, debug, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealLog_ExportToJson(this.handle, indentationBuffer, debug, outputBuffer, ref outputBufferSize);
            }
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return System.Text.UTF8Encoding.UTF8.GetString(outputBuffer, 0, outputBufferSize);
        }

        /// <summary>
        /// Same size-query-then-fill sequence as ExportToJson, with only the debug flag as input.
        /// The result is decoded as UTF-8 over the length reported by the second call.
        /// </summary>
        public string ExportToHtml(bool debug)
        {
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealLog_ExportToHtml(this.handle, debug, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealLog_ExportToHtml(this.handle, debug, outputBuffer, ref outputBufferSize);
            }
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return System.Text.UTF8Encoding.UTF8.GetString(outputBuffer, 0, outputBufferSize);
        }

        /// <summary>
        /// Each call returns a new enumerator with its own position and count snapshot.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new LogEnumerator(this);
        }

        // IListSource methods
        #region IListSource
        bool IListSource.ContainsListCollection => false;

        /// <summary>
        /// Builds the whole list when it is called, with one Get per index. A log of 5 entries
        /// therefore allocates 5 LogItem handles, and the items in the list own them. Later changes
        /// to the native log do not appear in the returned list.
        /// </summary>
        IList IListSource.GetList()
        {
           BindingList<LogItem> result = new BindingList<LogItem>();

            int count = this.GetCount();
            for (int i = 0; i < count; i++)
            {
                result.Add(this.Get(i));
            }

            return result;
        }
        #endregion
    }

    // Enumerator for the Log objects
    internal class LogEnumerator : IEnumerator
    {
        /// <summary>
        /// The log is held by reference. Each Current read goes back to it through Get.
        /// </summary>
        private Log list_;
        /// <summary>
        /// The entry count is read once in the constructor. MoveNext compares only against this
        /// snapshot, so entries added to the log later are not visited.
        /// </summary>
        private int count_;
        /// <summary>
        /// -1 places the enumerator before the first entry; the first MoveNext moves it to 0.
        /// </summary>
        private int position_ = -1;

        public LogEnumerator(Log list)
        {
            list_ = list;
            count_ = list_.GetCount();
        }

        /// <summary>
        /// Each read calls Log.Get, so reading Current twice at one position yields two distinct
        /// LogItem objects with separate native handles.
        /// </summary>
        public object Current
        {
            get
            {
                return list_.Get(position_);
            }
        }

        /// <summary>
        /// With a count of 3, successive calls return true at positions 0, 1 and 2 and false at 3.
        /// The position keeps increasing on any further calls.
        /// </summary>
        public bool MoveNext()
        {
            position_++;
            return (position_ < count_);
        }

        /// <summary>
        /// Rewinds only the position; the count snapshot taken in the constructor is kept.
        /// </summary>
        public void Reset()
        {
            position_ = -1;
        }
    }
}
