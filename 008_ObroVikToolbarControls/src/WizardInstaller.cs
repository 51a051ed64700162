/*
 * Installs and removes IDE wizard files and registry entries for a given target index.
 * CreateWizards and DeleteWizards compare the index with Consts values and route either to the
 * per-version file methods with version 7.1 or 8.0, or to the RegisterDelphi9Wizards and
 * UnregisterDelphi9Wizards registry pair. File creation fetches text from a COM wizard generator
 * and writes it through RenderFile into folders given by VSADXPaths. Deletion removes the same
 * file names from the same folders, since both directions share the three file-name fields.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
namespace ObroVik.ToolbarControls {
	internal class WizardInstaller {
		#region public Methods

		internal static void CreateWizards(string index, string wizarduifile) {
			Debug.WriteLine("Run item " + index, "CreateWizards");
			// Each index test is separate; an index that matches none of the three Consts values
			// does nothing apart from the traces.
			if (index == Consts.index_2003) {
				CreateWizardsForOneVersion("7.1", wizarduifile);
			}
			if (index == Consts.index_2005) {
				CreateWizardsForOneVersion("8.0", wizarduifile);
			}
			Debug.WriteLine("Run item " + index + ", " + Consts.index_D9, "CreateWizards");
			if (index == Consts.index_D9) {
				Debug.WriteLine("Run item ", "Before RegisterDelphi9Wizards");
				RegisterDelphi9Wizards(wizarduifile);
			}
		}
		internal static void DeleteWizards(string index) {
			if (index == Consts.index_2003) {
				DeleteWizardsForOneVersion("7.1");
			}
			if (index == Consts.index_2005) {
				DeleteWizardsForOneVersion("8.0");
			}
			if (index == Consts.index_D9) {
				UnregisterDelphi9Wizards();
			}
		}
		internal static void UnregisterDelphi9Wizards() {
			Debug.WriteLine("Run item", "UnregisterDelphi9Wizards");
			RegistryKey keyIde = null;
			try {
				string rootDir = string.Empty;
				// Current-user entries are changed only when this local-machine key exists and
				// holds a non-empty RootDir, the same gate that RegisterDelphi9Wizards uses.
				keyIde = Registry.LocalMachine.OpenSubKey("Software\\Borland\\BDS\\3.0", false);
				if (keyIde != null) {
					rootDir = (string)keyIde.GetValue("RootDir", string.Empty);
					keyIde.Close();
					if (rootDir != string.Empty) {
						keyIde = Registry.CurrentUser.OpenSubKey("Software\\Borland\\BDS\\3.0\\Known IDE Assemblies", true);
						if (keyIde != null) {
							foreach (string valueName in keyIde.GetValueNames()) {
								// Every value whose data equals Consts.ADXXName is deleted,
								// whatever its name. This matches RegisterDelphi9Wizards, which
								// stores the wizard file path as the value name and ADXXName as
								// the data.
								if (Consts.ADXXName.Equals(keyIde.GetValue(valueName))) keyIde.DeleteValue(valueName, false);
							}
							keyIde.Close();
						}
						keyIde = Registry.CurrentUser.OpenSubKey("Software\\Borland\\BDS\\3.0\\AssemblyFolders", true);
						if (keyIde != null) {
							// DeleteSubKeyTree throws when the subkey is absent; the catch block
							// then closes the key and the method returns without an error.
							keyIde.DeleteSubKeyTree(Consts.ADXXName);
							keyIde.Close();
						}
					}
				}
			}
			catch {
				// Errors are swallowed here, so callers never see a registry failure; this step
				// only closes whichever key was open when the failure happened.
				if (keyIde != null) keyIde.Close();
			}

		}
		internal static void RegisterDelphi9Wizards(string wizardfile) {
			Debug.WriteLine("Run item", "RegisterDelphi9Wizards");
			RegistryKey keyIde = null;
			try {
				string rootDir = string.Empty;
				keyIde = Registry.LocalMachine.OpenSubKey("Software\\Borland\\BDS\\3.0", false);
				if (keyIde != null) {
					rootDir = (string)keyIde.GetValue("RootDir", string.Empty);
					keyIde.Close();
					if (rootDir != string.Empty) {
						// CreateSubKey opens the key or creates it when it is missing, so the
						// value can be set on a first run.
						keyIde = Registry.CurrentUser.CreateSubKey("Software\\Borland\\BDS\\3.0\\Known IDE Assemblies");
						if (keyIde != null) {
							keyIde.SetValue(wizardfile, Consts.ADXXName);
							keyIde.Close();
							keyIde = Registry.CurrentUser.CreateSubKey("Software\\Borland\\BDS\\3.0\\AssemblyFolders\\OBDELIX Extensions for Outlook");
							if (keyIde != null) {
								// The empty name sets the key's default value, here the folder
								// that holds the wizard file.
								keyIde.SetValue("", Path.GetDirectoryName(wizardfile));
								keyIde.Close();
							}
						}
					}
				}
			}
			catch {
				if (keyIde != null) keyIde.Close();
			}
		}
		internal static void RegisterDelphi10Wizards(string wizarduifile) {
		}
		#endregion public Methods

		#region internal Methods
		internal static void CreateWizardsForOneVersion(string vsVersion, string wizarduifile) {
			object wizardGenerator = null;
			int index = 0;
			// The version maps to an offset that is added to the per-language base numbers passed
			// to GetItemData, with 7.1 giving 1 and 8.0 giving 2. For 8.0 the C# calls therefore
			// pass (6102, 1), (61020, 2) and (6102, 2).
			switch (vsVersion) {
				case "7.1":
					index = 1;
					break;
				case "8.0":
					index = 2;
					break;
				// An unknown version is reported through DoError but does not stop the method:
				// index stays 0 and the generator is still queried.
				default:
					OBDELIXExceptionManager.DoError(new Exception("Version has not defined."), null, "CreateWizards");
					break;
			}
			try {
				// CreateObject throws if the wizard generator ProgID is not registered. The
				// exception leaves the method with no files written.
				wizardGenerator = Microsoft.VisualBasic.Interaction.CreateObject("ADXOLUtils.ADXOLWizardGenerator");
				// IsRegistered is called late-bound. A result of 2 shows a stop message and throws
				// before any file is written, and the finally block still releases the generator.
				if (Convert.ToInt32(wizardGenerator.GetType().InvokeMember("IsRegistered", BindingFlags.InvokeMethod, null, wizardGenerator, null )) == 2) {
					MessageBox.Show("ObroVik Extensions for Outlook is not activated!", "ObroVik .NET Extensions for Outlook", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					throw new Exception("ObroVik Extensions for Outlook is not activated!");
				}
              
				string dataVSZ = "";
				// command button item .vsz file
				if (VSADXPaths.CSharpItemsTemplatesPath(vsVersion) != string.Empty) {
					// command button
					dataVSZ = Convert.ToString(wizardGenerator.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardGenerator, new object[] { (6100 + index), 1 }));
					if (dataVSZ != string.Empty) {
						// The .vsz file is written without substitutions, while both .vsdir files
						// get every [%wizardui%] replaced with wizarduifile.
						RenderFile(dataVSZ, Path.Combine(VSADXPaths.CSharpItemsTemplatesPath(vsVersion), obdelixOLNewFolderForm_vsz_FileName), new string[] {}, new string[] {});
					}
					dataVSZ = Convert.ToString(wizardGenerator.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardGenerator, new object[] { ((6100 + index) * 10), 2 }));
					if (dataVSZ != string.Empty) {
						// The true and false flags select two folders from the same path helper:
						// the items .vsdir goes to the first and the forms .vsdir to the second.
						RenderFile(dataVSZ, Path.Combine(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, true), obdelixOLItems_vsdir_FileName),
							new string[] {"[%wizardui%]"},
							new string[] {wizarduifile});
					}
					#region forms
					// forms
					dataVSZ = Convert.ToString(wizardGenerator.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardGenerator, new object[] { (6100 + index), 2 }));
					if (dataVSZ != string.Empty) {
						RenderFile(dataVSZ, Path.Combine(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, false), obdelixOLNewFolderForm_vsdir_FileName),
							new string[] {"[%wizardui%]"},
							new string[] {wizarduifile});
					}
					#endregion forms
				}
				if (VSADXPaths.VBItemsTemplatesPath(vsVersion) != string.Empty) {
					// command button
					dataVSZ = Convert.ToString(wizardGenerator.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardGenerator, new object[] { (6200 + index), 1 }));
					if (dataVSZ != string.Empty) {
						RenderFile(dataVSZ, Path.Combine(VSADXPaths.VBItemsTemplatesPath(vsVersion), obdelixOLNewFolderForm_vsz_FileName), new string[] {}, new string[] {});
					}
					dataVSZ = Convert.ToString(wizardGenerator.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardGenerator, new object[] { ((6200 + index) * 10), 2 }));
					if (dataVSZ != string.Empty) {
						RenderFile(dataVSZ, Path.Combine(VSADXPaths.VBADXOutlookItemsPath(vsVersion, true), obdelixOLItems_vsdir_FileName),
							new string[] {"[%wizardui%]"},
							new string[] {wizarduifile});
					}
					#region forms
					// forms
					dataVSZ = Convert.ToString(wizardGenerator.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardGenerator, new object[] { (6200 + index), 2 }));
					if (dataVSZ != string.Empty) {
						RenderFile(dataVSZ, Path.Combine(VSADXPaths.VBADXOutlookItemsPath(vsVersion, false), obdelixOLNewFolderForm_vsdir_FileName),
							new string[] {"[%wizardui%]"},
							new string[] {wizarduifile});
					}
					#endregion forms
				}
				// The J# block writes only the .vsz and the forms .vsdir, using base number 6300;
				// it has no items .vsdir.
				if (VSADXPaths.JShartItemsTemplatesPath(vsVersion) != string.Empty) {
					// command button
					dataVSZ = Convert.ToString(wizardGenerator.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardGenerator, new object[] { (6300 + index), 1 }));
					if (dataVSZ != string.Empty) {
						RenderFile(dataVSZ, Path.Combine(VSADXPaths.JShartItemsTemplatesPath(vsVersion), obdelixOLNewFolderForm_vsz_FileName), new string[] {}, new string[] {});
					}
					#region forms
					// forms
					dataVSZ = Convert.ToString(wizardGenerator.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, wizardGenerator, new object[] { (6300 + index), 2 }));
					if (dataVSZ != string.Empty) {
						RenderFile(dataVSZ, Path.Combine(VSADXPaths.JSharpOBDELIXOutlookItemsPath(vsVersion), obdelixOLNewFolderForm_vsdir_FileName),
							new string[] {"[%wizardui%]"},
							new string[] {wizarduifile});
					}
					#endregion forms
				}
			}
			finally {
				// The null test covers CreateObject throwing before wizardGenerator was assigned.
				if (wizardGenerator != null && Marshal.IsComObject(wizardGenerator)) {
					Marshal.ReleaseComObject(wizardGenerator);
				}
			}
		}
		/// <summary>
		/// Removes the files that CreateWizardsForOneVersion writes, using the same path helpers,
		/// flags and file-name fields so that the paths match exactly.
		/// </summary>
		internal static void DeleteWizardsForOneVersion(string vsVersion) {
			if (VSADXPaths.CSharpItemsTemplatesPath(vsVersion) != string.Empty) {
				FileInstaller.DeleteFile(Path.Combine(VSADXPaths.CSharpItemsTemplatesPath(vsVersion), obdelixOLNewFolderForm_vsz_FileName));
				FileInstaller.DeleteFile(Path.Combine(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, true), obdelixOLItems_vsdir_FileName));
				#region forms
				FileInstaller.DeleteFile(Path.Combine(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, false), obdelixOLNewFolderForm_vsdir_FileName));
				// Only the forms folder from the false flag is passed to DeleteDir, after its
				// file; the items folder from the true flag is not passed.
				FileInstaller.DeleteDir(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, false));
				#endregion forms
			}
			if (VSADXPaths.VBItemsTemplatesPath(vsVersion) != string.Empty) {
				FileInstaller.DeleteFile(Path.Combine(VSADXPaths.VBItemsTemplatesPath(vsVersion), obdelixOLNewFolderForm_vsz_FileName));
				FileInstaller.DeleteFile(Path.Combine(VSADXPaths.VBADXOutlookItemsPath(vsVersion, true), obdelixOLItems_vsdir_FileName));
				#region forms
				FileInstaller.DeleteFile(Path.Combine(VSADXPaths.VBADXOutlookItemsPath(vsVersion, false), obdelixOLNewFolderForm_vsdir_FileName));
				FileInstaller.DeleteDir(VSADXPaths.VBADXOutlookItemsPath(vsVersion, false));
				#endregion forms
			}
			if (VSADXPaths.JShartItemsTemplatesPath(vsVersion) != string.Empty) {
				FileInstaller.DeleteFile(Path.Combine(VSADXPaths.JShartItemsTemplatesPath(vsVersion), obdelixOLNewFolderForm_vsz_FileName));
				#region forms
				FileInstaller.DeleteFile(Path.Combine(VSADXPaths.JSharpOBDELIXOutlookItemsPath(vsVersion), obdelixOLNewFolderForm_vsdir_FileName));
				FileInstaller.DeleteDir(VSADXPaths.JSharpOBDELIXOutlookItemsPath(vsVersion));
				#endregion forms
			}
		}
		/// <summary>
		/// Returns newName after writing, or an empty string when data is empty, in which case no
		/// folder or file is touched.
		/// </summary>
		internal static string RenderFile(string data, string newName, string[] template, string[] value) {
			Debug.WriteLine(newName, "ADXOLInstaller.RenderFile");
			FileStream fs = null;
			StreamWriter writer = null;
			if (data != string.Empty) {
				// Replacement runs once per entry of value, so template must have at least as many
				// entries; empty arrays leave data unchanged.
				for (int i = 0; i < value.Length; i++) {
					data = data.Replace(template[i], value[i]);
				}
				// Missing parent folders are created first, and FileMode.Create overwrites any
				// existing file of that name.
				if (!Directory.Exists(Path.GetDirectoryName(newName))) Directory.CreateDirectory(Path.GetDirectoryName(newName));
				fs = new FileStream(newName, FileMode.Create, FileAccess.Write);
				if (fs != null) {
					writer = new StreamWriter(fs);
					if (writer != null) {
						// Each semicolon-separated piece becomes its own line; for example, "a;b;"
						// writes "a", "b" and a final empty line.
						string[] dataSplit = data.Split(new char[]{';'});
						for (int i = 0; i < dataSplit.Length; i++) {
							writer.WriteLine(dataSplit[i]);
						}
						// Closing the StreamWriter flushes the text and also closes the underlying
						// FileStream.
						writer.Close();
					}
					fs.Close();
					return newName;
				}
			}
			return "";
		}
		#endregion internal Methods
		#region Fields
		/// <summary>
		/// These names are shared by the create and delete paths, so a file written under an old
		/// name is no longer removed by DeleteWizards after a rename.
		/// </summary>
		internal static string obdelixOLNewFolderForm_vsz_FileName = "ADXOLNewFolderForm.vsz";
		internal static string obdelixOLNewFolderForm_vsdir_FileName = "ADXOLNewFolderForm.vsdir";
		internal static string obdelixOLItems_vsdir_FileName = "ADXOLItems.vsdir";
		#endregion Fields
	}
}
