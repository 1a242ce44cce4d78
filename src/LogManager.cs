using System;
using System.Globalization;
using System.IO;

namespace LogManagerNameSpace
{
    /// <summary>
    /// Appends one timestamped line a call to SyteLio\SyteLio.log under Local AppData. It is
    /// called from timer and thread-pool threads, and from catch blocks, so it locks and never
    /// throws.
    /// </summary>
    public class LogManager
    {
        private static readonly object syncLockObj = new object();
        // A failed write raises a first-chance exception that App logs again; this flag ends that
        // loop on the writing thread.
        [ThreadStatic] private static bool bWriting;
        private readonly string logPath;

        private static LogManager _instance = null;
        public static LogManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new LogManager();
                return _instance;
            }
        }

        private LogManager()
        {
            logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyteLio", "SyteLio.log");
        }

        public void Log(string message)
        {
            if (bWriting)
                return;

            lock (syncLockObj)
            {
                bWriting = true;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                    File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + message + Environment.NewLine);
                }
                catch (Exception)
                {
                }
                finally
                {
                    bWriting = false;
                }
            }
        }
    }
}
