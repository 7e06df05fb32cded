namespace MonoMod.Utils {
    /// <summary>
    /// A class containing helper methods for determining the platform.
    /// </summary>
    public static class PlatformHelper {

        /// <summary>
        /// Gets the current <see cref="Platform"/>.
        /// </summary>
        public static Platform Current {
            // Recomputed on every read; nothing is cached.
            get => DeterminePlatform();
            set { }
        }

        /// <summary>
        /// Gets the suffix for shared libraries on the current platform.
        /// </summary>
        public static string LibrarySuffix => DynDll.DllExtension;

        /// <summary>
        /// Checks whether the given <see cref="Platform"/> is an OS of type <paramref name="platform"/>.
        /// </summary>
        /// <param name="platform">The platform to check again the current platform.</param>
        /// <returns>Whether the current OS matches <paramref name="platform"/>.</returns>
        public static bool Is(Platform platform) => (Current & platform) == platform;
        private static Platform DeterminePlatform() {
            Platform res = default;

            if (PlatformDetection.OS.Is(OSKind.Windows)) {
                res = Platform.Windows;
            } else if (PlatformDetection.OS.Is(OSKind.OSX)) {
                res = Platform.MacOS;
            } else if (PlatformDetection.OS.Is(OSKind.Linux)) {
                res = Platform.Linux;
            }

            // Plain assignment loses nothing: Android already carries the Linux and Unix bits, iOS
            // the Unix bit.
            if (PlatformDetection.OS.Is(OSKind.Android)) {
                // Android overrides Linux
                res = Platform.Android;
            } else if (PlatformDetection.OS.Is(OSKind.iOS)) {
                // iOS overrides OSX
                res = Platform.iOS;
            }

            // ORed after the override so it survives; Windows under Wine is 1 | 128 = 129.
            if (PlatformDetection.OS.Is(OSKind.Wine)) {
                res |= Platform.Wine;
            }

            if (PlatformDetection.Architecture.HasFlag(ArchitectureKind.Bits64)) {
                res |= Platform.Bits64;
            }

            // Exact-value match, unlike HasFlag above, so only these two kinds set ARM.
            switch (PlatformDetection.Architecture) {
                case ArchitectureKind.ARM:
                case ArchitectureKind.ARM64:
                    res |= Platform.ARM;
                    break;
            }

            // If no OS matched, this is Unknown plus any Bits64 or ARM bits.
            return res;
        }
    }
}
