/*
 * Position given as longitude, latitude and altitude, set by the constructor and read-only from
 * outside. The code does not fix the units.
 */
namespace LidarWare.Tools
{
    /// <summary>
    /// 地理位置
    /// </summary>
    public class GeoLocation
    {
        public GeoLocation(float longitude, float latitude, float altitude)
        {
            Longitude = longitude;
            Latitude = latitude;
            Altitude = altitude;
        }

        public float Longitude { get; private set; }
        public float Latitude { get; private set; }
        public float Altitude { get; private set; }
    }
}
