/*
 * Reads a pressure value over a serial port on a background thread and publishes it through
 * Pressure. Enable starts a thread that calls Processing repeatedly. Each pass loads settings,
 * stamps the unit ID into the query, opens the port and drains stale input. It then sends the
 * query and reads a fixed 33-byte reply once per second until the stop event is set. Any exception
 * sets FAULT, the port is released, and a new pass starts five seconds later.
 */
using System;
using System.Threading;
using LidarWare.Tools;
using System.IO;
using System.IO.Ports;

namespace VELNONIA.OzDCU
{
    public class GasPressureSensor : DCUItem
    {
        /// <summary>
        /// The first byte is replaced with Setting.ID on each pass, before the array goes to
        /// CRCHelper.MakeCRC.
        /// </summary>
        byte[] _cmdQuery = new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0E, 0x00, 0x00 };
        byte[] _respond = new byte[33];

        SerialPort _comm;

        private ManualResetEvent _sigStop = new ManualResetEvent(false);

        public GasPressureSensor()
        {
            Name = "拉曼管压力传感器";
            ID = DCUItemIDs.GasSensor;
        }

        private float _pressure = float.NaN;
        public float Pressure
        {
            get
            {
                return _pressure;
            }
            set
            {
                if (_pressure != value)
                {
                    _pressure = value;
                    NotifyPropertyChanged("Pressure");
                }
            }
        }

        private int _unit = 0;
        public int Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                if (_unit != value)
                {
                    _unit = value;
                    NotifyPropertyChanged("Unit");
                }
            }
        }

        private ModBusBasicSetting _setting;
        public ModBusBasicSetting Setting
        {
            get
            {
                return _setting;
            }
            set
            {
                _setting = value;
            }
        }

        public override void Enable()
        {
            if (IsRunning)
                return;

            _sigStop.Reset();
            Thread thr = new Thread(new ParameterizedThreadStart((param) =>
                {
                    while (true)
                    {
                        try
                        {
                            Processing();
                        }
                        catch (Exception)
                        {
                            Statu = ItemStatu.FAULT;
                        }
                        finally
                        {
                            ReleaseCOM();
                        }

                        if (_sigStop.WaitOne(0))
                        {
                            break;
                        }

                        Thread.Sleep(5000);
                    }

                    Statu = ItemStatu.UINIT;
                    IsRunning = false;
                }));
            IsRunning = true;
            thr.Start();
        }

        public override void Disable()
        {
            if (IsRunning)
                _sigStop.Set();
        }

        private void Processing()
        {
            Statu = ItemStatu.STARTING;
            LoadSettings();

            // The ID must be written before MakeCRC runs, so that the check value covers the
            // current ID.
            _cmdQuery[0] = (byte)Setting.ID;
            CRCHelper.MakeCRC(_cmdQuery);

            _comm = new SerialPort();
            _comm.ReadTimeout = Setting.SerialPortConfiguration.ReadTimeout;
            _comm.WriteTimeout = Setting.SerialPortConfiguration.WriteTimeout;
            _comm.PortName = Setting.SerialPortConfiguration.PortName;
            _comm.BaudRate = Setting.SerialPortConfiguration.BaudRate;
            _comm.DataBits = Setting.SerialPortConfiguration.DataBits;
            _comm.StopBits = Setting.SerialPortConfiguration.StopBits;
            _comm.Parity = Setting.SerialPortConfiguration.Parity;

            _comm.Open();


            // Discards bytes already buffered when the port opens, so they are not read as the
            // start of the first reply.
            while (_comm.BytesToRead > 0)
                _comm.ReadByte();

            while (!_sigStop.WaitOne(0))
            {
                UpdateValue();
                Thread.Sleep(1000);
            }

            // ReleaseCOM runs again in the caller's finally block; the second call does nothing
            // because _comm is already null.
            ReleaseCOM();
        }

        private void UpdateValue()
        {
            _comm.Write(_cmdQuery, 0, _cmdQuery.Length);

            int pos = 0;
            // SerialPort.Read may return fewer bytes than requested, so the loop keeps reading
            // until all 33 bytes arrive. A timeout throws instead.
            while (pos != _respond.Length)
                pos += _comm.Read(_respond, pos, _respond.Length - pos);

            // Bytes 3 and 4 form a big-endian 16-bit count in thousandths; for example, 0x04, 0xD2
            // gives 1234, so Pressure is 1.234.
            int p = _respond[3];
            p <<= 8;
            p |= _respond[4];

            Pressure = p / 1000.0f;
            // RUNNING is set only after a full reply has been parsed; STARTING marks the time
            // before that.
            Statu = ItemStatu.RUNNING;
        }

        private void LoadSettings()
        {
            // The file name is fixed and taken from the application base directory. If the file is
            // missing, a default ModBusBasicSetting is written there for later passes.
            string filename = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "GasPressureSensor.settings");

            if (File.Exists(filename))
                Setting = Serializer.FromXMLFile<ModBusBasicSetting>(filename);
            else
            {
                Setting = new ModBusBasicSetting();
                Serializer.ToXMLFile<ModBusBasicSetting>(Setting, filename);
            }
        }

        private void ReleaseCOM()
        {
            if (_comm != null)
            {
                try
                {
                    _comm.Close();
                    _comm.Dispose();
                }
                catch
                {
                }

                _comm = null;
            }
        }
    }
}
