/*
 * Positions rectangular elements drawn on an LCDDevice, and draws one of them: a frame marked only
 * at its four corners. LCDUIElement keeps all four edges and the width and height in step. Its
 * Update runs a two-phase cycle. The first call initializes through OnInitialize, and later calls
 * draw through OnDraw only while IsNeedUpdate is set, then clear it. A caller sets IsNeedUpdate to
 * request a redraw.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using LidarWare.Tools;

namespace VELNONIA.OzDCU
{
    public abstract class LCDUIElement
    {
        #region Fields
        private bool _initialized = false;
        private bool _isNeedUpdate = true;

        private int _top;
        private int _bottom;
        private int _left;
        private int _right;
        private int _width;
        private int _height;
        #endregion

        #region Methods
        public abstract void OnDraw(LCDDevice device);
        protected abstract bool OnInitialize(LCDDevice device);
        #endregion

        #region Properties

        /// <summary>
        /// Each edge setter moves the opposite edge by the current size, and the size never changes
        /// here. With Height 20, setting Top = 10 gives Bottom 30; setting Bottom = 50 afterwards
        /// moves Top to 30.
        /// </summary>
        public virtual int Top
        {
            get { return _top; }
            set 
            { 
                _top = value;
                _bottom = _top + Height;
            }
        }
        public virtual int Bottom
        {
            get { return _bottom; }
            set 
            { 
                _bottom = value;
                _top = _bottom - Height;
            }
        }
        public virtual int Left
        {
            get { return _left; }
            set 
            { 
                _left = value;
                _right = _left + Width;
            }
        }
        public virtual int Right
        {
            get { return _right; }
            set
            {
                _right = value;
                _left = _right - Width;
            }
        }
        /// <summary>
        /// Size setters keep Left and Top fixed. To place an element by Right or Bottom, set Width
        /// or Height first; otherwise the later size change moves that edge again.
        /// </summary>
        public virtual int Width
        {
            get { return _width; }
            set 
            { 
                _width = value;
                _right = _left + _width;
            }
        }
        public virtual int Height
        {
            get { return _height; }
            set 
            {
                _height = value;
                _bottom = _top + _height;
            }
        }
        public bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }
        public bool IsNeedUpdate
        {
            get { return _isNeedUpdate; }
            set { _isNeedUpdate = value; }
        }
        #endregion

        public virtual void Initialize(LCDDevice device)
        {
            // A successful initialization also requests the first draw. A failed one leaves both
            // flags false, so the next Update retries.
            Initialized = OnInitialize(device);
            IsNeedUpdate = Initialized;
        }
        public virtual void Update(LCDDevice device)
        {
            // The call that initializes does not draw; drawing starts on the following Update.
            if (!Initialized)
                Initialize(device);
            else
            {
                if (IsNeedUpdate)
                    OnDraw(device);
                IsNeedUpdate = false;
            }
        }
    }

    public class LCDCorneredFrame: LCDUIElement
    {
        #region Properties
        public int CornerWidth
        {
            get { return 3; }
        }
        #endregion

        #region Methods
        public override void OnDraw(LCDDevice device)
        {
            // Eight strokes of length 3, two per corner, each starting at a corner and running
            // inward along one edge. Left + Width and Top + Height equal Right and Bottom.
            device.DrawLine(Left, Top, Left + 3, Top, false);
            device.DrawLine(Left, Top, Left, Top + 3, false);
            device.DrawLine(Left + Width, Top, Left + Width - 3, Top, false);
            device.DrawLine(Left + Width, Top, Left + Width, Top + 3, false);
            device.DrawLine(Left, Top + Height, Left, Top + Height - 3, false);
            device.DrawLine(Left, Top + Height, Left + 3, Top + Height, false);
            device.DrawLine(Left + Width, Top + Height, Left + Width - 3, Top + Height, false);
            device.DrawLine(Left + Width, Top + Height, Left + Width, Top + Height - 3, false);
        }
        protected override bool OnInitialize(LCDDevice device)
        {
            return true;
        }
        #endregion
    }
}
