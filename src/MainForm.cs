/*
 * Builds the main window and runs the bundled helper executable. Engine.Run blocks until the
 * helper exits, so callers wrap it in Task.Run. MainForm has a tab bar, a scrolling viewport that
 * holds three SettingsPage panels, and a footer that holds each page's Actions panel. ShowPage
 * chooses which page and actions are visible, and Arrange lays everything out in 96-DPI units
 * scaled by ScaleFactor. Pages call LockNavigation around long writes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BELDERIA
{
 internal static class Engine
 {
  /// <summary>
  /// Quotes one value so the Windows command-line parser reads it back as a single argument.
  /// Backslashes are held back until the next character: before a quote they are doubled plus one
  /// to escape it, before anything else they pass unchanged, and at the end they are doubled so the
  /// closing quote is not escaped. Example: a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\".
  /// </summary>
  internal static string QuoteArgument(string value)
  {
   var result = new StringBuilder().Append('"');
   var slashes = 0;
   foreach (var character in value) {
    if (character == '\\') { slashes++; continue; }
    result.Append('\\', character == '"' ? slashes * 2 + 1 : slashes).Append(character);
    slashes = 0;
   }
   return result.Append('\\', slashes * 2).Append('"').ToString();
  }

  /// <summary>
  /// Picks the helper build that matches the OS bitness. With a progress callback, each stdout line
  /// goes to the callback and the returned string is empty. A missing file throws
  /// FileNotFoundException; a non-zero exit throws with the trimmed stderr text, or with the exit
  /// code when stderr is blank.
  /// </summary>
  internal static string Run(string arguments, Action<string> progress = null)
  {
   var platform = Environment.Is64BitOperatingSystem ? "x64" : "x86";
   var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "engine", platform,
    "belderia-engine.exe");
   if (!File.Exists(path)) throw new FileNotFoundException(
    "Распакуйте BELDERIA.exe вместе с папкой engine.", path);
   using (var process = Process.Start(new ProcessStartInfo(path, arguments) {
    UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true,
    RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8,
    StandardErrorEncoding = Encoding.UTF8
   })) {
    // Stderr is drained in the background while stdout is read here, so the child cannot stall on
    // a full stderr pipe.
    var errors = process.StandardError.ReadToEndAsync();
    var output = new StringBuilder();
    string line;
    while ((line = process.StandardOutput.ReadLine()) != null) {
     if (progress != null) progress(line); else output.AppendLine(line);
    }
    process.WaitForExit();
    var errorText = errors.GetAwaiter().GetResult();
    if (process.ExitCode != 0) throw new InvalidOperationException(
     string.IsNullOrWhiteSpace(errorText) ? "Компонент BELDERIA завершился с кодом " + process.ExitCode + "."
      : errorText.Trim());
    return output.ToString().TrimEnd('\r', '\n');
   }
  }
 }

 internal sealed class MainForm : Form
 {
  /// <summary>
  /// Device pixels per 96-DPI unit, read once from the form's DPI; 144 DPI gives 1.5. Theme.Px
  /// multiplies every layout number by it.
  /// </summary>
  internal readonly float ScaleFactor;
  /// <summary>
  /// While set, the FormClosing handler cancels closes started by the user.
  /// </summary>
  internal bool Writing { get; set; }
  readonly Panel bar, viewport, footer, topLine, bottomLine;
  readonly PictureBox logo;
  readonly Label brand;
  readonly ActionButton serversTab, displayTab, diagnosticsTab;
  readonly ServerPage servers;
  readonly ResolutionPage display;
  readonly DiagnosticsPage diagnostics;
  SettingsPage activePage;
  bool layingOut;

  internal MainForm()
  {
   AutoScaleMode = AutoScaleMode.None;
   using (var probe = CreateGraphics()) { ScaleFactor = probe.DpiX / 96f; }
   Text = "BELDERIA — Утилиты Stalzone";
   StartPosition = FormStartPosition.CenterScreen;
   BackColor = Theme.Canvas;
   Font = Theme.Font(10, false);
   ForeColor = Theme.Ink;
   try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch (ArgumentException) { }
   var work = Screen.FromControl(this).WorkingArea;
   // Scaled sizes are clipped to the screen's working area so the window fits on small displays.
   MinimumSize = new Size(Math.Min((int)(570 * ScaleFactor), work.Width), Math.Min((int)(480 * ScaleFactor), work.Height));
   ClientSize = new Size(Math.Min((int)(884 * ScaleFactor), work.Width - 20), Math.Min((int)(713 * ScaleFactor), work.Height - 55));
   bar = new Panel { BackColor = Theme.Bar };
   viewport = new Panel { AutoScroll = true, BackColor = Theme.Canvas, TabIndex = 1 };
   footer = new Panel { BackColor = Theme.Bar, TabIndex = 2 };
   topLine = new Panel { BackColor = Theme.Higher };
   bottomLine = new Panel { BackColor = Theme.Higher };
   Controls.AddRange(new Control[] { bar, viewport, footer, topLine, bottomLine });
   logo = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, TabStop = false };
   if (Icon != null) logo.Image = Icon.ToBitmap();
   brand = Label("BELDERIA", 15, true);
   serversTab = new ActionButton("Серверы", ButtonStyle.Plain, Symbol.Servers);
   displayTab = new ActionButton("Разрешение", ButtonStyle.Plain, Symbol.Monitor);
   diagnosticsTab = new ActionButton("Диагностика", ButtonStyle.Plain, Symbol.Pulse);
   bar.Controls.AddRange(new Control[] { logo, brand, serversTab, displayTab, diagnosticsTab });
   servers = new ServerPage(this);
   display = new ResolutionPage(this);
   diagnostics = new DiagnosticsPage(this);
   viewport.Controls.AddRange(new Control[] { servers, display, diagnostics });
   // Actions panels live in the shared footer, not inside the pages, so SetTab shows and hides
   // each one together with its page.
   footer.Controls.AddRange(new Control[] { servers.Actions, display.Actions, diagnostics.Actions });
   serversTab.Click += delegate { ShowPage(servers); };
   displayTab.Click += delegate { ShowPage(display); };
   diagnosticsTab.Click += delegate { ShowPage(diagnostics); };
   SizeChanged += delegate { Arrange(); };
   ShowPage(servers);
   // The resolution page initializes first, then the server refresh and profile load run
   // concurrently. The IsDisposed check skips them if the window closed during the first await.
   Shown += async delegate {
    await display.InitializeAsync();
    if (!IsDisposed) await Task.WhenAll(servers.RefreshAsync(), servers.LoadProfilesAsync(false));
   };
   FormClosing += delegate(object sender, FormClosingEventArgs e) {
    if (Writing && e.CloseReason == CloseReason.UserClosing) e.Cancel = true;
   };
  }

  internal static Label Label(string value, float size, bool bold = false, bool muted = false)
  {
   return new Label {
    Text = value, Font = Theme.Font(size, bold), ForeColor = muted ? Theme.Soft : Theme.Ink,
    BackColor = Color.Transparent, AutoEllipsis = true,
    TextAlign = ContentAlignment.MiddleLeft, UseMnemonic = false
   };
  }

  /// <summary>
  /// With allowClose the tabs are still disabled, but Writing stays false and the normal cursor
  /// remains, so the window can still be closed.
  /// </summary>
  internal void LockNavigation(bool locked, bool allowClose = false)
  {
   Writing = locked && !allowClose;
   serversTab.Enabled = displayTab.Enabled = diagnosticsTab.Enabled = !locked;
   UseWaitCursor = locked && !allowClose;
  }

  void ShowPage(SettingsPage page)
  {
   activePage = page;
   SetTab(serversTab, servers, page == servers);
   SetTab(displayTab, display, page == display);
   SetTab(diagnosticsTab, diagnostics, page == diagnostics);
   diagnostics.SetMonitoring(page == diagnostics);
   viewport.AutoScrollPosition = Point.Empty;
   Arrange();
  }

  static void SetTab(ActionButton tab, SettingsPage page, bool active)
  {
   tab.Active = active;
   tab.AccessibleDescription = active ? "Текущий раздел" : "Открыть раздел";
   tab.Invalidate();
   page.Visible = page.Actions.Visible = active;
  }

  /// <summary>
  /// Lays out in 96-DPI units. The page body is arranged once at up to 1048 wide. If the body is
  /// taller than the viewport, it is arranged again with the scrollbar width subtracted so content
  /// does not sit under the bar.
  /// </summary>
  internal void Arrange()
  {
   if (layingOut || activePage == null || ClientSize.Width == 0) return;
   layingOut = true;
   try {
    int width = (int)(ClientSize.Width / ScaleFactor), height = (int)(ClientSize.Height / ScaleFactor);
    int topHeight = 64, bottomHeight = 76;
    Theme.Place(bar, 0, 0, width + 1, topHeight);
    Theme.Place(topLine, 0, topHeight - 1, width + 1, 1);
    Theme.Place(footer, 0, height - bottomHeight, width + 1, bottomHeight + 1);
    Theme.Place(bottomLine, 0, height - bottomHeight, width + 1, 1);
    Theme.Place(viewport, 0, topHeight, width, Math.Max(1, height - topHeight - bottomHeight));
    // The side margin grows only past 1000 units: width 1200 gives 100, and anything at or below
    // 1048 gives 24. The tabs are right-aligned against it.
    int side = Math.Max(24, (width - 1000) / 2);
    Theme.Place(logo, side, 14, 36, 36);
    brand.Visible = width >= 640;
    Theme.Place(brand, side + 48, 9, 100, 45);
    Theme.Place(serversTab, width - side - 414, 11, 120, 42);
    Theme.Place(displayTab, width - side - 291, 11, 143, 42);
    Theme.Place(diagnosticsTab, width - side - 145, 11, 145, 42);
    SettingsPage page = activePage;
    int availableWidth = width, maxWidth = Math.Min(1048, availableWidth);
    int bodyHeight = page.ArrangeBody(maxWidth);
    if (bodyHeight > height - topHeight - bottomHeight) {
     availableWidth -= (int)Math.Ceiling(SystemInformation.VerticalScrollBarWidth / ScaleFactor) + 2;
     maxWidth = Math.Min(1048, availableWidth);
     bodyHeight = page.ArrangeBody(maxWidth);
    }
    int left = Theme.Px(this, Math.Max(0, (availableWidth - maxWidth) / 2));
    // AutoScrollPosition.Y is zero or negative, so placing the page there keeps its current scroll
    // offset.
    page.SetBounds(left, viewport.AutoScrollPosition.Y, Theme.Px(this, maxWidth),
     Theme.Px(this, bodyHeight));
    viewport.AutoScrollMinSize = new Size(0, Theme.Px(this, bodyHeight));
    Theme.Place(page.Actions, Math.Max(0, (width - Math.Min(width, 1048)) / 2), 0, Math.Min(width, 1048), bottomHeight);
    page.ArrangeActions(Math.Min(width, 1048));
   } finally { layingOut = false; }
  }

  protected override void Dispose(bool disposing)
  {
   if (disposing) logo?.Image?.Dispose();
   base.Dispose(disposing);
  }
 }

 /// <summary>
 /// Base class for each section: a heading, plus a footer Actions panel whose Feedback label shows
 /// status. ArrangeBody returns the body height in 96-DPI units, which MainForm uses for scrolling.
 /// </summary>
 internal abstract class SettingsPage : Panel
 {
  protected readonly MainForm Host;
  protected readonly Label Title, Intro, Feedback;
  internal readonly Panel Actions = new Panel { BackColor = Theme.Bar };

  protected SettingsPage(MainForm host, string title, string intro)
  {
   Host = host;
   BackColor = Theme.Canvas;
   DoubleBuffered = true;
   Title = MainForm.Label(title, 24, true);
   Intro = MainForm.Label(intro, 10.5f, false, true);
   Controls.AddRange(new Control[] { Title, Intro });
   Feedback = MainForm.Label("", 10, false, true);
   Actions.Controls.Add(Feedback);
  }

  internal abstract int ArrangeBody(int width);
  internal abstract void ArrangeActions(int width);

  protected void LayoutHeading(int width)
  {
   Theme.Place(Title, 28, 17, width - 56, 46);
   Theme.Place(Intro, 29, 65, width - 58, 24);
  }
 }
}
