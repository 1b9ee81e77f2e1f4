/*
 * Draws a string inside the element box, placed by separate horizontal and vertical alignments.
 * Setting the text or the highlight marks the block for redraw, but only when the value actually
 * changes.
 */
namespace VELNONIA.OzDCU
{
    /// <summary>
    /// 文本块，按对齐方式在区块内绘制文本
    /// </summary>
    public class LCDTextBlock : LCDUIElement
    {
        #region Fields
        private string _text;
        private bool _hightLight = false;
        #endregion

        #region Properties
        public string Text
        {
            get { return _text; }
            set
            {
                // Assigning the value it already holds leaves IsNeedUpdate as it is, so repeated
                // identical updates do not set the flag.
                if (_text != value)
                {
                    _text = value;
                    IsNeedUpdate = true;
                }
            }
        }

        public bool HightLight
        {
            get { return _hightLight; }
            set
            {
                // Same rule as Text: the flag is set only on a real change.
                if (_hightLight != value)
                {
                    _hightLight = value;
                    IsNeedUpdate = true;
                }
            }
        }

        public LCDASCIIFont Font { get; set; }
        public Alignment TextHorizontalAligment { get; set; }
        public Alignment TextVerticalAligment { get; set; }
        #endregion

        #region Methods
        public override void OnDraw(LCDDevice device)
        {
            // Null or empty text draws nothing, and in that case Font is never read.
            if (string.IsNullOrEmpty(Text))
                return;

            // The text width is the character count times CharWidth; nothing is clipped, so text
            // wider than the box gets a negative offset when aligned Right or Center.
            int x = Left + Offset(TextHorizontalAligment, Width, Text.Length * Font.CharWidth);
            int y = Top + Offset(TextVerticalAligment, Height, Font.CharHeight);
            device.DrawText(x, y, Text, Font, HightLight);
        }

        protected override bool OnInitialize(LCDDevice device)
        {
            return true;
        }

        /// <summary>
        /// 文本在区块内的偏移：居右/居底靠末端，居中取中间，否则靠起始端
        /// </summary>
        internal static int Offset(Alignment alignment, int space, int size)
        {
            // Example: space 100, size 30 gives 70 for Right or Bottom, 35 for Center, and 0 for
            // Left, Top or any other value. Integer division truncates, so space 101 also gives
            // 35.
            if (alignment == Alignment.Right || alignment == Alignment.Bottom)
                return space - size;
            if (alignment == Alignment.Center)
                return (space - size) / 2;
            return 0;
        }
        #endregion
    }
}
