/*
 * Drives a weather sensor over a serial line with a text command protocol. Callers first open the
 * port with Connect, then enter command mode so the device answers with a '>' prompt, or with '#'
 * after factory access, and then send numbered SET and CAL commands. Bytes arrive on the
 * SerialPort event thread: OnDataReceived writes each chunk into one shared DataReceivedEventArgs
 * and raises DataReceived. The sending methods clear that shared Data, write a command, sleep or
 * spin, and then look for a prompt character or startup string in whatever chunk arrived last.
 * Every command helper therefore depends on the state left by the previous exchange.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;

namespace EvdaLor
{
    public class Rennonix92000
    {
        /// <summary>
        /// Created 8N1 by each constructor but not opened until Connect; PortName is changed only
        /// while it is closed.
        /// </summary>
        private SerialPort _serialPort;
        public event EventHandler DataReceived;
        /// <summary>
        /// One instance is reused for every event and is read by the command methods on the calling
        /// thread. Its Data holds only the most recent chunk, because each event replaces it rather
        /// than appending.
        /// </summary>
        private DataReceivedEventArgs _lastReceived;

        /// <summary>
        /// Set from another thread to end the waits in Send(command, wait), Acquire and
        /// EnterFlashMode. Acquire and EnterFlashMode clear it again when they stop because of it;
        /// Send does not.
        /// </summary>
        public bool FlagCancel { get; set; }
        /// <summary>
        /// Acquire's only output: true after it sees the boot strings and command mode is entered,
        /// false when command mode does not answer. A timeout leaves the previous value unchanged.
        /// </summary>
        public bool FlagAcquired { get; set; }
        private string _report = "";
        /// <summary>
        /// When true, the next DataReceived event keeps reading until a prompt character arrives
        /// and reports the whole reply as one string; Report sets it and the handler clears it.
        /// </summary>
        private bool _reportFlag = false;

        /// <summary>
        /// Used as a sleep in milliseconds after each command, and by Acquire and EnterFlashMode as
        /// a loop count, where 200 iterations of 10 ms give about 2 s.
        /// </summary>
        private const int Delay = 200;
        /// <summary>
        /// The prompt shown in factory mode; SendCal accepts only this one as a reply.
        /// </summary>
        private const char FactoryChar = '#';
        /// <summary>
        /// The prompt shown in standard command mode; SendSet accepts this one or the factory
        /// prompt.
        /// </summary>
        private const char StandardChar = '>';
        private const string FactoryPassword = "49686";
        private const string StandardPassword = "00000";
        private const string BootloaderString = "***";
        private const string StartupString = "*";
        private const string FlashString = "RMYF";
        private const string ReportString = "RPT\r";
        private const string ReportVerboseString = "RPTV\r";
        private const string CommandModeString = "\x1B\x1B\x1B";
        private const string OperateModeString = "XX\r";
        
        #region SetFormat
        /// <summary>
        /// Command numbers for SendSet, formatted as two digits after "SET"; for example OutputMode
        /// 1 becomes "SET01".
        /// </summary>
        private static class Set
        {
            public const int OutputMode = 1;
            public const int SerialFormat = 2;
            public const int BaudCode = 3;
            public const int WsUnits = 4;
            public const int PollChar = 5;
            public const int WsThreshold = 6;
            public const int WsMultiplier = 7;
            public const int WdOffset = 8;
            public const int DampingFactor = 9;
            public const int OutputInterval = 10;
            public const int SeaLevelCorrection = 11;
            public const int SampleCount = 12;
            public const int WindFormat = 13;
            public const int TempUnits = 14;
            public const int BaroUnits = 15;
            public const int TempOffset = 16;
            public const int RhOffset = 17;
            public const int BaroOffset = 18;
            public const int RunMethod = 22;
            public const int OutputMagData = 23;
            public const int FactoryMagCalFlag = 24;
            public const int MagOn = 25;
            public const int MagDeclination = 26;
            public const int ResetTipCount = 27;
            public const int TippingBucketEnable = 28;
            public const int StoreParams = 77;
        };

        /// <summary>
        /// Each value is sent as its integer text, so Nmea goes out as "4".
        /// </summary>
        public enum SerialFormat
        {
            Ascii = 2,
            AsciiPolled = 3,
            Nmea = 4,
            Sdi12 = 5,
        };

        /// <summary>
        /// Values are the codes written by SetBaudRate, not bit rates: _19200 sends "19" and _9600
        /// sends "96".
        /// </summary>
        public enum BaudRate
        {
            _1200 = 12,
            _4800 = 48,
            _9600 = 96,
            _19200 = 19,
            _38400 = 38,
        }

        public enum WsUnits
        {
            Mph = 1,
            Knots = 2,
            Kmph = 3,
            Ms = 4,
        }

        public enum WindFormat
        {
            Polar = 0,
            Cartesian = 1,
        }

        public enum TempUnits
        {
            C = 0,
            F = 1,
        }

        public enum BaroUnits
        {
            HPa = 0,
            InHg = 1,
        }
        #endregion

        #region CalFormat
        /// <summary>
        /// Command numbers for SendCal, formatted as two digits after "CAL"; SerialNumber 90
        /// becomes "CAL90".
        /// </summary>
        private static class Cal
        {
            public const int PathLengthA = 21;
            public const int PathLengthB = 22;
            public const int PathLengthC = 23;
            public const int SosTemp = 27;
            public const int DoSosCal = 28;
            public const int FactoryTempOffset = 30; 
            public const int FactoryRhOffset = 31;
            public const int FactoryBaroOffset = 32;
            public const int FactoryWsMultiplier = 44;
            public const int FactoryWdOffset = 45;
            public const int CompareLevel = 50;
            public const int FactoryReset = 83;
            public const int SerialNumber = 90;
            public const int FactoryAccess = 99;            
        }
        #endregion

        /// <summary>
        /// All three constructors wire OnDataReceived to the port before it can be opened, so no
        /// received bytes are missed once Connect succeeds.
        /// </summary>
        public Rennonix92000(string portName, int baud)
        {
            _serialPort = new SerialPort(portName, baud, Parity.None, 8, StopBits.One);
            _serialPort.DataReceived +=
                new SerialDataReceivedEventHandler(OnDataReceived);
            _lastReceived = new DataReceivedEventArgs();
        }

        public Rennonix92000(string portName)
        {
            _serialPort = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
            _serialPort.DataReceived +=
                new SerialDataReceivedEventHandler(OnDataReceived);
            _lastReceived = new DataReceivedEventArgs();
        }

        /// <summary>
        /// Falls back to COM1 at 9600 baud, the same rate the one-argument constructor uses.
        /// </summary>
        public Rennonix92000()
        {
            _serialPort = new SerialPort("COM1", 9600, Parity.None, 8, StopBits.One);
            _serialPort.DataReceived +=
                new SerialDataReceivedEventHandler(OnDataReceived);
            _lastReceived = new DataReceivedEventArgs();
        }

        /// <summary>
        /// Runs on the SerialPort event thread. It turns raw bytes into a string one byte per char,
        /// with no text decoding, and publishes it through the shared _lastReceived.
        /// </summary>
        protected virtual void OnDataReceived(object sender, EventArgs e)
        {
            // Report mode: keeps reading until the reply contains a prompt character, so listeners
            // get the whole report in one event rather than as pieces.
            if (_reportFlag)
            {
                string data = "";
                byte[] bytes = new byte[1000];

                do
                {
                    // BytesToRead can be zero on a pass; the loop then adds nothing and checks
                    // again.
                    int length = _serialPort.BytesToRead;
                    _serialPort.Read(bytes, 0, length);
                    for (int i = 0; i < length; i++)
                    {
                        data += Convert.ToString((char)bytes[i]);
                    }
                } while (!data.Contains(StandardChar) && !data.Contains(FactoryChar));

                _lastReceived.Data = data;
                if (DataReceived != null)
                    DataReceived(this, _lastReceived);
                // Cleared only after the full reply is delivered, so the next event goes back to
                // chunk-by-chunk handling.
                _reportFlag = false;
            }
            else
            {
                string data = "";
                // Normal mode reads exactly what is buffered now; a line split across two events
                // reaches listeners as two chunks.
                int length = _serialPort.BytesToRead;
                byte[] bytes = new byte[length];
                _serialPort.Read(bytes, 0, length);
                for (int i = 0; i < length; i++)
                {
                    // Each carriage return becomes CR LF, so "22.5\r" is delivered as "22.5\r\n"
                    // for display. Prompt checks still work because '>' and '#' pass through
                    // unchanged.
                    if (bytes[i] == '\r')
                    {
                        data += "\r\n";
                    }
                    else
                    {
                        data += Convert.ToString((char)bytes[i]);
                    }
                }
                _lastReceived.Data = data;
                if (DataReceived != null)
                    DataReceived(this, _lastReceived);
            }
        }

        /// <summary>
        /// Returns true if the port is already open. An open failure is written to debug output and
        /// returns false instead of throwing.
        /// </summary>
        public bool Connect()
        {
            if (_serialPort.IsOpen)
                return true;
            else {
                try
                {
                    _serialPort.Open();
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Closing an already closed port counts as success; any exception from Close is swallowed
        /// and reported as false.
        /// </summary>
        public bool Disconnect()
        {
            if (!_serialPort.IsOpen)
                return true;
            else {
                try
                {
                    _serialPort.Close();
                }
                catch
                {
                    return false;
                }
                return true;
            }           
        }

        public bool IsConnected()
        {
            return _serialPort.IsOpen;
        }

        /// <summary>
        /// An open port is closed, renamed and reopened. False means the close or the reopen
        /// failed; a failed reopen leaves the new name set on a closed port.
        /// </summary>
        public bool SetPortName(string portName)
        {
            if (IsConnected())
            {
                if (Disconnect())
                {
                    _serialPort.PortName = portName;
                    if (Connect())
                        return true;
                }
            }
            else
            {
                _serialPort.PortName = portName;
                return true;
            }

            return false;
        }

        public string GetPortName()
        {
            return _serialPort.PortName;
        }

        public int GetBaud()
        {
            return _serialPort.BaudRate;
        }

        /// <summary>
        /// Follows the same close, change, reopen order as SetPortName. It changes only the host
        /// side, while SetBaudRate changes the device's setting.
        /// </summary>
        public bool SetPortBaudRate(int baudRate)
        {
            if (IsConnected())
            {
                if (Disconnect())
                {
                    _serialPort.BaudRate = baudRate;
                    if (Connect())
                        return true;
                }
            }
            else
            {
                _serialPort.BaudRate = baudRate;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the string as-is; callers add the terminating "\r" themselves. Returns false when
        /// the port is closed or Write throws.
        /// </summary>
        public bool Send(string command)
        {
            if (!IsConnected()) return false;
            try
            {
                _serialPort.Write(command);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the shared reply, writes the command, then spins until a received chunk contains
        /// the wait text or FlagCancel is set by another thread. Either way it returns true, so a
        /// cancelled wait looks like success.
        /// </summary>
        public bool Send(string command, string wait)
        {
            if (!IsConnected()) return false;
            try
            {
                _lastReceived.Data = string.Empty;
                _serialPort.Write(command);
                while (!_lastReceived.Data.Contains(wait) && !FlagCancel) { };
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool EnterCommandMode()
        {
            // Cleared first so a prompt left over from an earlier exchange cannot satisfy the
            // check below.
            _lastReceived.Data = string.Empty;
            if (Send(CommandModeString))
            {
                // Polls five times at 200 ms, about 1 s in all, for either prompt, since the
                // device may already be in factory mode.
                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(Delay);
                    if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
                        return true;
                }
            }

            return false;
        }

        public bool ExitCommandMode()
        {
            return Send(OperateModeString);
        }

        /// <summary>
        /// Builds "CAL" plus a two-digit command number, the value and CR. For example command 21
        /// with "00350" sends "CAL2100350\r". It succeeds only if the factory prompt is in the last
        /// chunk 200 ms later.
        /// </summary>
        private bool SendCal(int calCommand, string value = "")
        {
            string calString = string.Format("CAL{0:D2}{1}\r", calCommand, value);
            if (Send(calString))
            {
                Thread.Sleep(Delay);
                if (_lastReceived.Data.Contains(FactoryChar)) return true;
            }

            return false;
        }

        /// <summary>
        /// Builds "SET" plus a two-digit number, the value and CR, so SET 1 with "02" sends
        /// "SET0102\r". After 200 ms either prompt counts as success.
        /// </summary>
        private bool SendSet(int setCommand, string value = "")
        {
            string setString = string.Format("SET{0:D2}{1}\r", setCommand, value);
            if (!Send(setString)) return false;
            Thread.Sleep(Delay);
            return _lastReceived.Data.Contains(FactoryChar) || _lastReceived.Data.Contains(StandardChar);
        }

        /// <summary>
        /// Sends CAL99 with the factory password, then polls up to five more times, about 1 s, for
        /// '#' in case the prompt arrives late.
        /// </summary>
        public bool EnterFactoryMode()
        {
            _lastReceived.Data = string.Empty;
            if (!SendCal(Cal.FactoryAccess, FactoryPassword)) return false;
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(Delay);
                if (_lastReceived.Data.Contains(FactoryChar)) return true;
            }
            return false;
        }

        public bool ExitFactoryMode()
        {
            _lastReceived.Data = string.Empty;
            // The device answers '>' once it is back in standard mode, so SendCal's check for '#'
            // does not decide the result; the wait below does.
            SendCal(Cal.FactoryAccess, StandardPassword);
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(Delay);
                if (_lastReceived.Data.Contains(StandardChar)) return true;
            }
            return false;
        }

        /// <summary>
        /// Enters factory access first and sends CAL83 only after the factory prompt appears. Its
        /// result depends on another '#' arriving within 200 ms.
        /// </summary>
        public bool FactoryReset()
        {
            _lastReceived.Data = string.Empty;
            // SendCal already waited 200 ms for '#'; the loop below waits up to 1 s more before
            // giving up.
            if (!SendCal(Cal.FactoryAccess, FactoryPassword))
            {
                return false;
            }
            else
            {
                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(Delay);
                    if (_lastReceived.Data.Contains(FactoryChar))
                    {
                        return SendCal(Cal.FactoryReset, FactoryPassword);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Waits for the device's boot sequence, "***" and then "*", and enters command mode right
        /// after it. The result goes into FlagAcquired rather than a return value.
        /// </summary>
        public void Acquire()
        {
            // 1000 passes of 10 ms give roughly 10 s for the first string; each pass also writes
            // the countdown and last chunk to the console.
            int tmr = 1000;
            int loop = 10;
            _lastReceived.Data = string.Empty;
            if (!IsConnected()) return;

            // Setting FlagCancel ends this loop; execution then skips the second wait and clears
            // the flag below.
            while (!_lastReceived.Data.Contains(BootloaderString) && !FlagCancel)
            {
                if (tmr-- <= 0)
                    return;
                Thread.Sleep(loop);
                Console.WriteLine(string.Format("{0} Last: ", tmr) + _lastReceived.Data);
            }
            Console.WriteLine("Got Factory");
            tmr = Delay;
            // Cleared between the two waits so the "***" already received cannot satisfy the
            // search for "*".
            _lastReceived.Data = string.Empty;

            while (!_lastReceived.Data.Contains(StartupString) && !FlagCancel)
            {
                if (tmr-- <= 0)
                    return;
                Thread.Sleep(loop);
            }
            Console.WriteLine("Got Startup");
            if (FlagCancel)
            {
                FlagCancel = false;
            }
            else if (EnterCommandMode())
            {
                FlagAcquired = true;
            }
            else
            {
                FlagAcquired = false;
            }
        }

        /// <summary>
        /// Like Acquire, but after "***" it sends the flash command and waits about 2 s for "*".
        /// Any timeout, send failure or cancel returns false.
        /// </summary>
        public bool EnterFlashMode()
        {
            // 2000 passes of 10 ms give about 20 s for the boot string.
            int tmr = 2000;
            int loop = 10;
            _lastReceived.Data = string.Empty;

            if (!IsConnected()) return false;

            while (!_lastReceived.Data.Contains(BootloaderString) && !FlagCancel)
            {
                if (tmr-- <= 0)
                    return false;
                Thread.Sleep(loop);
            }
            if (FlagCancel)
            {
                FlagCancel = false;
                return false;
            }
            tmr = Delay;
            // Cleared before sending so only a reply to the flash command can end the next wait.
            _lastReceived.Data = string.Empty;
            if (!Send(FlashString)) return false;
            while (!_lastReceived.Data.Contains(StartupString) && !FlagCancel)
            {
                if (tmr-- <= 0)
                    return false;
                Thread.Sleep(loop);
            }
            if (FlagCancel)
            {
                FlagCancel = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each CAL helper below follows the same guard: a '&gt;' in the last chunk triggers
        /// EnterFactoryMode, whose result is ignored, and then the last chunk must hold '#'. With
        /// neither prompt present, nothing is sent.
        /// </summary>
        public bool SetPathLengths(int pathA, int pathB, int pathC)
        {
            if (!IsConnected()) return false;
            if (_lastReceived.Data.Contains(StandardChar))
            {
                EnterFactoryMode();
            }
            if (!_lastReceived.Data.Contains(FactoryChar)) return false;
            Thread.Sleep(Delay);
            // Lengths are zero-padded to five digits, so 350 becomes "00350". The three are sent
            // in order A, B, C and stop at the first one not answered with '#'.
            if (!SendCal(Cal.PathLengthA, pathA.ToString("D5"))) return false;
            Thread.Sleep(Delay);
            if (!SendCal(Cal.PathLengthB, pathB.ToString("D5"))) return false;
            Thread.Sleep(Delay);
            if (!SendCal(Cal.PathLengthC, pathC.ToString("D5"))) return false;
            return true;
        }

        public bool SetSosTemperature(float temperature)
        {
            if (!IsConnected()) return false;
            if (_lastReceived.Data.Contains(StandardChar))
            {
                EnterFactoryMode();
            }
            if (!_lastReceived.Data.Contains(FactoryChar)) return false;
            Thread.Sleep(Delay);
            // Scaled by 100 and truncated before padding: 21.5 becomes 2150 and is sent as
            // "02150".
            return SendCal(Cal.SosTemp, ((int)(temperature * 100f)).ToString("D5"));
        }

        public bool DoSosCal()
        {
            if (!IsConnected()) return false;
            if (_lastReceived.Data.Contains(StandardChar))
            {
                EnterFactoryMode();
            }
            if (!_lastReceived.Data.Contains(FactoryChar)) return false;
            Thread.Sleep(Delay);
            // Sends "CAL28\r" with no value.
            return SendCal(Cal.DoSosCal);
        }

        public bool SetFactoryTempOffset(float tempOffset)
        {
            if (IsConnected())
            {
                if (_lastReceived.Data.Contains(StandardChar))
                {
                    EnterFactoryMode();
                }
                if (_lastReceived.Data.Contains(FactoryChar))
                {
                    Thread.Sleep(Delay);
                    // The two formats give the same field width: -1.2 becomes -12 and "D3" gives
                    // "-012", while 1.2 becomes 12 and "D4" gives "0012", four characters each.
                    if (tempOffset < 0f)
                    {
                        if (SendCal(Cal.FactoryTempOffset, ((int)(tempOffset * 10f)).ToString("D3"))) return true;
                    }
                    else
                    {
                        if (SendCal(Cal.FactoryTempOffset, ((int)(tempOffset * 10f)).ToString("D4"))) return true;
                    }
                }
            }
            return false;
        }
        
        public bool SetFactoryRhOffset(float rhOffset)
        {
            if (IsConnected())
            {
                if (_lastReceived.Data.Contains(StandardChar))
                {
                    EnterFactoryMode();
                }
                if (_lastReceived.Data.Contains(FactoryChar))
                {
                    Thread.Sleep(Delay);
                    // Width stays at three characters: -0.5 becomes "-05" with "D2", and 0.5
                    // becomes "005" with "D3".
                    if (rhOffset < 0f)
                    {
                        if (SendCal(Cal.FactoryRhOffset, ((int)(rhOffset * 10f)).ToString("D2"))) return true;
                    }
                    else
                    {
                        if (SendCal(Cal.FactoryRhOffset, ((int)(rhOffset * 10f)).ToString("D3"))) return true;
                    }
                }
            }
            return false;
        }
        
        public bool SetFactoryBaroOffset(float baroOffset)
        {
            if (IsConnected())
            {
                if (_lastReceived.Data.Contains(StandardChar))
                {
                    EnterFactoryMode();
                }
                if (_lastReceived.Data.Contains(FactoryChar))
                {
                    Thread.Sleep(Delay);
                    // Scaled by 100: -1.5 becomes -150 and "D4" gives "-0150", while 1.5 becomes
                    // "00150" with "D5", five characters either way.
                    if (baroOffset < 0f)
                    {
                        if (SendCal(Cal.FactoryBaroOffset, ((int)(baroOffset * 100f)).ToString("D4"))) return true;
                    }
                    else
                    {
                        if (SendCal(Cal.FactoryBaroOffset, ((int)(baroOffset * 100f)).ToString("D5"))) return true;
                    }
                }
            }
            return false;
        }
        
        public bool SetFactoryWsMultiplier(int multiplier)
        {
            if (IsConnected())
            {
                if (_lastReceived.Data.Contains(StandardChar))
                {
                    EnterFactoryMode();
                }
                if (_lastReceived.Data.Contains(FactoryChar))
                {
                    Thread.Sleep(Delay);
                    // The multiplier is sent as a plain integer padded to five digits, so 1000
                    // becomes "01000".
                    if (SendCal(Cal.FactoryWsMultiplier, multiplier.ToString("D5"))) return true;
                }
            }
            return false;
        }
        
        public bool SetFactoryWdOffset(float wdOffset)
        {
            if (IsConnected())
            {
                if (_lastReceived.Data.Contains(StandardChar))
                {
                    EnterFactoryMode();
                }
                if (_lastReceived.Data.Contains(FactoryChar))
                {
                    Thread.Sleep(Delay);
                    // Scaled by 10 to five characters: -12.3 becomes "-0123" and 12.3 becomes
                    // "00123".
                    if (wdOffset < 0f)
                    {
                        if (SendCal(Cal.FactoryWdOffset, ((int)(wdOffset * 10f)).ToString("D4"))) return true;
                    }
                    else
                    {
                        if (SendCal(Cal.FactoryWdOffset, ((int)(wdOffset * 10f)).ToString("D5"))) return true;
                    }
                }
            }
            return false;
        }

        public bool SetSerialNumber(int serialNumber)
        {
            if (IsConnected())
            {
                if (_lastReceived.Data.Contains(StandardChar))
                {
                    EnterFactoryMode();
                }
                if (_lastReceived.Data.Contains(FactoryChar))
                {
                    Thread.Sleep(Delay);
                    // Padded to six digits, so 4512 is sent as "004512".
                    if (SendCal(Cal.SerialNumber, serialNumber.ToString("D6"))) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The SET helpers below need the last chunk to already hold a prompt, from
        /// EnterCommandMode or an earlier reply. They do not enter command mode themselves.
        /// </summary>
        public bool SetOutputMode(int outputMode)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.OutputMode, outputMode.ToString("D2")))
                    return true;
            }
            return false;
        }

        public bool SetSerialFormat(SerialFormat serialFormat)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.SerialFormat, string.Format("{0}", (int)serialFormat)))
                    return true;
            }
            return false;
        }

        public bool SetBaudRate(BaudRate baudRate)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                // Sends the enum's code, so BaudRate._38400 writes "SET0338\r". The host port
                // keeps its own rate until SetPortBaudRate changes it.
                if (SendSet(Set.BaudCode, ((int)baudRate).ToString()))
                    return true;
            }
            return false;
        }

        public bool SetWsUnits(WsUnits units)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.WsUnits, ((int)units).ToString()))
                    return true;
            }
            return false;
        }

        public bool SetPollChar(char pollChar)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                // The character is sent as its own value, so '?' becomes "SET05?\r".
                if (SendSet(Set.PollChar, pollChar.ToString()))
                    return true;
            }
            return false;
        }

        public bool SetThreshold(int threshold)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.WsThreshold, threshold.ToString("D3")))
                    return true;
            }
            return false;
        }

        public bool SetWsMultiplier(int multiplier)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.WsMultiplier, multiplier.ToString("D5")))
                    return true;
            }
            return false;
        }

        public bool SetWdOffset(float degreesOffset)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (degreesOffset >= 0f)
                {
                    // Positive values get an explicit '+' and both signs come out five characters
                    // wide: 12.3 becomes "+0123", and -12.3 becomes "-0123" because the custom
                    // format adds the minus itself.
                    if (SendSet(Set.WdOffset, string.Format("+{0:0000}", (int)(degreesOffset * 10f))))
                        return true;
                }
                else
                {
                    if (SendSet(Set.WdOffset, string.Format("{0:0000}", (int)(degreesOffset * 10f))))
                        return true;
                }
            }
            return false;
        }

        public bool SetDampingFactor(int dampingFactor)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.DampingFactor, dampingFactor.ToString("D2")))
                    return true;
            }
            return false;
        }

        public bool SetOutputInterval(int milliseconds)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                // Padded to four digits, so 500 is sent as "0500".
                if (SendSet(Set.OutputInterval, milliseconds.ToString("D4")))
                    return true;
            }
            return false;
        }

       
        public bool SetSampleCount(int count)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.SampleCount, count.ToString("D3")))
                    return true;
            }
            return false;
        }

        public bool SetWindFormat(WindFormat format)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.WindFormat, ((int)format).ToString()))
                    return true;
            }
            return false;
        }

        public bool SetTempUnits(TempUnits units)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.TempUnits, ((int)units).ToString()))
                    return true;
            }
            return false;
        }

        public bool SetBaroUnits(BaroUnits units)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.BaroUnits, ((int)units).ToString()))
                    return true;
            }
            return false;
        }

        public bool SetTempOffset(float degreesOffset)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (degreesOffset >= 0f)
                {
                    // Same sign scheme as SetWdOffset at four characters: 2.5 becomes "+025" and
                    // -2.5 becomes "-025".
                    if (SendSet(Set.TempOffset, string.Format("+{0:000}", (int)(degreesOffset * 10f))))
                        return true;
                }
                else
                {
                    if (SendSet(Set.TempOffset, string.Format("{0:000}", (int)(degreesOffset * 10f))))
                        return true;
                }
            }
            return false;
        }

        public bool SetRhOffset(float percentOffset)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (percentOffset >= 0f)
                {
                    // One decimal place kept by scaling by 10: 3.5 becomes "+035" and -3.5 becomes
                    // "-035".
                    if (SendSet(Set.RhOffset, string.Format("+{0:000}", (int)(percentOffset * 10f))))
                        return true;
                }
                else
                {
                    if (SendSet(Set.RhOffset, string.Format("{0:000}", (int)(percentOffset * 10f))))
                        return true;
                }
            }
            return false;
        }

        public bool SetBaroOffset(float hPaOffset)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (hPaOffset >= 0f)
                {
                    // Five characters with sign: 1.2 becomes "+0012" and -1.2 becomes "-0012".
                    if (SendSet(Set.BaroOffset, string.Format("+{0:0000}", (int)(hPaOffset * 10f))))
                        return true;
                }
                else
                {
                    if (SendSet(Set.BaroOffset, string.Format("{0:0000}", (int)(hPaOffset * 10f))))
                        return true;
                }
            }
            return false;
        }

        public bool SetOutputMagData(int output)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                // "D1" adds no padding, so 0 or 1 becomes a single digit and a larger value is
                // sent in full.
                if (SendSet(Set.OutputMagData, output.ToString("D1")))
                    return true;
            }
            return false;
        }
        
        public bool SetMagCal(int magCal)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.FactoryMagCalFlag, magCal.ToString("D1")))
                    return true;
            }
            return false;
        }
        
        public bool SetMagEnabled(int enabled)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.MagOn, enabled.ToString("D1")))
                    return true;
            }
            return false;
        }
        
        public bool SetMagDeclination(string declination)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                // The caller supplies the whole formatted value; it is sent unchanged after
                // "SET26".
                if (SendSet(Set.MagDeclination, declination))
                    return true;
            }
            return false;
        }
        
        public bool ResetTipCount()
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                // Sends "SET27\r" with no value.
                if (SendSet(Set.ResetTipCount, ""))
                    return true;
            }
            return false;
        }

        public bool SetTippingBucketEnabled(int enable)
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                if (SendSet(Set.TippingBucketEnable, enable.ToString("D1")))
                    return true;
            }
            return false;
        }
        
        public bool StoreParams()
        {
            if (!IsConnected())
                return false;
            if (_lastReceived.Data.Contains(StandardChar) || _lastReceived.Data.Contains(FactoryChar))
            {
                Thread.Sleep(Delay);
                // Sends "SET77\r" with no value and treats either prompt as success.
                if (SendSet(Set.StoreParams, ""))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the report flag before sending, so the reply is read until the prompt and reaches
        /// listeners as one string; returns true once the report command is sent.
        /// </summary>
        public bool Report(bool verbose)
        {
            if (!IsConnected())
                return false;
            // Its result is ignored. The 200 ms pause lets the prompt it triggers arrive through
            // normal handling before _reportFlag switches the handler to collect the report.
            EnterCommandMode();
            Thread.Sleep(Delay);
            _reportFlag = true;
            if (verbose)
            {
                if (!Send(ReportVerboseString)) return false;
            }
            else
            {
                if (!Send(ReportString)) return false;
            }

            return true;
        }

        /// <summary>
        /// Inside this class the nested type takes precedence over
        /// System.Diagnostics.DataReceivedEventArgs, which the using directive also brings in, so
        /// DataReceived listeners must cast to this one.
        /// </summary>
        public class DataReceivedEventArgs : EventArgs
        {
            public string Data { get; set; }
        }
    }
}
