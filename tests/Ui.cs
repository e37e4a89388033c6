// Drives the program's window on the test's thread: opens MainForm as Program.Main does, pumps its
// messages until a condition holds, finds controls, answers modal dialogs, and resets the helper
// stand-in's state file beside the test assembly.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace BELDERIA.Tests
{
    static class Ui
    {
        internal static readonly string State = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "engine",
            Environment.Is64BitOperatingSystem ? "x64" : "x86", "state.txt");

        // Starts the stand-in from its defaults, with the given "key<TAB>value" lines on top.
        internal static void Reset(params string[] lines)
        {
            File.Delete(State);
            if (lines.Length > 0) File.WriteAllLines(State, lines);
        }

        internal static MainForm Open()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var form = new MainForm();
            form.Show();
            // The resolution page reads the switcher state first, with "…" in its footer until then.
            WaitFor(() => !Find<Label>(Find<ResolutionPage>(form).Actions).Text.EndsWith("…", StringComparison.Ordinal));
            return form;
        }

        internal static void WaitFor(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > 30) throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // The first control of that type below root whose text or accessible name is text.
        internal static T Find<T>(Control root, string text = null) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                if (child is T found && (text == null || child.Text == text || child.AccessibleName == text)) return found;
                var inner = Find<T>(child, text);
                if (inner != null) return inner;
            }
            return null;
        }

        // Once a dialog other than the main window opens, types name into its text box if given and
        // clicks its button with that text.
        internal static void Answer(string button, string name = null)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => !(form is MainForm) && form.Visible);
                if (dialog == null) return;
                timer.Dispose();
                if (name != null) Find<TextBox>(dialog).Text = name;
                Find<Button>(dialog, button).PerformClick();
            };
            timer.Start();
        }
    }
}
