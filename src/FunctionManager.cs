using System;
using LogManagerNameSpace;
using Microsoft.Win32;

namespace SyteLio
{
    /// <summary>
    /// Tells which parts this model runs, read once from HKLM SOFTWARE\Quavilor\SyteLio\Function.
    /// A DWORD of 0 turns a part off; a missing key or value leaves it on, since a model's
    /// installer writes 0 only for the parts the model lacks.
    /// </summary>
    class FunctionManager
    {
        private static FunctionManager _instance = null;
        public static FunctionManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new FunctionManager();
                return _instance;
            }
        }

        public bool NeedDisplayManager { get; private set; }
        public bool NeedGalaxySettingMonitor { get; private set; }
        public bool NeedTemperatureMonitor { get; private set; }
        public bool NeedScreenSaverManager { get; private set; }
        public bool NeedNFCMonitor { get; private set; }

        private FunctionManager()
        {
            RegistryKey functionKey = null;
            try
            {
                functionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Quavilor\SyteLio\Function");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("FunctionManager - Open Function key exception = " + ex.Message);
            }

            NeedDisplayManager = IsEnabled(functionKey, "DisplayManager");
            NeedGalaxySettingMonitor = IsEnabled(functionKey, "GalaxySettingMonitor");
            NeedTemperatureMonitor = IsEnabled(functionKey, "TemperatureMonitor");
            NeedScreenSaverManager = IsEnabled(functionKey, "ScreenSaverManager");
            NeedNFCMonitor = IsEnabled(functionKey, "NFCMonitor");

            if (functionKey != null)
                functionKey.Close();

            LogManager.Instance.Log("FunctionManager - DisplayManager = " + NeedDisplayManager + ", GalaxySettingMonitor = " + NeedGalaxySettingMonitor +
                ", TemperatureMonitor = " + NeedTemperatureMonitor + ", ScreenSaverManager = " + NeedScreenSaverManager + ", NFCMonitor = " + NeedNFCMonitor);
        }

        private static bool IsEnabled(RegistryKey functionKey, string name)
        {
            try
            {
                object value = (functionKey != null) ? functionKey.GetValue(name) : null;
                return value == null || (int)value != 0;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("FunctionManager - Read " + name + " exception = " + ex.Message);
                return true;
            }
        }
    }
}
