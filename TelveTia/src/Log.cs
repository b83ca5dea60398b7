/*
 * Sends informational, warning and error messages either to the Windows event log or to a daily
 * text file, based on a static flag that defaults to the event log until init changes it. The i, w
 * and e methods check the flag on every call, so a later init call redirects all messages after
 * it. File writes are serialized by a lock, and any exception there is traced rather than thrown.
 * Messages use composite formatting, so fmt and args follow string.Format rules.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows.Forms;

namespace TelveTia
{
    public static class Log
    {
        /// <summary>
        /// Because this starts as true, messages logged before init is called go to the event log.
        /// </summary>
        private static bool m_UseWindowsEventLog = true;

        /// <summary>
        /// Passing true selects the event log and false selects the daily file for every later i, w
        /// and e call.
        /// </summary>
        public static void init(bool WriteWindowsEventLog)
        {
            m_UseWindowsEventLog = WriteWindowsEventLog;
        }

        private static readonly object m_LockObject = new object();
        public static void writeLog(string level, string fmt, params object[] args)
        {
            lock (m_LockObject)
            {
                try
                {
                    // The file goes in the process's current working directory, which may not be
                    // the executable's folder.
                    string curdir = Directory.GetCurrentDirectory();
                    string appname = AppDomain.CurrentDomain.FriendlyName;
                    DateTime curTimeNow = DateTime.Now;
                    DateTime curTimeLocal = curTimeNow.ToLocalTime();
                    // The file name includes the local date, so each day gets its own file.
                    string pathname = Path.Combine(curdir, appname +
                        curTimeLocal.ToString("yyyyMMdd") + ".log");
                    curTimeNow = DateTime.Now;
                    curTimeLocal = curTimeNow.ToLocalTime();

                    // Each entry is one line: the level, the local time to milliseconds, a colon,
                    // then the message, ending with "\n". AppendAllText creates the file when the
                    // day's first entry arrives.
                    File.AppendAllText(pathname, level + " " +
                        curTimeLocal.ToString("yyyyMMdd HH:mm:ss.fff") + ": " +
                        string.Format(fmt, args) + "\n");
                }
                catch (UnauthorizedAccessException ex)
                {
                    Trace.WriteLine(ex.Message);
                }
                catch (IOException ex)
                {
                    Trace.WriteLine(ex.Message);
                }
                catch (SecurityException ex)
                {
                    Trace.WriteLine(ex.Message);
                }
                catch (ArgumentException ex)
                {
                    Trace.WriteLine(ex.Message);
                }
                catch (Exception ex)
                {
                    // This catch also receives a FormatException from string.Format, so a
                    // malformed fmt is traced instead of reaching the caller.
                    Trace.WriteLine(ex.Message);
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Creating a missing event source needs administrative rights; without them the
        /// SecurityException is traced and the message dropped, so logging never throws to the
        /// caller. If the source already exists, its registered log name is used instead of the
        /// default.
        /// </summary>
        public static void writeEvent(EventLogEntryType level, string fmt, params object[] args)
        {
            // These names apply only when the source is missing and must be created.
            string logName = "Obsalin Service Reporting";
            string source = "ObsalinServiceReporting-APIs";
            // Every entry carries the same event id and category, so entries can be told apart
            // only by level and text.
            int eid = 1100;
            short catg = 1;

            try
            {
                if (EventLog.SourceExists(source))
                    logName = EventLog.LogNameFromSourceName(source, ".");
                else
                    EventLog.CreateEventSource(source, logName);
            }
            catch (SecurityException ex)
            {
                Trace.WriteLine(ex.Message);
                return;
            }

            using (EventLog el = new EventLog())
            {
                el.Source = source;
                el.Log = logName;
                el.WriteEntry(string.Format(fmt, args), level, eid, catg);
            }
        }

        public static void i(string fmt, params object[] args)
        {
            if (m_UseWindowsEventLog) writeEvent(EventLogEntryType.Information, fmt, args);
            else writeLog("INFO", fmt, args);
        }

        public static void w(string fmt, params object[] args)
        {
            if (m_UseWindowsEventLog) writeEvent(EventLogEntryType.Warning, fmt, args);
            else writeLog("WARN", fmt, args);
        }

        public static void e(string fmt, params object[] args)
        {
            // "ERR " has a trailing space so all three level tags are four characters wide and the
            // timestamps line up.
            if (m_UseWindowsEventLog) writeEvent(EventLogEntryType.Error, fmt, args);
            else writeLog("ERR ", fmt, args);
        }
    }
}
