/*
 * Wraps a native user-authentication handle and reads three values from it: a
 * UserAuthenticationMethod value, a password field name and a password hash algorithm name. The
 * class only reads; nothing here writes to the native object. Strings come back through a size
 * query with a null buffer and size -1, then a fill call, and are decoded as UTF-8. Any nonzero
 * status other than the -1 size signal throws BiosealException.
 */
using System;
using System.Runtime.InteropServices;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Each property read goes to the native handle; no values are cached on the .NET side.
    /// </summary>
    public class UserAuthentication : IDisposable
    {
        #region Import

        // BISEALCALL id3BiosealUserAuthentication_Initialize(OUT BiosealUserAuthenticationHandle *phUserAuthentication);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealUserAuthentication_Initialize(out IntPtr phUserAuthentication);

        // BISEALCALL id3BiosealUserAuthentication_Dispose(INOUT BiosealUserAuthenticationHandle *phUserAuthentication);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealUserAuthentication_Dispose(out IntPtr phUserAuthentication);

        // BISEALCALL id3BiosealUserAuthentication_GetMethod(BiosealUserAuthenticationHandle hUserAuthentication, OUT BiosealUserAuthenticationMethod *pMethod);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealUserAuthentication_GetMethod(IntPtr huserAuthentication,
                                                      out UserAuthenticationMethod method);

        // BISEALCALL id3BiosealUserAuthentication_GetPasswordFieldName(BiosealUserAuthenticationHandle hUserAuthentication, OUT char16 *pPasswordFieldName, INOUT int *pPasswordFieldNameSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealUserAuthentication_GetPasswordFieldName(IntPtr huserAuthentication,
                                                          [Out] Byte[] passwordFieldName,
                                                          ref int passwordFieldNameSize);

        // BISEALCALL id3BiosealUserAuthentication_GetPasswordHashAlgorithm(BiosealUserAuthenticationHandle hUserAuthentication, OUT char16 *pPasswordHashAlgorithm, INOUT int *pPasswordHashAlgorithmSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealUserAuthentication_GetPasswordHashAlgorithm(IntPtr huserAuthentication,
                                                          [Out] Byte[] passwordHashAlgorithm,
                                                          ref int passwordHashAlgorithmSize);
        #endregion

        /// <summary>
        /// Ensures BiosealAssembly.Initialize(null) has run before any native call through this
        /// type.
        /// </summary>
        static UserAuthentication()
        {
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        protected bool disposable = true;

        /// <summary>
        /// Creates an owning native handle. A nonzero status throws, so no object is returned.
        /// </summary>
        public UserAuthentication()
        {
            int res = id3BiosealUserAuthentication_Initialize(out handle);
            if (res != 0)
            {
                throw new BiosealException(res);
            }
        }

        /// <summary>
        /// Adopts an existing handle. Only IntPtr.Zero makes this wrapper responsible for releasing
        /// it; a nonzero handle stays owned by its source.
        /// </summary>
        public UserAuthentication(IntPtr handle)
        {
            this.handle = handle;
            this.disposable = (handle == IntPtr.Zero);
        }

        /// <summary>
        /// Releases the handle only when this wrapper owns it. The finalizer calls this too, so an
        /// owning wrapper that is never disposed is released when it is collected.
        /// </summary>
        public void Dispose()
        {
            if (this.disposable)
            {
                id3BiosealUserAuthentication_Dispose(out this.handle);
                GC.SuppressFinalize(this);
            }
        }

        ~UserAuthentication()
        {
            this.Dispose();
        }

        public IntPtr Handle { get { return this.handle; } }

        /// <summary>
        /// Each property forwards to a getter below and can throw BiosealException.
        /// </summary>
        public UserAuthenticationMethod Method { get { return this.GetMethod(); } }
        public string PasswordFieldName { get { return this.GetPasswordFieldName(); } }
        public string PasswordHashAlgorithm { get { return this.GetPasswordHashAlgorithm(); } }

        /// <summary>
        /// The native value is stored straight into the enum, so a value with no named member comes
        /// back unchanged.
        /// </summary>
        protected UserAuthenticationMethod GetMethod()
        {
            int ret;
            UserAuthenticationMethod res;

            ret = id3BiosealUserAuthentication_GetMethod(this.handle, out res);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return res;
        }

        /// <summary>
        /// A status of -1 from the size query reports the needed byte count in
        /// passwordFieldNameSize. A buffer of that size is then filled, and the text is decoded
        /// over the size written back by the second call.
        /// </summary>
        protected string GetPasswordFieldName()
        {
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealUserAuthentication_GetPasswordFieldName(this.handle, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealUserAuthentication_GetPasswordFieldName(this.handle, outputBuffer, ref outputBufferSize);
            }
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return System.Text.UTF8Encoding.UTF8.GetString(outputBuffer, 0, outputBufferSize);
        }

        /// <summary>
        /// Same two-call sequence as GetPasswordFieldName. If the fill call writes back 7 into an
        /// 8-byte buffer, only 7 bytes are decoded into the returned string.
        /// </summary>
        protected string GetPasswordHashAlgorithm()
        {
            Byte[] outputBuffer = null;
            int outputBufferSize = -1;
            int ret = id3BiosealUserAuthentication_GetPasswordHashAlgorithm(this.handle, outputBuffer, ref outputBufferSize);

            if (ret == -1)
            {
                outputBuffer = new Byte[outputBufferSize];
                ret = id3BiosealUserAuthentication_GetPasswordHashAlgorithm(this.handle, outputBuffer, ref outputBufferSize);
            }
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return System.Text.UTF8Encoding.UTF8.GetString(outputBuffer, 0, outputBufferSize);
        }
    }
}
