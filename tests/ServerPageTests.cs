/*
 * Tests that drive the main window through the Ui helper. Each test first rewrites the state file
 * with Ui.Reset and then opens the form. Before asserting, a test pumps messages until the
 * firewall summary's accessible name reports a count, because pools load asynchronously. The
 * profile test answers modal dialogs ahead of time, since clicking a menu item blocks until its
 * dialog closes.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BELDERIA.Tests
{
    public class ServerPageTests
    {
        /// <summary>
        /// Returns the checked pools in the page's tile order, not in the order the state lines
        /// were written.
        /// </summary>
        static string[] Checked(Form form) =>
            Ui.Find<ServerPage>(form).Controls.OfType<PoolTile>().Where(tile => tile.Checked).Select(tile => tile.Pool).ToArray();

        [Fact]
        public void StartChecksTheBlockedPools()
        {
            Ui.Reset("blocked\tФранкфурт\t203.0.113.20", "blocked\tНовосибирск\t198.51.100.60");
            using (var form = Ui.Open())
            {
                var summary = Ui.Find<FirewallSummary>(form);
                // Until loading finishes, the summary has no "Заблокировано" count.
                Ui.WaitFor(() => summary.AccessibleName.Contains("Заблокировано"));
                Assert.Equal(new[] { "Новосибирск", "Франкфурт" }, Checked(form));
                Assert.Equal("Брандмауэр Windows. Блокировка включена. Заблокировано 2 из 6", summary.AccessibleName);
            }
        }

        [Fact]
        public void ApplyWritesTheCheckedPoolsAndReadsThemBack()
        {
            Ui.Reset("blocked\tФранкфурт\t203.0.113.20");
            using (var form = Ui.Open())
            {
                var summary = Ui.Find<FirewallSummary>(form);
                Ui.WaitFor(() => summary.AccessibleName.Contains("Заблокировано"));
                var tiles = Ui.Find<ServerPage>(form).Controls.OfType<PoolTile>().ToArray();
                // Checks every tile except Москва, so five of the six pools are blocked.
                foreach (var tile in tiles) tile.Checked = tile.Pool != "Москва";
                Ui.Find<ActionButton>(form, "Применить").PerformClick();
                // Waits for a count and a re-enabled button, so the rules are read back only after
                // the apply has finished.
                Ui.WaitFor(() => summary.AccessibleName.Contains("из 6") && Ui.Find<ActionButton>(form, "Применить").Enabled);
                Assert.Equal("Брандмауэр Windows. Оставлен только Москва. Заблокировано 5 из 6", summary.AccessibleName);
                // Expects Москва to be the first catalog name.
                Assert.Equal(ServerCatalog.Names.Skip(1), Engine.Run("rules").Split('\n'));
                Assert.Contains("blocked\tАмстердам\t" + ServerCatalog.Addresses("Амстердам"), System.IO.File.ReadAllLines(Ui.State));
            }
        }

        [Fact]
        public void ProfilesCheckTheirPoolsAndSaveTheCheckedOnes()
        {
            Ui.Reset("profile\tВечер\tМосква\tАмстердам");
            using (var form = Ui.Open())
            {
                // The profile menu is a private field, so it is read by reflection.
                var menu = (ContextMenuStrip)typeof(ServerPage).GetField("menu", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(Ui.Find<ServerPage>(form));
                // With one saved profile the menu holds three items, and the profile is item 0.
                Ui.WaitFor(() => menu.Items.Count == 3);
                menu.Items[0].PerformClick();
                Assert.Equal(new[] { "Москва", "Амстердам" }, Checked(form));
                Ui.Answer("Сохранить", "  Ночь  ");
                menu.Items[2].PerformClick();
                Ui.WaitFor(() => menu.Items.Count == 4);
                Assert.Equal(new[] { "Вечер\tМосква\tАмстердам", "Ночь\tМосква\tАмстердам" }, Engine.Run("profiles").Split('\n'));
                // Cancelling must add no profile, so the count stays at four.
                Ui.Answer("Отмена");
                menu.Items[3].PerformClick();
                Assert.Equal(4, menu.Items.Count);
            }
        }

        [Fact]
        public void ProfileNameMustNotBeBlank()
        {
            // The dialog is built but never shown, so this test needs no message pumping.
            using (var dialog = new ProfileNameForm("Группы: Москва"))
            {
                var name = Ui.Find<TextBox>(dialog);
                var save = Ui.Find<ActionButton>(dialog, "Сохранить");
                name.Text = "   ";
                Assert.False(save.Enabled);
                name.Text = " Вечер ";
                Assert.True(save.Enabled);
                Assert.Equal("Вечер", dialog.ProfileName);
            }
        }
    }
}
