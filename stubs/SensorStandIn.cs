// Stand-in for the Rennonix92000 weather sensor, not the device itself: it keeps the sensor's modes,
// SET settings and CAL calibration as the library's code talks to them (shared/devices.md) and
// computes each reply from that state.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Stubs
{
    public class SensorStandIn : StandIn
    {
        private enum Mode { Off, Bootloader, Flash, Operate, Command }

        private const string FactoryPassword = "49686";
        private const string StandardPassword = "00000";

        // Factory defaults, by the SET and CAL numbers the library uses.
        private static readonly Dictionary<int, string> FactorySettings = new Dictionary<int, string>
        {
            { 1, "01" }, { 2, "2" }, { 3, "96" }, { 4, "4" }, { 5, "A" }, { 6, "000" }, { 7, "01000" },
            { 8, "+0000" }, { 9, "00" }, { 10, "1000" }, { 12, "016" }, { 13, "0" }, { 14, "0" },
            { 15, "0" }, { 16, "+000" }, { 17, "+000" }, { 18, "+0000" }, { 23, "0" }, { 24, "0" },
            { 25, "1" }, { 26, "+0000" }, { 28, "0" },
        };
        private static readonly Dictionary<int, string> FactoryCalibration = new Dictionary<int, string>
        {
            { 21, "00000" }, { 22, "00000" }, { 23, "00000" }, { 27, "02000" }, { 30, "0000" },
            { 31, "000" }, { 32, "00000" }, { 44, "01000" }, { 45, "00000" }, { 90, "000000" },
        };

        private Mode _mode = Mode.Off;
        private string _input = "";
        private int _escapes;
        private Dictionary<int, string> _stored = new Dictionary<int, string>(FactorySettings);

        public Dictionary<int, string> Settings { get; private set; } = new Dictionary<int, string>(FactorySettings);
        public Dictionary<int, string> Calibration { get; private set; } = new Dictionary<int, string>(FactoryCalibration);
        public bool FactoryMode { get; private set; }
        public bool InFlashMode => _mode == Mode.Flash;
        public bool InCommandMode => _mode == Mode.Command;
        public int TipCount { get; set; }

        public SensorStandIn(string devicePath) : base(devicePath)
        {
        }

        private char Prompt => FactoryMode ? '#' : '>';

        // Sends the banner and waits about half a second for the flash keyword; without it the
        // sensor starts up in operate mode with the stored settings.
        public void PowerUp()
        {
            lock (Sync)
            {
                _mode = Mode.Bootloader;
                _input = "";
                FactoryMode = false;
                Reply("***");
            }
            Thread.Sleep(500);
            lock (Sync)
            {
                if (_mode != Mode.Bootloader) return;
                _mode = Mode.Operate;
                Settings = new Dictionary<int, string>(_stored);
                Reply("*");
            }
        }

        protected override void OnReceived(char c)
        {
            _escapes = c == '\x1B' ? _escapes + 1 : 0;
            if (_escapes == 3 && (_mode == Mode.Operate || _mode == Mode.Command))
            {
                _escapes = 0;
                _input = "";
                _mode = Mode.Command;
                Reply("\r\n" + Prompt);
                return;
            }
            if (_mode == Mode.Bootloader)
            {
                _input += c;
                if (_input.EndsWith("RMYF"))
                {
                    _mode = Mode.Flash;
                    Reply("*");
                }
            }
            else if (_mode == Mode.Command && c != '\x1B')
            {
                if (c != '\r')
                    _input += c;
                else
                {
                    string command = _input;
                    _input = "";
                    Execute(command);
                }
            }
        }

        private void Execute(string command)
        {
            int number;
            if (command == "XX")
            {
                _mode = Mode.Operate;
                return;
            }
            if (command == "RPT" || command == "RPTV")
            {
                var lines = Settings.Select(s => string.Format("SET{0:D2} {1}", s.Key, s.Value));
                if (command == "RPTV")
                    lines = lines.Concat(Calibration.Select(s => string.Format("CAL{0:D2} {1}", s.Key, s.Value)));
                Reply("\r\n" + string.Join("\r\n", lines) + "\r\n" + Prompt);
                return;
            }
            if (command.Length < 5 || !int.TryParse(command.Substring(3, 2), out number))
                return;
            string value = command.Substring(5);
            if (command.StartsWith("SET"))
            {
                if (number == 77)
                    _stored = new Dictionary<int, string>(Settings);
                else if (number == 27)
                    TipCount = 0;
                else
                    Settings[number] = value;
            }
            else if (command.StartsWith("CAL"))
            {
                if (number == 99)
                {
                    if (value == FactoryPassword) FactoryMode = true;
                    else if (value == StandardPassword) FactoryMode = false;
                }
                else if (FactoryMode && number == 83)
                {
                    if (value == FactoryPassword)
                    {
                        Settings = new Dictionary<int, string>(FactorySettings);
                        Calibration = new Dictionary<int, string>(FactoryCalibration);
                    }
                }
                else if (FactoryMode)
                    Calibration[number] = value;
            }
            else
                return;
            Reply("\r\n" + Prompt);
        }
    }
}
