/*
 * Defines the degree Celsius sign as a 16 by 16 special character by filling the base class fields
 * with a fixed pattern and size. The class has no access modifier, so it is internal and usable
 * only within this assembly.
 */
namespace VELNONIA.OzDCU
{
    /// <summary>
    /// 摄氏度符号 °C
    /// </summary>
    class LCDSpecialCharCentigrade : LCDSpecialChar
    {
        public LCDSpecialCharCentigrade()
        {
            // The table holds 32 bytes, the same number of bits as the 16 × 16 = 256 set by the
            // size below.
            _pattern = new byte[]{
                        0b00000000,
                        0b00000000,
                        0b00000000,
                        0b00000000,
                        0b01100000,
                        0b00000000,
                        0b10010011,
                        0b11100000,
                        0b10010100,
                        0b00010000,
                        0b01101000,
                        0b00000000,
                        0b00001000,
                        0b00000000,
                        0b00001000,
                        0b00000000,
                        0b00001000,
                        0b00000000,
                        0b00001000,
                        0b00000000,
                        0b00001000,
                        0b00000000,
                        0b00000100,
                        0b00010000,
                        0b00000011,
                        0b11100000,
                        0b00000000,
                        0b00000000,
                        0b00000000,
                        0b00000000,
                        0b00000000,
                        0b00000000
                  };
            _charHeight = 16;
            _charWidth = 16;
        }
    }
}
