/*
 * Registry helpers for an installer. They register and remove a plugin entry under
 * HKLM\<SWKey>\<CompanyName>\<InsProdKey>\<product key>, find the newest installed assembly
 * recorded there and check it against a minimum version, add or remove package and assembly-folder
 * keys under Software\Microsoft, and write or delete COM class and type library keys in
 * HKEY_CLASSES_ROOT. A version check goes from CheckObroVikMSOCompatibleVersion to
 * CheckObroVikMSO_CompatibleVersion, which scans subkey names with
 * OBDELIX_LastInstalledVersionFull, decodes the best match with ExtractVersion and decides with
 * CompareVersions. Registration goes from AddADXMSOCommand to RegisterPlugin, and removal goes
 * from DeleteADXMSOCommand to UnregisterPlugin, which then prunes empty parent keys bottom-up
 * through CleanCompanyKey and CleanSubKey. No fields are shared; all state lives in the registry,
 * and RegisrtyInstallDir writes only after RegisterPlugin has created the Consts.ObroVikKey plugin
 * entry.
 */
using System;
using System.Diagnostics;
using System.Diagnostics;
using Microsoft.Win32;
using ObroVik.OL;

namespace ObroVik.OL
{
	/// <summary>
	/// Every member is static, and error handling differs from method to method. Some methods
	/// absorb every exception, while others let a missing parent key throw NullReferenceException
	/// to the caller. Each case is noted on its method, so check these notes before you reuse a
	/// method in a new place.
	/// </summary>
	public class InstallerUtils
	{
        #region CheckObroVikMSOCompatibleVersion+
        /// <summary>
        /// Returns whether the newest installed assembly for the given index meets
        /// MinADXMSOVersion. On failure it fills exceptionMessage with a Consts message formatted
        /// with that minimum. exceptionMessage stays empty on success. It also stays empty for an
        /// index that matches none of the three branches, and in that case the method returns false
        /// because bCompatible keeps its initial value.
        /// </summary>
        internal static bool CheckObroVikMSOCompatibleVersion(string index, out string exceptionMessage, string MinADXMSOVersion)
        {
            exceptionMessage = "";
            bool bCompatible = false;
            // The blocks are separate ifs rather than else-ifs, so the returned value is the one
            // set by the last block whose test matched the index.
            if (index == Consts.index_2003)
            {
                bCompatible = CheckObroVikMSO_CompatibleVersion(index, MinADXMSOVersion);
                if (!bCompatible)
                    exceptionMessage = string.Format(Consts.msgNotCompatibleVersion_ADXMSO2003, MinADXMSOVersion);
            }
            if (index == "2005")
            {
                bCompatible = CheckObroVikMSO_CompatibleVersion(index, MinADXMSOVersion);
                if (!bCompatible)
                    exceptionMessage = string.Format(Consts.msgNotCompatibleVersion_ADXMSO2003, MinADXMSOVersion);
            }
            // The Express index passes when either Express product key holds a new enough
            // assembly; CheckObroVikMSO_CompatibleVersion combines the two results with OR.
            if (index == "2005EXPRESS")
            {
                bCompatible = CheckObroVikMSO_CompatibleVersion(index, MinADXMSOVersion);
                if (!bCompatible)
                    exceptionMessage = string.Format(Consts.msgNotCompatibleVersion_ADXMSO2005Express, MinADXMSOVersion);
            }
           
            return bCompatible;
        }

