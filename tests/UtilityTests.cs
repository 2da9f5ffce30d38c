/*
 * Checks that Utility.GetSerialPorts lists the same names as SerialPort.GetPortNames in any order,
 * or only "None" when the system finds no ports.
 */
using System.IO.Ports;
using System.Linq;
using Xunit;

namespace EvdaLor.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void SerialPortsAreListedByTheirOwnNamesOrNone()
        {
            string[] found = SerialPort.GetPortNames();
            string[] ports = new Utility().GetSerialPorts();
            if (found.Length == 0)
                Assert.Equal(new[] { "None" }, ports);
            else
                Assert.Equal(found.OrderBy(port => port), ports.OrderBy(port => port));
        }
    }
}
