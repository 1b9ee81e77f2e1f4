/*
 * Draws a fixed-size bitmap glyph on an LCD, with an optional highlighted rendering.
 * LCDSpecialChar holds the pattern, width and height, which subclasses fill in their constructors,
 * and hands them to the device in OnDraw. Changing HightLighted marks the element for redraw.
 * LCDSpecialCharPercent supplies one such 16 by 16 glyph.
 */
using LidarWare.Tools;

namespace VELNONIA.OzDCU
{
	public class LCDSpecialChar : LCDUIElement
	{
        public bool HightLighted
        {
            get { return _hightLighted; }
            set
            {
                if (_hightLighted != value)
                {
                    _hightLighted = value;
                    // Only marks the element as needing an update, and only on a real change; the
                    // actual drawing happens in OnDraw.
                    IsNeedUpdate = true;
                }
            }
        }

        public override void OnDraw(LCDDevice device)
        {
            device.DrawChar(Left, Top, _charWidth, _charHeight, _pattern, _hightLighted);
        }

        /// <summary>
        /// Returns true without touching the device, because the glyph needs no setup beyond its
        /// pattern.
        /// </summary>
        protected override bool OnInitialize(LCDDevice device)
        {
            return true;
        }

        #region Fields

        /// <summary>
        /// The base defaults are empty, so a subclass must set all three fields before drawing;
        /// otherwise DrawChar receives a null pattern and zero size.
        /// </summary>
        protected byte[] _pattern = null;
        protected int _charWidth = 0;
        protected int _charHeight = 0;


        bool _hightLighted = false;

        #endregion
    }

    class LCDSpecialCharPercent : LCDSpecialChar
    {

        public LCDSpecialCharPercent()
        {
            // The 32 bytes make exactly 16 × 16 bits, matching the width and height set below.
            _pattern = new byte[]{
                        0b00000000,
                        0b00000000,
                        0b00000000,
                        0b00000000,
                        0b00011000,
                        0b00000000,
                        0b00100100,
                        0b01000000,
                        0b00011000,
                        0b10000000,
                        0b00000001,
                        0b00000000,
                        0b00000010,
                        0b00000000,
                        0b00000100,
                        0b00000000,
                        0b00001000,
                        0b00000000,
                        0b00010001,
                        0b10000000,
                        0b00100010,
                        0b01000000,
                        0b00000001,
                        0b10000000,
                        0b00000000,
                        0b00000000,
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
