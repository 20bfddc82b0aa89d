using System;

namespace IXVEVO.JamServices.Libraries.Wpp
{

    /// <summary>
    /// Default implementation (against required interface) of a service-level log implementation.
    /// </summary>
    internal class Tracer : ITracer
    {
        private readonly string type;
        private readonly ITracerSupport support;
        private readonly TracerLevel logLevel;
        private readonly string hostName;

        /// <summary>
        /// Constructor accepts the type string that will be connected to the log source.
        /// </summary>
        /// <param name="type">The implementer name of this API to add to the log</param>
        /// <param name="tracerSupport">The component-specific user-provided tracer to use for log output.</param>
        /// <exception cref="ArgumentNullException">When provided tracerSupport is null</exception>
        public Tracer(string type, ITracerSupport tracerSupport)
        {
            // Both checks run before any field is set, so a null argument leaves no partly built
            // tracer.
            Guard.ArgumentNotNull(type, "type");
            Guard.ArgumentNotNull(tracerSupport, "tracerSupport");

            this.type = type;
            this.support = tracerSupport;
            // The level and host name are read once here, so a later change to the support
            // object's Level does not affect this tracer.
            this.logLevel = tracerSupport.Level;
            this.hostName = support.HostName;
        }

        /// <summary>
        /// Logs the msg and e.Message and e.StackTrace to ERROR
        /// </summary>
        /// <param name="msg">As much detail as possible in a log entry</param>
        /// <param name="e">A exception to log properties from</param>
        public void ErrorMsg(string msg, Exception e)
        {
            // The message, the exception text and the stack trace go out as three separate
            // WriteLine calls; e must not be null, and a null StackTrace, as on an exception never
            // thrown, is passed through to the writer.
            if (this.IsErrorEnabled)
            {
                this.WriteFormattedMessage(msg, "ERROR");
                this.WriteMessage(e.Message);
                this.WriteMessage(e.StackTrace);
            }
        }

        /// <summary>
        /// Logs the msg to ERROR 
        /// </summary>
        /// <param name="msg">As much detail as possible in a log entry</param>
        public void ErrorMsg(string msg)
        {
            if (this.IsErrorEnabled)
            { 
                this.WriteFormattedMessage(msg, "ERROR");
            }
        }

        /// <summary>
        /// Logs the msg to WARNING
        /// </summary>
        /// <param name="msg">As much detail as possible in a log entry</param>
        public void WarningMsg(string msg)
        {
            if (this.IsWarnEnabled)
            { 
                this.WriteFormattedMessage(msg, "WARN");
            }
        }

        /// <summary>
        /// Logs the msg to INFO
        /// </summary>
        /// <param name="msg">As much detail as possible in a log entry</param>
        public void InfoMsg(string msg)
        {
            if (this.IsInfoEnabled)
            { 
                this.WriteFormattedMessage(msg, "INFO");
            }
        }

        /// <summary>
        /// Logs the msg to DEBUG
        /// </summary>
        /// <param name="msg">As much detail as possible in a log entry</param>
        public void DebugMsg(string msg)
        {
            if (this.IsDebugEnabled)
            { 
                this.WriteFormattedMessage(msg, "DEBUG");
            }
        }

        /// <summary>
        /// Logs the msg to VERBOSE
        /// </summary>
        /// <param name="msg">As much detail as possible in a log entry</param>
        public void VerboseMsg(string msg)
        {
            if (this.IsVerboseEnabled)
            { 
                this.WriteFormattedMessage(msg, "VERBOSE");
            }
        }

        /// <summary>
        /// Writes a log detail to the selected target for this implementation
        /// </summary>
        /// <param name="msg">The message to log</param>
        /// <param name="level">The type or label associated with the log entry</param>
        private void WriteFormattedMessage(string msg, string level)
        {
            this.support.WriteLine($"{level} {this.hostName} {this.type}: {msg}");
        }

        /// <summary>
        /// Writes a log detail to the selected target for this implementation
        /// </summary>
        /// <param name="msg">The message to log</param>
        private void WriteMessage(string msg)
        {
            this.support.WriteLine(msg);
        }

        /// <summary>
        /// Is IsVerboseEnabled output enabled for this level? 
        /// </summary>
        public bool IsVerboseEnabled
        {
            get
            {
                // Each IsXEnabled check lists its own level plus every more detailed one, so a
                // more detailed setting always includes the less detailed outputs; a level not
                // listed, such as one below FATAL, disables that output.
                return (this.logLevel == TracerLevel.VERBOSE)
                    || (this.logLevel == TracerLevel.ALL);
            }
        }

        /// <summary>
        /// Is IsDebugEnabled output enabled for this level? 
        /// </summary>
        public bool IsDebugEnabled
        {
            get
            {
                // Adding a new level means updating every check it should enable, since the rule
                // is spelled out per property rather than by comparing values.
                return (this.logLevel == TracerLevel.DEBUG)
                    || (this.logLevel == TracerLevel.VERBOSE)
                    || (this.logLevel == TracerLevel.ALL);
            }
        }

        /// <summary>
        /// Is IsInfoEnabled output enabled for this level? 
        /// </summary>
        public bool IsInfoEnabled
        {
            get
            {
                return (this.logLevel == TracerLevel.INFO)
                    || (this.logLevel == TracerLevel.DEBUG)
                    || (this.logLevel == TracerLevel.VERBOSE)
                    || (this.logLevel == TracerLevel.ALL);
            }
        }

        /// <summary>
        /// Is WarnEnabled output enabled for this level? 
        /// </summary>
        public bool IsWarnEnabled
        {
            get
            {
                return (this.logLevel == TracerLevel.WARN)
                    || (this.logLevel == TracerLevel.INFO)
                    || (this.logLevel == TracerLevel.DEBUG)
                    || (this.logLevel == TracerLevel.VERBOSE)
                    || (this.logLevel == TracerLevel.ALL);
            }
        }

        /// <summary>
        /// Is ErrorEnabled output enabled for this level? 
        /// </summary>
        public bool IsErrorEnabled
        {
            get
            {
                return (this.logLevel == TracerLevel.ERROR)
                    || (this.logLevel == TracerLevel.WARN)
                    || (this.logLevel == TracerLevel.INFO)
                    || (this.logLevel == TracerLevel.DEBUG)
                    || (this.logLevel == TracerLevel.VERBOSE)
                    || (this.logLevel == TracerLevel.ALL);
            }
        }

        /// <summary>
        /// Is FatalEnabled output enabled for this level? 
        /// </summary>
        public bool IsFatalEnabled
        {
            get
            {
                // FATAL is the least detailed level here; no shown method writes at FATAL, so this
                // check only reports the setting.
                return (this.logLevel == TracerLevel.FATAL)
                    || (this.logLevel == TracerLevel.ERROR)
                    || (this.logLevel == TracerLevel.WARN)
                    || (this.logLevel == TracerLevel.INFO)
                    || (this.logLevel == TracerLevel.DEBUG)
                    || (this.logLevel == TracerLevel.VERBOSE)
                    || (this.logLevel == TracerLevel.ALL);
            }
        }
    }
}
