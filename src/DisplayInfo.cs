using System;
using System.Drawing;
using System.Runtime.InteropServices;
using LogManagerNameSpace;

namespace SyteLio
{
    /// <summary>
    /// Monitor count, and the internal panel's rotation and desktop bounds from the active
    /// display paths.
    /// </summary>
    class DisplayInfo
    {
        private const int SM_CMONITORS = 80;
        private const uint QDC_ONLY_ACTIVE_PATHS = 0x2;
        private const uint DISPLAYCONFIG_OUTPUT_TECHNOLOGY_LVDS = 6;
        private const uint DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EMBEDDED = 11;
        private const uint DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EMBEDDED = 13;
        private const uint DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL = 0x80000000;

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_SOURCE_INFO
        {
            public uint adapterIdLowPart;
            public int adapterIdHighPart;
            public uint id;
            public uint modeInfoIdx;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_TARGET_INFO
        {
            public uint adapterIdLowPart;
            public int adapterIdHighPart;
            public uint id;
            public uint modeInfoIdx;
            public uint outputTechnology;
            public uint rotation;
            public uint scaling;
            public uint refreshRateNumerator;
            public uint refreshRateDenominator;
            public uint scanLineOrdering;
            public int targetAvailable;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_INFO
        {
            public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
            public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
            public uint flags;
        }

        /// <summary>
        /// DISPLAYCONFIG_MODE_INFO with only the source mode of its union laid out.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 64)]
        private struct DISPLAYCONFIG_MODE_INFO
        {
            [FieldOffset(16)] public uint width;
            [FieldOffset(20)] public uint height;
            [FieldOffset(28)] public int positionX;
            [FieldOffset(32)] public int positionY;
        }

        [DllImport("user32.dll")] private static extern int GetSystemMetrics(int nIndex);
        [DllImport("user32.dll")] private static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);
        [DllImport("user32.dll")] private static extern int QueryDisplayConfig(uint flags, ref uint numPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] pathArray, ref uint numModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        private static DisplayInfo _instance = null;
        public static DisplayInfo Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DisplayInfo();
                return _instance;
            }
        }

        public int GetMonitorCount()
        {
            try
            {
                return GetSystemMetrics(SM_CMONITORS);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("DisplayInfo - GetMonitorCount exception = " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// The internal display's rotation in degrees, 0, 90, 180 or 270; 0 without an internal display.
        /// </summary>
        public int GetInternalDisplayRotation()
        {
            DISPLAYCONFIG_PATH_INFO path;
            Rectangle bounds;
            if (!FindInternalDisplay(out path, out bounds))
                return 0;

            // DISPLAYCONFIG_ROTATION runs from IDENTITY (1) to ROTATE270 (4).
            uint rotation = path.targetInfo.rotation;
            return (rotation >= 1 && rotation <= 4) ? (int)(rotation - 1) * 90 : 0;
        }

        /// <summary>
        /// The internal display's desktop bounds; empty without an internal display.
        /// </summary>
        public Rectangle GetInternalDisplayBounds()
        {
            DISPLAYCONFIG_PATH_INFO path;
            Rectangle bounds;
            FindInternalDisplay(out path, out bounds);
            return bounds;
        }

        private bool FindInternalDisplay(out DISPLAYCONFIG_PATH_INFO path, out Rectangle bounds)
        {
            path = new DISPLAYCONFIG_PATH_INFO();
            bounds = Rectangle.Empty;
            try
            {
                uint pathCount, modeCount;
                int result = GetDisplayConfigBufferSizes(QDC_ONLY_ACTIVE_PATHS, out pathCount, out modeCount);
                DISPLAYCONFIG_PATH_INFO[] paths = new DISPLAYCONFIG_PATH_INFO[pathCount];
                DISPLAYCONFIG_MODE_INFO[] modes = new DISPLAYCONFIG_MODE_INFO[modeCount];
                if (result == 0)
                    result = QueryDisplayConfig(QDC_ONLY_ACTIVE_PATHS, ref pathCount, paths, ref modeCount, modes, IntPtr.Zero);
                if (result != 0)
                {
                    LogManager.Instance.Log("DisplayInfo - QueryDisplayConfig error = " + result);
                    return false;
                }

                for (int i = 0; i < pathCount; i++)
                {
                    uint technology = paths[i].targetInfo.outputTechnology;
                    if (technology == DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL || technology == DISPLAYCONFIG_OUTPUT_TECHNOLOGY_LVDS ||
                        technology == DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EMBEDDED || technology == DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EMBEDDED)
                    {
                        path = paths[i];
                        uint sourceMode = path.sourceInfo.modeInfoIdx;
                        if (sourceMode < modeCount)
                            bounds = new Rectangle(modes[sourceMode].positionX, modes[sourceMode].positionY, (int)modes[sourceMode].width, (int)modes[sourceMode].height);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("DisplayInfo - FindInternalDisplay exception = " + ex.Message);
            }
            return false;
        }
    }
}
