/*
 * Flags for OS, bitness and architecture; each derived OS includes its parent's bits, so Android
 * also matches Linux and Unix.
 */
using System;

namespace MonoMod.Utils {
    /// <summary>
    /// Platform flags.
    /// </summary>
    [Flags]
    public enum Platform {
        Unknown = 0,

        Windows = 1,
        Unix = 1 << 1,
        MacOS = Unix | (1 << 2),
        Linux = Unix | (1 << 3),
        Android = Linux | (1 << 4),
        iOS = Unix | (1 << 5),
        Bits64 = 1 << 6,
        Wine = 1 << 7,
        ARM = 1 << 8
    }
}
