/*
 * Wraps one native Bioseal verification rule handle and exposes its data type, count and threshold
 * as read-only properties. The static constructor runs the shared library setup once, before any
 * instance or native call of this type. The default constructor asks the library to create a fresh
 * handle, while the IntPtr constructor adopts an existing one. Each property getter queries the
 * library again on every read and turns any nonzero status code into a BiosealException. Dispose
 * releases the handle only when the disposable flag is set, and the finalizer goes through the
 * same path.
 */
using System;
using System.Runtime.InteropServices;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Class encapsulating a Bioseal biometric verification rule.
    /// </summary>
    public class BiometricVerificationRule : IDisposable
    {
        /// <summary>
        /// Each native entry returns an int status where zero means success, and writes its result
        /// through the out parameter.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBiometricVerificationRule_Initialize(
            out IntPtr phBiometricVerificationRule);

        /// <summary>
        /// Takes the handle by out, so the library can write a new value back into the field passed
        /// to it.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBiometricVerificationRule_Dispose(
            out IntPtr phBiometricVerificationRule);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBiometricVerificationRule_GetDataType(
            IntPtr hbiometricVerificationRule,
            out BiometricDataType dataType);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBiometricVerificationRule_GetCount(
            IntPtr hbiometricVerificationRule,
            out int count);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBiometricVerificationRule_GetThreshold(
            IntPtr hbiometricVerificationRule,
            out int threshold);

        /// <summary>
        /// A static constructor runs once per type, before the first instance or static member use,
        /// so library setup comes before every native call declared above.
        /// </summary>
        static BiometricVerificationRule()
        {
            BiosealAssembly.Initialize(null);
        }

        /// <summary>
        /// Native handle held by this wrapper; stays IntPtr.Zero until a constructor assigns it.
        /// </summary>
        protected IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// Decides whether Dispose releases the handle; it stays true for instances created by the
        /// default constructor.
        /// </summary>
        protected bool disposable = true;

        public BiometricVerificationRule()
        {
            // The native call writes the new handle straight into the field; on a nonzero code the
            // constructor throws, so no wrapper is returned.
            int code = BiometricVerificationRule.id3BiosealBiometricVerificationRule_Initialize(out handle);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
        }

        public BiometricVerificationRule(IntPtr handle)
        {
            this.handle = handle;
            // A nonzero handle passed in is treated as borrowed, so Dispose will not release it;
            // only IntPtr.Zero leaves the wrapper disposable.
            this.disposable = (handle == IntPtr.Zero);
        }

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            if (disposable)
            {
                // The status code of the native release is discarded, so Dispose never throws for
                // it, and the out argument lets the library overwrite the handle field.
                BiometricVerificationRule.id3BiosealBiometricVerificationRule_Dispose(out handle);
                // Keeps the finalizer from calling Dispose again after an explicit call.
                GC.SuppressFinalize(this);
            }
        }

        ~BiometricVerificationRule()
        {
            // For a borrowed handle the disposable flag is false, so this finalizer does nothing.
            Dispose();
        }

        public IntPtr Handle
        {
            get
            {
                return handle;
            }
        }

        public BiometricDataType DataType
        {
            get
            {
                return GetDataType();
            }
        }

        public int Count
        {
            get
            {
                return GetCount();
            }
        }

        public int Threshold
        {
            get
            {
                return GetThreshold();
            }
        }

        protected BiometricDataType GetDataType()
        {
            int code;
            BiometricDataType dataType;
            // Reads from the native object on each call; the value is never cached in the wrapper.
            code = BiometricVerificationRule.id3BiosealBiometricVerificationRule_GetDataType(handle, out dataType);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return dataType;
        }

        protected int GetCount()
        {
            int code;
            int count;
            code = BiometricVerificationRule.id3BiosealBiometricVerificationRule_GetCount(handle, out count);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return count;
        }

        protected int GetThreshold()
        {
            int code;
            int threshold;
            code = BiometricVerificationRule.id3BiosealBiometricVerificationRule_GetThreshold(handle, out threshold);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return threshold;
        }
    }
}
