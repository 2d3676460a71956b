/*
 * Tests CommunicationRS232 against a loopback serial device. They check that sent bytes come back
 * through Receive, WaitForHandShake and DataRecieved, that a missing port stays closed, and that
 * detection and baud-rate conversion give the expected results. Two helpers take any
 * ICommunication so the TCP/IP tests reuse them. Tests that open the loopback close it at the end,
 * because the next test opens the same port again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValleZa.Communication;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Run under stubs/loopback-device: /dev/ttyUSB9 reads back what is written to it.
    /// </summary>
    public class CommunicationRS232Tests
    {
        private static CommunicationRS232.RS232Comm Loopback()
        {
            return new CommunicationRS232.RS232Comm("/dev/ttyUSB9", BaudRate.BR57600);
        }

        [Fact]
        public void SendReceiveCloseAndOpenOnTheLoopback()
        {
            // The test expects the port to be open right after this constructor, with no call to
            // Open.
            CommunicationRS232 rs232 = new CommunicationRS232(Loopback());
            Assert.True(rs232.IsOpened());
            Assert.True(rs232.Send(new byte[] { 0xA8, 0x01, 0x02 }));
            Assert.Equal(new byte[] { 0xA8, 0x01, 0x02 }, rs232.Receive(0, 3));
            Assert.True(rs232.Close());
            Assert.False(rs232.IsOpened());
            Assert.True(rs232.Open());
            Assert.True(rs232.IsOpened());
            rs232.Close();
        }

        [Fact]
        public void MissingPortIsNotOpened()
        {
            Assert.False(CommunicationRS232.IsComPortExists("COM3"));
            CommunicationRS232.RS232Comm config = new CommunicationRS232.RS232Comm("COM3", BaudRate.BR9600);
            // A configuration for a port that does not exist is expected to end with a null
            // ComPort, and a communication built from it refuses to send.
            Assert.Null(config.ComPort);
            CommunicationRS232 rs232 = new CommunicationRS232(config);
            Assert.False(rs232.IsOpened());
            Assert.False(rs232.Send(new byte[] { 0x01 }));
        }

        [Fact]
        public void ReceiveWithNothingSentTimesOutWithNull()
        {
            CommunicationRS232 rs232 = new CommunicationRS232(Loopback());
            // With a 100 ms read timeout and nothing written, Receive is expected to return null
            // rather than an empty array.
            rs232.ReadTimeOut = 100;
            Assert.Null(rs232.Receive(0, 1));
            rs232.Close();
        }

        [Fact]
        public void DetectConnectedDevicesFindsThePortThatAnswersA8AtEveryRate()
        {
            // The 0xA8 probe waits 200 ms per answer. The loopback should be the only port found,
            // once per BaudRate value in enum order, and a 0x01 probe should find nothing.
            List<CommunicationRS232.RS232Comm> devices = CommunicationRS232.DetectConnectedDevices(new byte[] { 0xA8 }, 200);
            Assert.Equal(new[] { "/dev/ttyUSB9" }, devices.ConvertAll(device => device.ComPort).Distinct());
            Assert.Equal(System.Enum.GetValues<BaudRate>(), devices.ConvertAll(device => device.BaudRate));
            Assert.Empty(CommunicationRS232.DetectConnectedDevices(new byte[] { 0x01 }, 200));
        }

        [Fact]
        public void ReceiveJoinsPiecesAndPlacesThemAtOffset()
        {
            CommunicationRS232 rs232 = new CommunicationRS232(Loopback());
            rs232.Send(new byte[] { 0x01, 0x02 });
            // The second pair arrives 300 ms later, so Receive(0, 4) must keep reading across both
            // pieces before it returns.
            Task.Run(() => { Thread.Sleep(300); rs232.Send(new byte[] { 0x03, 0x04 }); });
            Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04 }, rs232.Receive(0, 4));
            rs232.Send(new byte[] { 0x05, 0x06 });
            // Receive(1, 2) returns offset plus count, 3 bytes: index 0 stays 0x00 and the two
            // received bytes fill indexes 1 and 2.
            Assert.Equal(new byte[] { 0x00, 0x05, 0x06 }, rs232.Receive(1, 2));
            rs232.Close();
        }

        [Fact]
        public void WaitForHandShakeOutlastsReadTimeOut()
        {
            AssertWaitForHandShakeOutlastsReadTimeOut(new CommunicationRS232(Loopback()));
        }

        /// <summary>
        /// Shared with CommunicationTCPIPTests: communication reads back what it sends.
        /// </summary>
        internal static void AssertWaitForHandShakeOutlastsReadTimeOut(ICommunication communication)
        {
            // The handshake byte arrives after 400 ms, four times the read timeout, so
            // WaitForHandShake must keep reading up to its 3000 ms limit and write the byte back
            // through the ref array.
            communication.ReadTimeOut = 100;
            communication.HandShake = 0x55;
            Task.Run(() => { Thread.Sleep(400); communication.Send(new byte[] { 0x55 }); });
            byte[] handshake = { 0x00 };
            communication.WaitForHandShake(ref handshake, 3000);
            Assert.Equal(new byte[] { 0x55 }, handshake);
            communication.Close();
        }

        [Fact]
        public void ConvertBaudRateKeepsListedRatesAndFallsBackTo57600()
        {
            Assert.Equal(BaudRate.BR115200, CommunicationRS232.ConvertBaudRateFromIntToInt(115200));
            Assert.Equal(BaudRate.BR2400, CommunicationRS232.ConvertBaudRateFromIntToInt(2400));
            Assert.Equal(BaudRate.BR57600, CommunicationRS232.ConvertBaudRateFromIntToInt(1200));
        }

        [Fact]
        public void SecondConstructorOpensThePort()
        {
            CommunicationRS232 rs232 = new CommunicationRS232(Loopback(), true);
            Assert.True(rs232.IsOpened());
            rs232.Close();
        }

        [Fact]
        public void DataRecievedGetsTheBytesSent()
        {
            AssertDataRecievedGetsTheBytesSent(new CommunicationRS232(Loopback()));
        }

        internal static void AssertDataRecievedGetsTheBytesSent(ICommunication communication)
        {
            List<byte> received = new List<byte>();
            // The handler may run on another thread, so the list is locked here and in the wait.
            // SpinUntil gives up after 3000 ms, and the assert then shows what did arrive.
            communication.DataRecieved += (sender, e, data) => { lock (received) received.AddRange(data); };
            communication.Send(new byte[] { 0x01, 0x02, 0x03 });
            SpinWait.SpinUntil(() => { lock (received) return received.Count >= 3; }, 3000);
            Assert.Equal(new byte[] { 0x01, 0x02, 0x03 }, received);
            communication.Close();
        }
    }
}
