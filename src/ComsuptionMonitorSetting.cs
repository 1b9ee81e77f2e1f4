/*
 * Holds the serial port configuration and the device number for a consumption monitor. GetDefault
 * fills them with an empty port configuration and a fixed device number, while the parameterless
 * constructor leaves both null.
 */
using LidarWare.Tools;
using System.IO.Ports;

namespace VELNONIA.OzDCU
{
    public class ComsuptionMonitorSetting
    {
        SerialPortConfiguration _comConfig;
        string _deviceNumber;

        public ComsuptionMonitorSetting() {
        }

        public static ComsuptionMonitorSetting GetDefault()
        {
            ComsuptionMonitorSetting setting = new ComsuptionMonitorSetting();
            setting.COMM = new SerialPortConfiguration { };
            setting.DeviceNubmer = "000000000001";
            return setting;
        }

        public SerialPortConfiguration COMM { get { return _comConfig; } set { _comConfig = value; } }
        /// <summary>
        /// Device Number
        /// </summary>
        public string DeviceNubmer { get { return _deviceNumber; } set { _deviceNumber = value; } }
    }
}
