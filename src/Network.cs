using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace QuaraTor
{
    /// <summary>
    /// The instrument's own services on the USB network link: FTP puts the server program on the
    /// instrument, and telnet starts it.
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// The USB link's network, 10.150.150.0/24; the instrument itself is 10.150.150.1.
        /// </summary>
        static string _UsbNetwork = "10.150.150.";
        static int _FtpPort = 21;
        static int _TelnetPort = 23;
        static string _ServerProgram = "QuaraTorServer.exe";
        /// <summary>
        /// Milliseconds the telnet service has to connect and to answer.
        /// </summary>
        static int _Timeout = 5000;

        /// <summary>
        /// This PC's IPv4 address on the USB link, or string.Empty when no interface that is up has
        /// one.
        /// </summary>
        public static string GetUsbIpAddress()
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                    continue;
                foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    string address = unicast.Address.ToString();
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && address.StartsWith(_UsbNetwork))
                        return address;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Puts localFile from the program's folder on the instrument as remoteFile. The answers
        /// are the texts that MainWindow.connectTimer_Tick compares; any other error gives its
        /// message.
        /// </summary>
        public static string FtpUpload(string ipAddress, string localFile, string remoteFile)
        {
            try
            {
                byte[] data = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), localFile));
                string uri = "ftp://" + ipAddress + ":" + _FtpPort + "/" + remoteFile;
                try
                {
                    // SIZE succeeds only for a file that is already there, which is then kept.
                    using (FtpRequest(uri, WebRequestMethods.Ftp.GetFileSize).GetResponse()) { }
                    return "File already exists";
                }
                catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    // An error reply to SIZE means the file is not there yet.
                }
                FtpWebRequest request = FtpRequest(uri, WebRequestMethods.Ftp.UploadFile);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (request.GetResponse()) { }
                return "Ok";
            }
            catch (FileNotFoundException)
            {
                return "Could not find file";
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ConnectFailure)
            {
                return "Unable to connect";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Anonymous and binary, each request on a control connection of its own.
        /// </summary>
        static FtpWebRequest FtpRequest(string uri, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Credentials = new NetworkCredential("anonymous", "");
            request.UseBinary = true;
            request.KeepAlive = false;
            return request;
        }

        /// <summary>
        /// Runs the uploaded server program from the instrument's telnet prompt. Throws when the
        /// service can't be reached or doesn't answer in time.
        /// </summary>
        public static void StartQuaraTorServer(string ipAddress)
        {
            using (TcpClient client = new TcpClient())
            {
                if (!client.ConnectAsync(ipAddress, _TelnetPort).Wait(_Timeout))
                    throw new TimeoutException("The telnet service did not answer.");
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = _Timeout;
                ReadPrompt(stream);
                byte[] command = Encoding.ASCII.GetBytes(_ServerProgram + "\r\n");
                stream.Write(command, 0, command.Length);
                ReadPrompt(stream);
            }
        }

        /// <summary>
        /// Reads up to the '>' that ends the telnet prompt.
        /// </summary>
        static void ReadPrompt(NetworkStream stream)
        {
            int value;
            do
            {
                value = stream.ReadByte();
                if (value < 0)
                    throw new IOException("The telnet service closed the connection.");
            }
            while (value != '>');
        }
    }
}
