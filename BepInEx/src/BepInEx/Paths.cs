/*
 * Holds the loader's locations, which SetExecutablePath derives from the game executable: its name
 * without extension, its folder as the game root, and BepInEx/plugins beneath it. Until that call
 * every path is null.
 */
using System.IO;
using System.Reflection;

namespace BepInEx
{
    /// <summary>
    /// The loader's paths, all derived from the game's executable path.
    /// </summary>
    public static class Paths
    {
        public static SemanticVersioning.Version BepInExVersion { get; } = new SemanticVersioning.Version(
            typeof(Paths).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);

        public static string ProcessName { get; private set; }

        public static string GameRootPath { get; private set; }

        public static string BepInExRootPath { get; private set; }

        public static string PluginPath { get; private set; }

        public static void SetExecutablePath(string executablePath) {
            // A relative path resolves against the current directory first. For example,
            // /tmp/Game.exe gives the root /tmp and the plugins folder /tmp/BepInEx/plugins.
            executablePath = Path.GetFullPath(executablePath);
            ProcessName = Path.GetFileNameWithoutExtension(executablePath);
            GameRootPath = Path.GetDirectoryName(executablePath);
            BepInExRootPath = Path.Combine(GameRootPath, "BepInEx");
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
        }
    }
}
