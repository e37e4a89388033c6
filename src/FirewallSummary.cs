/*
 * Shows the firewall blocking state as a painted summary card, supplies a menu color scheme, and
 * provides a dialog that collects a profile name. A caller passes the current blocked set to
 * FirewallSummary.ShowState, which derives the headline and count strings and requests a repaint.
 * OnPaint then lays out those strings in a stacked or a wide arrangement, depending on the
 * control's width. ProfileNameForm is shown modally, and the caller reads ProfileName after it
 * closes with OK.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace BELDERIA
{
    internal sealed class FirewallSummary : Control
    {
        /// <summary>
        /// Holds the last set passed to ShowState; null means the state is unknown, and every bar
        /// is then painted in the line color.
        /// </summary>
        HashSet<string> active;
        readonly Font small = Theme.Font(9.5f);
        readonly Font title = Theme.Font(16f, true);
        string headline = "Читаем правила…", count = "";
        internal FirewallSummary()
        {
            // UserPaint with double buffering lets OnPaint draw the whole card itself, and
            // ResizeRedraw repaints it when the width crosses the layout threshold.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            AccessibleRole = AccessibleRole.StaticText;
        }

        internal void ShowState(HashSet<string> blocked, bool busy)
        {
            active = blocked;
            int total = ServerCatalog.Names.Length;
            // Picks the most specific headline in order: null splits on busy, then none, all,
            // exactly one (named), all but one, and otherwise a generic text. For all but one, the
            // name shown is the first catalog name missing from the set. With 5 groups and 4
            // blocked, that is the one unblocked group.
            headline = blocked == null ? (busy ? "Читаем правила…" : "Правила недоступны") : blocked.Count == 0 ? "Блокировок нет" : blocked.Count == total ? "Все группы заблокированы" : blocked.Count == 1 ? "Заблокирован " + blocked.First() : blocked.Count == total - 1 ? "Оставлен только " + ServerCatalog.Names.First(n => !blocked.Contains(n)) : "Блокировка включена";
            count = blocked == null ? "Состояние неизвестно" : "Заблокировано " + blocked.Count + " из " + total;
            // The accessible name repeats both visible lines, so screen readers get the same state
            // the card draws.
            AccessibleName = "Брандмауэр Windows. " + headline + ". " + count;
            // Invalidate only queues a repaint, so the new strings appear on the next OnPaint.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.Clear(Theme.Canvas);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Color mint = Color.FromArgb(32, 54, 44);
            Theme.Round(graphics, ClientRectangle, Px(20), mint, null, 1);
            Theme.Round(graphics, new RectangleF(Px(20), (Height - Px(50)) / 2, Px(50), Px(50)), Px(16), Theme.Selected, null, 1);
            Theme.DrawIcon(graphics, Symbol.Shield, new RectangleF(Px(32), (Height - Px(26)) / 2, Px(26), Px(26)), Theme.Mint);
            int left = Px(85);
            // Below the threshold the card uses three stacked text rows and draws no bar, so width
            // only matters in the wide layout.
            int width = Width < Px(580) ? Px(138) : Px(180);
            if (Width < Px(580))
            {
                Theme.Text(graphics, "Брандмауэр Windows", small, Theme.Soft, new Rectangle(left, Px(9), Width - left - Px(16), Px(23)));
                Theme.Text(graphics, headline, title, Theme.Ink, new Rectangle(left, Px(31), Width - left - Px(16), Px(32)));
                Theme.Text(graphics, count, small, Theme.Soft, new Rectangle(left, Px(63), Width - left - Px(16), Px(23)));
                return;
            }
            int textWidth = Width - left - width - Px(30);
            Theme.Text(graphics, "Брандмауэр Windows", small, Theme.Soft, new Rectangle(left, Px(18), textWidth, Px(23)));
            Theme.Text(graphics, headline, title, Theme.Ink, new Rectangle(left, Px(41), textWidth, Px(33)));
            int barLeft = Width - width - Px(22);
            int groups = ServerCatalog.Names.Length;
            // Each group gets an equal slice of the bar width and is drawn Px(3) narrower to leave
            // a gap; a width of 180 over 6 groups gives 30 per slot.
            float bar = (float)width / groups;
            for (int i = 0; i < groups; i++)
            {
                // Blocked groups use the warning color, unblocked ones mint, and all of them use
                // the line color while the state is unknown.
                Color color = active == null ? Theme.Line : active.Contains(ServerCatalog.Names[i]) ? Theme.Warn : Theme.Mint;
                Theme.Round(graphics, new RectangleF(barLeft + i * bar, Px(32), bar - Px(3), Px(11)), Px(3), color, null, 1);
            }
            Theme.Text(graphics, count, small, Theme.Soft, new Rectangle(barLeft - Px(8), Px(47), width + Px(8), Px(23)), TextFormatFlags.Right);
        }

        protected override void Dispose(bool disposing)
        {
            // The control disposes the two fonts it requested in its field initializers.
            if (disposing) { small.Dispose(); title.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Passes each layout length through Theme.Px with this control, so every coordinate in
        /// OnPaint goes through the same conversion.
        /// </summary>
        int Px(int n) { return Theme.Px(this, n); }
    }

    internal sealed class ProfileRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// RoundedEdges is turned off so the professional renderer draws square edges.
        /// </summary>
        internal ProfileRenderer() : base(new ProfileColors()) { RoundedEdges = false; }
        /// <summary>
        /// The image margin gradient uses one color at all three stops, so it blends into the
        /// drop-down surface.
        /// </summary>
        sealed class ProfileColors : ProfessionalColorTable
        {
            public override Color MenuItemSelected { get { return Theme.Selected; } }
            public override Color MenuItemBorder { get { return Theme.Selected; } }
            public override Color MenuBorder { get { return Theme.Line; } }
            public override Color ToolStripDropDownBackground { get { return Theme.Surface; } }
            public override Color ImageMarginGradientBegin { get { return Theme.Surface; } }
            public override Color ImageMarginGradientMiddle { get { return Theme.Surface; } }
            public override Color ImageMarginGradientEnd { get { return Theme.Surface; } }
        }
    }

    internal sealed class ProfileNameForm : Form
    {
        readonly TextBox nameBox;
        /// <summary>
        /// The value is trimmed, so leading or trailing spaces never count toward the name or end
        /// up in the saved value.
        /// </summary>
        internal string ProfileName { get { return nameBox.Text.Trim(); } }
        internal ProfileNameForm(string summary)
        {
            Text = "Сохранить профиль";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            BackColor = Theme.Canvas;
            ForeColor = Theme.Ink;
            // The bounds below are written for 96 DPI, and Dpi auto-scaling resizes them at other
            // settings.
            AutoScaleDimensions = new SizeF(96, 96);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(420, 232);
            Label heading = MainForm.Label("Название профиля", 14, true);
            heading.SetBounds(22, 16, 375, 32);
            nameBox = new TextBox { MaxLength = 64, Font = Theme.Font(12), BackColor = Theme.Higher, ForeColor = Theme.Ink, BorderStyle = BorderStyle.FixedSingle, AccessibleName = "Название профиля" };
            nameBox.SetBounds(24, 62, 372, 31);
            Label description = MainForm.Label(summary, 10, false, true);
            description.SetBounds(24, 99, 372, 62);
            ActionButton cancel = new ActionButton("Отмена", ButtonStyle.Plain) { DialogResult = DialogResult.Cancel };
            // Save starts disabled because the box starts empty, and the TextChanged handler
            // enables it.
            ActionButton save = new ActionButton("Сохранить", ButtonStyle.Filled) { DialogResult = DialogResult.OK, Enabled = false };
            cancel.SetBounds(145, 172, 111, 42);
            save.SetBounds(263, 172, 134, 42);
            Controls.AddRange(new Control[] { heading, nameBox, description, cancel, save });
            // Save is enabled only for a non-empty trimmed name with no control characters, so
            // whitespace-only input keeps it disabled.
            nameBox.TextChanged += (s, e) => { save.Enabled = ProfileName.Length > 0 && !ProfileName.Any(char.IsControl); };
            AcceptButton = save;
            // CancelButton lets Escape close the dialog with a Cancel result.
            CancelButton = cancel;
            // Focus is set on Shown, once the form is visible, so typing goes straight into the
            // name box.
            Shown += delegate { nameBox.Focus(); };
        }
    }
}
