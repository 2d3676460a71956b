/*
 * Serial-port transport. An RS232Comm pairs a port name with a baud rate, and the constructor
 * builds one SerialPort from it, hooks its data event and opens it. Send discards pending input
 * before it writes, and Receive blocks until a byte count arrives. Incoming data goes to
 * DataRecieved only while something subscribes. Static helpers ping every present port at every
 * listed baud rate, and wait on a handshake byte for either transport.
 */
using System;
using System.Collections.Generic;
using Logging;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Diagnostics;

namespace ValleZa.Communication
{
    public class CommunicationRS232 : ICommunication
    {
        #region RS232Comm

        /// <summary>
        /// Port name and baud rate for one serial link. DetectConnectedDevices builds one per port
        /// and rate, and the CommunicationRS232 constructor consumes it.
        /// </summary>
        public class RS232Comm
        {
            public BaudRate BaudRate { get; set; }
            public string ComPort { get; set; }

            public RS232Comm(string comPort, BaudRate baudRate)
            {
                try
                {
                    if (!IsComPortExists(comPort))
                        throw new ArgumentException("Provided COM port does not exist in the system", "comPort");
                    this.BaudRate = baudRate;
                    this.ComPort = comPort;
                }
                catch (Exception ex)
                {

                }
            }
        }

        #endregion

        #region Data Members
        /// <summary>
        /// Created once in the constructor and null if that fails; the properties, Open, Close,
        /// Send and IsOpened treat null as nothing to do, and Receive returns null.
        /// </summary>
        private readonly SerialPort serialPort = null;
        private RS232Comm rS232Comm;
        private bool p;
        #endregion

        #region Properties
        public RS232Comm _RS232Comm { get; set; }
        #endregion

        #region ICommunication impliment
        
        public int BytesToRead
        {
            get
            {
                if (serialPort == null)
                    return 0;
                return serialPort.BytesToRead;
            }
        }

        /// <summary>
        /// The byte WaitForHandShake waits to see; nothing in this class assigns it.
        /// </summary>
        public byte HandShake { get; set; }

        public int ReadTimeOut
        {
            get
            {
                if (serialPort == null)
                    return 0;
                return serialPort.ReadTimeout;
            }
            set
            {
                if (serialPort == null)
                    return;
                serialPort.ReadTimeout = value;
            }
        }

        public event DataReceivedEventHandler DataRecieved;
        #endregion

        #region Public API methods

        #region ctor

