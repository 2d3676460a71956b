/*
 * Scans serial ports for devices answering a one-byte probe, or sends bytes given in hex over TCP
 * or serial and prints the reply. The link type depends on whether the first argument parses as an
 * IP address. The steps run in order on one ICommunication: open, send, receive, close.
 */
using System;
using System.Linq;
using System.Net;
using ValleZa.Communication;

namespace Example
{
    /// <summary>
    /// PORT BAUD HEX... or IP PORT HEX...: sends the bytes and prints the reply.
    /// With no arguments, prints each port and rate that answers the ping A8.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                // Each answering device is printed as its port name and numeric rate, and the exit
                // code is 0 even when none answer.
                foreach (CommunicationRS232.RS232Comm device in CommunicationRS232.DetectConnectedDevices(new byte[] { 0xA8 }, 500))
                    Console.WriteLine(device.ComPort + " " + (int)device.BaudRate);
                return 0;
            }

            ICommunication communication;
            IPAddress ipAddress;
            // A dotted IP string selects TCP, and anything else is treated as a serial port name.
            if (IPAddress.TryParse(args[0], out ipAddress))
                communication = new CommunicationTCPIP(new CommunicationTCPIP.TCPIPConfig(ipAddress, int.Parse(args[1])));
            else
                communication = new CommunicationRS232(new CommunicationRS232.RS232Comm(args[0], CommunicationRS232.ConvertBaudRateFromIntToInt(int.Parse(args[1]))));
            if (!communication.IsOpened())
            {
                Console.WriteLine(args[0] + " is not opened");
                return 1;
            }

            // Each argument after the second is one base-16 byte, so "A8" becomes 168, and a value
            // above FF throws.
            byte[] data = args.Skip(2).Select(hex => Convert.ToByte(hex, 16)).ToArray();
            communication.Send(data);
            // The code asks for as many bytes as it sent.
            byte[] reply = communication.Receive(0, data.Length);
            Console.WriteLine(reply == null ? "no reply" : Tools.ByteToString(reply));
            communication.Close();
            return 0;
        }
    }
}
