/*
 * Installer helpers that write and remove HKLM registry entries: command keys under the latest
 * installed version key, .NET assembly folders, Visual Studio package keys, toolbox items, and COM
 * plus GAC registration of assemblies. The AddADXMSO_*_LastInstalledVersionFull methods scan
 * subkey names, parse each with ExtractVersion and return the highest match. That name feeds both
 * the version compatibility checks and the Add/Delete command methods, which open the
 * ObroVik\InstalledProducts\<name> key. Uninstalling an assembly runs in a separate AppDomain
 * through UnregistrationHelper, which is a MarshalByRefObject, so the loaded assembly goes away
 * when that domain is unloaded. Most registry failures are caught and leave the registry
 * unchanged.
 */
namespace ObroVik.ToolbarControls {
  using System;
  using Microsoft.Win32;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Runtime.InteropServices.ComTypes;
  using System.Reflection;
  using System.Security.Policy;
  using System.Windows.Forms;
  using EnvDTE;
  using System.Globalization;

  /// <summary>
  /// Every member is static; the only shared state is the invariant culture used for ProgID
  /// comparison.
  /// </summary>
  public class InstallerUtils {

    /// <summary>
    /// The invariant culture makes the case-insensitive ProgID match in CompareADXStrings give the
    /// same result whatever culture the machine uses.
    /// </summary>
    private static CultureInfo ADXCultureInfo = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// PreserveSig = false makes a failing HRESULT from oleaut32 surface as a .NET exception rather
    /// than a return code.
    /// </summary>
    [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    static extern void RegisterTypeLib(ITypeLib ptlib,
      [MarshalAs(UnmanagedType.LPWStr)] 
		  string szFullPath,
      [MarshalAs(UnmanagedType.LPWStr)] 
		  string szHelpDir);

    /// <summary>
    /// Picks the check by index, and sets a message only when a known index fails. Any other index
    /// returns false with an empty message.
    /// </summary>
    internal static bool CheckObroVikMSOCompatibleVersion(string index, out string exceptionMessage) {
      exceptionMessage = "";
      bool ret = false;
      if (index == Consts.index_2003) {
        ret = CheckObroVikMSO_2003_CompatibleVersion();
        if (!ret) {
          exceptionMessage = Consts.msgNotCompatibleVersion_ADXMSO2003;
        }
      }
      if (index == Consts.index_2005) {
        ret = CheckObroVikMSO_2005_CompatibleVersion();
        if (!ret) {
          exceptionMessage = Consts.msgNotCompatibleVersion_ADXMSO2005;
        }
      }

      return ret;

    }

    internal static bool CheckObroVikMSO_2003_CompatibleVersion() {
      int Major, Minor, Build, Revision;
      // existing versions less 2.6.1760.0
      ExtractVersion(AddADXMSO_2003_LastInstalledVersionFull(), out Major, out Minor, out Build, out Revision);
      // ExtractVersion yields -1 for everything when no version was found, because an empty name
      // fails its split. That case sends the search to the second registry location.
      if (Major <= 0) {  // ObroVik.NET for installed version 
        ExtractVersion(AddADXMSO_2003_LastInstalledVersionFull2(), out Major, out Minor, out Build, out Revision);
      }
      // If both locations come up empty, Major stays -1 and every branch below fails, so the
      // result is false.
      if (Major > 2) {
        return true;
      } else if ((Major == 2) && (Minor > 6)) {
        return true;
      } else if ((Major == 2) && (Minor == 6) && (Build >= 1760)) {
        return true;
      } else {
        return false;
      }
    }

    /// <summary>
    /// Same scheme with a threshold of 2.4.1757. For example, 2.4.1757.0 gives true and 2.3.9999.0
    /// gives false.
    /// </summary>
    internal static bool CheckObroVikMSO_2005_CompatibleVersion() {
      int Major, Minor, Build, Revision;
      // existing versions less 2.4.1757.0
      ExtractVersion(AddADXMSO_2005_LastInstalledVersionFull(), out Major, out Minor, out Build, out Revision);
      if (Major <= 0) {  // ObroVik.NET for installed version 
        ExtractVersion(AddADXMSO_2005_LastInstalledVersionFull2(), out Major, out Minor, out Build, out Revision);
      }
      if (Major > 2) {
        return true;
      } else if ((Major == 2) && (Minor > 4)) {
        return true;
      } else if ((Major == 2) && (Minor == 4) && (Build >= 1757)) {
        return true;
      } else {
        return false;
      }
    }

    /// <summary>
    /// The Outlook 2003 branch has no empty-version test here because AddADXMSO_2003_OL_Command
    /// does that test itself. Every other branch runs only when a 2003 or 2005 version was found.
    /// </summary>
    internal static void AddADXMSOCommand(string product, string index) {
      if (product.ToUpper() == Consts.productADXOlFormsManager) {
        if (index == Consts.index_2003) {
          AddADXMSO_2003_OL_Command();
        }
        if (index == Consts.index_2005 && AddADXMSO_2005_LastInstalledVersionFull() != String.Empty) {
          AddADXMSO_2005_OL_Command();
        }
      }
      if (product.ToUpper() == Consts.productADXXlFormsManager) {
        if (index == Consts.index_2003 && AddADXMSO_2003_LastInstalledVersionFull() != String.Empty) {
          AddADXMSO_2003_XL_Command();
        }
        if (index == Consts.index_2005 && AddADXMSO_2005_LastInstalledVersionFull() != String.Empty) {
          AddADXMSO_2005_XL_Command();
        }
      }
    }

    /// <summary>
    /// Both sides are upper-cased here, so the product match does not depend on the case of the
    /// argument or the constant.
    /// </summary>
    internal static void DeleteADXMSOCommand(string product, string index) {
      if (product.ToUpper() == Consts.productADXOlFormsManager.ToUpper()) {
        if (index == Consts.index_2003 && AddADXMSO_2003_LastInstalledVersionFull() != String.Empty) {
          DeleteADXMSO_2003_OL_Command();
        }
        if (index == Consts.index_2005 && AddADXMSO_2005_LastInstalledVersionFull() != String.Empty) {
          DeleteADXMSO_2005_OL_Command();
        }
      }
      if (product.ToUpper() == Consts.productADXXlFormsManager.ToUpper()) {
        if (index == Consts.index_2003 && AddADXMSO_2003_LastInstalledVersionFull() != String.Empty) {
          DeleteADXMSO_2003_XL_Command();
        }
        if (index == Consts.index_2005 && AddADXMSO_2005_LastInstalledVersionFull() != String.Empty) {
          DeleteADXMSO_2005_XL_Command();
        }
      }
    }

    /// <summary>
    /// Each OpenSubKey in the chain returns null when a key is missing. The next call on that null
    /// then throws NullReferenceException, which the empty catch absorbs, so key stays null and
    /// nothing is deleted.
    /// </summary>
    internal static void DeleteADXMSO_2003_OL_Command() {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "ObroVik", true
        ).OpenSubKey(
          "InstalledProducts", true
        ).OpenSubKey(
          AddADXMSO_2003_LastInstalledVersionFull(), true
        );
      }
      catch {
      }
      if (key != null) {        
        // DeleteSubKeyTree throws when the subkey is missing, so the code tests for it first.
        // Deleting the tree also removes the nested Commands key written by the Add methods.
        if (key.OpenSubKey(Consts.ObroVikOL_2003_VersionFull) != null) {
          key.DeleteSubKeyTree(Consts.ObroVikOL_2003_VersionFull);
        }
        key.Close();        
      }
    }

