using System;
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
            _device.PowerUp();
            _sensor = new Rennonix92000(_cable.Host);
            Assert.True(_sensor.Connect());
        }

        public void Dispose()
        {
            _sensor.Disconnect();
            _device.Dispose();
            _cable.Dispose();
        }

        [Fact]
        public void RenamingAndReRatingAnOpenPortReopensIt()
        {
            using (var other = new Cable())
            {
                Assert.True(_sensor.SetPortName(other.Host));
                Assert.Equal(other.Host, _sensor.GetPortName());
                Assert.True(_sensor.IsConnected());
            }
            Assert.True(_sensor.SetPortName(_cable.Host));
            Assert.True(_sensor.SetPortBaudRate(19200));
            Assert.Equal(19200, _sensor.GetBaud());
            Assert.True(_sensor.EnterCommandMode());
            Assert.True(_sensor.Disconnect());
            Assert.False(_sensor.IsConnected());
        }

        [Fact]
        public void ConnectToAMissingPortFails()
        {
            Assert.False(new Rennonix92000("/dev/evdalor-missing").Connect());
        }
    }
}
