/*
 * Drives the resolution page through the helper: opening it with an older watcher, keeping the
 * preset list and the size boxes in step, enabling after a question for an unsupported mode,
 * disabling, and the 15-second trial returned early. Each test resets the state first. It then
 * checks both the page's texts and buttons and what the helper reports afterwards through status
 * or diagnostics.
 */
using System.Windows.Forms;
using Xunit;

namespace BELDERIA.Tests
{
    public class ResolutionPageTests
    {
        static ResolutionPage Open(Form form)
        {
            Ui.Find<ActionButton>(form, "Разрешение").PerformClick();
            return Ui.Find<ResolutionPage>(form);
        }

        static void Type(ResolutionPage page, string width, string height)
        {
            Ui.Find<TextBox>(page, "Ширина в пикселях").Text = width;
            Ui.Find<TextBox>(page, "Высота в пикселях").Text = height;
        }

        static string Feedback(ResolutionPage page) => Ui.Find<Label>(page.Actions).Text;

        [Fact]
        public void StartUpgradesAnOutdatedWatcherAndShowsItsSize()
        {
            // Version 2 is below the helper's Version 3, so status would say "upgrade"; opening
            // the page is expected to upgrade it, so status reads "ready" with the stored size.
            Ui.Reset("watcher\t1280x720 2");
            using (var form = Ui.Open())
            {
                var page = Open(form);
                Assert.Equal("ready 1280x720", Engine.Run("status"));
                Assert.Equal("1280", Ui.Find<TextBox>(page, "Ширина в пикселях").Text);
                Assert.Equal("720", Ui.Find<TextBox>(page, "Высота в пикселях").Text);
                // 1280 × 720 is the preset at index 9, whose ratio 16:9 is shown after the size.
                Assert.Equal("1280 × 720   ·   16:9", Ui.Find<ComboBox>(page).Text);
                Assert.Equal("Автопереключение включено  ·  1280 × 720", Feedback(page));
            }
        }

        [Fact]
        public void PresetsAndTypedSizesFollowEachOther()
        {
            Ui.Reset();
            using (var form = Ui.Open())
            {
                var page = Open(form);
                var presets = Ui.Find<ComboBox>(page);
                var preview = Ui.Find<DisplayPreview>(page);
                // Index 10 of ResolutionPresets.Values is 1024 × 768, and choosing it must fill
                // both boxes.
                presets.SelectedIndex = 10;
                Assert.Equal("1024", Ui.Find<TextBox>(page, "Ширина в пикселях").Text);
                Assert.Equal("768", Ui.Find<TextBox>(page, "Высота в пикселях").Text);
                Type(page, "1366", "768");
                // 1366 × 768 is a preset whose Ratio is "-", so its item shows the size alone.
                Assert.Equal("1366 × 768", presets.Text);
                Type(page, "1000", "700");
                // A size that no preset has selects the custom entry, while the preview still
                // receives the typed size.
                Assert.Equal("Своё разрешение", presets.Text);
                Assert.Equal("1000 × 700", preview.AccessibleName);
                // A height of 199 is below the 200 minimum, so both actions turn off and the
                // preview gets width 0, which gives it the "not chosen" accessible name.
                Type(page, "1000", "199");
                Assert.Equal("Минимальное разрешение — 320 × 200.", Feedback(page));
                Assert.False(Ui.Find<ActionButton>(page.Actions, "Включить").Enabled);
                Assert.False(Ui.Find<ActionButton>(page.Actions, "Тест на 15 секунд").Enabled);
                Assert.Equal("Разрешение не выбрано", preview.AccessibleName);
            }
        }

        [Fact]
        public void EnableAsksAboutAnUnknownModeThenInstalls()
        {
            Ui.Reset();
            using (var form = Ui.Open())
            {
                var page = Open(form);
                var save = Ui.Find<ActionButton>(page.Actions, "Включить");
                Type(page, "1000", "700");
                // The "No" answer is set up before the click for the confirmation box; 1000x700 is
                // not in the helper's mode list, so declining must leave the watcher off.
                Ui.Answer("No");
                save.PerformClick();
                Ui.WaitFor(() => save.Enabled);
                Assert.Equal("off -", Engine.Run("status"));
                // 1280x720 is in the helper's mode list, so this click installs without a
                // question; afterwards the button reads "Сохранить" and is disabled.
                Type(page, "1280", "720");
                save.PerformClick();
                Ui.WaitFor(() => save.Text == "Сохранить");
                Assert.Equal("ready 1280x720", Engine.Run("status"));
                Assert.Equal("Сохранено. Режим включится при входе в игру.", Feedback(page));
                Assert.False(save.Enabled);
            }
        }

        [Fact]
        public void DisableUninstallsTheWatcher()
        {
            Ui.Reset("watcher\t1280x720 3");
            using (var form = Ui.Open())
            {
                var page = Open(form);
                var disable = Ui.Find<ActionButton>(page.Actions, "Отключить");
                disable.PerformClick();
                Ui.WaitFor(() => Feedback(page) == "Автопереключение отключено.");
                Assert.Equal("off -", Engine.Run("status"));
                Assert.False(disable.Enabled);
            }
        }

        [Fact]
        public void TrialSwitchesTheModeAndReturnsOnRequest()
        {
            Ui.Reset();
            using (var form = Ui.Open())
            {
                var page = Open(form);
                var test = Ui.Find<ActionButton>(page.Actions, "Тест на 15 секунд");
                Type(page, "1280", "720");
                test.PerformClick();
                // While the trial runs, the button becomes the early-return control, and the
                // helper's diagnostics report the switched mode.
                Ui.WaitFor(() => test.Text == "Вернуть сейчас" && test.Enabled);
                Assert.Contains("current\t1280 × 720, 60 Гц", Engine.Run("diagnostics"));
                Assert.StartsWith("Автовозврат через", Feedback(page));
                // The second click ends the trial before 15 s, and diagnostics must show the
                // helper's default 1920 × 1080 again.
                test.PerformClick();
                Ui.WaitFor(() => Feedback(page) == "Тест завершён. Исходный режим восстановлен.");
                Assert.Contains("current\t1920 × 1080, 60 Гц", Engine.Run("diagnostics"));
                Assert.Equal("Тест на 15 секунд", test.Text);
            }
        }
    }
}
