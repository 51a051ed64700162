using System;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// Finds the main window of a process: its first visible top-level window without an owner.
	/// </summary>
	internal class MainWindowFinder
	{
		private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

		[DllImport("user32.dll")]
		private static extern bool IsWindowVisible(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern IntPtr GetWindow(IntPtr hWnd, int command);

		private const int GW_OWNER = 4;

		private int processId;
		private IntPtr found = IntPtr.Zero;

		private MainWindowFinder(int processId)
		{
			this.processId = processId;
		}

		public static IntPtr Find(int processId)
		{
			MainWindowFinder finder = new MainWindowFinder(processId);
			EnumWindows(new EnumWindowsProc(finder.Check), IntPtr.Zero);
			return finder.found;
		}

		private bool Check(IntPtr hWnd, IntPtr lParam)
		{
			int windowProcessId;
			GetWindowThreadProcessId(hWnd, out windowProcessId);
			if (windowProcessId == processId && IsWindowVisible(hWnd) && GetWindow(hWnd, GW_OWNER) == IntPtr.Zero)
			{
				found = hWnd;
				return false;
			}
			return true;
		}
	}
}
