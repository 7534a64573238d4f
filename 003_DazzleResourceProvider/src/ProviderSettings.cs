/*
 * Reads provider configuration from the Windows registry into cached fields, and writes a few of
 * those settings back. Every property getter except IsMandatory first calls Load, which runs only
 * while loaded is false and then fills each field from the keys in a fixed order. The current
 * field value is passed as the fallback. ReInit points the object at another per-user key and
 * clears loaded, so the next getter reloads. The setters change the cached field and also write
 * the value to the per-user key. A non-empty start menu folder is cleaned by
 * RemoveSpecialCharacters and ValidateDirectory before it is used.
 */
using System.Collections.Generic;
using System.Linq;
using Dazzle.DB;
using Dazzle.Model;
using Microsoft.Win32;

namespace Dazzle.ResourceProvider
{
    public class ProviderSettings : IProviderSettings
    {
        /// <summary>
        /// Each constant is a registry value name used by Load, and by SetReg for the four settable
        /// properties. The constant pTreatAsMandatory reads the value named "AllAppsAreMandatory",
        /// not a name matching the constant.
        /// </summary>
        const string pUseCategoryAsStartMenuPath    = "UseCategoryAsStartMenuPath";
        const string pLegacyFtaIcons                = "LegacyFtaIcons";
        const string pHideStore                     = "HideStore";
        const string pStartMenuDir                  = "StartMenuDir";
        const string pDesktopDir                    = "DesktopDir";
        const string pPutShortcutsInStartMenu       = "PutShortcutsInStartMenu";
        const string pPutShortcutsOnDesktop         = "PutShortcutsOnDesktop";
        const string pDesktopNameFormatString       = "DesktopNameFormatString";
        const string pStartMenuNameFormatString     = "StartMenuNameFormatString";
        const string pSilentlyUninstallRemovedResources  = "SilentlyUninstallRemovedResources";
        const string pDontWarnOfRemovedResources    = "DontWarnOfRemovedResources";
        const string pDontCreateAddRemoveEntry      = "DontCreateAddRemoveEntry";
        const string pAutoReinstallModifiedApps     = "AutoReinstallModifiedApps";
        const string pTreatAsMandatory              = "AllAppsAreMandatory";
        const string pAutoRemoveUnsubscribedApps    = "AutoRemoveUnsubscribedApps";
        const string pAutoInstallSubscribedApps     = "AutoInstallSubscribedApps";
        const string pUnsubscribeOnUninstall        = "UnsubscribeOnUninstall";
        const string pUseLegacyStore                = "UseLegacyStore";

        /// <summary>
        /// A path under HKEY_CURRENT_USER. When it is null, that key is neither read in Load nor
        /// written in SetReg.
        /// </summary>
        string regkey;
        bool loaded;  // Means almost "Immutable"

        /// <summary>
        /// Reports whether a load has run. It does not say whether that load succeeded.
        /// </summary>
        internal bool IsLoaded { get { return loaded; } }

