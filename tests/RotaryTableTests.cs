using System;
using System.Threading;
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

        [Fact]
        public void InitPutsTheTableOnlineAndSetsTheLimitMode()
        {
            Assert.True(_table.Connect());
            Assert.True(_table.Init());
            Assert.True(Cable.Until(() => _device.LimitMode == 2));
            Assert.True(_device.Online);
        }

        [Fact]
        public void MovesTurnTheTableAtTheRateSet()
        {
            Assert.True(_table.Connect());
            Assert.True(_table.SetRotationRate(10));
            Assert.True(_table.MoveAbsolute(5));
            Assert.False(_table.Ready());
            Thread.Sleep(400);
            Assert.True(_table.Ready());
            Assert.Equal(400, _device.Position);
            Assert.True(_table.MoveRelative(5));
            Assert.True(Cable.Until(() => _device.Position == 800));
            // Relative moves start from the current position: 400 + 400 = 800, then 800 − 800 = 0.
            Assert.True(_table.MoveRelative(-10));
            Assert.True(Cable.Until(() => _device.Position == 0));
        }

        [Fact]
        public void ReturnToZeroGoesBackToTheZeroIndex()
        {
            Assert.True(_table.Connect());
            Assert.True(_table.MoveRelative(10));
            Assert.True(Cable.Until(() => _device.Position == 800));
            Assert.True(_table.SetZeroIndex());
            Assert.True(Cable.Until(() => _device.Position == 0));
            Assert.True(_table.MoveRelative(10));
            Assert.True(Cable.Until(() => _device.Position == 800));
            Assert.True(_table.ReturnToZero());
            Assert.True(Cable.Until(() => _device.Position == 0));
        }

        [Fact]
        public void StopEndsAMoveShortOfItsEnd()
        {
            Assert.True(_table.Connect());
            Assert.True(_table.SetRotationRate(10));
            Assert.True(_table.MoveRelative(90));
            // At 800 steps per second the 7200-step move takes 9 s. Stopping after about 200 ms
            // must leave the table strictly between its start and its end, hence the range 1 to
            // 7199.
            Thread.Sleep(200);
            Assert.True(_table.Stop());
            Assert.True(Cable.Until(() => !_device.Moving));
            Assert.InRange(_device.Position, 1, 7199);
        }

        [Fact]
        public void ConnectWithoutAPortNameFails()
        {
            // With no PortName set, Connect reports failure as false.
            Assert.False(new RotaryTable().Connect());
        }
    }
}
