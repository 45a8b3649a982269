/*
 * Appends timestamped entries, tagged Information or Error, to Zalrilia.log in the application's
 * base directory. The message and exception overloads both end in the three-argument Write. A
 * single static lock serializes every append, so lines written by several threads of this process
 * don't interleave.
 */
using System;
using System.IO;

namespace Zalrilia.Diagnostics {
    public enum EntryType {
        Information,
        Error
    }
}

namespace Zalrilia.Diagnostics.AddinConsole {
    /// <summary>
    /// 日志: 每条记录连同时间写入应用程序目录下的日志文件.
    /// </summary>
    public static class FileLog {
        private static readonly object writeLock = new object();

        private static string FileName {
            // The path is rebuilt on each access. AppendAllText creates the file on the first
            // write if it is missing.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Zalrilia.log"); }
        }

        public static void Write(string message) {
            Write(EntryType.Information, message);
        }

        public static void Write(Exception ex) {
            Write(EntryType.Error, ex.ToString());
        }

        public static void Write(EntryType type, string message) {
            lock (writeLock) {
                // Each entry is a local time with milliseconds, then the type in brackets, then
                // the message and a newline. A multi-line exception text stays multi-line.
                File.AppendAllText(FileName, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, type, message, Environment.NewLine));
            }
        }
    }
}
