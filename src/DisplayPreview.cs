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
            Theme.Round(graphics, ClientRectangle, F(20), Theme.Surface, null, 1);
            // The outline fits a 150 by 80 slot; an unknown size is drawn as 16:9 in the line color.
            bool known = width > 0 && height > 0;
            float aspect = known ? (float)width / height : 16f / 9;
            float slotWidth = F(150), slotHeight = F(80);
            float screenWidth = Math.Min(slotWidth, slotHeight * aspect), screenHeight = screenWidth / aspect;
            float x = F(24) + (slotWidth - screenWidth) / 2, y = F(16) + (slotHeight - screenHeight) / 2;
            Color stroke = known ? Theme.Mint : Theme.Line;
            Theme.Round(graphics, new RectangleF(x, y, screenWidth, screenHeight), F(6), Theme.Higher, stroke, 2);
            using (var pen = new Pen(stroke, F(2)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                graphics.DrawLine(pen, F(99), y + screenHeight, F(99), F(106));
                graphics.DrawLine(pen, F(79), F(106), F(119), F(106));
            }
            int left = F(200), textWidth = Width - left - F(24);
            Theme.Text(graphics, "Предпросмотр", small, Theme.Soft, new Rectangle(left, F(22), textWidth, F(23)));
            if (known) Theme.Text(graphics, width + " × " + height, title, Theme.Ink, new Rectangle(left, F(45), textWidth, F(38)));
            if (known && ratio != "-") Theme.Text(graphics, "Соотношение сторон " + ratio, small, Theme.Soft, new Rectangle(left, F(83), textWidth, F(23)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { small.Dispose(); title.Dispose(); }
            base.Dispose(disposing);
        }

        int F(int n) { return Theme.Px(this, n); }
    }
}
