// Stand-in for the platform detection of the MonoMod.Utils library, which no registry here serves:
// only the members PlatformHelper calls, detecting the OS and architecture for real.
using System;
using System.Runtime.InteropServices;

namespace MonoMod.Utils {
    [Flags]
    public enum OSKind {
        Unknown = 0,
        Posix = 1,
        Linux = Posix | 1 << 1,
        Android = Linux | 1 << 2,
        OSX = Posix | 1 << 3,
        iOS = OSX | 1 << 4,
        Windows = 1 << 5,
        Wine = Windows | 1 << 6
    }

    [Flags]
    public enum ArchitectureKind {
        Unknown = 0,
        Bits64 = 1,
        x86 = 1 << 1,
        x64 = x86 | Bits64,
        ARM = 1 << 2,
        ARM64 = ARM | Bits64
    }

    public static class OSKindExtensions {
        /// <summary>
        /// Whether every bit of <paramref name="test"/> is set in <paramref name="operand"/>.
        /// </summary>
        public static bool Is(this OSKind operand, OSKind test) => (operand & test) == test;
    }

    public static class PlatformDetection {
        public static OSKind OS { get; } = DetectOS();

        public static ArchitectureKind Architecture { get; } = RuntimeInformation.ProcessArchitecture switch {
            System.Runtime.InteropServices.Architecture.X86 => ArchitectureKind.x86,
            System.Runtime.InteropServices.Architecture.X64 => ArchitectureKind.x64,
            System.Runtime.InteropServices.Architecture.Arm => ArchitectureKind.ARM,
            System.Runtime.InteropServices.Architecture.Arm64 => ArchitectureKind.ARM64,
            _ => ArchitectureKind.Unknown
        };

        private static OSKind DetectOS() {
            if (OperatingSystem.IsWindows()) {
                // Wine's ntdll exports wine_get_version; Windows' own does not.
                return NativeLibrary.TryLoad("ntdll.dll", out var ntdll) &&
                    NativeLibrary.TryGetExport(ntdll, "wine_get_version", out _) ? OSKind.Wine : OSKind.Windows;
            }
            if (OperatingSystem.IsAndroid())
                return OSKind.Android;
            if (OperatingSystem.IsLinux())
                return OSKind.Linux;
            if (OperatingSystem.IsIOS())
                return OSKind.iOS;
            if (OperatingSystem.IsMacOS())
                return OSKind.OSX;
            return OSKind.Unknown;
        }
    }

    public static class DynDll {
        public static string DllExtension { get; } =
            PlatformDetection.OS.Is(OSKind.Windows) ? "dll" : PlatformDetection.OS.Is(OSKind.OSX) ? "dylib" : "so";
    }
}
