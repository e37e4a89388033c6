/*
 * Opens the diagnostics tab on a seeded helper state and checks the value each card row shows. It
 * then moves the engine folder away so that a refresh fails, and checks that the rows are blanked
 * and the error text is shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BELDERIA.Tests
{
    public class DiagnosticsPageTests
    {
        /// <summary>
        /// Finds a row's value label by its AccessibleName across every SurfacePanel card; Single
        /// throws when no row or two rows carry the name, so a renamed or duplicated row fails the
        /// test.
        /// </summary>
        static string Value(DiagnosticsPage page, string row) =>
            page.Controls.OfType<SurfacePanel>().SelectMany(card => card.Controls.OfType<Label>()).Single(label => label.AccessibleName == row).Text;

        [Fact]
        public void OpeningTheTabFillsTheCardsAndAFailureBlanksThem()
        {
            Ui.Reset("watcher\t1280x720 3", "action\tУстановка наблюдателя", "timestamp\t1700000000", "requested\t1280 × 720", "result\tГотово");
            using (var form = Ui.Open())
            {
                Ui.Find<ActionButton>(form, "Диагностика").PerformClick();
                var page = Ui.Find<DiagnosticsPage>(form);
                var feedback = Ui.Find<Label>(page.Actions);
                Ui.WaitFor(() => feedback.Text.StartsWith("Обновлено в"));
                Assert.Equal("0", Value(page, "Клиент игры"));
                // The seed sets watcher version 3, which is not below the helper's Version, so no
                // "устарел" suffix follows; current mode and rate come from the helper's built-in
                // 1920x1080 and 60 because the seed sets neither.
                Assert.Equal("версия 3", Value(page, "Наблюдатель BELDERIA"));
                Assert.Equal("1920 × 1080, 60 Гц", Value(page, "Сейчас на экране"));
                Assert.Equal("1280 × 720", Value(page, "В настройках BELDERIA"));
                // The expected text formats the seeded Unix time the same way, as local time with
                // the "g" pattern, so the assertion holds in any time zone and culture.
                Assert.Equal("Установка наблюдателя  ·  " + DateTimeOffset.FromUnixTimeSeconds(1700000000).LocalDateTime.ToString("g"),
                    Value(page, "Действие"));
                Assert.Equal("Готово", Value(page, "Ответ"));
                // Moving the folder two levels above the state file makes Engine.Run fail with the
                // not-found message that MainFormTests checks, which is what the failed refresh is
                // expected to show.
                string folder = Path.GetDirectoryName(Path.GetDirectoryName(Ui.State));
                Directory.Move(folder, folder + ".away");
                try
                {
                    Ui.Find<ActionButton>(page.Actions, "Обновить").PerformClick();
                    Ui.WaitFor(() => feedback.Text == "Не удалось обновить данные");
                }
                finally { Directory.Move(folder + ".away", folder); }
                Assert.Equal("—", Value(page, "Сейчас на экране"));
                Assert.Equal("Распакуйте BELDERIA.exe вместе с папкой engine.", Value(page, "Ответ"));
            }
        }
    }
}
