using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Security.Principal;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using Dazzle.DB;
using Dazzle;
using Dazzle.Install;
using Dazzle.ResourceProvider;
using Dazzle.Install.Env;

namespace Cleanup
{
    /// <summary>
    /// Static class providing all cleanup methods
    /// </summary>
    public static class Control
    {
        public const string ControlPath = @"SOFTWARE\Obrotro\ICA Client\Engine\Lockdown Profiles\All Regions\Lockdown\Virtual Channels\Control";

        /// <summary>
        /// Cleanup all traces of receiver and related software
        /// <param name="incPerMachine">all traces (HKLM,HKCU) false means HKCU only</param>
        /// <param name="restart">restart streaming service after this method</param>
        /// </summary>
        public static void Cleanup(bool incPerMachine, bool restart)
        {
        	// Work around for e7568.   ( 'Unknown' exception when removing files that have possible in use by other process.  - get unreported bp error, and subsequent files in folder not removed) 
        	FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Citrix\AuthManager\Program Files");
        	FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Citrix\Obrotro Receiver");
        	FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Citrix\ICA Client");
        	FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Citrix\Receiver"); 	
        	FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Citrix\SelfService\Program Files");
        	FileUtils.NoteDirectoryToLeave(@"%LOCALAPPDATA%\Program Files\Obrotro\Receiver");

            // This ordering is needed: processes are killed first so their files and registry keys
            // are not held open, and CleanDefaultFTA expects them to be stopped.
            // RemoveSSPApps_Clean runs before RemoveSSPApps_Dirty, which covers whatever the clean
            // uninstall left behind.
            Actions.KillProcesses_Clean();
            Actions.KillProcesses_Dirty();
            SSPActions.CleanDefaultFTA();
            SSPActions.RemoveSSPApps_Clean();
            SSPActions.RemoveLegacyFiles();
            SSPActions.RemoveSSPApps_Dirty();
            SSPActions.RemoveFTA_Dirty();
            SSPActions.RemoveCachedData();
            SSPActions.CleanUserConfig();
            ReceiverCoreActions.CleanUserConfig();
            ICAActions.ResetICAConfig(incPerMachine);
            AuthManActions.CleanFolders();
            // The shell is notified last, after every file association and shortcut change, so one
            // refresh covers all of them.
            SSPActions.UpdateShell();

            // The HKLM Control values can only be written with elevation, so this step is skipped
            // when the process is not an administrator.
            if (IsRunningAsAdmin)
            {
                ClearLocalAppRegistrySettings();
            }

            if (restart)
            {
                Actions.RestartSSP();
            }
        }

        /// <summary>
        /// This returns true if any of the listed product keys exists under HKLM, because it passes
        /// true for the hklm flag.
        /// </summary>
        public static bool HasPerMachineInstallOrSettings()
        {
            if (RegUtils.HasRegKey(true, @"Software\Obrotro\Dazzle"))
                return true;
            if (RegUtils.HasRegKey(true, @"Software\Obrotro\Receiver"))
                return true;
            if (RegUtils.HasRegKey(true,  @"Software\Obrotro\AuthManager"))
                return true;
            if (RegUtils.HasRegKey(true, @"Software\Obrotro\ICA Client"))
                return true;
            return false;
        }

