using System;
using System.Threading.Tasks;
using LogManagerNameSpace;
using Windows.Networking.Sockets;

namespace SyteLio
{
    /// <summary>
    /// Owns the RFCOMM socket that carries BTMessage JSON, and closes it when the session ends.
    /// </summary>
    class BTConnectionManager
    {
        private StreamSocket btSocket = null;

        private static BTConnectionManager _instance = null;
        public static BTConnectionManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new BTConnectionManager();
                return _instance;
            }
        }

        public Task Disconnect()
        {
            try
            {
                if (btSocket != null)
                {
                    btSocket.Dispose();
                    btSocket = null;
                    LogManager.Instance.Log("BTConnectionManager - Disconnect - socket closed");
                }
                else
                {
                    LogManager.Instance.Log("BTConnectionManager - Disconnect - no open socket");
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("BTConnectionManager - Disconnect exception = " + ex.Message);
            }
            return Task.CompletedTask;
        }
    }
}
