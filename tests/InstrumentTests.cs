using System;
using System.Net;
using System.Threading;
using QuaraTor;
using Stubs;
using Xunit;

namespace QuaraTor.Tests
{
    /// <summary>
    /// The jobs that talk to the instrument, through the stand-in on 127.0.0.1, joined in the
    /// order of MainWindow.connectTimer_Tick.
    /// </summary>
    [Collection("Instrument ports")]
    public class InstrumentTests : IDisposable
    {
        Instrument _instrument;

        /// <summary>
        /// Starts the stand-in and runs the upload, telnet and connect steps against it.
        /// </summary>
        Nor150Communication ConnectTo(bool allowed)
        {
            _instrument = new Instrument(IPAddress.Loopback, allowed, false);
            _instrument.Start();
            Nor150Communication nor150 = new Nor150Communication();
            nor150.IpAddress = IPAddress.Loopback;
            Assert.Equal("Ok", nor150.FtpUpload());
            Network.StartQuaraTorServer(nor150.IpAddress.ToString());
            nor150.Connect();
            return nor150;
        }

        public void Dispose()
        {
            _instrument.Stop();
        }

        [Fact]
        public void ConnectUploadsStartsServerAndIsAllowed()
        {
            Nor150Communication nor150 = ConnectTo(true);
            // The second upload finds, through the SIZE check, the file kept by the first upload,
            // so it answers File already exists.
            Assert.Equal("File already exists", nor150.FtpUpload());
            Assert.True(nor150.GetAllowed());
            Assert.True(nor150.IsConnected);
        }

        [Fact]
        public void RefusingInstrumentIsNotAllowed()
        {
            Assert.False(ConnectTo(false).GetAllowed());
        }

        [Fact]
        public void StartStopKeyTurnsLedToRunning()
        {
            Nor150Communication nor150 = ConnectTo(true);
            nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.START_STOP);
            nor150.SendKeyUpCommand(Nor150Communication.Nor150Key.START_STOP);
            Assert.Equal(Nor150Communication.LedStatus.LED_RUNNING, nor150.GetNor150LedCommand());
        }

        [Fact]
        public void TouchReachesInstrumentAtItsPoint()
        {
            Nor150Communication nor150 = ConnectTo(true);
            nor150.SendMouseDownCommand(100, 200);
            nor150.SendMouseUpCommand(100, 200);
            // The LED answer comes after the touches have been read.
            nor150.GetNor150LedCommand();
            Assert.Equal(100, _instrument.TouchX);
            Assert.Equal(200, _instrument.TouchY);
        }

        [Fact]
        public void ExitDisconnectsAndLaterKeysAreNotSent()
        {
            Nor150Communication nor150 = ConnectTo(true);
            nor150.SendExit();
            Assert.False(nor150.IsConnected);
            Assert.True(SpinWait.SpinUntil(() => _instrument.ExitSeen, 5000));
            nor150.SendKeyDownCommand(Nor150Communication.Nor150Key.START_STOP);
            Assert.Equal(Instrument.LED_READY, _instrument.Led);
        }
    }
}
