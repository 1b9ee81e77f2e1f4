/*
 * Serial port settings plus the linear calibration that LaserEngeryMonitor applies to each raw
 * reading as raw * A + B; the defaults A = 1 and B = 0 pass the raw value through unchanged.
 */
using LidarWare.Tools;

namespace VELNONIA.OzDCU
{
    public class LEMSetting
    {
        SerialPortConfiguration _comConfig;

        float _a;
        float _b;

        public static LEMSetting GetDefault()
        {
            LEMSetting setting = new LEMSetting();
            setting.COMConfig = new SerialPortConfiguration { };

            setting.A = 1.0f;
            setting.B = 0;
            return setting;
        }
        public SerialPortConfiguration COMConfig { get { return _comConfig; } set { _comConfig = value; } }

        public float A { get { return _a; } set { _a = value; } }
        public float B { get { return _b; } set { _b = value; } }
    }
}
