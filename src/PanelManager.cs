using System;
using System.Management;
using LogManagerNameSpace;

namespace SyteLio
{
    /// <summary>
    /// Logs each change of the panel's brightness, from WMI's WmiMonitorBrightnessEvent.
    /// </summary>
    class PanelManager
    {
        private ManagementEventWatcher brightnessWatcher = null;

        private static PanelManager _instance = null;
        public static PanelManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PanelManager();
                return _instance;
            }
        }

        public void Start()
        {
            try
            {
                brightnessWatcher = new ManagementEventWatcher(new ManagementScope(@"root\WMI"), new EventQuery("SELECT * FROM WmiMonitorBrightnessEvent"));
                brightnessWatcher.EventArrived += BrightnessWatcher_EventArrived;
                brightnessWatcher.Start();
                LogManager.Instance.Log("PanelManager - Start");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PanelManager - Start exception = " + ex.Message);
            }
        }

        public void Stop()
        {
            try
            {
                if (brightnessWatcher != null)
                {
                    brightnessWatcher.Stop();
                    brightnessWatcher.Dispose();
                    brightnessWatcher = null;
                }
                LogManager.Instance.Log("PanelManager - Stop");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PanelManager - Stop exception = " + ex.Message);
            }
        }

        private void BrightnessWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                LogManager.Instance.Log("PanelManager - Brightness = " + e.NewEvent["Brightness"]);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PanelManager - EventArrived exception = " + ex.Message);
            }
        }
    }
}
