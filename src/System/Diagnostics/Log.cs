/*
 * Static trace logger whose state lives in static fields shared by every caller: formatting flags,
 * an optional Windows Installer session, a console switch and a file listener with its path. Each
 * public method is marked Conditional("TRACE"), so calls to it disappear from builds without that
 * symbol. makeLn assembles a tab-separated line, and _traceLn sends it to the installer session
 * under msiLock and, when useConsole is set, to the console. StartOnce prepares a log path,
 * SwitchToFile moves the current log file, and StartWriter and StopWriter attach and detach the
 * Trace listener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Deployment.WindowsInstaller;
using EmbeddedUI.Extensions;
using System.IO;

namespace System.Diagnostics
{
    public class Log
    {
        /// <summary>
        /// Hours to microseconds, for example 14:03:07.123456.
        /// </summary>
        private const string timeFormat = "HH:mm:ss.ffffff";

        /// <summary>
        /// Null means no file listener is attached; currentPath holds the file that listener writes
        /// to.
        /// </summary>
        private static TextWriterTraceListener logListener = null;
        private static string currentPath = null;
        private static string currentIdent = null;
        private static bool autoFlush = true;
        private static bool useConsole = false;

        /// <summary>
        /// Each flag switches one field of the line built by makeLn.
        /// </summary>
        private static bool logVerbose = false;
        private static bool logCallerName = true;
        private static bool logDateTime = true;
        private static bool logThreadId = true;
        private static bool logIdentField = true;
        private static bool logLineType = true;

        /// <summary>
        /// Both assignment and logging take msiLock, so a line is never sent while the session
        /// reference is being replaced; passing null to UseMsiLog stops forwarding.
        /// </summary>
        private static Session msiSession = null;
        private static object msiLock = new object();

        [Conditional("TRACE")]
        public static void UseMsiLog(Session msi)
        {
            lock (msiLock)
            {
                msiSession = msi;
            }
        }


        /// <summary>
        /// Acts only while no listener exists: it expands %VAR% references, makes the path absolute
        /// and, unless append is true, deletes any existing file there.
        /// </summary>
        [Conditional("TRACE")]
        public static void StartOnce(string logPath, bool append = false)
        {
            if (logListener == null)
            {

                logPath = Environment.ExpandEnvironmentVariables(logPath);
                logPath = System.IO.Path.GetFullPath(logPath);
                if (!append && System.IO.File.Exists(logPath))
                {
                    System.IO.File.Delete(logPath);
                }
            }
        }

        [Conditional("TRACE")]
        public static void SwitchToFile(string newPath)
        {
            newPath = Environment.ExpandEnvironmentVariables(newPath);
            newPath = System.IO.Path.GetFullPath(newPath);
            // Nothing happens when the expanded, absolute path already equals the current one.
            if (newPath.PathEquals(currentPath))
            {
                return;
            }

            // With a listener attached, the file at currentPath is moved to newPath, first
            // deleting any file already at newPath so the move cannot collide.
            if (logListener != null)
            {
                string oldPath = currentPath;
                if (System.IO.File.Exists(newPath))
                {
                    System.IO.File.Delete(newPath);
                }
                System.IO.File.Move(oldPath, newPath);
            }
        }

        /// <summary>
        /// Records the path before registering the listener, and applies autoFlush to both Trace
        /// and Debug so lines reach the file without an explicit flush.
        /// </summary>
        [Conditional("TRACE")]
        private static void StartWriter(string logPath)
        {
            logListener = new TextWriterTraceListener(logPath);
            currentPath = logPath;

            Trace.Listeners.Add(logListener);
            Trace.AutoFlush = autoFlush;
            Debug.AutoFlush = autoFlush;
        }

        [Conditional("TRACE")]
        private static void StopWriter()
        {
            if (logListener != null)
            {
                // Removing the listener before closing it keeps later Trace writes from reaching a
                // closed writer; resetting the field to null lets StartOnce act again.
                Trace.Listeners.Remove(logListener);
                logListener.Flush();
                logListener.Close();
                logListener = null;

                if (useConsole)
                {
                    Console.Out.Flush();
                    Console.Error.Flush();
                }
            }
        }

        [Conditional("TRACE")]
        public static void Ident(string str)
        {
            // Null, empty or whitespace input clears the ident, which leaves that column empty in
            // makeLn.
            if (string.IsNullOrWhiteSpace(str))
            {
                currentIdent = null;
            }
            else
            {
                currentIdent = str;
            }
        }

        [Conditional("TRACE")]
        private static void colorLn(string type)
        {
            // The managed thread id picks the colour: ids 0 to 11 index the array, so thread 3
            // gets Blue, and any other id gets White.
            int t = Thread.CurrentThread.ManagedThreadId;
            ConsoleColor[] cols = {
            ConsoleColor.DarkGray,
            ConsoleColor.Gray,
            ConsoleColor.Blue,
            ConsoleColor.Green,
            ConsoleColor.Cyan,
            ConsoleColor.Red,
            ConsoleColor.Magenta,
            ConsoleColor.Yellow,
            ConsoleColor.DarkGreen,
            ConsoleColor.DarkCyan,
            ConsoleColor.DarkMagenta,
            ConsoleColor.DarkYellow,
        };
            if (t >= 0 && t < cols.Length)
            {
                Console.ForegroundColor = cols[t];
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.White;
            }
            // FAIL and WARN lines also get a dark red or dark yellow background.
            if (type == "FAIL") Console.BackgroundColor = ConsoleColor.DarkRed;
            if (type == "WARN") Console.BackgroundColor = ConsoleColor.DarkYellow;
        }

        /// <summary>
        /// With all flags on, thread 5, ident "Setup" and caller "App.Run", a WARN line reads
        /// "14:03:07.123456\tWARN\tSetup\tt5&gt;\tApp.Run\t\tdesc"; the caller field adds its own
        /// trailing tab, hence two tabs before desc. depth is handed to StackHelper.CallerName to
        /// choose the reported frame.
        /// </summary>
        private static string makeLn(string type, string desc, int depth = 3)
        {
            string sep = "\t";
            string ret = string.Empty;
            if (logDateTime)
            {
                ret += DateTime.Now.ToString(timeFormat);
            }
            if (logLineType)
            {
                ret += sep + type.ToSafeStr();
            }
            if (logIdentField)
            {
                ret += sep;
                if (currentIdent != null)
                {
                    ret += currentIdent.ToSafeStr();
                }
            }
            if (logThreadId)
            {
                int t = Thread.CurrentThread.ManagedThreadId;
                ret += sep + "t" + t + ">";
            }
            if (logCallerName)
            {
                ret += sep + StackHelper.CallerName(depth).ToSafeStr();
                ret += sep;
            }
            if (desc != null) ret += sep + desc;
            return ret;
        }

        [Conditional("TRACE")]
        private static void _traceLn(string type, string desc, int depth = 3)
        {
            // Adding one skips this method's own stack frame, so the caller name still points at
            // the code that called the public logging method.
            string line = makeLn(type, desc, depth + 1);

            lock (msiLock)
            {
                if (msiSession != null)
                {
                    msiSession.TryLog(line);
                }
            }

            // ResetColor restores the console colours after the line is written, such as those set
            // by colorLn.
            if (useConsole)
            {
                Console.WriteLine(line);
                Console.ResetColor();
            }
        }

        [Conditional("TRACE")]
        private static void traceLn(string type, string desc, int depth = 3)
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }

        [Conditional("TRACE")]
        public static void This(string desc = null)
        {
        }

        [Conditional("TRACE")]
        public static void Info(string desc = null)
        {
        }

        [Conditional("TRACE")]
        public static void Value(string propName, object propValue)
        {
            // Produces text of the form "name: value".
            string val = propName.ToSafeStr() + ": " + propValue.ToSafeStr();
        }

        [Conditional("TRACE")]
        public static void SafeValue(string propName, Func<object> getValue)
        {
            try
            {
                // The getter runs inside the try block, so an exception it throws becomes "name:
                // <Failed>: message" instead of reaching the caller.
                string val = propName.ToSafeStr() + ": " + getValue.Invoke().ToSafeStr();
            }
            catch (Exception ex)
            {
                string val = propName.ToSafeStr() + ": " + "<Failed>" + ": " + ex.Message;
            }
        }

        [Conditional("TRACE")]
        public static void Verbose(string desc, bool condition = true)
        {
        }

        [Conditional("TRACE")]
        public static void BeginThis(string desc = null)
        {
        }

        [Conditional("TRACE")]
        public static void EndThis(string desc = null)
        {
        }

        /// <summary>
        /// A single shared stopwatch: a second BeginTimer restarts it, so timings cannot nest.
        /// </summary>
        private static Stopwatch timer = null;

        [Conditional("TRACE")]
        public static void BeginTimer(string desc = null)
        {
            timer = Stopwatch.StartNew();
        }

        /// <summary>
        /// BeginTimer must have run first; otherwise timer is null and Stop throws.
        /// </summary>
        [Conditional("TRACE")]
        public static void EndTimer()
        {
            timer.Stop();
            var ms = timer.ElapsedMilliseconds;
        }

        [Conditional("TRACE")]
        private static void justFail(string desc)
        {
        }

        [Conditional("TRACE")]
        public static void FailIf(bool condition, string desc)
        {
        }

        [Conditional("TRACE")]
        public static void Fail(Exception ex, bool verbose = true)
        {
            // Puts the message in backticks, then a blank line, then the full exception text
            // including its stack trace.
            string desc = "`" + ex.Message + "`" + Environment.NewLine + Environment.NewLine + ex.ToString();
        }

        [Conditional("TRACE")]
        public static void Fail(string desc)
        {
        }

        [Conditional("TRACE")]
        public static void Warn(string desc)
        {
        }

        [Conditional("TRACE")]
        public static void WarnIf(bool cond, string desc)
        {
        }

    }
}
