/*
 * Draws one diagonal across the element box; the -1 keeps the end point inside, so Left 0 with
 * Width 10 ends at x 9.
 */
namespace VELNONIA.OzDCU
{
    /// <summary>
    /// 直线，从左上角画到右下角
    /// </summary>
    public class LCDLine : LCDUIElement
    {
        public override void OnDraw(LCDDevice device)
        {
            device.DrawLine(Left, Top, Left + Width - 1, Top + Height - 1);
        }

        protected override bool OnInitialize(LCDDevice device)
        {
            return true;
        }
    }
}
