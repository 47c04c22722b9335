/*
 * Wraps one native Bioseal object, reached through an IntPtr handle, and forwards each property
 * read, setting and operation to the id3Bioseal library through P/Invoke. Every native function
 * shown returns an int status. Zero is success. From a sized getter, -1 makes the wrapper allocate
 * a buffer of the size written back and call again. From some getters, -2 is turned into null. Any
 * other nonzero code becomes a BiosealException. Strings go out as null-terminated UTF-8,
 * object-valued getters allocate a fresh wrapper whose handle the native side fills, and callbacks
 * run through stored delegates that rewrap the native context before reaching user code.
 */
using System;
using System.Runtime.InteropServices;
namespace galnerix.Bioseal
{
/// <summary>
/// Owns or borrows a native handle depending on which constructor built it; all members read and
/// write through that handle, so none may be used after an owning instance has been disposed.
/// </summary>
public class Bioseal : IDisposable
{
    /// <summary>
    /// Runs once, before the first instance or static member such as ComputeSha256 is used, so the
    /// assembly-level initialization always precedes any native call made by this class.
    /// </summary>
    static Bioseal()
    {
        BiosealAssembly.Initialize(null);
    }
    /// <summary>
    /// Native object handle passed as the first argument to every instance-level import; it starts
    /// at zero and is set either by id3Bioseal_Initialize or by the borrowing constructor.
    /// </summary>
    protected IntPtr handle = IntPtr.Zero;
    /// <summary>
    /// Decides whether Dispose and the finalizer release the native object; it is true for
    /// instances created by the parameterless constructor and false for wrappers over an existing
    /// nonzero handle.
    /// </summary>
    protected bool disposable = true;

