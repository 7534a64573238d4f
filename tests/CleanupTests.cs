using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Dazzle.Tests
{
    public class CleanupTests : IDisposable
    {
        const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        const string Dazzle = @"Software\Obrotro\Dazzle";
        const string IcaClient = @"Software\Obrotro\ICA Client";
        static readonly string Desktop = Path.Combine(Sandbox.Root, "Desktop");

        public CleanupTests()
        {
            Sandbox.Init();
            Dispose();
            // Windows always has this key; the reset expects it.
            Registry.CurrentUser.CreateSubKey(@"Software\Classes").Close();
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro", false);
            Registry.CurrentUser.DeleteSubKeyTree(Uninstall + @"\TestApp", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.obtest", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Obrotro", false);
            if (Directory.Exists(Sandbox.Root))
                Directory.Delete(Sandbox.Root, true);
        }

        static bool Exists(RegistryKey hive, string key)
        {
            using (RegistryKey k = hive.OpenSubKey(key))
                return k != null;
        }

        static string Folder(string windowsStyle)
        {
            string folder = Utils.ExpandEnvironmentVariables(windowsStyle);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "data.txt"), "data");
            return folder;
        }

        [Fact]
        public void CurrentUserResetRemovesTheUsersReceiverData()
        {
            Sandbox.Set(Registry.CurrentUser, Dazzle, "PrimaryStore", "Store");
            Sandbox.Set(Registry.CurrentUser, @"Software\Obrotro\Receiver", "EnableFTU", 1);
            // An empty ObrotroID is left by the dirty pass, so only the uninstall removes the app.
            Sandbox.Set(Registry.CurrentUser, Uninstall + @"\TestApp", "ObrotroID", "");
            Sandbox.Set(Registry.CurrentUser, @"Software\Classes\.obtest", "", "DazzleDefaultFTA.obtest");
            Sandbox.Set(Registry.CurrentUser, @"Software\Classes\.obtest", "DazzleFTAChoice", "Store");
            Sandbox.Set(Registry.CurrentUser, @"Software\Classes\.obtest", "Other", "kept");
            string store = Folder(@"%APPDATA%\Obrotro\SelfService");
            string stubs = Folder(@"%APPDATA%\Obrotro\SelfService\Stubs");
            string cache = Folder(@"%LOCALAPPDATA%\Obrotro\SelfService\Cache");
            string authManager = Folder(@"%LOCALAPPDATA%\Citrix\AuthManager\Data");
            string receiver = Folder(@"%LOCALAPPDATA%\Citrix\Receiver");
            Directory.CreateDirectory(Desktop);
            ShortcutFile.Write(Path.Combine(Desktop, "Store app.lnk"), Path.Combine(store, "app.exe"), null);
            ShortcutFile.Write(Path.Combine(Desktop, "Stub app.lnk"), null, Path.Combine(stubs, "app.ico"));
            ShortcutFile.Write(Path.Combine(Desktop, "Other.lnk"), "/usr/bin/other", Path.Combine(stubs, "app.ico"));

            Cleanup.Control.Cleanup(false, false);

            Assert.False(Exists(Registry.CurrentUser, Dazzle));
            Assert.False(Exists(Registry.CurrentUser, @"Software\Obrotro\Receiver"));
            Assert.False(Exists(Registry.CurrentUser, Uninstall + @"\TestApp"));
            using (RegistryKey fileType = Registry.CurrentUser.OpenSubKey(@"Software\Classes\.obtest"))
                Assert.Equal(new[] { "Other" }, fileType.GetValueNames());
            Assert.False(File.Exists(Path.Combine(Desktop, "Store app.lnk")));
            Assert.False(File.Exists(Path.Combine(Desktop, "Stub app.lnk")));
            Assert.True(File.Exists(Path.Combine(Desktop, "Other.lnk")));
            Assert.False(Directory.Exists(store));
            Assert.False(Directory.Exists(cache));
            Assert.False(Directory.Exists(authManager));
            Assert.True(File.Exists(Path.Combine(receiver, "data.txt")));
        }

        [Fact]
        public void CurrentUserResetKeepsAPerMachineInstallsSettings()
        {
            Sandbox.Set(Registry.CurrentUser, Dazzle, "InstallDir", @"C:\Program Files\Obrotro\SelfServicePlugin");
            Sandbox.Set(Registry.CurrentUser, Dazzle, "FirstRunInstallDate", "2026-01-01");
            Sandbox.Set(Registry.CurrentUser, Dazzle, "FTAShortcut", "1");
            Sandbox.Set(Registry.CurrentUser, Dazzle + @"\Sites\Store", "Name", "Store");
            Sandbox.Set(Registry.CurrentUser, Dazzle + @"\Native\TestApp", "ObrotroID", "TestApp");

            Cleanup.Control.Cleanup(false, false);

            using (RegistryKey dazzle = Registry.CurrentUser.OpenSubKey(Dazzle))
                Assert.Equal(new[] { "InstallDir" }, dazzle.GetValueNames());
            Assert.False(Exists(Registry.CurrentUser, Dazzle + @"\Sites"));
            Assert.False(Exists(Registry.CurrentUser, Dazzle + @"\Native\TestApp"));
        }

        [Fact]
        public void AllUsersResetResetsTheLockdownAndTheMachinesIcaSettings()
        {
            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                Sandbox.Set(hive, Cleanup.Control.ControlPath, "ClipboardAllowed", "0");
                Sandbox.Set(hive, IcaClient + @"\Connections", "Last", "server");
            }

            Cleanup.Control.Cleanup(true, false);

            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                Assert.Equal("*", RegistryValue(hive, Cleanup.Control.ControlPath, "ClipboardAllowed"));
                Assert.False(Exists(hive, IcaClient + @"\Connections"));
            }
        }

        [Fact]
        public void CurrentUserResetLeavesTheMachinesIcaSettings()
        {
            Sandbox.Set(Registry.LocalMachine, IcaClient + @"\Connections", "Last", "server");
            Sandbox.Set(Registry.CurrentUser, IcaClient + @"\Connections", "Last", "server");

            Cleanup.Control.Cleanup(false, false);

            Assert.True(Exists(Registry.LocalMachine, IcaClient + @"\Connections"));
            Assert.False(Exists(Registry.CurrentUser, IcaClient + @"\Connections"));
        }

        static object RegistryValue(RegistryKey hive, string key, string name)
        {
            using (RegistryKey k = hive.OpenSubKey(key))
                return k.GetValue(name);
        }

        [Theory]
        [InlineData(@"Software\Obrotro\Dazzle")]
        [InlineData(@"Software\Obrotro\Receiver")]
        [InlineData(@"Software\Obrotro\AuthManager")]
        [InlineData(@"Software\Obrotro\ICA Client")]
        public void EachMachineProductKeyIsAPerMachineInstall(string key)
        {
            Assert.False(Cleanup.Control.HasPerMachineInstallOrSettings());

            Registry.LocalMachine.CreateSubKey(key).Close();

            Assert.True(Cleanup.Control.HasPerMachineInstallOrSettings());
        }
    }
}
