/*
 * Registers and unregisters a .NET assembly for COM interop and reports failures through
 * OBDELIXExceptionManager.DoError. The internal methods take a product index and a file path: the
 * index-based wrappers forward to the private implementations only for Consts.index_2003 or
 * "2005", while RegisterComponent checks only that the file exists. Registration can set the COM
 * entry's code base, point each class's InprocServer32 entry at mscoree.dll, write an InstallDir
 * value, export a type library and add the assembly to the GAC. Unregistration reverses the COM
 * registration and deletes the per-assembly registry keys child first, then the parent.
 * UnRegisterComponent also removes the type library and the GAC entry depending on the GAC
 * reference count.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;  
using Microsoft.Win32;
namespace ObroVik.OL
{
	/// <summary>
	/// Summary description for AssemblyInstaller.
	/// </summary>
	public class AssemblyInstaller
	{
		#region Constructor
			public AssemblyInstaller()
		{
		}
		#endregion

		#region Fields

		internal static string regADXOLFMProductName = "OBDELIXOlFormsManager";


		#endregion


		#region Internals

		/// <summary>
		/// The index argument is not read; the flags pass straight through to the private overload
		/// along with the assembly's folder.
		/// </summary>
		internal static  bool RegisterComponent(string index, string assemblyFullName, bool pGAC, bool pCOM,          bool pMSCoree, bool pTypeLib, bool pCodeBase, bool pOBDELIX, bool pOBDELIXInstallDir, 
          out string exceptionMessage)
		{
			exceptionMessage = string.Empty;
			string InstallDir = Path.GetDirectoryName(assemblyFullName); 
			if(!File.Exists(assemblyFullName))
			{
				exceptionMessage = "The " + Path.GetFileName(assemblyFullName) + " file is not found. May be you are using the Registration Key of another product.";  
				return false;
			}

			// Errors inside registration are reported by DoError rather than returned, so true
			// here means only that the file was found.
			RegisterComponent(assemblyFullName, pGAC, pCOM, 
				pMSCoree, pTypeLib, pCodeBase, pOBDELIX , pOBDELIXInstallDir, InstallDir);
			return true;
		} 

		/// <summary>
		/// An index that matches neither value does nothing.
		/// </summary>
		internal static  void UnRegisterComponent(string index, string assemblyFullName)
		{
			if (index == Consts.index_2003) 
			{ 
				UnRegisterComponent(assemblyFullName); 
			}
			if (index == "2005")
			{ 
			  UnRegisterComponent(assemblyFullName); 
			}	
		} 

		/// <summary>
		/// The private overload is called without a type library and with an empty install path, so
		/// no InstallDir value is written.
		/// </summary>
		internal static  void RegisterAssembly(string index,  string assemblyFullName)	
		{
			if (index == Consts.index_2003) 
			{ 
				RegisterAssembly(assemblyFullName, false, string.Empty);
			}
			if (index == "2005")
			{
				RegisterAssembly(assemblyFullName, false, string.Empty);
			}	
		} 

		internal static  void UnRegisterAssembly(string index, string assemblyFullName)
		{	
			if (index == Consts.index_2003) 
			{
				UnRegisterAssembly(assemblyFullName);	
			}
			if (index == "2005")
			{ 
			    UnRegisterAssembly(assemblyFullName);
			}	
		} 

		#endregion

		#region Component register and unregister implimentation.

		private static  void RegisterComponent(string AssemblyFullName, bool pGAC, bool pCOM, 
			bool pMSCoree, bool pTypeLib, bool pCodeBase, bool pOBDELIX, bool pOBDELIXInstallDir, string InstallDir)
		{ 

			if(AssemblyFullName != null) 
			{ 
				Assembly _Assembly = null; 
				RegistrationServices regService = new RegistrationServices();
				// LoadFrom sits outside the try, so a load failure reaches the caller instead of
				// DoError.
				_Assembly = Assembly.LoadFrom(AssemblyFullName);
				try 
				{ 
					bool successful = false;
					// When pCOM is false, the flow skips straight to the GAC step.
					if (pCOM)
					{
						if (pCodeBase)
						{
							successful = regService.RegisterAssembly(_Assembly, AssemblyRegistrationFlags.SetCodeBase);
							if (successful)
							{
							}
						}
						else
						{
							successful = regService.RegisterAssembly(_Assembly, AssemblyRegistrationFlags.None);
							if (successful)
							{
							}
						}
						if (successful)
						{
							if (pMSCoree)
							{
								// An empty path makes SetFullPathForMscoree use the system folder.
								SetFullPathForMscoree(_Assembly, regService, string.Empty);
							}
							if(pOBDELIX)
							{
								RegistryKey rkInstall = null;
								try
								{ 
									// Each OpenSubKey in the chain returns null for a missing key,
									// and the next call on that null throws into the catch, which
									// leaves rkInstall null. The last key is opened writable so
									// SetValue can work.
									rkInstall = Registry.LocalMachine.CreateSubKey(Consts.SWKey)
										.OpenSubKey(Consts.CompanyName).OpenSubKey(Consts.InsProdKey).OpenSubKey(_Assembly.FullName).OpenSubKey(_Assembly.FullName, true);
								}
								catch
								{
									rkInstall = null;
								}
								if(rkInstall != null)
								{
									if (pOBDELIXInstallDir)
									{
										string rPath = Path.GetDirectoryName(AssemblyFullName);
										rkInstall.SetValue("InstallDir", rPath); 
									}
									rkInstall.Close();
								}
							}
						}
						else
							throw new System.ApplicationException("The assembly " + _Assembly.FullName + " contains no eligible types.");
						// This is reached only after successful COM registration, because the
						// throw above jumps to the outer catch and skips both the type library and
						// the GAC step.
						if(pTypeLib)
						{
							TypelibExporter tlbExporter = new TypelibExporter();
							System.Runtime.InteropServices.ComTypes.ITypeLib typeLib = tlbExporter.ExportAssembly(_Assembly);
							if(typeLib != null)
								Win32.RegisterTypeLib(typeLib, tlbExporter.TLBName, Path.GetDirectoryName(tlbExporter.TLBName)); 
						}
					}
					if(pGAC)
					{ 

						// An assembly that is already in the cache is left as it is. A failed add
						// is reported separately so that the outer handler still sees the COM
						// result.
						if (!GACInstall.IsInstalled(_Assembly.FullName))
						{
							try
							{
								GACInstall.AddAssemblyToCache(AssemblyFullName, AssemblyFullName);
							}
							catch(Exception e)
							{ 
								OBDELIXExceptionManager.DoError(e, null, "AssemblyInstaller.InstallComponent");
							}
						}
					}
				}
				catch(Exception e)
				{
					OBDELIXExceptionManager.DoError(e, null, "AssemblyInstaller.RegisterComponent");
				}	
			} 
		}


		private static  void UnRegisterComponent(string AssemblyFullName)
		{ 
			if(AssemblyFullName != null) 
			{   
				RegistryKey rkInstall = null;
				bool isEmptyAssemblyKey = false;
				Assembly _Assembly = null;
				// The assembly is loaded from bytes so the file is not locked (an assembly loaded
				// in the temporary domain could not be handed back to this one).
				AppDomain appDomainTemp = System.AppDomain.CreateDomain("TempAssembliesDomain1", null);
				FileStream fs = null;
				byte[] assemblyBytes; 

				// If the file is missing, _Assembly stays null, so each later step fails into its
				// own empty catch and count stays 0.
				if(System.IO.File.Exists(AssemblyFullName))
				{
					fs = System.IO.File.OpenRead(AssemblyFullName);
					assemblyBytes = new byte[fs.Length];
					fs.Read(assemblyBytes, 0, System.Convert.ToInt32(fs.Length));
					_Assembly = Assembly.Load(assemblyBytes);
					fs.Close();
				}
				try
				{
				  
					// 'Remove assembly key.
					try
					{    
						// This deletes the subkey named by the assembly's full name, which sits
						// under a key with the same name. It runs first so the emptiness check
						// that follows sees the key without it.
						rkInstall = Registry.LocalMachine.OpenSubKey(Consts.SWKey)
							.OpenSubKey(Consts.CompanyName).OpenSubKey(Consts.InsProdKey).OpenSubKey(_Assembly.FullName, true);
						if (rkInstall != null)
							rkInstall.DeleteSubKey(_Assembly.FullName);
					}
					finally
					{
						if (rkInstall != null)
						   rkInstall.Close();
					}

					//get assmebly key
					rkInstall = null;

					try
					{
						// This reopens the parent read-only only to count its remaining subkeys.
						// When it has none, the next block deletes it with throwOnMissingSubKey
						// false.
						rkInstall = Registry.LocalMachine.OpenSubKey(Consts.SWKey)
							.OpenSubKey(Consts.CompanyName).OpenSubKey(Consts.InsProdKey).OpenSubKey(_Assembly.FullName);
						if (rkInstall != null)
							if (rkInstall.GetSubKeyNames().Length==0)	
								isEmptyAssemblyKey = true;
					}
					finally
					{
						if (rkInstall!= null)
							rkInstall.Close();
					}
               
					rkInstall = null;

					//if assmebly key is empty then remove it
					if (isEmptyAssemblyKey)
					{
						try
						{
							rkInstall = Registry.LocalMachine.OpenSubKey(Consts.SWKey)
								.OpenSubKey(Consts.CompanyName).OpenSubKey(Consts.InsProdKey, true);
							if (rkInstall != null)
							   rkInstall.DeleteSubKey(_Assembly.FullName,false);
						}
						finally
						{
							if (rkInstall!= null)
							   rkInstall.Close();
						}
					}
				}
				catch
				{ 
				}

				// 'Unregister .Net assembly 
				RegistrationServices regService = new RegistrationServices();
				try
				{
					regService.UnregisterAssembly(_Assembly);
				}
				catch
				{
				}
				//'unregister .tlb
				int count = 0;
				try
				{
					count = GACInstall.GetReferenceCount(_Assembly.FullName + ", processorArchitecture=" + _Assembly.GetName().ProcessorArchitecture.ToString());
				}
				catch
				{ 
				}

				// The type library is removed only when count is at most 1, and the GAC entry only
				// when count is above 0. With count 1 both happen, with 0 only the type library
				// goes, and with 3 only the GAC removal is attempted.
				if (count-1 <= 0)
				{
					//'get GUID of assembly
					try
					{ 
						Guid _assemblyGUID = Marshal.GetTypeLibGuidForAssembly(_Assembly);
						try
						{
							// The type library version is taken from the assembly's major and
							// minor version numbers, with LCID 0 and a Win32 target.
							Win32.UnRegisterTypeLib(ref _assemblyGUID, (ushort)_Assembly.GetName().Version.Major, (ushort)_Assembly.GetName().Version.Minor, 0, System.Runtime.InteropServices.ComTypes.SYSKIND.SYS_WIN32);
						}
						catch
						{
						}
					}
					catch
					{ 
					}
				}
             
				//remove assembly from GAC.
				if (count > 0)
				{ 
					try
					{
						GACInstall.RemoveAssemblyFromCache(_Assembly.FullName + ", processorArchitecture=" + _Assembly.GetName().ProcessorArchitecture.ToString(), AssemblyFullName);
					}
					catch
					{
					}
				}
				
				// The temporary domain is unloaded only on this path; an exception thrown before
				// this point would leave it loaded.
				AppDomain.Unload(appDomainTemp);
				appDomainTemp = null;  
			} 
		}

		#endregion 

		#region Assembly register and unregister implimentation.

		/// <summary>
		/// COM registration here always sets the code base and always rewrites the mscoree path. An
		/// empty installPath skips the InstallDir value.
		/// </summary>
		private static  void RegisterAssembly(string FullAssemblyName, bool WithTypeLib, string installPath)
		{
			if(FullAssemblyName != null)
			{ 
				Assembly _Assembly = null;

				RegistrationServices regService = new RegistrationServices();
				_Assembly = Assembly.LoadFrom(FullAssemblyName);
				try
				{
					if (regService.RegisterAssembly(_Assembly, AssemblyRegistrationFlags.SetCodeBase))
					{
						SetFullPathForMscoree(_Assembly, regService, string.Empty);
						RegistryKey rkInstall = null;
						try
						{
							rkInstall = Registry.LocalMachine.CreateSubKey(Consts.SWKey)
								.OpenSubKey(Consts.CompanyName).OpenSubKey(Consts.InsProdKey).OpenSubKey(_Assembly.FullName).OpenSubKey(_Assembly.FullName);
						}
						catch
						{
							rkInstall = null;
						}
						if(rkInstall != null)
						{
							if (installPath != "")
							{ 
								rkInstall.SetValue("InstallDir", installPath);
							}
							rkInstall.Close();
						}
					}
					else
						throw new System.ApplicationException("The assembly " + _Assembly.FullName + " contains no eligible types.");
					if(WithTypeLib)
					{
						TypelibExporter tlbExporter = new TypelibExporter();
						System.Runtime.InteropServices.ComTypes.ITypeLib typeLib = tlbExporter.ExportAssembly(_Assembly);
						if(typeLib != null)
							Win32.RegisterTypeLib(typeLib, tlbExporter.TLBName, Path.GetDirectoryName(tlbExporter.TLBName));
					}
				}
				catch(Exception e)
				{ 
					OBDELIXExceptionManager.DoError(e, null, "AssemblyInstaller.RegisterAssembly");
				}
			}
		}

		/// <summary>
		/// A missing file returns without any action. Unlike UnRegisterComponent, this leaves the
		/// type library and GAC untouched and does the same two-step registry key cleanup.
		/// </summary>
		private static  void UnRegisterAssembly(string AssemblyFullName)
		{
			if(AssemblyFullName != null)
			{ 
				if(!System.IO.File.Exists(AssemblyFullName))
					return;
				RegistryKey rkInstall = null;
				bool isEmptyAssemblyKey = false;
				Assembly _Assembly = null;
				_Assembly = Assembly.LoadFrom(AssemblyFullName);
				try
				{
					RegistrationServices regService = new RegistrationServices();
					try
					{
						// A failure to unregister is ignored so that the registry cleanup still
						// runs.
						regService.UnregisterAssembly(_Assembly);
					}
					catch
					{
					}
					try
					{
						rkInstall = Registry.LocalMachine.OpenSubKey(Consts.SWKey)
							.OpenSubKey(Consts.CompanyName).OpenSubKey(Consts.InsProdKey).OpenSubKey(_Assembly.FullName, true);
						if (rkInstall != null)
							rkInstall.DeleteSubKey(_Assembly.FullName);
					}
					finally
					{
						if (rkInstall!= null)
							rkInstall.Close();
					}

					rkInstall = null;

					try
					{    
						rkInstall = Registry.LocalMachine.OpenSubKey(Consts.SWKey)
							.OpenSubKey(Consts.CompanyName).OpenSubKey(Consts.InsProdKey).OpenSubKey(_Assembly.FullName);
						if (rkInstall != null)
							if (rkInstall.GetSubKeyNames().Length == 0)
								isEmptyAssemblyKey = true;
					}
					finally
					{
						if (rkInstall!= null)
							rkInstall.Close();
					}
               
					rkInstall = null;

					if (isEmptyAssemblyKey)
					{
						try
						{
							rkInstall = Registry.LocalMachine.OpenSubKey(Consts.SWKey)
								.OpenSubKey(Consts.CompanyName).OpenSubKey(Consts.InsProdKey, true);
							if (rkInstall != null)
								rkInstall.DeleteSubKey(_Assembly.FullName,false);
						}
						finally
						{
							if (rkInstall!= null)
								rkInstall.Close();
						}
					}
				}
				catch
				{ 
				}
			} 
		}
		#endregion

		/// <summary>
		/// For each registrable type whose ProgID is already registered under its CLSID, this sets
		/// the default value of InprocServer32 to the full path of mscoree.dll.
		/// </summary>
		internal static void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath) 
		{ 
			Guid classGUID = Guid.Empty; 
			string progID; 
			RegistryKey regKey = null; 
			Type[] types = regService.GetRegistrableTypesInAssembly(assembly);
			foreach (Type arrType in types)
			{
				// Each type has its own try, so one bad type does not stop the loop, and the catch
				// closes any key left open.
				try
				{
					classGUID = arrType.GUID;
					progID = regService.GetProgIdForType(arrType); 
					if (classGUID != Guid.Empty && progID != string.Empty)
					{
						regKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + classGUID.ToString() + "}\\ProgID", false);
						if (regKey!=null)
						{
							// This reads the key's default value, which is an empty string when it
							// is absent.
							string progIDTemp = (string)(regKey.GetValue(string.Empty, string.Empty));
							regKey.Close();
							// Only classes whose stored ProgID matches the one the runtime
							// computes are rewritten, so CLSIDs claimed by other registrations
							// stay untouched.
							if (Globals.CompareOBDELIXStrings(progIDTemp, progID))
							{
								regKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + classGUID.ToString() + "}\\InprocServer32", true);
								if (regKey != null)
								{
									if (mscoreePath == string.Empty)
										regKey.SetValue(string.Empty, Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
									else
										regKey.SetValue(string.Empty, Path.Combine(mscoreePath, "mscoree.dll"));
                      
									regKey.Close();
								} 
							}
						}
					}
				}
				catch 
				{ 
					if(regKey != null) 
						regKey.Close();
				} 
			} 
		} 
	}
}
