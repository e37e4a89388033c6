/*
 * Shows status from the helper's diagnostics command in three cards. While the page is visible,
 * monitoring runs a five-second timer and one immediate refresh. Each refresh runs the helper off
 * the UI thread, parses key-tab-value lines and fills the value labels, or blanks them and shows
 * the error. Card and Row add child controls in a fixed order that LayoutCard relies on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BELDERIA
{
 internal sealed class DiagnosticsPage : SettingsPage
 {
  readonly SurfacePanel session, screen, operation;
  readonly Label client, watcher, current, configured, lastAction, requested, result;
  readonly ActionButton refresh;
  /// <summary>
  /// monitoring follows page visibility; reading covers one refresh so timer ticks and clicks never
  /// overlap.
  /// </summary>
  bool monitoring, reading;
  readonly Timer timer = new Timer { Interval = 5000 };
  readonly ToolTip tips = new ToolTip();

  internal DiagnosticsPage(MainForm host)
   : base(host, "Диагностика", "Состояние клиента, экрана и последнего переключения по данным Windows.")
  {
   session = Card("Игра и наблюдатель");
   screen = Card("Режим экрана");
   operation = Card("Последняя операция");
   client = Row(session, "Клиент игры");
   watcher = Row(session, "Наблюдатель BELDERIA");
   current = Row(screen, "Сейчас на экране");
   configured = Row(screen, "В настройках BELDERIA");
   lastAction = Row(operation, "Действие");
   requested = Row(operation, "Запрошено");
   result = Row(operation, "Ответ");
   refresh = new ActionButton("Обновить", ButtonStyle.Tonal);
   Actions.Controls.Add(refresh);
   refresh.Click += async delegate { await RefreshAsync(); };
   timer.Tick += async delegate { await RefreshAsync(); };
  }

  SurfacePanel Card(string title)
  {
   var card = new SurfacePanel { BackColor = Theme.Surface };
   card.Controls.Add(MainForm.Label(title, 14, true));
   Controls.Add(card);
   return card;
  }

  /// <summary>
  /// Adds a key label and then its value label, so keys sit at odd child indexes with values right
  /// after. Only the value label is returned.
  /// </summary>
  static Label Row(Panel card, string title)
  {
   var key = MainForm.Label(title, 9.5f, false, true);
   var value = MainForm.Label("—", 11);
   value.AccessibleName = title;
   card.Controls.AddRange(new Control[] { key, value });
   return value;
  }

  internal void SetMonitoring(bool enabled)
  {
   monitoring = enabled;
   timer.Enabled = enabled;
   if (enabled) _ = RefreshAsync();
  }

  void SetValue(Label row, string text)
  {
   row.Text = text;
   tips.SetToolTip(row, text);
  }

  async Task RefreshAsync()
  {
   // The helper may finish after the page is hidden or the window closes. The later checks then
   // drop the results, and finally still clears reading.
   if (reading || !monitoring) return;
   reading = true;
   refresh.Enabled = false;
   Feedback.Text = "Читаем данные Windows…";
   try {
    string data = await Task.Run(delegate { return Engine.Run("diagnostics"); });
    if (IsDisposed || !monitoring) return;
    var values = new Dictionary<string, string>();
    // Lines without a tab, or with the tab first, are skipped; a repeated key keeps its last
    // value, and Field shows a dash for missing keys.
    foreach (string line in data.Split(new [] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
     int tab = line.IndexOf('\t');
     if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
    }
    SetValue(client, Field(values, "clients"));
    SetValue(watcher, Field(values, "watcher"));
    SetValue(current, Field(values, "current"));
    SetValue(configured, Field(values, "configured"));
    string action = Field(values, "action");
    long seconds;
    // timestamp is Unix seconds, checked against the range FromUnixTimeSeconds accepts. Bad data
    // therefore only omits the local time instead of throwing.
    if (long.TryParse(Field(values, "timestamp"), out seconds) &&
       seconds >= 0 && seconds <= 253402300799L)
     action += "  ·  " + DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime.ToString("g");
    SetValue(lastAction, action);
    SetValue(requested, Field(values, "requested"));
    SetValue(result, Field(values, "result"));
    Feedback.Text = "Обновлено в " + DateTime.Now.ToString("HH:mm:ss");
   } catch (Exception error) {
    if (IsDisposed || !monitoring) return;
    // On failure the data rows reset to a dash and the result row shows the error message.
    foreach (Label label in new [] { client, watcher, current, configured, lastAction, requested })
     SetValue(label, "—");
    SetValue(result, error.Message);
    Feedback.Text = "Не удалось обновить данные";
   } finally {
    reading = false;
    if (!IsDisposed) refresh.Enabled = true;
   }
  }

  /// <summary>
  /// Places the title, then walks the pairs two children at a time. Stacked puts each key above its
  /// value, 64 units per row; otherwise keys get a 105-unit column, 48 units per row.
  /// </summary>
  static void LayoutCard(SurfacePanel card, int width, bool stacked)
  {
   Theme.Place(card.Controls[0], 18, 12, width - 36, 32);
   for (int i = 1; i < card.Controls.Count; i += 2) {
    int row = (i - 1) / 2;
    if (stacked) {
     Theme.Place(card.Controls[i], 18, 54 + row * 64, width - 36, 20);
     Theme.Place(card.Controls[i + 1], 18, 75 + row * 64, width - 36, 32);
    } else {
     int y = 52 + row * 48;
     Theme.Place(card.Controls[i], 18, y, 105, 40);
     Theme.Place(card.Controls[i + 1], 126, y, width - 146, 40);
    }
   }
  }

  internal override int ArrangeBody(int width)
  {
   LayoutHeading(width);
   int inner = width - 56;
   // Example at width 900: inner is 844 and each side-by-side card is (844 - 12) / 2 = 416 wide.
   // The operation card then starts at 105 + 185 + 12 = 302.
   bool stacked = width < 710;
   int gap = 12, cardWidth = stacked ? inner : (inner - gap) / 2;
   int top = 105, firstHeight = stacked ? 141 + 12 : 185;
   Theme.Place(session, 28, top, cardWidth, firstHeight);
   Theme.Place(screen, stacked ? 28 : 28 + cardWidth + gap, stacked ? top + firstHeight + gap : top,
    cardWidth, firstHeight);
   LayoutCard(session, cardWidth, !stacked);
   LayoutCard(screen, cardWidth, !stacked);
   int y = top + (firstHeight + gap) * (stacked ? 2 : 1);
   Theme.Place(operation, 28, y, inner, 208);
   LayoutCard(operation, inner, false);
   return y + 230;
  }

  internal override void ArrangeActions(int width)
  {
   Theme.Place(Feedback, 28, 8, width - 224, 60);
   Theme.Place(refresh, width - 167, 16, 139, 44);
  }

  protected override void Dispose(bool disposing)
  {
   if (disposing) { timer.Dispose(); tips.Dispose(); }
   base.Dispose(disposing);
  }

  static string Field(Dictionary<string, string> values, string key)
  {
   string value;
   return values.TryGetValue(key, out value) ? value : "—";
  }
 }
}
