using System.Net;
using ValleZa.Communication;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Run under stubs/loopback-device: 127.0.0.1:9009 echoes what is sent to it.
    /// </summary>
    public class CommunicationTCPIPTests
    {
        private static CommunicationTCPIP Echo(int port = 9009)
        {
            // The connection is made in the constructor: the tests check IsOpened straight after
            // it, with no Open call.
            return new CommunicationTCPIP(new CommunicationTCPIP.TCPIPConfig(IPAddress.Loopback, port));
        }

        [Fact]
        public void SendReceiveAndCloseOnTheEcho()
        {
            CommunicationTCPIP tcpip = Echo();
            Assert.True(tcpip.IsOpened());
            Assert.True(tcpip.Send(new byte[] { 0xA8, 0x01, 0x02 }));
            Assert.Equal(new byte[] { 0xA8, 0x01, 0x02 }, tcpip.Receive(0, 3));
            Assert.True(tcpip.Close());
            Assert.False(tcpip.IsOpened());
        }

        [Fact]
        public void NothingListeningIsNotOpened()
        {
            // Nothing listens on 9010, so the object is built without throwing yet stays closed
            // and refuses to send.
            CommunicationTCPIP tcpip = Echo(9010);
            Assert.False(tcpip.IsOpened());
            Assert.False(tcpip.Send(new byte[] { 0x01 }));
        }

        [Fact]
        public void WaitForHandShakeOutlastsReadTimeOut()
        {
            CommunicationRS232Tests.AssertWaitForHandShakeOutlastsReadTimeOut(Echo());
        }

        [Fact]
        public void DataRecievedGetsTheBytesSent()
        {
            CommunicationRS232Tests.AssertDataRecievedGetsTheBytesSent(Echo());
        }
    }
}
