/*
 * Names the two transport kinds, serial RS232 and TCP/IP, with fixed values 0 and 1.
 */
namespace ValleZa.Communication
{
    public enum CommunicationType
    {
        RS232 = 0,
        TCPIP = 1
    };
}
