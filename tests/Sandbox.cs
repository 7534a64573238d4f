using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The tests share the registry, the environment and the trace listeners.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dazzle.Tests
{
    /// <summary>
    /// Points %APPDATA%, %LOCALAPPDATA% and the desktop at a new temporary folder, once for all
    /// tests.
    /// </summary>
    static class Sandbox
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "dazzle-tests-" + Guid.NewGuid().ToString("N"));

        static Sandbox()
        {
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "Roaming"));
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "Local"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(Root, "Desktop"));
        }

        public static void Init()
        {
        }

        /// <summary>
        /// Sets a registry value, making its key as needed.
        /// </summary>
        public static void Set(RegistryKey hive, string key, string name, object value)
        {
            using (RegistryKey k = hive.CreateSubKey(key))
                k.SetValue(name, value);
        }
    }

    /// <summary>
    /// Collects the trace lines written while it is open.
    /// </summary>
    sealed class TraceCapture : TraceListener
    {
        public readonly List<string> Lines = new List<string>();

        public TraceCapture()
        {
            Trace.Listeners.Add(this);
        }

        public override void Write(string message) { lock (Lines) Lines.Add(message); }
        public override void WriteLine(string message) { lock (Lines) Lines.Add(message); }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
