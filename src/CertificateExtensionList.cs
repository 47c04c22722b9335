using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace galnerix.Bioseal
{
    ///<summary>
    /// COM-Signature certificate extension list object.
    ///</summary>
    public class CertificateExtensionList : IDisposable, IEnumerable, IListSource
    {   

        ///<summary>
        /// Structure initialization.
        ///</summary>
        ///<param name="phCertificateExtensionList">. A handle to the new object.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealCertificateExtensionList_Initialize(
            out IntPtr phCertificateExtensionList
        );

        ///<summary>
        /// Structure destruction.
        ///</summary>
        ///<param name="phCertificateExtensionList">. A handle to a object.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealCertificateExtensionList_Dispose(
            out IntPtr phCertificateExtensionList
        );

        /// <summary>
        /// Returns a certificate extension item in the list by index.
        /// </summary>
        /// <param name="hcertificateExtensionList">. A handle to a object.</param>
        /// <param name="index">. The zero-based index of the desired certificate extension element.</param>
        /// <param name="hcertificateExtensionItem">. A handle to a COM-Signature certificate extension object.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealCertificateExtensionList_Get(
            IntPtr hcertificateExtensionList,
            int index,
            IntPtr hcertificateExtensionItem
        );

        /// <summary>
        /// Returns the number of certificate extension items in the list.
        /// </summary>
        /// <param name="hcertificateExtensionList">. A handle to a object.</param>
        /// <param name="count">. The number of certificate extension items in the list.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealCertificateExtensionList_GetCount(
            IntPtr hcertificateExtensionList,
            out int count
        );

		/// <summary>
		/// Runs once, before the first use of this type, so BiosealAssembly.Initialize always
		/// precedes the native calls below.
		/// </summary>
		static CertificateExtensionList()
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
        public CertificateExtensionList()
		{
			int rc;

			// The native side allocates the list and writes its handle; any nonzero code throws
			// from the constructor.
			rc = id3BiosealCertificateExtensionList_Initialize(out this.handle);
            if (rc != 0) throw new BiosealException(rc);
		}

        /// <summary>
        /// A constructor of the class.
        /// </summary>
        /// <param name="handle">A handle to the object.</param>
		public CertificateExtensionList(IntPtr handle)
        {
            this.handle = handle;
            // A nonzero handle is owned elsewhere and is never released here; only a zero handle
            // leaves the object disposable.
            this.disposable = (handle == IntPtr.Zero);
        }

        /// <summary>
        /// Destroys the object.
        /// </summary>
        public void Dispose()
        {
			// Only owned lists release native memory. The return code is not checked, so disposal
			// raises no BiosealException.
			if (this.disposable)
			{
				id3BiosealCertificateExtensionList_Dispose (out this.handle);
            	// Keeps the finalizer from running Dispose a second time.
            	GC.SuppressFinalize(this);
			}
         }

        /// <summary>
        /// Finalizes the object.
        /// </summary>
        ~CertificateExtensionList()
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
        public CertificateExtension this[int i]
        {
		    get
		    {
		        // Each read calls Get, so every access makes a native call and yields a new
		        // CertificateExtension.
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
		        // Queried from the native list on every read; nothing is cached.
		        return GetCount();
            }
        }

	    /// <summary>
        /// Returns a certificate extension item in the list by index.
        /// </summary>
        /// <param name="index">The zero-based index of the desired certificate extension element.</param>
        public CertificateExtension Get(
            int index
        )
        {
            // The item gets its own handle first. The native call writes into the object behind
            // that handle rather than returning one.
            CertificateExtension	certificateExtensionItem	= new CertificateExtension();
            int		rc			= id3BiosealCertificateExtensionList_Get (
	            this.handle,
	            index,
	            certificateExtensionItem.Handle
            );
            // Any nonzero code disposes the new item and throws.
            if (rc != 0) { certificateExtensionItem.Dispose(); throw new BiosealException(rc); }
            return certificateExtensionItem;
        }

        /// <summary>
        /// Returns the number of certificate extension items in the list.
        /// </summary>
        public int GetCount (
        )
        {
            int rc;
            int count;

            rc = id3BiosealCertificateExtensionList_GetCount (
	            this.handle,
	            out count
            );
            if (rc != 0) throw new BiosealException(rc);
            return count;
        }

        /// <summary>
        /// Returns an enumerator.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new CertificateExtensionListEnumerator(this);
        }

        #region IListSource implementation

        bool IListSource.ContainsListCollection
        {
            get
            {
                // False, because the items are extensions rather than nested lists.
                return false;
            }
        }

        IList IListSource.GetList()
        {
            // Builds a snapshot. The count is read once and each item is fetched through Get, so
            // later native changes do not show. An empty list yields an empty BindingList.
            BindingList<CertificateExtension> list = new BindingList<CertificateExtension>();
            int count = this.GetCount();
            for(int i = 0; i < count; i++)
	            list.Add(this.Get(i));
            return list;
        }

        #endregion

    }
}
