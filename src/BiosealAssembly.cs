using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Binds the "id3Bioseal.dll" of the DllImports to the platform's native library. Every static
    /// constructor calls Initialize(null) before its first native call; only the first call works.
    /// </summary>
    public static class BiosealAssembly
    {
        private static readonly object initLock = new object();
        private static bool initialized;
        private static string libraryPath;

        /// <summary>
        /// Registers the resolver once. With a path, the library is loaded from that folder; with
        /// null, from beside the application, else through the default search.
        /// </summary>
        public static void Initialize(string path)
        {
            lock (initLock)
            {
                if (initialized)
                {
                    return;
                }
                initialized = true;
                libraryPath = path;
                NativeLibrary.SetDllImportResolver(typeof(BiosealAssembly).Assembly, Resolve);
            }
        }

        private static IntPtr Resolve(string name, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (name != "id3Bioseal.dll")
            {
                return IntPtr.Zero;
            }
            string file = OperatingSystem.IsWindows() ? "id3Bioseal.dll"
                : OperatingSystem.IsMacOS() ? "libid3Bioseal.dylib" : "libid3Bioseal.so";
            string full = Path.Combine(libraryPath ?? AppContext.BaseDirectory, file);
            if (libraryPath != null || File.Exists(full))
            {
                return NativeLibrary.Load(full);
            }
            return NativeLibrary.Load(file, assembly, searchPath);
        }
    }
}
