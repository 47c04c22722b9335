/*
 * Wraps a native collection of verification rules and exposes it through indexing, enumeration and
 * data binding. Each element access goes through Get. Get creates a new owned
 * BiometricVerificationRule and asks the library to fill it from the given index, so every read
 * returns a separate object that the caller is responsible for. The count is read from the library
 * on demand, but the enumerator snapshots it once when it is created. Handle lifetime and error
 * handling match the single-rule wrapper: zero status means success and anything else throws
 * BiosealException.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.ComponentModel;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Class for accessing a collection of Biometric verification rules.
    /// </summary>
    public class BiometricVerificationRules : IDisposable, IEnumerable, IListSource
    {
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBiometricVerificationRules_Initialize(
            out IntPtr phBiometricVerificationRules);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBiometricVerificationRules_Dispose(
            out IntPtr phBiometricVerificationRules);

        /// <summary>
        /// The bool out parameter uses the default interop marshaling for bool, which is a
        /// four-byte value on the native side.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBiometricVerificationRules_GetVerifyAll(
            IntPtr hbiometricVerificationRules,
            out bool verifyAll);

        /// <summary>
        /// Takes the target rule handle by value, so the caller must supply an already created rule
        /// object for the library to fill.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBiometricVerificationRules_Get(
            IntPtr hbiometricVerificationRules,
            int index,
            IntPtr hbiometricVerificationRuleItem);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealBiometricVerificationRules_GetCount(
            IntPtr hbiometricVerificationRules,
            out int count);

        static BiometricVerificationRules()
        {
            BiosealAssembly.Initialize(null);
        }

        /// <summary>
        /// Handle for the native collection; IntPtr.Zero until a constructor assigns it.
        /// </summary>
        protected IntPtr handle = IntPtr.Zero;
        protected bool disposable = true;

        public BiometricVerificationRules()
        {
            int code = BiometricVerificationRules.id3BiosealBiometricVerificationRules_Initialize(out handle);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
        }

        public BiometricVerificationRules(IntPtr handle)
        {
            this.handle = handle;
            // A collection built around a nonzero handle from elsewhere is treated as borrowed and
            // is not released by Dispose.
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
                // The release status is discarded, and the out argument lets the library overwrite
                // the handle field.
                BiometricVerificationRules.id3BiosealBiometricVerificationRules_Dispose(out handle);
                GC.SuppressFinalize(this);
            }
        }

        ~BiometricVerificationRules()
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
        /// Indexing goes through Get, so each read allocates a new native rule; reading rules[0]
        /// twice yields two distinct wrappers, each owning its own handle.
        /// </summary>
        public BiometricVerificationRule this[int i]
        {
            get
            {
                return Get(i);
            }
        }

        public int Count
        {
            get
            {
                return GetCount();
            }
        }

        public bool VerifyAll
        {
            get
            {
                return GetVerifyAll();
            }
        }

        protected bool GetVerifyAll()
        {
            int code;
            bool verifyAll;
            code = BiometricVerificationRules.id3BiosealBiometricVerificationRules_GetVerifyAll(handle, out verifyAll);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return verifyAll;
        }

        /// <summary>
        /// An owned rule is allocated first so the native call has a target to fill. On a nonzero
        /// code the rule is disposed and the exception is thrown instead of returning it.
        /// </summary>
        public BiometricVerificationRule Get(int index)
        {
            BiometricVerificationRule biometricVerificationRuleItem = new BiometricVerificationRule();
            // The handle is passed by value, so the wrapper's field keeps its value and only the
            // native object behind it is filled.
            int code = BiometricVerificationRules.id3BiosealBiometricVerificationRules_Get(handle, index, biometricVerificationRuleItem.Handle);
            if (code != 0)
            {
                biometricVerificationRuleItem.Dispose();
                throw new BiosealException(code);
            }
            return biometricVerificationRuleItem;
        }

        public int GetCount()
        {
            int code;
            int count;
            code = BiometricVerificationRules.id3BiosealBiometricVerificationRules_GetCount(handle, out count);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return count;
        }

        public IEnumerator GetEnumerator()
        {
            return new BiometricVerificationRulesEnumerator(this);
        }

        /// <summary>
        /// False tells binding code that the list returned by GetList holds the rules themselves,
        /// not further lists.
        /// </summary>
        bool System.ComponentModel.IListSource.ContainsListCollection
        {
            get
            {
                return false;
            }
        }

        System.Collections.IList System.ComponentModel.IListSource.GetList()
        {
            // Builds a detached snapshot. The count is read once and each index becomes its own
            // owned rule, so later native changes are not reflected in the list.
            BindingList<BiometricVerificationRule> list = new BindingList<BiometricVerificationRule>();
            int count = GetCount();
            for (int i = 0; i < count; ++i)
            {
                list.Add(Get(i));
            }
            return list;
        }
    }

    /// <summary>
    /// Forward-only cursor over a rules collection. It holds no native handle itself and delegates
    /// each read to the collection's Get.
    /// </summary>
    internal class BiometricVerificationRulesEnumerator : IEnumerator
    {
        private galnerix.Bioseal.BiometricVerificationRules list_;
        /// <summary>
        /// Count captured at construction; MoveNext compares against it rather than re-reading the
        /// collection.
        /// </summary>
        private int count_;
        /// <summary>
        /// Starts before the first element, so the first MoveNext lands on index 0.
        /// </summary>
        private int position_ = -1;

        public BiometricVerificationRulesEnumerator(galnerix.Bioseal.BiometricVerificationRules list)
        {
            list_ = list;
            count_ = list_.GetCount();
        }

        #region IEnumerator Members

        public object Current
        {
            get
            {
                // Creates a new rule wrapper on every read. Reading Current before the first
                // MoveNext passes -1 to Get, and the outcome then depends on the library's status
                // code.
                return list_.Get(position_);
            }
        }

        public bool MoveNext()
        {
            ++position_;
            // With a count of 3, successive calls reach positions 0, 1 and 2 and return true, then
            // 3 and return false; later calls keep incrementing and keep returning false.
            return position_ < count_;
        }

        public void Reset()
        {
            // Only the position is reset; the count captured at construction is kept.
            position_ = -1;
        }

        #endregion
    }
}
