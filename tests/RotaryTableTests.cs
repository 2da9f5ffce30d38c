using System;
using Stubs;
using Xunit;

namespace EvdaLor.Tests
{
    public class RotaryTableTests : IDisposable
    {
        private readonly Cable _cable = new Cable();
        private readonly RotaryTableStandIn _device;
        private readonly RotaryTable _table;

        public RotaryTableTests()
        {
            _device = new RotaryTableStandIn(_cable.Device);
            _table = new RotaryTable { PortName = _cable.Host };
        }

        public void Dispose()
        {
            _table.Disconnect();
            _device.Dispose();
            _cable.Dispose();
        }

        [Fact]
        public void ConnectReachesTheTableAndDisconnectCloses()
        {
            Assert.True(_table.Connect());
            Assert.True(_table.IsConnected());
            Assert.True(_table.SetRotationRate(5));
            Assert.True(Cable.Until(() => _device.Speed == 400));
            Assert.True(_table.Disconnect());
            Assert.False(_table.IsConnected());
        }
    }
}