        #region Default
        static IProviderSettings _default;
        /// <summary>
        /// Lazily creates one shared instance with a null regkey, so it reads only the fixed keys
        /// and its setters write nothing.
        /// </summary>
        public static IProviderSettings Default
        {
            get
            {
                if (_default == null)
                    _default = new ProviderSettings(null);
                return _default;
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Field initializers are only the first fallbacks. After a Load or ReInit, the last loaded
        /// value becomes the fallback for the next Load.
        /// </summary>
        bool _AutoRemoveUnsubscribedApps = true;
        public bool AutoRemoveUnsubscribedApps
        {
            get { Load(); return _AutoRemoveUnsubscribedApps; }
            // Setting a value does not mark the object loaded. If no getter has run yet, a later
            // Load reads the registry again and replaces this field.
            set
            {
                _AutoRemoveUnsubscribedApps = value;
                SetReg(pAutoRemoveUnsubscribedApps, value);
            }
        }

        bool _AutoInstallSubscribedApps = true;
        public bool AutoInstallSubscribedApps
        {
            get { Load(); return _AutoInstallSubscribedApps; }
            set
            {
                _AutoInstallSubscribedApps = value;
                SetReg(pAutoInstallSubscribedApps, value);
            }
        }

        bool _UnsubscribeOnUninstall = true;
        public bool UnsubscribeOnUninstall
        {
            get { Load(); return _UnsubscribeOnUninstall; }
            set
            {
                _UnsubscribeOnUninstall = value;
                SetReg(pUnsubscribeOnUninstall, value);
            }
        }

        bool _UseCategoryAsStartMenuPath = true;
        public bool UseCategoryAsStartMenuPath
        {
            get { Load(); return _UseCategoryAsStartMenuPath; }
        }

        bool _UseLegacyIconForFTA;
        public bool UseLegacyIconForFTA
        {
            get { Load(); return _UseLegacyIconForFTA; }
        }

        string _StartMenuRootUnderPrograms = "";
        public string StartMenuRootUnderPrograms
        {
            get { Load(); return _StartMenuRootUnderPrograms; }
        }

        string _DesktopRoot = "";
        public string DesktopRoot
        {
            get { Load(); return _DesktopRoot; }
        }

        string _DesktopNameFormatString;
        public string DesktopNameFormatString
        {
            get { Load(); return _DesktopNameFormatString; }
        }

        string _StartMenuNameFormatString ;
        public string StartMenuNameFormatString
        {
            get { Load(); return _StartMenuNameFormatString ; }
        }
        
        bool _HideStore;
        public bool HideStore
        {
            get { Load(); return _HideStore; }
            set
            {
                _HideStore = value;
                SetReg(pHideStore, value);
            }
        }

        bool _PutShortcutsInStartMenu = true;
        public bool PutShortcutsInStartMenu
        {
            get { Load(); return _PutShortcutsInStartMenu; }
        }

        bool _PutShortcutsOnDesktop;
        public bool PutShortcutsOnDesktop
        {
            get { Load(); return _PutShortcutsOnDesktop; }
        }

        bool _SilentlyUninstallRemovedResources = true;
        public bool SilentlyUninstallRemovedResources
        {
            get { Load(); return _SilentlyUninstallRemovedResources; }
        }

        bool _DontWarnOfRemovedResources = true;
        public bool DontWarnOfRemovedResources
        {
            get { Load(); return _DontWarnOfRemovedResources; }
        }

        bool _DontCreateAddRemoveEntry;
        public bool DontCreateAddRemoveEntry
        {
            get { Load(); return _DontCreateAddRemoveEntry; }
        }

        bool _AutoReinstallModifiedApps = true;
        public bool AutoReinstallModifiedApps
        {
            get { Load(); return _AutoReinstallModifiedApps; }
        }

        bool _TreatAsMandatory;
        public bool TreatAsMandatory
        {
            get { Load(); return _TreatAsMandatory; }
        }

        bool _UseLegacyStore;
        public bool UseLegacyStore
        {
            get { Load(); return _UseLegacyStore; }
        }

        /// <summary>
        /// Held only in memory. It is never read by Load or written to the registry, and its getter
        /// skips Load.
        /// </summary>
        bool _IsMandatory = true;
        public bool IsMandatory
        {
            get { return _IsMandatory; }
            set { _IsMandatory = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Performs no registry access. Reading is deferred to the first property getter.
        /// </summary>
        public ProviderSettings(string regkey)
        {
            this.regkey = regkey; // this could be null
        }

        #endregion

        /// <summary>
        /// Fields keep their current values, which the next Load uses as fallbacks instead of the
        /// initializer defaults.
        /// </summary>
        public void ReInit(string regkey)
        {
            this.regkey = regkey;

            // we dont call load to make things lazy.
            loaded = false;
        }

        #region Load

        /// <summary>
        /// Runs at most once per ReInit cycle. After it sets loaded, every getter returns the
        /// cached fields without touching the registry.
        /// </summary>
        void Load()
        {
            if (loaded)
                return;

            CachedRegistryKey lm = null, clm = null, cu = null, xcu = null, cu2 = null;
            try
            {
                #region Open Registry Keys
                /***************************************************/
                /*               Open the Registry Keys            */
                /***************************************************/
                lm = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey("Software\\Policies\\Obrotro\\Dazzle", false));
                clm = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey("Software\\Obrotro\\Dazzle", false));
                cu = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey("Software\\Obrotro\\Dazzle", false));
                // The per-instance key and the primary store key are included only when their
                // paths are non-null, so either array slot may be null.
                xcu = regkey == null ? null : new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(regkey, false));
                cu2 = Config.PrimaryStoreConfigRegistryKey == null ? null : new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(Config.PrimaryStoreConfigRegistryKey, false));
                #endregion

                // ConfigUtils receives the keys in this order: per-instance user key, primary
                // store key, user settings, machine policy, then machine settings.
                CachedRegistryKey[] keys = new[] { xcu, cu2, cu, lm, clm };

                // Outside self-service mode this true value becomes the fallback passed for
                // DontCreateAddRemoveEntry below. A registry value found for it can still replace
                // it.
                if (!Config.SelfServiceMode)
                    _DontCreateAddRemoveEntry = true;

                _AutoInstallSubscribedApps   = ConfigUtils.GetBoolValue(keys, pAutoInstallSubscribedApps,     _AutoInstallSubscribedApps);
                _AutoRemoveUnsubscribedApps  = ConfigUtils.GetBoolValue(keys, pAutoRemoveUnsubscribedApps,    _AutoRemoveUnsubscribedApps);
                _UnsubscribeOnUninstall      = ConfigUtils.GetBoolValue(keys, pUnsubscribeOnUninstall,        _UnsubscribeOnUninstall);
                _UseCategoryAsStartMenuPath  = ConfigUtils.GetBoolValue(keys, pUseCategoryAsStartMenuPath,    _UseCategoryAsStartMenuPath);
                _UseLegacyIconForFTA         = ConfigUtils.GetBoolValue(keys, pLegacyFtaIcons,                _UseLegacyIconForFTA);
                _HideStore                   = ConfigUtils.GetBoolValue(keys, pHideStore,                     _HideStore);
                _StartMenuRootUnderPrograms  = ConfigUtils.GetStringValue(keys, pStartMenuDir,                _StartMenuRootUnderPrograms);
                _DesktopRoot                 = ConfigUtils.GetStringValue(keys, pDesktopDir,                  _DesktopRoot);
                _PutShortcutsInStartMenu     = ConfigUtils.GetBoolValue(keys, pPutShortcutsInStartMenu,       _PutShortcutsInStartMenu);
                _PutShortcutsOnDesktop       = ConfigUtils.GetBoolValue(keys, pPutShortcutsOnDesktop,         _PutShortcutsOnDesktop);
                _StartMenuNameFormatString   = ConfigUtils.GetStringValue(keys, pStartMenuNameFormatString,   _StartMenuNameFormatString);
                _DesktopNameFormatString     = ConfigUtils.GetStringValue(keys, pDesktopNameFormatString,     _DesktopNameFormatString);
                _SilentlyUninstallRemovedResources = ConfigUtils.GetBoolValue(keys, pSilentlyUninstallRemovedResources, _SilentlyUninstallRemovedResources);
                _DontWarnOfRemovedResources  = ConfigUtils.GetBoolValue(keys, pDontWarnOfRemovedResources,   _DontWarnOfRemovedResources);
                _DontCreateAddRemoveEntry    = ConfigUtils.GetBoolValue(keys, pDontCreateAddRemoveEntry,      _DontCreateAddRemoveEntry);
                _AutoReinstallModifiedApps   = ConfigUtils.GetBoolValue(keys, pAutoReinstallModifiedApps,     _AutoReinstallModifiedApps);
                _TreatAsMandatory            = ConfigUtils.GetBoolValue(keys, pTreatAsMandatory,              _TreatAsMandatory);
                _UseLegacyStore              = ConfigUtils.GetBoolValue(keys, pUseLegacyStore,                _UseLegacyStore);

                Dazzle.DB.Tracer.Misc.Trace("Security BUG Addressed : Do not Create shortcut in startup folder\n");
                // An empty folder skips validation. Otherwise the result may itself become empty
                // when ValidateDirectory rejects the path.
                if (! _StartMenuRootUnderPrograms.Equals(""))
                    _StartMenuRootUnderPrograms = ValidateDirectory(_StartMenuRootUnderPrograms);
            }
            finally
            {
                if (lm != null) lm.Dispose();
                if (clm != null) clm.Dispose();
                if (cu != null) cu.Dispose();
                if (xcu != null) xcu.Dispose();
                if (cu2 != null) cu2.Dispose();
                // Set in finally, so an exception while reading still marks the object loaded.
                // Fields assigned before the failure keep their new values, and the others keep
                // their fallbacks, until ReInit.
                loaded = true;
            }
        }

