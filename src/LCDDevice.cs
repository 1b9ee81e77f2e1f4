/*
 * Drives a serial display panel from a background thread. Enable starts a worker that loads the
 * panel settings, opens the port, resets the screen and builds the layout, then redraws the
 * element set about once a second until Disable is called. An exception ends that session: the
 * port is closed, CloseScreen runs and, unless a stop was requested, the worker waits five seconds
 * and reconnects. Subclasses supply the settings file name and the three hooks that build, refresh
 * and tear down the layout. Each public Draw method encodes one primitive as a command byte
 * followed by y-before-x coordinates and writes it through the shared port.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;
using LidarWare.Tools;

namespace VELNONIA.OzDCU
{
    public abstract class LCDDevice : DCUItem
    {
        #region Initialize
        public abstract string SettingFileName { get; set; }
        /// <summary>
        /// Default settings hold only until LoadSettings replaces them at the start of each
        /// connection attempt.
        /// </summary>
        private DisplayPanelSetting _setting = new DisplayPanelSetting();

        private Thread _bgworker;
        /// <summary>
        /// _isWorking keeps Enable and Disable from starting or joining a second worker; _isStop is
        /// polled by both the reconnect loop and the draw loop.
        /// </summary>
        private bool _isWorking = false;
        private bool _isStop = false;

        private SerialPort _comm;

        /// <summary>
        /// Single-byte commands sent while Process starts up: clear, then off while the layout is
        /// built, then on.
        /// </summary>
        private byte[] cmdClear = new byte[] { (byte)'X' };
        private byte[] cmdTurnOff = new byte[] { (byte)'P' };
        private byte[] cmdTurnOn = new byte[] { (byte)'Q' };

        private LCDUIElements _elements = new LCDUIElements();
        public LCDUIElements Elements { get { return this._elements; } }

        public LCDDevice()
            : base()
        {
        }
        #endregion

        #region Setting
        public DisplayPanelSetting Setting { get { return this._setting; } set { if (this._setting != value) { this._setting = value; NotifyPropertyChanged("Setting"); } } }
        #endregion

        #region Load/Enable/Disable
        public override void Enable()
        {
            if (!_isWorking)
            {
                _isStop = false;
                _bgworker = new Thread(new ParameterizedThreadStart(_bgworker_DoWork));
                _bgworker.Start();
                _isWorking = true;
            }
        }

        public override void Disable()
        {
            if (_isWorking)
            {
                _isStop = true;
                // Join blocks the caller until the worker sees _isStop, normally within the
                // current draw pass, because the finally block skips the five-second back-off once
                // stopping.
                _bgworker.Join();
                _bgworker = null;
                _isWorking = false;
            }
        }

        private void _bgworker_DoWork(object param)
        {
            while (!_isStop)
            {
                try
                {
                    Process();
                }
                catch (Exception ex)
                {
                    this.Statu = ItemStatu.Error;
                    Debug.WriteLine(ex.Message);
                    Debug.WriteLine(ex.StackTrace);
                }
                finally
                {
                    try
                    {
                        // Closing here releases the port so the next attempt can reopen it by
                        // name; close errors are ignored so CloseScreen and the back-off still
                        // run.
                        if (_comm.IsOpen) _comm.Close();
                    }
                    catch
                    { }
                    CloseScreen();
                    // Five-second pause between reconnect attempts, so a missing or busy port is
                    // retried without spinning.
                    if (!_isStop) Thread.Sleep(5000);
                }
            }
            // Reached only after a stop request, so the final status is Stop even if the last
            // session ended in Error.
            this.Statu = ItemStatu.Stop;
        }
        #endregion

        #region Process
        private void Process()
        {
            this.Statu = ItemStatu.Loading;
            // Settings are reread on every attempt, so edits to the settings file take effect at
            // the next reconnect.
            LoadSettings();
            _comm = new SerialPort();
            _comm.ReadTimeout = Setting.SerialPortConfiguration.ReadTimeout;
            _comm.WriteTimeout = Setting.SerialPortConfiguration.WriteTimeout;
            _comm.PortName = Setting.SerialPortConfiguration.PortName;
            _comm.BaudRate = Setting.SerialPortConfiguration.BaudRate;
            _comm.DataBits = Setting.SerialPortConfiguration.DataBits;
            _comm.StopBits = Setting.SerialPortConfiguration.StopBits;
            _comm.Parity = Setting.SerialPortConfiguration.Parity;
            // Open throws if the port is absent or in use; the worker catches it, marks Error and
            // retries.
            _comm.Open();
            Clear();
            TurnOff();
            InitScreen();
            Elements.Init(this);
            // Running is set only after the layout is built and before the display is switched on.
            this.Statu = ItemStatu.Running;
            TurnOn();
            while (!_isStop)
            {
                UpdateElements();
                Elements.Draw(this);
                // Each SendCommand adds 200 ms, so one pass takes 1 s plus 200 ms for every
                // command the elements send.
                Thread.Sleep(1000);
            }
        }

        protected abstract void InitScreen();
        protected abstract void UpdateElements();
        protected abstract void CloseScreen();
        #endregion

        #region Public APIs
        public void DrawText(int x, int y, string text, LCDASCIIFont asciiLib, bool highlight = false)
        {
            // Header is 'Z', y, x, glyph height, glyph width, character count and highlight flag,
            // followed by each character's pattern in order. Every header value is sent as a
            // single byte, so coordinates, sizes and text length must fit 0 to 255. For "AB" the
            // command is the 7 header bytes, then the pattern for A, then the pattern for B.
            byte[] command = new byte[] { (byte)'Z', (byte)y, (byte)x, (byte)asciiLib.CharHeight, (byte)asciiLib.CharWidth, (byte)text.Length, (byte)(highlight ? 1 : 0) };
            foreach (char c in text)
            {
                command = command.Concat(asciiLib.GetCharPattern(c)).ToArray();
            }
            SendCommand(command);
        }

        public void DrawChar(int x, int y, int width, int height, byte[] pattern, bool hightlight = false)
        {
            // Same 'Z' layout as DrawText with a count of 1 and a caller-supplied pattern.
            byte[] command = new byte[] { (byte)'Z', (byte)y, (byte)x, (byte)height, (byte)width, 1, (byte)(hightlight ? 1 : 0) };
            command = command.Concat(pattern).ToArray();
            SendCommand(command);
        }

        public void DrawImage(int x, int y, LCDImage image)
        {
            // A null image sends nothing.
            if (image != null)
            {
                byte[] command = new byte[] { (byte)']', (byte)y, (byte)x, (byte)image.Height, (byte)image.Width };
                command = command.Concat(image.Data).ToArray();
                SendCommand(command);
            }
        }

        public void DrawDot(int x, int y, bool erase = false)
        {
            byte[] command = new byte[] { (byte)'`', (byte)y, (byte)x, (byte)(erase ? 0 : 1) };
            SendCommand(command);
        }

        public void DrawLine(int x1, int y1, int x2, int y2, bool erase = false)
        {
            byte[] command = new byte[] { (byte)'a', (byte)y1, (byte)x1, (byte)y2, (byte)x2, (byte)(erase ? 0 : 1) };
            SendCommand(command);
        }

        public void DrawFrame(int x, int y, int width, int height, bool erase = false)
        {
            // Width and height become an inclusive end corner: x=10, y=5, width=20, height=8 gives
            // 'b', 5, 10, 12, 29, flag.
            byte[] command = new byte[] { (byte)'b', (byte)y, (byte)x, (byte)(height + y - 1), (byte)(width + x - 1), (byte)(erase ? 0 : 1) };
            SendCommand(command);
        }

        public void DrawFillRect(int x, int y, int width, int height, bool erase = false)
        {
            // Same corner arithmetic as DrawFrame under the 'c' command.
            byte[] command = new byte[] { (byte)'c', (byte)y, (byte)x, (byte)(height + y - 1), (byte)(width + x - 1), (byte)(erase ? 0 : 1) };
            SendCommand(command);
        }

        public void DrawCircle(int x, int y, int r, byte fill, bool erase = false)
        {
            byte[] command = new byte[] { (byte)'d', (byte)y, (byte)x, (byte)r, fill, (byte)(erase ? 0 : 1) };
            SendCommand(command);
        }
        #endregion

        #region Communication functions
        protected void LoadSettings()
        {
            // The file is resolved against the application base directory, not the current working
            // directory.
            string fileName = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, SettingFileName);
            if (File.Exists(fileName))
                this.Setting = Serializer.FromXMLFile<DisplayPanelSetting>(fileName);
            else
            {
                // A missing file is written out with defaults so there is a file to edit for the
                // next attempt.
                this.Setting = new DisplayPanelSetting();
                Serializer.ToXMLFile<DisplayPanelSetting>(this.Setting, fileName);
            }
        }

        private void SendCommand(byte[] command)
        {
            _comm.Write(command, 0, command.Length);
            // The 200 ms pause after every write paces the panel; Clear waits a further 100 ms.
            Thread.Sleep(200);
        }

        private void Clear()
        {
            SendCommand(cmdClear);
            Thread.Sleep(100);
        }

        private void TurnOff()
        {
            SendCommand(cmdTurnOff);
        }

        private void TurnOn()
        {
            SendCommand(cmdTurnOn);
        }
        #endregion
    }
}
