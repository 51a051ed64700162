/*
 * Installs and removes Visual Studio wizard files, template-group entries and COM/GAC registration
 * for a set of assemblies during a setup run. The Installer lifecycle drives it. After install, it
 * checks activation through a COM helper, creates a product marker key, writes wizard files for
 * each chosen Visual Studio version from text the helper supplies, and then registers the
 * assemblies. Before uninstall or rollback, it waits until no Visual Studio automation object is
 * running, then unregisters assemblies and deletes files. After uninstall or rollback, it removes
 * the wizard files for every detected version and deletes the marker key. Every path is built from
 * the "Installation" context parameter, and a null OBDELIXRegistry.CurrentKey is treated as a
 * missing key.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Globalization;
using System.Resources;
using System.Reflection;

namespace ObroVik.VSTO.Wizard
{
	/// <summary><para>Represents the installer class for the VSTO wizard.</para></summary>
	[RunInstaller(true)]
	[Guid("C6F22A52-B77A-4a92-B8C4-E9EBB9D5D666")]
	[ComVisible(false)]
	[ToolboxItem(false)]
	public class OBDELIXWizardInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Relative path, under the install folder, of the wizard UI satellite assembly for one
		/// locale folder.
		/// </summary>
		private const string resSubDir = @"Bin\Package\VS2005\1033\ObroVik.VSTOWizardUI.dll";

		/// <summary>
		/// With PreserveSig set to false, a failing HRESULT from oleaut32 is raised as an
		/// exception, so AssemblyRegistration's caller sees type-library registration errors as
		/// exceptions.
		/// </summary>
		[DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
		private static extern void RegisterTypeLib(ITypeLib ptlib, [MarshalAs(UnmanagedType.LPWStr)] string szFullPath, [MarshalAs(UnmanagedType.LPWStr)] string szHelpDir);

		 /// <summary>
		 ///  Required designer variable.
		 /// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Culture for wizard text; it starts as the invariant culture.
		/// </summary>
		private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
		/// <summary><para>The OBDELIXWizardInstaller constructor</para></summary>
		public OBDELIXWizardInstaller()
		{
			 // This call is required by the Designer.
			InitializeComponent();
			// Hooks every lifecycle event to a handler. BeforeInstall and Committed do nothing,
			// and BeforeRollback reuses the BeforeUninstall logic, so a rollback also prompts the
			// user to close Visual Studio.
			BeforeInstall += new InstallEventHandler(Installer_BeforeInstall);
			AfterInstall += new InstallEventHandler(Installer_AfterInstall);
			Committed += new InstallEventHandler(Installer_Committed);
			BeforeUninstall += new InstallEventHandler(Installer_BeforeUninstall);
			AfterUninstall += new InstallEventHandler(Installer_AfterUninstall);
			BeforeRollback += new InstallEventHandler(Installer_BeforeRollback);
			AfterRollback += new InstallEventHandler(Installer_AfterRollback);
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#region OBDELIX Utilities

		/// <summary>
		/// Runs after the base uninstall. It removes the wizard files first and then the marker key
		/// that Installer_AfterInstall created.
		/// </summary>
		private void Installer_AfterUninstall(object sender, InstallEventArgs e)
		{
			// Uses GetInstalledVSVersions, so it cleans every detected Visual Studio version,
			// including 7.x, not just the versions chosen at install.
			Uninstall();
			// Opens the parent key writable so the product subtree under it can be deleted; when
			// the key is absent there is nothing to remove.
			using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\ObroVik\\InstalledProducts\\", true))
				if (reg.CurrentKey != null)
				{
					// A failed delete, for example when the subtree is already gone, is ignored so
					// that uninstall can finish.
					try
					{
						reg.CurrentKey.DeleteSubKeyTree("ObroVik 2009 for VSTO");
					}
					catch
					{
					}
				}
		}
		/// <summary>
		/// Has no commit-time work; all setup happens in Installer_AfterInstall.
		/// </summary>
		private void Installer_Committed(object sender, InstallEventArgs e)
		{
		}
		/// <summary>
		/// Undoes a partial install with the same file and marker-key cleanup as
		/// Installer_AfterUninstall.
		/// </summary>
		private void Installer_AfterRollback(object sender, InstallEventArgs e)
		{
			Uninstall();
			// Deletes the same marker subtree that Installer_AfterInstall creates, ignoring any
			// failure.
			using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\ObroVik\\InstalledProducts\\", true))
				if (reg.CurrentKey != null)
				{
					try
					{
						reg.CurrentKey.DeleteSubKeyTree("ObroVik 2009 for VSTO");
					}
					catch
					{
					}
				}
		}
		/// <summary>
		/// Has no pre-install work; checks and registration run in Installer_AfterInstall.
		/// </summary>
		private void Installer_BeforeInstall(object sender, InstallEventArgs e)
		{
		}

		/// <summary>
		/// Lets the user choose whether a registration error is fatal. Yes returns and the caller
		/// goes on to the next step, while No throws, which fails the install.
		/// </summary>
		private void DoErrorQuestion(string message, string source)
		{
			// The prompt text is the error message followed by " Click 'Yes' to continue.", and
			// the error source is used as the title.
			if (DialogResult.No == MessageBox.Show(message + " Click 'Yes' to continue.", source, MessageBoxButtons.YesNo, MessageBoxIcon.Error))
				throw new System.Exception(message);
		}

		/// <summary>
		/// Also runs for rollback. It blocks until Visual Studio is closed or the user cancels,
		/// then unregisters assemblies in a fixed order and deletes leftover files.
		/// </summary>
		private void Installer_BeforeUninstall(object sender, InstallEventArgs e)
		{
			// The "Installation" parameter must be supplied by the setup; every path here is built
			// from it.
			string strInstallFolder = Context.Parameters["Installation"];
			string strBinFolder = Path.Combine(strInstallFolder, "Bin");

			// Set to false whenever a running instance is found, which keeps the do/while loop
			// retrying.
			bool bCanUninstall;
			object objTemp;
			// Each pass probes the automation ProgIDs for versions 7.1, 8.0 and 9.0 in turn and
			// stops at the first one found.
			do
			{
				bCanUninstall = true;
				objTemp = null;
				try
				{
					// GetActiveObject throws when no instance with that ProgID is registered as
					// running, so each empty catch means "not running".
					objTemp = System.Runtime.InteropServices.Marshal.GetActiveObject("VisualStudio.DTE.7.1");
				}
				catch
				{
				}
				// Probes the next version only when the earlier ones found nothing.
				if (objTemp == null)
					try
					{
						objTemp = System.Runtime.InteropServices.Marshal.GetActiveObject("VisualStudio.DTE.8.0");
					}
					catch
					{
					}
				if (objTemp == null)
					try
					{
						objTemp = System.Runtime.InteropServices.Marshal.GetActiveObject("VisualStudio.DTE.9.0");
					}
					catch
					{
					}
				// A running instance is released right away, since only its presence matters.
				// Retry loops back to probe again, and Cancel throws, which aborts the uninstall.
				if (objTemp != null)
				{
					bCanUninstall = false;
					System.Runtime.InteropServices.Marshal.ReleaseComObject(objTemp);
					if (DialogResult.Cancel == MessageBox.Show("You have Visual Studio .NET running at the moment. Please close the application.", "ObroVik .NET for VSTO", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning))
						throw new System.ApplicationException("The uninstallation process has been canceled.");
				}
			} while (!bCanUninstall);

			// Each unregistration step below has its own try. A failure is shown to the user and
			// the next step still runs, so one bad component never stops the rest.
			System.Exception ex;
			try
			{
				// The design-time assembly is unregistered before the core assembly it sits
				// beside.
				OBDELIXUninstaller.AssemblyUninstall(Path.Combine(strBinFolder, "ObroVik.VSTO.Design.dll"));
			}
			catch (System.Exception ex2)
			{
				ex = ex2;
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			try
			{
				OBDELIXUninstaller.AssemblyUninstall(Path.Combine(strBinFolder, "ObroVik.VSTO.dll"));
			}
			catch (System.Exception ex3)
			{
				ex = ex3;
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// The wizard assemblies live under Bin\Package\VS2005, not directly in Bin.
			try
			{
				OBDELIXUninstaller.WizardUninstall(Path.Combine(strBinFolder, @"Package\VS2005\ObroVik.VSTOWizard.dll"));
			}
			catch (System.Exception ex4)
			{
				ex = ex4;
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			try
			{
				OBDELIXUninstaller.VSTO3WizardUninstall(Path.Combine(strBinFolder, @"Package\VS2005\ObroVik.VSTO3Wizard.dll"));
			}
			catch (System.Exception ex5)
			{
				ex = ex5;
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// Removes the core assembly file itself only when the Bin folder still exists.
			if (Directory.Exists(strBinFolder))
				DeleteFile(Path.Combine(strBinFolder, "ObroVik.VSTO.dll"));
			// The Help2 folder is a sibling of Bin, reached with "..". Its registration log file
			// is removed if present.
			if (Directory.Exists(Path.Combine(strBinFolder, @"..\Doc\Help2")))
				DeleteFile(Path.Combine(strBinFolder, @"..\Doc\Help2\H2Reg_Log.txt"));
		}
		/// <summary>
		/// Treats rollback like uninstall by running the same Visual Studio check and
		/// unregistration.
		/// </summary>
		private void Installer_BeforeRollback(object sender, InstallEventArgs e)
		{
			Installer_BeforeUninstall(sender, e);
		}
		/// <summary>
		/// Checks activation, creates the marker key, writes wizard files for Visual Studio 8.0
		/// and/or 9.0 as chosen in setup, and then registers assemblies. A failed activation check
		/// aborts before any file is written.
		/// </summary>
		private void Installer_AfterInstall(object sender, InstallEventArgs e)
		{
			// The same "Installation" parameter feeds Bin, the zip template source folders and the
			// %INSTALLPATH% replacement.
			string strInstallFolder = Context.Parameters["Installation"];
			string strBinFolder = Path.Combine(strInstallFolder, "Bin");
			object wizardInstaller = null;
			// CreateObject throws when the ProgID is not registered, so a missing utility
			// component fails the install here instead of yielding null.
			wizardInstaller = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTOUtils.WizardGenerator");
			// The helper is called by late binding. A result of 2 from IsRegistered means not
			// activated, which shows an error and throws to fail the install.
			if (Convert.ToInt32(wizardInstaller.GetType().InvokeMember("IsRegistered", BindingFlags.InvokeMethod, null, wizardInstaller, null)) == 2)
			{
				MessageBox.Show("ObroVik library is not activated!", "ObroVik .NET for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Error);
				throw new System.Exception("ObroVik library is not activated!");
			}
			// Only creates the product marker key; the uninstall and rollback handlers delete it.
			using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.CreateKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 2009 for VSTO\\"))
			{
			}

			// Builds a semicolon-separated list of the chosen versions. For example, with both
			// VStudio8.0 and VStudio9.0 set to "1", the list is "8.0;9.0"; with neither, it stays
			// empty and the loop is skipped.
			string strVSList = string.Empty;

			if (NativeMethods.CompareADXStrings(Context.Parameters["VStudio8.0"], "1"))
			{
				if (strVSList != string.Empty)
					strVSList = strVSList + ";";
				strVSList = strVSList + "8.0";
			}
			if (NativeMethods.CompareADXStrings(Context.Parameters["VStudio9.0"], "1"))
			{
				if (strVSList != string.Empty)
					strVSList = strVSList + ";";
				strVSList = strVSList + "9.0";
			}
			if (strVSList != string.Empty)
			{
				// Each entry is processed on its own. A version chosen in setup but missing from
				// the registry is skipped.
				string[] vsList = strVSList.Split(new char[] { ';' });
				for (int i = 0; i < vsList.Length; i++)
				{
					string regFolder = "";
					string vsVer = vsList[i];
					// Yields the Visual Studio InstallDir into regFolder, which is used later for
					// the project wizard files of version 9.0.
					if (!CheckInstalledVSVersion(vsVer, ref regFolder))
						continue;
					// Each path is empty when that language's project key or its ItemTemplatesDir
					// value is missing, and an empty path skips that language block.
					string strCSharpSharedItemDir = GetVCShartItemsTemplatesPath(vsVer);
					string strVBItemDir = GetVBItemsTemplatesPath(vsVer);
					string strChromeItemDir = GetChromeItemsTemplatesPath(vsVer);
					// Derives a second GUID from the package GUID by adding one to its last byte.
					// For example, a last byte of 0x3A becomes 0x3B and the other 15 bytes stay
					// the same.
					byte[] bGuidBin = GuidList.guidVSTOPackagePkg.ToByteArray();
					// In an unchecked context, a last byte of 0xFF wraps to 0x00.
					bGuidBin[15]++;
					Guid guid = new Guid(bGuidBin);

					// C# block: writes the .vsz launch files and the .vsdir listings into the C#
					// item templates folder.
					if (strCSharpSharedItemDir != string.Empty)
					{
						// Visual Studio 9.0 also needs zip item templates copied under a folder
						// named after its build number, and the project types listed below must
						// accept the OBDELIXItems template group.
						if (NativeMethods.CompareADXStrings(vsVer, "9.0"))
						{
							// Takes the first non-empty value name under the 9.0 BuildNumber key
							// as the folder name, so the unnamed default value is skipped. If the
							// names are "" and "X", vsRegBuild becomes "X".
							string vsRegBuild = string.Empty;
							using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0\\Setup\\VS\\BuildNumber", false))
								if (reg.CurrentKey != null)
								{
									string[] valueNames = reg.CurrentKey.GetValueNames();
									if (valueNames.Length > 0)
										for (int k = 0; k < valueNames.Length; k++)
											if (!string.IsNullOrEmpty(valueNames[k]))
											{
												vsRegBuild = valueNames[k];
												break;
											}
								}
							// Zip templates are copied only when a build name was found and Visual
							// Studio's InstallDir is known.
							if (!string.IsNullOrEmpty(vsRegBuild))
								using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0", false))
									if (reg.CurrentKey != null)
									{
										string vsInstallDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
										if (vsInstallDir != string.Empty)
										{
											string templateDir = Path.Combine(vsInstallDir, @"ItemTemplates\CSharp\ObroVik\" + vsRegBuild);
											// The directory is created when missing and then
											// checked again, so a failed create skips the copy
											// instead of throwing.
											if (!Directory.Exists(templateDir))
												Directory.CreateDirectory(templateDir);
											if (Directory.Exists(templateDir))
											{
												// The source zips come from Templates\CSharp under
												// the install folder.
												string sourceDir = Path.Combine(strInstallFolder, @"Templates\CSharp");
												if (Directory.Exists(sourceDir))
												{
													string[] templates = Directory.GetFiles(sourceDir, "*.zip");
													if (templates.Length > 0)
														for (int k = 0; k < templates.Length; k++)
															try
															{
																// Overwrites existing copies, so a reinstall
																// refreshes them. Each file that fails to copy is
																// skipped alone.
																File.Copy(templates[k], Path.Combine(templateDir, Path.GetFileName(templates[k])), true);
															}
															catch
															{
															}
												}
											}
										}
									}
							// Adds the OBDELIXItems group to three fixed 9.0 project-type keys.
							// Uninstall removes it from the same three keys.
							RegisterTemplateGroupId("{147FB6A7-F239-4523-AE65-B6A4E49B361F}");
							RegisterTemplateGroupId("{2A80E3CB-96C2-4EF3-B099-DB3316C95EB3}");
							RegisterTemplateGroupId("{6E5EA054-14B1-4b94-B572-EC515AE24E91}");
						}

						// GetItemData's first argument picks which piece of wizard text the helper
						// returns. Convert.ToString turns a null result into an empty string, and
						// an empty result skips that file.
						string strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 0, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strCSharpSharedItemDir, "ADXVSTOModuleWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 4, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strCSharpSharedItemDir, "ADXVSTOOlOptionsPageWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 5, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strCSharpSharedItemDir, "ADXVSTOOlItemsEventsWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 6, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strCSharpSharedItemDir, "ADXVSTOOlFoldersEventsWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 7, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strCSharpSharedItemDir, "ADXVSTOOlItemEventsWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 9, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strCSharpSharedItemDir, "OBDELIXClickOnceModuleWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 1, 0 }));
						if (strOutValue != string.Empty)
						{
							// %SAFE_EXT% becomes the language file extension ("cs" here, "vb" and
							// "pas" in the other blocks) before RenderFile fills %RESOURCES%.
							strOutValue = strOutValue.Replace("%SAFE_EXT%", "cs");
							// %RESOURCES% is replaced with the derived GUID in braces form, for
							// example "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}", upper-cased by
							// NativeMethods.ToUpperADXString.
							RenderFile(strOutValue, Path.Combine(strCSharpSharedItemDir, "CSharpADXVSTOItems.vsdir"), new string[] { "%RESOURCES%" },
																				new string[] { NativeMethods.ToUpperADXString(guid.ToString("B")) });
						}
						
						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 2, 0 }));
						if (strOutValue != string.Empty)
						{
							strOutValue = strOutValue.Replace("%SAFE_EXT%", "cs");
							// The subfolder path is created by RenderFile when it does not exist
							// yet.
							RenderFile(strOutValue, Path.Combine(strCSharpSharedItemDir, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"), 
								new string[] { "%RESOURCES%" },	new string[] { NativeMethods.ToUpperADXString(guid.ToString("B")) });
						}

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 3, 0 }));
						if (strOutValue != string.Empty)
						{
							strOutValue = strOutValue.Replace("%SAFE_EXT%", "cs");
							RenderFile(strOutValue, Path.Combine(strCSharpSharedItemDir, @"ObroVikVSTOItems\VSTO\VSTO.vsdir"), 
								new string[] { "%RESOURCES%" }, new string[] { NativeMethods.ToUpperADXString(guid.ToString("B")) });
						}
					}
					
					// VB block: mirrors the C# block with the VisualBasic zip folder, other
					// project-type keys, a "vb" extension and a different listing file name.
					if (strVBItemDir != string.Empty)
					{
						if (NativeMethods.CompareADXStrings(vsVer, "9.0"))
						{
							string vsRegBuild = string.Empty;
							using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0\\Setup\\VS\\BuildNumber", false))
								if (reg.CurrentKey != null)
								{
									string[] valueNames = reg.CurrentKey.GetValueNames();
									if (valueNames.Length > 0)
										for (int k = 0; k < valueNames.Length; k++)
											if (!string.IsNullOrEmpty(valueNames[k]))
											{
												vsRegBuild = valueNames[k];
												break;
											}
								}
							if (!string.IsNullOrEmpty(vsRegBuild))
								using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0", false))
									if (reg.CurrentKey != null)
									{
										string vsInstallDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
										if (vsInstallDir != string.Empty)
										{
											string templateDir = Path.Combine(vsInstallDir, @"ItemTemplates\VisualBasic\ObroVik\" + vsRegBuild);
											if (!Directory.Exists(templateDir))
												Directory.CreateDirectory(templateDir);
											if (Directory.Exists(templateDir))
											{
												// The source zips come from Templates\VB.NET under
												// the install folder.
												string sourceDir = Path.Combine(strInstallFolder, @"Templates\VB.NET");
												if (Directory.Exists(sourceDir))
												{
													string[] templates = Directory.GetFiles(sourceDir, "*.zip");
													if (templates.Length > 0)
														for (int k = 0; k < templates.Length; k++)
															try
															{
																File.Copy(templates[k], Path.Combine(templateDir, Path.GetFileName(templates[k])), true);
															}
															catch
															{
															}
												}
											}
										}
									}
							// Adds the OBDELIXItems group to three fixed 9.0 project-type keys.
							// Uninstall removes it from the same three keys.
							RegisterTemplateGroupId("{04D02946-0DBE-48F9-8383-8B75A5B7BA34}");
							RegisterTemplateGroupId("{2606E7C9-5071-4B63-9A83-C66A32B1669F}");
							RegisterTemplateGroupId("{66FE057A-6BD5-4a46-8060-3C3E596574A0}");
						}

						string strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 0, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strVBItemDir, "ADXVSTOModuleWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 4, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strVBItemDir, "ADXVSTOOlOptionsPageWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 5, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strVBItemDir, "ADXVSTOOlItemsEventsWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 6, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strVBItemDir, "ADXVSTOOlFoldersEventsWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 7, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strVBItemDir, "ADXVSTOOlItemEventsWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 9, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strVBItemDir, "OBDELIXClickOnceModuleWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 1, 0 }));
						if (strOutValue != string.Empty)
						{
							strOutValue = strOutValue.Replace("%SAFE_EXT%", "vb");
							RenderFile(strOutValue, Path.Combine(strVBItemDir, "vbprojectADXVSTOitems.vsdir"),
								new string[] { "%RESOURCES%" }, new string[] { NativeMethods.ToUpperADXString(guid.ToString("B")) });
						}
						
						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 2, 0 }));
						if (strOutValue != string.Empty)
						{
							strOutValue = strOutValue.Replace("%SAFE_EXT%", "vb");
							RenderFile(strOutValue, Path.Combine(strVBItemDir, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"),
								new string[] { "%RESOURCES%" }, new string[] { NativeMethods.ToUpperADXString(guid.ToString("B")) });
						}

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 3, 0 }));
						if (strOutValue != string.Empty)
						{
							strOutValue = strOutValue.Replace("%SAFE_EXT%", "vb");
							RenderFile(strOutValue, Path.Combine(strVBItemDir, @"ObroVikVSTOItems\VSTO\VSTO.vsdir"),
								new string[] { "%RESOURCES%" }, new string[] { NativeMethods.ToUpperADXString(guid.ToString("B")) });
						}
					}
					
					// This block has no zip copy and no template-group step. Unlike the C# and VB
					// blocks, it writes a file for index 10 and none for indexes 0 and 9.
					if (strChromeItemDir != string.Empty)
					{
						string strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 4, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strChromeItemDir, "ADXVSTOOlOptionsPageWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 5, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strChromeItemDir, "ADXVSTOOlItemsEventsWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 6, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strChromeItemDir, "ADXVSTOOlFoldersEventsWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 7, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strChromeItemDir, "ADXVSTOOlItemEventsWiz.vsz"), new string[0], new string[0]);

						// Index 10 is requested only in this block.
						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 10, 0 }));
						if (strOutValue != string.Empty)
							RenderFile(strOutValue, Path.Combine(strChromeItemDir, "ADXVSTOOFRWiz.vsz"), new string[0], new string[0]);

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 1, 0 }));
						if (strOutValue != string.Empty)
						{
							// Uses "pas" as the extension for this block's listings.
							strOutValue = strOutValue.Replace("%SAFE_EXT%", "pas");
							RenderFile(strOutValue, Path.Combine(strChromeItemDir, "ADXVSTOItems.vsdir"),
								new string[] { "%RESOURCES%" }, new string[] { NativeMethods.ToUpperADXString(guid.ToString("B")) });
						}
						
						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 2, 0 }));
						if (strOutValue != string.Empty)
						{
							strOutValue = strOutValue.Replace("%SAFE_EXT%", "pas");
							RenderFile(strOutValue, Path.Combine(strChromeItemDir, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"),
								new string[] { "%RESOURCES%" }, new string[] { NativeMethods.ToUpperADXString(guid.ToString("B")) });
						}

						strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 3, 0 }));
						if (strOutValue != string.Empty)
						{
							strOutValue = strOutValue.Replace("%SAFE_EXT%", "pas");
							RenderFile(strOutValue, Path.Combine(strChromeItemDir, @"ObroVikVSTOItems\VSTO\VSTO.vsdir"),
								new string[] { "%RESOURCES%" }, new string[] { NativeMethods.ToUpperADXString(guid.ToString("B")) });
						}
					}
					
					// Project wizard files are written only for version 9.0, into the IDE folder
					// returned by CheckInstalledVSVersion.
					if (NativeMethods.CompareADXStrings(vsVer, "9.0"))
						if (regFolder != string.Empty)
						{
							// Prefers "Extensibility Projects" and falls back to
							// "SolutionTemplates"; when neither exists, nothing is written.
							string tmpFolder = Path.Combine(regFolder, "Extensibility Projects");
							if (!Directory.Exists(tmpFolder))
								tmpFolder = Path.Combine(regFolder, "SolutionTemplates");
							if (Directory.Exists(tmpFolder))
							{
								// The project .vsz text gets %INSTALLPATH% replaced with the Bin
								// folder.
								string strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetProjectData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 0, 0 }));
								RenderFile(strOutValue, Path.Combine(tmpFolder, "ADXVSTOAddin.vsz"),
									new string[] { "%INSTALLPATH%" }, new string[] { strBinFolder });
								strOutValue = Convert.ToString(wizardInstaller.GetType().InvokeMember("GetProjectData", BindingFlags.InvokeMethod, null, wizardInstaller, new object[2] { 1, 0 }));
								// Merges into an existing listing rather than overwriting it.
								// Lines that mention ADXVSTOAddin.vsz, and blank lines, are
								// dropped before the new lines are appended.
								EditVSDIR(strOutValue, Path.Combine(tmpFolder, "VSTO Add-in Projects.vsdir"), "%RESOURCES%", 
									NativeMethods.ToUpperADXString(guid.ToString("B")), new string[] { "ADXVSTOAddin.vsz" });
							}
						}
				}
			}
			// Releases the COM helper once all template text has been fetched.
			if (wizardInstaller != null)
				System.Runtime.InteropServices.Marshal.ReleaseComObject(wizardInstaller);
			// Registration runs in this order: core, design-time, wizard, then VSTO3 wizard. For
			// each failure, DoErrorQuestion lets the user go on to the next step or abort.
			try
			{
				AssemblyRegistration("ObroVik.VSTO");
			}
			catch (System.Exception ex)
			{
				DoErrorQuestion(ex.Message, ex.Source);
			}
			try
			{
				AssemblyRegistration("ObroVik.VSTO.Design");
			}
			catch (System.Exception ex2)
			{
				DoErrorQuestion(ex2.Message, ex2.Source);
			}
			try
			{
				WizardRegistration("ObroVik.VSTOWizard");
			}
			catch (System.Exception ex3)
			{
				DoErrorQuestion(ex3.Message, ex3.Source);
			}
			try
			{
				VSTO3WizardRegistration("ObroVik.VSTO3Wizard");
			}
			catch (System.Exception ex4)
			{
				DoErrorQuestion(ex4.Message, ex4.Source);
			}
		}

		/// <summary>
		/// Called only for Visual Studio 9.0 project-type keys. The key is opened writable, and a
		/// missing key is silently skipped.
		/// </summary>
		private void RegisterTemplateGroupId(string guid)
		{
			// Appends ",OBDELIXItems" only when the value is non-empty and the group is not
			// already in it. An empty or missing value is left unchanged, so rerunning this never
			// duplicates the group.
			using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0\\Projects\\" + guid, true))
				if (key.CurrentKey != null)
				{
					string groupIds = (string)key.CurrentKey.GetValue("TemplateGroupIDs(VsTemplate)", string.Empty);
					if (!string.IsNullOrEmpty(groupIds) && NativeMethods.IndexOfADXString(groupIds, "OBDELIXItems") == -1)
					{
						groupIds = groupIds + ",OBDELIXItems";
						key.CurrentKey.SetValue("TemplateGroupIDs(VsTemplate)", groupIds);
					}
				}
		}


		/// <summary>
		/// Reverses RegisterTemplateGroupId. For example, "Foo,OBDELIXItems" becomes "Foo", while
		/// an empty value or one without the group is not written.
		/// </summary>
		private void UnregisterTemplateGroupId(string guid)
		{
			using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0\\Projects\\" + guid, true))
				if (key.CurrentKey != null)
				{
					string groupIds = (string)key.CurrentKey.GetValue("TemplateGroupIDs(VsTemplate)", string.Empty);
					if (!string.IsNullOrEmpty(groupIds) && NativeMethods.IndexOfADXString(groupIds, "OBDELIXItems") >= 0)
					{
						// Removes only the comma-prefixed form that RegisterTemplateGroupId adds.
						// A value that holds OBDELIXItems without a leading comma is written back
						// unchanged.
						groupIds = groupIds.Replace(",OBDELIXItems", string.Empty);
						key.CurrentKey.SetValue("TemplateGroupIDs(VsTemplate)", groupIds);
					}
				}
		}

		/// <summary>
		/// Removes every file and setting that Installer_AfterInstall writes, for each Visual
		/// Studio version detected in the registry. Each missing item is skipped.
		/// </summary>
		private void Uninstall()
		{
			string strInstallFolder = Context.Parameters["Installation"];
			string strBinFolder = Path.Combine(strInstallFolder, "Bin");
			string tmpFolder;
			// Scans 7.0, 7.1, 8.0 and 9.0, so cleanup also covers versions that install never
			// targets.
			string vsList = GetInstalledVSVersions();
			if (vsList != string.Empty)
			{
				string[] vsInstallDirs = vsList.Split(new char[] { ';' });
				for (int i = 0; i < vsInstallDirs.Length; i++)
				{
					string strRegFolder = "";
					string vsVer = vsInstallDirs[i];
					if (!CheckInstalledVSVersion(vsVer, ref strRegFolder))
						continue;
					string strCSharpSharedItemDir = GetVCShartItemsTemplatesPath(vsVer);
					string strVBItemDir = GetVBItemsTemplatesPath(vsVer);
					string strChromeItemDir = GetChromeItemsTemplatesPath(vsVer);

					// The order matters: the forced delete of VSTO, then the listing file, then a
					// non-forced delete of the parent, which goes only once no files are left in
					// it.
					if (strCSharpSharedItemDir != string.Empty)
					{
						if (NativeMethods.CompareADXStrings(vsVer, "9.0"))
						{
							using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0", false))
								if (reg.CurrentKey != null)
								{
									string vsInstallDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
									if (vsInstallDir != string.Empty)
									{
										// Deletes the whole ObroVik folder, including every
										// build-number subfolder created at install.
										tmpFolder = Path.Combine(vsInstallDir, @"ItemTemplates\CSharp\ObroVik");
										if (Directory.Exists(tmpFolder))
										{
											try
											{
												// A recursive delete; a failure such as a locked
												// file is ignored.
												Directory.Delete(tmpFolder, true);
											}
											catch
											{
											}
										}
									}
								}
							// Removes the group from the same three 9.0 keys that install
							// registered it on.
							UnregisterTemplateGroupId("{147FB6A7-F239-4523-AE65-B6A4E49B361F}");
							UnregisterTemplateGroupId("{2A80E3CB-96C2-4EF3-B099-DB3316C95EB3}");
							UnregisterTemplateGroupId("{6E5EA054-14B1-4b94-B572-EC515AE24E91}");
						}

						DeleteFile(Path.Combine(strCSharpSharedItemDir, "ADXVSTOModuleWiz.vsz"));
						DeleteFile(Path.Combine(strCSharpSharedItemDir, "OBDELIXClickOnceModuleWiz.vsz"));
						DeleteFile(Path.Combine(strCSharpSharedItemDir, "ADXVSTOOlOptionsPageWiz.vsz"));
						DeleteFile(Path.Combine(strCSharpSharedItemDir, "ADXVSTOOlItemsEventsWiz.vsz"));
						DeleteFile(Path.Combine(strCSharpSharedItemDir, "ADXVSTOOlFoldersEventsWiz.vsz"));
						DeleteFile(Path.Combine(strCSharpSharedItemDir, "ADXVSTOOlItemEventsWiz.vsz"));
						DeleteFile(Path.Combine(strCSharpSharedItemDir, "CSharpADXVSTOItems.vsdir"));
						// The VSTO subfolder is removed with all its contents.
						DeleteDirectory(Path.Combine(strCSharpSharedItemDir, @"ObroVikVSTOItems\VSTO"), true);
						DeleteFile(Path.Combine(strCSharpSharedItemDir, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"));
						// Non-forced, so the parent goes only when it holds no files directly.
						// Other products' files in it keep it in place.
						DeleteDirectory(Path.Combine(strCSharpSharedItemDir, "ObroVikVSTOItems"), false);
					}
					
					if (strVBItemDir != string.Empty)
					{
						if (NativeMethods.CompareADXStrings(vsVer, "9.0"))
						{
							using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0", false))
								if (reg.CurrentKey != null)
								{
									string vsInstallDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
									if (vsInstallDir != string.Empty)
									{
										tmpFolder = Path.Combine(vsInstallDir, @"ItemTemplates\VisualBasic\ObroVik");
										if (Directory.Exists(tmpFolder))
										{
											try
											{
												Directory.Delete(tmpFolder, true);
											}
											catch
											{
											}
										}
									}
								}
							UnregisterTemplateGroupId("{04D02946-0DBE-48F9-8383-8B75A5B7BA34}");
							UnregisterTemplateGroupId("{2606E7C9-5071-4B63-9A83-C66A32B1669F}");
							UnregisterTemplateGroupId("{66FE057A-6BD5-4a46-8060-3C3E596574A0}");
						}

						DeleteFile(Path.Combine(strVBItemDir, "ADXVSTOModuleWiz.vsz"));
						DeleteFile(Path.Combine(strVBItemDir, "OBDELIXClickOnceModuleWiz.vsz"));
						DeleteFile(Path.Combine(strVBItemDir, "ADXVSTOOlOptionsPageWiz.vsz"));
						DeleteFile(Path.Combine(strVBItemDir, "ADXVSTOOlItemsEventsWiz.vsz"));
						DeleteFile(Path.Combine(strVBItemDir, "ADXVSTOOlFoldersEventsWiz.vsz"));
						DeleteFile(Path.Combine(strVBItemDir, "ADXVSTOOlItemEventsWiz.vsz"));
						DeleteFile(Path.Combine(strVBItemDir, "vbprojectADXVSTOitems.vsdir"));
						DeleteDirectory(Path.Combine(strVBItemDir, @"ObroVikVSTOItems\VSTO"), true);
						DeleteFile(Path.Combine(strVBItemDir, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"));
						DeleteDirectory(Path.Combine(strVBItemDir, "ObroVikVSTOItems"), false);
					}

					// Deletes the five files written for this block, including the index-10 file
					// that only this block creates.
					if (strChromeItemDir != string.Empty)
					{
						DeleteFile(Path.Combine(strChromeItemDir, "ADXVSTOOlOptionsPageWiz.vsz"));
						DeleteFile(Path.Combine(strChromeItemDir, "ADXVSTOOlItemsEventsWiz.vsz"));
						DeleteFile(Path.Combine(strChromeItemDir, "ADXVSTOOlFoldersEventsWiz.vsz"));
						DeleteFile(Path.Combine(strChromeItemDir, "ADXVSTOOlItemEventsWiz.vsz"));
						DeleteFile(Path.Combine(strChromeItemDir, "ADXVSTOOFRWiz.vsz"));
						DeleteFile(Path.Combine(strChromeItemDir, "ADXVSTOItems.vsdir"));
						DeleteDirectory(Path.Combine(strChromeItemDir, @"ObroVikVSTOItems\VSTO"), true);
						DeleteFile(Path.Combine(strChromeItemDir, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"));
						DeleteDirectory(Path.Combine(strChromeItemDir, "ObroVikVSTOItems"), false);
					}
					
					// strRegFolder holds the IDE InstallDir found by CheckInstalledVSVersion. Only
					// version 9.0 had project wizard files written there.
					if (strRegFolder != string.Empty)
					{
						if (NativeMethods.CompareADXStrings(vsVer, "9.0"))
						{
							// Uses the same folder choice as install: "Extensibility Projects" if
							// it exists, otherwise "SolutionTemplates".
							string tmpFolder2 = Path.Combine(strRegFolder, "Extensibility Projects");
							if (!Directory.Exists(tmpFolder2))
								tmpFolder2 = Path.Combine(strRegFolder, "SolutionTemplates");
							if (Directory.Exists(tmpFolder2))
							{
								try
								{
									if (File.Exists(Path.Combine(tmpFolder2, "ADXVSTOAddin.vsz")))
										File.Delete(Path.Combine(tmpFolder2, "ADXVSTOAddin.vsz"));
								}
								catch
								{
								}
								// Strips only the lines that mention ADXVSTOAddin.vsz and keeps
								// the other entries in the listing.
								DeleteVSDIR(Path.Combine(tmpFolder2, "VSTO Add-in Projects.vsdir"), new string[] { "ADXVSTOAddin.vsz" });
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Deletes a file if it exists and ignores any failure, so cleanup goes on past locked or
		/// read-only files.
		/// </summary>
		private void DeleteFile(string fileName)
		{
			if (File.Exists(fileName))
			{
				try
				{
					File.Delete(fileName);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// When force is true, the folder is deleted recursively. Otherwise it is deleted only when
		/// it has no files directly inside it; subfolders are not counted, and any that exist are
		/// deleted with it.
		/// </summary>
		private void DeleteDirectory(string dirPath, bool force)
		{
			if (Directory.Exists(dirPath))
			{
				try
				{
					if (force)
						Directory.Delete(dirPath, true);
					else
						if (Directory.GetFiles(dirPath).Length == 0)
							Directory.Delete(dirPath, true);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Rewrites a listing file without lines that contain any criterion and without blank
		/// lines. Kept lines are built in memory, written to a "tmp"-prefixed file in the same
		/// folder, and copied back over the original.
		/// </summary>
		private void DeleteVSDIR(string vsFile, string[] criteria)
		{
			FileStream fsIn = null;
			FileStream fsTemp = null;
			StreamReader srIn = null;
			StreamWriter swTemp = null;

			if (System.IO.File.Exists(vsFile))
			{
				fsIn = new FileStream(vsFile, FileMode.Open, FileAccess.Read);
				string tempFileName = Path.GetFileName(vsFile);
				tempFileName = System.IO.Path.GetDirectoryName(vsFile) + "\\tmp" + tempFileName;
				// The temp file sits beside the original. For "X.vsdir" it is "tmpX.vsdir" in the
				// same folder.
				fsTemp = new FileStream(tempFileName, FileMode.Create, FileAccess.Write);
				if (fsIn != null && fsTemp != null)
				{
					string strWrite = "";
					string inText = "";
					bool executeCopy = false;
					srIn = new StreamReader(fsIn);
					swTemp = new StreamWriter(fsTemp);
					if (srIn != null && swTemp != null)
					{
						srIn.BaseStream.Seek(0, SeekOrigin.Begin);
						while (srIn.Peek() > -1)
						{
							inText = srIn.ReadLine();
							bool write = false;
							for (int i = 0; i < criteria.Length; i++)
							{
								if (NativeMethods.IndexOfADXString(inText, criteria[i]) >= 0)
								{
									write = true;
									break;
								}
							}
							if (!write)
								if (inText.Trim() != string.Empty)
								{
									strWrite = strWrite + inText;
									// A line break is added after a kept line only while more
									// input remains. If the last input line is dropped, a trailing
									// break can remain after the last kept line.
									if (srIn.Peek() > -1)
										strWrite = strWrite + swTemp.NewLine;
								}
						}
						// If no line survives, the original file is not replaced and keeps its old
						// content.
						if (strWrite != string.Empty)
						{
							swTemp.Write(strWrite);
							executeCopy = true;
						}
						srIn.Close();
						swTemp.Close();
					}
					fsIn.Close();
					fsTemp.Close();
					if (executeCopy)
					{
						// The copy overwrites the original. A failure to delete the temp file
						// afterwards is ignored.
						File.Copy(tempFileName, vsFile, true);
						try
						{
							File.Delete(tempFileName);
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies the template/value pairs in order, splits the result on ';', and writes each
		/// piece as its own line into a newly created or truncated file. It returns the written
		/// path, or "" when data is empty.
		/// </summary>
		private string RenderFile(string data, string newName, string[] template, string[] value)
		{
			FileStream fsOut = null;
			StreamWriter sw = null;
			if (data != string.Empty)
			{
				int i;
				// The loop runs over value.Length, so template needs at least as many entries as
				// value. Passing two empty arrays writes data without any replacement.
				for (i = 0; i < value.Length; i++)
				{
					data = data.Replace(template[i], value[i]);
				}
				// Creates any missing parent folders so nested targets such as
				// ObroVikVSTOItems\VSTO can be written.
				if (!Directory.Exists(System.IO.Path.GetDirectoryName(newName)))
					Directory.CreateDirectory(System.IO.Path.GetDirectoryName(newName));
				fsOut = new FileStream(newName, FileMode.Create, FileAccess.Write);
				if (fsOut != null)
				{
					sw = new StreamWriter(fsOut);
					if (sw != null)
					{
						// For example, data "A;B" becomes two lines, "A" and "B". A ';' inside a
						// value is split the same way.
						string[] arData = data.Split(new char[] { ';' });
						for (i = 0; i < arData.Length; i++)
						{
							sw.WriteLine(arData[i]);
						}
						sw.Close();
					}
					fsOut.Close();
					return newName;
				}
			}
			return "";
		}

		/// <summary>
		/// Keeps existing listing lines that match no criterion and are not blank, then appends the
		/// lines from data with template replaced by value. The result is written through a
		/// "tmp"-prefixed file and copied over vsFile.
		/// </summary>
		private void EditVSDIR(string data, string vsFile, string template, string value, string[] criteria)
		{
			FileStream fsIn = null;
			FileStream fsTemp = null;
			StreamReader srIn = null;
			StreamWriter swTemp = null;
			// OpenOrCreate creates an empty listing when none exists, so the result then holds
			// only the new lines.
			fsIn = new FileStream(vsFile, FileMode.OpenOrCreate, FileAccess.Read);
			string tempFileName = Path.GetFileName(vsFile);
			tempFileName = System.IO.Path.GetDirectoryName(vsFile) + "\\tmp" + tempFileName;
			fsTemp = new FileStream(tempFileName, FileMode.Create, FileAccess.Write);
			if (fsIn != null && fsTemp != null)
			{
				string strWrite = "";
				string inText = "";
				bool executeCopy = false;
				srIn = new StreamReader(fsIn);
				swTemp = new StreamWriter(fsTemp);
				if (srIn != null && swTemp != null)
				{
					srIn.BaseStream.Seek(0, SeekOrigin.Begin);
					bool write;
					int i;
					while (srIn.Peek() > -1)
					{
						inText = srIn.ReadLine();
						write = false;
						for (i = 0; i < criteria.Length; i++)
						{
							if (NativeMethods.IndexOfADXString(inText, criteria[i]) >= 0)
							{
								write = true;
								break;
							}
						}
						if (!write)
							if (inText.Trim() != string.Empty)
							{
								strWrite = strWrite + inText;
								// Unlike DeleteVSDIR, every kept line is followed by a line break,
								// so the appended lines always start on a new line.
								strWrite = strWrite + swTemp.NewLine;
							}
					}
					swTemp.Write(strWrite);
					// Each ';'-separated piece of data becomes one line, with every occurrence of
					// template replaced.
					string[] arData = data.Split(new char[] { ';' });
					for (i = 0; i < arData.Length; i++)
					{
						swTemp.WriteLine(arData[i].Replace(template, value));
					}
					executeCopy = true;
					srIn.Close();
					swTemp.Close();
				}
				fsIn.Close();
				fsTemp.Close();
				if (executeCopy)
				{
					File.Copy(tempFileName, vsFile, true);
					try
					{
						File.Delete(tempFileName);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Returns true when the version's registry key has a non-empty InstallDir. installDir
		/// receives that value, or an empty string when the value is missing. Any exception counts
		/// as not installed.
		/// </summary>
		private bool CheckInstalledVSVersion(string version, ref string installDir)
		{
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + version, false))
					if (reg.CurrentKey != null)
					{
						installDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
						if (installDir != string.Empty)
							return true;
					}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Probes 9.0, 8.0, 7.1 and 7.0 in that order and returns the first with a non-empty
		/// InstallDir, or "" when none has one. installDir holds the last value read.
		/// </summary>
		private string GetVSLatestVersion(ref string installDir)
		{
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\9.0", false))
					if (reg.CurrentKey != null)
					{
						installDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
						if (installDir != string.Empty)
							return "9.0";
					}
			}
			catch
			{
			}
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\8.0", false))
					if (reg.CurrentKey != null)
					{
						installDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
						if (installDir != string.Empty)
							return "8.0";
					}
			}
			catch
			{
			}
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.1", false))
					if (reg.CurrentKey != null)
					{
						installDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
						if (installDir != string.Empty)
							return "7.1";
					}
			}
			catch
			{
			}
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.0", false))
					if (reg.CurrentKey != null)
					{
						installDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
						if (installDir != string.Empty)
							return "7.0";
					}
			}
			catch
			{
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the installed versions in ascending order, joined by ';'. For example, with only
		/// 8.0 and 9.0 present it returns "8.0;9.0", and with none it returns "".
		/// </summary>
		private string GetInstalledVSVersions()
		{
			string vsList = string.Empty;
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.0", false))
					if (reg.CurrentKey != null)
					{
						string strVsInstallDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
						if (strVsInstallDir != string.Empty)
						{
							vsList = vsList + "7.0";
						}
					}
			}
			catch
			{
			}
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.1", false))
					if (reg.CurrentKey != null)
					{
						string strVsInstallDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
						if (strVsInstallDir != string.Empty)
						{
							if (vsList != string.Empty)
								vsList = vsList + ";";
							vsList = vsList + "7.1";
						}
					}
			}
			catch
			{
			}
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\8.0", false))
					if (reg.CurrentKey != null)
					{
						string strVsInstallDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
						if (strVsInstallDir != string.Empty)
						{
							if (vsList != string.Empty)
								vsList = vsList + ";";
							vsList = vsList + "8.0";
						}
					}
			}
			catch
			{
			}
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\9.0", false))
					if (reg.CurrentKey != null)
					{
						string strVsInstallDir = (string)reg.CurrentKey.GetValue("InstallDir", string.Empty);
						if (strVsInstallDir != string.Empty)
						{
							if (vsList != string.Empty)
								vsList = vsList + ";";
							vsList = vsList + "9.0";
						}
					}
			}
			catch
			{
			}
			return vsList;
		}

		/// <summary>
		/// Reads ItemTemplatesDir from one fixed project-type key of the given version. A missing
		/// key or value gives "", which makes callers skip that language.
		/// </summary>
		private string GetVCShartItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + @"\Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", false))
				{
					if (reg.CurrentKey != null)
					{
						string strItemTemplatesDir = (string)reg.CurrentKey.GetValue("ItemTemplatesDir", string.Empty);
						return strItemTemplatesDir;
					}
				}
			}
			catch
			{
			}
			return string.Empty;
		}

		private string GetVBItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + @"\Projects\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", false))
				{
					if (reg.CurrentKey != null)
					{
						string strItemTemplatesDir = (string)reg.CurrentKey.GetValue("ItemTemplatesDir", string.Empty);
						return strItemTemplatesDir;
					}
				}
			}
			catch
			{
			}
			return string.Empty;
		}

		/// <summary>
		/// Same key as GetVCShartItemsTemplatesPath, but reads ProjectTemplatesDir.
		/// </summary>
		private string GetVCSharpProjectsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + @"\Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", false))
				{
					if (reg.CurrentKey != null)
					{
						return (string)reg.CurrentKey.GetValue("ProjectTemplatesDir", string.Empty);
					}
				}
			}
			catch
			{
			}
			return string.Empty;
		}

		private string GetVBProjectsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + @"\Projects\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", false))
				{
					if (reg.CurrentKey != null)
					{
						return (string)reg.CurrentKey.GetValue("ProjectTemplatesDir", string.Empty);
					}
				}
			}
			catch
			{
			}
			return string.Empty;
		}

		/// <summary>
		/// Any exception while reading the key or its value is swallowed and yields "", which
		/// callers treat as no such template folder.
		/// </summary>
		private static string GetChromeItemsTemplatesPath(string vsVersion)
		{
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + @"\Projects\{656346D9-4656-40DA-A068-22D5425D4639}", false))
				{
					if (reg != null)
					{
						string val = (string)reg.CurrentKey.GetValue("ItemTemplatesDir", string.Empty);
						return val;
					}
				}
			}
			catch
			{
			}
			return string.Empty;
		}

		/// <summary>
		/// Looks under a key whose path repeats fullName twice, and returns true when any value
		/// there equals frameworkVersion as judged by NativeMethods.CompareADXStrings. A missing
		/// key or any error gives false.
		/// </summary>
		private bool IsProductInstalled(string frameworkVersion, string fullName)
		{
			try
			{
				using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Pelnonia\\InstalledProducts\\" + fullName
					+ "\\" + fullName, false))
				{
					if (reg.CurrentKey != null)
					{
						string[] names = reg.CurrentKey.GetValueNames();
						for (int i = 0; i < names.Length; i++)
						{
							if (NativeMethods.CompareADXStrings((string)reg.CurrentKey.GetValue(names[i], string.Empty), frameworkVersion))
							{
								return true;
							}
						}
					}
				}
			}
			catch
			{
			}
			return false;
		}


		#endregion


		/// <summary>
		/// For each registrable type whose CLSID key's ProgID matches the type's own ProgID, points
		/// the InprocServer32 default value at a full mscoree.dll path. An empty mscoreePath uses
		/// the system folder.
		/// </summary>
		private void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath)
		{
			Guid tGUID = System.Guid.Empty;
			string tProgID;
			string tH;
			Type[] types = regService.GetRegistrableTypesInAssembly(assembly);
			foreach (System.Type type in types)
			{
				try
				{
					tGUID = type.GUID;
					tProgID = regService.GetProgIdForType(type);
					// Types without a GUID or ProgID are skipped; a failure on one type does not
					// stop the others.
					if (tGUID != System.Guid.Empty && tProgID != string.Empty)
					{
						// Guid.ToString() has no braces, so they are added to match the CLSID key
						// name form "{...}".
						using (OBDELIXRegistry reg = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + tGUID.ToString() + "}\\ProgID", false))
						{
							if (reg.CurrentKey != null)
							{
								tH = (string)reg.CurrentKey.GetValue("", string.Empty);
								// Writes only when the registered ProgID matches, so a CLSID owned
								// by another ProgID is left alone.
								if (NativeMethods.CompareADXStrings(tH, tProgID))
								{
									using (OBDELIXRegistry reg2 = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + tGUID.ToString() + "}\\InprocServer32", true))
									{
										if (reg2.CurrentKey != null)
										{
											if (mscoreePath == string.Empty)
												reg2.CurrentKey.SetValue("", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
											else
												reg2.CurrentKey.SetValue("", Path.Combine(mscoreePath, "mscoree.dll"));
										}
									}
								}
							}
						}
					}
				}
				catch
				{
				}
			}

		}

		/// <summary>
		/// Loads the VSTO3 wizard from Bin\Package\VS2005 and adds it to the GAC only when its full
		/// name is not there yet; it does no COM registration.
		/// </summary>
		private void VSTO3WizardRegistration(string aseemblyName)
		{
			string strInstallFolder = Context.Parameters["Installation"];
			string strBinFolder = Path.Combine(strInstallFolder, @"Bin\Package\VS2005");
			Assembly obdelixAssembly = Assembly.LoadFrom(Path.Combine(strBinFolder, aseemblyName + ".dll"));
			if (!GACInstall.IsInstalled(obdelixAssembly.FullName))
			{
				GACInstall.AddAssemblyToCache(Path.Combine(strBinFolder, aseemblyName + ".dll"), Path.Combine(strBinFolder, aseemblyName + ".dll"));
			}
		}

		/// <summary>
		/// COM-registers the wizard with its code base recorded, then fixes InprocServer32 to a
		/// full mscoree.dll path.
		/// </summary>
		private void WizardRegistration(string aseemblyName)
		{
			string strInstallFolder = Context.Parameters["Installation"];
			string strBinFolder = Path.Combine(strInstallFolder, @"Bin\Package\VS2005");
			Assembly obdelixAssembly = Assembly.LoadFrom(Path.Combine(strBinFolder, aseemblyName + ".dll"));
			RegistrationServices regService = new RegistrationServices();
			// SetCodeBase records the assembly's file location in the registration, since this
			// assembly is not put in the GAC here.
			regService.RegisterAssembly(obdelixAssembly, AssemblyRegistrationFlags.SetCodeBase);
			SetFullPathForMscoree(obdelixAssembly, regService, String.Empty);
		}

		/// <summary>
		/// Does COM registration and type-library export only when the assembly is not yet in the
		/// GAC. The GAC add at the end runs either way.
		/// </summary>
		private void AssemblyRegistration(string aseemblyName)
		{
			string strInstallFolder = Context.Parameters["Installation"];
			string strBinFolder = Path.Combine(strInstallFolder, "Bin");
			Assembly obdelixAssembly = Assembly.LoadFrom(Path.Combine(strBinFolder, aseemblyName + ".dll"));
			if (obdelixAssembly != null)
			{
				if (!GACInstall.IsInstalled(obdelixAssembly.FullName))
				{
					RegistrationServices RegService = new RegistrationServices();
					RegService.RegisterAssembly(obdelixAssembly, System.Runtime.InteropServices.AssemblyRegistrationFlags.None);
					SetFullPathForMscoree(obdelixAssembly, RegService, String.Empty);
					TypelibExporter TlbExp = new TypelibExporter();
					// Exports a type library for the assembly. When one is produced, it is
					// registered with its own folder as the help directory.
					ITypeLib typeLib = TlbExp.ExportAssembly(obdelixAssembly);
					if (typeLib != null)
						RegisterTypeLib(typeLib, TlbExp.TLBName, Path.GetDirectoryName(TlbExp.TLBName));
				}
				// Runs whether or not the COM registration above ran, using the same Bin path as
				// both arguments.
				GACInstall.AddAssemblyToCache(Path.Combine(strBinFolder, aseemblyName + ".dll"), Path.Combine(strBinFolder, aseemblyName + ".dll"));
			}
		}
	}
}
