/*
 * Creates each device object once, in the constructor, and exposes them as properties that only
 * this class can reassign. It also offers a combined Items array and a power reading taken from
 * the consumption monitor.
 */
using System.Net;

namespace VELNONIA.OzDCU
{
    /// <summary>
    /// 设备控制单元，创建并持有各设备
    /// </summary>
    public class DCU
    {
        public DCU()
        {
            // The laser address is read from the application settings only here, at construction.
            Laser = new QSmartLaser() { IPAddress = Properties.Settings.Default.LaserIPAddress };
            WeatherSensor = new AIRMAR200WX();
            GasPressureSensor = new GasPressureSensor();
            THSensor = new THSensor();
            ConsumptionMonitor = new ConsumptionMonitor() { SettingFileName = "ConsumptionMonitor.settings" };
            // Dns.GetHostName gives the host name of the local machine.
            DevName = Dns.GetHostName();
        }

        #region Properties
        public ALaser Laser { get; private set; }
        public AIRMAR200WX WeatherSensor { get; private set; }
        public GasPressureSensor GasPressureSensor { get; private set; }
        public THSensor THSensor { get; private set; }
        public ConsumptionMonitor ConsumptionMonitor { get; private set; }

        /// <summary>
        /// 设备功耗
        /// </summary>
        public float PowerComsumption { get { return ConsumptionMonitor.P; } }

        public string DevName { get; private set; }

        /// <summary>
        /// Builds a new array on each read, always in this order: laser, weather sensor, gas
        /// pressure sensor, TH sensor, consumption monitor.
        /// </summary>
        public DCUItem[] Items { get { return new DCUItem[] { Laser, WeatherSensor, GasPressureSensor, THSensor, ConsumptionMonitor }; } }
        #endregion
    }
}
