/*
 * Reads NMEA sentences from a weather station over a serial port on a background thread and
 * publishes pressure, temperature, humidity, wind and GPS position as change-notifying properties.
 * Enable starts a thread that repeatedly calls Processing, which opens the port from LoadSettings
 * and parses lines until the shared stop event is set. Any exception marks the item Faulted, after
 * which the port is closed and the thread retries after five seconds. Disable only sets that
 * event, so the thread ends once the current read returns or times out. GGA positions take
 * precedence over RMC positions.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Globalization;

using LidarWare.Tools;

namespace VELNONIA.OzDCU
{
    public class AIRMAR200WX : DCUItem
    {
        public GeoLocation Location
        {
            get { return _location; }
            set
            {
                if (_location != value)
                {
                    _location = value;
                    NotifyPropertyChanged("Location");
                }
            }
        }

        public float Temperature
        {
            get { return _temperature; }
            set
            {
                // Because NaN never equals itself, assigning NaN when the value is already NaN
                // still raises a change notification every time; the other float setters behave
                // the same way.
                if (_temperature != value)
                {
                    _temperature = value;
                    NotifyPropertyChanged("Temperature");
                }
            }
        }

        public float Humidity
        {
            get { return _humidity; }
            set
            {
                if (_humidity != value)
                {
                    _humidity = value;
                    NotifyPropertyChanged("Humidity");
                }
            }
        }

        public float Pressure
        {
            get { return _pressure; }
            set
            {
                if (_pressure != value)
                {
                    _pressure = value;
                    NotifyPropertyChanged("Pressure");
                }
            }
        }

        public float WindDirection
        {
            get { return _windDirection; }
            set
            {
                if (_windDirection != value)
                {
                    _windDirection = value;
                    NotifyPropertyChanged("WindDirection");
                }
            }
        }

        public float WindSpeed
        {
            get { return _windSpeed; }
            set
            {
                if (_windSpeed != value)
                {
                    _windSpeed = value;
                    NotifyPropertyChanged("WindSpeed");
                }
            }
        }

        GeoLocation _location;
        float _temperature;
        float _humidity;
        float _pressure;
        float _windSpeed;
        float _windDirection;
        /// <summary>
        /// Created for each connection in Processing, then closed and set to null by the worker
        /// thread's finally block, so it is null between connections.
        /// </summary>
        private SerialPort _comm;

        #region Constructors
        public AIRMAR200WX()
        {
            Name = "气象传感器";
            ID = DCUItemIDs.WeatherSensor;
        }
        #endregion

        /// <summary>
        /// Shared by Disable and the worker thread. As a manual-reset event it stays set once
        /// signalled, so both the parse loop and the retry loop see it until Enable resets it.
        /// </summary>
        private ManualResetEvent _signalStop = new ManualResetEvent(false);

        #region Class Consts

        /// <summary>
        /// Each received line is matched against these prefixes with StartsWith; lines with any
        /// other prefix are ignored.
        /// </summary>
        static string HEADER_WIMDA = "$WIMDA";
        static string HEADER_GPGGA = "$GPGGA";
        static string HEADER_GPRMC = "$GPRMC";

        #endregion

        #region Public Method
        public override void Enable()
        {
            // IsRunning is set before the thread starts and cleared only when it exits, so a
            // second Enable during a run, including during the five-second wait, does nothing.
            if (IsRunning) return;

            // Clears a stop request left over from an earlier Disable; without this, the new
            // thread would leave Processing at once and exit after one pass.
            _signalStop.Reset();
            Thread thread = new Thread((param) =>
                {
                    while (true)
                    {
                        try
                        {
                            Statu = ItemStatu.Idle;

                            // Processing returns normally only after a stop request; a read
                            // timeout, a port that fails to open or a short sentence throws and
                            // lands in the catch.
                            Processing();
                        }
                        catch (Exception)
                        {
                            Statu = ItemStatu.Faulted;
                        }
                        finally
                        {
                            // This runs on both paths, so the port is released before the stop
                            // check and the retry; close errors are swallowed so cleanup cannot
                            // end the loop.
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

                        if (_signalStop.WaitOne(0))
                        {
                            break;
                        }
                        //else wait 5 seconds
                        Thread.Sleep(5000);

                    }
                    Statu = ItemStatu.Initialized;
                    IsRunning = false;
                });

            IsRunning = true;
            thread.Start();
        }

        public override void Disable()
        {
            // This only signals the thread. The port closes and IsRunning clears later on the
            // worker thread, so the device may still be running when this returns.
            if (IsRunning)
                _signalStop.Set();
        }
        #endregion

        #region Private Method
        private void Processing()
        {
            #region Prepare and open serial port
            // Settings are reloaded on every connection attempt, so edits to the settings file
            // take effect at the next retry.
            SerialPortConfiguration cfg = LoadSettings();

            _comm = new SerialPort();
            // ReadLine blocks for at most ReadTimeout; when it expires SerialPort throws
            // TimeoutException, which ends this attempt as Faulted.
            _comm.ReadTimeout = cfg.ReadTimeout;
            _comm.WriteTimeout = cfg.WriteTimeout;
            _comm.PortName = cfg.PortName;
            _comm.BaudRate = cfg.BaudRate;
            _comm.DataBits = cfg.DataBits;
            _comm.StopBits = cfg.StopBits;
            _comm.Parity = cfg.Parity;
            _comm.Open();
            #endregion

            string sOne = null;
            // True while the latest GGA sentence had a parsable altitude. It starts false on each
            // connection, so RMC fills Location until GGA succeeds.
            bool ggaFixed = false;
            // The stop event is checked once per line, so a stop request waits until the current
            // ReadLine returns or times out.
            while (!_signalStop.WaitOne(0))
            {
                sOne = _comm.ReadLine();
                string[] subs = null;

                float val;
                float lo, la;
                if (sOne.StartsWith(HEADER_WIMDA))
                {
                    #region Parse weather
                    Statu = ItemStatu.Busy;
                    subs = sOne.Split(',');
                    val = float.NaN;

                    // Fields follow the NMEA MDA layout: 1 pressure in inches of mercury, 5 air
                    // temperature, 9 relative humidity, 13 true wind direction, 17 wind speed in
                    // knots. For example 29.92 inHg × 33.86388 ≈ 1013.2 mbar.
                    if (float.TryParse(subs[1], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                        Pressure = val * 33.86388f;//inHg to mbar
                    else
                        Pressure = float.NaN;
                    if (float.TryParse(subs[5], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                        Temperature = val;
                    else
                        Temperature = float.NaN;
                    if (float.TryParse(subs[9], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                        Humidity = val;
                    else
                        Humidity = float.NaN;
                    // Unlike the three readings above, wind direction and speed keep their
                    // previous values when the field does not parse, instead of becoming NaN.
                    if (float.TryParse(subs[13], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                        WindDirection = val;
                    if (float.TryParse(subs[17], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                        WindSpeed = KnotToMeterPerSecond(val);
                    #endregion
                }
                else if (sOne.StartsWith(HEADER_GPGGA))
                {
                    #region Parse A GPS Fixed Data
                    Statu = ItemStatu.Busy;
                    subs = sOne.Split(',');

                    val = float.NaN;
                    // In GGA, fields 2 and 3 hold latitude and hemisphere, fields 4 and 5
                    // longitude and hemisphere, and field 9 altitude. A parsable altitude counts
                    // as a fix and becomes the third GeoLocation argument.
                    if (float.TryParse(subs[9], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                    {
                        #region GPS Fixed
                        lo = ParseLongitudeFromString(subs[5], subs[4]);
                        la = ParseLatitudeFromString(subs[3], subs[2]);
                        Location = new GeoLocation(lo, la, val);
                        ggaFixed = true;
                        #endregion
                    }
                    else
                        ggaFixed = false;
                    #endregion
                }
                else if (sOne.StartsWith(HEADER_GPRMC))
                {
                    #region Parse A minimum navigation information
                    Statu = ItemStatu.Busy;
                    subs = sOne.Split(',');

                    // RMC status field 2 is A for a valid fix. Its position is used only when the
                    // last GGA gave none, and it passes 0 as the third argument because RMC
                    // carries no altitude.
                    if (subs[2] == "A" && !ggaFixed)
                    {
                        #region GPS Fixed
                        lo = ParseLongitudeFromString(subs[6], subs[5]);
                        la = ParseLatitudeFromString(subs[4], subs[3]);
                        Location = new GeoLocation(lo, la, 0);
                        #endregion
                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// Parses ddmm.mmmm, where the first two characters are degrees and the rest are minutes;
        /// 3723.2475 with S gives -(37 + 23.2475/60) ≈ -37.3875. The hemisphere is the first
        /// parameter, the reverse of its order in the sentence.
        /// </summary>
        private float ParseLatitudeFromString(string ns, string sValue)
        {
            float v = float.NaN;
            //如果数据无效，返回NaN
            //如果可以被解析并且是南半球的返回负值
            //否则返回正值
            if (!string.IsNullOrEmpty(ns) && !string.IsNullOrEmpty(sValue))
            {
                float d = 0;
                float m = 0;
                if (float.TryParse(sValue.Substring(0, 2), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && float.TryParse(sValue.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out m))
                {
                    v = d + m / 60;
                    if (string.Compare(ns, "S") == 0)
                        v = -v;
                }
            }
            return v;
        }
        /// <summary>
        /// Same as latitude but with three degree digits (dddmm.mmmm): 12158.3416 with W gives
        /// -(121 + 58.3416/60) ≈ -121.9724.
        /// </summary>
        private float ParseLongitudeFromString(string ew, string sValue)
        {
            float v = float.NaN;
            //如果数据无效，返回NaN
            //如果可以被解析并且是西半球的返回负值
            //否则返回正值
            if (!string.IsNullOrEmpty(ew) && !string.IsNullOrEmpty(sValue))
            {
                float d = 0;
                float m = 0;
                if (float.TryParse(sValue.Substring(0, 3), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && float.TryParse(sValue.Substring(3), NumberStyles.Float, CultureInfo.InvariantCulture, out m))
                {
                    v = d + m / 60;
                    if (string.Compare(ew, "W") == 0)
                        v = -v;
                }
            }
            return v;
        }
        /// <summary>
        /// Returns km/h; for example 10 knots gives 18.52.
        /// </summary>
        public float KnotToKM(float knot)
        {
            return knot * 1.852f;
        }
        /// <summary>
        /// Converts knots to km/h, then multiplies by 1000/3600 for m/s: 10 knots → 18.52 km/h →
        /// about 5.144 m/s.
        /// </summary>
        public float KnotToMeterPerSecond(float knot)
        {
            return knot * 1.852f * 1000 / 3600;
        }
        /// <summary>
        /// Reads the port settings from WS5.settings in the application base directory. When that
        /// file is absent, a default SerialPortConfiguration is written there and used, leaving a
        /// file to edit for later attempts.
        /// </summary>
        private SerialPortConfiguration LoadSettings()
        {
            SerialPortConfiguration cfg = null;

            string sFile = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "WS5.settings");
            if (System.IO.File.Exists(sFile))
                cfg = Serializer.FromXMLFile<SerialPortConfiguration>(sFile);
            else
            {
                cfg = new SerialPortConfiguration();
                Serializer.ToXMLFile<SerialPortConfiguration>(cfg, sFile);
            }

            return cfg;
        }
        #endregion
    }
}
