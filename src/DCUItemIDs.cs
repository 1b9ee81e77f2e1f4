/*
 * Fixed integer identifiers for the device units, numbered 1 to 6, with no value reused.
 */
namespace VELNONIA.OzDCU
{
    public static class DCUItemIDs
    {
        public const int Laser = 1;
        public const int WeatherSensor = 2;
        public const int GasSensor = 3;
        public const int ADCard = 4;
        public const int LCDLeft = 5;
        public const int THSensor = 6;
    }
}
