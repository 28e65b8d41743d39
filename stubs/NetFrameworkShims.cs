// Stand-ins for members of newer .NET that .NET Framework 4.8 lacks and the Polyfill package does
// not fill. Each member says what it stands in for; none of them is part of Real Sonde itself.
using System.Reflection;

namespace System
{
    internal static class DoubleShim
    {
        extension(double)
        {
            /// <summary>Stands in for double.IsFinite (.NET Core 2.1 and later).</summary>
            public static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}

namespace System.Numerics
{
    internal static class BitOperationsShim
    {
        extension(BitOperations)
        {
            /// <summary>
            /// Stands in for BitOperations.PopCount(ulong) (.NET Core 3.0 and later), which the
            /// Polyfill package's BitOperations lacks.
            /// </summary>
            public static int PopCount(ulong value)
            {
                int count = 0;
                for (; value != 0; value &= value - 1)
                    count++;
                return count;
            }
        }
    }
}

namespace System.Windows.Forms
{
    /// <summary>Stands in for System.Windows.Forms.HighDpiMode (.NET Core 3.0 and later).</summary>
    internal enum HighDpiMode
    {
        DpiUnaware,
        SystemAware,
        PerMonitor,
        PerMonitorV2,
        DpiUnawareGdiScaled,
    }

    internal static class ApplicationShim
    {
        extension(Application)
        {
            /// <summary>
            /// Stands in for Application.SetHighDpiMode (.NET Core 3.0 and later). .NET Framework
            /// takes its DPI awareness from the application manifest, so nothing is changed here.
            /// </summary>
            public static bool SetHighDpiMode(HighDpiMode mode) => false;
        }
    }
}

namespace System.Runtime.InteropServices
{
    /// <summary>Stands in for System.Runtime.InteropServices.DllImportResolver (.NET Core 3.0 and later).</summary>
    internal delegate IntPtr DllImportResolver(string libraryName, Assembly assembly, DllImportSearchPath? searchPath);

    /// <summary>
    /// Stands in for System.Runtime.InteropServices.NativeLibrary (.NET Core 3.0 and later).
    /// .NET Framework and Mono have no resolver hook: their own library search finds rtlsdr
    /// (next to the program on Windows, through LD_LIBRARY_PATH under Mono).
    /// </summary>
    internal static class NativeLibrary
    {
        public static void SetDllImportResolver(Assembly assembly, DllImportResolver resolver)
        {
        }

        public static bool TryLoad(string libraryPath, out IntPtr handle)
        {
            handle = IntPtr.Zero;
            return false;
        }
    }
}
