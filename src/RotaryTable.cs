using System;
using System.IO.Ports;
using System.Threading;

namespace EvdaLor {
    public class RotaryTable {

        private const int MULTIPLIER = 80;
        private const int BAUD = 9600;
        private SerialPort serialPort;
        public string PortName { get; set; }

        /// <summary>
        /// The port starts as COM1 at 9600 baud, 8N1; PortName replaces the port name on each
        /// Connect.
        /// </summary>
        public RotaryTable() {
            serialPort = new SerialPort("COM1", BAUD, Parity.None, 8, StopBits.One);
        }

        //  Connects to the rotary table over the serial interface
        public bool Connect() {
            var success = false;
            try {
                // The port name can only be changed while the port is closed; calling this on an
                // open port throws and returns false.
                serialPort.PortName = PortName;
                serialPort.Open();
                success = true;
            }
            catch {
                success = false;
            }

            return success;        
        }

        // Disconnects from the serial port
        public bool Disconnect() {
            var success = false;
            try {
                // Closing a port that is already closed does not throw, so this returns true
                // either way.
                serialPort.Close();
                success = true;
            }
            catch {
                success = false;
            }

            return success;
        }

        // General send method that sends the command given over the serial port
        private bool send(string command) {

            // try to send the command that was given
            if (serialPort.IsOpen) {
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

        // Clear command that clears out whatever command is currently running
        // Do not use this one unless you mean to
        private bool clear() {
            // Unlike the other commands, "C" is sent with no carriage return.
            if (send("C"))
                return true;
            else
                return false;
        }

        public bool IsConnected() {
            if (serialPort.IsOpen)
                return true;
            else
                return false;
        }

        // Makes the current position the 0 degree position
        public bool SetZeroIndex() {    
            if (send("N\r"))
                return true;
            else
                return false;
        }

        // Returns the rotary table to the 0 degree index position at the max speed
        public bool ReturnToZero() {
            if (send("IA1M0,R"))
                return true;
            else
                return false;
        }

        // Auto find mechanical stops
        public bool Init() {
            if (send("F")) {
                // The second command goes out only after a one second pause, and only if "F" was
                // written.
                Thread.Sleep(1000);
                if (send("setL1M2\r"))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        // Stop the rotary table where it is at now
        public bool Stop() {
            if (send("K"))
                return true;
            else
                return false;
        }

        // Check to see if the table is ready to take the next command
        public bool Ready() {
            if(IsConnected()) {
                // Draining the input buffer first keeps any stale bytes from being read as the
                // reply to "V".
                serialPort.ReadExisting();
                if (send("V")) {
                    // The reply takes a moment to arrive, so the read waits 200 ms first.
                    Thread.Sleep(200);
                    if (serialPort.ReadExisting().Contains("R"))
                        return true;
                }
            }
            return false;
        }

        // Move the rotary table to the specified degree
        // relative to the current zero index
        public bool MoveAbsolute(int degrees) {
            // The requested angle is multiplied by MULTIPLIER to get the table's step count, so 90
            // degrees is sent as "IA1M+7200,R" and -90 degrees as "IA1M-7200,R".
            string command = String.Format("IA1M{0:+0;-0},R", degrees * MULTIPLIER );

            if (send(command))
                return true;
            else
                return false;
        }

        //  Move the rotary table the specified degrees from the current
        //  position
        public bool MoveRelative(int degrees) {
            // Same scaling as MoveAbsolute, but the step count is taken from the current position;
            // 15 degrees becomes "I1M+1200,R" and -15 degrees "I1M-1200,R".
            string command = String.Format("I1M{0:+0;-0},R", degrees * MULTIPLIER);

            if (send(command))
                return true;
            else
                return false;
        }

        // Sets the rotation rate in degrees per second for the rotary table
        public bool SetRotationRate(int degreesPerSecond) {
            // The rate uses the same MULTIPLIER scaling, so 5 degrees per second is sent as
            // "S1M400,R".
            string command = String.Format("S1M{0},R", degreesPerSecond * MULTIPLIER);

            if (send(command))
                return true;
            else
                return false;
        }
    }
}
