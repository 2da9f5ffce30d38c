using System;
using System.Linq;
using System.IO.Ports;
using System.Threading;

namespace EvdaLor {
    public class WindTunnel {

        private SerialPort serialPort;
        private const int MAX_RPM = 1600;
        private const int BAUD = 9600;
        public string PortName { get; set; }
        public WindTunnel() {
            serialPort = new SerialPort("COM1", BAUD, Parity.None, 8, StopBits.One);
        }

        // Connects to a serial interface
        public bool Connect() {
            var success = false;
            try {
                serialPort.PortName = PortName;
                serialPort.Open();
                success = true;
            }
            catch {
                success = false;
            }

            return success;
        }

        // Disconnects from the wind tunnel
        public bool Disconnect() {
            var success = false;
            try {
                serialPort.Close();
                success = true;
            }
            catch {
                success = false;
            }

            return success;
        }

        // General send method, sends command over serial port
        private bool send(string command) {

            // try to send the command that was given
            if(serialPort.IsOpen) {
                try {
                    serialPort.Write(command);
                    return true;
                }
                catch {
                    return false;
                }
            }
            else
                return false;
        }

        public bool IsConnected() {
            if (serialPort.IsOpen)
                return true;
            else
                return false;
        }

        // Set the fan speed in RPM, max speed allowed is 1600 RPM
        // Speed values must be 4 digits
        public bool SetSpeed(int rpm) {
            if(rpm > MAX_RPM) {
                rpm = MAX_RPM;
            }

            // Zero or a negative speed sends the stop command rather than a speed value.
            if (rpm <= 0) {
                if (Stop())
                    return true;
                else
                    return false;
            }
            else {
                // D4 pads the value to four digits, so 250 is sent as "V0250\r"; the cap at
                // MAX_RPM keeps it within four digits.
                string command = String.Format("V{0:D4}\r", rpm);

                if (send(command)) {
                    // The 200 ms pause falls between setting the speed and sending the start
                    // command.
                    Thread.Sleep(200);
                    // A failed "E" start command is reported as a failure.
                    if (go())
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            
        }

        // Starts the motor moving
        private bool go() {
            string command = "E\r";

            if (send(command))
                return true;
            else
                return false;
        }

        // Stops the wind tunnel
        public bool Stop() {
            string command = "S\r";

            if (send(command))
                return true;
            else
                return false;
        }

        // Returns RPM of fan at the current time
        public int getRpm() {
            string command = "O1";
            string stringVal = "";
            int rpm = -1;

            // Clear read buffer before sending command first
            try {
                // Clearing the buffer keeps earlier replies from being parsed as the RPM; a closed
                // port throws here and returns -1.
                serialPort.ReadExisting();
            }
            catch {
                return -1;
            }

            // try to send the command and read a value
            if (send(command)) {
                try {
                    // The reply takes a moment to arrive, so the read waits 200 ms first; an empty
                    // or partial reply fails to parse and gives -1.
                    Thread.Sleep(200);
                    stringVal = serialPort.ReadExisting();
                    rpm = Int32.Parse(stringVal);
                }
                catch {
                    return -1;
                }
            }

            // If the send fails, -1 is returned.
            return rpm;
        }
    }
}
