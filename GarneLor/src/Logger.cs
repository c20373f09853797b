/*
 * Static entry point that lets any code log without holding a service: each method forwards its
 * arguments unchanged to one shared ILoggingService. InfoFormatted maps to the interface's
 * InfoFormat.
 */
using System;

namespace GarneLor
{
    /// <summary>
    /// 日志入口，每个调用交给 NLogLoggingService
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Created during type initialization; if its constructor throws, every Logger call throws
        /// TypeInitializationException.
        /// </summary>
        private static readonly ILoggingService _service = new NLogLoggingService();

        public static void Debug(object message)
        {
            _service.Debug(message);
        }

        public static void Info(object message)
        {
            _service.Info(message);
        }

        public static void InfoFormatted(string format, params object[] args)
        {
            _service.InfoFormat(format, args);
        }

        public static void Warn(object message)
        {
            _service.Warn(message);
        }

        public static void Error(object message)
        {
            _service.Error(message);
        }

        public static void Error(object message, Exception exception)
        {
            _service.Error(message, exception);
        }
    }
}
