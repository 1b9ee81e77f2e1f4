/*
 * Turns the float in Number into the padded string in Text. Each real change to Number formats the
 * value with AfterDot decimals and left-pads it so the integer part fills BeforeDot positions plus
 * one for a minus sign. Changing BeforeDot, AfterDot or ShowMinus does not refresh Text until
 * Number changes.
 */
using System;
using System.Globalization;

namespace VELNONIA.OzDCU
{
    /// <summary>
    /// 数字类型显示结构类
    /// </summary>
    /// <remarks>
    /// 负责将浮点数转换为显示格式，不处理实际渲染
    /// </remarks>
    public class LCDNumber : LCDTextBlock
    {
        private float _number = float.NaN;

        /// <summary>
        /// 实际的数字，该属性和 Text 属性同步
        /// </summary>
        public float Number
        {
            get
            {
                return _number;
            }
            set
            {
                // While _number is NaN, any assignment counts as a change, because NaN compares
                // unequal to every value.
                if (_number != value)
                {
                    _number = value;
                    NumberToString();
                }
            }
        }

        private int _beforeDot;
        /// <summary>
        /// 小数左边的字符个数
        /// </summary>
        public int BeforeDot
        {
            get
            {
                return _beforeDot;
            }

            set
            {
                _beforeDot = value;
            }
        }

        private int _afterDot;
        /// <summary>
        /// 小数右边的字符个数
        /// </summary>
        public int AfterDot
        {
            get
            {
                return _afterDot;
            }

            set
            {
                _afterDot = value;
            }
        }

        private bool _showMinus;
        /// <summary>
        /// 是否显示负数符号
        /// </summary>
        public bool ShowMinus
        {
            get
            {
                return _showMinus;
            }

            set
            {
                _showMinus = value;
            }
        }

        private void NumberToString()
        {
            string str;
            // maxLen is used only for the blank string shown for NaN or infinity.
            int maxLen = BeforeDot + (ShowMinus ? 1 : 0) + AfterDot;

            if (float.IsNaN(Number) || float.IsInfinity(Number))
            {
                str = new string(' ', maxLen);
            }
            else
            {
                string formatter = string.Format("{{0:F{0}}}", AfterDot);
                str = string.Format(CultureInfo.InvariantCulture, formatter, Number);

                // With zero decimals there is no point, so the whole string counts as the integer
                // part.
                int idx = AfterDot > 0 ? str.IndexOf(".") : str.Length;
                if (idx > 0)
                {
                    int len = BeforeDot + (ShowMinus ? 1 : 0); //负数符号存在时+1
                    // Pads only; a longer integer part is never cut. For example, BeforeDot 3,
                    // ShowMinus true and 5.5 with AfterDot 2 gives "5.50", with idx 1 and len 4,
                    // so Text becomes "   5.50".
                    if (idx < len)
                    {
                        for (int i = 0; i < len - idx; i++)
                        {
                            str = " " + str;
                        }
                    }
                }
            }

            Text = str;
        }
    }
}
