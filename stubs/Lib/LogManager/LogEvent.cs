// Stand-in for the maker's logging library TeldaTo.Xian.LogManager, which no registry serves:
// named loggers whose Error/Info/Debug lines are appended to a log file per logger under the
// web root's Logs folder (or the directory of the running program).
using System;
using System.IO;

namespace TeldaTo.Xian.LogManager
{
    public class Loger
    {
        private readonly string name;
        private static readonly object fileLock = new object();

        public Loger(string name)
        {
            this.name = name;
        }

        public void Error(object message) { Write("ERROR", message, null); }
        public void Error(object message, Exception exception) { Write("ERROR", message, exception); }
        public void Info(object message) { Write("INFO", message, null); }
        public void Info(object message, Exception exception) { Write("INFO", message, exception); }
        public void Debug(object message) { Write("DEBUG", message, null); }

        private void Write(string level, object message, Exception exception)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}{5}", DateTime.Now, level, name, message,
                exception == null ? "" : Environment.NewLine, exception);
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            lock (fileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, name + ".log"), line + Environment.NewLine);
            }
        }
    }

    public static class LogEvent
    {
        public static Loger WebAPILoger { get; } = new Loger("WebAPI");
        public static Loger CMUServerLoger { get; } = new Loger("CMUServer");
        public static Loger NotificationLoger { get; } = new Loger("Notification");

        public static Loger GetLoger(string loggerName)
        {
            return new Loger(loggerName);
        }
    }
}
