/*
 * Draws a server pool as a custom-painted toggle tile. The tile shows the pool name, a line with
 * its address count, and a check box on the right. Hover and focus change the fill and border, and
 * every change triggers a repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BELDERIA
{
    // A selectable server pool, painted as a tile.
    internal sealed class PoolTile : CheckBox
    {
        internal readonly string Pool;
        private readonly string detail;
        private bool hot;
        private readonly Font small = Theme.Font(9F);

        internal PoolTile(string name)
        {
            // The count is the number of comma-separated entries in the pool's address list.
            Pool = name; int count = ServerCatalog.Addresses(name).Split(',').Length;
            // Picks the Russian plural form: exactly 1 takes one ending, 2 to 4 take another, and
            // every other count takes a third. For example, a count of 7 gives "7 IP-адресов".
            detail = count + (count == 1 ? " IP-адрес" : (count <= 4 ? " IP-адреса" : " IP-адресов"));
            Text = name; AccessibleName = name + ", " + detail;
            Font = Theme.Font(12F, true); Cursor = Cursors.Hand; AutoSize = false;
            // With UserPaint set, OnPaint draws the whole tile. ResizeRedraw makes the tile
            // repaint after any size change.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hot = true; Invalidate(); }
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hot = false; Invalidate(); }
        /// <summary>
        /// The tile owns the small detail font, so it releases it only when disposing managed
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) small.Dispose(); base.Dispose(disposing); }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Clearing to the parent's colour keeps the area outside the rounded rectangle
            // matching the background. This step needs Parent to be set.
            Graphics g = e.Graphics; g.Clear(Parent.BackColor); g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            int pad = Theme.Px(this, 15), boxSize = Theme.Px(this, 19);
            // Hover only tints an enabled tile, blending its fill toward Theme.Ink by 0.07.
            Color fill = Checked ? Theme.Selected : Theme.Surface; if (hot && Enabled) fill = Theme.Tint(fill, Theme.Ink, 0.07);
            Color? border = Checked ? Theme.Tint(Theme.Selected, Theme.Mint, 0.55) : default(Color?);
            // A visible focus cue replaces the selection border and is drawn 2 wide instead of 1.
            if (Focused && ShowFocusCues) border = Theme.Mint;
            Theme.Round(g, new RectangleF(1, 1, Width - 2, Height - 2), Theme.Px(this, 13), fill, border, Focused && ShowFocusCues ? 2 : 1);
            Color label = Enabled ? Theme.Ink : Theme.Soft;
            // The text width leaves padding on both sides, the check box and a 4-pixel gap. The
            // name sits above the vertical centre and the detail line below it.
            int width = Width - pad * 2 - boxSize - 4, top = Height / 2;
            Theme.Text(g, Pool, Font, label, new Rectangle(pad, top - Theme.Px(this, 21), width, Theme.Px(this, 24)), TextFormatFlags.Default);
            Theme.Text(g, detail, small, Theme.Soft, new Rectangle(pad, top + Theme.Px(this, 2), width, Theme.Px(this, 21)), TextFormatFlags.Default);
            // The check box is right-aligned inside the padding and centred vertically.
            Rectangle box = new Rectangle(Width - pad - boxSize, (Height - boxSize) / 2, boxSize, boxSize);
            Theme.Round(g, box, Theme.Px(this, 4), Checked ? Theme.Mint : fill, Checked ? Theme.Mint : Theme.Line, 1.5F);
            if (Checked) Theme.DrawIcon(g, Symbol.Check, box, Theme.OnMint);
        }
    }
}
