// A caller's part: connects to the three devices and runs a short sequence on each.
//   Example SENSOR_PORT TABLE_PORT TUNNEL_PORT
using System;
using System.Threading;
using EvdaLor;

namespace Example
{
    public static class Program
    {
        private static void Show(string call, object result)
        {
            Console.WriteLine("{0}: {1}", call, result);
        }

        /// <summary>
        /// Needs three port names in args, in the order sensor, table, tunnel. With fewer, the
        /// first missing args index throws IndexOutOfRangeException after the devices before it
        /// have already run.
        /// </summary>
        public static void Main(string[] args)
        {
            var sensor = new Rennonix92000(args[0]);
            // The handler is attached before Connect, so every string the sensor sends is printed,
            // including the report requested below. The event args must be cast to
            // Rennonix92000.DataReceivedEventArgs to reach Data.
            sensor.DataReceived += (sender, e) =>
                Console.WriteLine("received: " + ((Rennonix92000.DataReceivedEventArgs)e).Data);
            Show("sensor Connect", sensor.Connect());
            // The settings calls that follow run in command mode, which stays on until
            // ExitCommandMode. StoreParams comes after them so that it stores those changed
            // settings.
            Show("sensor EnterCommandMode", sensor.EnterCommandMode());
            Show("sensor SetWsUnits(Knots)", sensor.SetWsUnits(Rennonix92000.WsUnits.Knots));
            Show("sensor SetTempUnits(F)", sensor.SetTempUnits(Rennonix92000.TempUnits.F));
            Show("sensor SetOutputInterval(500)", sensor.SetOutputInterval(500));
            Show("sensor StoreParams", sensor.StoreParams());
            Show("sensor Report(false)", sensor.Report(false));
            // The pause lets the report reach the DataReceived handler before command mode is left
            // and the port is closed.
            Thread.Sleep(500);
            Show("sensor ExitCommandMode", sensor.ExitCommandMode());
            sensor.Disconnect();

            var table = new RotaryTable { PortName = args[1] };
            Show("table Connect", table.Connect());
            Show("table SetRotationRate(90)", table.SetRotationRate(90));
            Show("table MoveAbsolute(45)", table.MoveAbsolute(45));
            Show("table Ready", table.Ready());
            Thread.Sleep(1000);
            Show("table Ready after the move", table.Ready());
            Show("table ReturnToZero", table.ReturnToZero());
            table.Disconnect();

            var tunnel = new WindTunnel { PortName = args[2] };
            Show("tunnel Connect", tunnel.Connect());
            // SetSpeed also starts the fan, so getRpm reads back the speed the fan now runs at.
            // Stop then halts it.
            Show("tunnel SetSpeed(800)", tunnel.SetSpeed(800));
            Show("tunnel getRpm", tunnel.getRpm());
            Show("tunnel Stop", tunnel.Stop());
            tunnel.Disconnect();
        }
    }
}
