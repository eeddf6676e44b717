/*
 * Audit entries go to one log4net logger shared by every call: each public method builds its text
 * through Format and only the log level differs, with one warning overload also handing the logger
 * an exception; EventWrapper just holds the source enum.
 */
using System;
using log4net;

namespace ElraNo.net.obteren.arrow.schedule.run
{
    /// <summary>
    /// Where an audited event comes from.
    /// </summary>
    public static class EventWrapper
    {
        public enum EVENT_SOURCE
        {
            AUTO_TAG,
            AUTO_TAG_SERVER
        }
    }

    /// <summary>
    /// Writes audit entries (what was done, by which part, with what outcome) to the log.
    /// </summary>
    public static class Auditor
    {
        public enum MODULE
        {
            AUTO_TAG,
            DATASOURCE,
            EVENT,
            EVENT_RUN
        }

        public enum OPERATION
        {
            GENERAL,
            INIT,
            CREATE,
            UPDATE,
            DELETE,
            RUN
        }

        /// <summary>
        /// Every entry uses this logger, so the log configuration for the Auditor type decides
        /// which entries are written.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(Auditor));

        public static void LogInfo(EventWrapper.EVENT_SOURCE source, MODULE module, OPERATION operation, string message)
        {
            log.Info(Format(source, module, operation, message));
        }

        public static void LogWarn(EventWrapper.EVENT_SOURCE source, MODULE module, OPERATION operation, string message)
        {
            log.Warn(Format(source, module, operation, message));
        }

        public static void LogWarn(EventWrapper.EVENT_SOURCE source, MODULE module, OPERATION operation, string message, Exception ex)
        {
            // The exception goes to the logger as its own argument, not folded into the message
            // text.
            log.Warn(Format(source, module, operation, message), ex);
        }

        private static string Format(EventWrapper.EVENT_SOURCE source, MODULE module, OPERATION operation, string message)
        {
            // Enum values format as their names: AUTO_TAG, DATASOURCE, RUN and "started" give
            // "AUTO_TAG/DATASOURCE/RUN: started".
            return String.Format("{0}/{1}/{2}: {3}", source, module, operation, message);
        }
    }
}
