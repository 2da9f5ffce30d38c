using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xunit;

namespace EvdaLor.Tests
{
    public class SensorTests : IDisposable
    {
        private readonly Cable _cable = new Cable();
        private readonly SensorStandIn _device;
        private readonly Rennonix92000 _sensor;

        public SensorTests()
        {
            _device = new SensorStandIn(_cable.Device);
            _sensor = new Rennonix92000(_cable.Host);
            // Connect comes before PowerUp, so the library's port is open when the startup "*"
            // arrives.
            Assert.True(_sensor.Connect());
            PowerUp();
        }

        // Powers the stand-in up and waits until the library has taken in the startup "*", so that
        // no reply is still arriving when a test closes the port.
        private void PowerUp()
        {
            using (var started = new ManualResetEventSlim())
            {
                // The handler only watches for the startup "*". It is removed again so it doesn't
                // see later replies. The second PowerUp in SettingsAreSentAndStored goes through
                // this same wait.
                EventHandler onStartup = (sender, e) =>
                {
                    if (((Rennonix92000.DataReceivedEventArgs)e).Data == "*") started.Set();
                };
                _sensor.DataReceived += onStartup;
                _device.PowerUp();
                Assert.True(started.Wait(1000));
                _sensor.DataReceived -= onStartup;
            }
        }

        public void Dispose()
        {
            _device.Dispose();
            _sensor.Disconnect();
            _cable.Dispose();
        }

        [Fact]
        public void RenamingAndReRatingAnOpenPortReopensIt()
        {
            using (var other = new Cable())
            {
                // SetPortName on an open port moves the connection to the other cable's host end
                // and keeps it connected. The name is switched back before that cable is disposed.
                Assert.True(_sensor.SetPortName(other.Host));
                Assert.Equal(other.Host, _sensor.GetPortName());
                Assert.True(_sensor.IsConnected());
                Assert.True(_sensor.SetPortName(_cable.Host));
            }
            Assert.True(_sensor.SetPortBaudRate(19200));
            Assert.Equal(19200, _sensor.GetBaud());
            Assert.True(_sensor.EnterCommandMode());
            Assert.True(_sensor.Disconnect());
            Assert.False(_sensor.IsConnected());
        }

        [Fact]
        public void SendWritesAndWaitsForTheReplyThatListenersGet()
        {
            var received = new List<string>();
            _sensor.DataReceived += (sender, e) => received.Add(((Rennonix92000.DataReceivedEventArgs)e).Data);
            Assert.True(_sensor.Send("\x1B\x1B\x1B", ">"));
            Assert.True(_device.InCommandMode);
            Assert.True(Cable.Until(() => received.Exists(data => data.Contains('>'))));
            Assert.True(_sensor.Send("XX\r"));
            Assert.True(Cable.Until(() => !_device.InCommandMode));
        }

        [Fact]
        public void CommandModeIsEnteredAndLeft()
        {
            Assert.True(_sensor.EnterCommandMode());
            Assert.True(_device.InCommandMode);
            Assert.True(_sensor.ExitCommandMode());
            Assert.True(Cable.Until(() => !_device.InCommandMode));
        }

        [Fact]
        public void FactoryModeIsEnteredAndLeft()
        {
            Assert.True(_sensor.EnterCommandMode());
            Assert.True(_sensor.EnterFactoryMode());
            Assert.True(_device.FactoryMode);
            Assert.True(_sensor.ExitFactoryMode());
            Assert.False(_device.FactoryMode);
        }

        [Fact]
        public void FactoryResetRestoresTheFactorySettings()
        {
            Assert.True(_sensor.EnterCommandMode());
            Assert.True(_sensor.SetWsUnits(Rennonix92000.WsUnits.Knots));
            Assert.Equal("2", _device.Settings[4]);
            Assert.True(_sensor.FactoryReset());
            Assert.Equal("4", _device.Settings[4]);
        }

        [Fact]
        public async Task AcquireCatchesThePowerUpAndEntersCommandMode()
        {
            var powerUp = Task.Run(() => { Thread.Sleep(100); _device.PowerUp(); });
            _sensor.Acquire();
            await powerUp;
            Assert.True(_sensor.FlagAcquired);
            Assert.True(_device.InCommandMode);
        }

        [Fact]
        public async Task FlashModeIsEnteredDuringThePowerUp()
        {
            // The flash keyword has to arrive within the bootloader half-second. After that,
            // PowerUp returns without starting operate mode.
            var powerUp = Task.Run(() => { Thread.Sleep(100); _device.PowerUp(); });
            Assert.True(_sensor.EnterFlashMode());
            await powerUp;
            Assert.True(_device.InFlashMode);
        }

