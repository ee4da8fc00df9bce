// Stand-in for the XCoolForm library's skinned form (XCoolForm.XCoolForm): a borderless form that
// draws its own title bar with the caption and one holder button, which raises
// XCoolFormHolderButtonClick when clicked.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XCoolForm
{
    public class XCoolForm : Form
    {
        internal const int TitleHeight = 32;

        private Color formBackColor = Color.Black;

        public class XCoolFormHolderButtonClickArgs : EventArgs
        {
            public int ButtonIndex { get; private set; }

            public XCoolFormHolderButtonClickArgs(int buttonIndex)
            {
                ButtonIndex = buttonIndex;
            }
        }

        public delegate void XCoolFormHolderButtonClickHandler(XCoolFormHolderButtonClickArgs e);

        public event XCoolFormHolderButtonClickHandler XCoolFormHolderButtonClick;

        public XTitleBar TitleBar { get; private set; }

        public XCoolForm()
        {
            TitleBar = new XTitleBar(this);
            FormBorderStyle = FormBorderStyle.None;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public Color XFormBackColor
        {
            get { return formBackColor; }
            set
            {
                formBackColor = value;
                BackColor = value;
            }
        }

        internal Rectangle HolderButtonBounds
        {
            get { return new Rectangle(ClientSize.Width - TitleHeight, 0, TitleHeight, TitleHeight); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle bar = new Rectangle(0, 0, ClientSize.Width, TitleHeight);
            using (Brush back = new SolidBrush(TitleBar.BackColor))
                e.Graphics.FillRectangle(back, bar);
            TextRenderer.DrawText(e.Graphics, TitleBar.TitleBarCaption, Font, new Rectangle(8, 0, bar.Width - TitleHeight - 8, TitleHeight), TitleBar.ForeColor, TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(e.Graphics, "X", Font, HolderButtonBounds, TitleBar.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            using (Pen border = new Pen(TitleBar.BorderColor))
                e.Graphics.DrawRectangle(border, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Any click in the top-right square raises the event with ButtonIndex 0. In the
            // library, ButtonIndex tells which of the form's holder buttons was clicked, and a
            // form can have several.
            if (HolderButtonBounds.Contains(e.Location) && XCoolFormHolderButtonClick != null)
                XCoolFormHolderButtonClick(new XCoolFormHolderButtonClickArgs(0));
        }

        public class XTitleBar
        {
            private readonly Form form;
            private string caption = "";

            internal XTitleBar(Form form)
            {
                this.form = form;
                BackColor = Color.DimGray;
                ForeColor = Color.White;
                BorderColor = Color.Gray;
            }

            public Color BackColor { get; set; }
            public Color ForeColor { get; set; }
            public Color BorderColor { get; set; }

            public string TitleBarCaption
            {
                get { return caption; }
                set
                {
                    caption = value;
                    form.Invalidate();
                }
            }
        }
    }
}
