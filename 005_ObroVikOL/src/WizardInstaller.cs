/*
 * Installs and removes item-wizard files for several IDE versions, and for one index adds or
 * removes registry entries that point an IDE at a wizard assembly. CreateWizards and DeleteWizards
 * take an index string and dispatch to version-specific helpers. The create helpers start a COM
 * object by ProgID through late binding and stop with an error if its IsRegistered call returns 2.
 * They then fetch template text with GetItemData and hand it to RenderFile, which substitutes
 * placeholders and writes the file into folders supplied by VSADXPaths. The delete helpers remove
 * the same files and folders by the same path calls, so a changed folder or file name must be
 * changed on both sides.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace ObroVik.OL
{
    internal class WizardInstaller
    {
        /// <summary>
        /// Create wizard
        /// </summary>
        internal static void CreateWizards(string index, string wizarduifile, string wizardprogid)
        {
            // Each check is a separate if rather than else-if, and an index matching none of them
            // does nothing and returns silently; "7.1" and "8.0" are the version keys the helpers
            // switch on.
            if (index == Consts.index_2003)
                CreateWizardsForOneVersion("7.1", wizarduifile, wizardprogid);
            if (index == "2005")
                CreateWizardsForOneVersion("8.0", wizarduifile, wizardprogid);
            if ((index == "VB2005EXPRESS") || (index == "VCS2005EXPRESS"))
                CreateWizardsForExpress(index, "8.0", wizarduifile, wizardprogid);
            if (index == "D9")
                RegisterDelphi9Wizards(wizarduifile);
        } // CreateWizards
        //--------------------------------------------------------------------------------------------------
        internal static void DeleteWizards(string index)
        {
            // Uses the same index values as CreateWizards; an unknown index deletes nothing.
            if (index == Consts.index_2003)
                DeleteWizardsForOneVersion("7.1");
            if (index == "2005")
                DeleteWizardsForOneVersion("8.0");
            if (index == "D9")
                UnregisterDelphi9Wizards();
            if ((index == "VB2005EXPRESS") || (index == "VCS2005EXPRESS"))
                DeleteWizardsForExpress(index, "8.0");

        } // DeleteWizards
        /// <summary>
        /// Acts only when the machine-wide key exists and its RootDir value is non-empty. It then
        /// works in the current user's hive, so it undoes only the entries held for the user
        /// running it. Every exception is swallowed, leaving any later step undone.
        /// </summary>
        internal static void UnregisterDelphi9Wizards()
        {
            RegistryKey rkBDS = null;
            try
            {
                string strRootDir = string.Empty;
                rkBDS = Registry.LocalMachine.OpenSubKey(@"Software\Borland\BDS\3.0", false);
                if (rkBDS != null)
                {
                    // GetValue returns the supplied default string.Empty when RootDir is missing;
                    // a missing key was already caught by the null check above.
                    strRootDir = (string)rkBDS.GetValue("RootDir", string.Empty);
                    rkBDS.Close();
                    if (strRootDir != string.Empty)
                    {
                        // Opened writable (second argument true) because values are deleted from
                        // it; a null result means the key is absent and this step is skipped.
                        rkBDS = Registry.CurrentUser.OpenSubKey(@"Software\Borland\BDS\3.0\Known IDE Assemblies", true);
                        if (rkBDS != null)
                        {
                            // Matches by value data, not by name. RegisterDelphi9Wizards stores
                            // the wizard file path as the name and Consts.ADXXName as the data, so
                            // every entry carrying that data is removed whatever path it names.
                            // GetValueNames returns an array, so deleting inside the loop does not
                            // disturb the enumeration.
                            foreach (string valueName in rkBDS.GetValueNames())
                                if (Consts.ADXXName.Equals(rkBDS.GetValue(valueName)))
                                    rkBDS.DeleteValue(valueName, false);
                            rkBDS.Close();
                        }
                        rkBDS = Registry.CurrentUser.OpenSubKey(@"Software\Borland\BDS\3.0\AssemblyFolders", true);
                        if (rkBDS != null)
                        {
                            // Removes the Consts.ADXXName subkey and everything below it; if that
                            // subkey is absent, DeleteSubKeyTree throws and the catch below
                            // absorbs it.
                            rkBDS.DeleteSubKeyTree(Consts.ADXXName);
                            rkBDS.Close();
                        }
                    }
                }
            }
            catch
            {
                // Closes whichever key was open when the failure occurred; the exception itself is
                // discarded.
                if (rkBDS != null)
                    rkBDS.Close();
            }
        } // UnregisterDelphi9Wizards
        // ------------------------------------------------------------------------------
        internal static void RegisterDelphi9Wizards(string wizardfile)
        {
            // Has the same precondition as UnregisterDelphi9Wizards: a non-empty RootDir under the
            // machine-wide key. It writes with CreateSubKey, which opens the key if present or
            // creates it, so repeated runs overwrite the same entries rather than adding new ones.
            // Failures are swallowed.
            RegistryKey rkBDS = null;
            try
            {
                string strRootDir = string.Empty;
                rkBDS = Registry.LocalMachine.OpenSubKey(@"Software\Borland\BDS\3.0", false);
                if (rkBDS != null)
                {
                    strRootDir = (string)rkBDS.GetValue("RootDir", string.Empty);
                    rkBDS.Close();
                    if (strRootDir != string.Empty)
                    {
                        rkBDS = Registry.CurrentUser.CreateSubKey(@"Software\Borland\BDS\3.0\Known IDE Assemblies");
                        if (rkBDS != null)
                        {
                            // The value name is the full wizard file path and the data is
                            // Consts.ADXXName; UnregisterDelphi9Wizards finds the entry by that
                            // data.
                            rkBDS.SetValue(wizardfile, Consts.ADXXName);
                            rkBDS.Close();
                            rkBDS = Registry.CurrentUser.CreateSubKey(@"Software\Borland\BDS\3.0\AssemblyFolders\OBDELIX Extensions for Outlook");
                            if (rkBDS != null)
                            {
                                // An empty value name sets the key's default value, here the
                                // folder of the wizard file, so a path dir\wizard.dll stores dir.
                                rkBDS.SetValue("", Path.GetDirectoryName(wizardfile));
                                rkBDS.Close();
                            }
                        }
                    }
                }
            }
            catch 
            {
                // The open key is closed and the exception dropped, so entries written before the
                // failure stay in place.
                if (rkBDS != null)
                    rkBDS.Close();
            }
        } // RegisterDelphi9Wizards
        // ------------------------------------------------------------------------------
        internal static void RegisterDelphi10Wizards(string wizarduifile)
        {
        } // RegisterDelphi10Wizards
        #region CreateWizardsForOneVersion
        /// <summary>
        /// Writes up to three files for each block whose template folder exists: a .vsz into the
        /// items template folder, plus two .vsdir files into the item folders returned for true and
        /// for false. The text comes from GetItemData on the COM object, and an empty result skips
        /// that file. Template IDs are a base that differs per block plus Code. Any exception
        /// reaches the caller only after the finally has released the COM object.
        /// </summary>
        internal static void CreateWizardsForOneVersion(string vsVersion, string wizarduifile, string wizardprogid)
        {
            object objADXXVSTOPREUtils = null;
            try
            {
                int Code = 0;
                string wizardTemplatePath;
                // Maps the version string to Code, 1 for "7.1" and 2 for "8.0", which goes into
                // every template ID below.
                switch(vsVersion)
                {
                    case "7.1":
                        Code = 1;
                        break;
                    case "8.0":
                        Code = 2;
                        break;
                    default:
                        OBDELIXExceptionManager.DoError(new Exception("Version has not defined."), null, "CreateWizards");
                        break;
                }
                // CreateObject throws if the ProgID is not registered. No
                // files are written in that case.
                objADXXVSTOPREUtils = Microsoft.VisualBasic.Interaction.CreateObject("ADXXNETOL1VSTOPREUtils.ADXOLWizardGenerator");

                // IsRegistered is called by name through reflection because the object is
                // late-bound. Its result is converted to int, and only the value 2 stops the run:
                // a message box is shown and an exception is thrown before any file is written.
                if (Convert.ToInt32(objADXXVSTOPREUtils.GetType().InvokeMember("IsRegistered", BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, null)) == 2)
                {
                    MessageBox.Show("Fabrikam Extensions for Outlook is not activated!", "Fabrikam .NET Extensions for Outlook",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw new Exception("Fabrikam Extensions for Outlook is not activated!");
                }



                // The folder is fetched again for each use rather than stored, and an empty result
                // skips all three files of this block.
                if (VSADXPaths.CSharpItemsTemplatesPath(vsVersion) != string.Empty)
                {
                    // For "8.0" the ID is 6100 + 2 = 6102 with second argument 1; [%wizardprogid%]
                    // in the fetched text is replaced by wizardprogid and saved as the .vsz file.
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { 6100 + Code, 1 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.CSharpItemsTemplatesPath(vsVersion), Consts.obdelixOLNewFolderForm_vsz_FileName),
                            new string[] { "[%wizardprogid%]" }, new string[] { wizardprogid });
                    } // if (wizardTemplatePath != string.Empty)
                    
                    // The items .vsdir uses the base ID times ten, for "8.0" (6100 + 2) * 10 =
                    // 61020, with second argument 2, and is written into the folder given for
                    // true.
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { (6100 + Code) * 10, 2 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, true), Consts.obdelixOLItems_vsdir_FileName),
                            new string[] { "[%wizardui%]", "[%compileversion%]" }, new string[] { wizarduifile, Consts.CompileVersion });
                    } // if (wizardTemplatePath != string.Empty)

                    // Same ID 6102 as the .vsz but with second argument 2, so a different text is
                    // fetched; it is written into the folder given for false.
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { 6100 + Code, 2 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, false), Consts.obdelixOLNewFolderForm_vsdir_FileName),
                            new string[] { "[%wizardui%]", "[%compileversion%]" }, new string[] { wizarduifile, Consts.CompileVersion });
                    } // if (wizardTemplatePath != string.Empty)
                } // if (VSADXPaths.CSharpItemsTemplatesPath(vsVersion) != string.Empty)

                // Same three files as the previous block with base 6800, giving 6801, 68010 and
                // 6801 for "7.1".
                if (VSADXPaths.ChromeItemsTemplatesPath(vsVersion) != string.Empty)
                {
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { 6800 + Code, 1 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.ChromeItemsTemplatesPath(vsVersion), Consts.obdelixOLNewFolderForm_vsz_FileName),
                            new string[] { "[%wizardprogid%]" }, new string[] { wizardprogid });
                    } // if (wizardTemplatePath != string.Empty)
                    
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { (6800 + Code) * 10, 2 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.ChromeOBDELIXOutlookItemsPath(vsVersion, true), Consts.obdelixOLItems_vsdir_FileName),
                            new string[] { "[%wizardui%]", "[%compileversion%]" }, new string[] { wizarduifile, Consts.CompileVersion });
                    } // if (wizardTemplatePath != string.Empty)
                    
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { 6800 + Code, 2 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.ChromeOBDELIXOutlookItemsPath(vsVersion, false), Consts.obdelixOLNewFolderForm_vsdir_FileName),
                            new string[] { "[%wizardui%]", "[%compileversion%]" }, new string[] { wizarduifile, Consts.CompileVersion });
                    } // if (wizardTemplatePath != string.Empty)
                
                } // if (VSADXPaths.ChromeItemsTemplatesPath(vsVersion) != string.Empty)

                // Same pattern with base 6200; the .vsdir folders come from VBADXOutlookItemsPath.
                if (VSADXPaths.VBItemsTemplatesPath(vsVersion) != string.Empty)
                {
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { 6200 + Code, 1 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.VBItemsTemplatesPath(vsVersion), Consts.obdelixOLNewFolderForm_vsz_FileName),
                            new string[] { "[%wizardprogid%]" }, new string[] { wizardprogid });
                    } // if (wizardTemplatePath != string.Empty)
                    
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { (6200 + Code) * 10, 2 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.VBADXOutlookItemsPath(vsVersion, true), Consts.obdelixOLItems_vsdir_FileName),
                            new string[] { "[%wizardui%]", "[%compileversion%]" }, new string[] { wizarduifile, Consts.CompileVersion });
                    } // if (wizardTemplatePath != string.Empty)
                    
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { 6200 + Code, 2 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.VBADXOutlookItemsPath(vsVersion, false), Consts.obdelixOLNewFolderForm_vsdir_FileName),
                            new string[] { "[%wizardui%]", "[%compileversion%]" }, new string[] { wizarduifile, Consts.CompileVersion });
                    } // if (wizardTemplatePath != string.Empty)
                } // if (VSADXPaths.VBItemsTemplatesPath(vsVersion) != string.Empty)
            }
            finally
            {
                // Releases the COM wrapper at once instead of waiting for finalization. The null
                // check covers a CreateObject failure, and IsComObject guards the release call.
                if (objADXXVSTOPREUtils != null && System.Runtime.InteropServices.Marshal.IsComObject(objADXXVSTOPREUtils))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(objADXXVSTOPREUtils);
                }
            }
        }  //CreateWizardsForOneVersion
        #endregion
        #region CreateWizardsForExpress
        /// <summary>
        /// Express variant of CreateWizardsForOneVersion: only "8.0" is mapped (Code 2), and
        /// language gates the C# block. The .vsz files are rendered with empty placeholder arrays,
        /// so their text is written as fetched, apart from RenderFile splitting it into lines.
        /// </summary>
        internal static void CreateWizardsForExpress(string language, string vsVersion, string wizarduifile, string wizardprogid)
        {
            object objADXXVSTOPREUtils = null;
            try
            {
                int Code = 0;
                string wizardTemplatePath;
                switch (vsVersion)
                {
                    case "8.0":
                        Code = 2;
                        break;
                    default:
                        OBDELIXExceptionManager.DoError(new Exception("Version has not defined."), null, "CreateWizards");
                        break;
                }
                objADXXVSTOPREUtils = Microsoft.VisualBasic.Interaction.CreateObject("ADXXNETOL1VSTOPREUtils.ADXOLWizardGenerator");


                if (Convert.ToInt32(objADXXVSTOPREUtils.GetType().InvokeMember("IsRegistered", BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, null)) == 2)
                {
                    MessageBox.Show("Fabrikam Extensions for Outlook is not activated!", "Fabrikam .NET Extensions for Outlook",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw new Exception("Fabrikam Extensions for Outlook is not activated!");
                }

                // Runs only for "VCS2005EXPRESS" and only when the Express C# template folder
                // exists.
                if (language == "VCS2005EXPRESS" && VSADXPaths.CSharpExpressItemsTemplatesPath(vsVersion) != string.Empty)
                {
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { 6100 + Code, 1 }));
                    // Empty arrays make the replacement loop in RenderFile run zero times.
                    if (wizardTemplatePath != string.Empty)
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.CSharpExpressItemsTemplatesPath(vsVersion), Consts.obdelixOLNewFolderForm_vsz_FileName),
                            new string[] { }, new string[] { });

                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { (6100 + Code) * 10, 2 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.CSharpExpressOBDELIXOutlookItemsPath(vsVersion, true), Consts.obdelixOLItems_vsdir_FileName),
                            new string[] { "[%wizardui%]", "[%compileversion%]" }, new string[] { wizarduifile, Consts.CompileVersion });
                    } // if (wizardTemplatePath != string.Empty)

                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { 6100 + Code, 2 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.CSharpExpressOBDELIXOutlookItemsPath(vsVersion, false), Consts.obdelixOLNewFolderForm_vsdir_FileName),
                            new string[] { "[%wizardui%]", "[%compileversion%]" }, new string[] { wizarduifile, Consts.CompileVersion });
                    } // if (wizardTemplatePath != string.Empty)
                } // if (VSADXPaths.CSharpExpressItemsTemplatesPath(vsVersion) != string.Empty)

                // This condition tests only the folder, not language, so the block runs for either
                // Express index whenever the Express VB folder exists.
                if (VSADXPaths.VBExpressItemsTemplatesPath(vsVersion) != string.Empty)
                {
                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { 6200 + Code, 1 }));
                    if (wizardTemplatePath != string.Empty)
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.VBExpressItemsTemplatesPath(vsVersion), Consts.obdelixOLNewFolderForm_vsz_FileName),
                            new string[] { }, new string[] { });

                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { (6200 + Code) * 10, 2 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.VBExpressOBDELIXOutlookItemsPath(vsVersion, true), Consts.obdelixOLItems_vsdir_FileName),
                            new string[] { "[%wizardui%]", "[%compileversion%]" }, new string[] { wizarduifile, Consts.CompileVersion });
                    } // if (wizardTemplatePath != string.Empty)

                    wizardTemplatePath = Convert.ToString(objADXXVSTOPREUtils.GetType().InvokeMember("GetItemData",
                        BindingFlags.InvokeMethod, null, objADXXVSTOPREUtils, new object[] { 6200 + Code, 2 }));
                    if (wizardTemplatePath != string.Empty)
                    {
                        WizardInstaller.RenderFile(wizardTemplatePath, Path.Combine(VSADXPaths.VBExpressOBDELIXOutlookItemsPath(vsVersion, false), Consts.obdelixOLNewFolderForm_vsdir_FileName),
                            new string[] { "[%wizardui%]", "[%compileversion%]" }, new string[] { wizarduifile, Consts.CompileVersion });
                    } // if (wizardTemplatePath != string.Empty)
                } // if (VSADXPaths.VBExpressItemsTemplatesPath(vsVersion) != string.Empty)
            }
            finally
            {
                // Runs on every exit, including the throw from the activation check.
                if (objADXXVSTOPREUtils != null && System.Runtime.InteropServices.Marshal.IsComObject(objADXXVSTOPREUtils))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(objADXXVSTOPREUtils);
                }
            }
        }  //CreateWizardsForExpress
        #endregion
        /// <summary>
        /// Deletes the files CreateWizardsForOneVersion writes, using the same VSADXPaths calls and
        /// file names. No COM object is involved, so it does not depend on the generator being
        /// registered. The files go first, then the false and true item folders that held the
        /// .vsdir files.
        /// </summary>
        internal static void DeleteWizardsForOneVersion(string vsVersion)
        {
            if (VSADXPaths.CSharpItemsTemplatesPath(vsVersion) != string.Empty)
            {
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.CSharpItemsTemplatesPath(vsVersion), Consts.obdelixOLNewFolderForm_vsz_FileName));
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, true), Consts.obdelixOLItems_vsdir_FileName));
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, false), Consts.obdelixOLNewFolderForm_vsdir_FileName));
                FileInstaller.DeleteDir(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, false));
                FileInstaller.DeleteDir(VSADXPaths.CSharpOBDELIXOutlookItemsPath(vsVersion, true));
            }

            if (VSADXPaths.ChromeItemsTemplatesPath(vsVersion) != string.Empty)
            {
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.ChromeItemsTemplatesPath(vsVersion), Consts.obdelixOLNewFolderForm_vsz_FileName));
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.ChromeOBDELIXOutlookItemsPath(vsVersion, true), Consts.obdelixOLItems_vsdir_FileName));
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.ChromeOBDELIXOutlookItemsPath(vsVersion, false), Consts.obdelixOLNewFolderForm_vsdir_FileName));
                FileInstaller.DeleteDir(VSADXPaths.ChromeOBDELIXOutlookItemsPath(vsVersion, false));
                FileInstaller.DeleteDir(VSADXPaths.ChromeOBDELIXOutlookItemsPath(vsVersion, true));
            }

            if (VSADXPaths.VBItemsTemplatesPath(vsVersion) != string.Empty)
            {
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.VBItemsTemplatesPath(vsVersion), Consts.obdelixOLNewFolderForm_vsz_FileName));
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.VBADXOutlookItemsPath(vsVersion, true), Consts.obdelixOLItems_vsdir_FileName));
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.VBADXOutlookItemsPath(vsVersion, false), Consts.obdelixOLNewFolderForm_vsdir_FileName));
                FileInstaller.DeleteDir(VSADXPaths.VBADXOutlookItemsPath(vsVersion, false));
                FileInstaller.DeleteDir(VSADXPaths.VBADXOutlookItemsPath(vsVersion, true));
            }
        }
        internal static void DeleteWizardsForExpress(string language, string vsVersion)
        {
            // Each block is gated on its own language index as well as on its template folder
            // existing.
            if (language == "VCS2005EXPRESS" && VSADXPaths.CSharpExpressItemsTemplatesPath(vsVersion) != string.Empty)
            {
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.CSharpExpressItemsTemplatesPath(vsVersion), Consts.obdelixOLNewFolderForm_vsz_FileName));
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.CSharpExpressOBDELIXOutlookItemsPath(vsVersion, true), Consts.obdelixOLItems_vsdir_FileName));
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.CSharpExpressOBDELIXOutlookItemsPath(vsVersion, false), Consts.obdelixOLNewFolderForm_vsdir_FileName));
                FileInstaller.DeleteDir(VSADXPaths.CSharpExpressOBDELIXOutlookItemsPath(vsVersion, false));
                FileInstaller.DeleteDir(VSADXPaths.CSharpExpressOBDELIXOutlookItemsPath(vsVersion, true));
            }
            if (language == "VB2005EXPRESS" && VSADXPaths.VBExpressItemsTemplatesPath(vsVersion) != string.Empty)
            {
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.VBExpressItemsTemplatesPath(vsVersion), Consts.obdelixOLNewFolderForm_vsz_FileName));
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.VBExpressOBDELIXOutlookItemsPath(vsVersion, true), Consts.obdelixOLItems_vsdir_FileName));
                FileInstaller.DeleteFile(Path.Combine(VSADXPaths.VBExpressOBDELIXOutlookItemsPath(vsVersion, false), Consts.obdelixOLNewFolderForm_vsdir_FileName));
                FileInstaller.DeleteDir(VSADXPaths.VBExpressOBDELIXOutlookItemsPath(vsVersion, false));
                FileInstaller.DeleteDir(VSADXPaths.VBExpressOBDELIXOutlookItemsPath(vsVersion, true));
            }
        }
        /// <summary>
        /// Returns newName after writing, or "" when data is empty, in which case nothing on disk
        /// is touched. Placeholders are replaced first, then the text is split on ';' and each
        /// piece is written as its own line. A template "a;b" therefore yields the two lines a and
        /// b, and no semicolon reaches the file. FileMode.Create overwrites any existing file.
        /// </summary>
        internal static string RenderFile(string data, string newName, string[] template, string[] value)
        {
            FileStream fs = null;
            StreamWriter strWr = null;
            if (data != string.Empty)
            {
                // The loop runs value.Length times, so template needs at least as many entries as
                // value; each Replace swaps every occurrence of that placeholder.
                for (int i = 0; i < value.Length; i++)
                    data = data.Replace(template[i], value[i]);

                // Creates the whole missing folder chain so that the FileStream below can open the
                // path.
                if (!Directory.Exists(Path.GetDirectoryName(newName))) Directory.CreateDirectory(Path.GetDirectoryName(newName));
                fs = new FileStream(newName, FileMode.Create, FileAccess.Write);
                if (fs != null)
                {
                    strWr = new StreamWriter(fs);
                    if (strWr != null)
                    {
                        // WriteLine appends a line break after every piece, including the last,
                        // using StreamWriter's default encoding, UTF-8 without a byte order mark.
                        foreach (string strLine in data.Split(';'))
                            strWr.WriteLine(strLine);
                        // Closing the writer flushes its buffered text into the stream, so it has
                        // to happen before the stream is closed.
                        strWr.Close();
                    }
                    fs.Close();
                    return newName;
                }
            }
            // Reached only when data is empty.
            return "";
        }
    } // class WizardInstaller
} // ObroVik.OL
