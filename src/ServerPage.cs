/*
 * Settings page for the server pools. A FirewallSummary card shows which pools the firewall blocks,
 * and one PoolTile per ServerCatalog pool lets the user check the pools to block. Rules and saved
 * profiles come from the helper on worker threads: RefreshAsync reads the blocked pools and checks
 * their tiles, the apply button writes the checked tiles as blocking rules and reads them back, and
 * the profiles menu checks a saved profile's pools or saves the checked ones under a new name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BELDERIA
{
 internal sealed class ServerPage : SettingsPage
 {
  readonly FirewallSummary summary = new FirewallSummary();
  readonly List<PoolTile> tiles = new List<PoolTile>();
  readonly ActionButton profiles, apply;
  readonly ContextMenuStrip menu = new ContextMenuStrip {
   Renderer = new ProfileRenderer(), ForeColor = Theme.Ink, Font = Theme.Font(10)
  };
  readonly ToolStripMenuItem saveItem = new ToolStripMenuItem("Сохранить отмеченные…");

  internal ServerPage(MainForm host)
   : base(host, "Серверы", "Отметьте группы серверов, которые брандмауэр Windows будет блокировать.")
  {
   Controls.Add(summary);
   foreach (string name in ServerCatalog.Names) tiles.Add(new PoolTile(name));
   Controls.AddRange(tiles.ToArray());
   profiles = new ActionButton("Профили", ButtonStyle.Tonal);
   apply = new ActionButton("Применить", ButtonStyle.Filled, Symbol.Shield);
   Actions.Controls.AddRange(new Control[] { profiles, apply });
   menu.Items.Add(saveItem);
   profiles.Click += delegate { menu.Show(profiles, new Point(0, 0), ToolStripDropDownDirection.AboveRight); };
   saveItem.Click += async delegate { await SaveProfileAsync(); };
   apply.Click += async delegate { await ApplyAsync(); };
   summary.ShowState(null, true);
  }

  static string[] Lines(string data)
  {
   return data.Split(new [] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
  }

  /// <summary>
  /// Reads the blocked pools and checks exactly their tiles. On failure the card shows the state
  /// as unknown and Feedback the message; the tiles keep their marks.
  /// </summary>
  internal async Task RefreshAsync()
  {
   summary.ShowState(null, true);
   try {
    var blocked = new HashSet<string>(Lines(await Task.Run(delegate { return Engine.Run("rules"); })));
    if (IsDisposed) return;
    foreach (PoolTile tile in tiles) tile.Checked = blocked.Contains(tile.Pool);
    summary.ShowState(blocked, false);
   } catch (Exception error) {
    if (IsDisposed) return;
    summary.ShowState(null, false);
    Feedback.Text = error.Message;
   }
  }

  /// <summary>
  /// Replaces the program's rules by one rule per checked tile, then reads them back.
  /// </summary>
  async Task ApplyAsync()
  {
   var pairs = tiles.Where(tile => tile.Checked)
    .SelectMany(tile => new [] { tile.Pool, ServerCatalog.Addresses(tile.Pool) });
   string arguments = string.Join(" ", new [] { "block" }.Concat(pairs.Select(Engine.QuoteArgument)));
   Host.LockNavigation(true);
   apply.Enabled = profiles.Enabled = false;
   Feedback.Text = "Применяем правила…";
   try {
    await Task.Run(delegate { Engine.Run(arguments); });
    Feedback.Text = "Правила применены.";
   } catch (Exception error) {
    Feedback.Text = error.Message;
   } finally {
    Host.LockNavigation(false);
    apply.Enabled = profiles.Enabled = true;
   }
   await RefreshAsync();
  }

  /// <summary>
  /// Rebuilds the menu from the saved profiles: one item a profile, whose click checks exactly its
  /// pools, then the save item. A failure keeps the old menu and shows a box only with showErrors.
  /// </summary>
  internal async Task LoadProfilesAsync(bool showErrors)
  {
   try {
    string[] lines = Lines(await Task.Run(delegate { return Engine.Run("profiles"); }));
    if (IsDisposed) return;
    menu.Items.Clear();
    foreach (string line in lines) {
     string[] parts = line.Split('\t');
     var pools = new HashSet<string>(parts.Skip(1));
     menu.Items.Add(parts[0], null, delegate {
      foreach (PoolTile tile in tiles) tile.Checked = pools.Contains(tile.Pool);
     });
    }
    if (lines.Length > 0) menu.Items.Add(new ToolStripSeparator());
    menu.Items.Add(saveItem);
   } catch (Exception error) {
    if (showErrors && !IsDisposed)
     MessageBox.Show(Host, error.Message, "Профили", MessageBoxButtons.OK, MessageBoxIcon.Error);
   }
  }

  /// <summary>
  /// Asks a name for the checked pools and saves them under it; Cancel saves nothing.
  /// </summary>
  async Task SaveProfileAsync()
  {
   string[] pools = tiles.Where(tile => tile.Checked).Select(tile => tile.Pool).ToArray();
   string name;
   using (var form = new ProfileNameForm(pools.Length == 0 ? "Ни одна группа не отмечена."
    : "Группы: " + string.Join(", ", pools))) {
    if (form.ShowDialog(Host) != DialogResult.OK) return;
    name = form.ProfileName;
   }
   string arguments = "save-profile " + string.Join(" ", new [] { name }.Concat(pools).Select(Engine.QuoteArgument));
   try {
    await Task.Run(delegate { Engine.Run(arguments); });
    Feedback.Text = "Профиль «" + name + "» сохранён.";
   } catch (Exception error) {
    Feedback.Text = error.Message;
    return;
   }
   await LoadProfilesAsync(true);
  }

  /// <summary>
  /// The card sits under the heading and the tiles fill a grid below it: three columns, or two
  /// below 700 units.
  /// </summary>
  internal override int ArrangeBody(int width)
  {
   LayoutHeading(width);
   int inner = width - 56, gap = 12, columns = width < 700 ? 2 : 3;
   int tileWidth = (inner - gap * (columns - 1)) / columns, tileHeight = 78;
   Theme.Place(summary, 28, 105, inner, 92);
   for (int i = 0; i < tiles.Count; i++)
    Theme.Place(tiles[i], 28 + i % columns * (tileWidth + gap), 215 + i / columns * (tileHeight + gap),
     tileWidth, tileHeight);
   int rows = (tiles.Count + columns - 1) / columns;
   return 215 + rows * (tileHeight + gap) + 10;
  }

  internal override void ArrangeActions(int width)
  {
   Theme.Place(Feedback, 28, 8, width - 360, 60);
   Theme.Place(profiles, width - 318, 16, 137, 44);
   Theme.Place(apply, width - 167, 16, 139, 44);
  }

  protected override void Dispose(bool disposing)
  {
   if (disposing) menu.Dispose();
   base.Dispose(disposing);
  }
 }
}
