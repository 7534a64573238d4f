/*
 * Runs the startup checks and, when a clean-up flag is given on the command line, performs the
 * clean-up without showing the window. A second copy started from the same executable posts the
 * "CleanupSetFocus" message to every top-level window of the first copy and quits, and the first
 * copy's window answers that message by activating itself. Otherwise tracing starts, the
 * configuration switches are checked, and the `-asAdmin`, `-cleanAll`, `-cleanUser` and
 * `-noRestart` flags are handled. Only a start with no clean-up flag reaches the base startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dazzle;
using System.Diagnostics;
using Dazzle.DB;

namespace Cleanup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : Application
    {
        //! override void OnStartup
        /*! Intializes the application (usually first thing to run)*/
        protected override void OnStartup(StartupEventArgs e)
        {
            List<IntPtr> windowList;

            // The same string gives the same message id in every process, so both copies and the
            // window hook agree on the id without sharing it.
            uint RrmShowMainWindow = NativeMethods.RegisterWindowMessage("CleanupSetFocus");
            // Runs only on Windows 6.1 or later: 6.0 is skipped, while 6.1 and 10.0 pass.
            if ((Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 1) || Environment.OSVersion.Version.Major > 6)
            {
                try
                {
                    // Any exception from this native call is swallowed, so startup carries on
                    // without the explicit id.
                    NativeMethods.SetCurrentProcessExplicitAppUserModelID("Obrotro.Receiver.X1");
                }
                catch { }
            }
            Process currentProcess = Process.GetCurrentProcess();
            Process[] allProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
            string tracingConfig;
            bool reboot;

            // Another copy of this program is already running, so it is brought forward and this
            // one quits before tracing or any reset starts.
            if (allProcesses.Length > 1)
            {
                bool anotherCopyRunning = false;
                foreach (Process checkProcess in allProcesses)
                {
                    // Processes with the same name but a different executable path are left alone, and
                    // so are those whose path can't be read (another user's, or one with higher rights).
                    string checkFileName;
                    try
                    {
                        checkFileName = checkProcess.MainModule.FileName;
                    }
                    catch
                    {
                        continue;
                    }

                    if (checkFileName.Equals(currentProcess.MainModule.FileName))
                    {
                        // The current process also matches its own path, so the id check keeps it
                        // from counting as another copy.
                        anotherCopyRunning |= checkProcess.Id != currentProcess.Id;
                        windowList = new List<IntPtr>();
                        // The callback collects each window owned by the matched process and
                        // returns true so enumeration goes on through all windows.
                        NativeMethods.EnumWindows(delegate(IntPtr hwnd, int lParam)
                        {
                            int procId = 0;
                            NativeMethods.GetWindowThreadProcessId(hwnd, out procId);
                            if (procId == checkProcess.Id)
                            {
                                windowList.Add(hwnd);
                            }

                            return true;
                        },
                        0);

                        foreach (IntPtr window in windowList)
                        {
                            NativeMethods.PostMessage(window, RrmShowMainWindow, IntPtr.Zero, IntPtr.Zero);
                        }
                    }
                }
                if (anotherCopyRunning)
                {
                    // The return stops tracing and the clean-up flags from running in the copy
                    // that is quitting.
                    App.Current.Shutdown();
                    return;
                }
            }

            // Tracing gets the default configuration only when auto-trace is on; otherwise it gets
            // null.
            tracingConfig = Config.AutoTrace ? Config.DefaultTracingConfiguration : null;

            TraceModule.Init(Config.AnthemTraceDirectory, "log.conf", "CleanUp", e.Args, tracingConfig);                
            // A restart follows the clean-up unless `-noRestart` is passed.
            reboot = !(e.Args.Contains("-noRestart"));

            // This check runs before any flag is read, so a disabled reset shows an error and
            // exits with -1, even for an elevated relaunch.
            if (!Config.EnableFactoryReset)
            {
                MessageBox.Show(Resource.Disabled, Resource.ObrotroReceiver, MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(-1);
            }

            // `-asAdmin` marks the elevated relaunch started from the window. If that process is
            // not actually elevated, it exits with 0 and cleans nothing.
            if ((e.Args.Contains("-asAdmin")) && (!Control.IsRunningAsAdmin))
            {
                Environment.Exit(0);
            }

            // `-cleanAll` is tested first, so passing both flags runs only the all-machine
            // clean-up, and only when the configuration allows it.
            if (e.Args.Contains("-cleanAll"))
            {
                if (!Config.AllowAllMachineReset)
                {
                    MessageBox.Show(Resource.Disabled, Resource.ObrotroReceiver, MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(-1);
                }

                Control.Cleanup(true, reboot);
                
                Environment.Exit(0);
            }
            else if (e.Args.Contains("-cleanUser"))
            {
                Control.Cleanup(false, reboot);

                Environment.Exit(0);
            }

            // Reached only when no clean-up flag was given, so only then does normal window
            // startup go ahead.
            base.OnStartup(e);
        }
    }
}
