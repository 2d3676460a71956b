using System;
using System.Net;
using System.Net.Sockets;

namespace ValleZa.Communication
{
    /// <summary>
    /// Placeholder transport that satisfies ICommunication; every I/O member throws
    /// NotSupportedException and IsOpened always reports false.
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
        private TcpClient clientSocket; // Client socket object

        #region Properties
        public TCPIPConfig _TCPIPConfig { get; set; }
        #endregion

        #region ICommunication implimentation

        public int BytesToRead
        {
            get { throw new NotSupportedException(); }
        }

        public int ReadTimeOut { get; set; }

        public event DataReceivedEventHandler DataRecieved;

        public CommunicationTCPIP(TCPIPConfig tcpipConfig)
        {
            // A null config leaves _TCPIPConfig null instead of throwing.
            if (tcpipConfig == null)
                return;
            _TCPIPConfig = tcpipConfig;
        }

        public bool Close()
        {
            throw new NotSupportedException();
        }

        public bool IsOpened()
        {
            // Returns false rather than throwing, so callers can probe the state without catching.
            return false;
        }

        public bool Open()
        {
            throw new NotSupportedException();
        }

        public byte[] Receive(int offset, int length)
        {
            throw new NotSupportedException();
        }

        public bool Send(byte[] data)
        {
            throw new NotSupportedException();
        }

        public void WaitForHandShake(ref byte[] handshake, int timeout = 0)
        {
            throw new NotSupportedException();
        }

        #endregion

        public byte HandShake
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
    }
}
