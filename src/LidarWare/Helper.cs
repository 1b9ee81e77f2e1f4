/*
 * ZeroMe sets every element of the given array to 0 in place.
 */
namespace LidarWare.Tools
{
    public static class Helper
    {
        public static void ZeroMe(float[] data)
        {
            System.Array.Clear(data, 0, data.Length);
        }
    }
}
