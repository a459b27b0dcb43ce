using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using QuaraTor;
using Xunit;

namespace QuaraTor.Tests
{
    /// <summary>
    /// The connect job's error paths, with nothing listening on 127.0.0.1.
    /// </summary>
    [Collection("Instrument ports")]
    public class NetworkTests
    {
        [Fact]
        public void FtpUploadWithoutServerIsUnableToConnect()
        {
            Nor150Communication nor150 = new Nor150Communication();
            nor150.IpAddress = IPAddress.Loopback;
            Assert.Equal("Unable to connect", nor150.FtpUpload());
        }

        [Fact]
        public void FtpUploadOfMissingLocalFileCouldNotFindFile()
        {
            // The local file is read from the program's folder before any connection is attempted,
            // so a missing name gives Could not find file even with no server running.
            Assert.Equal("Could not find file", Network.FtpUpload("127.0.0.1", "Missing.bin", "QuaraTorServer.exe"));
        }

        [Fact]
        public void StartQuaraTorServerWithoutTelnetThrows()
        {
            Assert.ThrowsAny<Exception>(() => Network.StartQuaraTorServer("127.0.0.1"));
        }

        [Fact]
        public void WithoutConnectionNothingIsAllowedAndLedIsIdle()
        {
            Nor150Communication nor150 = new Nor150Communication();
            nor150.IpAddress = IPAddress.Loopback;
            Assert.False(nor150.GetAllowed());
            // With no connection to ask, the LED query is expected to fall back to LED_IDLE.
            Assert.Equal(Nor150Communication.LedStatus.LED_IDLE, nor150.GetNor150LedCommand());
        }

        [Fact]
        public async Task InstrumentClosingBeforeAnswerIsNotAllowed()
        {
            // The test listens on port 15001 itself, standing in for the remote control server.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 15001);
            listener.Start();
            try
            {
                // Reads the access request, then closes without answering.
                Task closing = Task.Run(() => { using (TcpClient client = listener.AcceptTcpClient()) client.GetStream().ReadByte(); });
                Nor150Communication nor150 = new Nor150Communication();
                nor150.IpAddress = IPAddress.Loopback;
                nor150.Connect();
                // A connection closed before the access answer must read as not allowed, not
                // throw.
                Assert.False(nor150.GetAllowed());
                await closing;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
