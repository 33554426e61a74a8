using System;
using System.Windows.Forms;

namespace LanraTro
{
    /// <summary>
    /// A left mouse button event on a character control: when it happened, whether the button went down or up,
    /// and where the mouse was on the screen at that moment.
    /// </summary>
    public class MouseClickData
    {
        /// <summary>
        /// Only the horizontal screen position is kept, because click tests compare left and right
        /// movement alone.
        /// </summary>
        private readonly int _screenX;

        public MouseClickData(DateTime time, bool mouseLeftButtonDown, bool mouseLeftButtonUp)
        {
            Time = time;
            IsLeftButtonDown = mouseLeftButtonDown;
            IsLeftButtonUp = mouseLeftButtonUp;
            // Read when the object is built, so it is where the mouse is when the handler runs, in
            // screen pixels.
            _screenX = Control.MousePosition.X;
        }

        public DateTime Time { get; private set; }

        public bool IsLeftButtonDown { get; private set; }

        public bool IsLeftButtonUp { get; private set; }

        /// <summary>
        /// How far, in pixels, the mouse moved horizontally between <paramref name="other"/> and this one; 0 without other.
        /// </summary>
        public int GetXLocationChange(MouseClickData other)
        {
            // Direction is ignored: moving from x 100 to x 97 gives 3, as does 97 to 100.
            return other == null ? 0 : Math.Abs(_screenX - other._screenX);
        }
    }
}
