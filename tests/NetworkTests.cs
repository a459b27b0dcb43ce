using System;
using System.Net;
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
            Assert.Equal(Nor150Communication.LedStatus.LED_IDLE, nor150.GetNor150LedCommand());
        }
    }
}
