/*
 * Appends timestamped text lines to a log file and reports its own failures to the Windows
 * Application event log. Initialize creates the folder and stores the file path and a fresh line
 * queue in static fields, so one call configures logging for every caller in the process.
 * RecordEvent prefixes a timestamp, AppendEventLog hands the line to LogLine, and LogLine queues
 * it. Whichever thread obtains the lock on the path drains the whole queue into the file. Until
 * Initialize has stored a path, lines are accepted and dropped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;

namespace TalviTo.LifeScience.Database
{
    public class Logger
    {
        #region "Constructors"
        public Logger()
        {
        }
        #endregion

        private string m_Error;

        #region "Public methods"
        /// <summary>
        /// Replaces the queue on every call, so lines still queued from earlier are lost. The path
        /// is joined with a backslash, for example folder "C:\Logs" and name "db.log" give
        /// "C:\Logs\db.log". On failure Error holds the exception text and any earlier path stays
        /// in place.
        /// </summary>
        public bool Initialize(string folder, string logName)
        {
            m_LogLineQueue = new Queue<string>();
            try
            {
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                m_LogFile = string.Format(@"{0}\{1}", folder, logName);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to setup database service logging. Exception={0}", ex.ToString());
                return false;
            }
            return true;
        }
        public string Error
        {
            get
            {
                return m_Error;
            }
        }
        #endregion


        #region "Private methods"

        /// <summary>
        /// Uses the assembly title as the event source. Every exception is swallowed, including one
        /// from a missing title attribute, so this method never throws and may write nothing.
        /// </summary>
        public static void WriteToEventLog(string sMsg, EventLogEntryType nType = EventLogEntryType.Error)
        {
            try
            {
                Assembly oAssembly = Assembly.GetExecutingAssembly();
                AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(oAssembly, typeof(AssemblyTitleAttribute));
                using (System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog())
                {
                    eventLog.Log = "Application";
                    eventLog.Source = titleAttribute.Title;
                    eventLog.WriteEntry(sMsg, nType);
                }

            }
            catch (Exception)
            {
            }
        }

        private static void WriteError(string info)
        {
            WriteToEventLog(info, EventLogEntryType.Error);
        }

        // Define the queue
        private static Queue<string> m_LogLineQueue;
        private static string m_LogFile;
        private static StreamWriter m_LogWriter;

        /// <summary>
        /// Returns true without writing when no path is set, so callers cannot tell a dropped line
        /// from a written one.
        /// </summary>
        private static bool LogLine(string sLine)
        {
            if (string.IsNullOrEmpty(m_LogFile)) return true;
            bool ownLockForLog = false;
            try
            {
                // Grab queue
                Queue<string> lineQueue = m_LogLineQueue;
                // Lock access to the queue during queue object insertion into the queue
                lock (lineQueue)
                {
                    // Enqueue  line into the log queue
                    m_LogLineQueue.Enqueue(sLine);
                }
                // TryEnter does not wait. If another thread holds the lock, this call returns
                // after queueing, and the holding thread writes the line because its loop keeps
                // reading until the queue is empty.
                ownLockForLog = Monitor.TryEnter(m_LogFile);
                if (ownLockForLog)
                {

                    // Opens the file in append mode for each drain and closes it afterwards, so
                    // the file is not held open between writes.
                    m_LogWriter = new StreamWriter(m_LogFile, true);
                    while (true)
                    {
                        string sLogLine = null;
                        lock (lineQueue)
                        {
                            // Check the log line queue for entries
                            if (m_LogLineQueue.Count > 0)
                            {
                                // Get the log entry
                                sLogLine = m_LogLineQueue.Dequeue();
                            }
                            else
                            {
                                // Leaves the drain loop only while the queue lock is held. A line
                                // that arrives after this check stays queued until the next call
                                // that gets the file lock.
                                break;
                            }
                        }
                        // Check if the log entry is valid
                        if (!string.IsNullOrEmpty(sLogLine))
                        {
                            // Log the entry
                            m_LogWriter.WriteLine(sLogLine);
                        }
                    }
                    m_LogWriter.Close();
                    m_LogWriter = null;

                }
                // True means the line was queued, whether or not this thread wrote it to the file.
                return true;
            }
            catch (Exception xp)
            {
                Logger.WriteToEventLog(string.Format("{0}-{1}", Assembly.GetExecutingAssembly().GetName().Name, xp.Message));
                return false;
            }
            finally
            {
                // Releases the lock only if TryEnter took it. The lock is held on the path string
                // object itself.
                if (ownLockForLog) Monitor.Exit(m_LogFile);
            }
        }


        /// <summary>
        /// Writes the message unchanged and ignores LogLine's result. LogLine already catches its
        /// own errors, so this catch only covers what escapes it.
        /// </summary>
        public static void AppendEventLog(string msg)
        {
            try
            {
                LogLine(msg);
            }
            catch (Exception xp)
            {
                WriteToEventLog(string.Format("{0}-{1}", Assembly.GetExecutingAssembly().GetName().Name, xp.Message), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Output lines look like "yyyyMMdd HH:mm:ss, message" in local time with a 24-hour clock.
        /// The caption only appears in the event log entry written on failure.
        /// </summary>
        public static void RecordEvent(string msg)
        {
            string sCaption = "RecordEvent";
            try
            {
                msg = string.Format("{0}, {1}",
                    DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), msg);
                AppendEventLog(msg);
            }
            catch (Exception xp)
            {
                WriteToEventLog(string.Format("{0}-{1}: Exception={2}",
                    Assembly.GetExecutingAssembly().GetName().Name, sCaption, xp.Message));
            }
        }
        #endregion
    }
}
