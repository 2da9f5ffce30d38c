// Stand-in for the rotary table's motor controller, not the device itself: it keeps the program,
// speed and position as the library's code talks to the table (shared/devices.md) and computes
// each reply from that state. A move of N steps takes N / speed seconds.
using System;
using System.Collections.Generic;

namespace Stubs
{
    public class RotaryTableStandIn : StandIn
    {
        private string _command = "";
        private readonly List<(bool Absolute, int Steps)> _program = new List<(bool, int)>();
        // The path of the last run: the position at each of these times, straight between them.
        private readonly List<(DateTime At, double Position)> _path = new List<(DateTime, double)> { (DateTime.MinValue, 0) };

        public bool Online { get; private set; }
        public int LimitMode { get; private set; }
        public int Speed { get; private set; } = 2000;

        public RotaryTableStandIn(string devicePath) : base(devicePath)
        {
        }

        public double Position
        {
            get { lock (Sync) return PositionAt(DateTime.UtcNow); }
        }

        public bool Moving
        {
            get { lock (Sync) return DateTime.UtcNow < _path[_path.Count - 1].At; }
        }

        private double PositionAt(DateTime now)
        {
            for (int i = _path.Count - 1; i > 0; i--)
            {
                var (from, to) = (_path[i - 1], _path[i]);
                if (now >= to.At) return to.Position;
                if (now >= from.At)
                    return from.Position + (to.Position - from.Position) * (now - from.At).TotalSeconds / (to.At - from.At).TotalSeconds;
            }
            return _path[0].Position;
        }

        private void Hold(double position)
        {
            _path.Clear();
            _path.Add((DateTime.UtcNow, position));
        }

        protected override void OnReceived(char c)
        {
            if (_command == "" && "FCKNVR".IndexOf(c) >= 0)
                Act(c);
            else if (c == ',' || c == '\r')
            {
                if (_command != "")
                    AddToProgram(_command);
                _command = "";
            }
            else
                _command += c;
        }

        private void Act(char c)
        {
            switch (c)
            {
                case 'F': Online = true; break;
                case 'C': _program.Clear(); break;
                case 'K': Hold(Position); break;
                case 'N': Hold(0); break;
                case 'V': Reply(Moving ? "B" : "R"); break;
                case 'R': Run(); break;
            }
        }

        private void AddToProgram(string command)
        {
            int value;
            if (command.StartsWith("setL1M") && int.TryParse(command.Substring(6), out value))
                LimitMode = value;
            else if (command.StartsWith("S1M") && int.TryParse(command.Substring(3), out value))
                Speed = value;
            else if (command.StartsWith("IA1M") && int.TryParse(command.Substring(4), out value))
                _program.Add((true, value));
            else if (command.StartsWith("I1M") && int.TryParse(command.Substring(3), out value))
                _program.Add((false, value));
        }

        // Runs the moves of the program one after another from where the table is now.
        private void Run()
        {
            DateTime at = DateTime.UtcNow;
            double position = PositionAt(at);
            Hold(position);
            foreach (var (absolute, steps) in _program)
            {
                double target = absolute ? steps : position + steps;
                at = at.AddSeconds(Math.Abs(target - position) / Speed);
                _path.Add((at, target));
                position = target;
            }
            _program.Clear();
        }
    }
}
