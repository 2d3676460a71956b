/*
 * Each successful Open replaces the TcpClient and starts a background thread bound to that client,
 * which pushes arriving bytes to DataRecieved subscribers. Receive and Send use the current
 * client's stream directly. ReadTimeOut is only a stored number, applied to the socket on each
 * Receive. Handshake waiting reuses the serial class's static loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Logging;

namespace ValleZa.Communication
{
    /// <summary>
    /// Network transport over a TCP connection to IpAddress:Port; the connection is opened in the
    /// constructor, and Open reconnects.
    /// </summary>
    public class CommunicationTCPIP : ICommunication
    {
        
        #region TCPIPConfig

        public class TCPIPConfig
        {
            public IPAddress IpAddress { get; set; }
            public int Port { get; set; }

            public TCPIPConfig(IPAddress ipAddress, int port)
            {
                IpAddress = ipAddress;
                Port = port;
            }
        }

        #endregion
        /// <summary>
        /// Null until Open runs; it is left unconnected if Connect fails.
        /// </summary>
        private TcpClient clientSocket; // Client socket object

        #region Properties
        public TCPIPConfig _TCPIPConfig { get; set; }
        #endregion

        #region ICommunication implimentation

        public int BytesToRead
        {
            get
            {
                if (!IsOpened())
                    return 0;
                return clientSocket.Available;
            }
        }

        public int ReadTimeOut { get; set; }

        public event DataReceivedEventHandler DataRecieved;

        /// <summary>
        /// A null config returns without connecting, leaving clientSocket null, so IsOpened is
        /// false and Send returns false. Open failures are logged, not thrown.
        /// </summary>
        public CommunicationTCPIP(TCPIPConfig tcpipConfig)
        {
            if (tcpipConfig == null)
                return;
            _TCPIPConfig = tcpipConfig;
            this.ReadTimeOut = 2000;
            Open();
        }

        public bool Close()
        {
            try
            {
                if (clientSocket == null)
                    return false;
                clientSocket.Close();
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        public bool IsOpened()
        {
            return clientSocket != null && clientSocket.Connected;
        }

        public bool Open()
        {
            // Releases the previous connection before a new one is made.
            Close();
            try
            {
                clientSocket = new TcpClient();
                clientSocket.Connect(_TCPIPConfig.IpAddress, _TCPIPConfig.Port);
                // The local copy ties the reader thread to this connection, since a later Open
                // replaces clientSocket but not the thread's client. IsBackground lets the process
                // exit while the thread loops.
                TcpClient client = clientSocket;
                new Thread(() => RaiseDataRecieved(client)) { IsBackground = true }.Start();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads until length bytes have arrived, placed from offset on. A timeout, a closed
        /// connection or an error returns null.
        /// </summary>
        public byte[] Receive(int offset, int length)
        {
            try
            {
                // With offset 0 and length 4, ReadExactly blocks until 4 bytes arrive or
                // ReceiveTimeout, set to ReadTimeOut milliseconds, expires.
                byte[] receiveData = new byte[offset + length];
                clientSocket.ReceiveTimeout = ReadTimeOut;
                clientSocket.GetStream().ReadExactly(receiveData, offset, length);
                return receiveData;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Null data throws; a disconnected client or a write error gives false. Unlike the serial
        /// Send, pending input is not discarded.
        /// </summary>
        public bool Send(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            if (IsOpened())
            {
                try
                {
                    clientSocket.GetStream().Write(data, 0, data.Length);
                }
                catch (Exception ex)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public void WaitForHandShake(ref byte[] handshake, int timeout = 0)
        {
            CommunicationRS232.WaitForHandShake(this, ref handshake, timeout);
        }

        #endregion

        /// <summary>
        /// Compared by the shared WaitForHandShake loop; nothing in this class sets it.
        /// </summary>
        public byte HandShake { get; set; }

        /// <summary>
        /// Runs while client is connected, handing the bytes that arrive on to DataRecieved; with
        /// no subscriber they are left for Receive.
        /// </summary>
        private void RaiseDataRecieved(TcpClient client)
        {
            try
            {
                while (client.Connected)
                {
                    DataReceivedEventHandler dataRecieved = DataRecieved;
                    // Reads only when a subscriber is present and only as many bytes as Available
                    // reports now, so ReadExactly does not block for more. Otherwise it polls
                    // every 5 ms.
                    if (dataRecieved != null && client.Available > 0)
                    {
                        byte[] data = new byte[client.Available];
                        client.GetStream().ReadExactly(data, 0, data.Length);
                        dataRecieved(this, EventArgs.Empty, data);
                    }
                    Thread.Sleep(5);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
    }
}
