using System;

namespace galnerix.Bioseal;

/// <summary>
/// Represents library version information.
/// </summary>
[Serializable]
public struct LibVersion : IEquatable<LibVersion>
{
    /// <summary>
    /// Major version component.
    /// </summary>
    public int Major;

    /// <summary>
    /// Minor version component.
    /// </summary>
    public int Minor;

    /// <summary>
    /// Build version component.
    /// </summary>
    public int Build;

    /// <summary>
    /// Initializes the LibVersion struct with the specified major, minor, and build version values.
    /// </summary>
    /// <param name="major">Major version number.</param>
    /// <param name="minor">Minor version number.</param>
    /// <param name="build">Build version number.</param>
    public LibVersion(int major, int minor, int build)
    {
        // The fields are stored without any check, so negative or zero components are accepted as
        // given.
        Major = major;
        Minor = minor;
        Build = build;
    }

    /// <summary>
    /// Copy constructor for LibVersion.
    /// </summary>
    /// <param name="libVersion">The LibVersion to copy.</param>
    public LibVersion(LibVersion libVersion)
    {
        // Because LibVersion is a struct, plain assignment already copies all three fields. This
        // constructor gives the same result as an explicit call.
        Major = libVersion.Major;
        Minor = libVersion.Minor;
        Build = libVersion.Build;
    }

    /// <summary>
    /// Checks if the provided LibVersion is equal to this instance.
    /// </summary>
    /// <param name="libVersion">The LibVersion to compare.</param>
    /// <returns>True if both LibVersions are equal, otherwise false.</returns>
    public bool Equals(LibVersion libVersion)
    {
        // Equality needs all three components to match. For example, 1.2.0 and 1.2.3 are not
        // equal. There is no ordering here, so "newer than" checks must compare Major, then Minor,
        // then Build themselves.
        return Major == libVersion.Major && Minor == libVersion.Minor && Build == libVersion.Build;
    }
}

/// <summary>
/// Biometric Data Types.
/// </summary>
public enum BiometricDataType
{
    /// <summary>
    /// Undefined.
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// No information given.
    /// </summary>
    NoInformationGiven = 1,

    /// <summary>
    /// Multiple biometrics used.
    /// </summary>
    MultipleBiometricsUsed = 2,

    /// <summary>
    /// Facial features.
    /// </summary>
    FacialFeatures = 3,

    /// <summary>
    /// Voice.
    /// </summary>
    Voice = 4,

    /// <summary>
    /// Fingerprint.
    /// </summary>
    Fingerprint = 5, 

    /// <summary>
    /// Iris.
    /// </summary>
    Iris = 6,

    /// <summary>
    /// Retina.
    /// </summary>
    Retina = 7,

    /// <summary>
    /// Hand geometry.
    /// </summary>
    HandGeometry = 8,
    
    /// <summary>
    /// Signature dynamics.
    /// </summary>
    SignatureDynamics = 9,

    /// <summary>
    /// Keystroke dynamics.
    /// </summary>
    KeystrokeDynamics = 10,

    /// <summary>
    /// Lip movement.
    /// </summary>
    LipMovement = 11,

    /// <summary>
    /// Thermal face image.
    /// </summary>
    ThermalFaceImage = 12,

    /// <summary>
    /// Thermal hand image.
    /// </summary>
    ThermalHandImage = 13,

    /// <summary>
    /// Gait.
    /// </summary>
    Gait = 14,

    /// <summary>
    /// Body odor.
    /// </summary>
    BodyOdor = 15,

    /// <summary>
    /// Dna.
    /// </summary>
    Dna = 16,

    /// <summary>
    /// Ear shape.
    /// </summary>
    EarShape = 17,

    /// <summary>
    /// Finger geometry.
    /// </summary>
    FingerGeometry = 18,

    /// <summary>
    /// Palm print.
    /// </summary>
    PalmPrint = 19,

    /// <summary>
    /// Vein pattern.
    /// </summary>
    VeinPattern = 20,

    /// <summary>
    /// Foot print.
    /// </summary>
    FootPrint = 21,
}

/// <summary>
/// Error codes returned by the Bioseal library functions.
/// </summary>
public enum BiosealError
{
    /// <summary>
    /// Operation completed successfully.
    /// </summary>
    Success = 0,