        [Fact]
        public void CalibrationIsSentInFactoryMode()
        {
            Assert.True(_sensor.EnterCommandMode());
            Assert.True(_sensor.SetPathLengths(412, 413, 414));
            Assert.True(_device.FactoryMode);
            Assert.True(_sensor.SetSosTemperature(21.5f));
            Assert.True(_sensor.DoSosCal());
            Assert.True(_sensor.SetFactoryTempOffset(-1.5f));
            Assert.True(_sensor.SetFactoryRhOffset(2.5f));
            Assert.True(_sensor.SetFactoryBaroOffset(1.25f));
            Assert.True(_sensor.SetFactoryWsMultiplier(1010));
            Assert.True(_sensor.SetFactoryWdOffset(-3.5f));
            Assert.True(_sensor.SetSerialNumber(123456));
            var expected = new SortedDictionary<int, string>
            {
                { 21, "00412" }, { 22, "00413" }, { 23, "00414" }, { 27, "02150" }, { 28, "" },
                { 30, "-015" }, { 31, "025" }, { 32, "00125" }, { 44, "01010" }, { 45, "-0035" },
                { 90, "123456" },
            };
            Assert.Equal(expected, new SortedDictionary<int, string>(_device.Calibration));
        }

        [Fact]
        public void SettingsAreSentAndStored()
        {
            _device.TipCount = 5;
            Assert.True(_sensor.EnterCommandMode());
            Assert.True(_sensor.SetOutputMode(3));
            Assert.True(_sensor.SetSerialFormat(Rennonix92000.SerialFormat.Nmea));
            Assert.True(_sensor.SetBaudRate(Rennonix92000.BaudRate._19200));
            Assert.True(_sensor.SetWdOffset(-12.5f));
            Assert.True(_sensor.SetTempOffset(1.5f));
            Assert.True(_sensor.SetMagDeclination("+0123"));
            Assert.True(_sensor.ResetTipCount());
            Assert.True(_sensor.StoreParams());
            PowerUp();
            // Worked values: output mode 3 gives SET01 "03", NMEA gives SET02 "4", 19200 gives
            // SET03 "19", −12.5 gives SET08 "-0125", and 1.5 gives SET16 "+015". The declination
            // string is passed unchanged as SET26.
            Assert.Equal("03", _device.Settings[1]);
            Assert.Equal("4", _device.Settings[2]);
            Assert.Equal("19", _device.Settings[3]);
            Assert.Equal("-0125", _device.Settings[8]);
            Assert.Equal("+015", _device.Settings[16]);
            Assert.Equal("+0123", _device.Settings[26]);
            Assert.Equal(0, _device.TipCount);
        }

        [Fact]
        public void ReportReachesListenersAsOneString()
        {
            var received = new List<string>();
            _sensor.DataReceived += (sender, e) => received.Add(((Rennonix92000.DataReceivedEventArgs)e).Data);
            // Report(true) asks for the CAL lines as well. The whole report, ending in the prompt,
            // must reach listeners as one string.
            Assert.True(_sensor.Report(true));
            Assert.True(Cable.Until(() => received.Exists(data => data.Contains("CAL90"))));
            string report = received.Find(data => data.Contains("CAL90"));
            Assert.Contains("SET01 01", report);
            Assert.EndsWith(">", report);
        }

        [Fact]
        public void ADeviceThatDoesNotAnswerFailsTheCommands()
        {
            _device.Dispose();
            Assert.False(_sensor.EnterCommandMode());
            Assert.False(_sensor.SetOutputMode(1));
            Assert.False(_sensor.StoreParams());
            Assert.False(_sensor.SetSerialNumber(1));
        }

        [Fact]
        public void CallsOnAClosedPortFail()
        {
            // After Disconnect each call returns false, both forms of Send included.
            Assert.True(_sensor.Disconnect());
            Assert.False(_sensor.Send("XX\r"));
            Assert.False(_sensor.Send("XX\r", ">"));
            Assert.False(_sensor.EnterCommandMode());
            Assert.False(_sensor.SetWsUnits(Rennonix92000.WsUnits.Ms));
            Assert.False(_sensor.SetPathLengths(1, 2, 3));
            Assert.False(_sensor.EnterFlashMode());
            Assert.False(_sensor.Report(false));
        }

        [Fact]
        public async Task FlagCancelEndsTheWaits()
        {
            // Setting FlagCancel during Acquire's wait ends it unacquired, and the library clears
            // the flag again. Set beforehand, the flag makes Send return true although its
            // expected reply never comes.
            var cancel = Task.Run(() => { Thread.Sleep(200); _sensor.FlagCancel = true; });
            _sensor.Acquire();
            await cancel;
            Assert.False(_sensor.FlagAcquired);
            Assert.False(_sensor.FlagCancel);
            _sensor.FlagCancel = true;
            Assert.True(_sensor.Send("XX\r", "no such reply"));
        }

        [Fact]
        public void ConnectToAMissingPortFails()
        {
            // For a device path that doesn't exist, Connect returns false.
            Assert.False(new Rennonix92000("/dev/evdalor-missing").Connect());
        }
    }
}
