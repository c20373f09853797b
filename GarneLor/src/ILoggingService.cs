/*
 * The logging contract Logger forwards to; Error optionally takes an exception, and InfoFormat
 * takes a format string with its arguments.
 */
using System;

namespace GarneLor
{
    /// <summary>
    /// 日志服务
    /// </summary>
    public interface ILoggingService
    {
        void Debug(object message);

        void Info(object message);

        void InfoFormat(string format, params object[] args);

        void Warn(object message);

        void Error(object message);

        void Error(object message, Exception exception);
    }
}