    /// <summary>
    /// The provided buffer is too small to hold the required data.
    /// </summary>
    InsufficientBuffer = -1,

    /// <summary>
    /// The requested object does not exist.
    /// </summary>
    ObjectDoesNotExist = -2,

    /// <summary>
    /// Base error value for Bioseal errors.
    /// </summary>
    Base = -8000,

    /// <summary>
    /// Minimum error value for Bioseal errors.
    /// </summary>
    Minimum = -8999,

    /// <summary>
    /// The provided handle is invalid.
    /// </summary>
    InvalidHandle = -8001,

    /// <summary>
    /// An invalid parameter was passed to the function.
    /// </summary>
    InvalidParameter = -8002,

    /// <summary>
    /// Exception occurred in callback function.
    /// </summary>
    ExceptionInCallback = -8003,

    /// <summary>
    /// Exception occured in binding JNI call to Java lib.
    /// </summary>
    JavaException = -8004,

    /// <summary>
    /// Resource Not Found.
    /// </summary>
    ResourceNotFound = -8005,

    /// <summary>
    /// A memory-related error occurred.
    /// </summary>
    MemoryError = -8006,

    /// <summary>
    /// An internal library error occurred.
    /// </summary>
    InternalError = -8007,

    /// <summary>
    /// An error occurred while downloading data.
    /// </summary>
    DownloadError = -8008,

    /// <summary>
    /// The input format is invalid.
    /// </summary>
    InvalidInputFormat = -8009,

    /// <summary>
    /// Invalid input Lotl data.
    /// </summary>
    BadInputLotl = -8010,

    /// <summary>
    /// Invalid input Tsl data.
    /// </summary>
    BadInputTsl = -8011,

    /// <summary>
    /// Invalid input Manifest.
    /// </summary>
    BadInputManifest = -8012,

    /// <summary>
    /// Unsupported Vds format.
    /// </summary>
    UnsupportedAfnorXpZ42_101Id = -8013,

    /// <summary>
    /// Decoding operation failed.
    /// </summary>
    DecodingFailed = -8014,

    /// <summary>
    /// Vds has expired.
    /// </summary>
    BiosealExpired = -8015,

    /// <summary>
    /// Invalid certification chain.
    /// </summary>
    InvalidCertificationChain = -8016,

    /// <summary>
    /// Invalid Signature.
    /// </summary>
    InvalidSignature = -8017,

    /// <summary>
    /// Invalid user usage.
    /// </summary>
    AuthorizedUsageFailed = -8018,

    /// <summary>
    /// Signing certificate expired.
    /// </summary>
    SigningCertificateExpired = -8019,

    /// <summary>
    /// Revocation info validity period is insufficient.
    /// </summary>
    RevocationInfoValidityPeriod = -8020,

    /// <summary>
    /// Decryption error.
    /// </summary>
    DecryptionError = -8021,

    /// <summary>
    /// Language not available.
    /// </summary>
    LanguageNotAvailable = -8022,

    /// <summary>
    /// Vds not decoded.
    /// </summary>
    BiosealNotDecoded = -8023,

    /// <summary>
    /// Not supported.
    /// </summary>
    NotSupported = -8024,

    /// <summary>
    /// Unable to verify certificate chain.
    /// </summary>
    UnableToVerifyCertificateChain = -8025,

    /// <summary>
    /// Need to verify.
    /// </summary>
    NeedToVerify = -8026,

    /// <summary>
    /// No signature found.
    /// </summary>
    NoSignatureFound = -8027,

    /// <summary>
    /// Function not implemented.
    /// </summary>
    FunctionNotImplemented = -8028,

    /// <summary>
    /// No certificate found
    /// </summary>
    NoCertificateFound = -8029,

    /// <summary>
    /// SSL error
    /// </summary>
    InternalSslError = -8030,

    /// <summary>
    /// Error occured while parsing URL
    /// </summary>
    UrlParsingError = -8031,

    /// <summary>
    /// Unsupported Document Issuing Country
    /// </summary>
    UnsupportedDocumentIssuingCountry = -8032,

