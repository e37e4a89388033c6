/*
 * Shows the chosen screen mode as a painted card at the top of the resolution page. A caller
 * passes the size and its ratio to UpdatePreview, which stores them and requests a repaint. OnPaint
 * draws a screen outline whose shape follows width to height, the size as "W × H" and the ratio
 * unless it is "-". A 0 × 0 size, sent for invalid input, shows a plain outline and no size.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BELDERIA
{
    internal sealed class DisplayPreview : Control
    {
        int width, height;
        string ratio = "-";
        readonly Font small = Theme.Font(9.5f);
        readonly Font title = Theme.Font(20f, true);
        internal DisplayPreview()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            AccessibleRole = AccessibleRole.StaticText;
        }

        internal void UpdatePreview(int width, int height, string ratio)
        {
            this.width = width;
            this.height = height;
            this.ratio = ratio;
            AccessibleName = width == 0 ? "Разрешение не выбрано" : width + " × " + height;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.Clear(Theme.Canvas);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Theme.Round(graphics, ClientRectangle, Px(20), Theme.Surface, null, 1);
            // The outline fits a 150 by 80 slot; an unknown size is drawn as 16:9 in the line color.
            bool known = width > 0 && height > 0;
            float aspect = known ? (float)width / height : 16f / 9;
            float slotWidth = Px(150), slotHeight = Px(80);
            float screenWidth = Math.Min(slotWidth, slotHeight * aspect), screenHeight = screenWidth / aspect;
            float x = Px(24) + (slotWidth - screenWidth) / 2, y = Px(16) + (slotHeight - screenHeight) / 2;
            Color stroke = known ? Theme.Mint : Theme.Line;
            Theme.Round(graphics, new RectangleF(x, y, screenWidth, screenHeight), Px(6), Theme.Higher, stroke, 2);
            using (var pen = new Pen(stroke, Px(2)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                graphics.DrawLine(pen, Px(99), y + screenHeight, Px(99), Px(106));
                graphics.DrawLine(pen, Px(79), Px(106), Px(119), Px(106));
            }
            int left = Px(200), textWidth = Width - left - Px(24);
            Theme.Text(graphics, "Предпросмотр", small, Theme.Soft, new Rectangle(left, Px(22), textWidth, Px(23)));
            if (known) Theme.Text(graphics, width + " × " + height, title, Theme.Ink, new Rectangle(left, Px(45), textWidth, Px(38)));
            if (known && ratio != "-") Theme.Text(graphics, "Соотношение сторон " + ratio, small, Theme.Soft, new Rectangle(left, Px(83), textWidth, Px(23)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { small.Dispose(); title.Dispose(); }
            base.Dispose(disposing);
        }

        int Px(int n) { return Theme.Px(this, n); }
    }
}
