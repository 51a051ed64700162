using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.ComponentModel.Design;

namespace PelteLor
{
	#region PelteLor
	/// <summary>
	/// Static helper class whose two entry points, AfterInstall and BeforeUninstall, are meant to
	/// mirror each other. Any file name, registry key or template group added on the install side
	/// needs a matching removal on the uninstall side, or it is left behind after uninstall.
	/// </summary>
	internal class InstallWorkflow
	{
		/// <summary>
		/// Relative path under the install folder to the wizard UI library for culture folder 1033;
		/// it is kept as a constant next to the other install paths.
		/// </summary>
		private const string resSubDir = "Bin\\Package\\VS2005\\1033\\ObroVik.VSTOWizardUI.dll";

		/// <summary>
		/// P/Invoke to the OLE automation RegisterTypeLib export. Because PreserveSig is false, a
		/// failing HRESULT is raised as an exception instead of being returned, so a caller must
		/// catch it to keep going.
		/// </summary>
		[DllImport("oleaut32.dll", EntryPoint = "RegisterTypeLib", CharSet = CharSet.Unicode, PreserveSig = false)]
		private static extern void RegisterTypeLib(
			System.Runtime.InteropServices.ComTypes.ITypeLib ptlib, 
			[MarshalAs(UnmanagedType.LPWStr)] 
			string szFullPath, 
			[MarshalAs(UnmanagedType.LPWStr)] 
			string szHelpDir);

		#region ExtractResource
        /// <summary>
        /// Copies one byte-array resource out of the resource set named by resource to fileName,
        /// overwriting any existing file. The AfterInstall template steps use it to drop the zipped
        /// 9.0 item templates into the ObroVik template folders.
        /// </summary>
        public static void ExtractResource(
            string resource,
            string name,
            string fileName)
        {
            FileStream stream = null;
            // Resources are looked up in the assembly that defines MainClass. A base name such as
            // "PelteLor.adxmodule-cs" must therefore match a .resources set embedded in that
            // assembly, or GetObject fails.
            ResourceManager resources =
                new ResourceManager(
                resource,
                typeof(MainClass).Assembly);
            // The cast requires the resource to be stored as binary data; a string or another
            // object type makes the cast throw before any file is opened.
            byte[] encResource = (byte[])resources.GetObject(name);
            try
            {
                // FileMode.Create truncates an existing file, so running the installer again
                // replaces the old zip instead of appending to it.
                stream = new FileStream(fileName, FileMode.Create);
                stream.Write(encResource, 0, encResource.Length);
            }
            finally
            {
                // The stream is closed in finally so that a failed write does not leave the target
                // file locked for the later steps that write into the same folder.
                if (stream != null)
                    stream.Close();
            }
        }
		#endregion	

		#region ProcessFile
		/// <summary>
		/// Starts exeFile hidden with the given argument string and blocks until it exits. The exit
		/// code is not read, so the caller cannot tell success from failure.
		/// </summary>
		public static void ProcessFile(
			string exeFile,
			string commandLine)
		{
			Process openFile = null;	
			try
			{
				openFile = new Process();
				openFile.StartInfo.FileName = exeFile;
				openFile.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				openFile.StartInfo.Arguments = commandLine;
				openFile.Start();
				// Waiting keeps the install steps in order: whatever the child process writes is
				// finished before the next step runs.
				openFile.WaitForExit();
			}
			finally
			{
				// Close and Dispose both run in finally, so the process handle is released even
				// when Start throws, for example because the file is missing.
				if (openFile != null)
				{
					openFile.Close();
					openFile.Dispose();
				}
			}
		}
		#endregion
        
		#region CompareOBDELIXStrings
		/// <summary>
		/// Case-insensitive equality under the invariant culture held in wizardLocalization. The
		/// flag checks such as vstudio90 == "1" therefore accept "1" regardless of culture. By
		/// String.Compare rules, two nulls compare equal and a null never equals a non-null string.
		/// </summary>
		public static bool CompareOBDELIXStrings(string str1, string str2)
		{
			if(String.Compare(str1, str2, true, InstallWorkflow.wizardLocalization) == 0)
				return true;
			else
				return false;
		}
		#endregion	
		#region IndexOfOBDELIXString
		/// <summary>
		/// Case-insensitive substring search under the invariant culture; it returns the zero-based
		/// position or -1. DeleteVSDIR and EditVSDIR use it to find .vsdir lines that mention a
		/// given .vsz file name.
		/// </summary>
		public static int IndexOfOBDELIXString(string source, string str)
		{
			return InstallWorkflow.wizardLocalization.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
		}
		#endregion
        #region UnregisterOBDELIXUtils

        /// <summary>
        /// Deletes the three ADXVSTOUtils ProgID keys, three CLSID keys and one TypeLib key from
        /// HKEY_CLASSES_ROOT. Every key is handled the same way: a read-only open to see whether it
        /// exists, then a recursive delete inside its own try, so a missing or locked key does not
        /// stop the remaining ones. The outer try keeps any remaining exception away from
        /// BeforeUninstall.
        /// </summary>
        private static void UnregisterOBDELIXUtils()
		{
			try 
			{
				bool need = false;
				// The code treats a null CurrentKey as a key that does not exist; the existence
				// test runs before the delete so that an absent key never reaches
				// DeleteSubKeyTree.
				using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("ADXVSTOUtils.DTTools", false))
					if(key.CurrentKey != null)
						need = true;

				if(need)
				{
					try
					{ 
						// ProgID keys sit directly under the root, so they are deleted through
						// Microsoft.Win32.Registry.ClassesRoot instead of an opened parent key.
						Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree("ADXVSTOUtils.DTTools");
					}
					catch {}
				}

				need = false;
				using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("ADXVSTOUtils.TemplateGenerator", false))
					if(key.CurrentKey != null)
						need = true;
				
				if(need)
				{  
					try
					{ 
						Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree("ADXVSTOUtils.TemplateGenerator");
					}
					catch {}
				}

				need = false;
				using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("ADXVSTOUtils.WizardGenerator", false))
					if(key.CurrentKey != null)
						need = true;
				
				if(need)
				{  
					try
					{ 
						Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree("ADXVSTOUtils.WizardGenerator");
					}
					catch {}
				}

				need = false;
				// CLSID entries cannot be deleted from the root by a nested path here. The code
				// first checks the full path, then opens the CLSID parent for writing and deletes
				// the GUID subkey from it.
				using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{B46C6CAA-9C85-4C8B-AFCA-B90F43DB91A7}", false))
					if(key.CurrentKey != null)
						need = true;

				if(need)
				{
					try
					{
						// The parent is opened writable (second argument true), which
						// DeleteSubKeyTree needs on the parent key; the inner try lets a failing
						// delete pass silently.
						using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID", true))
							if(key.CurrentKey != null)
								try{key.CurrentKey.DeleteSubKeyTree("{B46C6CAA-9C85-4C8B-AFCA-B90F43DB91A7}");}catch{}
					}
					catch {}
				}

				need = false;
				using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{2F856BCA-3CBB-4F61-AADB-D8F52A7DBCB9}", false))
					if(key.CurrentKey != null)
						need = true;

				if(need)
				{
					try
					{
						using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID", true))
							if(key.CurrentKey != null)
								try{key.CurrentKey.DeleteSubKeyTree("{2F856BCA-3CBB-4F61-AADB-D8F52A7DBCB9}");}catch{}
					}
					catch {}
				}

				need = false;
				using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{40AC7AA8-8FB3-467E-A6FB-466866071F1D}", false))
					if(key.CurrentKey != null)
						need = true;

				if(need)
				{
					try
					{
						using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID", true))
							if(key.CurrentKey != null)
								try{key.CurrentKey.DeleteSubKeyTree("{40AC7AA8-8FB3-467E-A6FB-466866071F1D}");}catch{}
					}
					catch {}
				}

