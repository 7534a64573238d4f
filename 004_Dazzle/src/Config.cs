/*
 * Product settings as static properties that compute their value again on every get, with nothing
 * cached. Flags go through GetBool, which wraps three registry keys in CachedRegistryKey and lets
 * ConfigUtils pick the first usable value. The install directory tries HKCU, then HKLM, then falls
 * back to a Program Files default. The other folders are built from environment-expanded APPDATA
 * and LOCALAPPDATA paths. A registry change therefore shows on the next read, and each read opens
 * and closes its own keys. ConfigMgrSupportEnabled is the only setting held in a field.
 */
using System.IO;
using Microsoft.Win32;

namespace Dazzle
{
    /// <summary>
    /// Settings of the whole product. Flags are read from the machine policy key, then the
    /// machine key, then the user key, on each read.
    /// </summary>
    public static class Config
    {
        const string DazzleKey = @"Software\Obrotro\Dazzle";

        /// <summary>
        /// Reads true when no key holds a usable value.
        /// </summary>
        public static bool EnableFactoryReset
        {
            get { return GetBool("EnableFactoryReset", true); }
        }

        public static bool AllowAllMachineReset
        {
            get { return GetBool("AllowAllMachineReset", true); }
        }

        /// <summary>
        /// Unlike the other flags, this one defaults to false.
        /// </summary>
        public static bool AutoTrace
        {
            get { return GetBool("AutoTrace", false); }
        }

        public static bool SelfServiceMode
        {
            get { return GetBool("SelfServiceMode", true); }
        }

        /// <summary>
        /// Starts as true in each process and is never written to or read from the registry.
        /// </summary>
        static bool configMgrSupportEnabled = true;
        /// <summary>
        /// Kept in memory only.
        /// </summary>
        public static bool ConfigMgrSupportEnabled
        {
            get { return configMgrSupportEnabled; }
            set { configMgrSupportEnabled = value; }
        }

        /// <summary>
        /// The tracing configuration used when AutoTrace is on: every category.
        /// </summary>
        public static string DefaultTracingConfiguration
        {
            get { return "*"; }
        }

        /// <summary>
        /// The HKCU key of the primary store's settings, or null when no primary store is set.
        /// </summary>
        public static string PrimaryStoreConfigRegistryKey
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DazzleKey, false))
                {
                    string store = key == null ? null : key.GetValue("PrimaryStore") as string;
                    // For example, PrimaryStore = "abc" gives Software\Obrotro\Dazzle\Sites\abc,
                    // while an empty, missing or non-string value gives null.
                    return string.IsNullOrEmpty(store) ? null : DazzleKey + @"\Sites\" + store;
                }
            }
        }

        public static string AnthemInstallDirectory
        {
            get
            {
                using (CachedRegistryKey cu = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(DazzleKey, false)))
                using (CachedRegistryKey lm = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(DazzleKey, false)))
                {
                    // HKCU is listed first, so a per-user InstallDir overrides the machine one. A
                    // non-string value is skipped in favour of the next key.
                    string dir = ConfigUtils.GetStringValue(new[] { cu, lm }, "InstallDir", null);
                    // The default is used whenever neither key holds a string.
                    return dir ?? Utils.ExpandEnvironmentVariables(@"%ProgramFiles%\Obrotro\SelfServicePlugin");
                }
            }
        }

        public static string AnthemStoreDirectory
        {
            get { return Utils.ExpandEnvironmentVariables(@"%APPDATA%\Obrotro\SelfService"); }
        }

        public static string CommonStubDirectory
        {
            get { return Path.Combine(AnthemStoreDirectory, "Stubs"); }
        }

        public static string AnthemLocalStoreDirectory
        {
            get { return Utils.ExpandEnvironmentVariables(@"%LOCALAPPDATA%\Obrotro\SelfService"); }
        }

        public static string CacheDirectory
        {
            get { return Path.Combine(AnthemLocalStoreDirectory, "Cache"); }
        }

        public static string RawCacheDir
        {
            get { return Path.Combine(AnthemLocalStoreDirectory, "RawCache"); }
        }

        public static string ImageCacheDir
        {
            get { return Path.Combine(AnthemLocalStoreDirectory, "Images"); }
        }

        public static string TempDirectory
        {
            get { return Path.Combine(AnthemLocalStoreDirectory, "Temp"); }
        }

        public static string BatchFileDir
        {
            get { return Path.Combine(AnthemLocalStoreDirectory, "BatchFiles"); }
        }

        public static string AnthemTraceDirectory
        {
            get { return Utils.ExpandEnvironmentVariables(@"%LOCALAPPDATA%\Obrotro\Tracing"); }
        }

        static bool GetBool(string name, bool fallback)
        {
            // Policy comes first, so a policy value beats both the machine and user values. A
            // value that is neither a DWORD nor text that parses as a bool is passed over for the
            // next key.
            using (CachedRegistryKey policy = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(@"Software\Policies\Obrotro\Dazzle", false)))
            using (CachedRegistryKey lm = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(DazzleKey, false)))
            using (CachedRegistryKey cu = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(DazzleKey, false)))
                return ConfigUtils.GetBoolValue(new[] { policy, lm, cu }, name, fallback);
        }
    }
}