    /// <summary>
    /// Asks the native library to create a new object and write its handle into the field; a
    /// nonzero status aborts construction with a BiosealException, so a constructed instance always
    /// holds a handle the library accepted.
    /// </summary>
    public Bioseal()
    {
        int retValue = id3Bioseal_Initialize(out handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }
    /// <summary>
    /// Wraps a handle obtained elsewhere, such as the callback context, without taking ownership. A
    /// nonzero handle sets disposable to false, so disposing this wrapper leaves the native object
    /// alive for its real owner; only a zero handle leaves the instance marked disposable.
    /// </summary>
    public Bioseal(IntPtr handle)
    {
        this.handle = handle;
        this.disposable = handle == IntPtr.Zero;
    }

    /// <summary>
    /// For an owning instance, releases the native object through id3Bioseal_Dispose, which
    /// receives the handle field by reference and may write to it, then suppresses finalization so
    /// the release is not attempted again by the finalizer. For a borrowing instance it does
    /// nothing.
    /// </summary>
    public void Dispose()
    {
        if (disposable)
        {
            id3Bioseal_Dispose(out handle);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Safety net for owning instances that were never disposed; it routes through Dispose, so
    /// borrowing instances are still left untouched here.
    /// </summary>
    ~Bioseal()
    {
        Dispose();
    }

    /// <summary>
    /// Exposes the raw handle so other wrappers and native calls can address the same native
    /// object.
    /// </summary>
    public IntPtr Handle => handle;

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_Initialize(out IntPtr phBioseal);

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_Dispose(out IntPtr phBioseal);

    /// <summary>
    /// Every read performs a fresh native query; nothing is cached on the managed side, so the
    /// value reflects the native object's current state.
    /// </summary>
    public BiosealFormat Format => GetFormat();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetFormat(IntPtr hbioseal, out BiosealFormat format);

    /// <summary>
    /// Value-getter pattern used throughout: the native call writes the result into an out
    /// parameter and returns a status, and any nonzero status is thrown as a BiosealException
    /// carrying that code instead of returning a default value.
    /// </summary>
    protected BiosealFormat GetFormat()
    {
        int retValue;
        BiosealFormat retEntity;
        if ((retValue = id3Bioseal_GetFormat(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    /// <summary>
    /// Read through the same out-parameter pattern as Format, with its own native entry point.
    /// </summary>
    public BiosealFormat ExtendedFormat => GetExtendedFormat();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetExtendedFormat(IntPtr hbioseal, out BiosealFormat extendedFormat);

    protected BiosealFormat GetExtendedFormat()
    {
        int retValue;
        BiosealFormat retEntity;
        if ((retValue = id3Bioseal_GetExtendedFormat(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    /// <summary>
    /// May be null: the getter turns status -2 into a null result instead of an exception.
    /// </summary>
    public DateTime DocumentIssuingDate => GetDocumentIssuingDate();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetDocumentIssuingDate(IntPtr hbioseal, IntPtr hdocumentIssuingDate);

    /// <summary>
    /// The DateTime here is the library's handle-based type, not System.DateTime, since it has a
    /// Handle, is disposable and can be null. A wrapper is created first and its handle is passed
    /// for the native side to fill. On -2 the unused wrapper is disposed before returning null, so
    /// its native resources are released. Other nonzero codes throw and skip that disposal.
    /// </summary>
    protected DateTime GetDocumentIssuingDate()
    {
        DateTime retEntity = new DateTime();
        int retValue = id3Bioseal_GetDocumentIssuingDate(handle, retEntity.Handle);
        if (retValue == -2)
        {
            retEntity.Dispose();
            return null;
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public DateTime SignatureDate => GetSignatureDate();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetSignatureDate(IntPtr hbioseal, IntPtr hsignatureDate);

    /// <summary>
    /// Same fill-or-null flow as GetDocumentIssuingDate: -2 disposes the prepared wrapper and
    /// yields null, 0 returns it, and any other code throws.
    /// </summary>
    protected DateTime GetSignatureDate()
    {
        DateTime retEntity = new DateTime();
        int retValue = id3Bioseal_GetSignatureDate(handle, retEntity.Handle);
        if (retValue == -2)
        {
            retEntity.Dispose();
            return null;
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    /// <summary>
    /// Decoded from UTF-8 on every read; unlike some string getters below, this one has no -2
    /// branch, so any nonzero status other than -1 is thrown.
    /// </summary>
    public string DocumentType => GetDocumentType();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetDocumentType(IntPtr hbioseal, [Out] byte[] documentType, ref int documentTypeSize);

    /// <summary>
    /// Two-call size exchange shared by every string getter here. The first call passes a null
    /// buffer and a size of -1. When the native side answers -1 it has written the needed byte
    /// count into retSize, say 12. A 12-byte array is allocated and the call is repeated to fill
    /// it. If that second call returns 0, the first 12 bytes are decoded as UTF-8.
    /// </summary>
    protected string GetDocumentType()
    {
        byte[] retBytes = null;
        // -1 is the starting value the first call sends along with the null buffer, before the
        // native side reports the real size.
        int retSize = -1;
        int retValue = id3Bioseal_GetDocumentType(handle, retBytes, ref retSize);
        // Only status -1 triggers the allocation and second call; every other status, including 0
        // from the first call, goes straight to the checks below.
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetDocumentType(handle, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        // Decodes only retSize bytes, using the size as reported back through the ref parameter
        // after the last call.
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    public string DocumentScope => GetDocumentScope();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetDocumentScope(IntPtr hbioseal, [Out] byte[] documentScope, ref int documentScopeSize);

    /// <summary>
    /// Same probe-then-fill flow as GetDocumentType, with any nonzero final status thrown.
    /// </summary>
    protected string GetDocumentScope()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetDocumentScope(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetDocumentScope(handle, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    public string DocumentIssuingCountry => GetDocumentIssuingCountry();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetDocumentIssuingCountry(IntPtr hbioseal, [Out] byte[] documentIssuingCountry, ref int documentIssuingCountrySize);

    /// <summary>
    /// Same probe-then-fill flow as GetDocumentType; the text is decoded as UTF-8 and no status
    /// maps to null.
    /// </summary>
    protected string GetDocumentIssuingCountry()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetDocumentIssuingCountry(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetDocumentIssuingCountry(handle, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    public int ManifestId => GetManifestId();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetManifestId(IntPtr hbioseal, out int manifestId);

    /// <summary>
    /// Out-parameter getter; the integer is whatever the native side reports, with no range check
    /// on the managed side.
    /// </summary>
    protected int GetManifestId()
    {
        int retValue;
        int retEntity;
        if ((retValue = id3Bioseal_GetManifestId(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    /// <summary>
    /// Each read creates and returns a new Field wrapper that this class keeps no reference to, so
    /// disposing it is up to the caller.
    /// </summary>
    public Field Payload => GetPayload();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetPayload(IntPtr hbioseal, IntPtr hpayload);

    /// <summary>
    /// Object-getter pattern: a new wrapper is created first so its handle exists, that handle is
    /// passed for the native side to fill, and the wrapper is returned on status 0. On a nonzero
    /// status the exception is thrown and the prepared wrapper is not disposed here.
    /// </summary>
    protected Field GetPayload()
    {
        Field retEntity = new Field();
        int retValue = id3Bioseal_GetPayload(handle, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public Manifest Manifest => GetManifest();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetManifest(IntPtr hbioseal, IntPtr hmanifest);

    /// <summary>
    /// Same create-then-fill pattern as GetPayload, producing a new Manifest on each call.
    /// </summary>
    protected Manifest GetManifest()
    {
        Manifest retEntity = new Manifest();
        int retValue = id3Bioseal_GetManifest(handle, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public bool ContainsImages => GetContainsImages();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetContainsImages(IntPtr hbioseal, out bool containsImages);

    /// <summary>
    /// Boolean query through an out parameter; the same shape is repeated for each Contains
    /// property that follows.
    /// </summary>
    protected bool GetContainsImages()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetContainsImages(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public bool ContainsPortraits => GetContainsPortraits();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetContainsPortraits(IntPtr hbioseal, out bool containsPortraits);

    protected bool GetContainsPortraits()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetContainsPortraits(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public bool ContainsBiometrics => GetContainsBiometrics();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetContainsBiometrics(IntPtr hbioseal, out bool containsBiometrics);

    protected bool GetContainsBiometrics()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetContainsBiometrics(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public bool ContainsFaceTemplates => GetContainsFaceTemplates();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetContainsFaceTemplates(IntPtr hbioseal, out bool containsFaceTemplates);

    protected bool GetContainsFaceTemplates()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetContainsFaceTemplates(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public bool ContainsFingerTemplates => GetContainsFingerTemplates();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetContainsFingerTemplates(IntPtr hbioseal, out bool containsFingerTemplates);

    protected bool GetContainsFingerTemplates()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetContainsFingerTemplates(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public bool ContainsExtensions => GetContainsExtensions();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetContainsExtensions(IntPtr hbioseal, out bool containsExtensions);

    protected bool GetContainsExtensions()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetContainsExtensions(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    /// <summary>
    /// Returns a new StringArray on every read, filled by the native side through the wrapper's
    /// handle.
    /// </summary>
    public StringArray SupportedLanguages => GetSupportedLanguages();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetSupportedLanguages(IntPtr hbioseal, IntPtr hsupportedLanguages);

    protected StringArray GetSupportedLanguages()
    {
        StringArray retEntity = new StringArray();
        int retValue = id3Bioseal_GetSupportedLanguages(handle, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    /// <summary>
    /// Decoded from UTF-8 through the two-call exchange; any nonzero final status is thrown, with
    /// no null result.
    /// </summary>
    public string HtmlView => GetHtmlView();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetHtmlView(IntPtr hbioseal, [Out] byte[] htmlView, ref int htmlViewSize);

    protected string GetHtmlView()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetHtmlView(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetHtmlView(handle, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    /// <summary>
    /// Keeps the delegate handed to native code reachable for as long as this instance is. Native
    /// code holds only a function pointer, and the runtime may collect a delegate that nothing
    /// managed references.
    /// </summary>
    protected _ResourceCallbackHandler _internalExternalResourceCallback;
    /// <summary>
    /// The user's handler, invoked by the trampoline with rewrapped arguments.
    /// </summary>
    protected ResourceCallbackHandler _externalResourceCallback;

    /// <summary>
    /// Write-only: it has no getter, and setting it passes this instance's own handle as the
    /// context value that the native side hands back on each callback.
    /// </summary>
    public ResourceCallbackHandler ExternalResourceCallback
    {
        set
        {
            SetExternalResourceCallback(value, handle);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_SetExternalResourceCallback(IntPtr hbioseal, _ResourceCallbackHandler externalResourceCallback, IntPtr context);

    /// <summary>
    /// Trampoline the native library calls. It wraps the raw context in a borrowing Bioseal, which
    /// cannot release the native object, and the raw args in a ResourceCallbackArgs. It calls the
    /// user handler and returns its int result to native code. Both wrappers are disposed when the
    /// handler returns or throws.
    /// </summary>
    protected int internalExternalResourceCallback(IntPtr context, IntPtr args)
    {
        // Uses the borrowing constructor, so when the context is a nonzero handle this using block
        // leaves the native object alive.
        using (Bioseal constant_context = new Bioseal(context))
        {
            using (ResourceCallbackArgs constant_args = new ResourceCallbackArgs(args))
            {
                return _externalResourceCallback(constant_context, constant_args);
            }
        }
    }

    /// <summary>
    /// Stores the user handler before registering so the trampoline can find it as soon as native
    /// code may call it.
    /// </summary>
    protected void SetExternalResourceCallback(ResourceCallbackHandler externalResourceCallback, IntPtr context)
    {
        this._externalResourceCallback = externalResourceCallback;
        // A null handler registers a null delegate, which clears the callback on the native side;
        // otherwise the trampoline bound to this instance is registered.
        this._internalExternalResourceCallback = externalResourceCallback == null ? null : new _ResourceCallbackHandler(internalExternalResourceCallback);
        // Passes the stored field, not a temporary, so the registered delegate stays referenced by
        // this object.
        int retValue = id3Bioseal_SetExternalResourceCallback(handle, _internalExternalResourceCallback, context);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    public string CertificateAuthorityReference => GetCertificateAuthorityReference();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetCertificateAuthorityReference(IntPtr hbioseal, [Out] byte[] certificateAuthorityReference, ref int certificateAuthorityReferenceSize);

    /// <summary>
    /// Same probe-then-fill flow as GetDocumentType; no status maps to null here.
    /// </summary>
    protected string GetCertificateAuthorityReference()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetCertificateAuthorityReference(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetCertificateAuthorityReference(handle, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    public string CertificateIdentifier => GetCertificateIdentifier();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetCertificateIdentifier(IntPtr hbioseal, [Out] byte[] certificateIdentifier, ref int certificateIdentifierSize);

    /// <summary>
    /// Same probe-then-fill flow as GetDocumentType; the result is decoded as UTF-8 and any nonzero
    /// final status is thrown.
    /// </summary>
    protected string GetCertificateIdentifier()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetCertificateIdentifier(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetCertificateIdentifier(handle, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    public CertificateInformation CertificateInformation => GetCertificateInformation();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetCertificateInformation(IntPtr hbioseal, IntPtr hcertificateInformation);

    /// <summary>
    /// Creates a new CertificateInformation on each call and lets the native side fill it through
    /// the wrapper's handle.
    /// </summary>
    protected CertificateInformation GetCertificateInformation()
    {
        CertificateInformation retEntity = new CertificateInformation();
        int retValue = id3Bioseal_GetCertificateInformation(handle, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public DateTime ExpirationDate => GetExpirationDate();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetExpirationDate(IntPtr hbioseal, IntPtr hexpirationDate);

    /// <summary>
    /// Same fill-or-null flow as GetDocumentIssuingDate: -2 disposes the wrapper and returns null.
    /// </summary>
    protected DateTime GetExpirationDate()
    {
        DateTime retEntity = new DateTime();
        int retValue = id3Bioseal_GetExpirationDate(handle, retEntity.Handle);
        if (retValue == -2)
        {
            retEntity.Dispose();
            return null;
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public bool ContainsAuxData => GetContainsAuxData();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetContainsAuxData(IntPtr hbioseal, out bool containsAuxData);

    /// <summary>
    /// Out-parameter boolean query, separate from AuxData itself.
    /// </summary>
    protected bool GetContainsAuxData()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetContainsAuxData(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public Field AuxData => GetAuxData();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetAuxData(IntPtr hbioseal, IntPtr hauxData);

    /// <summary>
    /// Create-then-fill getter returning a new Field; it has no -2 branch, so any nonzero status is
    /// thrown.
    /// </summary>
    protected Field GetAuxData()
    {
        Field retEntity = new Field();
        int retValue = id3Bioseal_GetAuxData(handle, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public BiometricVerificationRules BiometricVerificationRules => GetBiometricVerificationRules();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetBiometricVerificationRules(IntPtr hbioseal, IntPtr hbiometricVerificationRules);

    /// <summary>
    /// New BiometricVerificationRules wrapper per call, filled through its handle.
    /// </summary>
    protected BiometricVerificationRules GetBiometricVerificationRules()
    {
        BiometricVerificationRules retEntity = new BiometricVerificationRules();
        int retValue = id3Bioseal_GetBiometricVerificationRules(handle, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public Log Log => GetLog();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetLog(IntPtr hbioseal, IntPtr hlog);

    /// <summary>
    /// New Log wrapper per call, filled through its handle; the caller owns the returned object.
    /// </summary>
    protected Log GetLog()
    {
        Log retEntity = new Log();
        int retValue = id3Bioseal_GetLog(handle, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public UserAuthentication UserAuthentication => GetUserAuthentication();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetUserAuthentication(IntPtr hbioseal, IntPtr huserAuthentication);

    /// <summary>
    /// New UserAuthentication wrapper per call, filled through its handle.
    /// </summary>
    protected UserAuthentication GetUserAuthentication()
    {
        UserAuthentication retEntity = new UserAuthentication();
        int retValue = id3Bioseal_GetUserAuthentication(handle, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public int HeaderVersion => GetHeaderVersion();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetHeaderVersion(IntPtr hbioseal, out int headerVersion);

    /// <summary>
    /// Integer reported by the native side through an out parameter, with nonzero status thrown.
    /// </summary>
    protected int GetHeaderVersion()
    {
        int retValue;
        int retEntity;
        if ((retValue = id3Bioseal_GetHeaderVersion(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    /// <summary>
    /// Keeps the registered decryption trampoline referenced by this instance so it cannot be
    /// collected while native code holds its function pointer.
    /// </summary>
    protected _DecryptionCallbackHandler _internalDecryptionCallback;
    /// <summary>
    /// The user's decryption handler, read by the trampoline each time the native side calls back.
    /// </summary>
    protected DecryptionCallbackHandler _decryptionCallback;

    /// <summary>
    /// Write-only property; the current handle is passed as the callback context.
    /// </summary>
    public DecryptionCallbackHandler DecryptionCallback
    {
        set
        {
            SetDecryptionCallback(value, handle);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_SetDecryptionCallback(IntPtr hbioseal, _DecryptionCallbackHandler decryptionCallback, IntPtr context);

    /// <summary>
    /// Decryption trampoline: it rewraps the context as a borrowing Bioseal and the args as
    /// DecryptionArgs, calls the stored handler and returns its int to native code, disposing both
    /// wrappers afterward.
    /// </summary>
    protected int internalDecryptionCallback(IntPtr context, IntPtr args)
    {
        using (Bioseal constant_context = new Bioseal(context))
        {
            using (DecryptionArgs constant_args = new DecryptionArgs(args))
            {
                return _decryptionCallback(constant_context, constant_args);
            }
        }
    }

    /// <summary>
    /// Same order as SetExternalResourceCallback: store the handler, build or clear the trampoline,
    /// then register it. A nonzero registration status throws after the fields have already been
    /// updated.
    /// </summary>
    protected void SetDecryptionCallback(DecryptionCallbackHandler decryptionCallback, IntPtr context)
    {
        this._decryptionCallback = decryptionCallback;
        this._internalDecryptionCallback = decryptionCallback == null ? null : new _DecryptionCallbackHandler(internalDecryptionCallback);
        int retValue = id3Bioseal_SetDecryptionCallback(handle, _internalDecryptionCallback, context);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    /// <summary>
    /// Getter and setter each make a native call; no managed copy is kept, so a read after a set
    /// returns whatever the native side now reports.
    /// </summary>
    public bool VerifiesGovernance
    {
        get
        {
            return GetVerifiesGovernance();
        }
        set
        {
            SetVerifiesGovernance(value);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetVerifiesGovernance(IntPtr hbioseal, out bool verifiesGovernance);

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_SetVerifiesGovernance(IntPtr hbioseal, bool verifiesGovernance);

    protected bool GetVerifiesGovernance()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetVerifiesGovernance(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    /// <summary>
    /// The flag is passed by value; any nonzero status from the native side is thrown.
    /// </summary>
    protected void SetVerifiesGovernance(bool verifiesGovernance)
    {
        int retValue = id3Bioseal_SetVerifiesGovernance(handle, verifiesGovernance);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    /// <summary>
    /// Native-backed flag with separate get and set imports, following the same pattern as
    /// VerifiesGovernance.
    /// </summary>
    public bool VerifiesSignature
    {
        get
        {
            return GetVerifiesSignature();
        }
        set
        {
            SetVerifiesSignature(value);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetVerifiesSignature(IntPtr hbioseal, out bool verifiesSignature);

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_SetVerifiesSignature(IntPtr hbioseal, bool verifiesSignature);

    protected bool GetVerifiesSignature()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetVerifiesSignature(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    protected void SetVerifiesSignature(bool verifiesSignature)
    {
        int retValue = id3Bioseal_SetVerifiesSignature(handle, verifiesSignature);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    /// <summary>
    /// Native-backed flag; reading it always queries the native side, and setting it throws on a
    /// nonzero status.
    /// </summary>
    public bool VerifiesCrlUpdates
    {
        get
        {
            return GetVerifiesCrlUpdates();
        }
        set
        {
            SetVerifiesCrlUpdates(value);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetVerifiesCrlUpdates(IntPtr hbioseal, out bool verifiesCrlUpdates);

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_SetVerifiesCrlUpdates(IntPtr hbioseal, bool verifiesCrlUpdates);

    protected bool GetVerifiesCrlUpdates()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetVerifiesCrlUpdates(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    protected void SetVerifiesCrlUpdates(bool verifiesCrlUpdates)
    {
        int retValue = id3Bioseal_SetVerifiesCrlUpdates(handle, verifiesCrlUpdates);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    /// <summary>
    /// Reads the stored result through an out parameter, separate from the values returned directly
    /// by VerifyFromBuffer and VerifyFromString.
    /// </summary>
    public VerificationResult VerificationResult => GetVerificationResult();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetVerificationResult(IntPtr hbioseal, out VerificationResult verificationResult);

    protected VerificationResult GetVerificationResult()
    {
        int retValue;
        VerificationResult retEntity;
        if ((retValue = id3Bioseal_GetVerificationResult(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    /// <summary>
    /// Nullable in both directions: the getter maps -2 to null, and the setter forwards null as a
    /// null buffer.
    /// </summary>
    public string LotlUrl
    {
        get
        {
            return GetLotlUrl();
        }
        set
        {
            SetLotlUrl(value);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetLotlUrl(IntPtr hbioseal, [Out] byte[] lotlUrl, ref int lotlUrlSize);

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_SetLotlUrl(IntPtr hbioseal, byte[] lotlUrl);

    /// <summary>
    /// The -2 check comes after the optional second call, so -2 from either call yields null; only
    /// other nonzero codes are thrown.
    /// </summary>
    protected string GetLotlUrl()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetLotlUrl(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetLotlUrl(handle, retBytes, ref retSize);
        }
        if (retValue == -2)
        {
            return null;
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    /// <summary>
    /// Encodes the text with a trailing NUL because the import passes no length; for example "abc"
    /// becomes the four bytes 61 62 63 00.
    /// </summary>
    protected void SetLotlUrl(string lotlUrl)
    {
        // Null is passed through as a null array rather than an empty string, so the native side
        // can tell them apart.
        byte[] constant_lotlUrl = lotlUrl == null ? null : System.Text.Encoding.UTF8.GetBytes(lotlUrl + "\0");
        int retValue = id3Bioseal_SetLotlUrl(handle, constant_lotlUrl);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    public string TslUrl
    {
        get
        {
            return GetTslUrl();
        }
        set
        {
            SetTslUrl(value);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetTslUrl(IntPtr hbioseal, [Out] byte[] tslUrl, ref int tslUrlSize);

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_SetTslUrl(IntPtr hbioseal, byte[] tslUrl);

    /// <summary>
    /// Same flow as GetLotlUrl: two-call size exchange, with -2 mapped to null.
    /// </summary>
    protected string GetTslUrl()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetTslUrl(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetTslUrl(handle, retBytes, ref retSize);
        }
        if (retValue == -2)
        {
            return null;
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    /// <summary>
    /// Null-terminated UTF-8 encoding as in SetLotlUrl; null is forwarded as null.
    /// </summary>
    protected void SetTslUrl(string tslUrl)
    {
        byte[] constant_tslUrl = tslUrl == null ? null : System.Text.Encoding.UTF8.GetBytes(tslUrl + "\0");
        int retValue = id3Bioseal_SetTslUrl(handle, constant_tslUrl);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    public string ManifestUrl
    {
        get
        {
            return GetManifestUrl();
        }
        set
        {
            SetManifestUrl(value);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetManifestUrl(IntPtr hbioseal, [Out] byte[] manifestUrl, ref int manifestUrlSize);

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_SetManifestUrl(IntPtr hbioseal, byte[] manifestUrl);

    /// <summary>
    /// Unlike LotlUrl and TslUrl, no -2 branch exists here, so a -2 status surfaces as a
    /// BiosealException with that code.
    /// </summary>
    protected string GetManifestUrl()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetManifestUrl(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetManifestUrl(handle, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    /// <summary>
    /// Same null-terminated encoding as SetLotlUrl before the native call.
    /// </summary>
    protected void SetManifestUrl(string manifestUrl)
    {
        byte[] constant_manifestUrl = manifestUrl == null ? null : System.Text.Encoding.UTF8.GetBytes(manifestUrl + "\0");
        int retValue = id3Bioseal_SetManifestUrl(handle, constant_manifestUrl);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    public string IssuingAgencyCode => GetIssuingAgencyCode();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetIssuingAgencyCode(IntPtr hbioseal, [Out] byte[] issuingAgencyCode, ref int issuingAgencyCodeSize);

    /// <summary>
    /// Two-call size exchange with -2 mapped to null, as in GetLotlUrl.
    /// </summary>
    protected string GetIssuingAgencyCode()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetIssuingAgencyCode(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetIssuingAgencyCode(handle, retBytes, ref retSize);
        }
        if (retValue == -2)
        {
            return null;
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    public bool HasPrefix => GetHasPrefix();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetHasPrefix(IntPtr hbioseal, out bool hasPrefix);

    /// <summary>
    /// Boolean query read independently of Prefix; each is a separate native call.
    /// </summary>
    protected bool GetHasPrefix()
    {
        int retValue;
        bool retEntity;
        if ((retValue = id3Bioseal_GetHasPrefix(handle, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    public string Prefix => GetPrefix();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetPrefix(IntPtr hbioseal, [Out] byte[] prefix, ref int prefixSize);

    /// <summary>
    /// Returns null on -2 after the optional second call; otherwise the text is decoded as UTF-8.
    /// </summary>
    protected string GetPrefix()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetPrefix(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetPrefix(handle, retBytes, ref retSize);
        }
        if (retValue == -2)
        {
            return null;
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    public byte[] Data => GetData();

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetData(IntPtr hbioseal, byte[] data, ref int dataSize);

    /// <summary>
    /// Same two-call size exchange as the string getters, but the bytes are returned raw rather
    /// than decoded, and the import's buffer parameter has no Out attribute.
    /// </summary>
    protected byte[] GetData()
    {
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetData(handle, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetData(handle, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        // Returns the whole array allocated from the first call's size report, not a slice trimmed
        // to a later reported size.
        return retBytes;
    }

    /// <summary>
    /// Throws on a nonzero status; no managed state, including stored callback delegates, is reset
    /// here.
    /// </summary>
    public void Clear()
    {
        int retValue = id3Bioseal_Clear(handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_Clear(IntPtr hbioseal);

    /// <summary>
    /// Passes the array with its length, and 0 when the array is null; the result comes back
    /// through an out parameter, and any nonzero status is thrown instead of returning a result.
    /// </summary>
    public VerificationResult VerifyFromBuffer(byte[] data)
    {
        int retValue;
        VerificationResult retEntity;
        if ((retValue = id3Bioseal_VerifyFromBuffer(handle, data, data == null ? 0 : data.Length, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_VerifyFromBuffer(IntPtr hbioseal, byte[] data, int dataSize, out VerificationResult result);

    /// <summary>
    /// Sends the text as null-terminated UTF-8 with no length argument, so the native side finds
    /// the end at the appended NUL; a null string is passed as a null array.
    /// </summary>
    public VerificationResult VerifyFromString(string data)
    {
        byte[] constant_data = data == null ? null : System.Text.Encoding.UTF8.GetBytes(data + "\0");
        int retValue;
        VerificationResult retEntity;
        if ((retValue = id3Bioseal_VerifyFromString(handle, constant_data, out retEntity)) != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_VerifyFromString(IntPtr hbioseal, byte[] data, out VerificationResult result);

    /// <summary>
    /// Language is encoded as null-terminated UTF-8, or passed as null; nothing is returned, and a
    /// nonzero status throws.
    /// </summary>
    public void BuildHtmlView(string language, bool userAuthenticated)
    {
        byte[] constant_language = language == null ? null : System.Text.Encoding.UTF8.GetBytes(language + "\0");
        int retValue = id3Bioseal_BuildHtmlView(handle, constant_language, userAuthenticated);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_BuildHtmlView(IntPtr hbioseal, byte[] language, bool userAuthenticated);

    /// <summary>
    /// The language bytes are encoded once and reused for both calls of the size exchange, so the
    /// probe and the fill ask for the same language.
    /// </summary>
    public string GetDocumentName(string language)
    {
        byte[] constant_language = language == null ? null : System.Text.Encoding.UTF8.GetBytes(language + "\0");
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetDocumentName(handle, constant_language, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetDocumentName(handle, constant_language, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetDocumentName(IntPtr hbioseal, byte[] language, [Out] byte[] documentName, ref int documentNameSize);

    /// <summary>
    /// Like GetDocumentName, but -2 from either call is returned as null instead of thrown.
    /// </summary>
    public string GetDocumentDescription(string language)
    {
        byte[] constant_language = language == null ? null : System.Text.Encoding.UTF8.GetBytes(language + "\0");
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_GetDocumentDescription(handle, constant_language, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_GetDocumentDescription(handle, constant_language, retBytes, ref retSize);
        }
        if (retValue == -2)
        {
            return null;
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_GetDocumentDescription(IntPtr hbioseal, byte[] language, [Out] byte[] documentDescription, ref int documentDescriptionSize);

    /// <summary>
    /// Results go into a new FieldList whose handle is passed to the native search; the list is
    /// returned to the caller on status 0.
    /// </summary>
    public FieldList FindFieldsByExtension(FieldExtensionType fieldExtensionType)
    {
        FieldList retEntity = new FieldList();
        int retValue = id3Bioseal_FindFieldsByExtension(handle, fieldExtensionType, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_FindFieldsByExtension(IntPtr hbioseal, FieldExtensionType fieldExtensionType, IntPtr hresultFieldList);

    /// <summary>
    /// The extension name is sent as null-terminated UTF-8; matches are written into a fresh
    /// FieldList.
    /// </summary>
    public FieldList FindFieldsByExtensionName(string extensionName)
    {
        byte[] constant_extensionName = extensionName == null ? null : System.Text.Encoding.UTF8.GetBytes(extensionName + "\0");
        FieldList retEntity = new FieldList();
        int retValue = id3Bioseal_FindFieldsByExtensionName(handle, constant_extensionName, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_FindFieldsByExtensionName(IntPtr hbioseal, byte[] extensionName, IntPtr hresultFieldList);

    /// <summary>
    /// Combines an enum filter with a null-terminated UTF-8 format string, which may be null, and
    /// returns the matches in a new FieldList.
    /// </summary>
    public FieldList FindBiometrics(BiometricDataType biometricDataType, string biometricFormat)
    {
        byte[] constant_biometricFormat = biometricFormat == null ? null : System.Text.Encoding.UTF8.GetBytes(biometricFormat + "\0");
        FieldList retEntity = new FieldList();
        int retValue = id3Bioseal_FindBiometrics(handle, biometricDataType, constant_biometricFormat, retEntity.Handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return retEntity;
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_FindBiometrics(IntPtr hbioseal, BiometricDataType biometricDataType, byte[] biometricFormat, IntPtr hresultFieldList);

    /// <summary>
    /// The indentation string is sent as null-terminated UTF-8 or null and reused for both calls of
    /// the size exchange; the produced text is decoded from UTF-8.
    /// </summary>
    public string BuildVdsAsJson(string indentation)
    {
        byte[] constant_indentation = indentation == null ? null : System.Text.Encoding.UTF8.GetBytes(indentation + "\0");
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_BuildVdsAsJson(handle, constant_indentation, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_BuildVdsAsJson(handle, constant_indentation, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_BuildVdsAsJson(IntPtr hbioseal, byte[] indentation, [Out] byte[] result, ref int resultSize);

    /// <summary>
    /// Same two-call exchange as BuildVdsAsJson, with the language argument reused across both
    /// calls.
    /// </summary>
    public string BuildVdsAsXml(string language)
    {
        byte[] constant_language = language == null ? null : System.Text.Encoding.UTF8.GetBytes(language + "\0");
        byte[] retBytes = null;
        int retSize = -1;
        int retValue = id3Bioseal_BuildVdsAsXml(handle, constant_language, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_BuildVdsAsXml(handle, constant_language, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_BuildVdsAsXml(IntPtr hbioseal, byte[] language, [Out] byte[] result, ref int resultSize);

    /// <summary>
    /// A single native call with no arguments beyond the handle; a nonzero status throws.
    /// </summary>
    public void ClearDownloadCache()
    {
        int retValue = id3Bioseal_ClearDownloadCache(handle);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_ClearDownloadCache(IntPtr hbioseal);

    /// <summary>
    /// The offset is an int count of seconds passed straight through; for example one hour ahead is
    /// 3600 and two hours behind is -7200.
    /// </summary>
    public void SetTimeZoneOffset(int offsetInSeconds)
    {
        int retValue = id3Bioseal_SetTimeZoneOffset(handle, offsetInSeconds);
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_SetTimeZoneOffset(IntPtr hbioseal, int offsetInSeconds);

    /// <summary>
    /// Static and handle-free, so it needs no instance; the static constructor still runs first.
    /// The input length is sent with the array, or 0 for null, and the native result comes back
    /// through the two-call exchange and is decoded as UTF-8 text.
    /// </summary>
    public static string ComputeSha256(byte[] data)
    {
        byte[] retBytes = null;
        int retSize = -1;
        // The length expression is evaluated again for the second call, so both calls describe the
        // same input.
        int retValue = id3Bioseal_ComputeSha256(data, data == null ? 0 : data.Length, retBytes, ref retSize);
        if (retValue == -1)
        {
            retBytes = new byte[retSize];
            retValue = id3Bioseal_ComputeSha256(data, data == null ? 0 : data.Length, retBytes, ref retSize);
        }
        if (retValue != 0)
        {
            throw new BiosealException(retValue);
        }
        return System.Text.Encoding.UTF8.GetString(retBytes, 0, retSize);
    }

    [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int id3Bioseal_ComputeSha256(byte[] data, int dataSize, [Out] byte[] result, ref int resultSize);
}
}
