/*
 * Builds the loader's user-facing name, version and console title strings. LoaderVersion chooses
 * the first non-empty source: an environment variable, then the version in an installed manifest
 * file under the plugins folder, then the "development" constant. LoaderDisplayName and
 * ConsoleTitle build on it, and nothing is cached, so each read checks the environment and the
 * file again.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace BepInEx
{
    public static class Branding
    {
        public const string LoaderName = "Modstoke Loader";

        /// <summary>
        /// Finds the first "version" key with a quoted string value, allowing whitespace around the
        /// colon; the named group holds the value without its quotes.
        /// </summary>
        private static readonly Regex ManifestVersionPattern = new Regex(
            "\"version\"\\s*:\\s*\"(?<version>[^\"]+)\"",
            RegexOptions.Compiled);

        public const string DevelopmentLoaderVersion = "development";

        public static string LoaderVersion {
            get {
                var environmentVersion = Environment.GetEnvironmentVariable("SOLMEREL_LOADER_VERSION");
                if (!string.IsNullOrEmpty(environmentVersion))
                {
                    return environmentVersion;
                }

                var manifestVersion = TryReadInstalledManifestVersion();
                if (!string.IsNullOrEmpty(manifestVersion))
                {
                    return manifestVersion;
                }

                return DevelopmentLoaderVersion;
            }
        }

        public static string LoaderDisplayName {
            get {
                var version = LoaderVersion;
                // For example, "1.2.0" gives "v1.2.0", while the fallback value is shown in
                // parentheses with no "v".
                return version == DevelopmentLoaderVersion ?
                    $"{LoaderName} ({version}) by SolmeRel" :
                    $"{LoaderName} v{version} by SolmeRel";
            }
        }

        public static string ConsoleTitle => $"{LoaderDisplayName} - {Paths.ProcessName}";

        public static string BepInExRuntimeVersion {
            get {
                var current = Paths.BepInExVersion;
                // Passing null as the build metadata drops any "+..." suffix, so the result looks
                // like "5.4.0-rc".
                return new SemanticVersioning.Version(
                    current.Major,
                    current.Minor,
                    current.Patch,
                    current.PreRelease,
                    null).ToString();
            }
        }

        private static string TryReadInstalledManifestVersion() {
            // Any exception here, such as a read or permission failure, counts as no manifest, so
            // LoaderVersion falls back to "development".
            try {
                if (string.IsNullOrEmpty(Paths.BepInExRootPath))
                    return null;

                var manifestPath = Path.Combine(
                    Paths.BepInExRootPath,
                    "plugins",
                    "SolmeRelLoader",
                    "solmerel-loader.manifest.json");

                if (!File.Exists(manifestPath))
                    return null;

                var contents = File.ReadAllText(manifestPath);
                var match = ManifestVersionPattern.Match(contents);
                return match.Success ? match.Groups["version"].Value : null;
            }
            catch {
                return null;
            }
        }
    }
}
