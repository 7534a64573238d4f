using System.Diagnostics;
using System.IO;

namespace Dazzle.DB
{
    /// <summary>
    /// Starts tracing for one program.
    /// </summary>
    public static class TraceModule
    {
        /// <summary>
        /// Writes the trace to "module.log" in dir when dir holds the file confName, or when a
        /// default configuration is given. Otherwise no trace file is added. args are the
        /// program's own command line.
        /// </summary>
        public static void Init(string dir, string confName, string module, string[] args, string defaultConfig)
        {
            if (defaultConfig == null && !File.Exists(Path.Combine(dir, confName)))
                return;

            Directory.CreateDirectory(dir);
            Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(dir, module + ".log"), module));
            Trace.AutoFlush = true;
            Trace.WriteLine(module + " " + string.Join(" ", args), "Start");
        }
    }
}
