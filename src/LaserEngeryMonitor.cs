/*
 * Polls a laser energy meter over a serial port on a background thread and publishes each reading
 * through Energy with a change notification. Each pass of the thread loads LEM.settings (writing
 * defaults if the file is absent), opens the port and runs a request-and-read loop until the stop
 * event is set. Any exception marks the item as Error, the port is closed in finally, and the
 * thread retries after five seconds. Disable only sets the shared ManualResetEvent; the thread
 * reports Stopped and clears IsRunning when it exits.
 */
using System;
using System.IO.Ports;
using LidarWare.Tools;
using System.Threading;
using VELNONIA.OzData;

using Common.Log;

namespace VELNONIA.OzDCU
{
    public class LaserEngeryMonitor : DCUItem
    {
        SerialPort _comm;

        LEMSetting _setting = null;
        byte[] CMD_REQ_ENERGY = { 0x7F, 0x03 };

        public LaserEngeryMonitor()
        { }

        byte[] _buf = new byte[5];

        /// <summary>
        /// NaN until the first reading arrives.
        /// </summary>
        float _energy = float.NaN;

        public float Energy
        {
            get { return _energy; }
            set
            {
                if(_energy != value){
                    _energy = value;
                    this.NotifyPropertyChanged("Energy");
                }
            }
        }

        public LEMSetting Setting { get { return _setting; } set { _setting = value; } }
        public override void Disable()
        {
            if (IsRunning)
                _signalStop.Set();
        }

        ManualResetEvent _signalStop = new ManualResetEvent(false);
        public override void Enable()
        {
            // IsRunning is set before the thread starts, so a second Enable returns here instead
            // of starting another poller.
            if (IsRunning)
                return;

            _signalStop.Reset();

            Thread thread = new Thread(new ParameterizedThreadStart((param) =>
            {
            while (true)
            {
                try
                {
                    Statu = ItemStatu.Initializing;
                    Processing();
                }
                catch (Exception)
                { 
                    Statu = ItemStatu.Error;
                }
                finally
                {
                    if (_comm != null)
                    {
                        try
                        {
                            _comm.Close();
                            _comm.Dispose();
                        }
                        catch { }
                        _comm = null;
                    }
                }

                // A stop signalled during the five-second pause is seen only after the next pass
                // has loaded the settings and tried to open the port.
                if (_signalStop.WaitOne(0))
                {
                    break;
                }
                Thread.Sleep(5000);
            }

                Statu = ItemStatu.Stopped;
                IsRunning = false;
            }));
            IsRunning = true;
            thread.Start();
        }

        void Processing()
        {
            LoadSettings();

            _comm = new SerialPort();
            _comm.ReadTimeout = Setting.COMConfig.ReadTimeout;
            _comm.WriteTimeout = Setting.COMConfig.WriteTimeout;

            _comm.PortName = Setting.COMConfig.PortName;
            _comm.BaudRate = Setting.COMConfig.BaudRate;
            _comm.DataBits = Setting.COMConfig.DataBits;
            _comm.StopBits = Setting.COMConfig.StopBits;
            _comm.Parity = Setting.COMConfig.Parity;
            _comm.Open();

            while (!_signalStop.WaitOne(0))
            {
                _comm.Write(CMD_REQ_ENERGY, 0, CMD_REQ_ENERGY.Length);
                // Read may return fewer bytes than asked for, so this loops until all five have
                // arrived; a ReadTimeout raises TimeoutException, which ends Processing and leads
                // to a retry.
                for (int n = 0; n < _buf.Length; )
                    n += _comm.Read(_buf, n, _buf.Length - n);
                int t = 0;
                // Bytes 3 and 4 form a 16-bit big-endian value; for example, 0x01 and 0x2C give
                // 300, which becomes an energy of 300 with A = 1 and B = 0.
                t = _buf[3]; t <<= 8; t |= _buf[4];
                Energy = t * Setting.A + Setting.B;

                Thread.Sleep(500);
            }
        }

        void LoadSettings()
        {
            LEMSetting settings = null;
            string settingFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "LEM.settings");
            if (System.IO.File.Exists(settingFilename))
            {
                settings = Serializer.FromXMLFile<LEMSetting>(settingFilename);
            }
            else
            {
                settings = LEMSetting.GetDefault();
                Serializer.ToXMLFile(settings, settingFilename);
            }
            Setting = settings;
        }
    }
}
