namespace Dazzle.Model
{
    /// <summary>
    /// A resource provider's shortcut and install settings.
    /// </summary>
    public interface IProviderSettings
    {
        bool AutoRemoveUnsubscribedApps { get; set; }
        bool AutoInstallSubscribedApps { get; set; }
        bool UnsubscribeOnUninstall { get; set; }
        bool UseCategoryAsStartMenuPath { get; }
        bool UseLegacyIconForFTA { get; }
        string StartMenuRootUnderPrograms { get; }
        string DesktopRoot { get; }
        string DesktopNameFormatString { get; }
        string StartMenuNameFormatString { get; }
        bool HideStore { get; set; }
        bool PutShortcutsInStartMenu { get; }
        bool PutShortcutsOnDesktop { get; }
        bool SilentlyUninstallRemovedResources { get; }
        bool DontWarnOfRemovedResources { get; }
        bool DontCreateAddRemoveEntry { get; }
        bool AutoReinstallModifiedApps { get; }
        bool TreatAsMandatory { get; }
        bool UseLegacyStore { get; }
        bool IsMandatory { get; set; }

        void ReInit(string regkey);
    }
}
