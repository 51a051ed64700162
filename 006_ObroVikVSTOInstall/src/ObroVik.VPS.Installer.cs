using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Configuration.Install;
using System.Configuration;
using System.Xml;
using System.Security;
using System.Resources;
using System.IO;

namespace ObroVik.VSTO.Install
{
	/// <summary>
	/// Holds every key opened along a path so that all of them can be closed together. Keys are
	/// closed only by IDisposable.Dispose or by the next OpenKey or CreateKey; the finalizer closes
	/// nothing.
	/// </summary>
	internal class ADXRegistry : IDisposable
	{
	
		private System.Collections.ArrayList keys = null;
		private Microsoft.Win32.RegistryKey rootKey = null;
		private Microsoft.Win32.RegistryKey currentKey = null;
		
		private ADXRegistry(Microsoft.Win32.RegistryKey rootKey)
		{
			this.rootKey = rootKey;
			keys = new System.Collections.ArrayList();
		}
		
		public static ADXRegistry ClassesRoot
		{
			get
			{
				return new ADXRegistry(Microsoft.Win32.Registry.ClassesRoot);
			}
		}

		public static ADXRegistry CurrentUser
		{
			get
			{
				return new ADXRegistry(Microsoft.Win32.Registry.CurrentUser);
			}
		}
		
		public static ADXRegistry LocalMachine
		{
			get
			{
				return new ADXRegistry(Microsoft.Win32.Registry.LocalMachine);
			}
		}

		public static ADXRegistry Users
		{
			get
			{
				return new ADXRegistry(Microsoft.Win32.Registry.Users);
			}
		}

		~ADXRegistry()
		{
			Dispose(false);
		}

		void IDisposable.Dispose()
		{	
			Dispose(true);
		}

		private void Dispose(Boolean disposing)
		{
			if (disposing)
				Free();
		}

		private void Free()
		{
			Microsoft.Win32.RegistryKey key;
			
			// Keys are closed deepest first, the reverse of the order they were opened in.
			for (int i = keys.Count - 1; i >= 0; i--)
			{
				key = keys[i] as Microsoft.Win32.RegistryKey;

				if (key != null)
				{
					key.Close();
					((IDisposable)key).Dispose();
				}
			}
			
			keys.Clear();
		}
		
		public Microsoft.Win32.RegistryKey CurrentKey
		{
			get
			{
				return currentKey;
			}
		}
		
		/// <summary>
		/// The new wrapper starts from the parent's CurrentKey, which the parent owns, so keep the
		/// parent undisposed while the child is in use.
		/// </summary>
		public static ADXRegistry OpenSubKey(ADXRegistry rootKey, String name, Boolean writable)
		{
			ADXRegistry newKey = new ADXRegistry(rootKey.CurrentKey);
			return newKey.OpenKey(name, writable);
		}

		public static ADXRegistry CreateSubKey(ADXRegistry rootKey, String name)
		{
			ADXRegistry newKey = new ADXRegistry(rootKey.CurrentKey);
			return newKey.CreateKey(name);
		}
		
		/// <summary>
		/// On any failure CurrentKey is null but this is still returned; callers must check
		/// CurrentKey.
		/// </summary>
		public ADXRegistry OpenKey(String name, Boolean writable)
		{
			currentKey = null;
			String[] keyNames = name.Split('\\');
			
			Free();
			
			if( keyNames.Length > 0 )
			{
				try
				{
					// The root key is never added to the list, so Free never closes it.
					currentKey = rootKey;
					
					for (int i = 0; i < keyNames.Length; i++)
					{
						currentKey = currentKey.OpenSubKey(keyNames[i], writable);
						
						if (currentKey != null)
							keys.Add(currentKey);
						else
							break;
					}
				}
				catch
				{
					// Any exception, for example missing access rights, is treated the same as a
					// missing key.
					currentKey = null;
				}

				if (currentKey == null)
					Free();
			}
			return this;
		}
		
