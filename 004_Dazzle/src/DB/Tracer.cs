using System;
using System.Diagnostics;
using System.Globalization;

namespace Dazzle.DB
{
    /// <summary>
    /// The kind of work a traced block does.
    /// </summary>
    public enum TraceKind
    {
        General,
        Network,
    }

    /// <summary>
    /// One trace category. Every message goes to System.Diagnostics.Trace, prefixed with the
    /// category name.
    /// </summary>
    public sealed class Tracer
    {
        public static readonly Tracer CleanUp   = new Tracer("CleanUp");
        public static readonly Tracer Icon      = new Tracer("Icon");
        public static readonly Tracer Misc      = new Tracer("Misc");
        public static readonly Tracer DServices = new Tracer("DServices");

        readonly string category;

        Tracer(string category)
        {
            this.category = category;
        }

        public void Trace(string format, params object[] args)
        {
            Write("", format, args);
        }

        public void Error(string format, params object[] args)
        {
            Write("ERROR ", format, args);
        }

        public void Error(Exception e, string format, params object[] args)
        {
            Write("ERROR ", format, args);
            Write("ERROR ", e.ToString());
        }

        /// <summary>
        /// Traces the start of a block; disposing the result traces its end.
        /// </summary>
        public IDisposable Block(string format, params object[] args)
        {
            return Block(TraceKind.General, format, args);
        }

        public IDisposable Block(TraceKind kind, string format, params object[] args)
        {
            string message = Format(format, args);
            Write("> ", "[" + kind + "] " + message);
            return new BlockEnd(() => Write("< ", "[" + kind + "] " + message));
        }

        void Write(string prefix, string format, params object[] args)
        {
            System.Diagnostics.Trace.WriteLine(prefix + Format(format, args), category);
        }

        /// <summary>
        /// A message without args is taken as it is, since it may hold braces.
        /// </summary>
        static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
                return format;
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        sealed class BlockEnd : IDisposable
        {
            Action end;

            internal BlockEnd(Action end)
            {
                this.end = end;
            }

            public void Dispose()
            {
                if (end != null)
                    end();
                end = null;
            }
        }
    }
}