        /// <summary>
        /// A null config throws at once. If building the SerialPort throws, the error is logged and
        /// serialPort stays null, and an open failure is logged inside Open, so the object always
        /// exists and IsOpened tells whether it is usable. The 2000 ms timeout is set before Open,
        /// so the first Receive already uses it.
        /// </summary>
        public CommunicationRS232(RS232Comm rs232Config)
        {
            if (rs232Config == null)
                throw new ArgumentNullException("rs232Config");
            try
            {
                _RS232Comm = rs232Config;
                serialPort = new SerialPort(_RS232Comm.ComPort, (int)_RS232Comm.BaudRate);
                serialPort.DataReceived += SerialPort_DataReceived;
                this.ReadTimeOut = 2000;
                Open();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        #endregion ctor

        public CommunicationRS232(RS232Comm rS232Comm, bool p)
            : this(rS232Comm)
        {
            this.rS232Comm = rS232Comm;
            this.p = p;
        }

        /// <summary>
        /// Maps a numeric rate to the enum; unlisted values fall back to BR57600.
        /// </summary>
        public static BaudRate ConvertBaudRateFromIntToInt(int baudRate)
        {
            switch (baudRate)
            {
                case 2400:
                    return BaudRate.BR2400;
                case 4800:
                    return BaudRate.BR4800;
                case 9600:
                    return BaudRate.BR9600;
                case 19200:
                    return BaudRate.BR19200;
                case 38400:
                    return BaudRate.BR38400;
                case 57600:
                    return BaudRate.BR57600;
                case 115200:
                    return BaudRate.BR115200;
                default:
                    break;
            }
            return BaudRate.BR57600;
        }
        
        public bool Close()
        {
            try
            {
                if (serialPort == null)
                    return false;
                serialPort.Close();
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Tries every pair of listed baud rate and present port, in ascending rate order, keeping
        /// the configs whose port answered. A device that answers at several rates appears once per
        /// rate, and with no ports the list is empty. A silent pair costs about 120 ms of sleeps,
        /// so 3 ports × 7 rates take about 2.5 s.
        /// </summary>
        public static List<RS232Comm> DetectConnectedDevices(byte[] pingMessage, int readTimeout)
        {

            var connectedDevices = new List<RS232Comm>();

            //Loop through each baud rate
            foreach (BaudRate baudRate in Enum.GetValues<BaudRate>())
            {
                //Loop through each port
                foreach (string comPort in SerialPort.GetPortNames())
                {
                    RS232Comm config = new RS232Comm(comPort, baudRate);
                    try
                    {
                        if (CheckConnectivity(config, pingMessage, readTimeout))
                            connectedDevices.Add(config);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            return connectedDevices;
        }

        /// <summary>
        /// Exact, case-sensitive match against the names the system reports now; an error while
        /// listing ports counts as absent.
        /// </summary>
        public static bool IsComPortExists(string comPort)
        {
            try
            {
                return SerialPort.GetPortNames().Contains(comPort);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool IsOpened()
        {
            if (serialPort != null)
                return serialPort.IsOpen;
            return false;
        }

        /// <summary>
        /// Closes first so every call reopens the port from scratch, ignoring errors from that
        /// close; an open failure is logged and returns false.
        /// </summary>
        public bool Open()
        {
            if (serialPort == null)
                return false;
                
            try
            {
                serialPort.Close();
            }
            catch (Exception ex)
            {
            }

            if (!serialPort.IsOpen)
            {
                try
                {
                    serialPort.Open();
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads until length bytes have arrived, placed from offset on. A timeout or error returns
        /// null.
        /// </summary>
        public byte[] Receive(int offset, int length)
        {
            try
            {
                // For example, offset 2 and length 3 give a 5-byte array whose bytes 2–4 are
                // filled while 0–1 stay zero. A Read may return fewer bytes than asked, so the
                // loop advances by what it got. A Read that waits past ReadTimeOut throws
                // TimeoutException, which ends as null.
                byte[] receiveData = new byte[offset + length];
                int readLength = 0;

                do
                {
                    readLength += serialPort.Read(receiveData, offset + readLength, length - readLength);
                }
                while (readLength != length);

                return receiveData;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Null data throws; a missing or closed port and a write error both give false.
        /// </summary>
        public bool Send(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            if (serialPort != null)
            {
                if (serialPort.IsOpen)
                {
                    try
                    {
                        // Unread input is dropped first, so a later Receive only sees bytes that
                        // arrived after the discard, such as the reply to data.
                        serialPort.DiscardInBuffer();
                        serialPort.Write(data, 0, data.Length); // Writing on the Serial port the message
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        public void WaitForHandShake(ref byte[] handshake, int timeout = 0)
        {
            WaitForHandShake(this, ref handshake, timeout);
        }

        /// <summary>
        /// Reads one byte at a time until handshake[0] equals communication.HandShake, replacing
        /// the caller's array with each byte read. A timeout of 0 means no limit; otherwise the
        /// check runs after each read and 5 ms sleep, so a 100 ms limit can overrun by up to one
        /// ReadTimeOut plus 5 ms. It returns no result, so callers compare handshake[0] themselves.
        /// </summary>
        internal static void WaitForHandShake(ICommunication communication, ref byte[] handshake, int timeout)
        {
            try
            {
                Stopwatch stopWatch = null;

                if (timeout != 0)
                {
                    stopWatch = new Stopwatch();
                    stopWatch.Start();
                }

                while (handshake[0] != communication.HandShake)
                {
                    // A null result (nothing within ReadTimeOut) keeps the last byte, so the wait
                    // goes on.
                    handshake = communication.Receive(0, 1) ?? handshake;
                    Thread.Sleep(5);

                    if (stopWatch != null && stopWatch.ElapsedMilliseconds > timeout)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Internal and Private Methods

        /// <summary>
        /// Hands the bytes waiting on to DataRecieved; with no subscriber they are left for Receive.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // A local copy, so a handler removed between the null check and the call cannot become
            // a null invocation.
            DataReceivedEventHandler dataRecieved = DataRecieved;
            if (dataRecieved == null)
                return;
            try
            {
                byte[] data = new byte[serialPort.BytesToRead];
                serialPort.Read(data, 0, data.Length);
                dataRecieved(this, e, data);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Opens a temporary port with the given settings and writes pingMessage up to four times.
        /// It succeeds only when a reply arrives and its first byte is 0xA8. Any failure, open
        /// errors included, gives false, and finally closes the port so the scan can reuse it.
        /// </summary>
        private static bool CheckConnectivity(RS232Comm rs232Config, byte[] pingMessage, int readTimeout)
        {
            SerialPort serialPort = new SerialPort();

            try
            {
                serialPort.BaudRate = (int)rs232Config.BaudRate;
                serialPort.PortName = rs232Config.ComPort;
                // Only the final Read is bounded by readTimeout, and it runs once a byte is
                // already known to be waiting.
                serialPort.ReadTimeout = readTimeout;
                
                serialPort.Open();

                byte[] pingResponse = new byte[1];

                int attemptNum = 4;
                for (; attemptNum > 0; attemptNum--)
                {
                    serialPort.Write(pingMessage, 0, pingMessage.Length);

                    Thread.Sleep(10);

                    // Each attempt waits 10 ms after writing, then up to two more 10 ms waits
                    // while nothing is buffered. A byte present at the first check leaves
                    // pollsLeft at 2; one that arrives after the first wait leaves 1.
                    int pollsLeft = 2;
                    for (; serialPort.BytesToRead < 1 && pollsLeft > 0; pollsLeft--)
                        Thread.Sleep(10);

                    // pollsLeft stays above 0 only when a byte arrived before the polling budget ran
                    // out.
                    if (pollsLeft > 0)
                        break;
                }

                // attemptNum reaches 0 only when all four attempts saw no byte; a break leaves it
                // at 1 or more.
                if (attemptNum <= 0)
                    throw new Exception();
                
                serialPort.Read(pingResponse, 0, 1);

                if (pingResponse[0] != 0xA8)
                    throw new Exception();
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                serialPort.Close();
            }
            return true;
        }

        private bool IsPortExists(string comPort)
        {
            try
            {
                return SerialPort.GetPortNames().Contains(comPort);
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        #endregion
    }
}
