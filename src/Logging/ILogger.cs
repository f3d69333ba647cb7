using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    /// <summary>
    /// Writes messages at the levels the library uses; format and args follow string.Format.
    /// </summary>
    public interface ILogger
    {
        void Debug(string format, params object[] args);

        void Information(string format, params object[] args);

        void InformationException(string message, Exception exception);
    }
}
