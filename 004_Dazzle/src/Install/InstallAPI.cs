using System;
using System.IO;
using Dazzle.DB;
using Dazzle.Model;
using Microsoft.Win32;

namespace Dazzle.Install
{
    public static class InstallAPI
    {
        /// <summary>
        /// Removes the app's registration: the HKCU key that its subscription id names.
        /// </summary>
        public static void Uninstall(IResource app)
        {
            Tracer.CleanUp.Trace("Uninstall {0} ({1})", app.RID, app.SubscriptionId);
            Registry.CurrentUser.DeleteSubKeyTree(app.SubscriptionId, false);
        }
    }

    public static class Uninstaller
    {
        /// <summary>
        /// Deletes folder and then each parent while it is empty, stopping at the first folder that
        /// is one of stopFolders, or is missing or not empty.
        /// </summary>
        public static void RemoveEmptyParentFoldersAbove(string folder, string[] stopFolders)
        {
            while (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                foreach (string stop in stopFolders)
                    if (!string.IsNullOrEmpty(stop) && string.Equals(folder.TrimEnd('\\', '/'), stop.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                        return;

                if (Directory.GetFileSystemEntries(folder).Length != 0)
                    return;

                Directory.Delete(folder);
                folder = Path.GetDirectoryName(folder);
            }
        }
    }
}
