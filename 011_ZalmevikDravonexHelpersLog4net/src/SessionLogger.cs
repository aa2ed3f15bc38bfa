/*
 * Wraps a log4net ILog so that every message is prefixed with a session id, written as "(id) text"
 * using the FORMAT pattern. The static factory looks up a named logger through LogHelper and
 * passes it, with the id, to the constructor. Each level method then forwards to the matching ILog
 * call. The format-style methods pass the caller's format and arguments as a single ArgsFormat
 * object, while the overloads that take an object and an exception build the prefixed string
 * themselves with string.Format. SessionId can be changed at any time and only affects later
 * calls.
 */
using Zalmevik.Dravonex.Core;
using log4net;
using log4net.Core;
using System;

namespace Zalmevik.Dravonex.Helpers.Log4net
{
    public class SessionLogger
    {
        private readonly ILog m_logger;
        private string m_sessionId;
        /// <summary>
        /// Slot 0 takes the session id and slot 1 the message, so id "42" and message "ready"
        /// produce "(42) ready".
        /// </summary>
        private const string FORMAT = "({0}) {1}";

        public string SessionId
        {
            get { return m_sessionId; }
            set { m_sessionId = value; }
        }

        /// <summary>
        /// Instantiate a new SessionLogger object that prefixes each logged message with the given session id.
        /// </summary>
        /// <param name="logName">the configured log to use</param>
        /// <param name="sessionId">the session id to use when logging</param>
        /// <returns>a SessionLogger object writing to the configured log</returns>
        public static SessionLogger GetSessionLogger(string logName, string sessionId)
        {
            return new SessionLogger(LogHelper.GetLogger(logName), sessionId);
        }

        public SessionLogger(ILog logger, string sessionId)
        {
            m_logger = logger;
            m_sessionId = sessionId;
        }

        public void InfoFormat(string format, params object[] args)
        {
            // The format and its args travel together as one object in slot 1, so the caller's
            // format is combined with its args through ArgsFormat, not through log4net's own
            // pattern.
            m_logger.InfoFormat(FORMAT, m_sessionId, new ArgsFormat(format, args));
        }

        public void Info(string message)
        {
            // Passes the plain message as a format with no arguments, so it takes the same
            // ArgsFormat path as InfoFormat.
            InfoFormat(message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            m_logger.DebugFormat(FORMAT, m_sessionId, new ArgsFormat(format, args));
        }

        public void Debug(object message)
        {
            // Unlike the format methods, this builds the prefixed string before the logger is
            // called, so the formatting work happens even when Debug output is disabled.
            string messageString = string.Format(FORMAT, m_sessionId, message);
            m_logger.Debug(messageString);
        }

        public void Debug(string message)
        {
            DebugFormat(message);
        }

        public void WarnFormat(string format, params object[] args)
        {
            m_logger.WarnFormat(FORMAT, m_sessionId, new ArgsFormat(format, args));
        }

        public void Warn(string message)
        {
            WarnFormat(message);
        }

        public void Warn(object message, Exception exception)
        {
            string messageString = string.Format(FORMAT, m_sessionId, message);
            // The exception is passed to log4net as its own argument and kept out of the prefixed
            // text.
            m_logger.Warn(messageString, exception);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            m_logger.ErrorFormat(FORMAT, m_sessionId, new ArgsFormat(format, args));
        }

        public void Error(string message)
        {
            ErrorFormat(message);
        }

        public void Error(object message, Exception exception)
        {
            string messageString = string.Format(FORMAT, m_sessionId, message);
            m_logger.Error(messageString, exception);
        }

        public void VerboseDebugFormat(string format, params object[] args)
        {
            // The verbose levels get the same "(id) text" prefix as the standard levels.
            m_logger.VerboseDebugFormat(FORMAT, m_sessionId, new ArgsFormat(format, args));
        }

        public void VerboseDebug(string message)
        {
            VerboseDebugFormat(message);
        }

        public void VerboseInfoFormat(string format, params object[] args)
        {
            m_logger.VerboseInfoFormat(FORMAT, m_sessionId, new ArgsFormat(format, args));
        }
        public void VerboseWarnFormat(string format, params object[] args)
        {
            m_logger.VerboseWarnFormat(FORMAT, m_sessionId, new ArgsFormat(format, args));
        }
        public void VerboseErrorFormat(string format, params object[] args)
        {
            m_logger.VerboseErrorFormat(FORMAT, m_sessionId, new ArgsFormat(format, args));
        }
    }
}
