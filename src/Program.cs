/*
 * Starts the window only when the process already has administrator rights. Otherwise it asks
 * Windows to relaunch the same executable elevated, and this instance exits.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;

namespace BELDERIA
{
	// Sole entry point: administrator rights are required.
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			// A non-elevated instance never opens a window. It either hands off to the elevated
			// copy or shows an error, and then returns.
			if (!IsRunAsAdmin())
			{
				RestartAsAdmin();
				return;
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}

		// Checks whether the process runs with administrator rights.
		private static bool IsRunAsAdmin()
		{
			using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
			{
				WindowsPrincipal principal = new WindowsPrincipal(identity);
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}

		// Relaunches the program with administrator rights (UAC prompt).
		private static void RestartAsAdmin()
		{
			// The "runas" verb works only through the shell, which is why UseShellExecute is true.
			// This is what brings up the elevation prompt.
			ProcessStartInfo info = new ProcessStartInfo
			{
				UseShellExecute = true,
				WorkingDirectory = Environment.CurrentDirectory,
				FileName = Application.ExecutablePath,
				Verb = "runas"
			};
			// If elevation is refused or the launch fails, Process.Start throws. The error box is
			// shown and no instance keeps running.
			try
			{
				Process.Start(info);
			}
			catch
			{
				MessageBox.Show("Для работы программы требуются права администратора.",
					"Ошибка доступа", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
