using System;
using System.Runtime.InteropServices;
using LogManagerNameSpace;

namespace SyteLio
{
    /// <summary>
    /// Remembers the last tick at which some program (a video player, a presentation) required
    /// the display, so that DisplayDimManager neither dims during it nor stays dimmed when it starts.
    /// </summary>
    class PowerRequiredMonitor
    {
        private const int SystemExecutionState = 16;
        private const uint ES_DISPLAY_REQUIRED = 0x2;

        [DllImport("powrprof.dll")] private static extern int CallNtPowerInformation(int InformationLevel, IntPtr lpInputBuffer, uint nInputBufferSize, out uint lpOutputBuffer, uint nOutputBufferSize);

        private uint lastDisplayRequiredTime = 0;

        private static PowerRequiredMonitor _instance = null;
        public static PowerRequiredMonitor Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PowerRequiredMonitor();
                return _instance;
            }
        }

        /// <summary>
        /// Records currentTime while the display is required and returns the last tick at which it
        /// was, 0 before any.
        /// </summary>
        public uint GetPowerInfo(uint currentTime)
        {
            try
            {
                uint executionState;
                int status = CallNtPowerInformation(SystemExecutionState, IntPtr.Zero, 0, out executionState, sizeof(uint));
                if (status != 0)
                    LogManager.Instance.Log("PowerRequiredMonitor - CallNtPowerInformation status = " + status);
                else if ((executionState & ES_DISPLAY_REQUIRED) != 0)
                    lastDisplayRequiredTime = currentTime;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PowerRequiredMonitor - GetPowerInfo exception = " + ex.Message);
            }
            return lastDisplayRequiredTime;
        }
    }
}
