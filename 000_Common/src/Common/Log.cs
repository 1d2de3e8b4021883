/*
 * Appends timestamped, type-tagged lines to a daily file named Log_ plus the yyyyMMdd date, with
 * every write serialized by one lock. Each Write overload funnels into the format overload. That
 * overload opens or rolls the file through OpenFileFor, writes the line, echoes Console entries to
 * standard output, and raises LogRolloverEvent when a new day's file replaced an old one.
 * GetRangeOfLogs finds earlier files by parsing the date back out of their names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Common
{
    /// <summary>
    /// Application log: one text file a day under the Logs folder beside the program.
    /// </summary>
    public static class Log
    {
        public enum Type
        {
            Normal,
            Activity,
            Event,
            MESSAGE,
            DETAIL,
            Console,
            TestTrace,
            IMPORTANT,
            Warning,
            /// <summary>
            /// Aliases share their value with Warning or Error, so the written tag cannot tell them
            /// apart.
            /// </summary>
            WARNING = Warning,
            WARN = Warning,
            Error,
            ERROR = Error,
            ERROR_LOG = Error,
            FAULT,
            CommunicationFailure,
            FAILURE_ANALYSIS,
            CRITICAL,
        }

        private const string FILE_PREFIX = "Log_";
        private const string FILE_DATE_FORMAT = "yyyyMMdd";

        private static readonly object mLock = new object();
        private static readonly string mDirectory = Path.Combine(AppContext.BaseDirectory, "Logs");
        private static StreamWriter mWriter;
        private static DateTime mFileDate;

        /// <summary>
        /// Raised after the log has moved on to a new file.
        /// </summary>
        public static event Action LogRolloverEvent;

        public static void Write(string message)
        {
            Write(Type.Normal, message);
        }

        public static void Write(System.Text.StringBuilder message)
        {
            Write(Type.Normal, message?.ToString());
        }

        public static void Write(Exception e)
        {
            Write(Type.Error, e?.ToString());
        }

        public static void Write(Type type, Exception e)
        {
            Write(type, e?.ToString());
        }

        public static void Write(Type type, string format, params object[] args)
        {
            // Formats only when arguments are given, so a plain message with braces such as "{x}"
            // is written as it stands.
            string message = args == null || args.Length == 0 ? format : string.Format(format ?? string.Empty, args);
            DateTime now = DateTime.Now;
            bool rolledOver;
            lock (mLock)
            {
                rolledOver = OpenFileFor(now);
                mWriter.WriteLine($"{now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}");
            }
            if (type == Type.Console)
            {
                System.Console.WriteLine(message);
            }
            // Raised after the lock is released, so handlers run without blocking other writers.
            if (rolledOver)
            {
                LogRolloverEvent?.Invoke();
            }
        }

        public static void Flush()
        {
            lock (mLock)
            {
                mWriter?.Flush();
            }
        }

        /// <summary>
        /// The log files that hold entries written between start and end, oldest first.
        /// </summary>
        public static List<FileInfo> GetRangeOfLogs(DateTime start, DateTime end)
        {
            // Flushes so the current file holds every entry written so far before it is listed.
            Flush();
            if (!Directory.Exists(mDirectory))
            {
                return new List<FileInfo>();
            }
            // Compares whole days only: a file is kept when the date in its name lies between the
            // dates of start and end, with times ignored. Names whose date does not parse are
            // skipped.
            return new DirectoryInfo(mDirectory).GetFiles(FILE_PREFIX + "*.txt")
                .Select(f => new { File = f, Date = FileDate(f) })
                .Where(f => f.Date != null && f.Date.Value >= start.Date && f.Date.Value <= end.Date)
                .OrderBy(f => f.Date)
                .Select(f => f.File)
                .ToList();
        }

        private static DateTime? FileDate(FileInfo file)
        {
            // A name of exactly "Log_" leaves an empty date part, which fails to parse and yields
            // null.
            string datePart = Path.GetFileNameWithoutExtension(file.Name).Substring(FILE_PREFIX.Length);
            return DateTime.TryParseExact(datePart, FILE_DATE_FORMAT, null, System.Globalization.DateTimeStyles.None, out DateTime date) ? date : (DateTime?)null;
        }

        private static bool OpenFileFor(DateTime now)
        {
            if (mWriter != null && mFileDate == now.Date)
            {
                return false;
            }
            // The first open returns false, so the rollover event fires only when an earlier day's
            // file is replaced.
            bool rolledOver = mWriter != null;
            mWriter?.Dispose();
            Directory.CreateDirectory(mDirectory);
            mFileDate = now.Date;
            string path = Path.Combine(mDirectory, FILE_PREFIX + now.ToString(FILE_DATE_FORMAT) + ".txt");
            // Append keeps the day's earlier entries after a restart. ReadWrite sharing lets
            // readers open the file while it is held, and AutoFlush pushes each line out at once.
            mWriter = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8) { AutoFlush = true };
            return rolledOver;
        }
    }
}