    /// <summary>
    /// Wrong Prefix
    /// </summary>
    WrongPrefix = -8033,

    /// <summary>
    /// Duplicate Field Name
    /// </summary>
    DuplicateManifestField = -8034,
}

/// <summary>
/// Defines the encoding formats supported by the GALNERIX Bioseal library.
/// </summary>
public enum BiosealFormat
{
    /// <summary>
    /// Undefined format.
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// Specifies the VDS format as defined in AFNOR XP Z42-101:2023. Encoded in base 32.
    /// </summary>
    VdsAfnorXpZ42_101 = 1,

    /// <summary>
    /// Specifies the VDS format as defined in AFNOR XP Z42-105:2025. Encoded in base 32.
    /// </summary>
    VdsAfnorXpZ42_105 = 2,

    /// <summary>
    /// Specifies the VDS format as defined in ISO/IEC 22376:2023. Encoded in base 32.
    /// </summary>
    VdsIso22376_2023 = 3,

    /// <summary>
    /// Specifies the VDS format as defined in ISO/IEC 22376:2023 Encoded in base 32.
    /// In addition, the format has additional prefix prepended as defined in ISO/IEC 15459. 
    /// </summary>
    VdsIso22376WithIso15459Prefix = 4,
    
    /// <summary>
    /// Specifies the VDS format as defined in AFNOR XP Z42-105:2025. Encoded in base 32.
    /// In addition, the format has additional prefix prepended as defined in ISO/IEC 15459. 
    /// </summary>
    VdsAfnorXpZ42105WithIso15459Prefix = 5
}

/// <summary>
/// This is the managed form of the decryption callback. The int it returns is read as a
/// BiosealError code, as documented on _DecryptionCallbackHandler. Success is 0, and failures are
/// negative values between Minimum (-8999) and Base (-8000).
/// </summary>
public delegate int DecryptionCallbackHandler(object context, DecryptionArgs args);

/// <summary>
/// Values representing field extension types.
/// </summary>
public enum FieldExtensionType
{
    /// <summary>
    /// None
    /// </summary>
    None = 0,

    /// <summary>
    /// Unknown
    /// </summary>
    Unknown = 1,

    /// <summary>
    /// Image
    /// </summary>
    Image = 2,

    /// <summary>
    /// Portrait
    /// </summary>
    Portrait = 3,

    /// <summary>
    /// Biometric
    /// </summary>
    Biometric = 4,

    /// <summary>
    /// Compression
    /// </summary>
    Compression = 5,

    /// <summary>
    /// Encryption
    /// </summary>
    Encryption = 6
}

/// <summary>
/// The numbers are explicit, so existing members keep their codes when entries are added or
/// reordered. Don't renumber them, because a field kind is identified by its value.
/// </summary>
public enum FieldType
{
    /// <summary>
    /// Unknown is 0, so a FieldType that was never assigned reads as Unknown.
    /// </summary>
    Unknown = 0,

    Integer = 1,

    Boolean = 2,

    Float = 3,

    String = 4,

    Binary = 5,

    Date = 6,

    Timestamp = 7,

    /// <summary>
    /// Time has no matching array kind. The array members jump from TimestampArray straight to
    /// ObjectArray.
    /// </summary>
    Time = 8,

    Object = 9,

    /// <summary>
    /// From Integer through Timestamp, each array kind is its scalar kind plus 9. For example,
    /// Integer 1 maps to IntegerArray 10, and Timestamp 7 maps to TimestampArray 16.
    /// </summary>
    IntegerArray = 10,

    BooleanArray = 11,

    FloatArray = 12,

    StringArray = 13,

    BinaryArray = 14,

    DateArray = 15,

    TimestampArray = 16,

    /// <summary>
    /// ObjectArray breaks the plus-9 pattern. Object is 9 but ObjectArray is 17, an offset of 8,
    /// because Time (8) has no array kind. Code that derives an array kind from a scalar kind must
    /// treat Object separately.
    /// </summary>
    ObjectArray = 17
}

/// <summary>
/// Defines error codes returned by the GALNERIX Bioseal library when issues occur with the license.
/// </summary>
public enum LicenseError
{
    /// <summary>
    /// Operation completed successfully.
    /// </summary>
    Success = 0,

