/*
 * Starts the Windows Forms app after refusing to run beside another process of the same name, then
 * runs MainForm. Exceptions from the UI thread, from other threads or escaping Application.Run all
 * go to one handler, which logs once, shows a crash dialog and sets the exit code that Main
 * finally returns. Shutdown is a separate path that saves settings and exits at once.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PoliteMangadexDL.Forms;

namespace PoliteMangadexDL
{
	internal static class Program
	{
		/// <summary>
		/// Passed to Environment.Exit at the end of Main; it stays 0 unless the crash handler sets
		/// it to 5.
		/// </summary>
		private static int _exitCode;
		/// <summary>
		/// Set by the first crash report, so later exceptions, including ones raised while the
		/// crash dialog is open, return at once instead of opening more dialogs.
		/// </summary>
		private static bool _caught;

		private const int SW_SHOWNORMAL = 1;

		// Windows API for existing instance detection
		[DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		/// <summary>
		///    The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			if (!SingleInstance())
				return;

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// Wine renders UI larger than native Windows (font metric gaps in Wine's GDI).
			// PerMonitor DPI awareness causes double-scaling. Switch to DPI-unaware on Wine
			// so the default 96 DPI is used without extra scaling.
			if (EnvironmentHelper.IsWine())
				Application.SetHighDpiMode(HighDpiMode.DpiUnaware);

			// Both hooks are needed: ThreadException catches UI-thread exceptions from the message
			// loop, and UnhandledException catches those from other threads.
			AppDomain.CurrentDomain.UnhandledException += mainExceptionHandler;
			Application.ThreadException += Application_ThreadException;

			if (!VersionInfo.CanWriteToAppPath())
			{
				MessageBox.Show($@"You are running out of
    {VersionInfo.GetAppPath()}
which is not writeable. libCurl will crash mysteriously.
This usually happens when you come from verison 6.x without
uninstalling that first. Just uninstall PMDL then reinstall
the new version, and it should install at a place libCurl
will be happy with. You won't lose your database or settings.
Sorry for the hassle!
", @"PMDL Needs Uninstall and Re-install");

				// Exits before Global.Init, so nothing is loaded or saved and the process returns
				// 99.
				Environment.Exit(99);
			}

			Global.Init();

			try
			{
				Application.Run(new MainForm());
			}
			catch (Exception ex)
			{
				_exceptionHandler(ex);
			}

			Environment.Exit(_exitCode);
		}

		/// <summary>
		/// Marks the app as closing first, saves settings only when a database is open, then ends
		/// the process without returning to the caller.
		/// </summary>
		public static void Shutdown(int exitcode)
		{
			Global.closing = true;

			if (Global.db != null)
				Global.settings?.Save(Global.db);

			// OK, this is it!

			Environment.Exit(exitcode);
		}

		private static void Application_ThreadException(object sender,
		                                                ThreadExceptionEventArgs e)
		{
			_exceptionHandler(e.Exception);
		}

		private static void mainExceptionHandler(object sender,
		                                         UnhandledExceptionEventArgs exargs)
		{
			_exceptionHandler((Exception) exargs.ExceptionObject);
		}

		private static void _exceptionHandler(Exception ex)
		{
			if (_caught)
				return;

			_caught = true;

			ExceptionLogger.Append(ex);

			string logText = Log.log.CopyToClipboard(false);

			// The dialog runs on its own STA thread, as WinForms forms require. Join blocks until
			// the user closes it, so the exit code is set and Application.Exit runs only after the
			// dialog is gone.
			Thread t = new(() =>
			{
				CrashForm cf = new CrashForm("PMDL Version: " + VersionInfo.GetVersionString("PMDL", true), logText);

				cf.Append("Last URL: " + Global.lastUrl);
				cf.Append("ProgBar: " + (MainForm.ProgBar == null ? "None" : MainForm.ProgBar.CustomText));
				cf.Append("Exception Info:\r\n" + ex.Message);

				if (ex.StackTrace != null)
					cf.Append(ex.StackTrace);

				// Include inner exception
				if (ex.InnerException != null)
				{
					cf.Append("Inner Exception:\r\n" + ex.InnerException.Message);

					if (ex.InnerException.StackTrace != null)
						cf.Append(ex.InnerException.StackTrace);
				}

				cf.BringToFront();
				cf.ShowDialog();
			});
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
			t.Join();

			// How host should exit
			_exitCode = 5;
			// Ending the message loop lets Main continue to Environment.Exit, which returns 5.
			Application.Exit();
		}

		/// <summary>
		/// Matches only on process name, compared ordinally, so any other process with the same
		/// name counts. The first match found is restored and brought to the front, and false tells
		/// Main to quit.
		/// </summary>
		private static bool SingleInstance()
		{
			Process currentProcess = Process.GetCurrentProcess();

			Process? existingProcess = Process.GetProcesses()
			                                  .Where(process =>
			                                  {
				                                  // One that exits during the scan throws (Mono) and is no running instance.
				                                  try { return process.Id != currentProcess.Id &&
			                                                    process.ProcessName.Equals(currentProcess.ProcessName,
				                                                    StringComparison.Ordinal); }
				                                  catch (InvalidOperationException) { return false; }
			                                  }).FirstOrDefault();

			if (existingProcess != null)
			{
				ShowWindow(existingProcess.MainWindowHandle, SW_SHOWNORMAL);
				SetForegroundWindow(existingProcess.MainWindowHandle);

				return false;
			}

			return true;
		}
	}
}
