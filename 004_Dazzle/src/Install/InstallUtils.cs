using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Dazzle.Install
{
    public static class InstallUtils
    {
        const int SHCNE_ASSOCCHANGED = 0x08000000;
        const uint SHCNF_IDLIST = 0;

        [DllImport("shell32.dll")]
        static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <returns>The names of the HKCU Software\Classes subkeys that hold a DazzleFTAChoice value</returns>
        public static IList<string> ScanRegistryForDefaultFTAs()
        {
            List<string> fileTypes = new List<string>();
            using (RegistryKey classes = Registry.CurrentUser.OpenSubKey(@"Software\Classes", false))
            {
                if (classes == null)
                    return fileTypes;

                foreach (string name in classes.GetSubKeyNames())
                    using (RegistryKey fileType = classes.OpenSubKey(name, false))
                        if (fileType != null && fileType.GetValue("DazzleFTAChoice") != null)
                            fileTypes.Add(name);
            }
            return fileTypes;
        }

        /// <summary>
        /// Tells the shell that file associations changed, so it refreshes icons and handlers.
        /// </summary>
        public static void NotifyShellOfUpdate()
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }
    }

    public class Installer
    {
        /// <summary>
        /// Clears the file type's default handler when it is a ProgID starting with prefix, in any
        /// letter case.
        /// </summary>
        public void RemoveFileTypeAssociationByPrefix(string fileType, string prefix)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + fileType, true))
            {
                string progId = key == null ? null : key.GetValue("") as string;
                if (progId != null && progId.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    key.DeleteValue("", false);
            }
        }
    }
}
