/*
 * Runs one setup step chosen by the command line and reports the outcome through the process exit
 * code. The first argument must match one of three product names, the second picks install or
 * uninstall, and the third names the kind of step. The remaining arguments feed that step's helper
 * in FileInstaller, InstallerUtils, AssemblyInstaller, WizardInstaller or RegistryUtils. All
 * comparisons are case-insensitive, since both sides are upper-cased. Failures that the code marks
 * as setup errors end with a message box and exit code 1; everything else returns 0.
 */
using System;
using System.Diagnostics;
namespace ObroVik.ToolbarControls {
	#region EntryPoint
	class EntryPoint {
		#region Methods
		[STAThread]
		internal static int Main(string[] args)
		{
			// Set only just before throwing for a failed GAC registration, a failed version check
			// or a failed component registration; the catch block uses it to tell those cases from
			// every other exception.
			bool isErrors = false;
		    try {
				// With no arguments nothing runs and the process reports success.
				if (args.Length == 0) return 0;

				// These traces use System.Diagnostics.Debug, so they produce output only in builds
				// where DEBUG is defined.
				Debug.WriteLine("Begin 2005 ", "Run Action");
				for (int i = 0; i < args.Length; i++) {
					Debug.Write("[" + i.ToString() + "]: " + args[i] , "parameter");
				}
				// Arguments that name none of these products fall through to the Complete trace
				// and return 0 without doing anything.
				if (args[0].ToUpper() == Consts.productANY.ToUpper() ||
					args[0].ToUpper() == Consts.productOBDELIXOlFormsManager.ToUpper() ||
					args[0].ToUpper() == Consts.productOBDELIXXlFormsManager.ToUpper()) {
					// Each following if tests args[2] on its own, so the branches are not an
					// else-chain; the step's own arguments start at args[3], and their count
					// varies by branch from one (DeleteFile) to three.
					if (args[1].ToUpper() == Consts.operationInstall.ToUpper()) {
						if (args[2].ToUpper() == Consts.typeObjectRemoveRegKeys.ToUpper()) {
							RegistryUtils.CheckBeforeInstall();
						}
						// args[4] is the version and args[5] the assembly handed to
						// AssemblyRegistration; a false result becomes an exception carrying
						// Consts.ExceptionWrongRegCode as its message.
						if (args[2].ToUpper() == Consts.typeObjectGAC.ToUpper()) {
							string theindex = args[3];
							string theversion  = args[4];
							string theassembly = args[5];
							if (!InstallerUtils.AssemblyRegistration(theassembly, theversion)) {
								isErrors = true;
								throw new Exception(Consts.ExceptionWrongRegCode);
							}
						}
						if (args[2].ToUpper() == Consts.typeObjectCheckADXMSOVersion.ToUpper()) {
							string theindex = args[3];
							string error = "";
							// CheckObroVikMSOCompatibleVersion fills error with the text that the
							// catch block shows in its message box when the check fails.
							if (!InstallerUtils.CheckObroVikMSOCompatibleVersion(theindex, out error)) {
								isErrors = true;
								throw new Exception(error);
							}
						}
						if (args[2].ToUpper() == Consts.typeObjectDeleteFile.ToUpper()) {
							string thefile = args[3];
							FileInstaller.DeleteFile(thefile);
						}
						if (args[2].ToUpper() == Consts.typeObjectExtractFile.ToUpper()) {
							// args[0] is passed on with its casing as typed, not the Consts value
							// it matched.
							string theproduct = args[0];
							string theindex = args[3];
							string theresourcename = args[4];
							FileInstaller.ExtractFile(theproduct, theindex, theresourcename);
						}
						if (args[2].ToUpper() == Consts.typeObjectExtractCryptFile.ToUpper()) {
							string theproduct = args[0];
							string theindex = args[3];
							string theresourcename = args[4];
							string thekeyfile = args[5];
							FileInstaller.ExtractCryptFile(theproduct, theindex, theresourcename, thekeyfile);
						}
						if (args[2].ToUpper() == Consts.typeObjectUncryptFiles.ToUpper()) {
							string thekeyfile = args[3];
							string thesourceDir = args[4];
							string thedestDir = args[5];
							FileInstaller.UncryptFiles(thekeyfile, thesourceDir, thedestDir);
						}
						if (args[2].ToUpper() == Consts.typeObjectWizards.ToUpper()) {
							string theindex = args[3];
							string theresourcename = args[4];
							Debug.WriteLine("Before ", "WizardInstaller.CreateWizards(index, wizarduifile)");
							WizardInstaller.CreateWizards(theindex, theresourcename);
						}
						if (args[2].ToUpper() == Consts.typeObjectRegisterComponent.ToUpper()) {
							string theindex = args[3];
							string thefile = args[4];
							string registercode = args[5];
							// Each flag is set when its token, trailing semicolon included, occurs
							// anywhere in the upper-cased args[5]; for example "gac;TypeLib;"
							// gives isGAC and isTypeLib true and the other five false, and token
							// order does not matter.
							bool isGAC = registercode.ToUpper().IndexOf("GAC;") >= 0 ? true : false;
							bool isCOM = registercode.ToUpper().IndexOf("COM;") >= 0 ? true : false;
							bool isMscoree = registercode.ToUpper().IndexOf("MSCOREE;") >= 0 ? true : false;
							bool isTypeLib = registercode.ToUpper().IndexOf("TYPELIB;") >= 0 ? true : false;
							bool isCodeBase = registercode.ToUpper().IndexOf("CODEBASE;") >= 0 ? true : false;
							// The flag text OBDELIX; sets isADXMSO.
							bool isADXMSO = registercode.ToUpper().IndexOf("OBDELIX;") >= 0 ? true : false;
							bool isOBDELIXInstallDir = registercode.ToUpper().IndexOf("ADXINSTALLDIR;") >= 0 ? true : false;

							string error = "";
							if (!AssemblyInstaller.RegisterComponent(theindex, thefile, isGAC, isCOM, isMscoree, isTypeLib, isCodeBase, isADXMSO, isOBDELIXInstallDir, out error)) {
								isErrors = true;
								throw new Exception(error);
							}
						}
						// The outcome of RegisterAssembly is not checked here; only an exception
						// from it stops the run, and that exception ends with exit code 0.
						if (args[2].ToUpper() == Consts.typeObjectRegisterAssembly.ToUpper()) {
							string theindex = args[3];
							string thefile = args[4];
							AssemblyInstaller.RegisterAssembly(theindex, thefile);
						}
						// This branch uses the same flags as RegisterComponent, and as there a
						// failed registration aborts the setup with exit code 1.
						if (args[2].ToUpper() == Consts.typeObjectRegister.ToUpper()) {
							string theindex = args[3];
							string thefile = args[4];
							string registercode = args[5];
							bool isGAC = registercode.ToUpper().IndexOf("GAC;") >= 0 ? true : false;
							bool isCOM = registercode.ToUpper().IndexOf("COM;") >= 0 ? true : false;
							bool isMscoree = registercode.ToUpper().IndexOf("MSCOREE;") >= 0 ? true : false;
							bool isTypeLib = registercode.ToUpper().IndexOf("TYPELIB;") >= 0 ? true : false;
							bool isCodeBase = registercode.ToUpper().IndexOf("CODEBASE;") >= 0 ? true : false;
							bool isADXMSO = registercode.ToUpper().IndexOf("OBDELIX;") >= 0 ? true : false;
							bool isOBDELIXInstallDir = registercode.ToUpper().IndexOf("ADXINSTALLDIR;") >= 0 ? true : false;

							string error = "";
							if (!AssemblyInstaller.RegisterComponent(theindex, thefile, isGAC, isCOM, isMscoree, isTypeLib, isCodeBase, isADXMSO, isOBDELIXInstallDir, out error)) {
								isErrors = true;
								throw new Exception(error);
							}
						}
						if (args[2].ToUpper() == Consts.typeObjectADXMSOCommand.ToUpper()) {
							string theproduct = args[0];
							string theindex = args[3];
							InstallerUtils.AddADXMSOCommand(theproduct, theindex);
						}
						if (args[2].ToUpper() == Consts.typeObjectRegisterPackage.ToUpper()) {
							string theindex = args[3];
							string thefile = args[4];
							string guid = args[5];
							InstallerUtils.RegisrtyPackage(theindex, guid, thefile);
						}
						if (args[2].ToUpper() == Consts.typeObjectAssemblyFolder.ToUpper()) {
							string theindex = args[3];
							string theassemblyname = args[4];
							string assemblyfolder = args[5];
							InstallerUtils.RegistryAssemblyFolder(theindex, theassemblyname, assemblyfolder);
						}
						if (args[2].ToUpper() == Consts.typeObjectToolBox.ToUpper()) {
							string theindex = args[3];
							string toolboxtabname = args[4];
							string assemblyfolder = args[5];
							InstallerUtils.InstallToolBox(theindex, toolboxtabname, assemblyfolder);
						}
					}
					// No uninstall branch sets isErrors, so any failure during uninstall is handed
					// to DoError and the process still exits with 0.
					if (args[1].ToUpper() == Consts.operationUnInstall.ToUpper()) {
						if (args[2].ToUpper() == Consts.typeObjectRemoveRegKeys.ToUpper()) {
							RegistryUtils.CheckBeforeUninstall();
						}
						// Here the assembly file is read from args[4], whereas the install GAC
						// branch reads it from args[5].
						if (args[2].ToUpper() == Consts.typeObjectGAC.ToUpper()) {
							string theindex = args[3];
							string thefile = args[4];
							InstallerUtils.AssemblyUninstall(thefile);
						}
						if (args[2].ToUpper() == Consts.typeObjectDeleteFile.ToUpper()) {
							string thefile = args[3];
							FileInstaller.DeleteFile(thefile);
						}
						if (args[2].ToUpper() == Consts.typeObjectDeleteDir.ToUpper()) {
							string thedir = args[3];
							FileInstaller.DeleteDirWithFiles(thedir);
						}
						if (args[2].ToUpper() == Consts.typeObjectWizards.ToUpper()) {
							string theindex = args[3];
							WizardInstaller.DeleteWizards(theindex);
						}
						// Component uninstall takes only an index and a file; no registration code
						// is read, unlike the install side.
						if (args[2].ToUpper() == Consts.typeObjectUnRegisterComponent.ToUpper()) {
							string theindex = args[3];
							string thefile = args[4];
							AssemblyInstaller.UnRegisterComponent(theindex, thefile);
						}
						if (args[2].ToUpper() == Consts.typeObjectUnRegisterAssembly.ToUpper()) {
							string theindex = args[3];
							string thefile = args[4];
							AssemblyInstaller.UnRegisterAssembly(theindex, thefile);
						}
						if (args[2].ToUpper() == Consts.typeObjectADXMSOCommand.ToUpper()) {
							string theproduct = args[0];
							string theindex = args[3];
							InstallerUtils.DeleteADXMSOCommand(theproduct, theindex);
						}
						if (args[2].ToUpper() == Consts.typeObjectRegisterPackage.ToUpper()) {
							string theindex = args[3];
							string thefile = args[4];
							string guid = args[5];
							InstallerUtils.UnRegisrtyPackage(theindex, guid, thefile);
						}
						if (args[2].ToUpper() == Consts.typeObjectAssemblyFolder.ToUpper()) {
							string theindex = args[3];
							string theassemblyname = args[4];
							string assemblyfolder = args[5];
							InstallerUtils.UnRegistryAssemblyFolder(theindex, theassemblyname, assemblyfolder);
						}
						if (args[2].ToUpper() == Consts.typeObjectToolBox.ToUpper()) {
							string theindex = args[3];
							string toolboxtabname = args[4];
							string assemblyfolder = args[5];
							InstallerUtils.UnInstallToolBox(theindex, toolboxtabname, assemblyfolder);
						}
					}
				}
				Debug.WriteLine("Complete", "Run Action");
			}
			catch(Exception exc) {
                // An exception thrown after isErrors was set shows its message in a hand-icon
                // message box titled Consts.productFullName and gives exit code 1.
                if (isErrors) {
                    System.Windows.Forms.MessageBox.Show(exc.Message, Consts.productFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return 1;
                }
                // Any other exception goes to OBDELIXExceptionManager.DoError and still returns 0.
                // That includes exceptions raised inside the helpers and those caused by an
                // argument index beyond the supplied count.
                OBDELIXExceptionManager.DoError(exc, null, "Toolbar Controls Installer");
				return 0;
			}
			return 0;
		}

		#endregion Methods
	}
	#endregion EntryPoint
}
