using System;
using System.Runtime.InteropServices;
using System.Text;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Bioseal software license API.
    /// </summary>
    public static class BiosealLicense
    {
        /// <summary>
        /// Initialized assembly data.
        /// </summary>
        static BiosealLicense()
        {
            // The static constructor runs once, before the first call to any member of this class,
            // so the assembly is initialized before any native entry point is reached.
            BiosealAssembly.Initialize(null);
        }

        /// <summary>
        /// Checks the Bioseal software license.
        /// </summary>
        /// <param name="licensePath">License file absolute path. <b>null</b> if license file isn't specified.</param>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static void CheckLicense(string licensePath)
        {
            // The native side takes a zero-terminated UTF-8 string, so a "\0" is appended before
            // encoding. A null path is passed through as a null pointer, which tells the library
            // that no license file is specified.
            byte[] b_licensePath = licensePath == null ? null : Encoding.UTF8.GetBytes(licensePath + "\0");
            // The native signature has an extra pointer argument. This wrapper always passes a
            // null pointer for it.
            IntPtr optionalParameter = IntPtr.Zero;
            Int32 err = id3BiosealLicense_CheckLicense(b_licensePath, optionalParameter);
            // Any nonzero return code becomes a BiosealException that carries that code. Zero is
            // the only success value.
            if (err != 0)
            {
                throw new BiosealException(err);
            }
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_CheckLicense(
                byte[] licensePath,
                IntPtr optionalParameter);

        /// <summary>
        /// Checks the Bioseal software license in the specified buffer.
        /// </summary>
        /// <param name="licenseData">License buffer.</param>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static void CheckLicenseBuffer(byte[] licenseData)
        {
            IntPtr optionalParameter = IntPtr.Zero;
            // The size is passed separately because the native side receives only a pointer. A
            // null buffer is sent with size 0, not as an error raised here.
            Int32 err = id3BiosealLicense_CheckLicenseBuffer(licenseData, licenseData == null ? 0 : licenseData.Length, optionalParameter);
            if (err != 0)
            {
                throw new BiosealException(err);
            }
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_CheckLicenseBuffer(
                byte[] licenseData,
                Int32 licenseDataSize,
                IntPtr optionalParameter);

        /// <summary>
        /// Checks a Bioseal module license.
        /// </summary>
        /// <param name="moduleName">Module name. <b>null</b> to check the <b>Default</b> value.</param>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static void CheckModule(string moduleName)
        {
            // The name is encoded the same way as the path in CheckLicense. Null is forwarded so
            // the library can check its default module.
            Int32 err = id3BiosealLicense_CheckModule(moduleName == null ? null : Encoding.UTF8.GetBytes(moduleName + "\0"));
            if (err != 0)
            {
                throw new BiosealException(err);
            }
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_CheckModule(
                byte[] moduleName);

        /// <summary>
        /// Gets the number of Bioseal module names.
        /// </summary>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static Int32 GetModuleCount()
        {
            Int32 err, count;
            // The count comes back through an out parameter. The return value is only the status
            // code.
            err = id3BiosealLicense_GetModuleCount(out count);
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return count;
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetModuleCount(
                out Int32 count);

        /// <summary>
        /// Gets the indexed module name.
        /// </summary>
        /// <param name="index">Module index.</param>
        /// <returns>The module name.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetModuleName(int index)
        {
            // The first call uses a 256-byte buffer, which is enough for most names. Every string
            // getter below follows the same two-call pattern.
            byte[] b_name = new byte[256];
            Int32 nameSize = 256;
            // The size is passed by reference. On input it holds the buffer capacity, and on
            // return it holds the length the library reports.
            Int32 err = id3BiosealLicense_GetModuleName(index, b_name, ref nameSize);
            // A return of -1 means the buffer was too small, and the library has written the
            // required size into nameSize. The buffer is reallocated to exactly that size and the
            // call is repeated once. If the second call fails, including with -1 again, the code
            // is thrown below.
            if (err == -1)
            {
                b_name = new byte[nameSize];
                err = id3BiosealLicense_GetModuleName(index, b_name, ref nameSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            // Only nameSize bytes are decoded, not the whole 256-byte buffer, so unused trailing
            // bytes from the first allocation are not included in the string.
            return Encoding.UTF8.GetString(b_name, 0, nameSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetModuleName(
                Int32 index,
                [Out] byte[] name,
                ref Int32 nameSize);

        /// <summary>
        /// Gets an indexed module value.
        /// </summary>
        /// <param name="name">Module name.</param>
        /// <returns>The module value.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static Int32 GetModuleValue(string name)
        {
            Int32 err, value;
            // A null name is forwarded as a null pointer. What the library does with it is up to
            // the native side.
            err = id3BiosealLicense_GetModuleValue(name == null ? null : Encoding.UTF8.GetBytes(name + "\0"), out value);
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return value;
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetModuleValue(
                byte[] name,
                out Int32 value);

        /// <summary>
        /// Gets the product license name.
        /// </summary>
        /// <returns>The license name.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetLicenseName()
        {
            // This uses the same 256-byte first attempt with a -1 retry as GetModuleName.
            byte[] b_licenseName = new byte[256];
            Int32 licenseNameSize = 256;
            Int32 err = id3BiosealLicense_GetLicenseName(b_licenseName, ref licenseNameSize);
            // On -1, licenseNameSize holds the size the library asks for, and the second call uses
            // a buffer of exactly that length.
            if (err == -1)
            {
                b_licenseName = new byte[licenseNameSize];
                err = id3BiosealLicense_GetLicenseName(b_licenseName, ref licenseNameSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            // The decoded length follows the size the library reports, not the array length.
            return Encoding.UTF8.GetString(b_licenseName, 0, licenseNameSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetLicenseName(
                [Out] byte[] licenseName,
                ref Int32 licenseNameSize);

        /// <summary>
        /// Gets the license type.
        /// </summary>
        /// <returns>License type.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static LicenseType GetLicenseType()
        {
            Int32 err;
            LicenseType cardType;
            // The native side writes the enum directly through the out parameter, so LicenseType
            // must keep the same underlying size as the native value.
            err = id3BiosealLicense_GetLicenseType(out cardType);
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return cardType;
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetLicenseType(
                out LicenseType biosealLicenseType);

        /// <summary>
        /// Gets the license's owner.
        /// </summary>
        /// <returns>The license owner.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetLicenseOwner()
        {
            // This follows the same two-call pattern: a 256-byte buffer first, then a buffer of
            // the size the library requests if it returns -1.
            byte[] b_licenseOwner = new byte[256];
            Int32 licenseOwnerSize = 256;
            Int32 err = id3BiosealLicense_GetLicenseOwner(b_licenseOwner, ref licenseOwnerSize);
            if (err == -1)
            {
                b_licenseOwner = new byte[licenseOwnerSize];
                err = id3BiosealLicense_GetLicenseOwner(b_licenseOwner, ref licenseOwnerSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return Encoding.UTF8.GetString(b_licenseOwner, 0, licenseOwnerSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetLicenseOwner(
                [Out] byte[] licenseOwner,
                ref Int32 licenseOwnerSize);

        /// <summary>
        /// Gets the license's reference.
        /// </summary>
        /// <returns>The product reference.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetProductReference()
        {
            // This follows the same two-call pattern as the other string getters.
            byte[] b_productReference = new byte[256];
            Int32 productReferenceSize = 256;
            Int32 err = id3BiosealLicense_GetProductReference(b_productReference, ref productReferenceSize);
            if (err == -1)
            {
                b_productReference = new byte[productReferenceSize];
                err = id3BiosealLicense_GetProductReference(b_productReference, ref productReferenceSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return Encoding.UTF8.GetString(b_productReference, 0, productReferenceSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetProductReference(
                [Out] byte[] productReference,
                ref Int32 productReferenceSize);

        /// <summary>
        /// Gets the license file's path (with license file's name).
        /// </summary>
        /// <returns>The license path.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetLicensePath()
        {
            // This follows the same two-call pattern. A path longer than 256 bytes is handled by
            // the -1 retry.
            byte[] b_licensePath = new byte[256];
            Int32 licensePathSize = 256;
            Int32 err = id3BiosealLicense_GetLicensePath(b_licensePath, ref licensePathSize);
            if (err == -1)
            {
                b_licensePath = new byte[licensePathSize];
                err = id3BiosealLicense_GetLicensePath(b_licensePath, ref licensePathSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return Encoding.UTF8.GetString(b_licensePath, 0, licensePathSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetLicensePath(
                [Out] byte[] licensePath,
                ref Int32 licensePathSize);

        /// <summary>
        /// Gets the license's number of days before expiration.
        /// </summary>
        /// <returns>Remaining days.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static Int32 GetRemainingDays()
        {
            Int32 err, remainingDays;
            // The value is passed through as returned. No range is checked here.
            err = id3BiosealLicense_GetRemainingDays(out remainingDays);
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return remainingDays;
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetRemainingDays(
                out Int32 remainingDays);

        /// <summary>
        /// Gets the license's expiration date.
        /// </summary>
        /// <returns>The expiry date.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetExpiryDate()
        {
            // The expiry date comes back as text, not as a DateTime. Its format is whatever the
            // library writes.
            byte[] b_expiryDate = new byte[256];
            Int32 expiryDateSize = 256;
            Int32 err = id3BiosealLicense_GetExpiryDate(b_expiryDate, ref expiryDateSize);
            if (err == -1)
            {
                b_expiryDate = new byte[expiryDateSize];
                err = id3BiosealLicense_GetExpiryDate(b_expiryDate, ref expiryDateSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return Encoding.UTF8.GetString(b_expiryDate, 0, expiryDateSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetExpiryDate(
                [Out] byte[] expiryDate,
                ref Int32 expiryDateSize);

        /// <summary>
        /// Gets the license's hardware code.
        /// </summary>
        /// <returns>License file hardware code.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetLicenseFileHardwareCode()
        {
            // This follows the same two-call pattern as the other string getters.
            byte[] b_licenseFileHardwareCode = new byte[256];
            Int32 licenseFileHardwareCodeSize = 256;
            Int32 err = id3BiosealLicense_GetLicenseFileHardwareCode(b_licenseFileHardwareCode, ref licenseFileHardwareCodeSize);
            if (err == -1)
            {
                b_licenseFileHardwareCode = new byte[licenseFileHardwareCodeSize];
                err = id3BiosealLicense_GetLicenseFileHardwareCode(b_licenseFileHardwareCode, ref licenseFileHardwareCodeSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return Encoding.UTF8.GetString(b_licenseFileHardwareCode, 0, licenseFileHardwareCodeSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetLicenseFileHardwareCode(
                [Out] byte[] licenseFileHardwareCode,
                ref Int32 licenseFileHardwareCodeSize);

        /// <summary>
        /// Gets the license's hardware serial number.
        /// </summary>
        /// <returns>License file serial number.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetLicenseFileSerial()
        {
            // This follows the same two-call pattern as the other string getters.
            byte[] b_licenseFileSerial = new byte[256];
            Int32 licenseFileSerialSize = 256;
            Int32 err = id3BiosealLicense_GetLicenseFileSerial(b_licenseFileSerial, ref licenseFileSerialSize);
            if (err == -1)
            {
                b_licenseFileSerial = new byte[licenseFileSerialSize];
                err = id3BiosealLicense_GetLicenseFileSerial(b_licenseFileSerial, ref licenseFileSerialSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return Encoding.UTF8.GetString(b_licenseFileSerial, 0, licenseFileSerialSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetLicenseFileSerial(
                [Out] byte[] licenseFileSerial,
                ref Int32 licenseFileSerialSize);

        /// <summary>
        /// Gets the host hardware code.
        /// </summary>
        /// <param name="hardwareCodeType">Hardware code's type.</param>
        /// <returns>Host hardware code.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetHostHardwareCode(LicenseHardwareCodeType hardwareCodeType)
        {
            // This follows the same two-call pattern. The code type is marshalled as the enum's
            // integer value.
            byte[] b_hardwareCode = new byte[256];
            Int32 codeSize = 256;
            // The trailing native pointer argument is always passed as null by this wrapper.
            IntPtr optionalParameter = IntPtr.Zero;
            Int32 err = id3BiosealLicense_GetHostHardwareCode(hardwareCodeType, b_hardwareCode, ref codeSize, optionalParameter);
            if (err == -1)
            {
                b_hardwareCode = new byte[codeSize];
                // The retry passes the same type and optional argument, so only the buffer size
                // changes between the two calls.
                err = id3BiosealLicense_GetHostHardwareCode(hardwareCodeType, b_hardwareCode, ref codeSize, optionalParameter);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return Encoding.UTF8.GetString(b_hardwareCode, 0, codeSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetHostHardwareCode(
                LicenseHardwareCodeType hardwareCodeType,
                [Out] byte[] code,
                ref Int32 codeSize,
                IntPtr optionalParameter);

        /// <summary>
        /// Gets the external drive hardware code.
        /// </summary>
        /// <param name="hardwareCodeType">Hardware code's type.</param>
        /// <param name="externalDrivePath">External drive mount directory (a trailing "/" is required). <b>null</b> if external drive is notspecified (<b>cwd</b>).</param>
        /// <returns>External drive hardware code.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetExternalDriveHardwareCode(LicenseHardwareCodeType hardwareCodeType, string externalDrivePath = null)
        {
            byte[] b_hardwareCode = new byte[256];
            Int32 codeSize = 256;
            // The path is encoded once and reused for both calls. Null leaves the choice of drive
            // to the library.
            byte[] b_externalDrivePath = externalDrivePath == null ? null : Encoding.UTF8.GetBytes(externalDrivePath + "\0");
            Int32 err = id3BiosealLicense_GetExternalDriveHardwareCode(hardwareCodeType, b_hardwareCode, ref codeSize, b_externalDrivePath);
            if (err == -1)
            {
                b_hardwareCode = new byte[codeSize];
                // The retry passes the same encoded path array as the first call.
                err = id3BiosealLicense_GetExternalDriveHardwareCode(hardwareCodeType, b_hardwareCode, ref codeSize, b_externalDrivePath);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return Encoding.UTF8.GetString(b_hardwareCode, 0, codeSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetExternalDriveHardwareCode(
                LicenseHardwareCodeType hardwareCodeType,
                [Out] byte[] code,
                ref Int32 codeSize,
                byte[] externalDrivePath);

        /// <summary>
        /// Gets the license's comment value.
        /// </summary>
        /// <returns>The license comment's value.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetLicenseComment()
        {
            // This follows the same two-call pattern as the other string getters.
            byte[] b_licenseComment = new byte[256];
            Int32 licenseCommentSize = 256;
            Int32 err = id3BiosealLicense_GetLicenseComment(b_licenseComment, ref licenseCommentSize);
            if (err == -1)
            {
                b_licenseComment = new byte[licenseCommentSize];
                err = id3BiosealLicense_GetLicenseComment(b_licenseComment, ref licenseCommentSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return Encoding.UTF8.GetString(b_licenseComment, 0, licenseCommentSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetLicenseComment(
                [Out] byte[] licenseComment,
                ref Int32 licenseCommentSize);

        /// <summary>
        /// Generates a new license with specified parameters.
        /// </summary>
        /// <param name="hardwareCode">License hardware code.</param>
        /// <param name="login">Partner login.</param>
        /// <param name="password">Partner password.</param>
        /// <param name="productReference">Product technical reference.</param>
        /// <param name="commentary">License commentary.</param>
        /// <param name="path">License file path (with license file's name). If path ends with a "/", path + activationFile standard name are used for generation. If path is null or empty, Bioseal USB card root directory "cwd/activationfile" is used. If no card root directory can be found, Bioseal Software root directory "[sdkDir]/activationfile" is used.</param>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static void Activate(string hardwareCode, string login, string password, string productReference, string commentary, string path)
        {
            // Each string argument is converted separately. Null stays null, and every other value
            // gets a trailing "\0". An empty string becomes a single zero byte, not a null
            // pointer.
            byte[] b_hardwareCode = hardwareCode == null ? null : Encoding.UTF8.GetBytes(hardwareCode + "\0");
            byte[] b_login = login == null ? null : Encoding.UTF8.GetBytes(login + "\0");
            byte[] b_password = password == null ? null : Encoding.UTF8.GetBytes(password + "\0");
            byte[] b_productReference = productReference == null ? null : Encoding.UTF8.GetBytes(productReference + "\0");
            byte[] b_commentary = commentary == null ? null : Encoding.UTF8.GetBytes(commentary + "\0");
            byte[] b_path = path == null ? null : Encoding.UTF8.GetBytes(path + "\0");
            Int32 err;
            // The generated license is written by the library to the location given by path.
            // Nothing is returned to the caller.
            err = id3BiosealLicense_Activate(b_hardwareCode, b_login, b_password, b_productReference, b_commentary, b_path);
            if (err != 0)
            {
                throw new BiosealException(err);
            }
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_Activate(
                byte[] hardwareCode,
                byte[] login,
                byte[] password,
                byte[] productReference,
                byte[] commentary,
                byte[] path);

        /// <summary>
        /// Generates a new license with specified parameters into buffer.
        /// </summary>
        /// <param name="hardwareCode">License hardware code.</param>
        /// <param name="login">Partner login.</param>
        /// <param name="password">Partner password.</param>
        /// <param name="productReference">Product technical reference.</param>
        /// <param name="commentary">License commentary.</param>
        /// <returns>License file buffer value.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static byte[] ActivateBuffer(string hardwareCode, string login, string password, string productReference, string commentary)
        {
            byte[] b_hardwareCode = hardwareCode == null ? null : Encoding.UTF8.GetBytes(hardwareCode + "\0");
            byte[] b_login = login == null ? null : Encoding.UTF8.GetBytes(login + "\0");
            byte[] b_password = password == null ? null : Encoding.UTF8.GetBytes(password + "\0");
            byte[] b_productReference = productReference == null ? null : Encoding.UTF8.GetBytes(productReference + "\0");
            byte[] b_commentary = commentary == null ? null : Encoding.UTF8.GetBytes(commentary + "\0");
            // The first attempt uses a 2048-byte output buffer. bufferSize carries the capacity in
            // and the written length out.
            byte[] b_buffer = new byte[2048];
            Int32 bufferSize = 2048;
            Int32 err = id3BiosealLicense_ActivateBuffer(b_hardwareCode, b_login, b_password, b_productReference, b_commentary, b_buffer, ref bufferSize);
            // On first-call success the array is trimmed to the reported length. For example, if
            // 1500 of 2048 bytes are written, the caller gets a 1500-byte array.
            if (err == 0)
            {
                Array.Resize(ref b_buffer, bufferSize);
            }
            // On -1, bufferSize already holds the required length. The new array has exactly that
            // size, so the retry path needs no trimming.
            if (err == -1)
            {
                b_buffer = new byte[bufferSize];
                // The retry reuses the same encoded arguments, so the activation request is sent a
                // second time with a larger buffer.
                err = id3BiosealLicense_ActivateBuffer(b_hardwareCode, b_login, b_password, b_productReference, b_commentary, b_buffer, ref bufferSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return b_buffer;
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_ActivateBuffer(
                byte[] hardwareCode,
                byte[] login,
                byte[] password,
                byte[] productReference,
                byte[] commentary,
                byte[] licenseFileBuffer,
                ref Int32 licenseFileBufferSize);

        /// <summary>
        /// Generates a new license with specified parameters.
        /// </summary>
        /// <param name="hardwareCode">License hardware code.</param>
        /// <param name="serialKey">Hardware serial key.</param>
        /// <param name="commentary">License commentary.</param>
        /// <param name="path">License file path (with license file's name). If path ends with a "/", path + activationFile standard name are used for generation. If path is null or empty, Bioseal USB card root directory "cwd/activationfile" is used. If no card root directory can be found, Bioseal Software root directory "[sdkDir]/activationfile" is used.</param>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static void ActivateSerialKey(string hardwareCode, string serialKey, string commentary, string path)
        {
            // Null arguments are forwarded as null pointers, and every other argument is a
            // zero-terminated UTF-8 string.
            byte[] b_hardwareCode = hardwareCode == null ? null : Encoding.UTF8.GetBytes(hardwareCode + "\0");
            byte[] b_serialKey = serialKey == null ? null : Encoding.UTF8.GetBytes(serialKey + "\0");
            byte[] b_commentary = commentary == null ? null : Encoding.UTF8.GetBytes(commentary + "\0");
            byte[] b_path = path == null ? null : Encoding.UTF8.GetBytes(path + "\0");
            Int32 err;
            err = id3BiosealLicense_ActivateSerialKey(b_hardwareCode, b_serialKey, b_commentary, b_path);
            if (err != 0)
            {
                throw new BiosealException(err);
            }
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_ActivateSerialKey(
                byte[] hardwareCode,
                byte[] serialKey,
                byte[] commentary,
                byte[] path);

        /// <summary>
        /// Generates a new license with specified parameters into buffer.
        /// </summary>
        /// <param name="hardwareCode">License hardware code.</param>
        /// <param name="serialKey">Hardware serial key.</param>
        /// <param name="commentary">License commentary.</param>
        /// <returns>License file buffer value.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static byte[] ActivateSerialKeyBuffer(string hardwareCode, string serialKey, string commentary)
        {
            byte[] b_hardwareCode = hardwareCode == null ? null : Encoding.UTF8.GetBytes(hardwareCode + "\0");
            byte[] b_serialKey = serialKey == null ? null : Encoding.UTF8.GetBytes(serialKey + "\0");
            byte[] b_commentary = commentary == null ? null : Encoding.UTF8.GetBytes(commentary + "\0");
            // This follows the same 2048-byte first attempt, trim-on-success and -1 retry as
            // ActivateBuffer.
            byte[] b_buffer = new byte[2048];
            Int32 bufferSize = 2048;
            Int32 err = id3BiosealLicense_ActivateSerialKeyBuffer(b_hardwareCode, b_serialKey, b_commentary, b_buffer, ref bufferSize);
            // The trim applies only when the first call succeeds. A buffer from the retry already
            // has the exact requested length.
            if (err == 0)
            {
                Array.Resize(ref b_buffer, bufferSize);
            }
            if (err == -1)
            {
                b_buffer = new byte[bufferSize];
                err = id3BiosealLicense_ActivateSerialKeyBuffer(b_hardwareCode, b_serialKey, b_commentary, b_buffer, ref bufferSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return b_buffer;
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_ActivateSerialKeyBuffer(
                byte[] hardwareCode,
                byte[] serialKey,
                byte[] commentary,
                byte[] licenseFileBuffer,
                ref Int32 licenseFileBufferSize);

        /// <summary>
        /// Generates a new license with specified parameters.
        /// </summary>
        /// <param name="hardwareCode">License hardware code.</param>
        /// <param name="activationKey">Hardware activation key.</param>
        /// <param name="commentary">License commentary.</param>
        /// <param name="path">License file path (with license file's name). If path ends with a "/", path + activationFile standard name are used for generation. If path is null or empty, Bioseal USB card root directory "cwd/activationfile" is used. If no card root directory can be found, Bioseal Software root directory "[sdkDir]/activationfile" is used.</param>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static void ActivateActivationKey(string hardwareCode, string activationKey, string commentary, string path)
        {
            // The arguments are encoded as in ActivateSerialKey, with an activation key in place
            // of the serial key.
            byte[] b_hardwareCode = hardwareCode == null ? null : Encoding.UTF8.GetBytes(hardwareCode + "\0");
            byte[] b_activationKey = activationKey == null ? null : Encoding.UTF8.GetBytes(activationKey + "\0");
            byte[] b_commentary = commentary == null ? null : Encoding.UTF8.GetBytes(commentary + "\0");
            byte[] b_path = path == null ? null : Encoding.UTF8.GetBytes(path + "\0");
            Int32 err;
            err = id3BiosealLicense_ActivateActivationKey(b_hardwareCode, b_activationKey, b_commentary, b_path);
            if (err != 0)
            {
                throw new BiosealException(err);
            }
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_ActivateActivationKey(
                byte[] hardwareCode,
                byte[] activationKey,
                byte[] commentary,
                byte[] path);

        /// <summary>
        /// Generates a new license with specified parameters into buffer.
        /// </summary>
        /// <param name="hardwareCode">License hardware code.</param>
        /// <param name="activationKey">Hardware activation key.</param>
        /// <param name="commentary">License commentary.</param>
        /// <returns>License file buffer value.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static byte[] ActivateActivationKeyBuffer(string hardwareCode, string activationKey, string commentary)
        {
            byte[] b_hardwareCode = hardwareCode == null ? null : Encoding.UTF8.GetBytes(hardwareCode + "\0");
            byte[] b_activationKey = activationKey == null ? null : Encoding.UTF8.GetBytes(activationKey + "\0");
            byte[] b_commentary = commentary == null ? null : Encoding.UTF8.GetBytes(commentary + "\0");
            // This follows the same buffered pattern as ActivateBuffer: 2048 bytes first, then the
            // size the library reports.
            byte[] b_buffer = new byte[2048];
            Int32 bufferSize = 2048;
            Int32 err = id3BiosealLicense_ActivateActivationKeyBuffer(b_hardwareCode, b_activationKey, b_commentary, b_buffer, ref bufferSize);
            // The array is trimmed to the written length so that no unused trailing bytes are
            // returned.
            if (err == 0)
            {
                Array.Resize(ref b_buffer, bufferSize);
            }
            if (err == -1)
            {
                b_buffer = new byte[bufferSize];
                err = id3BiosealLicense_ActivateActivationKeyBuffer(b_hardwareCode, b_activationKey, b_commentary, b_buffer, ref bufferSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return b_buffer;
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_ActivateActivationKeyBuffer(
                byte[] hardwareCode,
                byte[] activationKey,
                byte[] commentary,
                byte[] licenseFileBuffer,
                ref Int32 licenseFileBufferSize);

        /// <summary>
        /// Generates a new license with specified parameters.
        /// </summary>
        /// <param name="hardwareCode">License hardware code.</param>
        /// <param name="productReference">Product technical reference.</param>
        /// <param name="path">License file path (with license file's name). If path ends with a "/", path + activationFile standard name are used for generation. If path is null or empty, Bioseal USB card root directory "cwd/activationfile" is used. If no card root directory can be found, Bioseal Software root directory "[sdkDir]/activationfile" is used.</param>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static void Reactivate(string hardwareCode, string productReference, string path)
        {
            // Reactivation takes no credentials. Only the hardware code, product reference and
            // output path are sent.
            byte[] b_hardwareCode = hardwareCode == null ? null : Encoding.UTF8.GetBytes(hardwareCode + "\0");
            byte[] b_productReference = productReference == null ? null : Encoding.UTF8.GetBytes(productReference + "\0");
            byte[] b_path = path == null ? null : Encoding.UTF8.GetBytes(path + "\0");
            Int32 err;
            err = id3BiosealLicense_Reactivate(b_hardwareCode, b_productReference, b_path);
            if (err != 0)
            {
                throw new BiosealException(err);
            }
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_Reactivate(
                byte[] hardwareCode,
                byte[] productReference,
                byte[] path);

        /// <summary>
        /// Generates a new license with specified parameters to buffer.
        /// </summary>
        /// <param name="hardwareCode">License hardware code.</param>
        /// <param name="productReference">Product technical reference.</param>
        /// <returns>License file buffer value.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static byte[] ReactivateBuffer(string hardwareCode, string productReference)
        {
            byte[] b_hardwareCode = hardwareCode == null ? null : Encoding.UTF8.GetBytes(hardwareCode + "\0");
            byte[] b_productReference = productReference == null ? null : Encoding.UTF8.GetBytes(productReference + "\0");
            // This follows the same 2048-byte buffered pattern as the other buffer activations.
            byte[] b_buffer = new byte[2048];
            Int32 bufferSize = 2048;
            Int32 err = id3BiosealLicense_ReactivateBuffer(b_hardwareCode, b_productReference, b_buffer, ref bufferSize);
            // The array is trimmed on first-call success. After a -1 retry, the buffer already has
            // exactly the reported size.
            if (err == 0)
            {
                Array.Resize(ref b_buffer, bufferSize);
            }
            if (err == -1)
            {
                b_buffer = new byte[bufferSize];
                err = id3BiosealLicense_ReactivateBuffer(b_hardwareCode, b_productReference, b_buffer, ref bufferSize);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return b_buffer;
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_ReactivateBuffer(
                byte[] hardwareCode,
                byte[] productReference,
                byte[] licenseFileBuffer,
                ref Int32 licenseFileBufferSize);

        /// <summary>
        /// First step of the 2 steps process to check a hardware subscription from a certificate card.
        /// </summary>
        /// <param name="licensePath">License file absolute path. <b>null</b> if license file isn't specified.</param>
        /// <returns>The first step cryptogram R1.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static byte[] CheckLicenseWithCard(string licensePath)
        {
            // This is the first of two steps. The returned R1 is meant to be handed to the
            // certificate card, and the card's answer goes to FinalizeCheckLicenseWithCard.
            byte[] b_licensePath = licensePath == null ? null : Encoding.UTF8.GetBytes(licensePath + "\0");
            // The challenge buffer starts at 16 bytes. The library reports the actual length
            // through challengeR1Size.
            byte[] b_challengeR1 = new byte[16];
            Int32 challengeR1Size = 16;
            Int32 err = id3BiosealLicense_CheckLicenseWithCard(b_licensePath, b_challengeR1, ref challengeR1Size);
            // On first-call success, R1 is trimmed to the reported length. For example, a reported
            // size of 16 keeps the whole array.
            if (err == 0)
            {
                Array.Resize(ref b_challengeR1, challengeR1Size);
            }
            // If the library needs more than 16 bytes, it returns -1 with the required size, and
            // the call is repeated with an exact-size buffer.
            if (err == -1)
            {
                b_challengeR1 = new byte[challengeR1Size];
                err = id3BiosealLicense_CheckLicenseWithCard(b_licensePath, b_challengeR1, ref challengeR1Size);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return b_challengeR1;
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_CheckLicenseWithCard(
                byte[] licensePath,
                byte[] challengeR1,
                ref Int32 challengeR1Size);

        /// <summary>
        /// First step of the 2 steps process to check a software subscription from a certificate card with a buffer.
        /// </summary>
        /// <param name="licenseData">License buffer.</param>
        /// <returns>The first step cryptogram R1.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static byte[] CheckLicenseBufferWithCard(byte[] licenseData)
        {
            // This is the buffer form of the first step. It uses the same 16-byte challenge and
            // the same resize and retry rules as CheckLicenseWithCard.
            byte[] b_challengeR1 = new byte[16];
            Int32 challengeR1Size = 16;
            // A null license buffer is sent with size 0. The size is recomputed identically on the
            // retry.
            Int32 err = id3BiosealLicense_CheckLicenseBufferWithCard(licenseData, licenseData == null ? 0 : licenseData.Length, b_challengeR1, ref challengeR1Size);
            if (err == 0)
            {
                Array.Resize(ref b_challengeR1, challengeR1Size);
            }
            if (err == -1)
            {
                b_challengeR1 = new byte[challengeR1Size];
                err = id3BiosealLicense_CheckLicenseBufferWithCard(licenseData, licenseData == null ? 0 : licenseData.Length, b_challengeR1, ref challengeR1Size);
            }
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            return b_challengeR1;
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_CheckLicenseBufferWithCard(
                byte[] licenseData,
                Int32 licenseDataSize,
                byte[] challengeR1,
                ref Int32 challengeR1Size);

        /// <summary>
        /// Second step of the 2 steps process to check a software subscription from a certificate card.
        /// </summary>
        /// <param name="cryptogram">Second step cryptogram.</param>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static void FinalizeCheckLicenseWithCard(byte[] cryptogram)
        {
            // This is the second step. It follows a successful first step, and its input is the
            // cryptogram computed from R1. A null cryptogram is passed with length 0.
            Int32 err = id3BiosealLicense_FinalizeCheckLicenseWithCard(cryptogram, cryptogram == null ? 0 : cryptogram.Length);
            if (err != 0)
            {
                throw new BiosealException(err);
            }
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_FinalizeCheckLicenseWithCard(
                byte[] cryptogram,
                Int32 cryptogramSize);

        /// <summary>
        /// Gets the application hardware code.
        /// </summary>
        /// <param name="applicationName">Application name.</param>
        /// <param name="certificate">PEM certificate.</param>
        /// <returns>Corresponding application hardware code.</returns>
        /// <exception cref="BiosealException">Bioseal error management.</exception>
        public static string GetApplicationHardwareCode(string applicationName, string certificate)
        {
            byte[] b_applicationName = applicationName == null ? null : Encoding.UTF8.GetBytes(applicationName + "\0");
            byte[] b_certificate = certificate == null ? null : Encoding.UTF8.GetBytes(certificate + "\0");
            // Unlike the other getters, the first call sends no buffer and a size of -1. The call
            // serves only to learn the required length.
            byte[] b_code = null;
            Int32 codeSize = -1;
            Int32 err = id3BiosealLicense_GetApplicationHardwareCode(b_applicationName, b_certificate, b_code, ref codeSize);
            // The first call is expected to return -1 with codeSize set to the needed length. Only
            // then is a buffer allocated and the call repeated.
            if (err == -1)
            {
                b_code = new byte[codeSize];
                err = id3BiosealLicense_GetApplicationHardwareCode(b_applicationName, b_certificate, b_code, ref codeSize);
            }
            // If the first call returns neither -1 nor 0, the exception is raised here, so the
            // decode below is reached only after a successful call.
            if (err != 0)
            {
                throw new BiosealException(err);
            }

            // codeSize is the length reported by the library after the second call.
            return Encoding.UTF8.GetString(b_code, 0, codeSize);
        }
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 id3BiosealLicense_GetApplicationHardwareCode(
                byte[] applicationName,
                byte[] certificate,
                [Out] byte[] code,
                ref Int32 codeSize);
    }
}
