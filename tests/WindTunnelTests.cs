using System;
using Stubs;
using Xunit;

namespace EvdaLor.Tests
{
    public class WindTunnelTests : IDisposable
    {
        private readonly Cable _cable = new Cable();
        private readonly WindTunnelStandIn _device;
        private readonly WindTunnel _tunnel;

        public WindTunnelTests()
        {
            _device = new WindTunnelStandIn(_cable.Device);
            _tunnel = new WindTunnel { PortName = _cable.Host };
        }

        public void Dispose()
        {
            _tunnel.Disconnect();
            _device.Dispose();
            _cable.Dispose();
        }

        [Fact]
        public void ConnectReachesTheFanAndDisconnectCloses()
        {
            Assert.True(_tunnel.Connect());
            Assert.True(_tunnel.IsConnected());
            // Rpm reaching 250 shows that SetSpeed both sent the speed and started the fan.
            Assert.True(_tunnel.SetSpeed(250));
            Assert.True(Cable.Until(() => _device.Rpm == 250));
            Assert.True(_tunnel.Disconnect());
            Assert.False(_tunnel.IsConnected());
        }

        [Fact]
        public void SetSpeedRunsTheFanCappedAt1600AndZeroStopsIt()
        {
            Assert.True(_tunnel.Connect());
            Assert.True(_tunnel.SetSpeed(800));
            Assert.Equal(800, _tunnel.getRpm());
            // 2000 is asked for and 1600 comes back, so the library caps the speed at 1600 before
            // sending it.
            Assert.True(_tunnel.SetSpeed(2000));
            Assert.Equal(1600, _tunnel.getRpm());
            // A speed of zero stops the fan, so getRpm reads 0.
            Assert.True(_tunnel.SetSpeed(0));
            Assert.Equal(0, _tunnel.getRpm());
        }

        [Fact]
        public void StopStopsTheFan()
        {
            Assert.True(_tunnel.Connect());
            Assert.True(_tunnel.SetSpeed(500));
            Assert.True(_tunnel.Stop());
            Assert.True(Cable.Until(() => !_device.Running));
        }
    }
}
