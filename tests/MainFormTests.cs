/*
 * Checks that the window starts on the servers page and that tabs swap pages together with their
 * footers, and that Close leaves the window open while Writing is set. It also checks how
 * Engine.Run reports helper failures and passes quoted arguments.
 */
using System;
using System.IO;
using Xunit;

namespace BELDERIA.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void StartsOnServersAndTabsSwitchPagesAndFooters()
        {
            Ui.Reset();
            using (var form = Ui.Open())
            {
                var servers = Ui.Find<ServerPage>(form);
                var display = Ui.Find<ResolutionPage>(form);
                Assert.True(servers.Visible && servers.Actions.Visible);
                Assert.False(display.Visible || display.Actions.Visible);
                Ui.Find<ActionButton>(form, "Разрешение").PerformClick();
                Assert.True(display.Visible && display.Actions.Visible);
                Assert.False(servers.Visible || servers.Actions.Visible);
                int width = display.Width;
                // Shrinking the form to its minimum width must narrow the shown page, so pages
                // follow the form's width.
                form.Width = form.MinimumSize.Width;
                Assert.True(display.Width < width);
                form.Writing = true;
                form.Close();
                Assert.True(form.Visible);
                form.Writing = false;
            }
        }

        [Fact]
        public void HelperErrorsSayWhereItBelongsOrWhatItWrote()
        {
            // A helper exit with code 1 surfaces as InvalidOperationException carrying the line
            // the helper wrote to stderr.
            var error = Assert.Throws<InvalidOperationException>(() => Engine.Run("bogus"));
            Assert.Equal("Неизвестная команда: bogus", error.Message);
            string folder = Path.GetDirectoryName(Path.GetDirectoryName(Ui.State));
            Directory.Move(folder, folder + ".away");
            try
            {
                var missing = Assert.Throws<FileNotFoundException>(() => Engine.Run("status"));
                Assert.Equal("Распакуйте BELDERIA.exe вместе с папкой engine.", missing.Message);
                Assert.StartsWith(folder, missing.FileName);
            }
            finally { Directory.Move(folder + ".away", folder); }
        }

        [Fact]
        public void QuotedValuesReachTheHelperWhole()
        {
            // Backslashes right before a quote are doubled and the quote is escaped, so a\"b
            // becomes "a\\\"b"; a trailing backslash is doubled before the closing quote, so
            // C:\dir\ becomes "C:\dir\\", while inner backslashes stay single.
            Assert.Equal("\"a\\\\\\\"b\"", Engine.QuoteArgument("a\\\"b"));
            Assert.Equal("\"C:\\dir\\\\\"", Engine.QuoteArgument("C:\\dir\\"));
            Ui.Reset();
            Engine.Run("save-profile " + Engine.QuoteArgument("my \"quoted\" \\ name\\") + " " + Engine.QuoteArgument("Москва"));
            // The profiles command prints the saved name and pools joined by a tab, so this round
            // trip shows the quotes, spaces and trailing backslash arrived unchanged.
            Assert.Equal("my \"quoted\" \\ name\\\tМосква", Engine.Run("profiles"));
        }
    }
}
