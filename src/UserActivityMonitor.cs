using System;
using System.Runtime.InteropServices;
using LogManagerNameSpace;

namespace SyteLio
{
    /// <summary>
    /// Gives the tick of the session's last user input, on the GetTickCount clock.
    /// </summary>
    class UserActivityMonitor
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")] private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        private static UserActivityMonitor _instance = null;
        public static UserActivityMonitor Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new UserActivityMonitor();
                return _instance;
            }
        }

        public uint GetLastInputTime()
        {
            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
            try
            {
                if (!GetLastInputInfo(ref lastInputInfo))
                    LogManager.Instance.Log("UserActivityMonitor - GetLastInputInfo failed");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("UserActivityMonitor - GetLastInputTime exception = " + ex.Message);
            }
            return lastInputInfo.dwTime;
        }
    }
}
