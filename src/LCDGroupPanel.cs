/*
 * Draws a frame with its title placed on the top border. The frame starts half a character height
 * lower, so the border runs through the middle of the title.
 */
namespace VELNONIA.OzDCU
{
    /// <summary>
    /// 分组框，标题位于上边框的一端
    /// </summary>
    public class LCDGroupPanel : LCDUIElement
    {
        public string Title { get; set; }
        public LCDASCIIFont TitleFont { get; set; }
        public Alignment TitlePosition { get; set; }

        public override void OnDraw(LCDDevice device)
        {
            int half = TitleFont.CharHeight / 2;
            device.DrawFrame(Left, Top + half, Width, Height - half);

            // 标题两侧各留 4 点
            int titleWidth = Title.Length * TitleFont.CharWidth;
            // Example: Width 100, a 6-character title of 8-dot characters, aligned Right, gives 4
            // + (92 - 48) = 48 dots from Left.
            int x = Left + 4 + LCDTextBlock.Offset(TitlePosition, Width - 8, titleWidth);
            device.DrawText(x, Top, Title, TitleFont);
        }

        protected override bool OnInitialize(LCDDevice device)
        {
            return true;
        }
    }
}
