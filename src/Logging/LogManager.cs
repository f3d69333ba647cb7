using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    /// <summary>
    /// Hands out loggers that write through System.Diagnostics.Trace, so a caller's trace listener
    /// receives each message with its level and the name of the class that logged it.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Returns a logger named after the class whose code calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            return new TraceLogger(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }

        private class TraceLogger : ILogger
        {
            private readonly string _name;

            public TraceLogger(string name)
            {
                _name = name;
            }

            public void Debug(string format, params object[] args)
            {
                Write("Debug", string.Format(format, args));
            }

            public void Information(string format, params object[] args)
            {
                Write("Information", string.Format(format, args));
            }

            public void InformationException(string message, Exception exception)
            {
                Write("Information", message + Environment.NewLine + exception);
            }

            private void Write(string level, string message)
            {
                Trace.WriteLine($"{level} {_name}: {message}");
            }
        }
    }
}
