/*
 * Holds the display panel's serial port settings, starting from the SerialPortConfiguration
 * defaults rather than null.
 */
using LidarWare.Tools;

namespace VELNONIA.OzDCU
{
    public class DisplayPanelSetting
    {
        public DisplayPanelSetting()
        {
            SerialPortConfiguration = new SerialPortConfiguration();
        }

        public SerialPortConfiguration SerialPortConfiguration { get; set; }
    }
}
