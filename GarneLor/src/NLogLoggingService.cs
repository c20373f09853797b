/*
 * Implements ILoggingService on top of NLog, sending every message to the logger named "AlroLio".
 * Each public method checks a per-instance level flag and, if set, forwards to the NLog logger
 * obtained through the Logging property; the Exception overloads pass the exception first and the
 * message as text. The flags are fixed when the instance is built, from whatever logger the shared
 * static field holds at that moment.
 */
using System;
using NLog;

namespace GarneLor
{
    public class NLogLoggingService : ILoggingService
    {
        static NLog.Logger log;

        /// <summary>
        /// These initializers run once per instance: while the static log is still null, which
        /// holds until some instance first reads Logging, every flag is true; later instances copy
        /// the logger's level settings as they stand then, and the flags never change afterwards.
        /// </summary>
        private bool _isDebugEnabled = (log == null) ? true : log.IsDebugEnabled;
        private bool _isInfoEnabled = (log == null) ? true : log.IsInfoEnabled;
        private bool _isWarnEnabled = (log == null) ? true : log.IsWarnEnabled;
        private bool _isErrorEnabled = (log == null) ? true : log.IsErrorEnabled;
        private bool _isFatalEnabled = (log == null) ? true : log.IsFatalEnabled;

        /// <summary>
        /// 初始化一个日志
        /// </summary>
        public NLogLoggingService()
        {

        }

        public void Debug(object message)
        {
            if (IsDebugEnabled)
                Logging.Debug(message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            if (IsDebugEnabled)
                Logging.Debug(format, args);
        }

        public void Error(object message)
        {
            if (IsErrorEnabled)
                Logging.Error(message);
        }

        public void Error(object message, Exception exception)
        {
            if (IsErrorEnabled)
                Logging.Error(exception, message.ToString());
        }

        public void ErrorFormat(string format, params object[] args)
        {
            if (IsErrorEnabled)
                Logging.Error(format, args);
        }

        public void Fatal(object message)
        {
            if (IsFatalEnabled)
                Logging.Fatal(message);
        }

        public void Fatal(object message, Exception exception)
        {
            if (IsFatalEnabled)
                Logging.Fatal(exception, message.ToString());
        }

        public void FatalFormat(string format, params object[] args)
        {
            if (IsFatalEnabled)
                Logging.Fatal(format, args);
        }
        
        public void Info(object message)
        {
            if (IsInfoEnabled)
                Logging.Info(message);
        }

        public void InfoFormat(string format, params object[] args)
        {
            if (IsInfoEnabled)
                Logging.Info(format, args);
        }
        
        public void Warn(object message)
        {
            if (IsWarnEnabled)
                Logging.Warn(message);
        }

        public void Warn(object message, Exception exception)
        {
            if (IsWarnEnabled)
                Logging.Warn(exception, message.ToString());
        }

        public void WarnFormat(string format, params object[] args)
        {
            if (IsWarnEnabled)
                Logging.Warn(format, args);
        }

        /// <summary>
        /// 日志
        /// </summary>
        private NLog.Logger Logging
        {
            // Each read asks LogManager for the named logger and also stores it in the static
            // field, which is what later instances use to seed their flags.
            get { log = LogManager.GetLogger("AlroLio"); return log; }
        }

        /// <summary>
        /// 获取调用的类型
        /// </summary>
        /// <returns></returns>
        private Type GetMethodInvokeType()
        {
            // Walks the current call stack outward from this method and returns the declaring type
            // of the frame just beyond the first frame belonging to Logger, i.e. the code that
            // called into Logger; null when no Logger frame is found.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            System.Diagnostics.StackFrame[] sfs = st.GetFrames();

            for (int i = 0; i < sfs.Length; i++)
            {
                if (sfs[i].GetMethod().DeclaringType == typeof(Logger))
                {
                    return sfs[i + 1].GetMethod().DeclaringType;
                }
            }

            return null;
        }

        public bool IsDebugEnabled
        {
            get { return _isDebugEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return _isInfoEnabled; }
        }

        public bool IsWarnEnabled
        {
            get { return _isWarnEnabled; }
        }

        public bool IsErrorEnabled
        {
            get { return _isErrorEnabled; }
        }

        public bool IsFatalEnabled
        {
            get { return _isFatalEnabled; }
        }
    }
}
