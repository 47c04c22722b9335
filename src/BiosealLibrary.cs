using System;
using System.Runtime.InteropServices;
using System.Text;


namespace galnerix.Bioseal
{
    /// <summary>
    /// Functions for querying general properties of the Bioseal SDK runtime.
    /// </summary>
    public static class BiosealLibrary
    {
        /// <summary>
        /// Returns the current version of the Bioseal SDK runtime library.
        /// </summary>
        /// <param name="libraryVersion">The library version number returned here.
        /// </param>
        /// <param name="libraryVersionSize">The size of the buffer available for
        /// returning the library version number, or the size in bytes needed
        /// by the library.</param>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLibrary_GetVersion(
            [Out]Byte[] libraryVersion,
            ref Int32 libraryVersionSize);

        /// <summary>
        /// Returns the current version of the Bioseal SDK runtime library.
        /// </summary>
        /// <param name="version">The library version info returned here.</param>
        [DllImport("id3Bioseal.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int id3BiosealLibrary_GetVersionEx(out LibVersion version);




        /// <summary>
        /// Static constructor.
        /// </summary>
        static BiosealLibrary()
        {
            // Runs once before any member is used, so the assembly is initialized before the first
            // native call.
            BiosealAssembly.Initialize(null);
        }


        /// <summary>
        /// Returns the current version of the Bioseal SDK runtime library.
        /// </summary>
        /// <returns>The version string.</returns>
        /// <exception cref="BiosealException">If the library cannot for some reason
        /// set the version, and specify the reason.</exception>
        public static string GetVersion()
        {
            // The first try uses an 8-byte buffer; if the version text is longer, the native call
            // reports the needed size in size.
            Byte[] data = new Byte[8];
            Int32 size = 8;

            Int32 ret = id3BiosealLibrary_GetVersion(
                    data,
                    ref size);

            // On -1 the buffer is resized to the reported size and the call is repeated once; a
            // second -1 falls through to the error check below.
            if (ret == -1 /* -1 == small buffer */)
            {
                // small buffer, warp it up
                data = new Byte[size];

                // pass it in again, should work now
                ret = id3BiosealLibrary_GetVersion(
                        data,
                        ref size);
            }
            // Every other nonzero code, including a failed retry, becomes an exception that
            // carries the native code.
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            // set the string version
            return Encoding.UTF8.GetString(data, 0, size);
        }


        /// <summary>
        /// Returns the current version of the Bioseal SDK runtime library.
        /// </summary>
        /// <exception cref="BiosealException">If the library cannot for some reason
        /// set the version, and specify the reason.</exception>
        public static LibVersion GetVersionEx()
        {
            // The structured form needs no buffer sizing; a single call fills version or returns
            // an error code.
            Int32 ret = id3BiosealLibrary_GetVersionEx(out LibVersion version);
            if (ret != 0)
            {
                throw new BiosealException(ret);
            }

            return version;
        }
    }
}