    /// <summary>
    /// The provided buffer is too small to hold the required data.
    /// </summary>
    InsufficientBuffer = -1,

    /// <summary>
    /// The requested object does not exist.
    /// </summary>
    ObjectDoesNotExist = -2,

    /// <summary>
    /// Base error value for license errors.
    /// </summary>
    Base = -100,

    /// <summary>
    /// Minimum error value for license errors.
    /// </summary>
    Minimum = -999,

    /// <summary>
    /// The provided handle is invalid.
    /// </summary>
    InvalidHandle = -101,

    /// <summary>
    /// An invalid parameter was passed to the function.
    /// </summary>
    InvalidParameter = -102,

    /// <summary>
    /// License could not be found.
    /// </summary>
    LicenseNotFound = -103,

    /// <summary>
    /// License is invalid.
    /// </summary>
    InvalidLicense = -104,

    /// <summary>
    /// License is expired.
    /// </summary>
    ExpiredLicense = -105,

    /// <summary>
    /// Hardware ID is invalid.
    /// </summary>
    InvalidHardwareId = -106,

    /// <summary>
    /// License already created.
    /// </summary>
    AlreadyFulfilled = -107,

    /// <summary>
    /// License module operation error.
    /// </summary>
    ModuleError = -108,

    /// <summary>
    /// License write error.
    /// </summary>
    WriteError = -109,

    /// <summary>
    /// Not enough credits available.
    /// </summary>
    InsufficientLicenseCredits = -110,

    /// <summary>
    /// Invalid serial.
    /// </summary>
    InvalidSerial = -111,

    /// <summary>
    /// Invalid credentials.
    /// </summary>
    InvalidCredentials = -112,

    /// <summary>
    /// License is invalid, revoked from DME.
    /// </summary>
    RevokedLicense = -113,

    /// <summary>
    /// License is blocked from server.
    /// </summary>
    BlockedLicense = -114,

    /// <summary>
    /// License server is unreachable.
    /// </summary>
    UnreachableServer = -115,

    /// <summary>
    /// License module platform not supported or an unexpected exception occurred.
    /// </summary>
    LicenseOtherError = -116,

    /// <summary>
    /// File path passed doesn't exist.
    /// </summary>
    MissingFile = -117,

    /// <summary>
    /// The license platform doesn't support the device hardware.
    /// </summary>
    DeviceNotCompatible = -118,

    /// <summary>
    /// License activation has failed.
    /// </summary>
    ActivationFailed = -119,

    /// <summary>
    /// License or DME server is not currently available.
    /// </summary>
    ServiceUnavailable = -120,

    /// <summary>
    /// License has an invalid renewal or is fixed.
    /// </summary>
    NotRenewable = -121,

    /// <summary>
    /// Call to the method digestApplication() crashes.
    /// </summary>
    DigestInvalid = -122,

    /// <summary>
    /// Product is not currently on sale.
    /// </summary>
    ProductUnavailable = -123,

    /// <summary>
    /// The product doesn't allow the action.
    /// </summary>
    UnauthorizedAction = -124,

    /// <summary>
    /// The license has been blocked.
    /// </summary>
    PreBlockedLicense = -125
}

/// <summary>
/// Simplified HardwareIDs notation.
/// </summary>
public enum LicenseHardwareCodeType
{
    /// <summary>
    /// Windows OS.
    /// </summary>
    WindowsOs = 1,

    /// <summary>
    /// Linux OS.
    /// </summary>
    LinuxOs = 3,

    /// <summary>
    /// Android.
    /// </summary>
    Android = 5,

    /// <summary>
    /// Android Package Name.
    /// </summary>
    AndroidPackageName = 6,

    /// <summary>
    /// iOS.
    /// </summary>
    Ios = 7,

    /// <summary>
    /// MacOs.
    /// </summary>
    MacOs = 8,

    /// <summary>
    /// Jetson Nano
    /// </summary>
    JetsonNano = 9,

    /// <summary>
    /// iOS Bundle ID
    /// </summary>
    IosBundleId = 10,

    /// <summary>
    /// Windows WiBu USB Key
    /// </summary>
    WindowsUsb = 11,

