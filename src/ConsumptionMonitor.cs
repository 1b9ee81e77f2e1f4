/*
 * Polls a serial-port meter on a background thread and publishes each reading through P. Enable
 * starts a thread that runs Processing repeatedly. Each pass reloads settings, opens the port and
 * writes the device number and checksum into the shared CMD_Read_P frame. It then sends that frame
 * and reads a 24-byte reply every two seconds until the stop event is set. Any exception ends the
 * pass, the port is closed, and a new pass starts five seconds later.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Common.Log;
using LidarWare.Tools;
using System.IO;
using System.Globalization;

namespace VELNONIA.OzDCU
{
    public class ConsumptionMonitor : DCUItem
    {
        private SerialPort _comm;
        private float _p = float.NaN;

        private ManualResetEvent _signalStop = new ManualResetEvent(false);

        /// <summary>
        /// This request frame is edited in place on every pass: MakeDevNumberBCD overwrites slots
        /// from index 10 downward and MakeCRC overwrites the second-to-last byte, so the values
        /// written here in those slots are only initial contents.
        /// </summary>
        private byte[] CMD_Read_P = {   0xFE, 0xFE, 0xFE, 0xFE, 0x68, 0x00, 0x00,
                                        0x00, 0x00, 0x00, 0x00, 0x68,0x11, 0x04,
                                        0x33, 0x33, 0x34, 0x33, 0xE0, 0x16  };

        public ConsumptionMonitor()
        {
            Setting = new SerialPortConfiguration();
        }

        private SerialPortConfiguration _comConfig;
        public SerialPortConfiguration Setting
        {
            get
            {
                return _comConfig;
            }

            set
            {
                _comConfig = value;
            }
        }

        private string _settingFileName;
        public string SettingFileName
        {
            get
            {
                return _settingFileName;
            }

            set
            {
                _settingFileName = value;
            }
        }



        private string _deviceNumber;
        public string DeviceNumber
        {
            get { return _deviceNumber; }
            set { _deviceNumber = value; }
        }




        public float P
        {
            get
            {
                return _p;
            }
            set
            {
                if (_p != value)
                {
                    _p = value;
                    this.NotifyPropertyChanged("P");
                }
            }
        }

        /// <summary>
        /// This only signals the thread. It exits after its current read, two-second pause or
        /// five-second wait ends, then sets Statu to UINIT and clears IsRunning.
        /// </summary>
        public override void Disable()
        {
            if (IsRunning)
                _signalStop.Set();
        }

        public override void Enable()
        {
            if (IsRunning)
                return;

            _signalStop.Reset();
            Thread thr = new Thread(new ParameterizedThreadStart((param) =>
                {
                    while (true)
                    {
                        try
                        {
                            Statu = ItemStatu.STARTING;
                            Processing();
                        }
                        catch (Exception)
                        {
                            Statu = ItemStatu.FAULT;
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

                        // The stop flag is checked only after the finally block, so even a
                        // stopping thread closes the port first.
                        if (_signalStop.WaitOne(0))
                        {
                            break;
                        }

                        Thread.Sleep(5000);
                    }

                    Statu = ItemStatu.UINIT;
                    IsRunning = false;
                }));
            // IsRunning is set before the thread starts, so a second Enable returns early instead
            // of starting another poller on the same port.
            IsRunning = true;
            thr.Start();
        }

        private void Processing()
        {
            LoadSettings();

            _comm = new SerialPort();
            _comm.ReadTimeout = Setting.ReadTimeout;
            _comm.WriteTimeout = Setting.WriteTimeout;
            _comm.PortName = Setting.PortName;   
            _comm.BaudRate = Setting.BaudRate;
            _comm.DataBits = Setting.DataBits;
            _comm.StopBits = Setting.StopBits;
            _comm.Parity = Setting.Parity;

            _comm.Open();

            MakeCMD();

            byte[] cmdReturn = new byte[24];

            while (!_signalStop.WaitOne(0))
            {
                _comm.Write(CMD_Read_P, 0, CMD_Read_P.Length);

                int p = 0;
                do 
                {
                    // ReadByte blocks until a byte arrives or ReadTimeout expires; a timeout
                    // throws and ends the pass, so a short reply is never parsed.
                    cmdReturn[p] = (byte) _comm.ReadByte();
                    p++;
                } while (p < cmdReturn.Length);


                // 读回的数据是163.01 表示流量活数值为163.01m3

                byte tmpVal = 0;
                string strKWV = string.Empty;
                // The value is rebuilt from bytes 21, 20, 19 and 18 in that order, each reduced by
                // 0x33 and written as two hex digits, with a point before the last pair. For
                // example, bytes 0x33, 0x45, 0x67, 0x58 give "001234.25", so P becomes 1234.25.
                tmpVal = (byte)(cmdReturn[21] - 0x33);
                strKWV += tmpVal.ToString("X2");

                tmpVal = (byte)(cmdReturn[20] - 0x33);
                strKWV += tmpVal.ToString("X2");

                tmpVal = (byte)(cmdReturn[19] - 0x33);
                strKWV += tmpVal.ToString("X2");

                strKWV += '.';

                tmpVal = (byte)(cmdReturn[18] - 0x33);
                strKWV += tmpVal.ToString("X2");

                // If a byte minus 0x33 has a nibble above 9, its hex form contains a letter,
                // float.Parse throws, and the pass ends in FAULT.
                P = float.Parse(strKWV, CultureInfo.InvariantCulture);

                LogUtility.Debug(string.Format("DeviceNumber: {1}, _comm:{2}, ConsumptionMonitor: {0}", P, DeviceNumber, _comm.PortName));

                Thread.Sleep(2000);
            }
        }

        private void MakeCMD()
        {
            MakeDevNumberBCD();
            MakeCRC();
        }

        /// <summary>
        /// Packs two digit characters into each byte, the first digit in the high nibble, and
        /// stores the pairs from index 10 downward. For example, "123456789012" puts 0x12 at index
        /// 10 and 0x34 at index 9, ending with 0x12 at index 5. An odd-length number throws at i +
        /// 1.
        /// </summary>
        private void MakeDevNumberBCD()
        {
            for (int i = 0; i < DeviceNumber.Length; i += 2)
            {
                byte d = (byte)(((byte)DeviceNumber[i] - 0x30) << 4);
                d |= (byte)((byte)DeviceNumber[i + 1] - 0x30);
                CMD_Read_P[10 - i / 2] = d;
            }
        }

        /// <summary>
        /// Sums the bytes from index 4 up to, but not including, the second-to-last byte. The low
        /// eight bits go into that byte, so a sum of 0x2C5 stores 0xC5; the last byte is left
        /// unchanged.
        /// </summary>
        private void MakeCRC()
        {
            int endIdx = CMD_Read_P.Length - 2;
            int checkSum = 0;
            int idx = 4;
            for (; idx < endIdx; idx++)
            {
                checkSum += CMD_Read_P[idx];
            }

            byte crcVal = (byte)checkSum;

            CMD_Read_P[CMD_Read_P.Length - 2] = crcVal;
        }

        private void LoadSettings()
        {
            ComsuptionMonitorSetting comsettings = null;
            string appdir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            string filename = Path.Combine(appdir, SettingFileName);

            if (File.Exists(filename))
                comsettings = Serializer.FromXMLFile<ComsuptionMonitorSetting>(filename);
            else
            {
                comsettings = ComsuptionMonitorSetting.GetDefault();
                Serializer.ToXMLFile<ComsuptionMonitorSetting>(comsettings, filename);
            }

            Setting = comsettings.COMM;
            DeviceNumber = comsettings.DeviceNubmer;
        }
    }
}
