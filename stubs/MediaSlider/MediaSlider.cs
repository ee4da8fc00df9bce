// Stand-in for the MediaSlider control (MediaSlider.MediaSlider): a horizontal slider whose Value
// runs from Minimum to Maximum, set by mouse (click or drag on the track) and keys (arrows by
// SmallChange, Page Up/Down by LargeChange, Home/End), raising ValueChanged. The look properties
// the designer sets are kept; only the track and button colours and sizes are drawn.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MediaSlider
{
    public class MediaSlider : UserControl
    {
        public enum AnimateSpeed { Fast, Normal, Slow }
        public enum ButtonType { RoundedRectInline }
        public enum FlyOutStyle { None }
        public enum TickMode { Standard }
        public enum TrackType { Value }

        public delegate void ValueChangedDelegate(object sender, EventArgs e);

        public event ValueChangedDelegate ValueChanged;

        private int value, minimum, maximum = 10;

        public MediaSlider()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            SmallChange = 1;
            LargeChange = 2;
            ButtonSize = new Size(20, 10);
            TrackDepth = 4;
        }

        /// <summary>
        /// These look and animation settings are only stored. Nothing here animates, draws ticks,
        /// shadows, a flyout or the background image, or honours Orientation, whereas the
        /// MediaSlider control uses them when it draws.
        /// </summary>
        public bool Animated { get; set; }
        public float AnimationSize { get; set; }
        public AnimateSpeed AnimationSpeed { get; set; }
        public Image BackGroundImage { get; set; }
        public Color ButtonAccentColor { get; set; }
        public Color ButtonBorderColor { get; set; }
        public Color ButtonColor { get; set; }
        public uint ButtonCornerRadius { get; set; }
        public Size ButtonSize { get; set; }
        public ButtonType ButtonStyle { get; set; }
        public int LargeChange { get; set; }
        public int SmallChange { get; set; }
        public Orientation Orientation { get; set; }
        public bool ShowButtonOnHover { get; set; }
        public FlyOutStyle SliderFlyOut { get; set; }
        public bool SmoothScrolling { get; set; }
        public Color TickColor { get; set; }
        public TickStyle TickStyle { get; set; }
        public TickMode TickType { get; set; }
        public Color TrackBorderColor { get; set; }
        public int TrackDepth { get; set; }
        public Color TrackFillColor { get; set; }
        public Color TrackProgressColor { get; set; }
        public bool TrackShadow { get; set; }
        public Color TrackShadowColor { get; set; }
        public TrackType TrackStyle { get; set; }

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; Value = this.value; }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; Value = this.value; }
        }

        public int Value
        {
            get { return value; }
            set
            {
                int clamped = Math.Max(minimum, Math.Min(maximum, value));
                if (clamped == this.value)
                    return;
                this.value = clamped;
                Invalidate();
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        private Rectangle Track
        {
            get { return new Rectangle(ButtonSize.Width / 2, (Height - TrackDepth) / 2, Width - ButtonSize.Width, TrackDepth); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle track = Track;
            int x = track.Left + (maximum > minimum ? track.Width * (value - minimum) / (maximum - minimum) : 0);
            using (Brush progress = new SolidBrush(TrackProgressColor))
                e.Graphics.FillRectangle(progress, track.Left, track.Top, x - track.Left, track.Height);
            using (Pen border = new Pen(TrackBorderColor))
                e.Graphics.DrawRectangle(border, track);
            Rectangle button = new Rectangle(x - ButtonSize.Width / 2, (Height - ButtonSize.Height) / 2, ButtonSize.Width, ButtonSize.Height);
            using (Brush fill = new SolidBrush(Color.FromArgb(255, ButtonColor)))
                e.Graphics.FillRectangle(fill, button);
            using (Pen border = new Pen(TrackBorderColor))
                e.Graphics.DrawRectangle(border, button);
        }

        private void SetFromMouse(int x)
        {
            Rectangle track = Track;
            if (track.Width > 0)
                Value = minimum + (int)Math.Round((double)(x - track.Left) * (maximum - minimum) / track.Width);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button == MouseButtons.Left)
                SetFromMouse(e.X);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left)
                SetFromMouse(e.X);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Left: case Keys.Down: Value -= SmallChange; break;
                case Keys.Right: case Keys.Up: Value += SmallChange; break;
                case Keys.PageDown: Value -= LargeChange; break;
                case Keys.PageUp: Value += LargeChange; break;
                case Keys.Home: Value = minimum; break;
                case Keys.End: Value = maximum; break;
            }
        }
    }
}
