using System.IO.Ports;
using Xunit;

namespace EvdaLor.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void SerialPortsAreListedAsComNamesOrNone()
        {
            string[] found = SerialPort.GetPortNames();
            string[] ports = new Utility().GetSerialPorts();
            if (found.Length == 0)
                Assert.Equal(new[] { "None" }, ports);
            else
            {
                Assert.Equal(found.Length, ports.Length);
                Assert.All(ports, port => Assert.StartsWith("COM", port));
            }
        }
    }
}
