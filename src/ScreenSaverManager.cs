using System;
using System.Runtime.InteropServices;
using LogManagerNameSpace;
using Microsoft.Win32;

namespace SyteLio
{
    /// <summary>
    /// Sets the Windows screen saver timeout from HKCU Quavilor\QuavilorSettings\ScreenSaverOption.
    /// </summary>
    class ScreenSaverManager
    {
        private const uint SPI_SETSCREENSAVETIMEOUT = 0x000F;
        private const uint SPIF_UPDATEINIFILE = 0x01;
        private const uint SPIF_SENDCHANGE = 0x02;
        [DllImport("user32.dll", SetLastError = true)] private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        private static ScreenSaverManager _instance = null;
        public static ScreenSaverManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ScreenSaverManager();
                return _instance;
            }
        }

        /// <summary>
        /// Time is in minutes; without a Time above 0 Windows' own setting is left as it is.
        /// </summary>
        public void SetScreenSaverTime()
        {
            try
            {
                using (RegistryKey screenSaverKey = Registry.CurrentUser.OpenSubKey(@"Quavilor\QuavilorSettings\ScreenSaverOption"))
                {
                    object value = (screenSaverKey != null) ? screenSaverKey.GetValue("Time") : null;
                    if (value is int minutes && minutes > 0)
                    {
                        bool bResult = SystemParametersInfo(SPI_SETSCREENSAVETIMEOUT, (uint)(minutes * 60), IntPtr.Zero, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
                        LogManager.Instance.Log("ScreenSaverManager - SetScreenSaverTime " + minutes + " min, result = " + bResult);
                    }
                    else
                    {
                        LogManager.Instance.Log("ScreenSaverManager - SetScreenSaverTime - no Time set, Windows setting kept");
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScreenSaverManager - SetScreenSaverTime exception = " + ex.Message);
            }
        }
    }
}