    /// <summary>
    /// Excel counterpart of the Outlook 2003 delete; it takes the same path and removes the XL
    /// version subtree.
    /// </summary>
    internal static void DeleteADXMSO_2003_XL_Command() {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "ObroVik", true
        ).OpenSubKey(
          "InstalledProducts", true
        ).OpenSubKey(
          AddADXMSO_2003_LastInstalledVersionFull(), true
        );
      }
      catch {
      }
      if (key != null) {
        if (key.OpenSubKey(Consts.ObroVikXL_2003_VersionFull) != null) {
          key.DeleteSubKeyTree(Consts.ObroVikXL_2003_VersionFull);
        }        
        key.Close();
      }
    }

    /// <summary>
    /// Looks up the base key through the 2005 version search and removes the Outlook 2005 subtree.
    /// </summary>
    internal static void DeleteADXMSO_2005_OL_Command() {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "ObroVik", true
        ).OpenSubKey(
          "InstalledProducts", true
        ).OpenSubKey(
          AddADXMSO_2005_LastInstalledVersionFull(), true
        );
      }
      catch {
      }
      if (key != null) {
        if (key.OpenSubKey(Consts.ObroVikOL_2005_VersionFull) != null) {
          key.DeleteSubKeyTree(Consts.ObroVikOL_2005_VersionFull);
        }
        key.Close();
      }
    }

    /// <summary>
    /// Looks up the base key through the 2005 version search and removes the Excel 2005 subtree.
    /// </summary>
    internal static void DeleteADXMSO_2005_XL_Command() {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "ObroVik", true
        ).OpenSubKey(
          "InstalledProducts", true
        ).OpenSubKey(
          AddADXMSO_2005_LastInstalledVersionFull(), true
        );
      }
      catch {
      }
      if (key != null) {
        if (key.OpenSubKey(Consts.ObroVikXL_2005_VersionFull) != null) {
          key.DeleteSubKeyTree(Consts.ObroVikXL_2005_VersionFull);
        }
        key.Close();
      }
    }

    /// <summary>
    /// Builds &lt;version&gt;\&lt;OL 2003 key&gt;\Commands\&lt;command&gt; under
    /// ObroVik\InstalledProducts. CreateSubKey opens keys that already exist, so a second run
    /// rewrites the value rather than adding a duplicate.
    /// </summary>
    internal static void AddADXMSO_2003_OL_Command() {
      RegistryKey key = null;
      string versionFull = AddADXMSO_2003_LastInstalledVersionFull();
      // With no installed version found there is no parent key to write under, so the method stops
      // before touching the registry.
      if (versionFull == String.Empty) {
        return;
      }
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "ObroVik", true
        ).OpenSubKey(
          "InstalledProducts", true
        ).OpenSubKey(
          versionFull, true
        );
      }
      catch {
      }
      if (key != null) {
        // The nested keys are closed from the innermost one outward, each only when its creation
        // returned a key.
        RegistryKey newVersionKey = key.CreateSubKey(Consts.ObroVikOL_2003_VersionFull);
        if (newVersionKey != null) {
          RegistryKey commandsKey = newVersionKey.CreateSubKey("Commands");
          if (commandsKey != null) {
            RegistryKey ADXOLCommand = commandsKey.CreateSubKey(Consts.commandNewADXOLFormsManager);
            if (ADXOLCommand != null) {
              // An empty value name writes the key's default value.
              ADXOLCommand.SetValue("", "ObroVik.OL.ADXOlFormsManager");
              ADXOLCommand.Close();
            }
            commandsKey.Close();
          }
          newVersionKey.Close();
        }
        key.Close();
      }
    }

    /// <summary>
    /// Same layout as the Outlook 2003 method, with the Excel version key and command name. The
    /// empty-version test is left to AddADXMSOCommand.
    /// </summary>
    internal static void AddADXMSO_2003_XL_Command() {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "ObroVik", true
        ).OpenSubKey(
          "InstalledProducts", true
        ).OpenSubKey(
          AddADXMSO_2003_LastInstalledVersionFull(), true
        );
      }
      catch {
      }
      if (key != null) {
        RegistryKey newVersionKey = key.CreateSubKey(Consts.ObroVikXL_2003_VersionFull);
        if (newVersionKey != null) {
          RegistryKey commandsKey = newVersionKey.CreateSubKey("Commands");
          if (commandsKey != null) {
            RegistryKey ADXXLCommand = commandsKey.CreateSubKey(Consts.commandNewADXXLFormsManager);
            if (ADXXLCommand != null) {
              ADXXLCommand.SetValue("", "ObroVik.XL.ADXXlFormsManager");
              ADXXLCommand.Close();
            }
            commandsKey.Close();
          }
          newVersionKey.Close();
        }
        key.Close();
      }
    }

    /// <summary>
    /// Parses the version from an assembly display name. For example, "ObroVik.MSO,
    /// Version=2.6.1760.0, Culture=neutral, ..." gives 2, 6, 1760, 0. Callers bind the third output
    /// to a variable named Build, so 1760 is what they compare as the build.
    /// </summary>
    internal static void ExtractVersion(string FullName, out int MajorVersion,
    out int MinorVersion, out int Revision, out int BuildNumber) {
      // These zeros are the result only when parsing succeeds; any failure replaces all four with
      // -1.
      MajorVersion = 0;
      MinorVersion = 0;
      Revision = 0;
      BuildNumber = 0;
      try {

        string separator = ",";
        // ObroVik.MSO, Version=2.6.1760.0, Culture=neutral, PublicKeyToken=8ebecbe57c492352
        string[] splitBySpace = FullName.Split(separator.ToCharArray(), 4);
        string strVersion = splitBySpace[1];
        // Keeps only the text after the first '=', which turns " Version=2.6.1760.0" into
        // "2.6.1760.0".
        strVersion = strVersion.Substring(strVersion.IndexOf("=") + 1, strVersion.Length - strVersion.IndexOf("=") - 1);

        separator = ".";
        // 2.6.1760.0
        string[] splitByVersion = strVersion.Split(separator.ToCharArray(), 4);
        MajorVersion = Convert.ToInt32(splitByVersion[0]);
        MinorVersion = Convert.ToInt32(splitByVersion[1]);
        Revision = Convert.ToInt32(splitByVersion[2]);
        BuildNumber = Convert.ToInt32(splitByVersion[3]);

      }
      catch {
        // A name with no second comma piece, fewer than four dotted numbers or a non-numeric part
        // sets all four outputs to -1, even ones already parsed. Callers test Major <= 0 to catch
        // this.
        MajorVersion = -1;
        MinorVersion = -1;
        Revision = -1;
        BuildNumber = -1;
      }
    }

    /// <summary>
    /// Returns the full name of the newest "ObroVik.MSO," subkey under Pelnonia\InstalledProducts.
    /// It returns empty when the key is missing, nothing matches or reading fails.
    /// </summary>
    internal static string AddADXMSO_2003_LastInstalledVersionFull() {
      // The outer try turns any exception while reading subkey names into the empty result below.
      try {
        RegistryKey key = null;
        try {
          key =
            Registry.LocalMachine.OpenSubKey(
            "Software", true
          ).OpenSubKey(
            "Pelnonia", true
          ).OpenSubKey(
            "InstalledProducts", true
          );
        }
        catch {
        }
        if (key != null) {

          // Starting from 0.0.0 means a name that fails to parse (-1) is never picked. A name that
          // parses as 0.0.0.x would still be picked.
          int linstMajor = 0;
          int linstMinor = 0;
          int linstBuild = 0;

          string linstVersion = String.Empty;


          // The names are copied into an array first, so the key can be closed before the loop.
          string[] names = key.GetSubKeyNames();
          key.Close();

          for (int i = 0; i < names.Length; i++) {

            // The comma right after "MSO" keeps "ObroVik.MSO.2005," names out of this search.
            if (names[i].IndexOf("ObroVik.MSO,") > -1) {
              int regMajor, regMinor, regBuild, regRevision;
              ExtractVersion(names[i], out regMajor, out regMinor, out regBuild, out regRevision);
              // Compares only the first three numbers. Because the last test uses >=, the later
              // name in enumeration order wins a tie. For example, 2.6.1760 followed by 2.7.0
              // selects 2.7.0, and a later 2.6.1800 does not replace it.
              if ((regMajor > linstMajor) ||
                ((regMajor == linstMajor) && (regMinor > linstMinor)) ||
                ((regMajor == linstMajor) && (regMinor == linstMinor) && (regBuild >= linstBuild))) {
                linstMajor = regMajor;
                linstMinor = regMinor;
                linstBuild = regBuild;
                linstVersion = names[i];
              }
            }

          }

          // Stays empty when no subkey name contains the search text.
          return linstVersion;
        }
      }
      catch {
      }
      // empty for first installation
      return String.Empty;
    }

    /// <summary>
    /// Same search under ObroVik\InstalledProducts\ObroVik .NET, used when the first
    /// location yields nothing usable.
    /// </summary>
    internal static string AddADXMSO_2003_LastInstalledVersionFull2() {
      // The key name "ObroVik .NET" contains a space. If this key is missing, the result is empty
      // just as with the first location.
      try {
        RegistryKey key = null;
        try {
          key =
            Registry.LocalMachine.OpenSubKey(
            "Software", true
          ).OpenSubKey(
            "ObroVik", true
          ).OpenSubKey(
            "InstalledProducts", true
          ).OpenSubKey(
            "ObroVik .NET", true
          );
        }
        catch {
        }
        if (key != null) {

          int linstMajor = 0;
          int linstMinor = 0;
          int linstBuild = 0;

          string linstVersion = String.Empty;

          string[] names = key.GetSubKeyNames();
          key.Close();

          for (int i = 0; i < names.Length; i++) {

            if (names[i].IndexOf("ObroVik.MSO,") > -1) {
              int regMajor, regMinor, regBuild, regRevision;
              ExtractVersion(names[i], out regMajor, out regMinor, out regBuild, out regRevision);
              if ((regMajor > linstMajor) ||
                ((regMajor == linstMajor) && (regMinor > linstMinor)) ||
                ((regMajor == linstMajor) && (regMinor == linstMinor) && (regBuild >= linstBuild))) {
                linstMajor = regMajor;
                linstMinor = regMinor;
                linstBuild = regBuild;
                linstVersion = names[i];
              }
            }

          }

          return linstVersion;
        }
      }
      catch {
      }
      // empty for first installation
      return String.Empty;
    }

    /// <summary>
    /// Same as the 2003 search, but it matches "ObroVik.MSO.2005," names.
    /// </summary>
    internal static string AddADXMSO_2005_LastInstalledVersionFull() {
      // Searches Pelnonia\InstalledProducts in the same way as the 2003 search, with the same tie
      // rule and the same empty result on failure.
      try {
        RegistryKey key = null;
        try {
          key =
            Registry.LocalMachine.OpenSubKey(
            "Software", true
          ).OpenSubKey(
            "Pelnonia", true
          ).OpenSubKey(
            "InstalledProducts", true
          );
        }
        catch {
        }
        if (key != null) {

          int linstMajor = 0;
          int linstMinor = 0;
          int linstBuild = 0;

          string linstVersion = String.Empty;


          string[] names = key.GetSubKeyNames();
          key.Close();

          for (int i = 0; i < names.Length; i++) {
            int regMajor, regMinor, regBuild, regRevision;

            // Matching "ObroVik.MSO.2005," ignores the 2003 names, which have a comma straight
            // after "MSO".
            if (names[i].IndexOf("ObroVik.MSO.2005,") > -1) {
              ExtractVersion(names[i], out regMajor, out regMinor, out regBuild, out regRevision);
              if ((regMajor > linstMajor) ||
                ((regMajor == linstMajor) && (regMinor > linstMinor)) ||
                ((regMajor == linstMajor) && (regMinor == linstMinor) && (regBuild >= linstBuild))) {
                linstMajor = regMajor;
                linstMinor = regMinor;
                linstBuild = regBuild;
                linstVersion = names[i];
              }
            }

          }

          return linstVersion;
        }
      }
      catch {
      }
      // empty for first installation
      return String.Empty;
    }

    /// <summary>
    /// Fallback search for "ObroVik.MSO.2005," names under ObroVik\InstalledProducts\ObroVik .NET.
    /// It returns the highest version, or empty when nothing matches or reading fails.
    /// </summary>
    internal static string AddADXMSO_2005_LastInstalledVersionFull2() {
      try {
        RegistryKey key = null;
        try {
          key =
            Registry.LocalMachine.OpenSubKey(
            "Software", true
          ).OpenSubKey(
            "ObroVik", true
          ).OpenSubKey(
            "InstalledProducts", true
          ).OpenSubKey(
            "ObroVik .NET", true
          );
        }
        catch {
        }
        if (key != null) {

          int linstMajor = 0;
          int linstMinor = 0;
          int linstBuild = 0;

          string linstVersion = String.Empty;

          string[] names = key.GetSubKeyNames();
          key.Close();

          for (int i = 0; i < names.Length; i++) {
            int regMajor, regMinor, regBuild, regRevision;

            if (names[i].IndexOf("ObroVik.MSO.2005,") > -1) {
              ExtractVersion(names[i], out regMajor, out regMinor, out regBuild, out regRevision);
              if ((regMajor > linstMajor) ||
                ((regMajor == linstMajor) && (regMinor > linstMinor)) ||
                ((regMajor == linstMajor) && (regMinor == linstMinor) && (regBuild >= linstBuild))) {
                linstMajor = regMajor;
                linstMinor = regMinor;
                linstBuild = regBuild;
                linstVersion = names[i];
              }
            }

          }

          return linstVersion;
        }
      }
      catch {
      }
      // empty for first installation
      return String.Empty;
    }

    /// <summary>
    /// Writes the Outlook 2005 version key with its Commands entry under the key named by the 2005
    /// version search. The default value is the same as in the 2003 Outlook method.
    /// </summary>
    internal static void AddADXMSO_2005_OL_Command() {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "ObroVik", true
        ).OpenSubKey(
          "InstalledProducts", true
        ).OpenSubKey(
          AddADXMSO_2005_LastInstalledVersionFull(), true
        );
      }
      catch {
      }
      if (key != null) {
        RegistryKey newVersionKey = key.CreateSubKey(Consts.ObroVikOL_2005_VersionFull);
        if (newVersionKey != null) {
          RegistryKey commandsKey = newVersionKey.CreateSubKey("Commands");
          if (commandsKey != null) {
            RegistryKey ADXOLCommand = commandsKey.CreateSubKey(Consts.commandNewADXOLFormsManager);
            if (ADXOLCommand != null) {
              ADXOLCommand.SetValue("", "ObroVik.OL.ADXOlFormsManager");
              ADXOLCommand.Close();
            }
            commandsKey.Close();
          }
          newVersionKey.Close();
        }
        key.Close();
      }
    }

    /// <summary>
    /// Excel 2005 counterpart: writes the XL 2005 version key and the Excel command entry beneath
    /// it.
    /// </summary>
    internal static void AddADXMSO_2005_XL_Command() {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "ObroVik", true
        ).OpenSubKey(
          "InstalledProducts", true
        ).OpenSubKey(
          AddADXMSO_2005_LastInstalledVersionFull(), true
        );
      }
      catch {
      }
      if (key != null) {
        RegistryKey newVersionKey = key.CreateSubKey(Consts.ObroVikXL_2005_VersionFull);
        if (newVersionKey != null) {
          RegistryKey commandsKey = newVersionKey.CreateSubKey("Commands");
          if (commandsKey != null) {
            RegistryKey ADXXLCommand = commandsKey.CreateSubKey(Consts.commandNewADXXLFormsManager);
            if (ADXXLCommand != null) {
              ADXXLCommand.SetValue("", "ObroVik.XL.ADXXlFormsManager");
              ADXXLCommand.Close();
            }
            commandsKey.Close();
          }
          newVersionKey.Close();
        }
        key.Close();
      }
    }

    /// <summary>
    /// Only the 2005 index registers a package; any other index does nothing.
    /// </summary>
    internal static void RegisrtyPackage(string index, string strguid, string file) {
      if (index == Consts.index_2005) {
        RegisrtyPackage2005(strguid, file);
      }
    }

    /// <summary>
    /// Both known indexes call the same two-argument overload. Any other index leaves
    /// AssemblyFolders untouched.
    /// </summary>
    internal static void RegistryAssemblyFolder(string index, string name, string dir) {
      if (index == Consts.index_2003) {
        RegistryAssemblyFolder(name, dir);
      }
      if (index == Consts.index_2005) {
        RegistryAssemblyFolder(name, dir);
      }

    }

    /// <summary>
    /// Mirrors RegistryAssemblyFolder(index, name, dir): the 2003 and 2005 indexes both remove the
    /// entry and other indexes do nothing.
    /// </summary>
    internal static void UnRegistryAssemblyFolder(string index, string name, string dir) {
      if (index == Consts.index_2003) {
        UnRegistryAssemblyFolder(name, dir);
      }
      if (index == Consts.index_2005) {
        UnRegistryAssemblyFolder(name, dir);
      }
    }


    /// <summary>
    /// Adds a named entry under HKLM\Software\Microsoft\.NETFramework\AssemblyFolders whose default
    /// value is the directory. The entry is created only when it is absent, so an existing entry
    /// keeps its old directory.
    /// </summary>
    internal static void RegistryAssemblyFolder(string name, string dir) {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "Microsoft", true
        ).OpenSubKey(
          ".NETFramework", true
        ).OpenSubKey(
          "AssemblyFolders", true
        );
        if (key != null) {

          RegistryKey newVersionKey = key.OpenSubKey(name);
          if (newVersionKey == null) {
            newVersionKey = key.CreateSubKey(name);
            if (newVersionKey != null) {
              newVersionKey.SetValue("", dir);
              newVersionKey.Close();
            }
          }
          key.Close();
        }
      }
      catch {
        // Any failure in the chain or in creation is swallowed; the catch only releases the parent
        // key.
        if (key != null) {
          key.Close();
        }
      }
    }

    /// <summary>
    /// DeleteSubKey throws when the entry has subkeys of its own. That exception is caught, and the
    /// entry then stays in place.
    /// </summary>
    internal static void UnRegistryAssemblyFolder(string name, string dir) {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "Microsoft", true
        ).OpenSubKey(
          ".NETFramework", true
        ).OpenSubKey(
          "AssemblyFolders", true
        );
        if (key != null) {

          RegistryKey newVersionKey = key.OpenSubKey(name);
          if (newVersionKey != null) {
            key.DeleteSubKey(name);
            newVersionKey.Close();
          }
          key.Close();
        }
      }
      catch {
        if (key != null) {
          key.Close();
        }
      }
    }
    internal static void UnRegisrtyPackage(string index, string strguid, string file) {
      if (index == Consts.index_2005) {
        UnRegisrtyPackage2005(strguid, file);
      }
    }

    /// <summary>
    /// Registers a package under HKLM\Software\Microsoft\VisualStudio\8.0\Packages, keyed by the
    /// GUID string passed in, as it stands.
    /// </summary>
    internal static void RegisrtyPackage2005(string strguid, string file) {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "Microsoft", true
        ).OpenSubKey(
          "VisualStudio", true
        ).OpenSubKey(
          "8.0", true
        ).OpenSubKey(
          "Packages", true
        );
        if (key != null) {

          RegistryKey newVersionKey = key.OpenSubKey(strguid);
          // The key is written only when it is absent, so an existing registration keeps its
          // description and file path.
          if (newVersionKey == null) {
            newVersionKey = key.CreateSubKey(strguid);
            if (newVersionKey != null) {
              newVersionKey.SetValue("", "ObroVik .NET Extensions for Microsoft Outlook Resources Library.");
              // InprocServer32 is written as a named value on the GUID key, not as a subkey.
              newVersionKey.SetValue("InprocServer32", file);
              newVersionKey.Close();
            }
          }
          key.Close();
        }
      }
      catch {
        if (key != null) {
          key.Close();
        }
      }
    }

    /// <summary>
    /// Removes the GUID key only when it exists. A key with subkeys makes DeleteSubKey throw, and
    /// the catch leaves it in place.
    /// </summary>
    internal static void UnRegisrtyPackage2005(string strguid, string file) {
      RegistryKey key = null;
      try {
        key =
          Registry.LocalMachine.OpenSubKey(
          "Software", true
        ).OpenSubKey(
          "Microsoft", true
        ).OpenSubKey(
          "VisualStudio", true
        ).OpenSubKey(
          "8.0", true
        ).OpenSubKey(
          "Packages", true
        );
        if (key != null) {

          RegistryKey newVersionKey = key.OpenSubKey(strguid);
          if (newVersionKey != null) {
            key.DeleteSubKey(strguid);
            newVersionKey.Close();
          }
          key.Close();
        }
      }
      catch {
        if (key != null) {
          key.Close();
        }
      }
    }

    /// <summary>
    /// Each index is tested in turn and returns after its handler. An index that matches none of
    /// them does nothing.
    /// </summary>
    internal static void InstallToolBox(string index, string strguid, string file) {
      if (index == Consts.index_2003) {
        InstallToolBox2003(strguid, file);

        return;
      }

      if (index == Consts.index_2005) {
        InstallToolBox2005(strguid, file);

        return;
      }
      if (index == Consts.index_2008) {
        InstallToolBox2008(strguid, file);

        return;
      }
    }

    internal static void InstallToolBox2003(string strguid, string file) {
    }

    /// <summary>
    /// A missing file returns silently. The helper must be built with the target year, then
    /// Initialize must run before InstallToolbox, with Dispose last. Any exception is swallowed, so
    /// the caller gets no sign of failure.
    /// </summary>
    internal static void InstallToolBox2005(string strguid, string file) {
      if (!File.Exists(file)) {
        return;
      }
      try {
        ToolboxIntaller ti = new ToolboxIntaller(2005);
        ti.Initialize();
        ti.InstallToolbox(strguid, file);
        ti.Dispose();
      } catch {}
    }

    /// <summary>
    /// Same sequence as the 2005 method, with the helper built for 2008.
    /// </summary>
    internal static void InstallToolBox2008(string strguid, string file) {
      if (!File.Exists(file)) {
        return;
      }
      try {
        ToolboxIntaller ti = new ToolboxIntaller(2008);
        ti.Initialize();
        ti.InstallToolbox(strguid, file);
        ti.Dispose();
      } catch {}
    }

    /// <summary>
    /// The outer try also swallows exceptions from the per-version methods, so uninstalling never
    /// throws to the caller.
    /// </summary>
    internal static void UnInstallToolBox(string index, string strguid, string file) {
      try {
        if (index == Consts.index_2003) {
          UnInstallToolBox2003(strguid, file);
          return;
        } else if (index == Consts.index_2005) {
          UnInstallToolBox2005(strguid, file);
          return;
        } else if (index == Consts.index_2008) {
          UnInstallToolBox2008(strguid, file);
        }
      } catch {}
    }

    internal static void UnInstallToolBox2003(string strguid, string file) {

    }

    /// <summary>
    /// Mirror of InstallToolBox2005 that calls UninstallToolbox, with the same file test and the
    /// same swallowed exceptions.
    /// </summary>
    internal static void UnInstallToolBox2005(string strguid, string file) {
      if (!File.Exists(file)) {
        return;
      }
      try {
        ToolboxIntaller ti = new ToolboxIntaller(2005);
        ti.Initialize();
        ti.UninstallToolbox(strguid, file);
        ti.Dispose();
      } catch {}
    }

    /// <summary>
    /// Same removal sequence for 2008.
    /// </summary>
    internal static void UnInstallToolBox2008(string strguid, string file) {
      if (!File.Exists(file)) {
        return;
      }
      try {
        ToolboxIntaller ti = new ToolboxIntaller(2008);
        ti.Initialize();
        ti.UninstallToolbox(strguid, file);
        ti.Dispose();
      } catch {}
    }

    /// <summary>
    /// Returns false only when &lt;installPath&gt;\&lt;assemblyName&gt;.dll is missing. An
    /// exception thrown by Assembly.LoadFrom propagates to the caller.
    /// </summary>
    internal static bool AssemblyRegistration(string assemblyName, string installPath) {
      RegistryKey key = null;
      string path = installPath;
      if (!File.Exists(Path.Combine(path, assemblyName + ".dll"))) {
        return false;
      }
      Assembly a = Assembly.LoadFrom(Path.Combine(path, assemblyName + ".dll"));
      if (null != a) {
        // COM registration runs only when the GAC has no assembly with this full name. Passing an
        // empty path makes SetFullPathForMscoree point InprocServer32 at mscoree.dll in the system
        // folder.
        if (!GACInstall.IsInstalled(a.FullName)) {
        RegistrationServices reg = new RegistrationServices();
        reg.RegisterAssembly(a, AssemblyRegistrationFlags.None);
        SetFullPathForMscoree(a, reg, String.Empty);
        }
        // Adding to the GAC runs whether or not COM registration was skipped.
        GACInstall.AddAssemblyToCache(Path.Combine(path, assemblyName + ".dll"), Path.Combine(path, assemblyName + ".dll"));
        try {
          if (key != null) {
            key.Close();
          }
        }
        catch {
          if (key != null) {
            key.Close();
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Unregisters in a separate AppDomain, so the assembly loaded for this work is released when
    /// that domain is unloaded. If the file is missing, nothing happens.
    /// </summary>
    internal static void AssemblyUninstall(string assemblyfile) {
      Evidence evidence = null;
      UnregistrationHelper unregistrationHelper = null;
      AppDomain newDomain = null;
      AppDomain defaultDomain = null;
      // The GUID suffix gives each temporary domain its own name.
      string friendlyName = "ADXEXUninstaller: " + Guid.NewGuid().ToString();

      string fullPath = Path.GetFullPath(assemblyfile);

      if (File.Exists(assemblyfile)) {
        try {
          defaultDomain = AppDomain.CurrentDomain;
          // Unwrapping the proxy makes the default domain resolve UnregistrationHelper's assembly.
          // This handler supplies it, so the hook must be in place before
          // CreateInstanceFromAndUnwrap.
          defaultDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
          newDomain = AppDomain.CreateDomain(friendlyName, evidence);
          if (newDomain == null) {
            throw new ApplicationException("Unable to create a new AppDomain.");
          }
          // The helper is created from this assembly's own file location. If the unwrapped object
          // is not an UnregistrationHelper, the "as" cast gives null and the next line throws.
          unregistrationHelper = newDomain.CreateInstanceFromAndUnwrap(
            Assembly.GetAssembly(typeof (UnregistrationHelper)).Location,
            typeof (UnregistrationHelper).FullName)
            as UnregistrationHelper;
          // Runs inside the new domain through the proxy, so Assembly.LoadFrom there loads the
          // file into that domain.
          unregistrationHelper.AssemblyUnregister(assemblyfile);
	      } finally {
          // With no catch, this cleanup runs on success or failure. It unhooks the handler and
          // unloads the domain, and any exception still reaches the caller.
          if (defaultDomain != null) {
            defaultDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
          }
          if (newDomain != null) {
            AppDomain.Unload(newDomain);
          }
        }
      }

    }

    /// <summary>
    /// Answers every failed resolve in the current domain with the helper's assembly, whatever name
    /// was requested, while the hook is attached.
    /// </summary>
    private static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args) {
      return typeof (UnregistrationHelper).Assembly;
    }


    /// <summary>
    /// Case-insensitive match under the invariant culture, so "My.Prog" equals "MY.PROG".
    /// </summary>
    private static bool CompareADXStrings(string str1, string str2) {
      if (String.Compare(str1, str2, true, ADXCultureInfo) == 0) {
        return true;
      }
      return false;
    }
    /// <summary>
    /// After COM registration, points each registered class's InprocServer32 default value at
    /// mscoree.dll. It changes a class only when the ProgID stored in the registry matches the
    /// type's ProgID.
    /// </summary>
    private static void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath) {
      Guid guidObject = System.Guid.Empty;
      string assemblyType, keyData;
      RegistryKey keyComServer = null;

      // Only types that RegistrationServices considers registrable are visited.
      Type[] exportedTypes = regService.GetRegistrableTypesInAssembly(assembly);

      foreach (Type exportedType in exportedTypes) {
        try {
          guidObject = exportedType.GUID;
          assemblyType = regService.GetProgIdForType(exportedType);

          // Types with an empty GUID or an empty ProgID are skipped.
          if (guidObject != System.Guid.Empty && assemblyType != String.Empty) {
            // Guid.ToString gives the form without braces, so the braces are added to build the
            // CLSID key name.
            keyComServer = Registry.ClassesRoot.OpenSubKey("CLSID\\{" + guidObject.ToString() + "}\\ProgID", false);
            if (keyComServer != null) {
              keyData = (string)keyComServer.GetValue("", String.Empty);
              keyComServer.Close();

              // The ProgID key is opened read-only and closed before InprocServer32 is opened for
              // writing.
              if (CompareADXStrings(keyData, assemblyType)) {
                keyComServer = Registry.ClassesRoot.OpenSubKey("CLSID\\{" + guidObject.ToString() + "}\\InprocServer32", true);
                if (keyComServer != null) {
                  // An empty mscoreePath selects the system folder. Any other value is used as the
                  // directory that holds mscoree.dll.
                  if (mscoreePath == String.Empty) {
                    keyComServer.SetValue("", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
                  }
                  else {
                    keyComServer.SetValue("", Path.Combine(mscoreePath, "mscoree.dll"));
                  }
                  keyComServer.Close();
                }
              }
            }
          }
        }
        catch {
          // Each type runs in its own try, so a failure on one type closes its key and the loop
          // goes on to the next.
          if (keyComServer != null) {
            keyComServer.Close();
          }
        }                
      }
    }
  }

  /// <summary>
  /// Deriving from MarshalByRefObject makes calls from the default domain go through a proxy and
  /// run inside the domain that created the object.
  /// </summary>
  internal class UnregistrationHelper : MarshalByRefObject {

    /// <summary>
    /// PreserveSig = false turns a failing HRESULT into an exception, as with RegisterTypeLib
    /// above.
    /// </summary>
    [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    static extern void UnRegisterTypeLib(ref System.Guid g, ushort wVerMajor, ushort wVerMinor, int LCID, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);

    public UnregistrationHelper() {
    }

    /// <summary>
    /// Shows a Yes/No error box whose title is the source. Choosing No throws an exception carrying
    /// the message, and choosing Yes returns normally.
    /// </summary>
    private void DoErrorQuestion(string message, string source) {
      if (MessageBox.Show(
         message + " Click 'Yes' to continue.",
         source,
         MessageBoxButtons.YesNo,
         MessageBoxIcon.Error) == DialogResult.No) {
        throw new Exception(message);
      }
    }

    /// <summary>
    /// Unregisters the COM types without checking GAC references and without cleaning up the
    /// registry.
    /// </summary>
    public void WizardUnregister(string fileName) {
      Assembly a = Assembly.LoadFrom(fileName);
      RegistrationServices reg = new RegistrationServices();
      reg.UnregisterAssembly(a);
    }

    /// <summary>
    /// Uses the GAC reference count to decide whether to unregister COM types and clean registry
    /// entries, and whether to remove the file from the GAC.
    /// </summary>
    public void AssemblyUnregister(string fileName) {
      RegistryKey key = null;
      int count = 0;
      Assembly a = Assembly.LoadFrom(fileName);
      try {
        // The processor architecture is appended to the full name for the query. A failed query
        // leaves count at 0.
        count = GACInstall.GetReferenceCount(a.FullName + ", processorArchitecture=" + a.GetName().ProcessorArchitecture.ToString());
      }
      catch {
      }

      // True when count is 0 or 1. For example, count 1 unregisters and cleans up here and also
      // removes from the GAC below, count 0 only unregisters, and count 3 only removes from the
      // GAC.
      if ((count - 1) <= 0) {
      RegistrationServices reg = new RegistrationServices();
      reg.UnregisterAssembly(a);
        try {
          bool delType = false;
          try {
            key =
              Registry.LocalMachine.OpenSubKey(
              "Software", true
            ).OpenSubKey(
              "ObroVik", true
            ).OpenSubKey(
              "InstalledProducts", true
            ).OpenSubKey(
              a.FullName, true
            );
            if (key != null) {
              // key points at InstalledProducts\<FullName>, so this deletes a child key of that
              // same name beneath it. DeleteSubKey throws when that child is missing or has
              // subkeys, and the outer catch then skips the steps below.
              key.DeleteSubKey(a.FullName);
            }
          }
          finally {
            if (key != null) {
              key.Close();
            }
          }
          key = null;
          try {
            try {
              // Reopens the key read-only just to count its remaining subkeys.
              key =
                Registry.LocalMachine.OpenSubKey(
                "Software", false   // read
              ).OpenSubKey(
                "ObroVik", false
              ).OpenSubKey(
                "InstalledProducts", false
              ).OpenSubKey(
                a.FullName, false
              );
              // The product key is marked for removal only when nothing is left under it.
              if ((key != null) && (key.GetSubKeyNames().Length == 0)) {
                delType = true;
              }
            }
            catch {
            }
          }
          finally {
            if (key != null) {
              key.Close();
            }
          }
          key = null;
          if (delType) {
            try {
              key =
                Registry.LocalMachine.OpenSubKey(
                "Software", true
              ).OpenSubKey(
                "ObroVik", true
              ).OpenSubKey(
                "InstalledProducts", true
              );
              if (key != null) {
                // Passing false means a key that is already gone raises no exception.
                key.DeleteSubKey(a.FullName, false);
              }
            }
            finally {
              if (key != null) {
                key.Close();
              }
            }
          }
        }
        catch {
        }        
      }
      // GAC removal depends only on count being above zero, not on the branch above. A failed
      // reference query (count 0) therefore leaves the GAC untouched.
      if (count > 0) {
        GACInstall.RemoveAssemblyFromCache(a.FullName + ", processorArchitecture=" + a.GetName().ProcessorArchitecture.ToString(), fileName);
      }

    }
  }

}
