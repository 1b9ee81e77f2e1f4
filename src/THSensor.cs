/*
 * Polls a temperature and humidity sensor over Modbus RTU on a background worker thread. Enable
 * starts the thread, which loops: Processing reloads THSensor.settings, stamps the slave ID and
 * CRC into the query, opens the port and then queries once a second until the stop signal is set.
 * Any exception marks the item FAULT, the finally block releases the port, and the next attempt
 * starts after 5 s unless a stop was requested. Disable only sets _sigStop; the worker itself sets
 * Statu to UINIT and clears IsRunning when it leaves. The port and both buffers are touched only
 * by the worker thread.
 */
using System;
using System.Threading;
using LidarWare.Tools;
using System.IO;
using System.IO.Ports;

namespace VELNONIA.OzDCU
{
    /// <summary>
    /// 温湿度传感器（Modbus RTU）
    /// </summary>
    public class THSensor : DCUItem
    {
        /// <summary>
        /// Request frame: slave ID, function 0x03 (read holding registers), start register 0,
        /// register count 2, then two CRC bytes that are written at run time.
        /// </summary>
        byte[] _cmdQuery = new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x02, 0x00, 0x00 };
        /// <summary>
        /// A reply to the 2-register read is 9 bytes: ID, function, byte count, four data bytes and
        /// the CRC.
        /// </summary>
        byte[] _respond = new byte[9];

        SerialPort _comm;

        /// <summary>
        /// Shared by Disable and the worker; it is checked without blocking between passes and
        /// between queries.
        /// </summary>
        private ManualResetEvent _sigStop = new ManualResetEvent(false);

        public THSensor()
        {
            Name = "温湿度传感器";
            ID = DCUItemIDs.THSensor;
        }

        private float _temperature = float.NaN;
        public float Temperature
        {
            get
            {
                return _temperature;
            }
            set
            {
                if (_temperature != value)
                {
                    _temperature = value;
                    NotifyPropertyChanged("Temperature");
                }
            }
        }

        private float _humidity = float.NaN;
        public float Humidity
        {
            get
            {
                return _humidity;
            }
            set
            {
                if (_humidity != value)
                {
                    _humidity = value;
                    NotifyPropertyChanged("Humidity");
                }
            }
        }

        public ModBusBasicSetting Setting { get; set; }

        public override void Enable()
        {
            if (IsRunning)
                return;

            _sigStop.Reset();
            // Processing only returns normally once the stop signal is set, so a normal return
            // leads straight to the break below.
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

                        // A Disable that arrives during this wait takes effect only after the wait
                        // ends.
                        Thread.Sleep(5000);
                    }

                    Statu = ItemStatu.UINIT;
                    IsRunning = false;
                }));
            // Set before Start so that a second Enable call returns early even before the thread
            // runs.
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

            // The CRC covers the ID byte, so it must be recomputed after the ID is written; the
            // cast keeps only the ID's low 8 bits.
            _cmdQuery[0] = (byte)Setting.ID;
            CRCHelper.MakeCRC(_cmdQuery);

            SerialPortConfiguration cfg = Setting.SerialPortConfiguration;
            _comm = new SerialPort(cfg.PortName, cfg.BaudRate, cfg.Parity, cfg.DataBits, cfg.StopBits);
            _comm.ReadTimeout = cfg.ReadTimeout;
            _comm.WriteTimeout = cfg.WriteTimeout;
            // If the port cannot be opened, the exception reaches Enable's loop, which marks FAULT
            // and retries after 5 s.
            _comm.Open();

            while (!_sigStop.WaitOne(0))
            {
                UpdateValue();
                Thread.Sleep(1000);
            }
        }

        private void UpdateValue()
        {
            _comm.Write(_cmdQuery, 0, _cmdQuery.Length);

            int pos = 0;
            // Read can return fewer bytes than asked, so this loops until all 9 bytes arrive; a
            // read timeout throws and ends the pass.
            while (pos != _respond.Length)
                pos += _comm.Read(_respond, pos, _respond.Length - pos);

            // 寄存器0：湿度 x10 (%RH)，寄存器1：有符号温度 x10 (°C)
            Humidity = ((_respond[3] << 8) | _respond[4]) / 10.0f;
            // Casting to short keeps the sign: 0xFF83 gives -125, and dividing by 10 gives -12.5
            // °C.
            Temperature = (short)((_respond[5] << 8) | _respond[6]) / 10.0f;
            Statu = ItemStatu.RUNNING;
        }

        private void LoadSettings()
        {
            // The file is read again on every pass, so an edited file takes effect on the next
            // retry.
            string filename = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "THSensor.settings");

            if (File.Exists(filename))
                Setting = Serializer.FromXMLFile<ModBusBasicSetting>(filename);
            else
            {
                Setting = new ModBusBasicSetting();
                // When no file exists, the defaults are written out so that a file is there to
                // edit.
                Serializer.ToXMLFile<ModBusBasicSetting>(Setting, filename);
            }
        }

        private void ReleaseCOM()
        {
            if (_comm != null)
            {
                // Errors from closing are swallowed so this cleanup, run from a finally block,
                // cannot throw.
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
