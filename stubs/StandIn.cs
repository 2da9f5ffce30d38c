// Shared part of the device stand-ins (not a device): owns the device end of a socat cable and hands
// each character it receives to the stand-in, one at a time.
using System;
using System.IO.Ports;

namespace Stubs
{
    public abstract class StandIn : IDisposable
    {
        private readonly SerialPort _serialPort;
        protected readonly object Sync = new object();

        protected StandIn(string devicePath)
        {
            _serialPort = new SerialPort(devicePath, 9600, Parity.None, 8, StopBits.One);
            _serialPort.DataReceived += (sender, e) =>
            {
                lock (Sync)
                {
                    if (!_serialPort.IsOpen) return;
                    foreach (char c in _serialPort.ReadExisting())
                        OnReceived(c);
                }
            };
            _serialPort.Open();
        }

        protected abstract void OnReceived(char c);

        // Each reply goes out in one Write call.
        protected void Reply(string text)
        {
            _serialPort.Write(text);
        }

        public void Dispose()
        {
            lock (Sync)
                _serialPort.Close();
        }
    }
}
