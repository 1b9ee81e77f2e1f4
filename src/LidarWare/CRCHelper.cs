/*
 * Fills the CRC field at the end of a byte frame in place.
 */
namespace LidarWare.Tools
{
    public static class CRCHelper
    {
        /// <summary>
        /// Modbus RTU CRC16，校验除最后两字节外的数据，结果低字节在前写入最后两字节
        /// </summary>
        public static void MakeCRC(byte[] frame)
        {
            // The frame needs at least two bytes; those last two are overwritten and are never
            // part of the sum.
            int len = frame.Length - 2;
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= frame[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            frame[len] = (byte)crc;
            frame[len + 1] = (byte)(crc >> 8);
        }
    }
}
