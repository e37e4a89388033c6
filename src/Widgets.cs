/*
 * Shared layout and drawing helpers plus two owner-drawn controls for the dark theme. Theme holds
 * the palette and a font family with fallbacks. It also converts 96-DPI units to device pixels
 * through the owning MainForm's ScaleFactor, and provides primitives for rounded shapes, text,
 * colour blending and line icons. ActionButton and SurfacePanel paint themselves with these
 * primitives over their parent's colour.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BELDERIA
{
 internal static class Theme
 {
  internal static readonly Color Canvas = Color.FromArgb(17, 23, 21);
  internal static readonly Color Bar = Color.FromArgb(22, 30, 27);
  internal static readonly Color Surface = Color.FromArgb(31, 41, 37);
  internal static readonly Color Higher = Color.FromArgb(42, 55, 49);
  internal static readonly Color Line = Color.FromArgb(67, 83, 75);
  internal static readonly Color Ink = Color.FromArgb(232, 241, 234);
  internal static readonly Color Soft = Color.FromArgb(179, 197, 185);
  internal static readonly Color Mint = Color.FromArgb(160, 229, 193);
  internal static readonly Color OnMint = Color.FromArgb(8, 52, 33);
  internal static readonly Color Selected = Color.FromArgb(40, 67, 53);
  internal static readonly Color Warn = Color.FromArgb(255, 190, 156);
  internal static readonly FontFamily Family = ChooseFont();

  /// <summary>
  /// A FontFamily that is not installed throws ArgumentException, so the first installed name wins;
  /// otherwise the generic sans-serif is used.
  /// </summary>
  static FontFamily ChooseFont()
  {
   foreach (var family in new [] { "Roboto", "Segoe UI", "Liberation Sans" }) {
    try { return new FontFamily(family); } catch (ArgumentException) { continue; }
   }
   return FontFamily.GenericSansSerif;
  }

  internal static Font Font(float points, bool bold = false)
  {
   return new Font(Family, points, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point);
  }

  /// <summary>
  /// Uses the scale of the form the control belongs to now. A control not yet on a MainForm gets
  /// factor 1, so placing it before it is attached leaves it unscaled.
  /// </summary>
  internal static int Px(Control control, int value)
  {
   var window = control.FindForm() as MainForm;
   return (int)Math.Round(value * (window == null ? 1f : window.ScaleFactor));
  }

  internal static void Place(Control c, int x, int y, int w, int h)
  {
   c.SetBounds(Px(c, x), Px(c, y), Px(c, w), Px(c, h));
  }

  /// <summary>
  /// The diameter is capped at the shorter side, so a radius of half the height makes a pill:
  /// height 42 with radius 21 gives two semicircular ends. Shapes under one pixel are skipped.
  /// </summary>
  internal static void Round(Graphics g, RectangleF r, float radius, Color fill, Color? stroke = null,
   float width = 1)
  {
   if (r.Width < 1 || r.Height < 1) return;
   float diameter = Math.Min(radius * 2, Math.Min(r.Width, r.Height));
   using (var path = new GraphicsPath()) {
    path.AddArc(r.Left, r.Top, diameter, diameter, 180, 90);
    path.AddArc(r.Right - diameter, r.Top, diameter, diameter, 270, 90);
    path.AddArc(r.Right - diameter, r.Bottom - diameter, diameter, diameter, 0, 90);
    path.AddArc(r.Left, r.Bottom - diameter, diameter, diameter, 90, 90);
    path.CloseFigure();
    using (var brush = new SolidBrush(fill)) g.FillPath(brush, path);
    if (stroke.HasValue) {
     using (var pen = new Pen(stroke.Value, width)) g.DrawPath(pen, path);
    }
   }
  }

  internal static void Text(Graphics g, string value, Font font, Color ink, Rectangle box,
   TextFormatFlags align = TextFormatFlags.Default)
  {
   TextRenderer.DrawText(g, value, font, box, ink, align | TextFormatFlags.NoPadding |
    TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine |
    TextFormatFlags.VerticalCenter);
  }

  /// <summary>
  /// Blends each channel linearly: ratio 0 returns from and 1 returns to. The result is always
  /// opaque.
  /// </summary>
  internal static Color Tint(Color from, Color to, double ratio)
  {
   return Color.FromArgb((int)(from.R + (to.R - from.R) * ratio),
    (int)(from.G + (to.G - from.G) * ratio), (int)(from.B + (to.B - from.B) * ratio));
  }

  /// <summary>
  /// Draws on a 24 by 24 grid that is moved and scaled into box. The graphics state is restored
  /// afterward so the transform does not leak; None draws nothing.
  /// </summary>
  internal static void DrawIcon(Graphics g, Symbol symbol, RectangleF box, Color color)
  {
   var state = g.Save();
   g.TranslateTransform(box.X, box.Y);
   g.ScaleTransform(box.Width / 24, box.Height / 24);
   using (var pen = new Pen(color, 1.65f) { StartCap = LineCap.Round,
    EndCap = LineCap.Round, LineJoin = LineJoin.Round })
   switch (symbol) {
    case Symbol.Servers:
     g.DrawRectangle(pen, 3, 4, 18, 6); g.DrawRectangle(pen, 3, 14, 18, 6);
     g.DrawLine(pen, 6, 7, 8, 7); g.DrawLine(pen, 6, 17, 8, 17);
     break;
    case Symbol.Monitor:
     g.DrawRectangle(pen, 2, 4, 20, 13); g.DrawLine(pen, 12, 17, 12, 20);
     g.DrawLine(pen, 8, 20, 16, 20);
     break;
    case Symbol.Check:
     g.DrawLines(pen, new [] { new Point(5, 12), new Point(10, 17), new Point(19, 7) });
     break;
    case Symbol.Pulse:
     g.DrawLines(pen, new [] { new Point(2, 13), new Point(7, 13), new Point(10, 4),
      new Point(14, 20), new Point(17, 11), new Point(22, 11) });
     break;
    case Symbol.Shield:
     using (var path = new GraphicsPath()) {
      path.AddLines(new [] { new Point(12, 2), new Point(21, 6), new Point(21, 11) });
      path.AddBezier(21, 11, 21, 16, 17, 20, 12, 22);
      path.AddBezier(12, 22, 7, 20, 3, 16, 3, 11);
      path.AddLine(3, 11, 3, 6); path.CloseFigure();
      g.DrawPath(pen, path);
     }
     g.DrawLines(pen, new [] { new Point(8, 12), new Point(11, 15), new Point(16, 9) });
     break;
   }
   g.Restore(state);
  }
 }

 internal sealed class ActionButton : Button
 {
  internal ButtonStyle Kind;
  internal Symbol Glyph;
  internal bool Active;
  bool hot, pressed;

  internal ActionButton(string text, ButtonStyle kind = ButtonStyle.Outline, Symbol glyph = Symbol.None)
  {
   Text = text;
   Kind = kind;
   Glyph = glyph;
   Font = Theme.Font(10, true);
   FlatStyle = FlatStyle.Flat;
   FlatAppearance.BorderSize = 0;
   Cursor = Cursors.Hand;
   SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
    ControlStyles.OptimizedDoubleBuffer, true);
  }

  protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hot = true; Invalidate(); }
  protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hot = pressed = false; Invalidate(); }
  protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); pressed = true; Invalidate(); }
  protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); pressed = false; Invalidate(); }

  protected override void OnPaint(PaintEventArgs e)
  {
   Graphics g = e.Graphics;
   g.SmoothingMode = SmoothingMode.AntiAlias;
   Color host = Parent == null ? Theme.Canvas : Parent.BackColor;
   g.Clear(host);
   // Filled uses the accent fill, an active tab the selected colour, Tonal a raised colour, and
   // the rest the parent colour, so they look flat.
   Color fill = Kind == ButtonStyle.Filled ? Theme.Mint
    : Active ? Theme.Selected : Kind == ButtonStyle.Tonal ? Theme.Higher : host;
   Color ink = Kind == ButtonStyle.Filled ? Theme.OnMint
    : Active || Kind == ButtonStyle.Plain ? Theme.Mint : Theme.Ink;
   // Disabled uses faint tints of the parent colour. Otherwise hover moves the fill 9% toward the
   // ink and pressing moves it 16%.
   if (!Enabled) { fill = Theme.Tint(host, Theme.Soft, .1); ink = Theme.Tint(host, Theme.Soft, .6); }
   else if (hot || pressed) fill = Theme.Tint(fill, ink, pressed ? .16 : .09);
   Color? border = Kind == ButtonStyle.Outline ? (Color?)Theme.Line : null;
   if (Focused && ShowFocusCues) border = Kind == ButtonStyle.Filled ? Theme.OnMint : Theme.Mint;
   var bounds = new RectangleF(1, 1, Width - 2, Height - 2);
   Theme.Round(g, bounds, Height / 2f, fill, border, Focused && ShowFocusCues ? 2 : 1);
   if (Glyph == Symbol.None) {
    Theme.Text(g, Text, Font, ink, ClientRectangle, TextFormatFlags.HorizontalCenter);
    return;
   }
   int icon = Theme.Px(this, 18), gap = Theme.Px(this, 8);
   int textWidth = TextRenderer.MeasureText(g, Text, Font, Size.Empty,
    TextFormatFlags.NoPadding).Width;
   // Icon, gap and text are centred as one group. At scale 1, width 120 and text width 60 give
   // left (120 - 18 - 8 - 60) / 2 = 17.
   int left = Math.Max(2, (Width - icon - gap - textWidth) / 2);
   Theme.DrawIcon(g, Glyph, new RectangleF(left, (Height - icon) / 2, icon, icon), ink);
   Theme.Text(g, Text, Font, ink, new Rectangle(left + icon + gap, 0, Width - left - icon - gap, Height));
  }
 }

 internal sealed class SurfacePanel : Panel
 {
  internal Color Fill = Theme.Surface;
  internal int Radius = 16;

  internal SurfacePanel()
  {
   DoubleBuffered = true;
   SetStyle(ControlStyles.ResizeRedraw, true);
  }

  /// <summary>
  /// Paints the parent colour first and then the rounded fill, so the corners outside the curve
  /// match the parent.
  /// </summary>
  protected override void OnPaintBackground(PaintEventArgs e)
  {
   e.Graphics.Clear(Parent == null ? Theme.Canvas : Parent.BackColor);
   e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
   Theme.Round(e.Graphics, new RectangleF(0, 0, Width, Height), Theme.Px(this, Radius), Fill);
  }
 }
}
