// A plain stand-in for the measuring instrument, not the instrument's software: FTP keeps the
// uploaded files, telnet starts the remote control server when it is given a kept file's name, and
// that server answers QuaraTor's Nor150Communication byte for byte from a small state of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class Instrument
    {
        static int _FtpPort = 21;
        static int _TelnetPort = 23;
        static int _RemoteControlPort = 15001;
        static string _Prompt = "> ";

        /// <summary>
        /// The message types and their byte codes as Nor150Communication writes and reads them.
        /// </summary>
        enum MessageType : byte { Version, Allowed, Image, LED, KeyDown, KeyUp, MouseLeftButtonDown, MouseLeftButtonUp, Exit = 255 };

        /// <summary>
        /// The LED states and the key that this stand-in acts on, by their codes on the wire.
        /// </summary>
        public const byte LED_READY = 1;
        public const byte LED_RUNNING = 3;
        const byte KEY_START_STOP = 6;

        IPAddress _address;
        bool _allowed;
        bool _rotated;
        Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        List<TcpListener> _listeners = new List<TcpListener>();
        List<TcpClient> _clients = new List<TcpClient>();
        TcpListener _remoteControl;

        public volatile byte Led = LED_READY;
        public volatile int TouchX = -1;
        public volatile int TouchY = -1;
        public volatile bool ExitSeen;

        public Instrument(IPAddress address, bool allowed, bool rotated)
        {
            _address = address;
            _allowed = allowed;
            _rotated = rotated;
        }

        public void Start()
        {
            Listen(_FtpPort, ServeFtp);
            Listen(_TelnetPort, ServeTelnet);
        }

        /// <summary>
        /// Stops every server and closes every open connection.
        /// </summary>
        public void Stop()
        {
            lock (_listeners)
            {
                foreach (TcpListener listener in _listeners)
                    listener.Stop();
                foreach (TcpClient client in _clients)
                    client.Close();
                _listeners.Clear();
                _clients.Clear();
                _remoteControl = null;
            }
        }

        TcpListener Listen(int port, Action<TcpClient> serve)
        {
            TcpListener listener = new TcpListener(_address, port);
            // Lets a stand-in started again at once bind the same ports.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            lock (_listeners)
                _listeners.Add(listener);
            Run(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        lock (_listeners)
                            _clients.Add(client);
                        Run(() => Serve(client, serve));
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            });
            return listener;
        }

        static void Run(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        static void Serve(TcpClient client, Action<TcpClient> serve)
        {
            try
            {
                using (client)
                    serve(client);
            }
            catch (Exception)
            {
                // The peer went away or the stand-in was stopped: that ends the session.
            }
        }

        // ***************
        //    F T P
        //

        void ServeFtp(TcpClient client)
        {
            StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII);
            writer.AutoFlush = true;
            writer.NewLine = "\r\n";
            writer.WriteLine("220 Instrument stand-in");
            TcpListener passive = null;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int space = line.IndexOf(' ');
                string command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                string name = space < 0 ? string.Empty : line.Substring(space + 1).TrimStart('/');
                switch (command)
                {
                    case "USER":
                        writer.WriteLine("331 Any password will do");
                        break;
                    case "PASS":
                        writer.WriteLine("230 Logged in");
                        break;
                    case "PWD":
                        writer.WriteLine("257 \"/\" is the current directory");
                        break;
                    case "TYPE":
                        writer.WriteLine("200 Type set");
                        break;
                    case "PASV":
                        passive = new TcpListener(_address, 0);
                        passive.Start();
                        int port = ((IPEndPoint)passive.LocalEndpoint).Port;
                        writer.WriteLine("227 Entering Passive Mode ({0},{1},{2})", string.Join(",", _address.GetAddressBytes()), port / 256, port % 256);
                        break;
                    case "SIZE":
                        byte[] kept;
                        lock (_files)
                            _files.TryGetValue(name, out kept);
                        writer.WriteLine(kept != null ? "213 " + kept.Length : "550 No such file");
                        break;
                    case "STOR":
                        writer.WriteLine("150 Ready for data");
                        using (TcpClient data = passive.AcceptTcpClient())
                        using (MemoryStream file = new MemoryStream())
                        {
                            data.GetStream().CopyTo(file);
                            lock (_files)
                                _files[name] = file.ToArray();
                        }
                        passive.Stop();
                        writer.WriteLine("226 Transfer complete");
                        break;
                    case "QUIT":
                        writer.WriteLine("221 Goodbye");
                        return;
                    default:
                        writer.WriteLine("502 Command not implemented");
                        break;
                }
            }
        }

        // *****************
        //    T E L N E T
        //

        void ServeTelnet(TcpClient client)
        {
            StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII);
            writer.AutoFlush = true;
            writer.NewLine = "\r\n";
            writer.Write(_Prompt);
            string line;
            while ((line = reader.ReadLine()) != null && line.Trim() != "exit")
            {
                string name = line.Trim();
                bool kept;
                lock (_files)
                    kept = _files.ContainsKey(name);
                if (kept)
                    StartRemoteControl();
                else if (name.Length > 0)
                    writer.WriteLine("'{0}' is not found.", name);
                writer.Write(_Prompt);
            }
        }

        void StartRemoteControl()
        {
            lock (_listeners)
            {
                if (_remoteControl == null)
                    _remoteControl = Listen(_RemoteControlPort, ServeRemoteControl);
            }
        }

        // *********************************
        //    R E M O T E  C O N T R O L
        //

        void ServeRemoteControl(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            BinaryReader reader = new BinaryReader(stream);
            int type;
            while ((type = stream.ReadByte()) >= 0)
            {
                switch ((MessageType)type)
                {
                    case MessageType.Allowed:
                        stream.Write(new byte[] { (byte)MessageType.Allowed, (byte)(_allowed ? 1 : 0) }, 0, 2);
                        break;
                    case MessageType.Image:
                        byte[] image = Screen();
                        stream.Write(new byte[] { (byte)MessageType.Image, (byte)(_rotated ? 1 : 0) }, 0, 2);
                        stream.Write(BitConverter.GetBytes(image.Length), 0, 4);
                        stream.Write(image, 0, image.Length);
                        break;
                    case MessageType.LED:
                        stream.Write(new byte[] { (byte)MessageType.LED, Led }, 0, 2);
                        break;
                    case MessageType.KeyDown:
                        if (reader.ReadByte() == KEY_START_STOP)
                            Led = Led == LED_READY ? LED_RUNNING : LED_READY;
                        break;
                    case MessageType.KeyUp:
                        reader.ReadByte();
                        break;
                    case MessageType.MouseLeftButtonDown:
                    case MessageType.MouseLeftButtonUp:
                        TouchX = reader.ReadInt32();
                        TouchY = reader.ReadInt32();
                        break;
                    case MessageType.Exit:
                        ExitSeen = true;
                        lock (_listeners)
                        {
                            _remoteControl.Stop();
                            _remoteControl = null;
                        }
                        return;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// The screen as a 24-bit BMP, 272 x 480, or 480 x 272 when rotated: a plain background with
        /// a white mark at the last touch point.
        /// </summary>
        byte[] Screen()
        {
            int width = _rotated ? 480 : 272;
            int height = _rotated ? 272 : 480;
            int stride = (width * 3 + 3) / 4 * 4;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(new byte[] { (byte)'B', (byte)'M' });
                writer.Write(54 + stride * height);
                writer.Write(0);
                writer.Write(54);
                writer.Write(40);
                writer.Write(width);
                writer.Write(height);
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);
                writer.Write(stride * height);
                writer.Write(new byte[16]);
                // Rows go from the bottom up; each pixel is blue, green, red.
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        bool mark = Math.Abs(x - TouchX) <= 4 && Math.Abs(y - TouchY) <= 4;
                        writer.Write(mark ? new byte[] { 255, 255, 255 } : new byte[] { 130, 90, 60 });
                    }
                    writer.Write(new byte[stride - width * 3]);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
