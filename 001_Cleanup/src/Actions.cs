using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dazzle;
using Dazzle.DB;
using Microsoft.Win32;

namespace Cleanup
{
    /// <summary>
    /// Stops the Receiver's programs before a reset and starts the self-service plugin after it.
    /// </summary>
    public static class Actions
    {
        static readonly string[] ReceiverProcesses = { "SelfServicePlugin", "SelfService", "Receiver" };

        /// <summary>
        /// How long the programs are given to close after being asked.
        /// </summary>
        static readonly TimeSpan CloseWait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Asks each running Receiver program to close its main window, then waits a little for
        /// them to exit.
        /// </summary>
        public static void KillProcesses_Clean()
        {
            DateTime until = DateTime.Now + CloseWait;
            foreach (Process process in RunningProcesses())
            {
                using (process)
                {
                    try {
                        Tracer.CleanUp.Trace("Ask {0} ({1}) to close", process.ProcessName, process.Id);
                        if (process.CloseMainWindow()) {
                            TimeSpan left = until - DateTime.Now;
                            process.WaitForExit(Math.Max(0, (int)left.TotalMilliseconds));
                        }
                    }
                    catch (Exception e) {
                        Tracer.CleanUp.Error(e, "Close {0}", process.ProcessName);
                    }
                }
            }
        }

        /// <summary>
        /// Kills the Receiver programs that are still running.
        /// </summary>
        public static void KillProcesses_Dirty()
        {
            foreach (Process process in RunningProcesses())
            {
                using (process)
                {
                    try {
                        Tracer.CleanUp.Trace("Kill {0} ({1})", process.ProcessName, process.Id);
                        process.Kill();
                        process.WaitForExit(1000);
                    }
                    catch (Exception e) {
                        Tracer.CleanUp.Error(e, "Kill {0}", process.ProcessName);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the self-service plugin again, when it is installed.
        /// </summary>
        public static void RestartSSP()
        {
            string ssp = Path.Combine(Config.AnthemInstallDirectory, "SelfServicePlugin.exe");
            if (!File.Exists(ssp)) {
                Tracer.CleanUp.Trace("No {0} to restart", ssp);
                return;
            }

            try {
                Process.Start(ssp).Dispose();
            }
            catch (Exception e) {
                Tracer.CleanUp.Error(e, "Restart {0}", ssp);
            }
        }

        static Process[] RunningProcesses()
        {
            return ReceiverProcesses.SelectMany(Process.GetProcessesByName).ToArray();
        }
    }

    public static class ICAActions
    {
        const string IcaClientKey = @"Software\Obrotro\ICA Client";

        /// <summary>
        /// Removes the ICA Client's saved settings: each subkey but Engine, whose lockdown values
        /// ClearLocalAppRegistrySettings resets. HKLM's are removed only when incPerMachine.
        /// </summary>
        public static void ResetICAConfig(bool incPerMachine)
        {
            ResetICAConfig(Registry.CurrentUser);
            if (incPerMachine)
                ResetICAConfig(Registry.LocalMachine);
        }

        static void ResetICAConfig(RegistryKey hive)
        {
            try {
                using (RegistryKey icaClient = hive.OpenSubKey(IcaClientKey, true)) {
                    if (icaClient == null)
                        return;

                    foreach (string subKey in icaClient.GetSubKeyNames()) {
                        if (!subKey.Equals("Engine", StringComparison.OrdinalIgnoreCase)) {
                            Tracer.CleanUp.Trace("Remove {0}\\{1}", icaClient.Name, subKey);
                            RegUtils.DeleteSubKeyTree(icaClient, subKey, false);
                        }
                    }
                }
            }
            catch (Exception e) {
                Tracer.CleanUp.Error(e, "Resetting ICA Client settings in {0}", hive.Name);
            }
        }
    }
}
