using System;
using LogManagerNameSpace;
using Windows.Networking.Proximity;

namespace SyteLio
{
    /// <summary>
    /// Logs NFC devices arriving at and leaving the default proximity device.
    /// </summary>
    class NFCMonitor
    {
        private ProximityDevice proximityDevice = null;

        private static NFCMonitor _instance = null;
        public static NFCMonitor Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new NFCMonitor();
                return _instance;
            }
        }

        public void Start()
        {
            try
            {
                proximityDevice = ProximityDevice.GetDefault();
                if (proximityDevice == null)
                {
                    LogManager.Instance.Log("NFCMonitor - Start - no NFC device");
                    return;
                }

                proximityDevice.DeviceArrived += ProximityDevice_DeviceArrived;
                proximityDevice.DeviceDeparted += ProximityDevice_DeviceDeparted;
                LogManager.Instance.Log("NFCMonitor - Start - " + proximityDevice.DeviceId);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("NFCMonitor - Start exception = " + ex.Message);
            }
        }

        public void Stop()
        {
            try
            {
                if (proximityDevice != null)
                {
                    proximityDevice.DeviceArrived -= ProximityDevice_DeviceArrived;
                    proximityDevice.DeviceDeparted -= ProximityDevice_DeviceDeparted;
                    proximityDevice = null;
                }
                LogManager.Instance.Log("NFCMonitor - Stop");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("NFCMonitor - Stop exception = " + ex.Message);
            }
        }

        private void ProximityDevice_DeviceArrived(ProximityDevice sender)
        {
            LogManager.Instance.Log("NFCMonitor - DeviceArrived");
        }

        private void ProximityDevice_DeviceDeparted(ProximityDevice sender)
        {
            LogManager.Instance.Log("NFCMonitor - DeviceDeparted");
        }
    }
}
