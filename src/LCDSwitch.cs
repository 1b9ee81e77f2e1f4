/*
 * Draws a text label at the element's top-left corner and an indicator circle at its right end.
 */
namespace VELNONIA.OzDCU
{
    /// <summary>
    /// 开关指示：左侧标签，右端圆形指示灯
    /// </summary>
    public class LCDSwitch : LCDUIElement
    {
        public string LableText { get; set; }
        public LCDASCIIFont LableFont { get; set; }

        public override void OnDraw(LCDDevice device)
        {
            device.DrawText(Left, Top, LableText, LableFont);
            // The radius leaves 2 dots of margin: Height 16 gives r 6, centred at Left + Width -
            // 8, Top + 8.
            int r = Height / 2 - 2;
            device.DrawCircle(Left + Width - r - 2, Top + Height / 2, r, 0);
        }

        protected override bool OnInitialize(LCDDevice device)
        {
            return true;
        }
    }
}
