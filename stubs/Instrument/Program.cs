// A plain stand-in for the measuring instrument, not the instrument's software: it serves the
// instrument's side of what QuaraTor calls (FTP on port 21, telnet on port 23 and the remote
// control server on port 15001), so that the program can connect without the device.
using System;
using System.Net;

namespace Stubs
{
    class Program
    {
        /// <summary>
        /// Instrument.exe [address] [-refuse] [-rotated]: listens on 127.0.0.1 unless given another
        /// address, until Enter is pressed.
        /// </summary>
        static void Main(string[] args)
        {
            IPAddress address = IPAddress.Loopback;
            bool allowed = true;
            bool rotated = false;
            foreach (string arg in args)
            {
                if (arg == "-refuse")
                    allowed = false;
                else if (arg == "-rotated")
                    rotated = true;
                else
                    address = IPAddress.Parse(arg);
            }
            Instrument instrument = new Instrument(address, allowed, rotated);
            instrument.Start();
            Console.WriteLine("Instrument stand-in on {0}: FTP 21, telnet 23, remote control 15001. Press Enter to stop.", address);
            Console.ReadLine();
            instrument.Stop();
        }
    }
}