				need = false;
				// Same check-and-delete pattern for the type library registration under TypeLib.
				using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("TypeLib\\{D31813BD-46A4-4819-90A9-510D31FD194D}", false))
					if(key.CurrentKey != null)
						need = true;

				if(need)
				{
					try
					{
						using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("TypeLib", true))
							if(key.CurrentKey != null)
								try{key.CurrentKey.DeleteSubKeyTree("{D31813BD-46A4-4819-90A9-510D31FD194D}");}catch{}
					}
					catch {}
				}
			} 
			catch {}
		}

        #endregion

        #region BeforeUnistall
        /// <summary>
        /// Undoes AfterInstall before the package files are removed. It waits for Visual Studio to
        /// close, uninstalls the assemblies, removes the COM keys, deletes the installed template
        /// files and the template group IDs for each selected and installed version, strips the
        /// add-in entry from the project .vsdir file, and finally runs devenv /setup. vstudio80 and
        /// vstudio90 select versions when they equal "1".
        /// </summary>
        public static void BeforeUninstall(string installPath,
		string vstudio80, string vstudio90)
		{			
			string tmpV = string.Empty;
			string obdelixBinFolder = Path.Combine(installPath, "Bin");

			bool retry;
			object appObject;

			// Loops while a Visual Studio automation object can be found. Each pass resets retry
			// to true, so the loop ends on the first pass that finds no running instance; Cancel
			// leaves it by throwing.
			do
			{
				retry = true;
				appObject = null;
				try
				{
					// GetActiveObject throws when no instance with that ProgID is registered as
					// running; the empty catch turns that into appObject staying null. The 8.0
					// check runs whatever the vstudio80 flag says.
					appObject = Marshal.GetActiveObject("VisualStudio.DTE.8.0");
				}
				catch {}
			
				// The 9.0 instance is only checked when the 8.0 one was not found and vstudio90
				// selects 9.0.
				if(appObject == null && CompareOBDELIXStrings(vstudio90, "1"))
				{
					try
					{
						appObject = Marshal.GetActiveObject("VisualStudio.DTE.9.0");
					}
					catch {}
				}
			
				if(appObject != null)
				{
					// Setting retry to false makes the while condition repeat the check. The COM
					// reference is released first so the running instance is not kept alive by
					// this process while the message box is shown.
					retry = false;
					Marshal.ReleaseComObject(appObject);

					if(MessageBox.Show("You have Visual Studio .NET running at the moment. Please close the application.",
						"ObroVik for VSTO", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) ==
						DialogResult.Cancel)
					{
						// Cancel aborts the whole uninstall with an exception, so none of the
						// later removal steps run.
						throw new ApplicationException("The uninstallation process has been canceled.");
					}
				}
			}while(!retry);

			// Each assembly and wizard uninstall has its own try, so a failure in one, such as an
			// assembly already gone, does not skip the others. They all run before the COM keys
			// and files are removed.
			try 
			{				
				OBDELIXUninstaller.AssemblyUninstall(Path.Combine(
					obdelixBinFolder, "ObroVik.VSTO.Design.dll"));
			}
			catch {}

			try 
			{
				OBDELIXUninstaller.AssemblyUninstall(Path.Combine(
					obdelixBinFolder, "ObroVik.VSTO.dll"));
			}
			catch {}

			try 
			{
				OBDELIXUninstaller.WizardUninstall(Path.Combine(
					obdelixBinFolder, @"Package\VS2005\ObroVik.VSTOWizard.dll"));
			}
			catch {}

			try 
			{
				OBDELIXUninstaller.VSTO3WizardUninstall(Path.Combine(
					obdelixBinFolder, @"Package\VS2005\ObroVik.VSTO3Wizard.dll"));
			}
			catch {}
			
			// The COM registrations are removed after the assemblies are uninstalled and before
			// any files are deleted.
			UnregisterOBDELIXUtils();

			// Only ObroVik.VSTO.dll is deleted from Bin here; the other files in that folder are
			// left in place.
			if(Directory.Exists(obdelixBinFolder))
			{
				DeleteFile(Path.Combine(obdelixBinFolder, "ObroVik.VSTO.dll"));
			}

			tmpV = string.Empty;

			// Builds a ';'-separated list of the selected versions. With both flags "1" the result
			// is "8.0;9.0"; with only vstudio90 it is "9.0"; with neither it stays empty and the
			// template cleanup is skipped.
			if(InstallWorkflow.CompareOBDELIXStrings(vstudio80, "1"))
			{
				tmpV += "8.0";
			}
			
			if(InstallWorkflow.CompareOBDELIXStrings(vstudio90, "1"))
			{
				if(tmpV != string.Empty) tmpV += ";";
				tmpV += "9.0";
			}

			if(tmpV != string.Empty)
			{
				// Splitting gives the per-version loop; for "8.0;9.0" the loop runs twice, 8.0
				// first.
				string[] vsInstructions = tmpV.Split(new char[]{';'});
				for(int i = 0; i < vsInstructions.Length; i++)
				{
					string installedVsDir = "";
					string vsVersion = vsInstructions[i];
					// A version that is selected but whose registry key has no InstallDir is
					// skipped. installedVsDir receives that folder for the add-in template cleanup
					// further down.
					if(!CheckInstalledVSVersion(vsVersion, ref installedVsDir)) continue;
					{
						string tmpTemplatesCsPath = GetVCShartItemsTemplatesPath(vsVersion);					
						string tmpTemplatesVbPath = GetVBItemsTemplatesPath(vsVersion);
						string tmpChromeItemsTemplatesPath = GetChromeItemsTemplatesPath(vsVersion);

						if(tmpTemplatesCsPath != string.Empty)
						{
							// Only 9.0 has the zipped item templates under
							// InstallDir\ItemTemplates\<language>\ObroVik, which AfterInstall
							// extracted; that whole folder, including every build-number
							// subfolder, is removed recursively.
							if(Globals.CompareADXStrings(vsVersion, "9.0"))
							{
								using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0", false))			
									if(key2.CurrentKey != null)
									{
										// tmpV is reused as scratch for InstallDir. This is safe
										// because the version list was already split into
										// vsInstructions before the loop started.
										tmpV = (string)key2.CurrentKey.GetValue("InstallDir", string.Empty);
										if(tmpV != string.Empty)
										{
											string fullpath = Path.Combine(tmpV, @"ItemTemplates\CSharp\ObroVik");
											if(Directory.Exists(fullpath))
											{
												try
												{
													Directory.Delete(fullpath, true);
												}
												catch {}
											}
										}
									}
								// Removes ",OBDELIXItems" from the same three project GUIDs that
								// AfterInstall passed to RegisterTemplateGroupId for C#.
								UnregisterTemplateGroupId("{147FB6A7-F239-4523-AE65-B6A4E49B361F}");
								UnregisterTemplateGroupId("{2A80E3CB-96C2-4EF3-B099-DB3316C95EB3}");
								UnregisterTemplateGroupId("{6E5EA054-14B1-4b94-B572-EC515AE24E91}");
							}

							// Deletes the .vsz wizard files and the .vsdir index that AfterInstall
							// rendered into the C# item template folder; DeleteFile ignores files
							// that are absent.
							DeleteFile(Path.Combine(tmpTemplatesCsPath, "ADXVSTOModuleWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesCsPath, "OBDELIXClickOnceModuleWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesCsPath, "ADXVSTOOlOptionsPageWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesCsPath, "ADXVSTOOlItemsEventsWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesCsPath, "ADXVSTOOlFoldersEventsWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesCsPath, "ADXVSTOOlItemEventsWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesCsPath, "CSharpADXVSTOItems.vsdir"));
							// Modules and Outlook subfolders are removed with force so that all
							// their contents go, even files this installer did not create.
							DeleteDirectory(Path.Combine(tmpTemplatesCsPath, @"ObroVikVSTOItems\Modules"), true);
							DeleteDirectory(Path.Combine(tmpTemplatesCsPath, @"ObroVikVSTOItems\Outlook"), true);
							DeleteFile(Path.Combine(tmpTemplatesCsPath, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"));
							// The parent folder is deleted without force after its own .vsdir file
							// is gone, so it disappears only when no other files remain directly
							// in it.
							DeleteDirectory(Path.Combine(tmpTemplatesCsPath, @"ObroVikVSTOItems"), false);
						}

						// Same cleanup for the VB template folder, mirroring the C# branch with
						// the VB .vsdir name and the VB template group GUIDs.
						if(tmpTemplatesVbPath != string.Empty)
						{
							if(Globals.CompareADXStrings(vsVersion, "9.0"))
							{
								using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0", false))			
									if(key2.CurrentKey != null)
									{
										tmpV = (string)key2.CurrentKey.GetValue("InstallDir", string.Empty);
										if(tmpV != string.Empty)
										{
											string fullpath = Path.Combine(tmpV, @"ItemTemplates\VisualBasic\ObroVik");
											if(Directory.Exists(fullpath))
											{
												try
												{
													Directory.Delete(fullpath, true);
												}
												catch {}
											}
										}
									}
								UnregisterTemplateGroupId("{04D02946-0DBE-48F9-8383-8B75A5B7BA34}");
								UnregisterTemplateGroupId("{2606E7C9-5071-4B63-9A83-C66A32B1669F}");
								UnregisterTemplateGroupId("{66FE057A-6BD5-4a46-8060-3C3E596574A0}");
							}

							DeleteFile(Path.Combine(tmpTemplatesVbPath, "ADXVSTOModuleWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesVbPath, "OBDELIXClickOnceModuleWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesVbPath, "ADXVSTOOlOptionsPageWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesVbPath, "ADXVSTOOlItemsEventsWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesVbPath, "ADXVSTOOlFoldersEventsWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesVbPath, "ADXVSTOOlItemEventsWiz.vsz"));
							DeleteFile(Path.Combine(tmpTemplatesVbPath, "vbprojectADXVSTOitems.vsdir"));
							DeleteDirectory(Path.Combine(tmpTemplatesVbPath, @"ObroVikVSTOItems\Modules"), true);
							DeleteDirectory(Path.Combine(tmpTemplatesVbPath, @"ObroVikVSTOItems\Outlook"), true);
							DeleteFile(Path.Combine(tmpTemplatesVbPath, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"));
							DeleteDirectory(Path.Combine(tmpTemplatesVbPath, @"ObroVikVSTOItems"), false);
						}

						// The Chrome folder gets no ModuleWiz, no ClickOnce wizard and no Modules
						// subfolder, matching the files AfterInstall writes there. The
						// ADXVSTOOFRWiz.vsz file that AfterInstall writes for 9.0 is not among the
						// deletions.
						if(tmpChromeItemsTemplatesPath != string.Empty)
						{
							DeleteFile(Path.Combine(tmpChromeItemsTemplatesPath, @"ADXVSTOOlOptionsPageWiz.vsz"));
							DeleteFile(Path.Combine(tmpChromeItemsTemplatesPath, @"ADXVSTOOlItemsEventsWiz.vsz"));
							DeleteFile(Path.Combine(tmpChromeItemsTemplatesPath, @"ADXVSTOOlFoldersEventsWiz.vsz"));
							DeleteFile(Path.Combine(tmpChromeItemsTemplatesPath, @"ADXVSTOOlItemEventsWiz.vsz"));
							DeleteFile(Path.Combine(tmpChromeItemsTemplatesPath, @"ADXVSTOItems.vsdir"));
							DeleteDirectory(Path.Combine(tmpChromeItemsTemplatesPath, @"ObroVikVSTOItems\Outlook"), true);
							DeleteFile(Path.Combine(tmpChromeItemsTemplatesPath, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"));
							DeleteDirectory(Path.Combine(tmpChromeItemsTemplatesPath, @"ObroVikVSTOItems"), false);
						}

						if(installedVsDir != string.Empty)
						{
							// The project-level add-in wizard is only handled for 9.0, the same
							// condition AfterInstall uses when writing it.
							if(Globals.CompareADXStrings(vsVersion, "9.0"))
							{	
								string vsolTemplatesPath = Path.Combine(installedVsDir, @"Extensibility Projects");
								// The "Extensibility Projects" folder is preferred, with
								// "SolutionTemplates" as the fallback. AfterInstall uses the same
								// order, so both sides act on the same folder.
								if(!Directory.Exists(vsolTemplatesPath)) vsolTemplatesPath = Path.Combine(installedVsDir, @"SolutionTemplates");
								if(Directory.Exists(vsolTemplatesPath))
								{
									try
									{
										if(File.Exists(Path.Combine(vsolTemplatesPath, "ADXVSTOAddin.vsz")))
											File.Delete(Path.Combine(vsolTemplatesPath, "ADXVSTOAddin.vsz"));
									}
									catch {}
									// Drops every line of the add-in .vsdir that mentions
									// ADXVSTOAddin.vsz and keeps the rest. The file is shared, so
									// it is edited rather than deleted.
									DeleteVSDIR(Path.Combine(vsolTemplatesPath, "VSTO Add-in Projects.vsdir"), new string[]
									{"ADXVSTOAddin.vsz"});
								}
							}
						}
					}
				}
			}

			// devenv /setup runs hidden and is awaited for each selected and installed version,
			// after all files and keys have changed. Errors from starting it are swallowed.
			if(InstallWorkflow.CompareOBDELIXStrings(vstudio80, "1"))
			{
				// CheckInstalledVSVersion overwrites tmpV with that version's InstallDir, the
				// folder that holds devenv.exe.
				if(CheckInstalledVSVersion("8.0", ref tmpV))
				{
					if(tmpV != string.Empty)
					{
						string devenv = Path.Combine(tmpV, "devenv.exe");
						if(File.Exists(devenv))
						{
							try
							{
								Process openFile = new Process();
								openFile.StartInfo.FileName = devenv;
								openFile.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
								openFile.StartInfo.Arguments = "/setup";
								openFile.Start();
								openFile.WaitForExit();
							}
							catch {}
						}
					}
				}
			}

			if(InstallWorkflow.CompareOBDELIXStrings(vstudio90, "1"))
			{
				if(CheckInstalledVSVersion("9.0", ref tmpV))
				{
					if(tmpV != string.Empty)
					{
						string devenv = Path.Combine(tmpV, "devenv.exe");
						if(File.Exists(devenv))
						{
							try
							{
								Process openFile = new Process();
								openFile.StartInfo.FileName = devenv;
								openFile.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
								openFile.StartInfo.Arguments = "/setup";
								openFile.Start();
								openFile.WaitForExit();
							}
							catch {}
						}
					}
				}
			}
		}
        #endregion

        #region AfterInstall
        /// <summary>
        /// Installs the templates and registrations. A late-bound wizard generator object supplies
        /// the text for every .vsz and .vsdir file by index; the text is written into the C#, VB
        /// and Chrome item template folders of each selected and installed version. The 9.0-only
        /// zips are extracted and template group IDs registered, the 9.0 add-in project wizard is
        /// added, then the assemblies are registered and devenv /setup runs. A failure from
        /// CreateObject or an activation failure ends the install.
        /// </summary>
        public static void AfterInstall(
			string installPath,
			string vstudio80, string vstudio90)
		{
			string obdelixBinFolder = Path.Combine(installPath, "Bin");			
			object obdelix;
			// Late binding through Interaction.CreateObject needs no compile-time reference. It
			// requires the ADXVSTOUtils.WizardGenerator ProgID to be registered already, which
			// makes this the first step; if the ProgID is missing, CreateObject throws.
			obdelix = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTOUtils.WizardGenerator");

			// A return value of 2 from IsRegistered means the library is not activated; it stops
			// the install with an error.
			if(Convert.ToInt32(obdelix.GetType().InvokeMember("IsRegistered",
				BindingFlags.InvokeMethod, null, obdelix, null)) == 2)
			{
				MessageBox.Show("ObroVik library is not activated!", "ObroVik for VSTO",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				throw new Exception("ObroVik library is not activated!");
			}

			// Same version-list construction as in BeforeUninstall: "8.0", "9.0" or "8.0;9.0"
			// depending on which flags equal "1".
			string tmpV = string.Empty;
			if(InstallWorkflow.CompareOBDELIXStrings(vstudio80, "1"))
			{
				tmpV += "8.0";
			}
			
			if(InstallWorkflow.CompareOBDELIXStrings(vstudio90, "1"))
			{
				if(tmpV != string.Empty) tmpV += ";";
				tmpV += "9.0";
			}

			if(tmpV != string.Empty)
			{
				string[] vsInstructions = tmpV.Split(new char[]{';'});
				for(int i = 0; i < vsInstructions.Length; i++)
				{
					string installedVsDir = "";
					string vsVersion = vsInstructions[i];
					// Versions without an InstallDir are skipped, so a flag alone does not create
					// template files for a Visual Studio version that is not installed.
					if(!CheckInstalledVSVersion(vsVersion, ref installedVsDir)) continue;
					{
						// Derives a second GUID from the package GUID by adding one to its last
						// byte; the %RESOURCES% placeholder in the .vsdir text is later replaced
						// with it.
						byte[] obdelixPackageGuid = GuidList.guidVSTOPackagePkg.ToByteArray();
						// The byte arithmetic wraps in the default unchecked context. A last byte
						// of 0x0A becomes 0x0B, so a braced GUID ending in "0A}" ends in "0B}",
						// and 0xFF wraps to 0x00. Guid(byte[]) puts byte 15 in the last two hex
						// digits of the string form.
						obdelixPackageGuid[15] += 1; 
						Guid templatePackageGuid = new Guid(obdelixPackageGuid);

						string tmpTemplatesCsPath = GetVCShartItemsTemplatesPath(vsVersion);					
						string tmpTemplatesVbPath = GetVBItemsTemplatesPath(vsVersion);
						string tmpChromeItemsTemplatesPath = GetChromeItemsTemplatesPath(vsVersion);

						if(tmpTemplatesCsPath != string.Empty)
						{
							if(Globals.CompareADXStrings(vsVersion, "9.0"))
							{
								// The build number is taken from the name, not the data, of the
								// first non-empty value under Setup\VS\BuildNumber. The loop skips
								// the unnamed default value, whose name is empty.
								string buildVersion = string.Empty;
								using(OBDELIXRegistry keyBuild = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0" +
									"\\Setup\\VS\\BuildNumber", false))	
									if(keyBuild.CurrentKey != null)
									{
										string[] bNames = keyBuild.CurrentKey.GetValueNames();
										if(bNames.Length > 0)
										{
											for(int ii = 0; ii < bNames.Length; ii++)
											{
												if(!string.IsNullOrEmpty(bNames[ii]))
												{
													buildVersion = bNames[ii];
													break;
												}
											}
										}
									}

								// Without a build number nothing is extracted, but the template
								// group IDs below are still registered.
								if(!string.IsNullOrEmpty(buildVersion))
								{
									using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0", false))			
										if(key2.CurrentKey != null)
										{
											tmpV = (string)key2.CurrentKey.GetValue("InstallDir", string.Empty);
											if(tmpV != string.Empty)
											{
												// Zips go to
												// InstallDir\ItemTemplates\CSharp\ObroVik\<build>.
												// BeforeUninstall deletes the ObroVik folder as a
												// whole, so any build subfolder is removed with it.
												string fullpath = Path.Combine(tmpV, @"ItemTemplates\CSharp\ObroVik\" + buildVersion);

												if(!Directory.Exists(fullpath))
													Directory.CreateDirectory(fullpath);

												// The existence test after CreateDirectory guards
												// the extraction; if the folder could not be made,
												// no zip is written.
												if(Directory.Exists(fullpath))
												{
													// Each resource set and name pair must exist in the
													// resources of MainClass's assembly. The zip names
													// on disk are fixed here and are independent of the
													// resource names.
													ExtractResource("PelteLor.adxmodule-cs", "adxmodule_cs", 
														Path.Combine(fullpath, "OBDELIXModule.zip"));
													ExtractResource("PelteLor.clickoncemodule-cs", "clickoncemodule_cs", 
														Path.Combine(fullpath, "ClickOnceModule.zip"));
													ExtractResource("PelteLor.optionspage-cs", "optionspage_cs", 
														Path.Combine(fullpath, "OptionsPage.zip"));
													ExtractResource("PelteLor.outlookfolderseventsclass-cs", "outlookfolderseventsclass_cs", 
														Path.Combine(fullpath, "OutlookFoldersEventsClass.zip"));
													ExtractResource("PelteLor.outlookitemeventsclass-cs", "outlookitemeventsclass_cs", 
														Path.Combine(fullpath, "OutlookItemEventsClass.zip"));
													ExtractResource("PelteLor.outlookitemseventsclass-cs", "outlookitemseventsclass_cs", 
														Path.Combine(fullpath, "OutlookItemsEventsClass.zip"));
												}
											}
										}
								}

								// Adds ",OBDELIXItems" to the template group list of three 9.0
								// project GUIDs; BeforeUninstall removes it from the same three.
								RegisterTemplateGroupId("{147FB6A7-F239-4523-AE65-B6A4E49B361F}");
								RegisterTemplateGroupId("{2A80E3CB-96C2-4EF3-B099-DB3316C95EB3}");
								RegisterTemplateGroupId("{6E5EA054-14B1-4b94-B572-EC515AE24E91}");
							}

							// GetItemData is called with (index, 0); the first argument selects
							// which file text comes back. For the C# folder the indices map to
							// files as follows: 0 ModuleWiz, 4 OptionsPage, 5 ItemsEvents, 6
							// FoldersEvents, 7 ItemEvents, 9 ClickOnce, 1 root .vsdir, 2
							// ObroVikVSTOItems .vsdir, 3 Modules .vsdir and 8 Outlook .vsdir.
							object[] args = {0,0};
							// Convert.ToString turns a null result into an empty string, so an
							// index for which the object returns nothing is skipped by the empty
							// check instead of throwing.
							string templateData = Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							// The .vsz files take no placeholder replacement; the empty arrays
							// make RenderFile's replacement loop run zero times.
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesCsPath, "ADXVSTOModuleWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 4;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesCsPath, "ADXVSTOOlOptionsPageWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 5;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesCsPath, "ADXVSTOOlItemsEventsWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 6;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesCsPath, "ADXVSTOOlFoldersEventsWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 7;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesCsPath, "ADXVSTOOlItemEventsWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 9;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesCsPath, "OBDELIXClickOnceModuleWiz.vsz"), new string[]
							{}, new string[]
							{});
						
							args[0] = 1;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								// %SAFE_EXT% becomes the file extension for the language: "cs"
								// here, "vb" in the VB branch and "pas" in the Chrome branch.
								templateData = templateData.Replace("%SAFE_EXT%", "cs");
								// %RESOURCES% becomes the derived template GUID in braced "B"
								// form, as returned by Globals.ToUpperADXString. RenderFile then
								// writes each ';'-separated part of the text as its own line.
								RenderFile(templateData, Path.Combine(tmpTemplatesCsPath, "CSharpADXVSTOItems.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}

							args[0] = 2;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								templateData = templateData.Replace("%SAFE_EXT%", "cs");
								RenderFile(templateData, Path.Combine(tmpTemplatesCsPath, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}

							args[0] = 3;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								templateData = templateData.Replace("%SAFE_EXT%", "cs");
								// RenderFile creates the Modules subfolder when it is missing, so
								// this write works on a first install.
								RenderFile(templateData, Path.Combine(tmpTemplatesCsPath, @"ObroVikVSTOItems\Modules\modules.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}

							args[0] = 8;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								templateData = templateData.Replace("%SAFE_EXT%", "cs");
								RenderFile(templateData, Path.Combine(tmpTemplatesCsPath, @"ObroVikVSTOItems\Outlook\outlook.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}
						}

						// The VB branch repeats the C# steps with VB resources, the VB template
						// group GUIDs, the VB root .vsdir name and extension "vb".
						if(tmpTemplatesVbPath != string.Empty)
						{
							if(Globals.CompareADXStrings(vsVersion, "9.0"))
							{
								string buildVersion = string.Empty;
								using(OBDELIXRegistry keyBuild = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0" +
									"\\Setup\\VS\\BuildNumber", false))	
									if(keyBuild.CurrentKey != null)
									{
										string[] bNames = keyBuild.CurrentKey.GetValueNames();
										if(bNames.Length > 0)
										{
											for(int ii = 0; ii < bNames.Length; ii++)
											{
												if(!string.IsNullOrEmpty(bNames[ii]))
												{
													buildVersion = bNames[ii];
													break;
												}
											}
										}
									}

								if(!string.IsNullOrEmpty(buildVersion))
								{
									using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0", false))			
										if(key2.CurrentKey != null)
										{
											tmpV = (string)key2.CurrentKey.GetValue("InstallDir", string.Empty);
											if(tmpV != string.Empty)
											{
												string fullpath = Path.Combine(tmpV,@"ItemTemplates\VisualBasic\ObroVik\" + buildVersion);

												if(!Directory.Exists(fullpath))
													Directory.CreateDirectory(fullpath);

												if(Directory.Exists(fullpath))
												{
													ExtractResource("PelteLor.adxmodule-vb", "adxmodule_vb", 
														Path.Combine(fullpath, "OBDELIXModule.zip"));
													ExtractResource("PelteLor.clickoncemodule-vb", "clickoncemodule_vb", 
														Path.Combine(fullpath, "ClickOnceModule.zip"));
													ExtractResource("PelteLor.optionspage-vb", "optionspage_vb", 
														Path.Combine(fullpath, "OptionsPage.zip"));
													ExtractResource("PelteLor.outlookfolderseventsclass-vb", "outlookfolderseventsclass_vb", 
														Path.Combine(fullpath, "OutlookFoldersEventsClass.zip"));
													ExtractResource("PelteLor.outlookitemeventsclass-vb", "outlookitemeventsclass_vb", 
														Path.Combine(fullpath, "OutlookItemEventsClass.zip"));
													ExtractResource("PelteLor.outlookitemseventsclass-vb", "outlookitemseventsclass_vb", 
														Path.Combine(fullpath, "OutlookItemsEventsClass.zip"));
												}
											}
										}
								}

								RegisterTemplateGroupId("{04D02946-0DBE-48F9-8383-8B75A5B7BA34}");
								RegisterTemplateGroupId("{2606E7C9-5071-4B63-9A83-C66A32B1669F}");
								RegisterTemplateGroupId("{66FE057A-6BD5-4a46-8060-3C3E596574A0}");
							}

							// Same index sequence as the C# branch; only the target folder and the
							// root .vsdir file name differ.
							object[] args = {0,0};
							string templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesVbPath, "ADXVSTOModuleWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 4;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesVbPath, "ADXVSTOOlOptionsPageWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 5;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesVbPath, "ADXVSTOOlItemsEventsWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 6;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesVbPath, "ADXVSTOOlFoldersEventsWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 7;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesVbPath, "ADXVSTOOlItemEventsWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 9;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpTemplatesVbPath, "OBDELIXClickOnceModuleWiz.vsz"), new string[]
							{}, new string[]
							{});
						
							args[0] = 1;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								templateData = templateData.Replace("%SAFE_EXT%", "vb");
								RenderFile(templateData, Path.Combine(tmpTemplatesVbPath, "vbprojectADXVSTOitems.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}

							args[0] = 2;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								templateData = templateData.Replace("%SAFE_EXT%", "vb");
								RenderFile(templateData, Path.Combine(tmpTemplatesVbPath, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}

							args[0] = 3;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								templateData = templateData.Replace("%SAFE_EXT%", "vb");
								RenderFile(templateData, Path.Combine(tmpTemplatesVbPath, @"ObroVikVSTOItems\Modules\modules.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}

							args[0] = 8;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								templateData = templateData.Replace("%SAFE_EXT%", "vb");
								RenderFile(templateData, Path.Combine(tmpTemplatesVbPath, @"ObroVikVSTOItems\Outlook\outlook.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}
						}

						// chrome templates
						if(tmpChromeItemsTemplatesPath != string.Empty)
						{
							// The Chrome folder starts at index 4. Indices 0, 9 and 3 (ModuleWiz,
							// ClickOnce and Modules) are not written there.
							object[] args = {4,0};
							string templateData = Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpChromeItemsTemplatesPath, "ADXVSTOOlOptionsPageWiz.vsz"), new string[]
							{}, new string[]
							{});


							args[0] = 5;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpChromeItemsTemplatesPath, "ADXVSTOOlItemsEventsWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 6;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpChromeItemsTemplatesPath, "ADXVSTOOlFoldersEventsWiz.vsz"), new string[]
							{}, new string[]
							{});

							args[0] = 7;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
								RenderFile(templateData, Path.Combine(tmpChromeItemsTemplatesPath, "ADXVSTOOlItemEventsWiz.vsz"), new string[]
							{}, new string[]
							{});

							// Index 10, written as ADXVSTOOFRWiz.vsz, is requested only for 9.0
							// and only in the Chrome folder.
							if(Globals.CompareADXStrings(vsVersion, "9.0"))
							{
								args[0] = 10;
								args[1] = 0;
								templateData= Convert.ToString(obdelix.GetType().InvokeMember(
									"GetItemData", BindingFlags.InvokeMethod,
									null, obdelix, args), CultureInfo.InvariantCulture);
								if(templateData != string.Empty)
									RenderFile(templateData, Path.Combine(tmpChromeItemsTemplatesPath, "ADXVSTOOFRWiz.vsz"), new string[]
								{}, new string[]
								{});
							}
						
							args[0] = 1;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								templateData = templateData.Replace("%SAFE_EXT%", "pas");
								RenderFile(templateData, Path.Combine(tmpChromeItemsTemplatesPath, "ADXVSTOItems.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}

							args[0] = 2;
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								templateData = templateData.Replace("%SAFE_EXT%", "pas");
								RenderFile(templateData, Path.Combine(tmpChromeItemsTemplatesPath, @"ObroVikVSTOItems\ObroVikVSTOItems.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}

							// do not install Module support for the Chrome projects!

							args[0] = 8;
							// Index 8 writes the Outlook .vsdir with extension "pas"; no Modules
							// .vsdir is written for Chrome.
							args[1] = 0;
							templateData= Convert.ToString(obdelix.GetType().InvokeMember(
								"GetItemData", BindingFlags.InvokeMethod,
								null, obdelix, args), CultureInfo.InvariantCulture);
							if(templateData != string.Empty)
							{
								templateData = templateData.Replace("%SAFE_EXT%", "pas");
								RenderFile(templateData, Path.Combine(tmpChromeItemsTemplatesPath, @"ObroVikVSTOItems\Outlook\outlook.vsdir"), new string[]
								{"%RESOURCES%"}, new string[]
								{Globals.ToUpperADXString(templatePackageGuid.ToString("B"))});
							}
						}

						// VSOl wizards
						if(Globals.CompareADXStrings(vsVersion, "9.0") &&
							(installedVsDir != string.Empty))
						{		
							// The add-in project wizard folder is chosen in the same order as in
							// BeforeUninstall: "Extensibility Projects" if it exists, otherwise
							// "SolutionTemplates". Nothing is written when neither exists.
							string vsolTemplatesPath = Path.Combine(installedVsDir, @"Extensibility Projects");
							if(!Directory.Exists(vsolTemplatesPath)) vsolTemplatesPath = Path.Combine(installedVsDir, @"SolutionTemplates");
							if(Directory.Exists(vsolTemplatesPath))
							{
								object[] args = {0,0};
								// GetProjectData, not GetItemData, supplies the project-level
								// texts: index 0 is the .vsz body and index 1 the .vsdir entries.
								string templateData = Convert.ToString(obdelix.GetType().InvokeMember(
									"GetProjectData", BindingFlags.InvokeMethod,
									null, obdelix, args), CultureInfo.InvariantCulture);

								// %INSTALLPATH% is replaced with the Bin folder so that the wizard
								// file points at the installed binaries. RenderFile writes nothing
								// if the text is empty.
								RenderFile(templateData, Path.Combine(vsolTemplatesPath, "ADXVSTOAddin.vsz"), new string[]
								{"%INSTALLPATH%"}, new string[]
								{obdelixBinFolder});


								args[0] = 1;
								args[1] = 0;
								string vsdirData = Convert.ToString(obdelix.GetType().InvokeMember(
									"GetProjectData", BindingFlags.InvokeMethod,
									null, obdelix, args), CultureInfo.InvariantCulture);
								// EditVSDIR first removes any existing lines that mention
								// ADXVSTOAddin.vsz and then appends the new entries, so a repeated
								// install replaces its lines instead of adding duplicates.
								EditVSDIR(vsdirData, Path.Combine(vsolTemplatesPath, "VSTO Add-in Projects.vsdir"), "%RESOURCES%",
									Globals.ToUpperADXString(templatePackageGuid.ToString("B")), new string[]
								{"ADXVSTOAddin.vsz"});
							}	
						}
					}
				}
			}

			// The COM object is released once all template text has been read, before the
			// assemblies are registered.
			if(obdelix != null)
				Marshal.ReleaseComObject(obdelix);

			// Registration runs after the template files are in place: the two Bin assemblies are
			// added to the GAC, the VSTOWizard is registered for COM, and the VSTO3Wizard is added
			// to the GAC only when it is absent. An exception from any of these ends AfterInstall
			// before devenv /setup runs.
			AssemblyRegistration(installPath, "ObroVik.VSTO");
			AssemblyRegistration(installPath, "ObroVik.VSTO.Design");
			WizardRegistration(installPath, "ObroVik.VSTOWizard");
			Wizard3Registration(installPath, "ObroVik.VSTO3Wizard");

			if(InstallWorkflow.CompareOBDELIXStrings(vstudio80, "1"))
			{
				try
				{
					// Unlike BeforeUninstall, this reads InstallDir straight from the version key
					// instead of calling CheckInstalledVSVersion. The outer try makes any registry
					// error skip this step silently.
					using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\8.0", false))			
						if(key2.CurrentKey != null)
						{
							tmpV = (string)key2.CurrentKey.GetValue("InstallDir", string.Empty);
							if(tmpV != string.Empty)
							{
								string devenv = Path.Combine(tmpV, "devenv.exe");
								if(File.Exists(devenv))
								{
									// registering the toolbox support
									try
									{
										Process openFile = new Process();
										openFile.StartInfo.FileName = devenv;
										openFile.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
										openFile.StartInfo.Arguments = "/setup";
										openFile.Start();
										openFile.WaitForExit();
									}
									catch {}
								}
							}
						}

				}
				catch{}
			}

			if(InstallWorkflow.CompareOBDELIXStrings(vstudio90, "1"))
			{
				try
				{
					using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0", false))			
						if(key2.CurrentKey != null)
						{
							tmpV = (string)key2.CurrentKey.GetValue("InstallDir", string.Empty);
							if(tmpV != string.Empty)
							{
								string devenv = Path.Combine(tmpV, "devenv.exe");
								if(File.Exists(devenv))
								{
									// registering the toolbox support
									try
									{
										Process openFile = new Process();
										openFile.StartInfo.FileName = devenv;
										openFile.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
										openFile.StartInfo.Arguments = "/setup";
										openFile.Start();
										openFile.WaitForExit();
									}
									catch {}
								}
							}
						}

				}
				catch{}
			}
		}
		#endregion

		#region GetChromeItemsTemplatesPath
		/// <summary>
		/// Returns ItemTemplatesDir from the 8.0 or 9.0 Projects key for the GUID used in the
		/// Chrome branches, or empty when the key is missing or the read throws. An empty result
		/// makes both AfterInstall and BeforeUninstall skip the Chrome templates.
		/// </summary>
		private static string GetChromeItemsTemplatesPath(string vsVersion)
		{
			try 
			{
				using(OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" +
					vsVersion + "\\Projects\\{656346D9-4656-40DA-A068-22D5425D4639}", false))

					if(key.CurrentKey != null)
					{
						string path = (string) key.CurrentKey.GetValue("ItemTemplatesDir", string.Empty);
						return path;
					}
			}
			catch {}
			return string.Empty;
		}
		#endregion

		#region RegisterTemplateGroupId
		/// <summary>
		/// Adds ",OBDELIXItems" to TemplateGroupIDs(VsTemplate) under the 9.0 Projects key for
		/// guid. An existing value "A,B" becomes "A,B,OBDELIXItems". A missing key, an empty value,
		/// or a value in which Globals.IndexOfADXString already finds the token is left as is, so
		/// repeated installs do not add the token twice.
		/// </summary>
		private static void RegisterTemplateGroupId(string guid)
		{
			using(OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0" +
				"\\Projects\\" + guid, true))
				if(key.CurrentKey != null)
				{
					string groupIds = (string) key.CurrentKey.GetValue("TemplateGroupIDs(VsTemplate)", string.Empty);
					// An empty value is never turned into ",OBDELIXItems", since that would start
					// the list with a comma.
					if(!string.IsNullOrEmpty(groupIds) && Globals.IndexOfADXString(groupIds, "OBDELIXItems") == -1)
					{
						groupIds += ",OBDELIXItems";
						key.CurrentKey.SetValue("TemplateGroupIDs(VsTemplate)", groupIds);
					}
				}
		}
		#endregion

		#region UnregisterTemplateGroupId
		/// <summary>
		/// Reverses RegisterTemplateGroupId for one project GUID under the 9.0 key; a missing key
		/// or value is a no-op.
		/// </summary>
		private static void UnregisterTemplateGroupId(string guid)
		{
			using(OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0" +
				"\\Projects\\" + guid, true))
				if(key.CurrentKey != null)
				{
					string groupIds = (string) key.CurrentKey.GetValue("TemplateGroupIDs(VsTemplate)", string.Empty);
					if(!string.IsNullOrEmpty(groupIds) && Globals.IndexOfADXString(groupIds, "OBDELIXItems") >= 0)
					{
						// Only the ",OBDELIXItems" form with a leading comma is removed, matching
						// how RegisterTemplateGroupId appends it. The presence test is
						// case-insensitive but Replace is not, so a differently cased entry is
						// detected but not removed.
						groupIds = groupIds.Replace(",OBDELIXItems", string.Empty);
						key.CurrentKey.SetValue("TemplateGroupIDs(VsTemplate)", groupIds);
					}
				}
		}
		#endregion

		#region DeleteFile
		/// <summary>
		/// Deletes a file if it exists and ignores any error, such as a locked or read-only file;
		/// the cleanup callers rely on it never throwing.
		/// </summary>
		public static void DeleteFile(string fileName)
		{
			if(File.Exists(fileName))
			{
				try
				{
					File.Delete(fileName);
				}
				catch{}
			}
		}
		#endregion

		#region DeleteDirectory
		/// <summary>
		/// With force, deletes the folder and everything under it. Without force, it deletes only
		/// when the folder has no files directly inside; GetFiles does not look into subfolders, so
		/// subfolders holding files do not block the delete. Missing folders and errors are
		/// ignored.
		/// </summary>
		public static void DeleteDirectory(string dirPath, bool force)
		{
			if(Directory.Exists(dirPath))
			{
				try
				{
					if (force)
						Directory.Delete(dirPath, true);
					else
					{
						// The delete is still recursive in this branch, so it also removes any
						// subfolders of a folder with no files at its top level.
						if(Directory.GetFiles(dirPath).Length == 0)
							Directory.Delete(dirPath, true);
					}
				}
				catch {}
			}
		}
		#endregion
        #region DeleteVSDIR

        /// <summary>
        /// Rewrites a .vsdir file without the lines that mention any of the criteria,
        /// case-insensitively, and without blank lines. The output goes to a "tmp"-prefixed file in
        /// the same folder and is copied back over the original. If nothing is left, the original
        /// is left unchanged. A missing file is a no-op.
        /// </summary>
        private static void DeleteVSDIR(string vsFile, string[] criteria)
		{
			FileStream fsIn = null;
			FileStream fsOut = null;
			StreamReader srIn = null;
			StreamWriter swOut = null;

			string tmpFile;
			string tmpString;
			string tmpString2;

			bool asciiTest;
			bool mustReplace;
			int i;

			if(File.Exists(vsFile))
			{
				fsIn = new FileStream(vsFile, FileMode.Open, FileAccess.Read);
				tmpFile = Path.GetFileName(vsFile);
				// The temporary file sits next to the original, so for "X\VSTO Add-in
				// Projects.vsdir" it is "X\tmpVSTO Add-in Projects.vsdir". This keeps the later
				// copy within one volume.
				tmpFile = Path.GetDirectoryName(vsFile) + @"\tmp" + tmpFile;
				fsOut = new FileStream(tmpFile, FileMode.Create, FileAccess.Write);

				if(fsIn != null && fsOut != null)
				{
					tmpString = "";
					tmpString2 = "";
					asciiTest = false;

					srIn = new StreamReader(fsIn);
					swOut = new StreamWriter(fsOut);

					if(srIn != null && swOut != null)
					{						
						srIn.BaseStream.Seek(0, SeekOrigin.Begin);
						// Peek returns -1 at the end of the stream, so the loop reads every line
						// once.
						while(srIn.Peek() > -1)
						{
                            tmpString2 = srIn.ReadLine();
							
							mustReplace = false;
							for(i = 0; i < criteria.Length; i++)
							{
								// Any one criterion matching anywhere in the line drops it; with
								// criteria {"ADXVSTOAddin.vsz"}, a line "..\ADXVSTOADDIN.VSZ|..."
								// is dropped too.
								if(InstallWorkflow.IndexOfOBDELIXString(tmpString2, criteria[i]) >= 0)
								{
									mustReplace =  true;
									break;
								}
							}

							if(!mustReplace && tmpString2.Trim() != string.Empty)
							{
								tmpString += tmpString2;
								// A newline is added only when more input follows, so for kept
								// lines "a" and "b" the result is "a\r\nb". The file ends without
								// a trailing newline unless the input's last line was dropped.
								if(srIn.Peek() > -1 )tmpString += swOut.NewLine;
							}
						}

						if(tmpString != string.Empty)
						{
							swOut.Write(tmpString);
							asciiTest = true;
						}

						srIn.Close();
						swOut.Close();
					}

					fsIn.Close();
					fsOut.Close();

					// asciiTest is true only when some text was written. The file is replaced only
					// when at least one line survived, so a file emptied by the criteria is not
					// overwritten.
					if(asciiTest)
					{
						File.Copy(tmpFile, vsFile, true);
						
						try
						{
							File.Delete(tmpFile);
						}
						catch {}
					}
				}
			}
		}
        #endregion

        #region RenderFile
        /// <summary>
        /// Replaces each template[i] with value[i] in data, then writes data to newName with each
        /// ';'-separated part on its own line. Missing folders are created and an existing file is
        /// overwritten. Returns newName, or "" without touching the disk when data is empty.
        /// template must have at least as many entries as value.
        /// </summary>
        private static string RenderFile(
            string data,
            string newName,
            string[] template,
            string[] value)
		{
			FileStream fsOut = null;
			StreamWriter swOut = null;

            if (data != string.Empty)
            {
                // Replacements are applied in array order, so a later value can be affected by an
                // earlier replacement; with single-entry arrays, as in every call shown, order
                // does not matter.
                for (int i = 0; i < value.Length; i++)
                    data = data.Replace(template[i], value[i]);

                // Creating the parent folder here lets callers write into subfolders such as
                // ObroVikVSTOItems\Outlook on a first install.
                if (!Directory.Exists(Path.GetDirectoryName(newName)))
                    Directory.CreateDirectory(Path.GetDirectoryName(newName));

                fsOut = new FileStream(newName, FileMode.Create, FileAccess.Write);

                if (fsOut != null)
                {
                    swOut = new StreamWriter(fsOut);

                    if (swOut != null)
                    {
                        // Character 59 is ';'. Text "a;b;c" becomes three lines, and a ';' inside
                        // a template value would split that value as well. Each line, including
                        // the last, is followed by the writer's newline.
                        string[] ss = data.Split(new char[] { (char)59 });
                        for (int i = 0; i < ss.Length; i++)
                            swOut.WriteLine(ss[i]);
                        swOut.Close();
                    }
                    fsOut.Close();
                    return newName;
                }
            }
            return "";
        }
        #endregion

        #region EditVSDIR
        /// <summary>
        /// Merges entries into a shared .vsdir file. Existing lines are kept unless they match a
        /// criterion or are blank, each followed by a newline. Then data is split on ';' and each
        /// part is appended as a line with template replaced by value. Writing goes through a
        /// "tmp"-prefixed file that is then copied over vsFile.
        /// </summary>
        private static void EditVSDIR(string data,
		string vsFile,
		string template,
		string value,
		string[] criteria)
		{
			FileStream fsIn = null;
			FileStream fsOut = null;
			StreamReader srIn = null;
			StreamWriter swOut = null;

			// OpenOrCreate means a missing .vsdir is created empty, so the result then holds only
			// the new entries.
			fsIn = new FileStream(vsFile, FileMode.OpenOrCreate, FileAccess.Read);

			string tmpFile = Path.GetFileName(vsFile);
			tmpFile = Path.GetDirectoryName(vsFile) + @"\tmp" + tmpFile;
			fsOut = new FileStream(tmpFile, FileMode.Create, FileAccess.Write);

			if(fsIn != null && fsOut != null)
			{
				string tmpString = "";
				string tmpString2 = "";
				bool asciiTest = false;

				srIn = new StreamReader(fsIn);
				swOut = new StreamWriter(fsOut);

				if(srIn != null && swOut != null)
				{						
					srIn.BaseStream.Seek(0, SeekOrigin.Begin);
					while(srIn.Peek() > -1)
					{
						tmpString2 = srIn.ReadLine();
							
						bool mustReplace = false;
						for(int i = 0; i < criteria.Length; i++)
						{
							if(InstallWorkflow.IndexOfOBDELIXString(tmpString2, criteria[i]) >= 0)
							{
								mustReplace =  true;
								break;
							}
						}

						if(!mustReplace && tmpString2.Trim() != string.Empty)
						{
							tmpString += tmpString2;
							// Every kept line gets a newline, unlike DeleteVSDIR, so the appended
							// entries always start on a new line.
							tmpString += swOut.NewLine;
						}
					}

					swOut.Write(tmpString);

					// Split on ';' as in RenderFile; each part becomes one .vsdir line, with
					// %RESOURCES% replaced by the template GUID in the call from AfterInstall.
					string[] ss = data.Split(new char[]{(char)59});
					for(int i = 0; i < ss.Length; i++)
						swOut.WriteLine(ss[i].Replace(template, value));

					asciiTest = true;

					srIn.Close();
					swOut.Close();
				}

				fsIn.Close();
				fsOut.Close();

				// Unlike DeleteVSDIR, the copy back always happens once the streams were opened,
				// because the new entries are always written.
				if(asciiTest)
				{
					File.Copy(tmpFile, vsFile, true);
						
					try
					{
						File.Delete(tmpFile);
					}
					catch {}
				}
			}
		}
        #endregion
        #region CheckInstalledVSVersion
        /// <summary>
        /// Returns true and sets installDir when HKLM
        /// Software\Microsoft\VisualStudio\&lt;version&gt; has a non-empty InstallDir. When the key
        /// exists but InstallDir is empty, installDir is set to "" and false is returned; any
        /// registry error also yields false.
        /// </summary>
        private static bool CheckInstalledVSVersion(string version, ref string installDir)
		{
			try
			{
				using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + version, false))
					if(key2.CurrentKey != null)
					{
						installDir = (string) key2.CurrentKey.GetValue("InstallDir", string.Empty);
						if(installDir != string.Empty) 
							return true;
					}
			}
			catch {}
			return false;
		}
		#endregion
        #region GetVSLatestVersion
        /// <summary>
        /// Probes 9.0, 8.0, 7.1 and 7.0 in that order and returns the first version with a
        /// non-empty InstallDir, with installDir set to it. Returns "" if none qualifies; in that
        /// case installDir holds whatever the last existing key gave.
        /// </summary>
        private static string GetVSLatestVersion(ref string installDir)
		{
			try
			{
				using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\9.0", false))
					if(key2.CurrentKey != null)
					{
						installDir = (string) key2.CurrentKey.GetValue("InstallDir", string.Empty);
						if(installDir != string.Empty) 
							return "9.0";
					}
			}
			catch {}

			try
			{
				using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\8.0", false))
					if(key2.CurrentKey != null)
					{
						installDir = (string) key2.CurrentKey.GetValue("InstallDir", string.Empty);
						if(installDir != string.Empty) 
							return "8.0";
					}
			}
			catch {}

			try
			{
				using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.1", false))
					if(key2.CurrentKey != null)
					{
						installDir = (string) key2.CurrentKey.GetValue("InstallDir", string.Empty);
						if(installDir != string.Empty) 
							return "7.1";
					}
			}
			catch {}

			try
			{
				using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.0", false))
					if(key2.CurrentKey != null)
					{
						installDir = (string) key2.CurrentKey.GetValue("InstallDir", string.Empty);
						if(installDir != string.Empty) 
							return "7.0";
					}
			}
			catch {}

			return string.Empty;
		}
		#endregion
        #region GetInstalledVSVersions
        /// <summary>
        /// Builds a ';'-separated list of every version from 7.0 to 9.0 that has a non-empty
        /// InstallDir, oldest first; with 8.0 and 9.0 installed the result is "8.0;9.0". Each probe
        /// has its own try, so one failing key does not hide the others.
        /// </summary>
        private static string GetInstalledVSVersions()
		{
			string installed = string.Empty;

			try
			{
				using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.0", false))
					if(key2.CurrentKey != null)
					{
						string installDir = (string) key2.CurrentKey.GetValue("InstallDir", string.Empty);
						if(installDir != string.Empty) 
						{
							installed += "7.0";
						}
					}
			}
			catch {}

			try
			{
				using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\7.1", false))
					if(key2.CurrentKey != null)
					{
						string installDir = (string) key2.CurrentKey.GetValue("InstallDir", string.Empty);
						if(installDir != string.Empty) 
						{
							if(installed != string.Empty) installed += ";";
							installed += "7.1";
						}
					}
			}
			catch {}

			try
			{
				using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\8.0", false))
					if(key2.CurrentKey != null)
					{
						string installDir = (string) key2.CurrentKey.GetValue("InstallDir", string.Empty);
						if(installDir != string.Empty) 
						{
							if(installed != string.Empty) installed += ";";
							installed += "8.0";
						}
					}
			}
			catch {}

			try
			{
				using(OBDELIXRegistry key2 = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\9.0", false))
					if(key2.CurrentKey != null)
					{
						string installDir = (string) key2.CurrentKey.GetValue("InstallDir", string.Empty);
						if(installDir != string.Empty) 
						{
							if(installed != string.Empty) installed += ";";
							installed += "9.0";
						}
					}
			}
			catch {}
			return installed;
		}
        #endregion

        #region GetVCShartItemsTemplatesPath
        /// <summary>
        /// Returns ItemTemplatesDir from the Projects key for the GUID used in the C# branches, or
        /// "" when it is missing. A value that is not a string throws on the cast, which the catch
        /// also turns into "".
        /// </summary>
        private static string GetVCShartItemsTemplatesPath(string vsVersion)
		{
			try 
			{
				using(OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" +
					vsVersion + "\\Projects\\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", false))
					if(key.CurrentKey != null)
					{
						string path = (string) key.CurrentKey.GetValue("ItemTemplatesDir", string.Empty);
						return path;
					}
			}
			catch {}
			return string.Empty;
		}
        #endregion

        #region GetVBItemsTemplatesPath
        /// <summary>
        /// Same lookup as the C# item path, but for the GUID used in the VB branches.
        /// </summary>
        private static string GetVBItemsTemplatesPath(string vsVersion)
		{
			try 
			{
				using(OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" +
					vsVersion + "\\Projects\\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", false))
					if(key.CurrentKey != null)
					{
						string path = (string) key.CurrentKey.GetValue("ItemTemplatesDir", string.Empty);
						return path;
					}
			}
			catch {}
			return string.Empty;
		}
        #endregion

        #region GetVCSharpProjectsTemplatesPath
        /// <summary>
        /// Reads ProjectTemplatesDir instead of ItemTemplatesDir from the same key as the C# item
        /// path; returns "" on any failure.
        /// </summary>
        private static string GetVCSharpProjectsTemplatesPath(string vsVersion)
		{
			try 
			{
				using(OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" +
					vsVersion + "\\Projects\\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", false))
					if(key.CurrentKey != null)
					{
						string path = (string) key.CurrentKey.GetValue("ProjectTemplatesDir", string.Empty);
						return path;
					}
			}
			catch {}
			return string.Empty;
		}
        #endregion

        #region GetVBProjectsTemplatesPath
        /// <summary>
        /// Reads ProjectTemplatesDir from the key used in the VB branches; returns "" on any
        /// failure.
        /// </summary>
        private static string GetVBProjectsTemplatesPath(string vsVersion)
		{
			try 
			{
				using(OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" +
					vsVersion + "\\Projects\\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", false))
					if(key.CurrentKey != null)
					{
						string path = (string) key.CurrentKey.GetValue("ProjectTemplatesDir", string.Empty);
						return path;
					}
			}
			catch {}
			return string.Empty;
		}
        #endregion

        #region IsProductInstalled
        /// <summary>
        /// True when the key for fullName under SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 for
        /// VSTO holds any value whose data equals frameworkVersion, case-insensitively.
        /// AfterInstall's AssemblyRegistration creates that key with no values, so such a key alone
        /// yields false.
        /// </summary>
        private static bool IsProductInstalled(string frameworkVersion, string fullName)
		{
			try
			{
				using(OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\ObroVik\\InstalledProducts\\" + 
					"ObroVik 2009 for VSTO" + "\\" + fullName, false))
					if(key.CurrentKey != null)
					{
						string[] vNames = key.CurrentKey.GetValueNames();
						for(int i = 0; i < vNames.Length; i++)
						{
							if(CompareOBDELIXStrings(((string) key.CurrentKey.GetValue(vNames[i], string.Empty)), frameworkVersion))
							{
								return true;
							}
						}
					}
			}
			catch {}
			return false;
		}
		#endregion

		#region SetFullPathForMscoree
		/// <summary>
		/// For each COM-visible type in the assembly, points the InprocServer32 default value of
		/// its CLSID at the full path of mscoree.dll. It uses the system folder when mscoreePath is
		/// empty, otherwise mscoreePath. Each type is handled in its own try, so one failure does
		/// not stop the rest.
		/// </summary>
		private static void SetFullPathForMscoree(Assembly assembly, 
			RegistrationServices regService, 
			string mscoreePath)
		{
			Guid clsidGuid = Guid.Empty;
			string progIdKey;
			string fullProgIdKey;

			// Only types that RegistrationServices would register are visited, which matches what
			// RegisterAssembly wrote in WizardRegistration.
			Type[] types = regService.GetRegistrableTypesInAssembly(assembly);
			foreach (Type type in types)
			{
				try
				{
					clsidGuid = type.GUID;
					progIdKey = regService.GetProgIdForType(type);
					// Types without a GUID or without a ProgID are skipped, since their registry
					// entries cannot be matched.
					if ((clsidGuid != System.Guid.Empty) && (progIdKey != string.Empty))
					{
						// Guid.ToString() gives the form without braces, so the braces are added
						// to build keys like CLSID\{...}\ProgID.
						using(OBDELIXRegistry key = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + 
								clsidGuid.ToString() + "}\\ProgID", false))
							if(key.CurrentKey != null)
							{
								fullProgIdKey = (string) key.CurrentKey.GetValue("", string.Empty);
								// The CLSID key is only changed when its ProgID default value
								// matches this type's ProgID, case-insensitively, so a CLSID
								// registered for another class is left alone.
								if (CompareOBDELIXStrings(fullProgIdKey, progIdKey))
								{
									using(OBDELIXRegistry key2 = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + 
										clsidGuid.ToString() +
										"}\\InprocServer32", true))
										if(key2 != null)
										{
											// Environment.SpecialFolder.System resolves to the
											// Windows system folder, so the result is a full path
											// such as <system folder>\mscoree.dll instead of the
											// bare file name.
											if(mscoreePath == string.Empty)
												key2.CurrentKey.SetValue("", Path.Combine(
													Environment.GetFolderPath(Environment.SpecialFolder.System),
													"mscoree.dll"));
											else
												key2.CurrentKey.SetValue("", Path.Combine(mscoreePath, "mscoree.dll"));
										}
								}
							}
					}
				}
				catch {}
			}
		}
		#endregion

		#region WizardRegistration
        /// <summary>
        /// Loads the named assembly from Bin\Package\VS2005, registers its COM types, then rewrites
        /// their InprocServer32 paths. This is the assembly that BeforeUninstall passes to
        /// WizardUninstall.
        /// </summary>
        private static void WizardRegistration(
            string installPath,
            string aseemblyName)
        {
            string tmpInstallPath = Path.Combine(installPath,
                @"Bin\Package\VS2005");
            Assembly assembly =
                Assembly.LoadFrom(Path.Combine(tmpInstallPath, aseemblyName + ".dll"));
            RegistrationServices regService =
                new RegistrationServices();
            // SetCodeBase records the file location in the registry, so COM can load the assembly
            // from the install folder without the GAC. The boolean result is not used; the mscoree
            // step runs either way.
            if (regService.RegisterAssembly(assembly, AssemblyRegistrationFlags.SetCodeBase))
            {
            }
            SetFullPathForMscoree(assembly, regService, String.Empty);
        }
        #endregion
        #region Wizard3Registration
        /// <summary>
        /// Adds the named assembly from Bin\Package\VS2005 to the GAC unless GACInstall.IsInstalled
        /// already reports its full name. LoadFrom is done first so that the full name, including
        /// version and key token, can be checked.
        /// </summary>
        private static void Wizard3Registration(string installPath,
			string aseemblyName)
		{
			string tmpInstallPath =
				Path.Combine(installPath, @"Bin\Package\VS2005");
			Assembly assembly =
				Assembly.LoadFrom(
				Path.Combine(tmpInstallPath, aseemblyName + ".dll"));

			if (!GACInstall.IsInstalled(assembly.FullName))
			{
				GACInstall.AddAssemblyToCache(
					Path.Combine(
					tmpInstallPath, aseemblyName + ".dll"),
					Path.Combine(
					tmpInstallPath, aseemblyName + ".dll"));
			}
		}
		#endregion
        #region AssemblyRegistration

        /// <summary>
        /// Adds a Bin assembly to the GAC through GACInstall, then creates an empty marker key
        /// named after the assembly's full name under SOFTWARE\ObroVik\InstalledProducts\ObroVik
        /// 2009 for VSTO in HKLM. LoadFrom throws if the file is missing, which ends AfterInstall.
        /// </summary>
        private static void AssemblyRegistration(
            string installPath,
            string aseemblyName)
        {
            string tmpInstallPath = Path.Combine(installPath, @"Bin");
            Assembly assembly =
                Assembly.LoadFrom(
                Path.Combine(tmpInstallPath, aseemblyName + ".dll"));

            if (assembly != null)
            {
                GACInstall.AddAssemblyToCache(
                    Path.Combine(tmpInstallPath, aseemblyName + ".dll"),
                    Path.Combine(tmpInstallPath, aseemblyName + ".dll"));

                // The using block only ensures the created key is disposed. The marker has no
                // values, so IsProductInstalled would not match it against a framework version.
                using (OBDELIXRegistry key =
                    OBDELIXRegistry.LocalMachine.CreateKey(
                    "SOFTWARE\\ObroVik\\InstalledProducts\\" +
                    "ObroVik 2009 for VSTO" + "\\" + assembly.FullName))
                {
                }
            }
        }

        #endregion

        /// <summary>
        /// Invariant culture used by CompareOBDELIXStrings and IndexOfOBDELIXString, so flag and
        /// file-name comparisons give the same result on every system locale. As a static field
        /// initializer it is set before any static method of the class runs.
        /// </summary>
        private static CultureInfo wizardLocalization = CultureInfo.InvariantCulture;

		/// <summary>
		/// Public list of 41 source file names, held as data for other code to read.
		/// </summary>
		public static string[] vstoSourceFiles = new string[]
		{
			"OBDELIXAddinModule.cs",
			"OBDELIXBuiltInControl.cs",
			"OBDELIXCollections.cs",
			"OBDELIXCommandBar.cs",
			"OBDELIXCommandBarButton.cs",
			"OBDELIXCommandBarComboBox.cs",
			"OBDELIXCommandBarControl.cs",
			"OBDELIXCommandBarDropDownList.cs",
			"OBDELIXCommandBarEdit.cs",
			"OBDELIXCommandBarPopup.cs",
			"OBDELIXCustomCommandBarComboBox.cs",
			"OBDELIXErrorForm.cs",
			"OBDELIXExcelModule.cs",
			"OBDELIXExceptionManager.cs",
			"OBDELIXHostSinkHelpers.cs",
			"OBDELIXOlExplorerCommandBar.cs",
			"OBDELIXOlFolderPage.cs",
			"OBDELIXOlInspectorCommandBar.cs",
			"OBDELIXOlPropertyPage.cs",
			"OBDELIXOutlookModule.cs",
			"OBDELIXKeyboardShortcut.cs",
			"OBDELIXWordModule.cs",
			"Common.cs",
			"Interfaces.cs",
			"OBDELIXOlBarGroup.cs",
			"OBDELIXOlBarShortcut.cs",
			"OBDELIXOlBarShortcutManager.cs",
			"OBDELIXCommandBarAdvancedControl.cs",
			"OBDELIXActionPane.cs",
			"OBDELIXExcelAddin.cs",
			"OBDELIXInfoPathAddin.cs",
			"OBDELIXOutlookAddin.cs",
			"OBDELIXPowerPointAddin.cs",
			"OBDELIXRibbonSupport.cs",
			"OBDELIXTaskPane.cs",
			"OBDELIXVisioAddin.cs",
			"OBDELIXWordAddin.cs",
			"OBDELIXContextMenu.cs",
			"OBDELIXMainMenu.cs",
			"OBDELIXOlExplorerMainMenu.cs",
			"OBDELIXOlInspectorMainMenu.cs",
		};
	}

	#endregion
}
