/*
 * Holds the laser controller's configurable settings with constructor defaults: a serial port on
 * COM1, 2 for the state-change timeout, and 5 each for the laser on/off, shutter open/close,
 * pump-on and water-flow waits.
 */
using System;
using LidarWare.Tools;

namespace VELNONIA.OzDCU
{
    public class LaserLitronSetting
    {
        public LaserLitronSetting()
        {
            this.SerialPortConfiguration = new SerialPortConfiguration() { PortName = "COM1" };
            this.StateChangeTimeoutTime = 2;
            this.TurnOnLaserTimeoutTime = 5;
            this.TurnOffLaserTimeoutTime = 5;
            this.OpenShutterTimeoutTime = 5;
            this.CloseShutterTimeoutTime = 5;
            this.PumpOnTimeoutTime = 5;
            this.WaitForWaterFlowTime = 5;
        }

        public SerialPortConfiguration SerialPortConfiguration { get; set; }

        /// <summary>
        /// Not set by the constructor, so it is 0 unless a loaded value supplies one.
        /// </summary>
        public UInt64 MaxShotCount { get; set; }

        public int StateChangeTimeoutTime { get; set; }
        public int TurnOnLaserTimeoutTime { get; set; }
        public int TurnOffLaserTimeoutTime { get; set; }
        public int OpenShutterTimeoutTime { get; set; }
        public int CloseShutterTimeoutTime { get; set; }
        public int PumpOnTimeoutTime { get; set; }
        public int WaitForWaterFlowTime { get; set; }
    }
}
