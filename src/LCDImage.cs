/*
 * An LCD element that draws a raw byte image at its Left and Top position through the device.
 * Assigning a different array to Data flags IsNeedUpdate, but changing bytes inside the current
 * array does not, because the check compares references.
 */
namespace VELNONIA.OzDCU
{
    public class LCDImage : LCDUIElement
    {
        byte[] _imageData = null;

        public byte[] Data
        {
            get
            {
                return _imageData;
            }
            set
            {
                if (_imageData != value)
                {
                    _imageData = value;
                    IsNeedUpdate = true;
                }
            }
        }

        public override void  OnDraw(LCDDevice device)
        {
            device.DrawImage(Left, Top, this);
        }
    
        protected override bool OnInitialize(LCDDevice device)
        {
 	        return true;
        }
    }
}
