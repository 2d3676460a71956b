/*
 * Common transport contract for the serial and TCP classes: open, close, send, read exact byte
 * counts, wait on a handshake byte and get pushed data.
 */
namespace ValleZa.Communication
{
    public interface ICommunication
    {
        int ReadTimeOut { get; set; }
        int BytesToRead { get; }
        byte HandShake { get; set; }
        event DataReceivedEventHandler DataRecieved;

        bool Close();
        bool IsOpened();
        bool Open();
        byte[] Receive(int offset, int length);
        bool Send(byte[] data);
        void WaitForHandShake(ref byte[] handshake, int timeout = 0);

    }
}
