/*
 * Registers and unregisters .NET assemblies for COM interop, with optional type library export,
 * global assembly cache install, and a record under HKLM Software\ObroVik\InstalledProducts. Each
 * internal entry point takes an index and acts only when it matches Consts.index_2003 or
 * Consts.index_2005; both values lead to the same private overload. Registration writes the record
 * as a key named after the assembly's full name with one child key of the same name, and
 * unregistration deletes that child first, then the parent if nothing else is left under it.
 * SetFullPathForMscoree runs after COM registration and rewrites each class's InprocServer32
 * default value to a full path of mscoree.dll. Most failures are either passed to
 * OBDELIXExceptionManager.DoError or swallowed, so callers get little or no error signal.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Resources;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Win32;
using EnvDTE;
using EnvDTE80;

namespace ObroVik.ToolbarControls
{
    public class AssemblyInstaller
    {
        internal static string regADXOLFMProductName = "OBDELIXOlFormsManager";

        #region Install

        /// <summary>
        /// Returns false only when the file is missing. Failures during registration go to
        /// OBDELIXExceptionManager, not to exceptionMessage, and still return true. An index other
        /// than the two Consts values registers nothing but also returns true.
        /// </summary>
        internal static bool RegisterComponent(string index, string assemblyFullName, bool pGAC, bool pCOM, bool pMSCoree, bool pTypeLib, bool pCodeBase, bool pOBDELIX, bool pOBDELIXInstallDir, out string exceptionMessage)
        {
            // The out parameter is cleared first, so it stays empty on every path except the
            // missing-file one.
            exceptionMessage = string.Empty;
            // Checking for the file here lets a missing file come back as false with a message,
            // instead of as an exception from Assembly.LoadFrom.
            if (!File.Exists(assemblyFullName))
            {
                exceptionMessage = "The " + Path.GetFileName(assemblyFullName) + " file is not found. May be you are using the Registration Key of another product.";

                return false;
            }
            if (index == Consts.index_2003)
            {
                RegisterComponent(assemblyFullName, pGAC, pCOM, pMSCoree, pTypeLib, pCodeBase, pOBDELIX, pOBDELIXInstallDir);
            }
            if (index == Consts.index_2005)
            {
                RegisterComponent(assemblyFullName, pGAC, pCOM, pMSCoree, pTypeLib, pCodeBase, pOBDELIX, pOBDELIXInstallDir);
            }
            return true;
        }
        /// <summary>
        /// Steps run in a fixed order: COM registration, then the mscoree path fix and
        /// InstalledProducts record (only if registration succeeded), then the type library, then
        /// the GAC. Any exception ends the remaining steps and goes to DoError, so for example a
        /// type-library failure also skips the GAC install.
        /// </summary>
        private static void RegisterComponent(string AssemblyFullName, bool pGAC, bool pCOM, bool pMSCoree, bool pTypeLib, bool pCodeBase, bool pOBDELIX, bool pOBDELIXInstallDir)
        {
            if (AssemblyFullName == null) return;

            Debug.WriteLine(AssemblyFullName, "RegisterComponent");

            Assembly l_Assembly = null;
            RegistrationServices l_RegistrationServices = new RegistrationServices();
            // The load sits outside the try block, so a file that cannot be loaded throws out to
            // the caller of RegisterComponent rather than reaching DoError.
            l_Assembly = Assembly.LoadFrom(AssemblyFullName);
            try
            {
                bool l_ResultRegistrateAssembly = false;
                if (pCOM)
                {
                    if (pCodeBase)
                    {
                        // SetCodeBase stores the file location in the COM registration, so the
                        // class can be found from its path as well as from the GAC.
                        l_ResultRegistrateAssembly = l_RegistrationServices.RegisterAssembly(l_Assembly, AssemblyRegistrationFlags.SetCodeBase);
                        if (l_ResultRegistrateAssembly) Debug.WriteLine(l_Assembly.FullName, "Register CodeBase");
                    }
                    else
                    {
                        l_ResultRegistrateAssembly = l_RegistrationServices.RegisterAssembly(l_Assembly, AssemblyRegistrationFlags.None);
                        if (l_ResultRegistrateAssembly) Debug.WriteLine(l_Assembly.FullName, "Register Without CodeBase");
                    }

                    // RegisterAssembly returns false when the assembly has no registrable types.
                    // That case is turned into an exception, so neither the type library nor the
                    // GAC step runs.
                    if (l_ResultRegistrateAssembly)
                    {
                        if (pMSCoree)
                        {
                            // An empty path makes SetFullPathForMscoree use the Windows system
                            // folder.
                            SetFullPathForMscoree(l_Assembly, l_RegistrationServices, string.Empty);
                            Debug.WriteLine(l_Assembly.FullName, "SetFullPathForMscoree");
                        }
                        if (pOBDELIX)
                        {
                            // The full name is used twice, once for the parent key and once for
                            // its child. The unregister methods depend on this layout.
                            // CreateSubKey also opens an existing key, so registering again
                            // overwrites InstallDir instead of failing.
                            RegistryKey regKey = Registry.LocalMachine.CreateSubKey("Software\\ObroVik\\InstalledProducts\\" + l_Assembly.FullName + "\\" + l_Assembly.FullName);
                            if (regKey != null)
                            {
                                Debug.WriteLine(l_Assembly.FullName, "Add to OBDELIX Installed Products");

                                if (pOBDELIXInstallDir)
                                {
                                    // InstallDir is the folder of the assembly file. For a file
                                    // D\a.dll, the value is D.
                                    string InstallDir = Path.GetDirectoryName(AssemblyFullName);
                                    regKey.SetValue("InstallDir", InstallDir);
                                    Debug.WriteLine(l_Assembly.FullName, "Add to OBDELIX Installed Products: Add InstallDir");
                                }

                                regKey.Close();
                            }
                        }
                    }
                    else
                        throw new ApplicationException("The assembly " + l_Assembly.FullName + " contains no eligible types.");

                    // This block is nested inside the pCOM branch, so pTypeLib has no effect
                    // unless pCOM is also set. TLBName, filled in by the export, supplies both the
                    // file path and the folder passed to Win32.RegisterTypeLib.
                    if (pTypeLib)
                    {
                        TypelibExporter l_TypelibExporter = new TypelibExporter();
                        System.Runtime.InteropServices.ComTypes.ITypeLib typeLib = l_TypelibExporter.ExportAssembly(l_Assembly);
                        if (typeLib != null) Win32.RegisterTypeLib(typeLib, l_TypelibExporter.TLBName, Path.GetDirectoryName(l_TypelibExporter.TLBName));
                    }
                }//Регистрация СОМ-интерфейсов

                // The GAC step does not depend on pCOM. It is skipped when the full name is
                // already installed.
                if (pGAC)
                {
                    if (!GACInstall.IsInstalled(l_Assembly.FullName))
                    {
                        try
                        {
                            GACInstall.AddAssemblyToCache(AssemblyFullName, AssemblyFullName);
                            Debug.WriteLine(l_Assembly.FullName, "AddAssemblyToCache");
                        }
                        catch (Exception ex1)
                        {
                            // This inner catch reports a GAC failure under its own source tag
                            // instead of letting it reach the outer catch.
                            OBDELIXExceptionManager.DoError(ex1, null, "AssemblyInstaller.InstallComponent");
                        }
                    }
                }//Регистрация в GAC
            }
            catch (Exception ex)
            {
                OBDELIXExceptionManager.DoError(ex, null, "AssemblyInstaller.RegisterComponent");
            }
        }

        #endregion

        #region Uninstall

        /// <summary>
        /// Returns nothing and reports nothing. An index other than the two Consts values does
        /// nothing.
        /// </summary>
        internal static void UnRegisterComponent(string index, string assemblyFullName)
        {
            if (index == Consts.index_2003)
            {
                UnRegisterComponent(assemblyFullName);
            }
            if (index == Consts.index_2005)
            {
                UnRegisterComponent(assemblyFullName);
            }
        }
        /// <summary>
        /// Order: remove the InstalledProducts record, unregister COM, unregister the type library,
        /// then remove the assembly from the GAC. Each step has its own catch, so a failure in one
        /// step does not stop the ones after it.
        /// </summary>
        private static void UnRegisterComponent(string AssemblyFullName)
        {
            if (AssemblyFullName == null) return;

            RegistryKey regKey = null;
            bool bDeleteParent = false;

            Assembly l_Assembly = null;
            // The assembly is loaded from its bytes (an assembly loaded in the temporary domain could
            // not be handed back to this one); the temporary domain is unloaded at the end.
            AppDomain l_AppDomain = AppDomain.CreateDomain("TempAssembliesDomain1", null);
            FileStream fs = null;
            if (File.Exists(AssemblyFullName))
            {
                // The whole file is read into a byte array and the stream is closed before any
                // registry work starts.
                fs = File.OpenRead(AssemblyFullName);

                byte[] barray = new byte[fs.Length];
                fs.Read(barray, 0, Convert.ToInt32(fs.Length));

                l_Assembly = Assembly.Load(barray);

                fs.Close();
            }

            try
            {
                try
                {
                    // DeleteSubKey without a second argument throws when the child is missing. The
                    // outer empty catch then skips the parent cleanup as well.
                    regKey = Registry.LocalMachine.OpenSubKey("Software\\ObroVik\\InstalledProducts\\" + l_Assembly.FullName, true);
                    if (regKey != null) regKey.DeleteSubKey(l_Assembly.FullName);
                }
                finally
                {
                    if (regKey != null) regKey.Close();
                }

                regKey = null;
                try
                {
                    regKey = Registry.LocalMachine.OpenSubKey("Software\\ObroVik\\InstalledProducts\\" + l_Assembly.FullName, false);
                    // The parent key is marked for deletion only when it has no subkeys left, so
                    // any other entries under it survive.
                    if (regKey != null) if (regKey.GetSubKeyNames().Length == 0) bDeleteParent = true;
                }
                finally
                {
                    if (regKey != null) regKey.Close();
                }

                regKey = null;
                if (bDeleteParent)
                {
                    try
                    {
                        regKey = Registry.LocalMachine.OpenSubKey("Software\\ObroVik\\InstalledProducts", true);
                        // Passing false means a parent that is already gone does not throw.
                        if (regKey != null) regKey.DeleteSubKey(l_Assembly.FullName, false);
                    }
                    finally
                    {
                        if (regKey != null) regKey.Close();
                    }
                }
            }
            catch
            {
            }

            RegistrationServices l_RegistrationServices = new RegistrationServices();
            try
            {
                l_RegistrationServices.UnregisterAssembly(l_Assembly);
            }
            catch
            {
            }

            int index = 0;
            try
            {
                // index holds the GAC reference count, queried with the processor architecture
                // appended to the full name. It stays 0 if the query throws.
                index = GACInstall.GetReferenceCount(l_Assembly.FullName + ", processorArchitecture=" + l_Assembly.GetName().ProcessorArchitecture);
            }
            catch
            {
            }
            // Worked cases: a count of 1 gives 0, so the type library is unregistered. A count of
            // 3 gives 2, so it is kept. A count of 0 gives -1, so it is unregistered as well.
            if ((index - 1) <= 0)
            {
                try
                {
                    Guid typeLibGuid = Marshal.GetTypeLibGuidForAssembly(l_Assembly);
                    try
                    {
                        // The assembly's major and minor version are used as the type library
                        // version, with locale 0 and the 32-bit system kind.
                        Win32.UnRegisterTypeLib(ref typeLibGuid, (UInt16)l_Assembly.GetName().Version.Major, (UInt16)l_Assembly.GetName().Version.Minor, 0, System.Runtime.InteropServices.ComTypes.SYSKIND.SYS_WIN32);
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }

            // GAC removal needs a count above 0. A count of 1 therefore removes both the type
            // library and the GAC entry, while a count of 0 removes only the type library.
            if (index > 0)
            {
                try
                {
                    GACInstall.RemoveAssemblyFromCache(l_Assembly.FullName + ", processorArchitecture=" + l_Assembly.GetName().ProcessorArchitecture, AssemblyFullName);
                }
                catch
                {
                }
            }

            AppDomain.Unload(l_AppDomain);
        }

        #endregion

        #region Register OBDELIXAddinCallback

        /// <summary>
        /// Registers with a code base and the mscoree fix, but without a type library and without
        /// InstallDir, because an empty install path is passed.
        /// </summary>
        internal static void RegisterAssembly(string index, string assemblyFullName)
        {
            if (index == Consts.index_2003)
            {
                RegisterAssembly(assemblyFullName, false, "");
            }
            if (index == Consts.index_2005)
            {
                RegisterAssembly(assemblyFullName, false, "");
            }
        }
        /// <summary>
        /// Unlike RegisterComponent, there is no GAC step and no file check. A missing file makes
        /// LoadFrom throw out to the caller, because the load sits outside the try block.
        /// </summary>
        private static void RegisterAssembly(string FullAssemblyName, bool WithTypeLib, string installPath)
        {
            if (FullAssemblyName == null) return;

            Assembly l_Assembly = null;
            RegistrationServices l_RegistrationServices = new RegistrationServices();
            l_Assembly = Assembly.LoadFrom(FullAssemblyName);
            try
            {
                if (l_RegistrationServices.RegisterAssembly(l_Assembly, AssemblyRegistrationFlags.SetCodeBase))
                {
                    Debug.WriteLine(l_Assembly.FullName, "Register");
                    SetFullPathForMscoree(l_Assembly, l_RegistrationServices, string.Empty);

                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey("Software\\ObroVik\\InstalledProducts\\" + l_Assembly.FullName + "\\" + l_Assembly.FullName);
                    if (regKey != null)
                    {
                        // An empty install path leaves InstallDir unwritten. Both calls shown here
                        // pass an empty string.
                        if (installPath != "")
                        {
                            regKey.SetValue("InstallDir", installPath);
                        }
                        regKey.Close();
                    }
                }
                else
                    throw new ApplicationException("The assembly " + l_Assembly.FullName + " contains no eligible types.");

                if (WithTypeLib)
                {
                    TypelibExporter l_TypelibExporter = new TypelibExporter();
                    System.Runtime.InteropServices.ComTypes.ITypeLib typeLib = l_TypelibExporter.ExportAssembly(l_Assembly);
                    if (typeLib != null) Win32.RegisterTypeLib(typeLib, l_TypelibExporter.TLBName, Path.GetDirectoryName(l_TypelibExporter.TLBName));
                }
            }
            catch (Exception ex)
            {
                OBDELIXExceptionManager.DoError(ex, null, "AssemblyInstaller.RegisterAssembly");
            }
        }

        /// <summary>
        /// Undoes RegisterAssembly: COM registration and the InstalledProducts record only. GAC
        /// entries and type libraries are left alone.
        /// </summary>
        internal static void UnRegisterAssembly(string index, string assemblyFullName)
        {
            if (index == Consts.index_2003)
            {
                UnRegisterAssembly(assemblyFullName);
            }
            if (index == Consts.index_2005)
            {
                UnRegisterAssembly(assemblyFullName);
            }
        }
        private static void UnRegisterAssembly(string AssemblyFullName)
        {
            if (AssemblyFullName == null) return;
            // A missing file returns silently before any loading, so nothing is unregistered.
            if (!File.Exists(AssemblyFullName)) return;

            RegistryKey regKey = null;
            bool bDeleteParent = false;

            Assembly l_Assembly = null;
            l_Assembly = Assembly.LoadFrom(AssemblyFullName);

            try
            {
                RegistrationServices l_RegistrationServices = new RegistrationServices();
                try
                {
                    // COM unregistration runs before the registry record cleanup here, the reverse
                    // of UnRegisterComponent. Its failure is swallowed so the record cleanup still
                    // runs.
                    l_RegistrationServices.UnregisterAssembly(l_Assembly);
                }
                catch
                {
                }
                try
                {
                    regKey = Registry.LocalMachine.OpenSubKey("Software\\ObroVik\\InstalledProducts\\" + l_Assembly.FullName, true);
                    // Same child-then-parent removal as UnRegisterComponent. A missing child
                    // throws into the outer empty catch and skips the parent check.
                    if (regKey != null) regKey.DeleteSubKey(l_Assembly.FullName);
                }
                finally
                {
                    if (regKey != null) regKey.Close();
                }

                regKey = null;
                try
                {
                    regKey = Registry.LocalMachine.OpenSubKey("Software\\ObroVik\\InstalledProducts\\" + l_Assembly.FullName, false);
                    if (regKey != null) if (regKey.GetSubKeyNames().Length == 0) bDeleteParent = true;
                }
                finally
                {
                    if (regKey != null) regKey.Close();
                }

                regKey = null;
                if (bDeleteParent)
                {
                    try
                    {
                        regKey = Registry.LocalMachine.OpenSubKey("Software\\ObroVik\\InstalledProducts", true);
                        if (regKey != null) regKey.DeleteSubKey(l_Assembly.FullName, false);
                    }
                    finally
                    {
                        if (regKey != null) regKey.Close();
                    }
                }
            }
            catch
            {

            }
        }
        #endregion

        #region Fix AMD64 issue
        /// <summary>
        /// For each registrable type that has both a GUID and a ProgID, it reads the default value
        /// of HKCR CLSID\{guid}\ProgID. When Globals.CompareOBDELIXStrings accepts that value
        /// against the type's ProgID, it overwrites the InprocServer32 default value with a full
        /// mscoree.dll path. Each type has its own try/catch, so one failing type does not stop the
        /// rest.
        /// </summary>
        internal static void SetFullPathForMscoree(System.Reflection.Assembly assembly, System.Runtime.InteropServices.RegistrationServices regService, string mscoreePath)
        {
            Guid clsidGuid = Guid.Empty;
            string regKeyPath;
            string subKeyPath;
            string prigID;
            Type[] arrRegisterableClasses; Type regRegisterableClass;
            RegistryKey regKeyClassesRoot = null;
            arrRegisterableClasses = regService.GetRegistrableTypesInAssembly(assembly);
            foreach (Type regRegisterableClass_loopVariable in arrRegisterableClasses)
            {
                regRegisterableClass = regRegisterableClass_loopVariable;
                try
                {
                    clsidGuid = regRegisterableClass.GUID;
                    prigID = regService.GetProgIdForType(regRegisterableClass);
                    // Types with an empty GUID or an empty ProgID are skipped.
                    if (clsidGuid != Guid.Empty && prigID != string.Empty)
                    {
                        regKeyPath = "CLSID\\{" + clsidGuid.ToString() + "}\\ProgID";
                        regKeyClassesRoot = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(regKeyPath, false);
                        if (regKeyClassesRoot != null)
                        {
                            // A missing default value reads as an empty string rather than null.
                            subKeyPath = (string)regKeyClassesRoot.GetValue(string.Empty, string.Empty);
                            regKeyClassesRoot.Close();

                            if (Globals.CompareOBDELIXStrings(subKeyPath, prigID))
                            {
                                regKeyPath = "CLSID\\{" + clsidGuid.ToString() + "}\\InprocServer32";
                                regKeyClassesRoot = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(regKeyPath, true);
                                if (regKeyClassesRoot != null)
                                {
                                    // With an empty mscoreePath, the path is the system folder
                                    // joined with mscoree.dll. Otherwise mscoreePath is used as
                                    // the folder.
                                    if (mscoreePath == string.Empty)
                                        regKeyClassesRoot.SetValue("", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
                                    else
                                        regKeyClassesRoot.SetValue("", Path.Combine(mscoreePath, "mscoree.dll"));
                                    regKeyClassesRoot.Close();
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // On failure, the last key opened by this iteration is closed here.
                    if (regKeyClassesRoot != null) regKeyClassesRoot.Close();
                }
            }
        }
        #endregion
    }
}
