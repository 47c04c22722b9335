/*
 * Wraps a native certificate information object and exposes its contents as read-only properties.
 * These cover issuer and subject name fields, validity dates, the serial number, raw data,
 * signature algorithm, version, public key, key usage, policies and extension list. Each property
 * calls its protected getter, which queries the library again on every read. Text and byte fields
 * use a two-call protocol: a first call with a null buffer and size -1 returns a size, then a
 * buffer of that size is allocated and passed to a second call. Object-typed fields are filled
 * into wrapper objects created here, and any nonzero final status becomes a BiosealException.
 */
using System;
using System.Runtime.InteropServices;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Class encapsulating a Bioseal certificate information.
    /// </summary>
    public class CertificateInformation : IDisposable
    {
        /// <summary>
        /// Creates a new native certificate information object and writes its handle through the
        /// out parameter; zero means success.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_Initialize(
            out IntPtr phCertificateInformation);

        /// <summary>
        /// Takes the handle by out, so the library can write a new value back into the caller's
        /// field.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_Dispose(
            out IntPtr phCertificateInformation);

        /// <summary>
        /// Text getters take a managed buffer marked Out, so native writes are copied back into the
        /// array, and take the size by ref, so the library can report a length back through it.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetIssuerCommonName(
            IntPtr hcertificateInformation,
            [Out] byte[] issuerCommonName,
            ref int issuerCommonNameSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetIssuerOrganization(
            IntPtr hcertificateInformation,
            [Out] byte[] issuerOrganization,
            ref int issuerOrganizationSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetIssuerCountry(
            IntPtr hcertificateInformation,
            [Out] byte[] issuerCountry,
            ref int issuerCountrySize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetIssuerOrganizationalUnit(
            IntPtr hcertificateInformation,
            [Out] byte[] issuerOrganizationalUnit,
            ref int issuerOrganizationalUnitSize);

        /// <summary>
        /// Distinguished names arrive as one encoded string; nothing in this wrapper splits them
        /// into components.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetIssuerDistinguishedName(
            IntPtr hcertificateInformation,
            [Out] byte[] issuerDistinguishedName,
            ref int issuerDistinguishedNameSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetSubjectCommonName(
            IntPtr hcertificateInformation,
            [Out] byte[] subjectCommonName,
            ref int subjectCommonNameSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetSubjectOrganization(
            IntPtr hcertificateInformation,
            [Out] byte[] subjectOrganization,
            ref int subjectOrganizationSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetSubjectCountry(
            IntPtr hcertificateInformation,
            [Out] byte[] subjectCountry,
            ref int subjectCountrySize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetSubjectOrganizationalUnit(
            IntPtr hcertificateInformation,
            [Out] byte[] subjectOrganizationalUnit,
            ref int subjectOrganizationalUnitSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetSubjectDistinguishedName(
            IntPtr hcertificateInformation,
            [Out] byte[] subjectDistinguishedName,
            ref int subjectDistinguishedNameSize);

        /// <summary>
        /// Date getters take the handle of a date object created by the caller; the library fills
        /// that object instead of returning a value.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetNotBefore(
            IntPtr hcertificateInformation,
            IntPtr hnotBefore);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetNotAfter(
            IntPtr hcertificateInformation,
            IntPtr hnotAfter);

        /// <summary>
        /// Unlike the text getters, this byte buffer has no Out attribute. Arrays of bytes are
        /// pinned during the call, so native writes still reach the managed array.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetSerialNumber(
            IntPtr hcertificateInformation,
            byte[] serialNumber,
            ref int serialNumberSize);

        /// <summary>
        /// Text form of the serial number, fetched through its own native entry rather than derived
        /// here from the byte form.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetSerialNumberString(
            IntPtr hcertificateInformation,
            [Out] byte[] serialNumberString,
            ref int serialNumberStringSize);

        /// <summary>
        /// Raw certificate bytes, exchanged with the same buffer and size-by-ref signature as the
        /// serial number.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetData(
            IntPtr hcertificateInformation,
            byte[] data,
            ref int dataSize);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetSignatureAlgorithm(
            IntPtr hcertificateInformation,
            [Out] byte[] signatureAlgorithm,
            ref int signatureAlgorithmSize);

        /// <summary>
        /// Version comes back as a plain int through an out parameter, with no size probing.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetVersion(
            IntPtr hcertificateInformation,
            out int version);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetPublicKey(
            IntPtr hcertificateInformation,
            byte[] publicKey,
            ref int publicKeySize);

        /// <summary>
        /// Key usage and policies are written into a string array object whose handle is passed in
        /// by value.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetKeyUsage(
            IntPtr hcertificateInformation,
            IntPtr hkeyUsage);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetPolicies(
            IntPtr hcertificateInformation,
            IntPtr hpolicies);

        /// <summary>
        /// The extension list is filled the same way, into a list object supplied by the caller.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealCertificateInformation_GetCertificateExtensionList(
            IntPtr hcertificateInformation,
            IntPtr hcertificateExtensionList);

        /// <summary>
        /// Runs the shared library setup once, before the first instance or any native call of this
        /// type.
        /// </summary>
        static CertificateInformation()
        {
            BiosealAssembly.Initialize(null);
        }

        /// <summary>
        /// Native handle for the certificate object; IntPtr.Zero until a constructor assigns it.
        /// </summary>
        protected IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// Controls whether Dispose releases the handle; only handles created here or wrapped as
        /// IntPtr.Zero are released.
        /// </summary>
        protected bool disposable = true;

        public CertificateInformation()
        {
            // The new handle is written straight into the field; a nonzero code throws before the
            // object is handed back.
            int code = CertificateInformation.id3BiosealCertificateInformation_Initialize(out handle);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
        }

        public CertificateInformation(IntPtr handle)
        {
            this.handle = handle;
            // A nonzero handle from elsewhere is treated as borrowed, so Dispose leaves it alone.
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
                // The native release status is discarded, so Dispose does not throw for a failed
                // release.
                CertificateInformation.id3BiosealCertificateInformation_Dispose(out handle);
                // Keeps the finalizer from repeating the release after an explicit Dispose.
                GC.SuppressFinalize(this);
            }
        }

        ~CertificateInformation()
        {
            // For a borrowed handle the disposable flag is false, so the finalizer has no effect.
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
        /// Each read runs both native calls and a UTF-8 decode; code that reads a name repeatedly
        /// can keep a local copy to avoid the repeated work.
        /// </summary>
        public string IssuerCommonName
        {
            get
            {
                return GetIssuerCommonName();
            }
        }

        public string IssuerOrganization
        {
            get
            {
                return GetIssuerOrganization();
            }
        }

        public string IssuerCountry
        {
            get
            {
                return GetIssuerCountry();
            }
        }

        public string IssuerOrganizationalUnit
        {
            get
            {
                return GetIssuerOrganizationalUnit();
            }
        }

        public string IssuerDistinguishedName
        {
            get
            {
                return GetIssuerDistinguishedName();
            }
        }

        public string SubjectCommonName
        {
            get
            {
                return GetSubjectCommonName();
            }
        }

        public string SubjectOrganization
        {
            get
            {
                return GetSubjectOrganization();
            }
        }

        public string SubjectCountry
        {
            get
            {
                return GetSubjectCountry();
            }
        }

        public string SubjectOrganizationalUnit
        {
            get
            {
                return GetSubjectOrganizationalUnit();
            }
        }

        public string SubjectDistinguishedName
        {
            get
            {
                return GetSubjectDistinguishedName();
            }
        }

        /// <summary>
        /// Returns the date wrapper built in GetNotBefore, a new object on every read.
        /// </summary>
        public DateTime NotBefore
        {
            get
            {
                return GetNotBefore();
            }
        }

        public DateTime NotAfter
        {
            get
            {
                return GetNotAfter();
            }
        }

        /// <summary>
        /// Returns a new array on every read, so changing it leaves the certificate untouched.
        /// </summary>
        public byte[] SerialNumber
        {
            get
            {
                return GetSerialNumber();
            }
        }

        public string SerialNumberString
        {
            get
            {
                return GetSerialNumberString();
            }
        }

        /// <summary>
        /// Each read copies the full certificate data from native memory into a fresh array.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return GetData();
            }
        }

        public string SignatureAlgorithm
        {
            get
            {
                return GetSignatureAlgorithm();
            }
        }

        public int Version
        {
            get
            {
                return GetVersion();
            }
        }

        public byte[] PublicKey
        {
            get
            {
                return GetPublicKey();
            }
        }

        /// <summary>
        /// Each read constructs and fills a new StringArray, so repeated reads return distinct
        /// objects.
        /// </summary>
        public StringArray KeyUsage
        {
            get
            {
                return GetKeyUsage();
            }
        }

        public StringArray Policies
        {
            get
            {
                return GetPolicies();
            }
        }

        /// <summary>
        /// Each read builds and fills a new extension list object.
        /// </summary>
        public CertificateExtensionList CertificateExtensionList
        {
            get
            {
                return GetCertificateExtensionList();
            }
        }

        protected string GetIssuerCommonName()
        {
            // A null buffer with size -1 turns the first call into a size query.
            byte[] utf8Array = null;
            int byteSize = -1;
            int code = CertificateInformation.id3BiosealCertificateInformation_GetIssuerCommonName(handle, utf8Array, ref byteSize);
            // The code treats -1 as "buffer too small" and reads byteSize as the length to
            // allocate. For example, if the first call leaves byteSize at 10, a 10-byte array is
            // allocated and handed to the second call.
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetIssuerCommonName(handle, utf8Array, ref byteSize);
            }
            // Covers both calls: any first-call code other than -1, or any nonzero code from the
            // second call, is thrown as it stands.
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            // Decodes only the first byteSize bytes, using the size the second call left behind,
            // so trailing unused buffer bytes are ignored.
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected string GetIssuerOrganization()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // Same probe, allocate, fill and decode sequence as the issuer common name; only the
            // native entry differs.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetIssuerOrganization(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetIssuerOrganization(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected string GetIssuerCountry()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // The country field follows the same two-call protocol, and a status of zero on the
            // second call is required before decoding.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetIssuerCountry(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetIssuerCountry(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected string GetIssuerOrganizationalUnit()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // Organizational unit text is probed for its size first, then fetched into an array of
            // exactly that length.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetIssuerOrganizationalUnit(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetIssuerOrganizationalUnit(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected string GetIssuerDistinguishedName()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // The distinguished name is returned as the library formats it; no parsing or
            // normalizing happens here.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetIssuerDistinguishedName(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetIssuerDistinguishedName(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected string GetSubjectCommonName()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // Subject fields mirror the issuer fields one for one and use the same size query
            // followed by a filled buffer.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetSubjectCommonName(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetSubjectCommonName(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected string GetSubjectOrganization()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // On a second-call failure the allocated buffer is simply dropped and the code is
            // thrown.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetSubjectOrganization(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetSubjectOrganization(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected string GetSubjectCountry()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // Decoding uses the size reported by the second call, so the string length follows the
            // bytes actually written.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetSubjectCountry(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetSubjectCountry(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected string GetSubjectOrganizationalUnit()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // Same protocol as the other name getters, reading the subject's organizational unit.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetSubjectOrganizationalUnit(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetSubjectOrganizationalUnit(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected string GetSubjectDistinguishedName()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // Like the issuer form, the subject distinguished name is passed through unparsed.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetSubjectDistinguishedName(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetSubjectDistinguishedName(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected DateTime GetNotBefore()
        {
            // This DateTime exposes a Handle, so it is not the System.DateTime value type, which
            // has no such property. A new date object is created and its handle is passed for the
            // library to fill.
            DateTime notBefore = new DateTime();
            // The date object's handle is passed by value, so the native call fills the object
            // behind it.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetNotBefore(handle, notBefore.Handle);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            // The filled wrapper is returned only after a zero status.
            return notBefore;
        }

        protected DateTime GetNotAfter()
        {
            // Same pattern as NotBefore: a new date object is filled through its handle.
            DateTime notAfter = new DateTime();
            int code = CertificateInformation.id3BiosealCertificateInformation_GetNotAfter(handle, notAfter.Handle);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return notAfter;
        }

        protected byte[] GetSerialNumber()
        {
            byte[] serialNumber = null;
            int serialNumberSize = -1;
            // The first call with a null array and size -1 asks for the serial number length.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetSerialNumber(handle, serialNumber, ref serialNumberSize);
            // After a -1 code the array is allocated at the reported length. For example, a
            // reported size of 16 allocates 16 bytes for the second call.
            if (code == -1)
            {
                serialNumber = new byte[serialNumberSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetSerialNumber(handle, serialNumber, ref serialNumberSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            // The array is returned whole, at the length allocated after the first call, without
            // trimming to the size from the second call.
            return serialNumber;
        }

        protected string GetSerialNumberString()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // Text form of the serial number, fetched and decoded with the same two-call UTF-8
            // protocol as the names.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetSerialNumberString(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetSerialNumberString(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected byte[] GetData()
        {
            byte[] certificateData = null;
            int certificateDataSize = -1;
            // Size query for the raw certificate data; the same two-step protocol as the serial
            // number.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetData(handle, certificateData, ref certificateDataSize);
            if (code == -1)
            {
                certificateData = new byte[certificateDataSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetData(handle, certificateData, ref certificateDataSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            // Returned unchanged as bytes, with no decoding applied.
            return certificateData;
        }

        protected string GetSignatureAlgorithm()
        {
            byte[] utf8Array = null;
            int byteSize = -1;
            // The algorithm name comes back as text through the same probe and fill sequence.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetSignatureAlgorithm(handle, utf8Array, ref byteSize);
            if (code == -1)
            {
                utf8Array = new byte[byteSize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetSignatureAlgorithm(handle, utf8Array, ref byteSize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return System.Text.Encoding.UTF8.GetString(utf8Array, 0, byteSize);
        }

        protected int GetVersion()
        {
            int code;
            int version;
            // Single call with no buffer protocol; a nonzero code throws before the value is
            // returned.
            code = CertificateInformation.id3BiosealCertificateInformation_GetVersion(handle, out version);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return version;
        }

        protected byte[] GetPublicKey()
        {
            byte[] publicKey = null;
            int publicKeySize = -1;
            // Public key bytes use the probe then fill protocol, and the array keeps the length
            // from the first call.
            int code = CertificateInformation.id3BiosealCertificateInformation_GetPublicKey(handle, publicKey, ref publicKeySize);
            if (code == -1)
            {
                publicKey = new byte[publicKeySize];
                code = CertificateInformation.id3BiosealCertificateInformation_GetPublicKey(handle, publicKey, ref publicKeySize);
            }
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return publicKey;
        }

        protected StringArray GetKeyUsage()
        {
            // The string array is created before the native call so the library has a target
            // object to fill.
            StringArray keyUsage = new StringArray();
            int code = CertificateInformation.id3BiosealCertificateInformation_GetKeyUsage(handle, keyUsage.Handle);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return keyUsage;
        }

        protected StringArray GetPolicies()
        {
            // Same fill-by-handle pattern as key usage, into a separate new string array.
            StringArray policies = new StringArray();
            int code = CertificateInformation.id3BiosealCertificateInformation_GetPolicies(handle, policies.Handle);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return policies;
        }

        protected CertificateExtensionList GetCertificateExtensionList()
        {
            // The extension list object is constructed first, and the library fills it through its
            // handle.
            CertificateExtensionList certificateExtensionList = new CertificateExtensionList();
            int code = CertificateInformation.id3BiosealCertificateInformation_GetCertificateExtensionList(handle, certificateExtensionList.Handle);
            if (code != 0)
            {
                throw new BiosealException(code);
            }
            return certificateExtensionList;
        }
    }
}
