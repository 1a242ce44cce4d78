using System;
using LogManagerNameSpace;
using Microsoft.Win32;

namespace SyteLio
{
    /// <summary>
    /// Logs the monitor count and the internal display's rotation at start and on every display
    /// settings change.
    /// </summary>
    class ScreenModeMonitor
    {
        private static ScreenModeMonitor _instance = null;
        public static ScreenModeMonitor Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ScreenModeMonitor();
                return _instance;
            }
        }

        public void Start()
        {
            try
            {
                SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
                LogScreenMode("Start");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScreenModeMonitor - Start exception = " + ex.Message);
            }
        }

        public void Stop()
        {
            try
            {
                SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
                LogManager.Instance.Log("ScreenModeMonitor - Stop");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScreenModeMonitor - Stop exception = " + ex.Message);
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            LogScreenMode("DisplaySettingsChanged");
        }

        private void LogScreenMode(string reason)
        {
            LogManager.Instance.Log("ScreenModeMonitor - " + reason + " - monitor count = " + DisplayInfo.Instance.GetMonitorCount() +
                ", internal display rotation = " + DisplayInfo.Instance.GetInternalDisplayRotation());
        }
    }
}
