// Stand-in for PowerManager of the Windows API Code Pack (Microsoft.WindowsAPICodePack.ApplicationServices),
// which no package registry serves. It holds only the members SyteLio calls, and does the real work through
// powrprof's PowerSettingRegisterNotification.
using System;
using System.Runtime.InteropServices;
using LogManagerNameSpace;

namespace Microsoft.WindowsAPICodePack.ApplicationServices
{
    public enum PowerSource
    {
        AC,
        Battery,
        Ups
    }

    public static class PowerManager
    {
        private const uint DEVICE_NOTIFY_CALLBACK = 2;
        private const uint PBT_POWERSETTINGCHANGE = 0x8013;
        // Display state: 0 off, 1 on, 2 dimmed (counts as on).
        private static readonly Guid GUID_CONSOLE_DISPLAY_STATE = new Guid("6FE69556-704A-47A0-8F24-C28D936FDA47");
        // Power source: 0 AC, 1 battery, 2 UPS.
        private static readonly Guid GUID_ACDC_POWER_SOURCE = new Guid("5D3E9A59-E9D5-4B00-A6BD-FF34FF516548");

        private delegate uint DeviceNotifyCallbackRoutine(IntPtr context, uint type, IntPtr setting);

        [StructLayout(LayoutKind.Sequential)]
        private struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
        {
            public DeviceNotifyCallbackRoutine Callback;
            public IntPtr Context;
        }

        [DllImport("powrprof.dll")] private static extern uint PowerSettingRegisterNotification(ref Guid settingGuid, uint flags, IntPtr recipient, out IntPtr registrationHandle);

        // Kept alive for the life of the process, as Windows calls it until the process ends.
        private static readonly DeviceNotifyCallbackRoutine callback = PowerSettingCallback;

        public static event EventHandler IsMonitorOnChanged;
        public static event EventHandler PowerSourceChanged;
        public static bool IsMonitorOn { get; private set; } = true;
        public static PowerSource PowerSource { get; private set; } = PowerSource.AC;

        static PowerManager()
        {
            try
            {
                DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS parameters = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS { Callback = callback, Context = IntPtr.Zero };
                IntPtr recipient = Marshal.AllocHGlobal(Marshal.SizeOf(parameters));
                Marshal.StructureToPtr(parameters, recipient, false);
                foreach (Guid setting in new[] { GUID_CONSOLE_DISPLAY_STATE, GUID_ACDC_POWER_SOURCE })
                {
                    Guid settingGuid = setting;
                    IntPtr registration;
                    uint result = PowerSettingRegisterNotification(ref settingGuid, DEVICE_NOTIFY_CALLBACK, recipient, out registration);
                    if (result != 0)
                        LogManager.Instance.Log("PowerManager - PowerSettingRegisterNotification " + setting + " error = " + result);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PowerManager - Register exception = " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the DWORD of a POWERBROADCAST_SETTING (a GUID, its data length, then the data) and
        /// raises the setting's event when its value changed.
        /// </summary>
        private static uint PowerSettingCallback(IntPtr context, uint type, IntPtr setting)
        {
            if (type != PBT_POWERSETTINGCHANGE || setting == IntPtr.Zero)
                return 0;

            Guid settingGuid = Marshal.PtrToStructure<Guid>(setting);
            int value = Marshal.ReadInt32(setting, 20);
            if (settingGuid == GUID_CONSOLE_DISPLAY_STATE && IsMonitorOn != (value != 0))
            {
                IsMonitorOn = (value != 0);
                IsMonitorOnChanged?.Invoke(null, EventArgs.Empty);
            }
            else if (settingGuid == GUID_ACDC_POWER_SOURCE && PowerSource != (PowerSource)value)
            {
                PowerSource = (PowerSource)value;
                PowerSourceChanged?.Invoke(null, EventArgs.Empty);
            }
            return 0;
        }
    }
}
