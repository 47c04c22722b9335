/*
 * Wraps a native manifest object behind an opaque handle. Constructing an instance obtains a new
 * native object, and one of the three Load methods fills it from raw bytes, a string or a file
 * path. The properties and getters then read the id, version, supported languages, extension list
 * and per-language document name and description. No value is cached, so every property read is a
 * fresh native call. Each call returns an int status, and any non-zero value becomes a
 * BiosealException. Text results use a two-call protocol: first a length query, then a fill into a
 * buffer of that size.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace galnerix.Bioseal
{
    public class Manifest : IDisposable
    {
        // C declarations

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_Initialize(out IntPtr phManifest);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_Dispose(out IntPtr phManifest);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_GetManifestId(IntPtr hmanifest, out int manifestId);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_GetManifestVersion(IntPtr hmanifest, out int manifestVersion);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_GetSupportedLanguages(IntPtr hmanifest, IntPtr hsupportedLanguages);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_GetExtensionList(IntPtr hmanifest, IntPtr hextensionList);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_GetLog(IntPtr hmanifest, IntPtr hlog);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_SetLog(IntPtr hmanifest, IntPtr hlog);

        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_Load(IntPtr hmanifest, byte[] manifestData, int manifestDataSize);
        /// <summary>
        /// These two exports take no length, so the byte array must carry its own '\0' terminator,
        /// which LoadFromString and LoadFromFile append.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_LoadFromString(IntPtr hmanifest, byte[] manifestData);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_LoadFromFile(IntPtr hmanifest, byte[] path);

        /// <summary>
        /// The size argument is in/out: -1 with a null buffer asks for the length, and [Out] copies
        /// the filled buffer back on the second call.
        /// </summary>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_GetDocumentName(IntPtr hmanifest, byte[] language, [Out] byte[] documentName, ref int documentNameSize);
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal extern static int id3BiosealManifest_GetDocumentDescription(IntPtr hmanifest, byte[] language, [Out] byte[] documentDescription, ref int documentDescriptionSize);

        // C# code
        static Manifest()
        {
            // Runs once before Manifest is first used, so library-wide setup precedes every
            // id3BiosealManifest_* call.
            BiosealAssembly.Initialize(null);
        }

        protected IntPtr handle = IntPtr.Zero;
        protected bool disposable = true;

        // Constructor
        public Manifest()
        {
            // The native call writes the new handle straight into the field; on failure the
            // constructor throws and no instance reaches the caller.
            int ret = id3BiosealManifest_Initialize(out handle);
            if (ret != 0)
                throw new BiosealException(ret);
        }
        public Manifest(IntPtr handle)
        {
            this.handle = handle;
            // An adopted non-zero handle is not released by this wrapper; only a zero handle
            // leaves disposal enabled.
            this.disposable = handle == IntPtr.Zero;
        }
        // Destructor
        public void Dispose()
        {
            if (this.disposable)
            {
                // Releases the handle only when owned, then suppresses finalization so ~Manifest
                // does not release it again.
                id3BiosealManifest_Dispose(out this.handle);
                GC.SuppressFinalize(this);
            }
        }
        ~Manifest()
        {
            // The finalizer reuses Dispose, which does nothing for adopted handles.
            Dispose();
        }

        // Variables
        public IntPtr Handle
        {
            get { return this.handle; }
        }
        public int ManifestId
        {
            get { return GetManifestId(); }
        }
        public int ManifestVersion
        {
            get { return GetManifestVersion(); }
        }
        /// <summary>
        /// Each read allocates a new StringArray wrapper and refills it natively.
        /// </summary>
        public StringArray SupportedLanguages
        {
            get { return GetSupportedLanguages(); }
        }
        public ExtensionList ExtensionList
        {
            get { return GetExtensionList(); }
        }
        public Log Log
        {
            get { return GetLog(); }
            // Setting passes the given Log's handle to the native manifest; a null value throws
            // NullReferenceException at log.Handle before any native call.
            set { SetLog(value); }
        }

        // Methods
        protected int GetManifestId()
        {
            int ret, manifestId;

            ret = id3BiosealManifest_GetManifestId(this.handle, out manifestId);

            if (ret != 0)
                throw new BiosealException(ret);

            return manifestId;
        }
        protected int GetManifestVersion()
        {
            int ret, manifestVersion;

            ret = id3BiosealManifest_GetManifestVersion(this.handle, out manifestVersion);

            if (ret != 0)
                throw new BiosealException(ret);

            return manifestVersion;
        }
        protected StringArray GetSupportedLanguages()
        {
            StringArray supportedLanguages = new StringArray();

            // The handle of the new, empty wrapper goes to the native call, and the same wrapper
            // is returned only after a zero status.
            int ret = id3BiosealManifest_GetSupportedLanguages(this.handle, supportedLanguages.Handle);

            if (ret != 0)
                throw new BiosealException(ret);

            return supportedLanguages;
        }
        protected ExtensionList GetExtensionList()
        {
            ExtensionList extensionList = new ExtensionList();

            // Same pattern as GetSupportedLanguages, with an ExtensionList wrapper.
            int ret = id3BiosealManifest_GetExtensionList(this.handle, extensionList.Handle);

            if (ret != 0)
                throw new BiosealException(ret);

            return extensionList;
        }
        protected Log GetLog()
        {
            Log log = new Log();

            int ret = id3BiosealManifest_GetLog(this.handle, log.Handle);

            if (ret != 0)
                throw new BiosealException(ret);

            return log;
        }
        protected void SetLog(Log log)
        {
            int ret = id3BiosealManifest_SetLog(this.handle, log.Handle);

            if (ret != 0)
                throw new BiosealException(ret);
        }
        public void Load(byte[] manifestData)
        {
            // Sends the array length, or 0 with a null pointer when no data is given.
            int ret = id3BiosealManifest_Load(this.handle, manifestData, manifestData != null ? manifestData.Length : 0);

            if (ret != 0)
                throw new BiosealException(ret);
        }
        public void LoadFromString(string manifestData)
        {
            // Appends '\0' before encoding because the export takes no length; a null string is
            // passed as a null pointer.
            byte[] manifestDataArray = manifestData != null ? System.Text.Encoding.UTF8.GetBytes(manifestData + '\0') : null;

            int ret = id3BiosealManifest_LoadFromString(this.handle, manifestDataArray);
            if (ret != 0)
                throw new BiosealException(ret);
        }
        public void LoadFromFile(string path)
        {
            // The path is passed as UTF-8, so non-ASCII characters become multi-byte sequences;
            // 'é' becomes C3 A9, followed by the terminating 00.
            byte[] pathArray = path != null ? System.Text.Encoding.UTF8.GetBytes(path + '\0') : null;

            int ret = id3BiosealManifest_LoadFromFile(this.handle, pathArray);
            if (ret != 0)
                throw new BiosealException(ret);
        }

        public string GetDocumentName(string language)
        {
            // A null language goes to the native side as a null pointer, not as an empty string.
            byte[] languageArray = null;
            if (language != null)
                languageArray = System.Text.Encoding.UTF8.GetBytes(language + '\0');

            byte[] documentNameArray = null;
            // A null buffer with size -1 turns the first call into a length query.
            int documentNameArraySize = -1;
            int ret = id3BiosealManifest_GetDocumentName(this.handle, languageArray, documentNameArray, ref documentNameArraySize);

            // A -1 status means a buffer is needed, with documentNameArraySize now holding the
            // byte length, e.g. 12. A 12-byte array is allocated and the call is repeated with the
            // same language.
            if (ret == -1)
            {
                documentNameArray = new byte[documentNameArraySize];
                ret = id3BiosealManifest_GetDocumentName(this.handle, languageArray, documentNameArray, ref documentNameArraySize);
            }

            if (ret != 0)
                throw new BiosealException(ret);

            // Decodes exactly the reported number of bytes as UTF-8.
            return System.Text.Encoding.UTF8.GetString(documentNameArray, 0, documentNameArraySize);
        }
        public string GetDocumentDescription(string language)
        {
            byte[] languageArray = null;
            if (language != null)
                languageArray = System.Text.Encoding.UTF8.GetBytes(language + '\0');

            byte[] documentDescriptionArray = null;
            int documentDescriptionArraySize = -1;
            // Same two-call protocol as GetDocumentName: the length query comes first.
            int ret = id3BiosealManifest_GetDocumentDescription(this.handle, languageArray, documentDescriptionArray, ref documentDescriptionArraySize);

            if (ret == -1)
            {
                // Sized from the length reported by the first call, then filled by the second call
                // with the same language.
                documentDescriptionArray = new byte[documentDescriptionArraySize];
                ret = id3BiosealManifest_GetDocumentDescription(this.handle, languageArray, documentDescriptionArray, ref documentDescriptionArraySize);
            }

            if (ret != 0)
                throw new BiosealException(ret);

            // Only the reported byte count is decoded, so the result matches what the second call
            // wrote.
            return System.Text.Encoding.UTF8.GetString(documentDescriptionArray, 0, documentDescriptionArraySize);
        }
    }
}
