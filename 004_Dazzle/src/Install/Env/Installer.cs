using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Dazzle.Install.Env
{
    public static class Installer
    {
        /// <summary>
        /// The value of an app's key that marks it as deployed by the streaming client.
        /// </summary>
        const string RadeDeployedValue = "RadeDeployed";

        /// <returns>true when the app's HKCU key marks it as deployed by the streaming client</returns>
        public static bool GetRadeDeployApp_ByReg(string subscriptionId)
        {
            using (CachedRegistryKey key = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(subscriptionId, false)))
                return ConfigUtils.GetBoolValue(new[] { key }, RadeDeployedValue, false);
        }
    }

    /// <summary>
    /// The streaming client's native library.
    /// </summary>
    public static class RadePnaDLL
    {
        /// <summary>
        /// Deletes the streamed app's offline copy; id is the app's registration key.
        /// </summary>
        [DllImport("RadePNA.dll", CharSet = CharSet.Unicode)]
        public static extern int RadePNA_OfflineAppDelete(string id);
    }
}
