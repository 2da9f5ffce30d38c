// Runs one device stand-in on the device end of a socat cable until stopped:
//   Stubs sensor|table|tunnel DEVICE_PATH
using System;
using System.Threading;

namespace Stubs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Stubs sensor|table|tunnel DEVICE_PATH");
                return 2;
            }
            StandIn device;
            switch (args[0])
            {
                case "sensor":
                    var sensor = new SensorStandIn(args[1]);
                    sensor.PowerUp();
                    device = sensor;
                    break;
                case "table":
                    device = new RotaryTableStandIn(args[1]);
                    break;
                case "tunnel":
                    device = new WindTunnelStandIn(args[1]);
                    break;
                default:
                    Console.Error.WriteLine("unknown device: " + args[0]);
                    return 2;
            }
            using (device)
                Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
