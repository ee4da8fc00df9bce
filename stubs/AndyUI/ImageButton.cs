// Stand-in for Andy.UI's ImageButton: a button drawn as one of four images by its state
// (NormalImage, HoverImage while the mouse is over it, PushedImage while pressed, DisabledImage
// when disabled).
using System.Drawing;
using System.Windows.Forms;

namespace Andy.UI
{
    public class ImageButton : Control
    {
        private Image normalImage, hoverImage, pushedImage, disabledImage;
        private bool hover, pushed;

        public ImageButton()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public Image NormalImage { get { return normalImage; } set { normalImage = value; Invalidate(); } }
        public Image HoverImage { get { return hoverImage; } set { hoverImage = value; Invalidate(); } }
        public Image PushedImage { get { return pushedImage; } set { pushedImage = value; Invalidate(); } }
        public Image DisabledImage { get { return disabledImage; } set { disabledImage = value; Invalidate(); } }

        /// <summary>
        /// The image for the current state, falling back to NormalImage when that state has none.
        /// </summary>
        public Image CurrentImage
        {
            get
            {
                Image image = !Enabled ? disabledImage : pushed ? pushedImage : hover ? hoverImage : normalImage;
                return image ?? normalImage;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (CurrentImage != null)
                e.Graphics.DrawImage(CurrentImage, ClientRectangle);
        }

        protected override void OnMouseEnter(System.EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(System.EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnEnabledChanged(System.EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            pushed = true;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            pushed = false;
            Invalidate();
            base.OnMouseUp(e);
        }
    }
}
