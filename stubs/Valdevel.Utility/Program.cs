// A plain stand-in for the USB setup program that App.Setup runs, not that program: it configures
// nothing, and only tells whether the USB link to the instrument is already set up.
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Stubs
{
    class Program
    {
        /// <summary>
        /// Valdevel.Utility.exe usb: exits 0 (already set up) when a network interface that is up
        /// has an address in the instrument's USB network 10.150.150.0/24, and 2 (failed) otherwise.
        /// </summary>
        static int Main(string[] args)
        {
            bool setUp = NetworkInterface.GetAllNetworkInterfaces()
                .Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up)
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Any(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork && unicast.Address.ToString().StartsWith("10.150.150."));
            return args.Length == 1 && args[0] == "usb" && setUp ? 0 : 2;
        }
    }
}
