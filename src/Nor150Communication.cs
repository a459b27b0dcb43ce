/*
 * Acts as a TCP client for an instrument on port 15001. Every request begins with one message-type
 * byte, and the Image, LED and Allowed replies are read straight back from the same stream.
 * Through it the caller asks for access permission, fetches screen images into a WPF Image, reads
 * the LED status, and sends key and left-button events. IpAddress must be set before Connect, and
 * Connect must run before any command. The rotation flag in each image header both rotates the
 * displayed bitmap and remaps later mouse coordinates.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace QuaraTor
{
    public class Nor150Communication
    {
        /// <summary>
        /// One port shared by all instances and used by Connect.
        /// </summary>
        static int _Port = 15001;

        TcpClient _tcpClient;
        /// <summary>
        /// A non-null value means connected. Connect sets it, and Disconnect and SendExit clear it,
        /// so IsConnected and the send methods depend on it.
        /// </summary>
        NetworkStream _networkStream;
        /// <summary>
        /// Stays false until the first image header arrives, and is then overwritten by each
        /// header.
        /// </summary>
        bool _screenRotated = false;

        /// <summary>
        /// Written as the first byte of each request. Image and LED replies echo it back, and the
        /// code checks that echo.
        /// </summary>
        enum MessageType : byte { Version, Allowed, Image, LED, KeyDown, KeyUp, MouseLeftButtonDown, MouseLeftButtonUp, Exit = 255 };

        /// <summary>
        /// Sent as the second byte after KeyDown or KeyUp, with values 0 to 16 in declaration
        /// order.
        /// </summary>
        public enum Nor150Key : byte { VIEW, TBL, FUNC, INFO, CAL, MEM, START_STOP, PAUSE_CONTINUE, SETUP, CANCEL, OK, UP, DOWN, LEFT, RIGHT, PAGEUP, PAGEDOWN };

        public IPAddress IpAddress { get; set; }

        public bool IsConnected { get { if (_networkStream == null) return false; else return true; } }

        /// <summary>
        /// The LED reply byte is cast straight to this enum.
        /// </summary>
        public enum LedStatus : byte { LED_IDLE, LED_READY, LED_BOOTING, LED_RUNNING, LED_TRIGGER_WAIT, LED_OVERLOAD, LED_TRIGGER_ACTIVE, LED_OFF };

        public Nor150Communication()
        {
            // Address 0 is used until the caller assigns a real address.
            IpAddress = new IPAddress(0);
        }

        public string FtpUpload()
        {
            return Network.FtpUpload(IpAddress.ToString(), "QuaraTorServer.bin", "QuaraTorServer.exe");
        }

        public void Connect()
        {
            // Connects synchronously. If the host cannot be reached, the constructor throws and
            // both fields keep their previous values.
            _tcpClient = new TcpClient(IpAddress.ToString(), _Port);
            _networkStream = _tcpClient.GetStream();
        }

        public void Disconnect()
        {
            if (_networkStream != null)
            {
                // Nulling the stream makes IsConnected false and turns the send methods into
                // no-ops.
                _networkStream.Dispose();
                _networkStream = null;
            }
        }
	
	public bool GetAllowed()
	{
		try
		{
        	   // The request is the type byte alone, and the reply is a type byte followed by a
        	   // flag byte.
        	   _networkStream.WriteByte((byte)MessageType.Allowed);
        	   byte msgType = (byte)_networkStream.ReadByte();
        	   int uiAccessGranted = _networkStream.ReadByte();

        	   // Any nonzero flag grants access. A zero flag, a link closed before the flag (-1)
        	   // and any exception, including no connection, deny it.
        	   if(uiAccessGranted <= 0)
            	   {
                	 return false;
              	   }
              	   else
              	   {
                   	return true;
              	  }
	       }
	       catch
	       {
		  return false;
	       }
	}

        /// <summary>
        /// Reads a 6-byte header: the type, a rotation flag, and an Int32 length in this machine's
        /// byte order. It then reads exactly that many image bytes. A closed stream throws
        /// IOException, while a wrong type or a negative length is logged and leaves the screen
        /// unchanged.
        /// </summary>
        public void GetNor150ScreenCommand(Image screen)
        {
            _networkStream.WriteByte((byte)MessageType.Image);

            int totalBytesRead = 0;
            int bytesRead = 0;
            byte[] buffer = new byte[6];
            // Read may return fewer bytes than requested, so this loops until all six have
            // arrived.
            while (totalBytesRead != buffer.Length)
            {
                bytesRead = _networkStream.Read(buffer, totalBytesRead, buffer.Length - totalBytesRead);
                if (bytesRead == 0)
                    throw new IOException("Connection closed while reading image header.");
                totalBytesRead += bytesRead;
            }

            if (buffer[0] != (byte)MessageType.Image)
            {
                Trace.WriteLine("Error: Wrong message type!");
                return;
            }

            // This runs before the length check, so a rejected image still changes how mouse
            // coordinates are mapped.
            if (buffer[1] == 0)
                _screenRotated = false;
            else
                _screenRotated = true;

            // For example, bytes 00 10 00 00 on a little-endian machine give 4096.
            int imageLength = BitConverter.ToInt32(buffer, 2);
            if (imageLength < 0)
            {
                Trace.WriteLine("Error: Invalid image length!");
                return;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // Each read is capped at the bytes still owed, so the next message is not
                // consumed. For example, 20000 bytes can arrive as reads of 8192, 8192 and 3616.
                byte[] chunk = new byte[8192];
                int remaining = imageLength;
                while (remaining > 0)
                {
                    bytesRead = _networkStream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                    if (bytesRead == 0)
                        throw new IOException("Connection closed while reading image.");
                    stream.Write(chunk, 0, bytesRead);
                    remaining -= bytesRead;
                }
                // Rewinds the stream so decoding starts at the first image byte.
                stream.Position = 0;

                BitmapImage actualImage = new BitmapImage();
                actualImage.BeginInit();
                actualImage.StreamSource = stream;
                // OnLoad decodes everything during EndInit, so disposing the stream at the end of
                // the using block is fine.
                actualImage.CacheOption = BitmapCacheOption.OnLoad;
                if (_screenRotated == true)
                    actualImage.Rotation = Rotation.Rotate270;
                actualImage.EndInit();
                actualImage.Freeze();
                screen.Source = actualImage;
            }
        }

        public LedStatus GetNor150LedCommand()
        {
            try
            {
                _networkStream.WriteByte((byte)MessageType.LED);

                byte msgType = (byte)_networkStream.ReadByte();

                LedStatus ledStatus = (LedStatus)_networkStream.ReadByte();

                // The status byte is consumed even when the type is wrong, and LED_IDLE is
                // returned in that case.
                if (msgType != (byte)MessageType.LED)
                    ledStatus = LedStatus.LED_IDLE;

                return ledStatus;
            }
            catch
            {
                // Any exception, including a null stream when not connected, also gives LED_IDLE.
                return LedStatus.LED_IDLE;
            }
        }

        public void SendKeyDownCommand(Nor150Key key)
        {
            if (_networkStream != null)
            {
                _networkStream.WriteByte((byte)MessageType.KeyDown);
                _networkStream.WriteByte((byte)key);
            }
        }

        public void SendKeyUpCommand(Nor150Key key)
        {
            if (_networkStream != null)
            {
                _networkStream.WriteByte((byte)MessageType.KeyUp);
                _networkStream.WriteByte((byte)key);
            }
        }

        public void SendMouseDownCommand(int x, int y)
        {
            SendMouseCommand(MessageType.MouseLeftButtonDown, x, y);
        }

        public void SendMouseUpCommand(int x, int y)
        {
            SendMouseCommand(MessageType.MouseLeftButtonUp, x, y);
        }

        void SendMouseCommand(MessageType type, int x, int y)
        {
            if (_networkStream != null)
            {
                // In rotated mode, touch coordinates are turned back into the instrument's
                // orientation. For example, x=100, y=50 is sent as x=430, y=100.
                if (_screenRotated == true)
                {
                    int temp = x;
                    x = 480 - y;
                    y = temp;
                }
                // Each coordinate is 4 bytes in machine byte order, so the whole message is 9
                // bytes.
                byte[] arrayX = BitConverter.GetBytes(x);
                byte[] arrayY = BitConverter.GetBytes(y);

                _networkStream.WriteByte((byte)type);
                _networkStream.Write(arrayX, 0, 4);
                _networkStream.Write(arrayY, 0, 4);
            }
        }

        public void SendExit()
        {
            if (_networkStream != null)
            {
                _networkStream.WriteByte((byte)MessageType.Exit);
                // Sends the exit byte and then drops the stream just as Disconnect does.
                _networkStream.Dispose();
                _networkStream = null;
            }
        }


     }
}
