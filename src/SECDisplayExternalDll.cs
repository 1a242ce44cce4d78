/*
 * Dims or restores a display panel by pairing a device I/O control request with brightness
 * changes. PanelDimming first sends the request through SPanelDimming, then either records the
 * current WMI brightness and drops the graphics helper's brightness to a tenth of it, or restores
 * a level. GetBrightness and SetBrightness query the root\WMI namespace and act on the first
 * monitor object returned. The saved level lives in a static field shared across calls.
 */
using IntelGfxExtend;
using LogManagerNameSpace;
using System.Management;

namespace SyteLio
{
    internal class SECDisplayExternalDll
    {
        /// <summary>
        /// Holds the pre-dim level between a dim and its restore; because it starts at 0, a restore
        /// with no earlier dim uses the current level.
        /// </summary>
        static int savedBrightness = 0;

        internal static void PanelDimming(bool DimmingOn)
        {
            SPanelDimming(DimmingOn);
            if (DimmingOn)
            {
                savedBrightness = GetBrightness();
                // For example, a saved level of 45 becomes (int)4.5 = 4.
                IntelGfxExtendHelper.Instance.SetBrightness((int)(savedBrightness * 0.1), false);
                IntelGfxExtendHelper.Instance.PSREnable(false);
            }
            else
            {
                var level = GetBrightness();
                // Keeping the larger value preserves a brightness raised while dimmed: saved 30
                // and current 50 restores 50.
                if (savedBrightness < level) savedBrightness = level;
                IntelGfxExtendHelper.Instance.SetBrightness(savedBrightness, false);
                // PSR comes back on only above 40; at exactly 40 it stays off.
                if (savedBrightness > 40) IntelGfxExtendHelper.Instance.PSREnable(true);
                else IntelGfxExtendHelper.Instance.PSREnable(false);
            }
        }

        // Brightness range : 0 ~ 100
        internal static void SetBrightness(int brightness)
        {
            byte brt = (byte)brightness;
            ManagementScope mScope = new ManagementScope("root\\WMI");
            SelectQuery mQuery = new SelectQuery("WmiMonitorBrightnessMethods");
            using (ManagementObjectSearcher mSearcher = new ManagementObjectSearcher(mScope, mQuery))
            {
                using (ManagementObjectCollection mObjectCollection = mSearcher.Get())
                {
                    foreach (ManagementObject mObj in mObjectCollection)
                    {
                        // WmiSetBrightness takes a timeout then a brightness; the break limits the
                        // change to the first monitor.
                        mObj.InvokeMethod("WmiSetBrightness", new object[] { 0, brt });
                        LogManager.Instance.Log($"DisplayDimManager - SetBrightness level =" + brightness);
                        break;
                    }
                }
            }
        }

        static int GetBrightness()
        {
            // Brightness range : 0 ~ 100
            ManagementScope mScope = new ManagementScope("root\\WMI");
            SelectQuery mQuery = new SelectQuery("WmiMonitorBrightness");
            using (ManagementObjectSearcher mSearcher = new ManagementObjectSearcher(mScope, mQuery))
            {
                using (ManagementObjectCollection mObjectCollection = mSearcher.Get())
                {
                    // Stays 0 if the query returns no monitor objects.
                    byte currentBrightness = 0;
                    foreach (ManagementObject mObj in mObjectCollection)
                    {
                        currentBrightness = (byte)mObj.GetPropertyValue("CurrentBrightness");
                        LogManager.Instance.Log($"DisplayDimManager - GetBrightness level =" + currentBrightness);
                        break;
                    }
                    return currentBrightness;
                }
            }
        }

        public static bool SPanelDimming(bool bDimming)
        {
            IOControlHelper helper = new IOControlHelper();
            uint ioctlCode;
            string devicePath = @"\\.\ACPI#SAM0101#1#{9c8804d7-4bbb-4cbf-8e9a-658c9aa622c2}";
            // Dimming on and off use the same device type and differ only in the function code.
            if (bDimming)
            {
                ioctlCode = helper.CTL_CODE(0x8446, 0xC, 0, 0);
            }
            else
            {
                ioctlCode = helper.CTL_CODE(0x8446, 0xD, 0, 0);
            }


            // The call's result is returned to the caller, with 0 as the data argument.
            return helper.SendData(devicePath, ioctlCode, 0);
        }
    }
}