        internal static bool CheckObroVikMSO_CompatibleVersion(string index, string MinADXMSOVersion)
        {
            int MajorVersion = 0;
            int MinorVersion = 0;
            int Revision = 0;
            int BuildNumber = 0;
            int MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber;
            // ParseVersion expects exactly four dot-separated integers such as 2.5.10.0. Anything
            // else yields -1 in all four outputs.
            ParseVersion(MinADXMSOVersion, out MinMajorVersion, out MinMinorVersion, out MinRevision, out MinBuildNumber);

            if (index == Consts.index_2003)
            {
                // The prefix ends with the comma that follows the assembly name in a full name. It
                // therefore matches the plain assembly entry and not one whose name continues with
                // .2005.
                ExtractVersion(OBDELIX_LastInstalledVersionFull(Consts.ObroVikKey, "ObroVik.MSO,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
                return CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);
            }
            else if (index == "2005")
            {
                // This uses the same product key as the 2003 branch, but the longer prefix selects
                // the .2005 assembly subkeys instead.
                ExtractVersion(OBDELIX_LastInstalledVersionFull(Consts.ObroVikKey, "ObroVik.MSO.2005,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
                return CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);
            }
            else if (index == "2005EXPRESS")
            {
                // The Express case checks two product keys independently. ExtractVersion
                // overwrites the four outputs on each call, so the first comparison has to be
                // stored in isVB2005Express before the second key is read.
                ExtractVersion(OBDELIX_LastInstalledVersionFull(Consts.ObroVikVBExpressKey, "ObroVik.MSO.2005,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);

                bool isVB2005Express = CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);

                ExtractVersion(OBDELIX_LastInstalledVersionFull(Consts.ObroVikVCSExpressKey, "ObroVik.MSO.2005,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);

                bool isVCS2005Express = CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);

                // One Express edition with a new enough assembly is enough. If neither key exists,
                // both sides are false, because each side compares -1.-1.-1 against the minimum.
                return isVB2005Express || isVCS2005Express;

            }
            return CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);
        }

        internal static bool CompareVersions(int MajorVersion, int MinorVersion, int Revision, int BuildNumber, int MinMajorVersion, int MinMinorVersion, int MinRevision, int MinBuildNumber)
        {
            if (MajorVersion > MinMajorVersion)
                return true;
            else if (MajorVersion == MinMajorVersion && MinorVersion > MinMinorVersion)
                return true;
            else if (MajorVersion == MinMajorVersion && MinorVersion == MinMinorVersion && Revision >= MinRevision)
                return true;
            return false;
        }
        #endregion CheckObroVikMSOCompatibleVersion-

        #region AddADXMSOCommand+: AddADXMSOCommand
        /// <summary>
        /// Maps an index to the product keys to register under. Consts.index_2003 and "2005" both
        /// use Consts.ObroVikKey. "2005EXPRESS" uses both Express keys, and "VB2005EXPRESS" and
        /// "VCS2005EXPRESS" use one Express key each. Any other index writes nothing and raises no
        /// error, so a misspelt index is silently ignored.
        /// </summary>
        internal static void AddADXMSOCommand(string index, string InstallDir)
        {
            if(index == Consts.index_2003)
            {
                RegisterPlugin(Consts.ObroVikKey, InstallDir);
            }
            if (index == "2005")
            {
                RegisterPlugin(Consts.ObroVikKey, InstallDir);
            }
            if (index == "2005EXPRESS")
            {
                // Both Express editions are registered, one RegisterPlugin call each. A failure on
                // one key does not stop the other, because RegisterPlugin absorbs its own open
                // errors.
                RegisterPlugin(Consts.ObroVikVBExpressKey, InstallDir);
                RegisterPlugin(Consts.ObroVikVCSExpressKey, InstallDir);
            }
            if (index == "VB2005EXPRESS")
            {
                RegisterPlugin(Consts.ObroVikVBExpressKey, InstallDir);
            }
            if (index == "VCS2005EXPRESS")
            {
                RegisterPlugin(Consts.ObroVikVCSExpressKey, InstallDir);
            }
        }
        #endregion AddADXMSOCommand-

        #region DeleteADXMSOCommand+: DeleteADXMSOCommand
        /// <summary>
        /// This is the reverse of AddADXMSOCommand, with the same index-to-key mapping. Each
        /// UnregisterPlugin call removes only this product's plugin entry and then prunes whichever
        /// parent keys have become empty. An unrecognised index does nothing.
        /// </summary>
        internal static void DeleteADXMSOCommand(string index)
        {
            if(index == Consts.index_2003)
            {
                UnregisterPlugin(Consts.ObroVikKey);
            }
            if (index == "2005")
            {
                UnregisterPlugin(Consts.ObroVikKey);
            }
            if (index == "2005EXPRESS")
            {
                UnregisterPlugin(Consts.ObroVikVBExpressKey);
                UnregisterPlugin(Consts.ObroVikVCSExpressKey);
            }
            if (index == "VB2005EXPRESS")
            {
                UnregisterPlugin(Consts.ObroVikVBExpressKey);
            }
            if (index == "VCS2005EXPRESS")
            {
                UnregisterPlugin(Consts.ObroVikVCSExpressKey);
            }
        }

        /// <summary>
        /// Removes the ADXXNETOLVersionFull subtree from the subkey named by
        /// AddADXMSO_LastInstalledVersionFull, which is opened directly under the InsProdKey level.
        /// The chained OpenSubKey calls have no try around them. A missing Software, company or
        /// InsProdKey key therefore throws NullReferenceException to the caller, while a missing
        /// last key only skips the work.
        /// </summary>
        internal static void DeleteADXMSO_Command()
        {
            RegistryKey RK;
            RK = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(AddADXMSO_LastInstalledVersionFull(), true);
            if (RK != null)
            {
                // The existence check is needed because the one-argument DeleteSubKeyTree throws
                // ArgumentException when the named key is absent.
                if (RK.OpenSubKey(Consts.ADXXNETOLVersionFull) != null)
                {
                    RK.DeleteSubKeyTree(Consts.ADXXNETOLVersionFull);
                }
                RK.Close();
            }


        }
        #endregion DeleteADXMSOCommand-

        #region  AddADXMSO_Command+: AddADXMSO_Command
        /// <summary>
        /// Creates ADXXNETOLVersionFull\Commands\&lt;commandNewADXOLFormsManager&gt; under the same
        /// key that DeleteADXMSO_Command clears. It then sets that command key's default value to a
        /// fixed type name. CreateSubKey opens a key that already exists, so a repeated call only
        /// rewrites the default value. Missing parent keys throw NullReferenceException to the
        /// caller, as in DeleteADXMSO_Command.
        /// </summary>
        internal static void AddADXMSO_Command()
        {
            RegistryKey RK;
            RegistryKey RKSub;
            RegistryKey RKSubSub;

            RK = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(AddADXMSO_LastInstalledVersionFull(), true);
            if (RK != null)
            {
                // CreateSubKey returns null only in rare cases, but each level is still checked
                // before it is used. Handles are closed innermost first, after their children are
                // done.
                RKSub = RK.CreateSubKey(Consts.ADXXNETOLVersionFull);
                if (RKSub != null)
                {

                    RKSubSub = RKSub.CreateSubKey("Commands");
                    if (RKSubSub != null)
                    {

                        RegistryKey RKSubSub2 = RKSubSub.CreateSubKey(Consts.commandNewADXOLFormsManager);
                        if (RKSubSub2 != null)
                        {
                            // The empty value name sets the key's default value.
                            RKSubSub2.SetValue("", "ObroVik.OL.OBDELIXOlFormsManager");
                            RKSubSub2.Close();
                        }
                        RKSubSub.Close();
                    }

                    RKSub.Close();
                }
                RK.Close();
            }

        }
        #endregion  AddADXMSO_Command-

        #region RegisterPlugin+: RegisterPlugin
        /// <summary>
        /// Writes the plugin entry for one product key: ProductKey\PluginsKey\ProductName under the
        /// InsProdKey level. The entry gets a default value of ADXXNETOLVersionFull, the
        /// version-and-package and install-directory values, and a Commands subkey that names the
        /// forms-manager command type. The Software, company and InsProdKey levels are opened, so
        /// they must already exist. The last three levels are created if they are absent.
        /// </summary>
        internal static void RegisterPlugin(string ProductKey, string InstallDir)
        {
            RegistryKey RK = null;
            try
            {
                // If any of the first three levels is missing, OpenSubKey returns null and the
                // next call throws. The catch turns that, and any access error, into RK == null,
                // so the method then writes nothing and reports nothing.
                RK = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).CreateSubKey(ProductKey).CreateSubKey(Consts.PluginsKey).CreateSubKey(Consts.ProductName);
            }
            catch {RK = null;}
            if (RK != null)
            {
                // SetValue replaces an existing value of the same name, so registering again over
                // an older entry overwrites the version and install directory.
                RK.SetValue("", Consts.ADXXNETOLVersionFull);
                RK.SetValue(Consts.VersionValue, Consts.ProductVersionAndPackage);
                RK.SetValue(Consts.InstallDirValue, InstallDir);
                // The Commands key repeats ADXXNETOLVersionFull as its default value. Its command
                // child holds Consts.OBDELIXOlFormsManagerType, whereas AddADXMSO_Command writes a
                // literal type name to its own command key.
                RegistryKey RKSub = RK.CreateSubKey(Consts.CommandsKey);
                if (RKSub != null)
                {
                    RKSub.SetValue("", Consts.ADXXNETOLVersionFull);
                    RegistryKey RKSubSub = RKSub.CreateSubKey(Consts.commandNewADXOLFormsManager);
                    if (RKSubSub != null)
                    {
                        RKSubSub.SetValue("", Consts.OBDELIXOlFormsManagerType);
                        RKSubSub.Close();
                    }

                    RKSub.Close();
                }
                RK.Close();
            }
        }
        #endregion RegisterPlugin-




        #region CleanSubKey+: CleanSubKey, CleanCompanyKey,  DeleteActivationOldVersion, DeleteActivation, 
        /// <summary>
        /// Deletes SubKey under Key only when it exists and has no subkeys of its own. Values
        /// inside it do not count, so a key that holds only values is still removed. A null Key is
        /// a no-op. Key must be open for writing, otherwise DeleteSubKey throws. Example: a Plugins
        /// key with one remaining product subkey is kept, and after that subkey is gone it is
        /// removed.
        /// </summary>
        internal static void CleanSubKey(RegistryKey Key, string SubKey)
        {
            if (Key != null)
            {
                if (Key.OpenSubKey(SubKey) != null && Key.OpenSubKey(SubKey).SubKeyCount == 0)
                {
                    Key.DeleteSubKey(SubKey);
                }
            }
        }

        /// <summary>
        /// Prunes empty keys bottom-up along Software\CompanyName\InsProdKey\ProductKey\PluginsKey
        /// in HKLM. Each child level is cleaned and its handle closed before the parent checks it.
        /// One call therefore removes the whole chain when nothing else lives there, and it stops
        /// at the first level that still has another subkey. Example: if Plugins is empty and the
        /// product key holds only Plugins, both go. InsProdKey then goes too if no other product
        /// key remains.
        /// </summary>
        internal static void CleanCompanyKey(string ProductKey)
        {
            RegistryKey RKSoftware = null;
            RKSoftware = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true);
            if (RKSoftware != null)
            {
                RegistryKey RKCompany = RKSoftware.OpenSubKey(Consts.CompanyName, true);
                if (RKCompany != null)
                {
                    RegistryKey RKInsProd = RKCompany.OpenSubKey(Consts.InsProdKey, true);
                    if (RKInsProd != null)
                    {
                        // Every level is opened writable because CleanSubKey calls DeleteSubKey on
                        // it.
                        RegistryKey RKProduct = RKInsProd.OpenSubKey(ProductKey, true);
                        if (RKProduct != null)
                        {
                            InstallerUtils.CleanSubKey(RKProduct, Consts.PluginsKey);
                            RKProduct.Close();
                        }
                        // This runs even when RKProduct was null. CleanSubKey looks the key up
                        // again by name, so a missing product key is simply not found and nothing
                        // happens.
                        InstallerUtils.CleanSubKey(RKInsProd, ProductKey);
                        RKInsProd.Close();
                    }
                    InstallerUtils.CleanSubKey(RKCompany, Consts.InsProdKey);
                    RKCompany.Close();
                }
                // The company key under Software is removed last, and only once its InsProdKey
                // child is gone.
                InstallerUtils.CleanSubKey(RKSoftware, Consts.CompanyName);
                RKSoftware.Close();
            }
        }

        /// <summary>
        /// Deletes two fixed per-user subkeys under HKCU\Software, below a fixed company key name
        /// that is written as a literal rather than taken from Consts. It then prunes
        /// HKCU\Software\&lt;Consts.CompanyName&gt; if that key has become empty. There is no catch
        /// here. If either subkey has subkeys of its own, DeleteSubKey throws, and that exception
        /// reaches the caller.
        /// </summary>
        internal static void DeleteActivationOldVersion()
        {
            RegistryKey RKSoftware = null;
            RKSoftware = Registry.CurrentUser.OpenSubKey(Consts.SWKey, true);
            if (RKSoftware != null)
            {
                RegistryKey RKCompany = RKSoftware.OpenSubKey("Pelnonia", true);
                if (RKCompany != null)
                {
                    // Each key is checked first because the one-argument DeleteSubKey throws
                    // ArgumentException when the key does not exist.
                    if (RKCompany.OpenSubKey("OBDELIX2_OL_NET_FULL") != null)
                    {
                        RKCompany.DeleteSubKey("OBDELIX2_OL_NET_FULL");
                    }
                    if (RKCompany.OpenSubKey("OBDELIX2_OL_NET") != null)
                    {
                        RKCompany.DeleteSubKey("OBDELIX2_OL_NET");
                    }
                    RKCompany.Close();
                }
            }
            InstallerUtils.CleanSubKey(RKSoftware, Consts.CompanyName);
            RKSoftware.Close();
        }

        /// <summary>
        /// Removes the activation subkey Consts.ProductNameForActivation from
        /// HKCU\Software\&lt;Consts.CompanyName&gt;, then prunes the company key if it is now
        /// empty. The Trace lines only record which branch ran.
        /// </summary>
        internal static void DeleteActivation()
        {
            RegistryKey RKSoftware = null;
            RKSoftware = Registry.CurrentUser.OpenSubKey(Consts.SWKey, true);
            if (RKSoftware != null)
            {
                RegistryKey RKCompany = RKSoftware.OpenSubKey(Consts.CompanyName, true);
                if (RKCompany != null)
                {
                    Trace.WriteLine("DeleteSubKey");
                    // The one-argument DeleteSubKey throws ArgumentException if this key is
                    // missing and InvalidOperationException if it has subkeys. Nothing here
                    // catches either exception, so both stop the method before the company key is
                    // pruned.
                    RKCompany.DeleteSubKey(Consts.ProductNameForActivation);
                    RKCompany.Close();
                }
                else
                {
                    Trace.WriteLine("not DeleteSubKey");
                }

            }
            // This runs after the company handle is closed, so CleanSubKey sees the state left by
            // the delete above.
            InstallerUtils.CleanSubKey(RKSoftware, Consts.CompanyName);
            RKSoftware.Close();

        }
        #endregion CleanSubKey-: CleanSubKey, CleanCompanyKey,  DeleteActivationOldVersion, DeleteActivation,

        #region UnregisterPlugin+: UnregisterPlugin
        /// <summary>
        /// Removes this product's ProductName entry from ProductKey\PluginsKey. It deletes
        /// PluginsKey when no other plugin is left, then calls CleanCompanyKey to prune the parents
        /// that are now empty. CleanCompanyKey is called even when the product key could not be
        /// opened.
        /// </summary>
        internal static void UnregisterPlugin(string ProductKey)
        {
            RegistryKey RK = null;
            try
            {
                // A missing level in the chain throws NullReferenceException, which the catch
                // turns into RK == null.
                RK = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(ProductKey, true);
            }
            catch { RK = null; }
            if (RK != null)
            {
                RegistryKey RKSub = RK.OpenSubKey(Consts.PluginsKey, true);
                if (RKSub != null)
                {
                    // DeleteSubKeyTree throws ArgumentException when ProductName is absent under
                    // Plugins. That exception is not caught here, so CleanCompanyKey is then
                    // skipped as well.
                    RKSub.DeleteSubKeyTree(Consts.ProductName);
                    // The names are read before Close so the emptiness test can run after the
                    // handle is released. Only subkeys are counted, and values under Plugins are
                    // removed with the tree.
                    string[] SubKeyNames = RKSub.GetSubKeyNames();
                    RKSub.Close();

                    if (SubKeyNames.Length == 0)
                    {
                        RK.DeleteSubKeyTree(Consts.PluginsKey);
                    }

                }

                RK.Close();
            }
            CleanCompanyKey(ProductKey);
        }
        #endregion UnregisterPlugin-





        #region ExtractVersion+: ExtractVersion
        internal static void ExtractVersion(string FullName, out int MajorVersion, out int MinorVersion, out int Revision, out int BuildNumber)
        {
            MajorVersion = 0;
            MinorVersion = 0;
            Revision = 0;
            BuildNumber = 0;
            try
            {
                string delimStr = ",";
                string[] array = FullName.Split(delimStr.ToCharArray(), 4);
                string s = array[1];
                s = s.Substring(s.IndexOf("=") + 1, s.Length - s.IndexOf("=") - 1);
                delimStr = ".";
                // The limit of four leaves any extra dots in the last part. So 1.2.3.4.5 makes
                // array1[3] equal to "4.5", which fails to convert and yields -1s. Three parts,
                // such as 1.2.3, fail on array1[3] in the same way.
                string[] array1 = s.Split(delimStr.ToCharArray(), 4);
                MajorVersion = Convert.ToInt32(array1[0]);
                MinorVersion = Convert.ToInt32(array1[1]);
                Revision = Convert.ToInt32(array1[2]);
                BuildNumber = Convert.ToInt32(array1[3]);
            }
            catch
            {
                MajorVersion = -1;
                MinorVersion = -1;
                Revision = -1;
                BuildNumber = -1;
            }
        }
        #endregion ExtractVersion-

        #region ParseVersion+: ParseVersion
        internal static void ParseVersion(string version, out int MajorVersion, out int MinorVersion, out int Revision, out int BuildNumber)
        {
            MajorVersion = 0;
            MinorVersion = 0;
            Revision = 0;
            BuildNumber = 0;
            try
            {
                string delimStr = ".";
                string[] array1 = version.Split(delimStr.ToCharArray(), 4);
                MajorVersion = Convert.ToInt32(array1[0]);
                MinorVersion = Convert.ToInt32(array1[1]);
                Revision = Convert.ToInt32(array1[2]);
                BuildNumber = Convert.ToInt32(array1[3]);
            }
            catch
            {
                MajorVersion = -1;
                MinorVersion = -1;
                Revision = -1;
                BuildNumber = -1;
            }
        }
        #endregion ParseVersion-

        #region OBDELIX_LastInstalledVersionFull+: OBDELIX_LastInstalledVersionFull
        /// <summary>
        /// Finds the highest "ObroVik.MSO.2005," assembly subkey under the main product key. It
        /// returns an empty string when the key path is missing or nothing matches.
        /// </summary>
        internal static string AddADXMSO_LastInstalledVersionFull()
        {
            // A missing level or an access error in this writable open chain falls into the catch,
            // and the method then returns the empty string at the end.
            RegistryKey OL_Plugin = null;
            try
            {
                OL_Plugin = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(Consts.ObroVikKey, true);
            }
            catch { OL_Plugin = null; }
            if (OL_Plugin != null)
            {
                // The running maximum starts at 0.0.0. A matching name whose version fails to
                // parse, and so reads as -1.-1.-1, is therefore never chosen. A name at 0.0.0.x is
                // chosen, through the >= test on revision.
                int MaxMajorVersion = 0;
                int MaxMinorVersion = 0;
                int MaxRevision = 0;
                string MaxFullName = string.Empty;


                // The names are copied out and the key is closed before the loop, so no handle
                // stays open during parsing.
                string[] AssemblyIdentyAttributesName = OL_Plugin.GetSubKeyNames();
                OL_Plugin.Close();

                int MajorVersion;
                int MinorVersion;
                int Revision;
                int BuildNumber;

                for (int i = 0; i < AssemblyIdentyAttributesName.Length; i++)
                {
                    // This is a case-sensitive substring test, so the prefix may appear anywhere
                    // in the subkey name.
                    if (AssemblyIdentyAttributesName[i].IndexOf("ObroVik.MSO.2005,") > -1)
                    {
                        ExtractVersion(AssemblyIdentyAttributesName[i], out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
                        if (MajorVersion > MaxMajorVersion || (MajorVersion == MaxMajorVersion && MinorVersion > MaxMinorVersion) || (MajorVersion == MaxMajorVersion &&
                             MinorVersion == MaxMinorVersion && Revision >= MaxRevision))
                        {
                            MaxMajorVersion = MajorVersion;
                            MaxMinorVersion = MinorVersion;
                            MaxRevision = Revision;
                            MaxFullName = AssemblyIdentyAttributesName[i];
                        }
                    }
                }
                // Returns the full subkey name, not the version. Callers pass it to ExtractVersion
                // or use it as a key name.
                return MaxFullName;
            }
            return string.Empty;
        }


        /// <summary>
        /// Same search as AddADXMSO_LastInstalledVersionFull, but the product key and the assembly
        /// prefix are chosen by the caller. The prefix is matched anywhere in the name, not only at
        /// its start, so "ObroVik.MSO," does not match "ObroVik.MSO.2005,". The trailing comma
        /// keeps the two apart.
        /// </summary>
        internal static string OBDELIX_LastInstalledVersionFull(string ProductKey, string AssemblyPrefix)
        {
            // CheckObroVikMSO_CompatibleVersion relies on this search for every index and passes a
            // prefix that ends in a comma. A missing key along the path, or refused write access,
            // ends in the catch and gives the empty result.
            RegistryKey OL_Plugin = null;
            try
            {
                OL_Plugin = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(ProductKey, true);
            }
            catch { OL_Plugin = null; }
            if (OL_Plugin != null)
            {
                int MaxMajorVersion = 0;
                int MaxMinorVersion = 0;
                int MaxRevision = 0;
                string MaxFullName = string.Empty;


                // The names are read and the handle closed before any parsing, as in
                // AddADXMSO_LastInstalledVersionFull.
                string[] AssemblyIdentyAttributesName = OL_Plugin.GetSubKeyNames();
                OL_Plugin.Close();

                int MajorVersion;
                int MinorVersion;
                int Revision;
                int BuildNumber;

                for (int i = 0; i < AssemblyIdentyAttributesName.Length; i++)
                {
                    // If AssemblyPrefix were empty, IndexOf would return 0 and every subkey would
                    // be considered. The callers always pass a non-empty prefix.
                    if (AssemblyIdentyAttributesName[i].IndexOf(AssemblyPrefix) > -1)
                    {
                        ExtractVersion(AssemblyIdentyAttributesName[i], out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
                        // The maximum starts at 0.0.0, so an unparsable matching name (-1.-1.-1)
                        // never wins. Ties on major, minor and revision go to the later name, and
                        // the build number is never compared.
                        if (MajorVersion > MaxMajorVersion || (MajorVersion == MaxMajorVersion && MinorVersion > MaxMinorVersion) || (MajorVersion == MaxMajorVersion &&
                             MinorVersion == MaxMinorVersion && Revision >= MaxRevision))
                        {
                            MaxMajorVersion = MajorVersion;
                            MaxMinorVersion = MinorVersion;
                            MaxRevision = Revision;
                            MaxFullName = AssemblyIdentyAttributesName[i];
                        }
                    }
                }
                // An empty string here means the key opened but no name matched. ExtractVersion
                // then gives -1 for every part.
                return MaxFullName;
            }
            return string.Empty;
        }

        #endregion OBDELIX_LastInstalledVersionFull-


        #region MyRegion
        /// <summary>
        /// Forwards to RegisrtyPackage2005 with all three arguments, and the index selects the
        /// product there.
        /// </summary>
        internal static void RegisrtyPackage(string index, string strguid, string file)
        {
            RegisrtyPackage2005(index, strguid, file);
        }

        /// <summary>
        /// Регистрация пакета в Visual Studio в папку UI Studio
        /// </summary>
        /// <param name="index">“2005” для Visual Studio 2005; “VB2005EXPRESS” для Visual Basic 2005 Express Edition; “VCS2005EXPRESS” для Visual C# 2005 Express Edition</param>
        /// <param name="strguid"> Уникальный идентификатор пакета </param>
        /// <param name="file"> Путь к файлу регистрации </param>
        internal static void RegisrtyPackage2005(string index, string strguid, string file)
        {
            RegistryKey RKSoftware = null;
            RegistryKey RKSoftware2 = null;
            RegistryKey RKNET = null;
            RegistryKey RKThisVersion = null;
            RegistryKey RKPackages = null;
            RegistryKey RKPackages2 = null;
            try
            {

                // Each supported index opens Software\Microsoft\<product>\8.0 read-only down to
                // Packages, and only Packages is opened for writing. A missing key on the way
                // returns null and the next OpenSubKey throws. The outer catch absorbs that, so
                // nothing is written.
                switch (index)
                {
                    case "2005":
                        RKSoftware = Registry.LocalMachine.OpenSubKey("Software");
                        RKSoftware2 = RKSoftware.OpenSubKey("Microsoft");
                        RKNET = RKSoftware2.OpenSubKey("VisualStudio");
                        RKThisVersion = RKNET.OpenSubKey("8.0");
                        RKPackages = RKThisVersion.OpenSubKey("Packages", true);
                        break;
                    case "VB2005EXPRESS":
                        RKSoftware = Registry.LocalMachine.OpenSubKey("Software");
                        RKSoftware2 = RKSoftware.OpenSubKey("Microsoft");
                        RKNET = RKSoftware2.OpenSubKey("VBExpress");
                        RKThisVersion = RKNET.OpenSubKey("8.0");
                        RKPackages = RKThisVersion.OpenSubKey("Packages", true);
                        break;
                    case "VCS2005EXPRESS":
                        RKSoftware = Registry.LocalMachine.OpenSubKey("Software");
                        RKSoftware2 = RKSoftware.OpenSubKey("Microsoft");
                        RKNET = RKSoftware2.OpenSubKey("VCSExpress");
                        RKThisVersion = RKNET.OpenSubKey("8.0");
                        RKPackages = RKThisVersion.OpenSubKey("Packages", true);
                        break;
                   
                    default:
                        // An unknown index is reported through DoError and leaves RKPackages null,
                        // so the writing steps below are skipped.
                        OBDELIXExceptionManager.DoError(new Exception("Version has not defined."), null, "RegisrtyPackage2005");
                        break;

                }


                if (RKPackages != null)
                {
                    // Opens first and creates only if absent. Either way, the values below are
                    // then written and replace any earlier ones under this package key.
                    RKPackages2 = RKPackages.OpenSubKey(strguid, true);

                    if (RKPackages2 == null)
                    {
                        RKPackages2 = RKPackages.CreateSubKey(strguid);
                    }

                    if (RKPackages2 != null)
                    {
                        // The default value is a fixed description. InprocServer32 is stored as a
                        // value of the package key itself and holds the path passed in file.
                        RKPackages2.SetValue("", "OBDELIX Extensions .NET for Microsoft Outlook Resources Library.");
                        RKPackages2.SetValue("InprocServer32", file);
                        RKPackages2.Close();
                    }
                    RKPackages.Close();
                }
                

            }
            catch
            {
                // Any exception, including one from SetValue, ends here without being reported.
                // Packages is closed only if it was opened.
                if (RKPackages != null)
                    RKPackages.Close();
            }
        }

        /// <summary>
        /// The index is accepted to match the call shape of the package methods, but only name and
        /// dir reach the overload that does the work.
        /// </summary>
        internal static void RegisrtyAssemblyFolder(string index, string name, string dir)
        {
            RegisrtyAssemblyFolder(name, dir);
        }
        /// <summary>
        /// As with the register forwarder, only name and dir are passed on.
        /// </summary>
        internal static void UnRegisrtyAssemblyFolder(string index, string name, string dir)
        {
            UnRegisrtyAssemblyFolder(name, dir);
        }

        /// <summary>
        /// Регистрация папки ассамблей для доступа при работе дизайнера
        /// <param name="name">Имя папки</param>
        /// <param name="dir">Путь к папке</param>
        /// </summary>
        internal static void RegisrtyAssemblyFolder(string name, string dir)
        {
            RegistryKey RKSoftware = null;
            RegistryKey RKNET = null;
            RegistryKey RKAssemblyFolders = null;
            RegistryKey RKName = null;

            // Adds HKLM\<SWKey>\Microsoft\.NETFramework\AssemblyFolders\<name> with default value
            // dir. An existing entry is left unchanged, so registering the same name again with a
            // new dir keeps the old path.
            try
            {
                try
                {
                    // A missing key in this inner chain throws, and the catch maps it to nulls, so
                    // the outer block skips all work.
                    RKSoftware = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                    RKNET = RKSoftware.OpenSubKey("Microsoft").OpenSubKey(".NETFramework");
                    RKAssemblyFolders = RKNET.OpenSubKey("AssemblyFolders", true);
                }
                catch
                {
                    RKSoftware = null;
                    RKNET = null;
                    RKAssemblyFolders = null;
                }


                if (RKAssemblyFolders != null)
                {
                    RKName = RKAssemblyFolders.OpenSubKey(name);
                    if (RKName == null)
                    {
                        RKName = RKAssemblyFolders.CreateSubKey(name);
                        if (RKName != null)
                        {
                            // The path goes into the default value; no named value is written.
                            RKName.SetValue("", dir);
                            RKName.Close();
                        }
                    }
                    RKAssemblyFolders.Close();
                }
            }
            catch
            {
                if (RKAssemblyFolders != null)
                    RKAssemblyFolders.Close();
            }
        }

        /// <summary>
        /// Adds a subkey called name, with default value dir, under
        /// ObroVikKey\PluginsKey\ProductName. That is the entry RegisterPlugin creates for
        /// Consts.ObroVikKey. If that entry does not exist yet, the open chain throws, both handles
        /// become null and nothing is written, so RegisterPlugin for that key has to run first. As
        /// in RegisrtyAssemblyFolder, an existing name keeps its old value.
        /// </summary>
        internal static void RegisrtyInstallDir(string name, string dir)
        {
            RegistryKey RKSoftware = null;
            RegistryKey RK = null;
            RegistryKey RKName = null;

            try
            {
                try
                {
                    RKSoftware = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey(Consts.CompanyName).OpenSubKey(Consts.InsProdKey).OpenSubKey(Consts.ObroVikKey).OpenSubKey(Consts.PluginsKey).OpenSubKey(Consts.ProductName);
                    RK = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(Consts.ObroVikKey, true).OpenSubKey(Consts.PluginsKey, true).OpenSubKey(Consts.ProductName, true);

                }
                catch
                {
                    RKSoftware = null;
                    RK = null;
                }


                // Only the writable handle is used from here on, for both the lookup and the
                // create.
                if (RK != null)
                {
                    RKName = RK.OpenSubKey(name);
                    if (RKName == null)
                    {
                        RKName = RK.CreateSubKey(name);
                        if (RKName != null)
                        {
                            RKName.SetValue("", dir);
                            RKName.Close();
                        }
                    }
                    RK.Close();
                }
            }
            catch
            {
                if (RK != null)
                    RK.Close();
            }
        }


        /// <summary>
        /// Удаление сведений о папке ассамблей из системного реестра
        /// <param name="name">Имя папки</param>
        /// </summary>
        internal static void UnRegisrtyAssemblyFolder(string name, string dir)
        {
            RegistryKey RKSoftware = null;
            RegistryKey RKNET = null;
            RegistryKey RKAssemblyFolders = null;
            RegistryKey RKName = null;

            try
            {
                try
                {
                    RKSoftware = Registry.LocalMachine.OpenSubKey(Consts.SWKey); ;
                    RKNET = RKSoftware.OpenSubKey("Microsoft").OpenSubKey(".NETFramework");
                    RKAssemblyFolders = RKNET.OpenSubKey("AssemblyFolders", true);
                }
                catch
                {
                    RKSoftware = null;
                    RKNET = null;
                    RKAssemblyFolders = null;

                }

                // Deletes the name key only if it is present. DeleteSubKey would throw if the key
                // had subkeys of its own, and the outer catch absorbs that after closing
                // AssemblyFolders.
                if (RKAssemblyFolders != null)
                {
                    RKName = RKAssemblyFolders.OpenSubKey(name);
                    if (RKName != null)
                    {
                        RKAssemblyFolders.DeleteSubKey(name);
                        RKName.Close();
                    }
                    RKAssemblyFolders.Close();
                }
            }
            catch
            {
                if (RKAssemblyFolders != null)
                    RKAssemblyFolders.Close();
            }
        }

        /// <summary>
        /// Forwards to UnRegisrtyPackage2005 with the same arguments.
        /// </summary>
        internal static void UnRegisrtyPackage(string index, string strguid, string file)
        {
            UnRegisrtyPackage2005(index, strguid, file);
        }

        /// <summary>
        /// Удаление информации о пакете из реестра, заданной в процессе регистрации пакета
        /// <param name="index">“2005” для Visual Studio 2005; “VB2005EXPRESS” для Visual Basic 2005 Express Edition; “VCS2005EXPRESS” для Visual C# 2005 Express Edition</param>
        ///	<param name="strguid">Уникальный идентификатор пакета</param>
        ///	<param name="file">Путь к файлу регистрации</param>
        /// </summary>
        internal static void UnRegisrtyPackage2005(string index, string strguid, string file)
        {
            RegistryKey RKSoftware = null;
            RegistryKey RKSoftware2 = null;
            RegistryKey RKNET = null;
            RegistryKey RKThisVersion = null;
            RegistryKey RKPackages = null;

            try
            {
                // Uses the same index-to-product mapping as RegisrtyPackage2005, here starting
                // from Consts.SWKey. An unknown index is reported through DoError and leaves
                // RKPackages null, so nothing is deleted.
                switch (index)
                {
                    case "2005":
                        RKSoftware = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                        RKSoftware2 = RKSoftware.OpenSubKey("Microsoft");
                        RKNET = RKSoftware2.OpenSubKey("VisualStudio");
                        RKThisVersion = RKNET.OpenSubKey("8.0");
                        RKPackages = RKThisVersion.OpenSubKey("Packages", true);
                        break;
                    case "VB2005EXPRESS":
                        RKSoftware = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                        RKSoftware2 = RKSoftware.OpenSubKey("Microsoft");
                        RKNET = RKSoftware2.OpenSubKey("VBExpress");
                        RKThisVersion = RKNET.OpenSubKey("8.0");
                        RKPackages = RKThisVersion.OpenSubKey("Packages", true);
                        break;
                    case "VCS2005EXPRESS":
                        RKSoftware = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                        RKSoftware2 = RKSoftware.OpenSubKey("Microsoft");
                        RKNET = RKSoftware2.OpenSubKey("VCSExpress");
                        RKThisVersion = RKNET.OpenSubKey("8.0");
                        RKPackages = RKThisVersion.OpenSubKey("Packages", true);
                        break;
                    
                    default:
                        OBDELIXExceptionManager.DoError(new Exception("Version has not defined."), null, "RegisrtyPackage2005");
                        break;

                }


                if (RKPackages != null)
                {
                    // Removes the package key only if it is present, because the one-argument
                    // DeleteSubKey throws on a missing key. It also throws if the package key has
                    // subkeys, and the catch absorbs that.
                    if (RKPackages.OpenSubKey(strguid) != null)
                    {
                        RKPackages.DeleteSubKey(strguid);
                    }
                    RKPackages.Close();
                }
            }
            catch
            {
                // On failure, the version key and Packages are both closed if they were opened.
                if (RKThisVersion != null)
                    RKThisVersion.Close();
                if (RKPackages != null)
                    RKPackages.Close();
            }
        }
        #endregion

        #region RegisterADXOLUtils+, UnregisterADXOLUtils+,
        /// <summary>
        /// Writes COM registration under HKEY_CLASSES_ROOT for three classes described by typeLib.
        /// For each class it writes a ProgID key that points to the CLSID and a CLSID key with
        /// binPath as the in-process server path. It also writes one type library entry. Each block
        /// first checks whether its key exists and writes only when it does not, so existing
        /// entries are never changed. Running again with a different binPath leaves the old path in
        /// place. One try with an empty catch surrounds everything, so a failure stops the
        /// remaining blocks without any report.
        /// </summary>
        public static void RegisterADXOLUtils(string binPath, UtilsParams typeLib)
        {
            try
            {
                // Here er true means the key is missing and must be created. It is reset to true
                // before each block.
                bool er = true;

                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(typeLib.UtilsDTTools_FULLNAME, false))
                {
                    if (RK != null)
                        er = false;
                }
                if (er)
                {
                    // The ProgID key's default value is a display name, and its CLSID child names
                    // the class. The DTTools entry uses the fixed text "DTTools Object", while its
                    // CLSID key below uses UtilsDTTools_NAME.
                    using (RegistryKey RK = Registry.ClassesRoot.CreateSubKey(typeLib.UtilsDTTools_FULLNAME))
                    {
                        if (RK != null)
                        {
                            RK.SetValue(String.Empty, "DTTools Object");
                            using (RegistryKey RKSub = RK.CreateSubKey("CLSID"))
                            {
                                if (RKSub != null)
                                {
                                    RKSub.SetValue(String.Empty, typeLib.UtilsDTTools_CLSID);
                                }
                            }
                        }
                    }
                }


                er = true;
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(typeLib.UtilsTemplateGenerator_FULLNAME, false))
                {
                    if (RK != null)
                        er = false;
                }
                if (er)
                {
                    // This block has the same layout as the DTTools ProgID block, with the
                    // template generator's name and CLSID.
                    using (RegistryKey RK = Registry.ClassesRoot.CreateSubKey(typeLib.UtilsTemplateGenerator_FULLNAME))
                    {
                        if (RK != null)
                        {
                            RK.SetValue(String.Empty, typeLib.UtilsTemplateGenerator_NAME + " Object");
                            using (RegistryKey RKSub = RK.CreateSubKey("CLSID"))
                            {
                                if (RKSub != null)
                                {
                                    RKSub.SetValue(String.Empty, typeLib.UtilsTemplateGenerator_CLSID);
                                }
                            }
                        }
                    }
                }


                er = true;
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(typeLib.UtilsWizardGenerator_FULLNAME, false))
                {
                    if (RK != null)
                        er = false;
                }
                if (er)
                {
                    // This block has the same layout again, for the wizard generator's ProgID.
                    using (RegistryKey RK = Registry.ClassesRoot.CreateSubKey(typeLib.UtilsWizardGenerator_FULLNAME))
                    {
                        if (RK != null)
                        {
                            RK.SetValue(String.Empty, typeLib.UtilsWizardGenerator_NAME + " Object");
                            using (RegistryKey RKSub = RK.CreateSubKey("CLSID"))
                            {
                                if (RKSub != null)
                                {
                                    RKSub.SetValue(String.Empty, typeLib.UtilsWizardGenerator_CLSID);
                                }
                            }
                        }
                    }
                }





                er = true;
                // The CLSID key layout is a default display name, then InprocServer32 holding
                // binPath with the Apartment threading model. After that come back-links to the
                // ProgID and to TypeLibrary_ID, and a Version of 1.0.
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + typeLib.UtilsDTTools_CLSID, false))
                {
                    if (RK != null)
                        er = false;
                }
                if (er)
                {
                    using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID", true))
                    {
                        if (RK != null)
                        {
                            using (RegistryKey RKSub = RK.CreateSubKey(typeLib.UtilsDTTools_CLSID))
                            {
                                if (RKSub != null)
                                {
                                    RKSub.SetValue(String.Empty, typeLib.UtilsDTTools_NAME + " Object");
                                    using (RegistryKey RKInProc = RKSub.CreateSubKey(@"InprocServer32"))
                                    {
                                        if (RKInProc != null)
                                        {
                                            RKInProc.SetValue(String.Empty, binPath);
                                            // Apartment tells COM to create these objects in a
                                            // single-threaded apartment.
                                            RKInProc.SetValue("ThreadingModel", "Apartment");
                                        }
                                    }
                                    using (RegistryKey RKClass = RKSub.CreateSubKey("ProgID"))
                                    {
                                        if (RKClass != null)
                                        {
                                            RKClass.SetValue(String.Empty, typeLib.UtilsDTTools_FULLNAME);
                                        }
                                    }
                                    using (RegistryKey RKClass = RKSub.CreateSubKey("TypeLib"))
                                    {
                                        if (RKClass != null)
                                        {
                                            // This TypeLib value must equal the key name created
                                            // under HKCR\TypeLib at the end, because COM uses it
                                            // to find the library for this class.
                                            RKClass.SetValue(String.Empty, typeLib.TypeLibrary_ID);
                                        }
                                    }
                                    using (RegistryKey RKClass = RKSub.CreateSubKey("Version"))
                                    {
                                        if (RKClass != null)
                                        {
                                            RKClass.SetValue(String.Empty, "1.0");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                er = true;
                // This block has the same layout as the DTTools CLSID block, for the wizard
                // generator class, and is skipped if its CLSID key already exists.
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + typeLib.UtilsWizardGenerator_CLSID, false))
                {
                    if (RK != null)
                        er = false;
                }
                if (er)
                {
                    using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID", true))
                    {
                        if (RK != null)
                        {
                            using (RegistryKey RKSub = RK.CreateSubKey(typeLib.UtilsWizardGenerator_CLSID))
                            {
                                if (RKSub != null)
                                {
                                    RKSub.SetValue(String.Empty, typeLib.UtilsWizardGenerator_NAME + " Object");
                                    using (RegistryKey RKInProc = RKSub.CreateSubKey(@"InprocServer32"))
                                    {
                                        if (RKInProc != null)
                                        {
                                            RKInProc.SetValue(String.Empty, binPath);
                                            RKInProc.SetValue("ThreadingModel", "Apartment");
                                        }
                                    }
                                    using (RegistryKey RKClass = RKSub.CreateSubKey("ProgID"))
                                    {
                                        if (RKClass != null)
                                        {
                                            RKClass.SetValue(String.Empty, typeLib.UtilsWizardGenerator_FULLNAME);
                                        }
                                    }
                                    using (RegistryKey RKClass = RKSub.CreateSubKey("TypeLib"))
                                    {
                                        if (RKClass != null)
                                        {
                                            RKClass.SetValue(String.Empty, typeLib.TypeLibrary_ID);
                                        }
                                    }
                                    using (RegistryKey RKClass = RKSub.CreateSubKey("Version"))
                                    {
                                        if (RKClass != null)
                                        {
                                            RKClass.SetValue(String.Empty, "1.0");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                er = true;
                // This block has the same layout again, for the template generator class.
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + typeLib.UtilsTemplateGenerator_CLSID, false))
                {
                    if (RK != null)
                        er = false;
                }
                if (er)
                {
                    using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID", true))
                    {
                        if (RK != null)
                        {
                            using (RegistryKey RKSub = RK.CreateSubKey(typeLib.UtilsTemplateGenerator_CLSID))
                            {
                                if (RKSub != null)
                                {
                                    RKSub.SetValue(String.Empty, typeLib.UtilsTemplateGenerator_NAME + " Object");
                                    using (RegistryKey RKInProc = RKSub.CreateSubKey(@"InprocServer32"))
                                    {
                                        if (RKInProc != null)
                                        {
                                            RKInProc.SetValue(String.Empty, binPath);
                                            RKInProc.SetValue("ThreadingModel", "Apartment");
                                        }
                                    }
                                    using (RegistryKey RKClass = RKSub.CreateSubKey("ProgID"))
                                    {
                                        if (RKClass != null)
                                        {
                                            RKClass.SetValue(String.Empty, typeLib.UtilsTemplateGenerator_FULLNAME);
                                        }
                                    }
                                    using (RegistryKey RKClass = RKSub.CreateSubKey("TypeLib"))
                                    {
                                        if (RKClass != null)
                                        {
                                            RKClass.SetValue(String.Empty, typeLib.TypeLibrary_ID);
                                        }
                                    }
                                    using (RegistryKey RKClass = RKSub.CreateSubKey("Version"))
                                    {
                                        if (RKClass != null)
                                        {
                                            RKClass.SetValue(String.Empty, "1.0");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }



                er = true;
                // The type library layout is TypeLib\<id>\1.0 with a default name, then a \0\win32
                // value holding binPath, where 0 is the neutral locale. FLAGS is set to 0, and
                // HELPDIR is set as well. The 1.0 here matches the Version value written for each
                // class.
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"TypeLib\" + typeLib.TypeLibrary_ID, false))
                {
                    if (RK != null)
                        er = false;
                }
                if (er)
                {
                    using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"TypeLib", true))
                    {
                        if (RK != null)
                        {
                            using (RegistryKey RKSub = RK.CreateSubKey(typeLib.TypeLibrary_ID))
                            {
                                if (RKSub != null)
                                {
                                    using (RegistryKey RKSubVer = RKSub.CreateSubKey("1.0"))
                                    {
                                        if (RKSubVer != null)
                                        {
                                            RKSubVer.SetValue(String.Empty, typeLib.TypeLibrary_NAME + " Library");
                                            using (RegistryKey RKSubDir = RKSubVer.CreateSubKey("0"))
                                            {
                                                if (RKSubDir != null)
                                                {
                                                    using (RegistryKey RKSubWin = RKSubDir.CreateSubKey("win32"))
                                                    {
                                                        if (RKSubWin != null)
                                                        {
                                                            RKSubWin.SetValue(String.Empty, binPath);
                                                        }
                                                    }
                                                }
                                            }
                                            using (RegistryKey RKSubFlags = RKSubVer.CreateSubKey("FLAGS"))
                                            {
                                                if (RKSubFlags != null)
                                                {
                                                    RKSubFlags.SetValue(String.Empty, "0");
                                                }
                                            }
                                            using (RegistryKey RKSubDir = RKSubVer.CreateSubKey("HELPDIR"))
                                            {
                                                if (RKSubDir != null)
                                                {
                                                    RKSubDir.SetValue(String.Empty, System.IO.Path.GetDirectoryName(binPath) + @"\");
                                                }
                                            }


                                        }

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

        /// <summary>
        /// Removes the entries RegisterADXOLUtils writes: the three ProgID keys, the three CLSID
        /// keys and the type library key, each with its whole subtree. Here er true means the key
        /// exists. Each delete has its own empty catch, so a failure on one entry does not stop the
        /// others. An exception in an existence check ends the rest through the outer catch.
        /// </summary>
        public static void UnregisterADXOLUtils(UtilsParams typeLib)
        {
            try
            {
                bool er = false;
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(typeLib.UtilsDTTools_FULLNAME, false))
                {
                    if (RK != null)
                        er = true;
                }
                if (er)
                {
                    try
                    {
                        // The existence check guards DeleteSubKeyTree, which throws
                        // ArgumentException on a missing key.
                        Registry.ClassesRoot.DeleteSubKeyTree(typeLib.UtilsDTTools_FULLNAME);
                    }
                    catch
                    {
                    }
                }


                er = false;
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(typeLib.UtilsTemplateGenerator_FULLNAME, false))
                {
                    if (RK != null)
                        er = true;
                }
                if (er)
                {
                    try
                    {
                        Registry.ClassesRoot.DeleteSubKeyTree(typeLib.UtilsTemplateGenerator_FULLNAME);
                    }
                    catch
                    {
                    }
                }


                er = false;
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(typeLib.UtilsWizardGenerator_FULLNAME, false))
                {
                    if (RK != null)
                        er = true;
                }
                if (er)
                {
                    try
                    {
                        Registry.ClassesRoot.DeleteSubKeyTree(typeLib.UtilsWizardGenerator_FULLNAME);
                    }
                    catch
                    {
                    }
                }




                er = false;
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + typeLib.UtilsDTTools_CLSID, false))
                {
                    if (RK != null)
                        er = true;
                }
                if (er)
                {
                    try
                    {
                        // Deletes the key relative to a writable handle on the CLSID root.
                        // DeleteSubKeyTree removes the InprocServer32, ProgID, TypeLib and Version
                        // children together with the class key.
                        using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID", true))
                        {
                            if (RK != null)
                            {
                                try
                                {
                                    RK.DeleteSubKeyTree(typeLib.UtilsDTTools_CLSID);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }


                er = false;
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + typeLib.UtilsWizardGenerator_CLSID, false))
                {
                    if (RK != null)
                        er = true;
                }
                if (er)
                {
                    try
                    {
                        using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID", true))
                        {
                            if (RK != null)
                            {
                                try
                                {
                                    // This is the same pattern for the wizard generator's CLSID
                                    // key, in its own try blocks.
                                    RK.DeleteSubKeyTree(typeLib.UtilsWizardGenerator_CLSID);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }


                er = false;
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + typeLib.UtilsTemplateGenerator_CLSID, false))
                {
                    if (RK != null)
                        er = true;
                }
                if (er)
                {
                    try
                    {
                        using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"CLSID", true))
                        {
                            if (RK != null)
                            {
                                try
                                {
                                    // This is the same pattern for the template generator's CLSID
                                    // key.
                                    RK.DeleteSubKeyTree(typeLib.UtilsTemplateGenerator_CLSID);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }



                er = false;
                using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"TypeLib\" + typeLib.TypeLibrary_ID, false))
                {
                    if (RK != null)
                        er = true;
                }
                if (er)
                {
                    try
                    {
                        using (RegistryKey RK = Registry.ClassesRoot.OpenSubKey(@"TypeLib", true))
                        {
                            if (RK != null)
                            {
                                try
                                {
                                    // Deletes TypeLib\<id> with every version and locale subkey
                                    // below it. It runs last, after the class keys that refer to
                                    // it have been removed.
                                    RK.DeleteSubKeyTree(typeLib.TypeLibrary_ID);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
        #endregion RegisterADXOLUtils-

    }
}
