using System.IO.Ports;
using System.Linq;

namespace EvdaLor {
    public class Utility {
        public string[] GetSerialPorts() {
            string[] ports = SerialPort.GetPortNames();
            int[] portNums;

            if(ports.Length > 0) {
                portNums = new int[ports.Length];
            }
            else {
                // With no ports present the result is a single "None" entry, never an empty array.
                ports = new string[] { "None" };
                return ports;
            }

            for(int i = 0; i < ports.Length; i++) {
                try {
                    if(ports[i].Contains("COM")) {
                        // Names that do not start with "COM" or have a non-numeric suffix leave 0
                        // in this slot and keep their own name.
                        portNums[i] = System.Convert.ToInt16(ports[i].Substring(3));
                    }
                }
                catch {
                }
            }

            // Sorting as integers puts COM10 after COM9 instead of before COM2, as a string sort
            // would.
            System.Array.Sort(portNums, ports);

            for(int i = 0; i < portNums.Length; i++) {
                // A skipped entry, left at 0, keeps the name it came with.
                if(portNums[i] > 0)
                    ports[i] = "COM" + portNums[i].ToString();
            }


            return ports;
        }
    }
}