        /// <summary>
        /// validates the folder
        /// </summary>
        public static string ValidateDirectory(string folder)
        {
            // Rejects a folder whose first segment is "startup", compared case-insensitively after
            // leading backslashes are removed. For example, "\\StartUp\\Tools" gives "".
            // "C:\\Startup" becomes "C\\Startup" after cleaning, and its first segment "c" keeps
            // it.
            Tracer.Misc.Trace("ValidateDirectory Entered\n");

            folder = RemoveSpecialCharacters(folder);

            if (!folder.Equals(""))
            {
                // The lowercased copy is used only for the comparison. The returned folder keeps
                // its original case.
                string directory = folder.TrimStart('\\').ToLower();
                string[] dirArray = directory.Split('\\');
                // Split always returns at least one element, so FirstOrDefault is never null here.
                if (dirArray.FirstOrDefault().Equals("startup"))
                {
                    folder = "";
                }
            }

            Tracer.Misc.Trace("ValidateDirectory Exited\n");

            return folder;
        }


        /// <summary>
        /// RemoveSpecialCharacters
        /// </summary>
        public static string RemoveSpecialCharacters(string folder)
        {
            // The folder must be non-null, because IndexOfAny on null throws. The result has the
            // listed characters removed and is then trimmed.
            Tracer.Misc.Trace("RemoveSpecialCharacters Entered\n");

            // The dot is in the list, so every "." is removed, and relative segments such as ".."
            // disappear.
            char[] specialCharaters = new char[] { ':', '*', '?', '\"', '<', '>', '|', '\r', '\n', '.' };

            int index = folder.IndexOfAny(specialCharaters);

            // Removes one matching character per pass until none remain. For example, "..\\Apps: X
            // " loses both dots and the colon and becomes "\\Apps X " before the trim.
            while (index != -1)
            {
                folder = folder.Remove(index, 1);
                index = folder.IndexOfAny(specialCharaters);
            }

            // The trim runs after removal, so spaces exposed by removing characters at the ends
            // are also dropped.
            folder = folder.Trim();
            Tracer.Misc.Trace("RemoveSpecialCharacters Exited\n");

            return folder;
        }

        #endregion

      

        #region SetReg

        /// <summary>
        /// Every value is stored as a string, so a bool is written as "True" or "False".
        /// </summary>
        void SetReg(string name, object value)
        {
            // Nothing is written when regkey is null or the key does not exist, since OpenSubKey
            // then returns null. The using statement accepts a null key.
            using (RegistryKey key = regkey == null ? null : Registry.CurrentUser.OpenSubKey(regkey, true))
                if (key != null)
                    key.SetValue(name, value.ToString(), RegistryValueKind.String);
        }

        #endregion

    }

}
