using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

// The library's timing is fixed (200 ms windows), so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EvdaLor.Tests
{
    // A virtual serial cable: socat joins two pseudo-terminals, Host for the library and Device
    // for a stand-in.
    public sealed class Cable : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("evdalor").FullName;
        private readonly Process _socat;

        public string Host => Path.Combine(_dir, "host");
        public string Device => Path.Combine(_dir, "device");

        // xunit runs the tests on thread-pool threads, which the library's blocking waits hold, and
        // the serial ports raise DataReceived on pool threads too: with a pool as small as the
        // machine's cores, a reply can miss the library's 200 ms window while the pool grows.
        static Cable()
        {
            ThreadPool.SetMinThreads(16, 16);
        }

        public Cable()
        {
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={Host} pty,raw,echo=0,link={Device}");
            for (int i = 0; i < 500 && !(File.Exists(Host) && File.Exists(Device)); i++)
                Thread.Sleep(10);
        }

        // Polls for up to two seconds until the device shows what was sent to it.
        public static bool Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(10);
            return condition();
        }

        public void Dispose()
        {
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }
    }
}