		public ADXRegistry CreateKey(String name)
		{
			currentKey = null;
			String[] keyNames = name.Split('\\');
			
			Free();
			
			if( keyNames.Length > 0 )
			{
				try
				{
					currentKey = rootKey;
					
					for (int i = 0; i < keyNames.Length; i++)
					{
						currentKey = currentKey.CreateSubKey(keyNames[i]);
						
						if (currentKey != null)
							keys.Add(currentKey);
						else
							break;
					}
				}
				catch
				{
					currentKey = null;
				}

				if (currentKey == null)
					Free();
			}
			return this;
		}
	}

	[RunInstaller(true)]
	public class ADXAddinInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Values are powers of two so several hosts can be combined in one value.
		/// </summary>
		private enum ADXOfficeHostApp
		{
			ohaUnknown = 0,
			ohaExcel = 1,
		    ohaWord = 2,
			ohaOutlook = 4,
			ohaPowerPoint = 8,
			ohaAccess = 16,
			ohaProject = 32,
			ohaFrontPage = 64,
			ohaMapPoint = 128,
			ohaVisio = 256,
			ohaPublisher = 512,
			ohaInfoPath = 1024
		}
	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.BeforeRollback += new System.Configuration.Install.InstallEventHandler(this.ADXAddinInstaller_BeforeRollback);
			this.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.ADXAddinInstaller_BeforeUninstall);
			this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.ADXAddinInstaller_AfterInstall);
		}
		#endregion		

		public ADXAddinInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		private void ADXAddinInstaller_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			InstallAddin(this.Context.Parameters["Manifest"]);
		}

		private void ADXAddinInstaller_BeforeUninstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			try
			{
				// An empty or missing "Manifest" parameter makes UninstallAddin return without
				// doing anything.
				UninstallAddin(this.Context.Parameters["Manifest"]);
			}
			catch (Exception ex)
			{
				DoError(this, ex);
			}
		}

		private void ADXAddinInstaller_BeforeRollback(object sender, System.Configuration.Install.InstallEventArgs e)
		{
		}
		
		private void DoError(object sender, Exception e)
		{
			string message = "Error occured in the code of ObroVik Installer Library. "
				+ "See 'Details' section to get more detailed information about the error.";
			
			if (ADXExceptionManager.ShowDialog(
				string.Format("{0} error: the add-in installation has fired an exception. ", sender.GetType().FullName), 
				message, e, MessageBoxButtons.OKCancel, MessageBoxIcon.Error,
				ADXExceptionManager.UserErrorDefaultButton.Button3) 
				== DialogResult.Cancel)
			{
				// Cancel rethrows so the installer aborts; OK lets the uninstall continue.
				throw e; //the installation can be terminated
			}
		}

		private void InstallAddin(string manifestFullName)
		{
		}

		private void UninstallAddin(string manifestFullName)
		{
			#region extract info from the manifest

			if (manifestFullName == null || manifestFullName == string.Empty)
				return;

			if(! File.Exists(manifestFullName))
				return;

			XmlTextReader r = null;
			string assemblyName = string.Empty;
			string assemblyClass = string.Empty;

            try
            {
                r = new XmlTextReader(manifestFullName);
                // No resolver, so external DTDs and entities are not fetched while reading the
                // manifest.
                r.XmlResolver = null;
                r.MoveToContent();
                
                // MoveToContent leaves the reader on the root element and Read runs first, so
                // matching starts with the root's children.
                while (!r.EOF)
                {
                    r.Read();
                    
                    if (r.NodeType == XmlNodeType.Element)
                    {
                        if (Globals.CompareOBDELIXStrings(r.Name, "assemblyIdentity"))
                        {
                            if (r.AttributeCount > 0)
                            {
                                assemblyName = r.GetAttribute("name");
                            }
                            
                            // A later assemblyIdentity overwrites the name, so the one last seen
                            // before clrClassInvocation is used.
                            continue;
                        }
                        
                        if (Globals.CompareOBDELIXStrings(r.Name, "asmv2:clrClassInvocation"))
                        {
                            if (r.AttributeCount > 0)
                            {
                                assemblyClass = r.GetAttribute("class");
                                // Reading stops at the first clrClassInvocation that has
                                // attributes; one without attributes is skipped.
                                break;
                            }
                        }
                    }
                }
            }
			catch
			{
			}
			finally
			{
				if (r != null)
					r.Close();
			}

			// A parse error is swallowed above, so whatever was read before it is kept; both
			// values are needed to go on.
			if (assemblyName == string.Empty || assemblyClass == string.Empty)
				return;

			#endregion extract info from the manifest

			// load Add-in assembly
			string assemblyFullName = Path.Combine(
				Path.GetDirectoryName(manifestFullName), assemblyName);

			if (! File.Exists(assemblyFullName))
				return;

			Assembly loadedAssembly = Assembly.LoadFrom(assemblyFullName);
			
			Type adxModuleType = loadedAssembly.GetType(assemblyClass, false);
			if (adxModuleType == null)
				return;

            string adxModuleBaseTypeFullName = adxModuleType.BaseType.FullName;
            ADXOfficeHostApp ohApp = ADXOfficeHostApp.ohaUnknown;

            if (Globals.CompareOBDELIXStrings(
                adxModuleBaseTypeFullName,
                "Microsoft.Office.Tools.Outlook.Application"))
            {
                ohApp = ADXOfficeHostApp.ohaOutlook;
            }
            else if (Globals.CompareOBDELIXStrings(
                adxModuleBaseTypeFullName,
                "Microsoft.Office.Tools.AddIn"))
            {
                // Flags combine, giving 1|2|4|8|256|1024 = 1295.
                ohApp = ADXOfficeHostApp.ohaExcel | ADXOfficeHostApp.ohaWord | ADXOfficeHostApp.ohaOutlook
                    | ADXOfficeHostApp.ohaPowerPoint | ADXOfficeHostApp.ohaVisio | ADXOfficeHostApp.ohaInfoPath;
            }
            else
				return;


			// uninstalling
			Type addinType = null;
			Type[] types = loadedAssembly.GetTypes();

			// The host worked out from the module's base type is discarded here, so only the loop
			// below decides the value passed to UninstallControls.
			ohApp = ADXOfficeHostApp.ohaUnknown;
			
			for (int i = 0; i < types.Length; i++)
			{
				if (types[i].BaseType == null)
					continue;

				if (Globals.CompareOBDELIXStrings(types[i].BaseType.FullName, 
		    		"ObroVik.VSTO.ADXOutlookModule"))
					ohApp = ADXOfficeHostApp.ohaOutlook;

				else if (Globals.CompareOBDELIXStrings(types[i].BaseType.FullName, 
		    		"ObroVik.VSTO.ADXOutlookAddin"))
					ohApp = ADXOfficeHostApp.ohaOutlook;

				else if (Globals.CompareOBDELIXStrings(types[i].BaseType.FullName, 
		    		"ObroVik.VSTO.ADXExcelAddin"))
					ohApp = ADXOfficeHostApp.ohaExcel;

				else if (Globals.CompareOBDELIXStrings(types[i].BaseType.FullName, 
		    		"ObroVik.VSTO.ADXWordAddin"))
					ohApp = ADXOfficeHostApp.ohaWord;

				else if (Globals.CompareOBDELIXStrings(types[i].BaseType.FullName, 
		    		"ObroVik.VSTO.ADXPowerPointAddin"))
					ohApp = ADXOfficeHostApp.ohaPowerPoint;

				else if (Globals.CompareOBDELIXStrings(types[i].BaseType.FullName, 
		    		"ObroVik.VSTO.ADXVisioAddin"))
					ohApp = ADXOfficeHostApp.ohaVisio;

				else if (Globals.CompareOBDELIXStrings(types[i].BaseType.FullName, 
		    		"ObroVik.VSTO.ADXInfoPathAddin"))
					ohApp = ADXOfficeHostApp.ohaInfoPath;
				
				// The first type whose base type matches wins; later matching types are ignored.
				if (ohApp != ADXOfficeHostApp.ohaUnknown)
				{
					addinType = types[i];
					break;
				}
			}

			if (addinType == null)
				return;

			// The add-in type needs a public parameterless constructor.
			object addinObject = Activator.CreateInstance(addinType);
			
			// UninstallControls is found by name at run time and receives the host as an int, so
			// renaming it or changing its parameter type fails only during uninstall; exceptions
			// from it reach DoError through the BeforeUninstall handler.
			addinType.InvokeMember("UninstallControls", 
				BindingFlags.InvokeMethod, 
				null, addinObject, new object[] { (int)ohApp });
		}
	}

}
