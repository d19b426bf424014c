/*
 * Starts the application. Given two command-line paths, it calls Program.Run and returns without a
 * window. Otherwise it refuses a second running instance unless the first argument equals a
 * specific switch, then shows MainForm4. After that window closes, it kills its own process if no
 * other process with the same name remains.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using App.Strings;
using Shell;

namespace Records
{
	/// <summary>
	/// 程式初始化
	/// </summary>
	static class Program2
	{
		/// <summary>
		/// 程式的主要進入點
		/// </summary>
		[STAThread]
		static void Main()
		{
			string[] args = Environment.GetCommandLineArgs();
			// Two file paths: the console comparison of two workbooks, without the window.
			if (args.Length == 3)
			{
				Program.Run(new string[] { args[1], args[2] });
				return;
			}
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			if (args.Length <= 1 || args[1] != StringTable.LookupString27())
			{
				if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
				{
					NoticeForm fmdMessage = new NoticeForm();
					fmdMessage.Message = StringTable.LookupString2490();
					fmdMessage.Title = StringTable.LookupString23();
					fmdMessage.ShowDialog();
					Process.GetCurrentProcess().Kill();
					return;
				}
			}
			Application.Run(new MainForm4());
			if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length == 1)
			{
				Process.GetCurrentProcess().Kill();
			}
		}
	}
}
