using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Mk.Common {

    /** Logger, one per class or tag. A line goes to the logger set by SetLogger (else the console), to the
     * log file under SaveLogPersistentDataPath once that is set, and to the in-memory history that the
     * debug log panel shows. Message parts are concatenated as given. */
    public class MkLog {
        /** Log levels, as flags so that a filter can hold several. */
        [Flags]
        public enum Level { DEBUG = 1, INFO = 2, WARN = 4, ERROR = 8 }

        private const string LogFileName = "log.txt";
        /** The first lines of the run stay in the history; later ones roll over the last MaxTailLines. */
        private const int MaxHeadLines = 100;
        private const int MaxTailLines = 1000;

        private static readonly object sync = new object();
        private static readonly List<KeyValuePair<Level, string>> head = new List<KeyValuePair<Level, string>>();
        private static readonly Queue<KeyValuePair<Level, string>> tail = new Queue<KeyValuePair<Level, string>>();
        private static bool tailDropped;
        private static Action<Level, string, bool> logger;
        private static string logFilePath;
        private static string saveLogPersistentDataPath;

        private readonly string tag;

        public MkLog(Type type) : this(type.Name) { }

        public MkLog(string tag) {
            this.tag = tag;
        }

        /** A logger tagged with the calling class. */
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MkLog Get() {
            return new MkLog(new StackFrame(1).GetMethod().DeclaringType);
        }

        /** Levels of all the lines logged so far. */
        public static Level LogHistoryLevels { get; private set; }

        /** Folder of the log file; setting it starts a new log file there. */
        public static string SaveLogPersistentDataPath {
            get { return saveLogPersistentDataPath; }
            set {
                lock (sync) {
                    saveLogPersistentDataPath = value;
                    logFilePath = value == null ? null : Path.Combine(value, LogFileName);
                    if (logFilePath != null) {
                        Directory.CreateDirectory(value);
                        File.WriteAllText(logFilePath, string.Empty);
                    }
                }
            }
        }

        /** Sends every line to writeLogLine(level, line, pause) instead of the console. */
        public static void SetLogger(Action<Level, string, bool> writeLogLine) {
            logger = writeLogLine;
        }

        /** The history's lines of the levels in logFilter. When lines were dropped after the first ones,
         * the first ones come in suppressedText and the result holds the newest. */
        public static string GetLogHistory(Level logFilter, out string suppressedText) {
            lock (sync) {
                string headText = Join(head, logFilter);
                suppressedText = tailDropped ? headText : string.Empty;
                return (tailDropped ? string.Empty : headText) + Join(tail, logFilter);
            }
        }

        private static string Join(IEnumerable<KeyValuePair<Level, string>> lines, Level logFilter) {
            var sb = new StringBuilder();
            foreach (var line in lines) {
                if ((line.Key & logFilter) != 0) {
                    sb.Append(line.Value).Append('\n');
                }
            }
            return sb.ToString();
        }

        /** Sends the log history to the game server as an error report, in the background; returns the report's id. */
        public static long UploadErrorReport(string reason) {
            long id = MkUtil.RandomLong();
            string suppressedText;
            string history = GetLogHistory(Level.DEBUG | Level.INFO | Level.WARN | Level.ERROR, out suppressedText);
            Server.MkServerHttp.Post("errorReport", new { Id = id, Reason = reason, Log = suppressedText + history }, null);
            return id;
        }

        public void Debug(params object[] parts) { Write(Level.DEBUG, false, parts); }
        public void Info(params object[] parts) { Write(Level.INFO, false, parts); }
        public void Warn(params object[] parts) { Write(Level.WARN, false, parts); }
        public void Error(params object[] parts) { Write(Level.ERROR, false, parts); }

        /** Logs an error and throws when the condition is false. */
        public void AssertTrue(bool condition, params object[] parts) {
            if (!condition) {
                Fail(parts);
            }
        }

        /** Logs an error and throws when o is null (or a destroyed engine object). */
        public void AssertNotNull(object o, params object[] parts) {
            if (o == null || o.Equals(null)) {
                Fail(parts);
            }
        }

        private void Fail(object[] parts) {
            string line = Write(Level.ERROR, true, "Assert failed: ", Concat(parts));
            throw new InvalidOperationException(line);
        }

        private static string Concat(object[] parts) {
            var sb = new StringBuilder();
            foreach (var part in parts) {
                sb.Append(part);
            }
            return sb.ToString();
        }

        private string Write(Level level, bool pause, params object[] parts) {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + level.ToString()[0] + " " + tag + ": " + Concat(parts);
            lock (sync) {
                var entry = new KeyValuePair<Level, string>(level, line);
                if (head.Count < MaxHeadLines) {
                    head.Add(entry);
                } else {
                    tail.Enqueue(entry);
                    if (tail.Count > MaxTailLines) {
                        tail.Dequeue();
                        tailDropped = true;
                    }
                }
                LogHistoryLevels |= level;
                if (logFilePath != null) {
                    File.AppendAllText(logFilePath, line + "\n");
                }
            }
            var writeLogLine = logger;
            if (writeLogLine != null) {
                writeLogLine(level, line, pause);
            } else {
                Console.WriteLine(line);
            }
            return line;
        }
    }
}