        /// <summary>
        /// Determine is the current process is executing in an elevated context
        /// </summary>
        public static Boolean IsRunningAsAdmin
        {
            get
            {
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                WindowsPrincipal p = new WindowsPrincipal(id);

                return p.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Starts a second (elevated) instance of the running process with specified arguments. Waits for the elevated process to finish before returning
        /// </summary>
        /// <param name="args">The arguments to pass to the elevated process</param>
        /// <returns>true if the elevated process was started and finished successfully</returns>
        public static bool SwitchToElevated(string args)
        {
            // The entry assembly is relaunched, so the elevated instance must handle args itself.
            // GetEntryAssembly can be null when called from unmanaged hosts.
            string appPath =
               Assembly.GetEntryAssembly().Location;

            ProcessStartInfo processStartInfo = new ProcessStartInfo(appPath, args);
            processStartInfo.Verb = "runas";

            using (Process p = new Process
            {
                EnableRaisingEvents = true,
                StartInfo = processStartInfo
            })
            {
                try
                {
                    p.Start();
                }
                catch (Exception)
                {
                    return false;
                }

                p.WaitForExit();
                return p.ExitCode == 0;
            }
        }

        public static void ClearLocalAppRegistrySettings()
        {
            // Each existing value under Control is overwritten with "*", both in HKLM and in HKCU.
            // The value names are kept, and a key that is absent is skipped.
            using (RegistryKey lmKey = Registry.LocalMachine.OpenSubKey(ControlPath, true))
            {
                if (lmKey != null)
                {
                    string[] valueNames = lmKey.GetValueNames();
                    for (int index = 0; index < valueNames.Length; index++)
                    {
                        lmKey.SetValue(valueNames[index], "*");
                    }
                }

            }

            using (RegistryKey cmKey = Registry.CurrentUser.OpenSubKey(ControlPath, true))
            {
                if (cmKey != null)
                {
                    string[] valueNames = cmKey.GetValueNames();
                    for (int index = 0; index < valueNames.Length; index++)
                    {
                        cmKey.SetValue(valueNames[index], "*");
                    }
                }

            }
        }
    }

    /// <summary>
    /// Registry helpers working explicitly on HKLM or HKCU.
    /// </summary>
    internal static class RegUtils
    {
        internal static bool HasRegKey(bool hklm, string key)
        {
            if (hklm)
            using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(key)) {
                return (reg != null);
			}
            else
            using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(key)) {
                return (reg != null);
			}
        }

