using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace galnerix.Bioseal
{
    ///<summary>
    /// COM-Signature field list object.
    ///</summary>
    public class FieldList : IDisposable, IEnumerable, IListSource
    {   

        ///<summary>
        /// Structure initialization.
        ///</summary>
        ///<param name="phFieldList">. A handle to the new object.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealFieldList_Initialize(
            out IntPtr phFieldList
        );

        ///<summary>
        /// Structure destruction.
        ///</summary>
        ///<param name="phFieldList">. A handle to a object.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealFieldList_Dispose(
            out IntPtr phFieldList
        );

        /// <summary>
        /// Returns a field item in the list by index.
        /// </summary>
        /// <param name="hfieldList">. A handle to a object.</param>
        /// <param name="index">. The zero-based index of the desired field element.</param>
        /// <param name="hfieldItem">. A handle to a COM-Signature field object.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealFieldList_Get(
            IntPtr hfieldList,
            int index,
            IntPtr hfieldItem
        );

        /// <summary>
        /// Returns the number of field items in the list.
        /// </summary>
        /// <param name="hfieldList">. A handle to a object.</param>
        /// <param name="count">. The number of field items in the list.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealFieldList_GetCount(
            IntPtr hfieldList,
            out int count
        );

        /// <summary>
        /// Clears all field items.
        /// </summary>
        /// <param name="hfieldList">. A handle to a object.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealFieldList_Clear(
            IntPtr hfieldList
        );

		/// <summary>
		/// Runs once, before the first instance or static member of this type is used, so
		/// BiosealAssembly.Initialize always precedes the native calls below.
		/// </summary>
		static FieldList()
        {
            BiosealAssembly.Initialize(null);
        }

		/// <summary>
        /// The handle to the object.
        /// </summary>
		protected IntPtr handle = IntPtr.Zero;

		/// <summary>
        /// Specifies if the object can be disposed.
        /// </summary>
		protected bool disposable = true;

        /// <summary>
        /// A constructor of the class.
        /// </summary>
        public FieldList()
		{
			int rc;

			// The native side allocates the list and writes its handle into the field; any nonzero
			// code throws from the constructor.
			rc = id3BiosealFieldList_Initialize(out this.handle);
            if (rc != 0) throw new BiosealException(rc);
		}

        /// <summary>
        /// A constructor of the class.
        /// </summary>
        /// <param name="handle">A handle to the object.</param>
		public FieldList(IntPtr handle)
        {
            this.handle = handle;
            // A nonzero handle belongs to someone else and is never released here; only a zero
            // handle leaves the object disposable.
            this.disposable = (handle == IntPtr.Zero);
        }

        /// <summary>
        /// Destroys the object.
        /// </summary>
        public void Dispose()
        {
			// Only lists built by the parameterless constructor, or from a zero handle, release
			// native memory. The native return code is not checked, so disposal raises no
			// BiosealException.
			if (this.disposable)
			{
				id3BiosealFieldList_Dispose (out this.handle);
            	// Keeps the finalizer from running Dispose again after an explicit call.
            	GC.SuppressFinalize(this);
			}
         }

        /// <summary>
        /// Finalizes the object.
        /// </summary>
        ~FieldList()
        {
            // Reaches the native release only when an owned list was never disposed explicitly.
            Dispose();
        }

        /// <summary>
        /// Gets the object handle.
        /// </summary>
        public IntPtr Handle { get { return this.handle; } }

	    /// <summary>
        /// Provides the indexer element.
        /// </summary>
        /// <param name="i">. The index of element to get.</param>
        public Field this[int i]
        {
		    get
		    {
		        // Every read goes through Get, so each access makes a native call and yields a new
		        // Field; nothing is cached.
		        return Get(i);
		    }
        }

	    /// <summary>
        /// Gets the count of elements.
        /// </summary>
        public int Count
        {
            get
            {
		        // Read from the native list each time, so the result reflects a Clear made since
		        // the last read.
		        return GetCount();
            }
        }

	    /// <summary>
        /// Returns a field item in the list by index.
        /// </summary>
        /// <param name="index">The zero-based index of the desired field element.</param>
        public Field Get(
            int index
        )
        {
            // The item gets its own handle first. The native call writes into the object behind
            // that handle instead of returning a new one.
            Field	fieldItem	= new Field();
            int		rc			= id3BiosealFieldList_Get (
	            this.handle,
	            index,
	            fieldItem.Handle
            );
            // Any nonzero code disposes the new Field and throws.
            if (rc != 0) { fieldItem.Dispose(); throw new BiosealException(rc); }
            return fieldItem;
        }

        /// <summary>
        /// Returns the number of field items in the list.
        /// </summary>
        public int GetCount (
        )
        {
            int rc;
            int count;

            rc = id3BiosealFieldList_GetCount (
	            this.handle,
	            out count
            );
            if (rc != 0) throw new BiosealException(rc);
            return count;
        }

        /// <summary>
        /// Clears all field items.
        /// </summary>
        public void Clear (
        )
        {
            int rc;

            rc = id3BiosealFieldList_Clear (
	            this.handle
            );
            if (rc != 0) throw new BiosealException(rc);
        }

        /// <summary>
        /// Returns an enumerator.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new FieldListEnumerator(this);
        }

        #region IListSource implementation

        bool IListSource.ContainsListCollection
        {
            get
            {
                // False, because the list holds Field items rather than nested lists, so binding
                // uses GetList directly.
                return false;
            }
        }

        IList IListSource.GetList()
        {
            // Builds a snapshot. The count is read once and each item is fetched through Get, so
            // later changes to the native list do not show. An empty list yields an empty
            // BindingList.
            BindingList<Field> list = new BindingList<Field>();
            int count = this.GetCount();
            for(int i = 0; i < count; i++)
	            list.Add(this.Get(i));
            return list;
        }

        #endregion

    }
}
