// Stand-in for Unity's native plugin loading: the scripts' DllImport paths name the author's machine,
// so every library whose name ends with UnityPlusEigen is loaded from the one built beside this assembly.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    internal static class PluginLoader
    {
        [ModuleInitializer]
        internal static void registerPlugins()
        {
            NativeLibrary.SetDllImportResolver(typeof(PluginLoader).Assembly, resolve);
        }

        private static IntPtr resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (!libraryName.EndsWith("UnityPlusEigen"))
            {
                return IntPtr.Zero;
            }
            return NativeLibrary.Load(Path.Combine(Path.GetDirectoryName(assembly.Location), "libUnityPlusEigen.so"));
        }
    }
}