        internal static object GetValue(bool hklm, string key, string valuename, object defaultValue)
        {
            if (hklm) {
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(key)) {
                    if (reg == null)
                        return defaultValue;
                    return  reg.GetValue(valuename, defaultValue);
                }
			}
			else {
                using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(key)) {
                    if (reg == null)
                        return defaultValue;
                    return reg.GetValue(valuename, defaultValue);
				}
			}
		}

		/// <summary>
		/// Delete a value from the current user hive only (the local machine hive is left untouched).
		/// </summary>
        internal static void DeleteHKCUValue(string key, string valuename)
        {
            using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(key, true))
            {
                if (reg != null)
                {
                    reg.DeleteValue(valuename, false);
                }
            }
        }

        /// <summary>
        /// With throwOnException false, every failure is swallowed, including a missing subkey.
        /// This lets callers delete a tree that may not exist.
        /// </summary>
        internal static void DeleteSubKeyTree(RegistryKey registryKey, string subkey, bool throwOnException)
        {
            try {
                registryKey.DeleteSubKeyTree(subkey);
			}
            catch (Exception)
            {
                if (throwOnException) {
                    throw;
				}
			}
		}
    }

	/// <summary>
	/// File and directory functions to attempt to remove a complete subtree
	/// even if some files are locked.	 it will keep retrying until files can be
	/// removed (or directory cannot be removed)
	/// e7568 also includes "directory leaving" functionality where dirs will not be removed due to risk of removing files from a cloudapp also using shared folders  (due to bug e7196 and e7525)
	/// </summary>
    internal static class FileUtils
    {
        /// <summary>
        /// Entries are stored already expanded so that they compare directly against the expanded
        /// dir in SafeDeleteDirectory. The list is static and only grows for the life of the
        /// process.
        /// </summary>
        static readonly IList<string> leaveDirectories = new List<string>();

		/// <summary>
		/// Attempt to delete a directory, leaving out any dirs/files that cannot be deleted.
		/// </summary>
		internal static void SafeDeleteDirectory(string dir)
		{
			// Paths may contain %VAR% tokens, and they are expanded before the existence check and
			// the comparisons.
			dir = Utils.ExpandEnvironmentVariables(dir);

			if (!Directory.Exists(dir))
				return;

			bool cantDelPerBug7568 = false;	 // see bug for details.

			using (Tracer.CleanUp.Block("TryScrubDir {0}", dir)) {
				try {
					// see if we can possibly delete without deleting a directory that should remain.
					foreach (string s in leaveDirectories) {
						// Any noted leave-directory that equals dir or lies below it blocks the
						// fast recursive delete. Note every such directory before the first
						// SafeDeleteDirectory call, because the list is only read here.
						if (s.Equals(dir, StringComparison.OrdinalIgnoreCase)) {	// do not cleanup the directory itself
							return;
						}
						// The trailing backslash makes the match stop at a folder boundary. For
						// example, with dir "C:\A\Re", a leave entry "C:\A\Receiver" does not
						// match, while "C:\A\Re\x" does.
						if (s.StartsWith(dir + @"\", StringComparison.OrdinalIgnoreCase)) {
							Tracer.CleanUp.Trace("Leave sub directory {0}", s);
							cantDelPerBug7568 = true;
							break;
						}
					}

					// This is the fast path: with no protected directory beneath, one recursive
					// delete removes everything and returns. If it throws, the slow per-file path
					// below runs instead.
					if (! cantDelPerBug7568) {
						Directory.Delete(dir, true);
						return;
					}
					Tracer.CleanUp.Trace("Leave directory child - care");	// we could recurse and delete ok, but for this specific case = keep it for bug 7568
				}
				catch (Exception e) {
					Tracer.CleanUp.Error(e, "Fast Scrub failed- do slow ");
				}

				// ok it failed, how about removing files first

				try {
					// The slow path is reached either when the fast delete threw or when a
					// protected directory sits beneath dir. It deletes what it can, one file at a
					// time, and skips any file that fails.
					string[] files = Directory.GetFiles(dir);
					foreach (string file in files) {
						try {
							//delete as usual, but remove possible read-only flag first
							File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
							File.Delete(file);
						}
						catch (Exception e) {	// ignore delete errors
							Tracer.CleanUp.Error(e, "Failed to delete {0}", file);
						}
					}
				}
				catch (Exception e) {
					Tracer.CleanUp.Error(e, "Error scrubbing files in {0} (ignore)", dir);
				}

				try {
					string[] dirs = Directory.GetDirectories(dir);
					foreach (string subdir in dirs) {
						// Each subdirectory goes through the same leave-directory checks, so a
						// protected folder is never deleted, while its unprotected siblings still
						// are.
						SafeDeleteDirectory(subdir);
					}
				}
				catch (Exception e) {	// ignore delete errors
					Tracer.CleanUp.Error(e, "Scrub5");
				}

				// The parent is deleted only when nothing beneath it is protected. Otherwise the
				// recursive delete would take the protected child with it.
				if (!cantDelPerBug7568) {
					try {
						File.SetAttributes(dir, File.GetAttributes(dir) & ~FileAttributes.ReadOnly);
					}
					catch (Exception e) {	// ignore delete errors
						Tracer.CleanUp.Error(e, "Error setting directory attributes");
					}

					try {
						Directory.Delete(dir, true);
					}
					catch (Exception e) {	// ignore delete errors
						Tracer.CleanUp.Error(e, "Error deleting directory");
					}
				}
				Tracer.CleanUp.Trace("Scrub done");
			}
		}

		/// <summary>
		/// Removes a file whatever attributes it has (read-only) and ignores any errors.
		/// </summary>
		/// <param name="file">The file</param>
		internal static void SafeDeleteFile(string file) {
			try {
				if (File.Exists(file)) {
					File.SetAttributes(file, File.GetAttributes(file)  & ~FileAttributes.ReadOnly );
					File.Delete(file);
				}
			}
			catch (Exception e) {	// ignore delete errors
				Tracer.CleanUp.Error(e, "Error deleting file (ignore)");
			}
		}

		/// <summary>
		/// Note that this directory must not be deleted during cleanup (because of bug e7525 etc
		/// </summary>
        internal static void NoteDirectoryToLeave(string dir) {
			dir = Utils.ExpandEnvironmentVariables(dir);
			leaveDirectories.Add(dir);
		}
    }

    public static class AuthManActions
    {
        public static void CleanFolders()
        {
            FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Citrix\AuthManager\Data");
            FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Citrix\AuthManager\Logs");
            FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Citrix\AuthManager\Tracing");
        }
    }

    public static class SSPActions
    {
        /// <summary>
        /// Call this after terminating API and running processes
        /// </summary>
        public static void CleanDefaultFTA()
        {
            CleanFTAByPrefix("DazzleDefaultFTA");
        }

        private static void CleanFTAByPrefix(string prefix) {

			Dazzle.Install.Installer installer = new Dazzle.Install.Installer();
            IList<string> ftaServices = InstallUtils.ScanRegistryForDefaultFTAs();
            foreach (string ftaService in ftaServices) {
                try {
                    // The DazzleFTAChoice value is removed per file-type service before the
                    // association itself, and each service is independent. A failure is logged and
                    // the loop moves to the next service.
                    RegUtils.DeleteHKCUValue(@"Software\Classes\" + ftaService, "DazzleFTAChoice");
                    installer.RemoveFileTypeAssociationByPrefix(ftaService, prefix);
                }
                catch (Exception e) {
                    Tracer.CleanUp.Error(e, "failed to remove default fta for : {0}", ftaService);
                }
            }


			// agressive approach,  we may remove stuff not installed by dazzle
			using (Tracer.CleanUp.Block("Scan Registry for Default FTA handler progid")) {
				try {
					using (RegistryKey classesHive = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true)) {
                        // If the HKCU Software\Classes key cannot be opened, classesHive is null.
                        // The outer catch then logs the error and the prefix scan is skipped.
                        foreach (string classSubKeyName in classesHive.GetSubKeyNames()) {
							// Any class key that starts with the prefix is deleted, whoever
							// created it. The comparison is case-insensitive.
							if (classSubKeyName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) {
								try {
									classesHive.DeleteSubKeyTree(classSubKeyName);
								}
								catch (Exception ex) {
									Tracer.CleanUp.Error(ex, "Error - ignore");
								}
							}
						}
					}
				}
				catch (Exception e) {
					Tracer.CleanUp.Error(e, "Error - ignore");
				}
			}
		}

		/// <summary>
		/// Refresh the file associations, shortcuts,  file association icons, for anything we remove progid's from
		/// </summary>
		public static void UpdateShell() {
			InstallUtils.NotifyShellOfUpdate();
		}

		/// <summary>
		/// Cleanup the 'clean' file structures, by using unregister commands and application tracking data
		/// </summary>
		public static void RemoveSSPApps_Clean() {
			try {
				using (Tracer.CleanUp.Block("CleanPrograms")) {
					IList<string> registrationGuids = new List<string>();
					IList<string> subscriptionIds = new List<string>();

					using (RegistryKey apps = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true)) {
                        if (apps != null) {
							          foreach (string subKey in apps.GetSubKeyNames()) {
                                using (RegistryKey appKey = apps.OpenSubKey(subKey)) {
                                    string obrotroId = (string)appKey.GetValue("ObrotroID");
                                    if (obrotroId != null) {
                                        Tracer.CleanUp.Trace("Found app {0}", obrotroId);
                                        Tracer.CleanUp.Trace(" add to cleanup list");
                                        // registrationGuids and subscriptionIds are filled
                                        // together, so index i refers to the same app in both
                                        // lists. Both loops below depend on that pairing.
                                        registrationGuids.Add(appKey.Name);
                                        // The registry key name begins with the HKEY_CURRENT_USER
                                        // root name plus a backslash. Stripping that prefix leaves
                                        // the path relative to the hive. For example,
                                        // "HKEY_CURRENT_USER\Software\X" becomes "Software\X".
                                        subscriptionIds.Add(appKey.Name.Substring(Registry.CurrentUser.Name.Length + 1));
                                    }
                                }
							}
						}
					}
					using (RegistryKey dazzleApps = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Native", true)) {
                        if (dazzleApps != null) {
							foreach (string subKey in dazzleApps.GetSubKeyNames()) {
								using (RegistryKey appKey = dazzleApps.OpenSubKey(subKey)) {
									string obrotroId = (string)appKey.GetValue("ObrotroID");
                                    if (obrotroId != null) {
										Tracer.CleanUp.Trace("Found app {0}", obrotroId);
										Tracer.CleanUp.Trace(" add to cleanup list");
										registrationGuids.Add(appKey.Name);
										subscriptionIds.Add(appKey.Name.Substring(Registry.CurrentUser.Name.Length + 1));
									}
								}
							}
						}
					}

					// The RadePNA delete runs before InstallAPI.Uninstall, and it only runs for
					// apps that GetRadeDeployApp_ByReg reports for that id. A failure is logged
					// and the remaining apps are still processed.
					for (int i = 0; i < subscriptionIds.Count; i++) {
                        if (Dazzle.Install.Env.Installer.GetRadeDeployApp_ByReg(subscriptionIds[i])) {
							try {
								RadePnaDLL.RadePNA_OfflineAppDelete(registrationGuids[i]);
							}
                            catch (Exception e) {
                                Tracer.CleanUp.Error(e, "rade cleanup (ignore)");
                            }
						}
					}

					// This is set before the uninstall loop below and is never restored within
					// this method.
					Dazzle.Config.ConfigMgrSupportEnabled = false;

					for (int i = 0; i < subscriptionIds.Count; i++) {
						try {
							LocalResource app = new LocalResource(null, registrationGuids[i], Dazzle.Model.SubscriptionState.Subscribed, "name", "desc", null, null /*url*/, subscriptionIds[i], null /*sha*/, false/*hide*/, false /*dont del*/, null /*sub info page*/);
                            // @e7568:  uninstall has to be dirty, because shared folders are not tracked per app for de-installation.   we need a new core api to uninstall 'tracked files' only
                            //			using current uninstall which does a 'ninja' batch file removal , a subset of the dirty 'ninja' uninstall.
                            InstallAPI.Uninstall(app);
						}
                        catch (Exception e) {
							Tracer.CleanUp.Error(e, "Error uninstalling {0}", subscriptionIds[i]);
						}
					}
				}
			}
            catch (Exception e) {
                Tracer.CleanUp.Error(e, "Error during cleanup");
            }
		}

		/// <summary>
		/// Remove all SSP controlled apps from the OS when "Clean" uninstall has failed.  Done by hand in a sequence which we would never want
		/// to use as the main method of uninstall  (since we do not track what we have installed onto shared areas of the device)
		/// </summary>
		public static void RemoveSSPApps_Dirty() {
			IList<string> shortcutsToDelete = new List<string>();

			// remove file locations, tidy folder links from menus,
			foreach (IShortcut shortcut in ListAllShortcutsForPotentialRemoval()) {
                // remove entries which point to anthem store directory (icon or link)
                
                // If no TargetPath, then check IconLocation
                string link = shortcut.TargetPath;
                // A shortcut without a target path is judged by its icon location instead.
                if (string.IsNullOrEmpty(link)) {
                    link = shortcut.IconLocation;
                }

                if (!string.IsNullOrEmpty(link)) {

					link = Utils.ExpandEnvironmentVariables(link);
					string linkdir = Path.GetDirectoryName(link);
                    if (!string.IsNullOrEmpty(linkdir)) {
                        // A shortcut is removed only if its directory exactly equals the stub or
                        // store directory, not a subdirectory of it.
                        if (linkdir.Equals(Config.CommonStubDirectory, StringComparison.OrdinalIgnoreCase)	// only delete shotcuts if they are pointing at limitedly installed apps	e7518
                         || linkdir.Equals(Config.AnthemStoreDirectory, StringComparison.OrdinalIgnoreCase)) {	// covers previous bug where any SSP/receiver install would link to store, rather than stub store.
							shortcutsToDelete.Add(shortcut.Location);
						}
					}
				}
			}
            try {
                // Startup-folder shortcuts are added to the same list, so they are deleted in the
                // loop below.
                CleanupStartupGroup(shortcutsToDelete);
            }
            catch (Exception e) {
                Tracer.CleanUp.Error(e, "during startup group cleanup");
            }

			// Remove any registry entries for this application.
			using (RegistryKey apps = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true)) {
                if (apps != null) {
					foreach (string subKey in apps.GetSubKeyNames()) {
						bool found = false;
						using (RegistryKey appKey = apps.OpenSubKey(subKey)) {
							// Any uninstall entry with a non-empty ObrotroID value is removed.
							// This also catches entries that the clean pass failed to uninstall.
							string obrotroId = (string)appKey.GetValue("ObrotroID");
                            found = !string.IsNullOrEmpty(obrotroId);
						}
                        if (found) {
							apps.DeleteSubKeyTree(subKey);
						}
					}
				}
			}

			string[] menueDirectories = {
    			Utils.GetAllUsersStartMenuDir(),
     			Utils.GetAllUsersProgramsDir(),
     			Utils.GetCurrentUserStartMenuDir(),
     			Utils.GetCurrentUserProgramsDir(),
    		};
			string parent;
			foreach (string file in shortcutsToDelete) {
				// The parent is captured before the file is deleted. Empty menu folders above it
				// are then pruned, bounded by the start-menu and programs roots.
				parent = Path.GetDirectoryName(file);
				FileUtils.SafeDeleteFile(file);
				Dazzle.Install.Uninstaller.RemoveEmptyParentFoldersAbove(parent, menueDirectories);
			}

            FileUtils.SafeDeleteDirectory(Config.AnthemStoreDirectory);

			// This repeats the file-association scan with the "Dazzle." prefix, after the apps and
			// the store have been removed.
			CleanFTAByPrefix("Dazzle.");

			FileUtils.SafeDeleteDirectory(Config.BatchFileDir);	// not used on the pc, and we lock up all batch files for execution purposes

            FileUtils.SafeDeleteDirectory(@"%APPDATA%\citrix\dazzle");	// streamd client trash.
        }

        /// <summary>
        /// Clean up any links in startup for the ssp (or anything else) in users profile (other shortcuts now cleaned up by site cleanup code
        /// </summary>
        /// <param name="filesToDelete">receives the shortcut files to delete</param>
        private static void CleanupStartupGroup(IList<string> filesToDelete)
        {
            string startupFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
            IEnumerable<IShortcut> startupGroup = Shortcuts.GetShortcuts(startupFolder, SearchOption.TopDirectoryOnly);

            //'defaults'
            //e7512 make folder safe for get :%LOCALAPPDATA%\Citrix\SelfService\Program Files
            string stubDir = Utils.ExpandEnvironmentVariables(@"%LOCALAPPDATA%\Citrix\SelfService\Program Files");
            // SSP install command creates the ProgramFiles variable, but we need for emebedded process (installcmd.exe)
            string programFiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Citrix\SelfServicePlugin";
            //Fix for failure in some 64 bit operating systems
            string programFiles64 = programFiles.Replace("Program Files", "Program Files (x86)");

            // folders to delete may have changed in between std-ssp and dazzle versions, get all we know of (bug e7313)
            IList<string> sspInstallDirs = new string[] { Config.AnthemInstallDirectory, // this is new dazzle one.
                stubDir, // this is the windows 7 path from std ssp.
                programFiles,
                programFiles64 };


			foreach (IShortcut shortcut in startupGroup) {

                // attempt to remove any thing pointing into a controlled folder
                // we could do better, but they may have been moved from shortcuts in webpage -> address folder to the
                // offline ssp folder which isnt yet implmented, and they are unlikely to be disabled/disconnected
                // shortcuts in this folder anyway.
                string target = shortcut.TargetPath;
                if (!string.IsNullOrEmpty(target)) {
					target = Utils.ExpandEnvironmentVariables(target);
					string dir = Path.GetDirectoryName(target);
					string filename = Path.GetFileName(target);

                    // bug e7313 = item in startup folder points to anthem install dir.


                    if (sspInstallDirs.Contains(dir, StringComparer.OrdinalIgnoreCase)
                     && filename.Equals("selfserviceplugin.exe", StringComparison.OrdinalIgnoreCase)) {

						filesToDelete.Add(shortcut.Location);

					}
				}
			}
		}

		/// <summary>
		/// Find all shortcuts we may want to delete (searching the start menu, quick launch and desktop including their subfolders)
		/// </summary>
		private static IEnumerable<IShortcut> ListAllShortcutsForPotentialRemoval() {
			string startMenuFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.StartMenu);
			string quickLaunchFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch");
			string desktopFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);


			// globally and or local machine nested shortcuts
			IEnumerable<IShortcut> startMenuGroup = Shortcuts.GetShortcuts(startMenuFolder, SearchOption.AllDirectories);
			IEnumerable<IShortcut> quickLaunchGroup = Shortcuts.GetShortcuts(quickLaunchFolder, SearchOption.AllDirectories);
			// windows 7 quick launch shortcuts remain in their subfolders
			IEnumerable<IShortcut> desktopGroup = Shortcuts.GetShortcuts(desktopFolder, SearchOption.AllDirectories);
			IEnumerable<IShortcut> allShortcuts = startMenuGroup.Concat(quickLaunchGroup).Concat(desktopGroup);
			return allShortcuts;
		}

        /// <summary>
        /// Remove any files that have no meaning
        /// </summary>
        public static void RemoveLegacyFiles()
        {
            // e8003: Specific to Dazzle build 56 - remove 'charms' that would make build 56 auto-install again.
            if (!Directory.Exists(Config.AnthemStoreDirectory)) {
                return;
            }

            try {
                // Only files directly inside the store directory are checked. Subfolders are not
                // searched.
                string[] children = Directory.GetFiles(Config.AnthemStoreDirectory);
                foreach (string child in children) {
                    string filename = Path.GetFileName(child);
                    if (filename.StartsWith("Backup-", StringComparison.OrdinalIgnoreCase) &&
                        filename.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) {
                        FileUtils.SafeDeleteFile(child);
                    }
                }
            }
            catch (Exception e) {
                Tracer.CleanUp.Error(e, "deleting file");
            }
        }


		/// <summary>
		/// the merge modules for these items were not  TAM, and hrefore not removed, but being dirty we can remove them anyway (we leave stubs for .ica files in place to keep asscociation!) bug e7610
		/// </summary>
		public static void RemoveFTA_Dirty() {
			// e7694 stale locations	(HKLM instead of per user, even if not admin at the time of install) in case any of this stuff does not clean up!

			using (RegistryKey classesKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true)) {
				CleanClasses(classesKey);
			}
		}

		private static void CleanClasses(RegistryKey key)
		{
            try {
                string[] subKeys = key.GetSubKeyNames();
                foreach (string subKey in subKeys) {
					// A subkey whose name contains "dazzle", in any case, is deleted whole and not
					// descended into. Every other subkey is scanned recursively.
					if (subKey.ToLower().Contains("dazzle")) {
						Console.Out.WriteLine("- Remove key " + key.Name + @"\" + subKey);
						try {
							key.DeleteSubKeyTree(subKey);
						}
						catch (Exception) {
							Console.Out.WriteLine("! failed to delete sub key");
						}
						continue;
                    }
                    else {
						// OpenSubKey returns null when access is denied. The recursive call then
						// throws on key.Name, and only that branch's catch handles it.
						using (RegistryKey subKeyHandle = key.OpenSubKey(subKey, true)) {
							CleanClasses(subKeyHandle);
						}
					}
				}
				string[] valueNames = key.GetValueNames();
				foreach (string value in valueNames) {
					if (value.ToLower().Contains("dazzle")) {
						Console.Out.WriteLine("- Remove " + key.Name + @"\" + value);
						try {
							key.DeleteValue(value);
						}
						catch (Exception) {
							Console.Out.WriteLine("! failed to delete value");
						}
						continue;
					}
					object contents = key.GetValue(value);
					string svalue = contents as string;
					// A value is also removed when its string data mentions "dazzle", for example
					// a default handler that points at a Dazzle progid. Non-string data is left
					// alone.
					if (svalue != null && svalue.ToLower().Contains("dazzle")) {
						Console.Out.WriteLine("- Remove " + key.Name + @"\" + value);
						try {
							key.DeleteValue(value);
						}
						catch (Exception) {
							Console.Out.WriteLine("! failed to delete value");
						}
					}
				}
			}
			catch (Exception e) {
                Tracer.CleanUp.Error(e, "Cleaning registry " + key.Name);
            }
		}




		/// <summary>
		/// Remove all local (cached or legacy files from the standard ica areas,  (this is the clean part)
		/// </summary>
		public static void RemoveCachedData() {
			FileUtils.SafeDeleteDirectory(Config.CacheDirectory);
			FileUtils.SafeDeleteDirectory(Config.RawCacheDir);
			FileUtils.SafeDeleteDirectory(Config.ImageCacheDir);
			FileUtils.SafeDeleteDirectory(Config.TempDirectory);
			FileUtils.SafeDeleteDirectory(Config.AnthemLocalStoreDirectory);
		}

        public static void CleanUserConfig()
        {
            // The HKCU InstallDir value is read. If it is absent or empty, the whole HKCU Dazzle
            // key is deleted. Otherwise only the Sites subkey and two values are removed, and the
            // rest is kept.
            bool isPerMachine = !string.IsNullOrEmpty((string)RegUtils.GetValue(false, @"Software\Obrotro\Dazzle", "InstallDir", null));
            if (!isPerMachine)
            {
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Dazzle", false);
            }
            else {
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Dazzle\Sites", false);
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Dazzle", "FirstRunInstallDate");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Dazzle", "FTAShortcut");
            }
        }
    }

    public static class ReceiverCoreActions
    {
        public static void CleanUserConfig() {
            // When the per-user uninstall entry exists, only the listed subkeys and values are
            // removed. Otherwise the whole HKCU Receiver key is deleted.
            bool isPerUser = RegUtils.HasRegKey(false, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ObrotroOnlinePluginPackWeb");
            Tracer.CleanUp.Trace("ReceiverCore.CleanUserConfig isPerUser={0}", isPerUser);

            if (!isPerUser) {
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver", false);
            }
            else {

                // subset (there is lots more here!
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\CtxAccount", false);
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\SR", false);
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\InstallDetect", false);
                RegUtils.DeleteSubKeyTree(Registry.CurrentUser, @"Software\Obrotro\Receiver\Inventory", false);

                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "EnableFTU");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ConnectivityStatusMessage");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "UpgradeDone");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "VPNInstalled");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "VPNIsFB");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "VPNConnected");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "NetworkConnectivity");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "PrimaryDomain");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "CertRootKey");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "PendingUpdateCheck");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "PendingUpdateCheckFlags");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ToasterDockedHorizontal");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "LastToasterX");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ToasterDockedVertical");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "LastToasterY");
                RegUtils.DeleteHKCUValue(@"Software\Obrotro\Receiver", "ShowActiveApps");
            }
            //data stores.
            FileUtils.SafeDeleteDirectory(@"%LOCALAPPDATA%\Citrix\Receiver");
        }
    }
}