    /// <summary>
    /// Windows WiBu SmartCard
    /// </summary>
    SmartCard = 12,

    /// <summary>
    /// Web/Docker Application
    /// </summary>
    Application = 13
}

/// <summary>
/// License Types.
/// </summary>
public enum LicenseType
{
    /// <summary>
    /// Classical License
    /// </summary>
    Classic = 1,

    /// <summary>
    /// Trial License
    /// </summary>
    Trial = 2,

    /// <summary>
    /// Online License
    /// </summary>
    Online = 3
}

/// <summary>
/// Defines the types of log messages that can be generated by the GALNERIX Bioseal library.
/// </summary>
public enum LogItemType
{
    /// <summary>
    /// Undefined is 0, so a LogItemType that was never assigned reads as Undefined rather than as a
    /// real level.
    /// </summary>
    Undefined = 0,

    Information = 1,

    Warning = 2,

    Error = 3,

    /// <summary>
    /// The numbers do not rank severity. Debug (4) is above Error (3), so a "level &gt;= Warning"
    /// test would also let Debug messages through. Filter by listing the wanted members instead.
    /// </summary>
    Debug = 4,
}

/// <summary>
/// This is the managed form of the resource callback. The int it returns is read as a BiosealError
/// code, as documented on _ResourceCallbackHandler. Success is 0, and ResourceNotFound (-8005) or
/// DownloadError (-8008) are the codes that match a fetch failure.
/// </summary>
public delegate int ResourceCallbackHandler(object context, ResourceCallbackArgs args);

/// <summary>
/// Specifies the types of resources that can be used by the GALNERIX Bioseal library. 
/// </summary>
public enum ResourceType
{
    /// <summary>
    /// Undefined is 0, so a ResourceType that was never assigned asks for no particular resource.
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// The values are explicit and identify which resource is wanted. Adding a kind means taking
    /// the next free number, not reusing one.
    /// </summary>
    Manifest = 1,

    Certificate = 2,

    Tsl = 3,

    Crl = 4,

    /// <summary>
    /// Lotl (5) comes after Tsl (3) and Crl (4) even though it is a list of Tsl sources. The order
    /// of the numbers says nothing about the order in which resources are requested.
    /// </summary>
    Lotl = 5,

    /// <summary>
    /// P7S is the highest value. A new resource kind would go after 6.
    /// </summary>
    P7S = 6
}

/// <summary>
/// Undefined is 0, so a UserAuthenticationMethod that was never assigned names neither Password nor
/// Biometrics.
/// </summary>
public enum UserAuthenticationMethod
{
    Undefined = 0,

    /// <summary>
    /// The numbers are explicit, so Password and Biometrics keep their codes if members are added.
    /// </summary>
    Password = 1,

    Biometrics = 2
}

/// <summary>
/// Defines specify conditions and visibility options for manifest fields.
/// </summary>
public enum VisibilityCondition
{
    /// <summary>
    /// Always show
    /// </summary>
    Always = 0,

    /// <summary>
    /// Show only if the signature is successfully verified.
    /// </summary>
    SignatureValidated = 1,

    /// <summary>
    /// Show only if the document expiry date has not passed.
    /// </summary>
    NotExpired = 2,

    /// <summary>
    /// Show only if the user has been authenticated.
    /// </summary>
    UserAuthenticated = 3,

    /// <summary>
    /// Never show
    /// </summary>
    Never = 4
}

/// <summary>
/// The prototype of the callback method called to decrypt the contents of an encrypted extension.
/// </summary>
/// <param name="context">Instance for the callback.</param>
/// <param name="args">Decryption arguments.</param>
/// <returns>BiosealError value.</returns>
[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
public delegate int _DecryptionCallbackHandler(System.IntPtr context, System.IntPtr args);

/// <summary>
/// The prototype of the callback method called to obtain a Resource.
/// </summary>
/// <param name="context">Instance for the callback.</param>
/// <param name="args">Callback arguments. See <see cref="ResourceCallbackArgs"/>.</param>
/// <returns>BiosealError value.</returns>
[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
public delegate int _ResourceCallbackHandler(System.IntPtr context, System.IntPtr args);
