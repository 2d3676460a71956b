/*
 * Appends text entries and exception summaries to a per-day text file in a configurable folder,
 * catching any failure so logging never throws to callers. Both public Log overloads route into
 * WriteToLog, which creates the folder if needed and appends to the day's file under a shared
 * lock. The exception overload first reads a stack frame, chosen by the skip count, to record the
 * calling method and class names.
 */
using System;
using System.IO;
using System.Diagnostics;


namespace Logging
{
    public static class Logger
    {
        static private string logFolder = @".\Logs";

        public static string LogFolder
        {
            get
            {
                return logFolder;
            }
            set
            {
                logFolder = value;
            }
        }

        static object logLock = new object();
        /// <summary>
        /// A value of 1 skips Log's own frame, so the recorded frame is Log's direct caller; raise
        /// it when Log is reached through wrapper methods.
        /// </summary>
        static int numOfFramesToSkipToGetCaller = 1;

        public static int NumOfFramesToSkipToGetCaller
        {
            get
            {
                return numOfFramesToSkipToGetCaller;
            }
            set
            {
                numOfFramesToSkipToGetCaller = value;
            }
        }
        static private void WriteToLog(string strToWrite)
        {
            try
            {
                if (!Directory.Exists(LogFolder))
                {
                    Directory.CreateDirectory(LogFolder);
                }
                lock (logLock)
                {
                    // One file per day, named from today's culture-dependent short date with
                    // slashes turned into dots.
                    String path = Path.Combine(logFolder, "log_" + DateTime.Today.ToShortDateString().Replace(@"/", @".") + ".txt");
                    // Checked before appending, because AppendText creates the file and the check
                    // would then always be true.
                    bool fileExisted = File.Exists(path);
                    StreamWriter w = File.AppendText(path);
                    // Existing files get a blank separator line before the new entry.
                    if (fileExisted)
                    {
                        w.WriteLine("");
                    }
                    w.WriteLine(strToWrite);
                    w.Close();
                }
            }
            catch
            {
            }
        }
        static public void Log(Exception ex)
        {
            try
            {
                StackFrame sf = new StackFrame(NumOfFramesToSkipToGetCaller);
                string callerMethodName = GetCallerMethodName(sf);
                string callerClassName = GetCallerClassName(sf);
                WriteToLog(string.Format("{0}, in function: {1}, in class: {2},{3}, stack trace: {4}", DateTime.Now, callerMethodName, callerClassName, ex.Message, ex.StackTrace));
                // this way we are sure no exception is thrown so program won't ever stop due to an exception in catch code
            }
            catch
            { 
            }            
        }

        static private string GetCallerMethodName(StackFrame frame)
        {
            try
            {
                return frame.GetMethod().Name;
            }
            catch
            {
                // Covers a null method, for example when the skip count reaches past the stack
                // depth.
                return string.Empty;
            }
        }

        static private string GetCallerClassName(StackFrame frame)
        {
            try
            {
                return frame.GetMethod().DeclaringType.Name;
            }
            catch
            {
                return string.Empty;
            }
        }
        static public void Log(string str)
        {
            try
            {
                WriteToLog(str);
                // this way we are sure no exception is thrown so program won't ever stop due to an exception in catch code
            }
            catch
            { 
            }            
        }
    }
}
