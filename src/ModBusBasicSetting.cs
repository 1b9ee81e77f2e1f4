/*
 * Holds a device ID, default 1, and a serial port configuration, both set in the constructor so
 * neither is null right after construction.
 */
using LidarWare.Tools;

namespace VELNONIA.OzDCU
{
    public class ModBusBasicSetting
    {
        public ModBusBasicSetting()
        {
            ID = 1;
            SerialPortConfiguration = new SerialPortConfiguration();
        }
        /// <summary>
        /// Device NUmber
        /// </summary>
        public int ID { get; set; }

        public SerialPortConfiguration SerialPortConfiguration { get; set; }
    }
}
