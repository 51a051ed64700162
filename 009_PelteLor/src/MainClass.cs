using System;

namespace PelteLor
{
	/// <summary>
	/// The setup program: setup runs it after copying the files and before removing them, with
	/// the install folder and the Visual Studio 8.0 and 9.0 choices ("1" when chosen), as it
	/// passes them to the wizard's installer action.
	/// </summary>
	internal class MainClass
	{
		[STAThread]
		internal static int Main(string[] args)
		{
			if (args.Length < 4 || !(InstallWorkflow.CompareOBDELIXStrings(args[0], "install") || InstallWorkflow.CompareOBDELIXStrings(args[0], "uninstall")))
			{
				Console.Error.WriteLine("usage: PelteLor.exe install|uninstall <install folder> <VS 8.0: 1|0> <VS 9.0: 1|0>");
				return 2;
			}
			try
			{
				if (InstallWorkflow.CompareOBDELIXStrings(args[0], "install"))
					InstallWorkflow.AfterInstall(args[1], args[2], args[3]);
				else
					InstallWorkflow.BeforeUninstall(args[1], args[2], args[3]);
				return 0;
			}
			catch (Exception e)
			{
				// as setup does when a custom action fails: the step is reported and not done
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}
	}
}
