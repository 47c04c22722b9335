using System;
using System.Runtime.InteropServices;


namespace galnerix.Bioseal
{
    ///<summary>
    /// COM-Signature certificate extension object.
    ///</summary>
    public class CertificateExtension : IDisposable
    {

        ///<summary>
        /// Structure initialization.
        ///</summary>
        ///<param name="phCertificateExtension">. A handle to the new object.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealCertificateExtension_Initialize(
            out IntPtr phCertificateExtension
        );

        ///<summary>
        /// Structure destruction.
        ///</summary>
        ///<param name="phCertificateExtension">. A handle to a object.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealCertificateExtension_Dispose(
            out IntPtr phCertificateExtension
        );

        /// <summary>
        /// Gets the object identifier part of the extension.
        /// </summary>
        /// <param name="hcertificateExtension">. A handle to a object.</param>
        /// <param name="oid">. The object identifier binary sequence.</param>
        /// <param name="oidSize">. The object identifier binary sequence size in octets.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealCertificateExtension_GetOid(
            IntPtr hcertificateExtension,
            [Out] byte[] oid,
            ref int oidSize
        );

        /// <summary>
        /// Gets the value part of the extension.
        /// </summary>
        /// <param name="hcertificateExtension">. A handle to a object.</param>
        /// <param name="value">. The extension value binary sequence.</param>
        /// <param name="valueSize">. The extension value binary sequence size in octets.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealCertificateExtension_GetValue(
            IntPtr hcertificateExtension,
            byte[] value,
            ref int valueSize
        );

        /// <summary>
        /// Gets the critical flag part of the extension.
        /// </summary>
        /// <param name="hcertificateExtension">. A handle to a object.</param>
        /// <param name="critical">. The extension critical flag.</param>
        [DllImport("id3Bioseal.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern int
        id3BiosealCertificateExtension_GetCritical(
            IntPtr hcertificateExtension,
            out bool critical
        );

		/// <summary>
		/// Runs once, before the first use of this type, so BiosealAssembly.Initialize always
		/// precedes the native calls below.
		/// </summary>
		static CertificateExtension()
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
        public CertificateExtension()
		{
			int rc;

			// The native side allocates the extension and writes its handle; any nonzero code
			// throws from the constructor.
			rc = id3BiosealCertificateExtension_Initialize(out this.handle);
            if (rc != 0) throw new BiosealException(rc);
		}

        /// <summary>
        /// A constructor of the class.
        /// </summary>
        /// <param name="handle">A handle to the object.</param>
		public CertificateExtension(IntPtr handle)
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
			// Only owned extensions release native memory. The return code is not checked, so
			// disposal raises no BiosealException.
			if (this.disposable)
			{
				id3BiosealCertificateExtension_Dispose (out this.handle);
            	// Keeps the finalizer from running Dispose a second time.
            	GC.SuppressFinalize(this);
			}
         }

        /// <summary>
        /// Finalizes the object.
        /// </summary>
        ~CertificateExtension()
        {
            Dispose();
        }

        /// <summary>
        /// Gets the object handle.
        /// </summary>
        public IntPtr Handle { get { return this.handle; } }

        /// <summary>
        /// The object identifier part of the extension.
        /// </summary>
        public string Oid { get { return GetOid(); } }

        /// <summary>
        /// The value part of the extension.
        /// </summary>
        public byte[] Value { get { return GetValue(); } }

        /// <summary>
        /// The critical flag part of the extension.
        /// </summary>
        public bool Critical { get { return GetCritical(); } }

        ///<summary>
        /// Gets the object identifier part of the extension.
        ///</summary>
        protected string GetOid(
        )
        {
            // Two-call size protocol. The first call passes no buffer and a size of -1. A return
            // of -1 means the native side has written the required size into oidCb. For example,
            // if it reports 12, a 12-byte array is allocated and the second call fills it.
            byte[]	oid		= null;
            int		oidCb	= -1;
            int		rc;

            rc = id3BiosealCertificateExtension_GetOid (
	            this.handle,
	            oid,
	            ref oidCb
            );
            if (rc == -1)
            {
                oid = new byte[oidCb];
                rc = id3BiosealCertificateExtension_GetOid (
	                this.handle,
	                oid,
	                ref oidCb
                );
            }
            // Any other code, from either call, throws.
            if (rc != 0) throw new BiosealException(rc);
            // Only the first oidCb octets, as left by the last call, are decoded as UTF-8 text.
            return System.Text.Encoding.UTF8.GetString(oid, 0, oidCb);
        }

        ///<summary>
        /// Gets the value part of the extension.
        ///</summary>
        protected byte[] GetValue(
        )
        {
            // Same protocol as GetOid. The array returned has exactly the size reported by the
            // first call.
            byte[]	value	= null;
            int		valueCb	= -1;
            int		rc;

            rc = id3BiosealCertificateExtension_GetValue (
	            this.handle,
	            value,
	            ref valueCb
            );
            if (rc == -1)
            {
                // A byte array is blittable and pinned for the call, so native writes land in this
                // array even without an [Out] attribute.
                value = new byte[valueCb];
                rc = id3BiosealCertificateExtension_GetValue (
	                this.handle,
	                value,
	                ref valueCb
                );
            }
            if (rc != 0) throw new BiosealException(rc);
            return value;
        }

        ///<summary>
        /// Gets the critical flag part of the extension.
        ///</summary>
        protected bool GetCritical (
        )
        {
            int rc;
            bool critical;

            // By default a bool out parameter marshals as a 4-byte Win32 BOOL, so the native side
            // has to write a 32-bit value.
            rc = id3BiosealCertificateExtension_GetCritical (
	            this.handle,
	            out critical
            );
            if (rc != 0) throw new BiosealException(rc);
            return critical;
        }

    }
}
