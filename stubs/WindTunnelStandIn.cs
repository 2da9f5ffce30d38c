// Stand-in for the wind tunnel's fan controller, not the device itself: it keeps the set speed and
// whether the fan runs, as the library's code talks to it (shared/devices.md), and answers "O1"
// with the fan's RPM now.
namespace Stubs
{
    public class WindTunnelStandIn : StandIn
    {
        private string _line = "";

        public int SpeedSetting { get; private set; }
        public bool Running { get; private set; }
        public int Rpm => Running ? SpeedSetting : 0;

        public WindTunnelStandIn(string devicePath) : base(devicePath)
        {
        }

        protected override void OnReceived(char c)
        {
            if (c != '\r')
            {
                _line += c;
                if (_line == "O1")
                {
                    _line = "";
                    Reply(Rpm + "\r");
                }
                return;
            }
            int rpm;
            if (_line.Length == 5 && _line[0] == 'V' && int.TryParse(_line.Substring(1), out rpm))
                SpeedSetting = rpm;
            else if (_line == "E")
                Running = true;
            else if (_line == "S")
                Running = false;
            _line = "";
        }
    }
}
