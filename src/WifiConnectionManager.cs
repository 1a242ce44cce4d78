using System;
using System.Collections.Generic;
using LogManagerNameSpace;
using Windows.Devices.WiFi;

namespace SyteLio
{
    /// <summary>
    /// Disconnects every Wi-Fi adapter when the session ends.
    /// </summary>
    class WifiConnectionManager
    {
        private static WifiConnectionManager _instance = null;
        public static WifiConnectionManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new WifiConnectionManager();
                return _instance;
            }
        }

        /// <summary>
        /// Waits for the adapter list, since App calls this synchronously while the session ends.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                IReadOnlyList<WiFiAdapter> adapters = WiFiAdapter.FindAllAdaptersAsync().AsTask().GetAwaiter().GetResult();
                foreach (WiFiAdapter adapter in adapters)
                {
                    try
                    {
                        adapter.Disconnect();
                        LogManager.Instance.Log("WifiConnectionManager - Disconnect adapter " + adapter.NetworkAdapter.NetworkAdapterId);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("WifiConnectionManager - Disconnect adapter exception = " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("WifiConnectionManager - Disconnect exception = " + ex.Message);
            }
        }
    }
}
