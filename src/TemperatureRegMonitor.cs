using System;
using System.Runtime.InteropServices;
using System.Threading;
using LogManagerNameSpace;
using Microsoft.Win32;

namespace SyteLio
{
    /// <summary>
    /// Logs the Temperature value of HKCU Quavilor\QuavilorSettings\TemperatureOption at start and
    /// after each change, watching the key as DisplayDimManager watches DimmingOption.
    /// </summary>
    class TemperatureRegMonitor
    {
        // REG_NOTIFY_CHANGE_LAST_SET: value writes on the key.
        private const int REG_NOTIFY_CHANGE_LAST_SET = 4;
        [DllImport("advapi32.dll", SetLastError = true)] static extern int RegNotifyChangeKeyValue(SafeHandle hKey, bool watchSubtree, int dwNotifyFilter, SafeHandle hEvent, bool fAsynchronous);

        private RegistryKey TemperatureOptionRegKey = null;
        private EventWaitHandle TemperatureOptionEvt = null;
        private RegisteredWaitHandle TemperatureOptionEvtHandle = null;

        private static TemperatureRegMonitor _instance = null;
        public static TemperatureRegMonitor Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new TemperatureRegMonitor();
                return _instance;
            }
        }

        public void Start()
        {
            try
            {
                TemperatureOptionRegKey = Registry.CurrentUser.CreateSubKey(@"Quavilor\QuavilorSettings\TemperatureOption");
                TemperatureOptionEvt = new EventWaitHandle(false, EventResetMode.AutoReset);
                LogTemperature("Start");
                // The notification signals once, so the callback re-arms it after every change.
                SetTemperatureRegNotify();
                TemperatureOptionEvtHandle = ThreadPool.RegisterWaitForSingleObject(TemperatureOptionEvt, TemperatureOptionChangedCallback, null, -1, false);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("TemperatureRegMonitor - Start exception = " + ex.Message);
            }
        }

        private void TemperatureOptionChangedCallback(object state, bool timedOut)
        {
            LogTemperature("Changed");
            SetTemperatureRegNotify();
        }

        private void SetTemperatureRegNotify()
        {
            try
            {
                int result = RegNotifyChangeKeyValue(TemperatureOptionRegKey.Handle, false, REG_NOTIFY_CHANGE_LAST_SET, TemperatureOptionEvt.SafeWaitHandle, true);
                if (result != 0)
                    LogManager.Instance.Log("TemperatureRegMonitor - RegNotifyChangeKeyValue error = " + result);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("TemperatureRegMonitor - SetTemperatureRegNotify exception = " + ex.Message);
            }
        }

        private void LogTemperature(string reason)
        {
            try
            {
                LogManager.Instance.Log("TemperatureRegMonitor - " + reason + " - Temperature = " + TemperatureOptionRegKey.GetValue("Temperature"));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("TemperatureRegMonitor - Read Temperature exception = " + ex.Message);
            }
        }
    }
}
