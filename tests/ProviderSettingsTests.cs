using System;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Xunit;

namespace Dazzle.Tests
{
    public class ProviderSettingsTests : IDisposable
    {
        const string Own = @"Software\Obrotro\Tests\Provider";
        const string CurrentUser = @"Software\Obrotro\Dazzle";
        const string Store = @"Software\Obrotro\Dazzle\Sites\TestStore";
        const string Policy = @"Software\Policies\Obrotro\Dazzle";
        const string Machine = @"Software\Obrotro\Dazzle";

        public ProviderSettingsTests()
        {
            Sandbox.Init();
            Dispose();
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Obrotro", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Policies\Obrotro", false);
        }

        [Fact]
        public void EachKeyOverridesTheOnesAfterIt()
        {
            // The value each key gives is the name of that key; the first key in precedence wins.
            string[] names = { "StartMenuNameFormatString", "DesktopNameFormatString", "DesktopDir", "StartMenuDir" };
            Sandbox.Set(Registry.CurrentUser, CurrentUser, "PrimaryStore", "TestStore");
            for (int i = 0; i < names.Length; i++)
            {
                if (i < 1) Sandbox.Set(Registry.CurrentUser, Own, names[i], "own");
                if (i < 2) Sandbox.Set(Registry.CurrentUser, Store, names[i], "store");
                if (i < 3) Sandbox.Set(Registry.CurrentUser, CurrentUser, names[i], "user");
                Sandbox.Set(Registry.LocalMachine, Policy, names[i], "policy");
                Sandbox.Set(Registry.LocalMachine, Machine, names[i], "machine");
            }

            var settings = new ProviderSettings(Own);

            Assert.Equal("own", settings.StartMenuNameFormatString);
            Assert.Equal("store", settings.DesktopNameFormatString);
            Assert.Equal("user", settings.DesktopRoot);
            Assert.Equal("policy", settings.StartMenuRootUnderPrograms);
        }

        [Fact]
        public void MachineKeyAndDwordValuesAreReadAndDefaultsStayOtherwise()
        {
            Sandbox.Set(Registry.LocalMachine, Machine, "PutShortcutsOnDesktop", 1);
            Sandbox.Set(Registry.LocalMachine, Machine, "AutoReinstallModifiedApps", 0);

            var settings = new ProviderSettings(null);

            Assert.True(settings.PutShortcutsOnDesktop);
            Assert.False(settings.AutoReinstallModifiedApps);
            Assert.True(settings.PutShortcutsInStartMenu);
            Assert.False(settings.HideStore);
            Assert.Equal("", settings.StartMenuRootUnderPrograms);
        }

        [Fact]
        public void SetValueIsStoredAsTextUnderItsKeyAndReadBackAfterReInit()
        {
            Registry.CurrentUser.CreateSubKey(Own).Close();
            var settings = new ProviderSettings(Own);

            settings.HideStore = true;
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Own))
            {
                Assert.Equal(RegistryValueKind.String, k.GetValueKind("HideStore"));
                Assert.Equal("True", k.GetValue("HideStore"));
            }

            var other = new ProviderSettings(null);
            other.ReInit(Own);
            Assert.True(other.HideStore);
        }

        [Theory]
        [InlineData("Tools:Set", "ToolsSet")]
        [InlineData(@"\Startup\Apps", "")]
        [InlineData(@"Apps\Startup", @"Apps\Startup")]
        public void StartMenuFolderIsValidated(string configured, string expected)
        {
            Sandbox.Set(Registry.CurrentUser, CurrentUser, "StartMenuDir", configured);

            Assert.Equal(expected, new ProviderSettings(null).StartMenuRootUnderPrograms);
        }
    }
}
