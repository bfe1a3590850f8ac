/*
 * Writes method-entry, return-value and error traces to a text file, gated by a static log level.
 * Each public call checks the level, shows null values as "(null)", and passes lines to logIt,
 * which opens the file on first use.
 */
using System;
using System.IO;

namespace SeldaNex
{
    enum LogLevel { NONE, TRACE };

    static class Log
    {
        /// <summary>
        /// Starts at NONE, so every logging call writes nothing until the level is set to TRACE.
        /// </summary>
        static LogLevel logLevel = LogLevel.NONE;
        static TextWriter streamWriter = null;

        internal static void EnterMethod(string methodName, params object[] parameters)
        {
            if (!logLevel.Equals(LogLevel.NONE))
            {
                logIt("Method:" + methodName);
                if (parameters != null)
                {
                    logIt("\tParameters:");
                    foreach (var param in parameters)
                    {
                        logIt("\t" + GetDisplayValue(param));
                    }
                }
            }
        }

        internal static void LeaveMethod(string returnValue)
        {
            if (!logLevel.Equals(LogLevel.NONE))
            {
                logIt("\tReturns: ");
                logIt(GetDisplayValue(returnValue));
            }
        }

        internal static void LogError(string error)
        {
            if (!logLevel.Equals(LogLevel.NONE))
            {
                logIt("ERROR: " + GetDisplayValue(error));
            }
        }

        static object GetDisplayValue(Object param)
        {
            return param != null ? param : "(null)";
        }

        static void logIt(object str)
        {
            // The writer is opened lazily; if opening fails it stays null, the message is dropped,
            // and the next call tries again.
            if(streamWriter == null)
            {
                createStream();
            }

            if (streamWriter != null)
            {
                streamWriter.WriteLine(str);
                // Flushing after each line keeps the file up to date even if the writer is never
                // closed.
                streamWriter.Flush();
            }
        }

        private static void createStream()
        {
            try
            {
                string filename = Environment.GetEnvironmentVariable("HOMEDRIVE") + Environment.GetEnvironmentVariable("HOMEPATH") +
                    "\\Desktop\\seldanex.log";
                // FileMode.Create truncates any existing log, replacing its contents.
                Stream stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
                streamWriter = new StreamWriter(stream);
            }
            catch (Exception e)
            {
                // Failures are printed rather than thrown, so a logging problem does not reach the
                // caller.
                Console.WriteLine(e);
            }
        }
    }
}
