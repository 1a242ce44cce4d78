// Stand-in for IntelGfxExtendHelper of the graphics driver's extension library, a device interface that no
// package registry serves. SetBrightness really sets the internal panel's brightness, through WMI;
// PSREnable is a plain stand-in, since panel self-refresh has no public Windows API: it keeps the state and logs it.
using System;
using LogManagerNameSpace;
using SyteLio;

namespace IntelGfxExtend
{
    public class IntelGfxExtendHelper
    {
        private bool bPSREnabled = true;

        private static IntelGfxExtendHelper _instance = null;
        public static IntelGfxExtendHelper Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new IntelGfxExtendHelper();
                return _instance;
            }
        }

        /// <summary>
        /// Sets the panel brightness, 0 to 100. The second argument is an option of the driver's
        /// own that the stand-in does not use.
        /// </summary>
        public void SetBrightness(int level, bool option)
        {
            try
            {
                SECDisplayExternalDll.SetBrightness(level);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("IntelGfxExtendHelper - SetBrightness exception = " + ex.Message);
            }
        }

        public void PSREnable(bool enable)
        {
            bPSREnabled = enable;
            LogManager.Instance.Log("IntelGfxExtendHelper - PSREnable = " + bPSREnabled);
        }
    }
}
