/*
 * Installer helpers that write and remove registry entries, toolbox items, COM registration and
 * global assembly cache entries for add-in assemblies, chosen by a product name and an environment
 * index taken from Consts. The command methods first find the newest installed runtime entry by
 * scanning InstalledProducts subkey names, parsing each name with ExtractVersion and comparing
 * major, minor and revision. The compatibility checks and the Add/Delete command methods all start
 * from that lookup. Uninstalling runs UnregistrationHelper in a temporary AppDomain, which is
 * unloaded afterwards together with every assembly it loaded.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Security.Policy;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;
using EnvDTE;
namespace ObroVik.ToolbarControls {
  #region InstallerUtils

  public class InstallerUtils {
    /// <summary>
    /// Invariant culture makes CompareOBDELIXStrings give the same case-insensitive result whatever
    /// the machine locale is.
    /// </summary>
    private static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;

    /// <summary>
    /// With PreserveSig = false, a failing HRESULT from oleaut32 comes back as a .NET exception
    /// instead of a return code.
    /// </summary>
    [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void RegisterTypeLib(ITypeLib ptlib, [MarshalAs(UnmanagedType.LPWStr)] string szFullPath, [MarshalAs(UnmanagedType.LPWStr)] string szHelpDir);
    /// <summary>
    /// Returns false with an empty message for any index other than the 2003 and 2005 ones. For
    /// those two it passes on the check's result, and on failure the message is formatted with the
    /// minimum version text.
    /// </summary>
    internal static bool CheckObroVikMSOCompatibleVersion(string index,out string exceptionMessage) {
        bool retValue = false;
		exceptionMessage = "";
        if(index == Consts.index_2003) {
			retValue = CheckObroVikMSO_2003_CompatibleVersion();
            if(!retValue)
                exceptionMessage = string.Format(Consts.msgNotCompatibleVersion_ADXMSO2003, "2.6.1760");
			
        }
        if(index == Consts.index_2005) {
			retValue = CheckObroVikMSO_2005_CompatibleVersion();
			if(!retValue)
                exceptionMessage = string.Format(Consts.msgNotCompatibleVersion_ADXMSO2005, "2.4.1757");
        }
        return retValue;
    }
    /// <summary>
    /// Uses the newest runtime entry from the first location. If that location gives nothing,
    /// ExtractVersion("") throws on StringItems[1] and yields -1, so the "&lt;= 0" test switches to
    /// the second location.
    /// </summary>
    internal static bool CheckObroVikMSO_2003_CompatibleVersion() {
		int MajorVersion,MinorVersion,Revision,BuildNumber;
        ExtractVersion(AddADXMSO_2003_LastInstalledVersionFull(),out MajorVersion,out MinorVersion,out Revision,out BuildNumber);
		if(MajorVersion <= 0)
			ExtractVersion(AddADXMSO_2003_LastInstalledVersionFull2(),out MajorVersion,out MinorVersion,out Revision,out BuildNumber);
		
		if (MajorVersion > 2)
			return true;
		else if (MajorVersion == 2 && MinorVersion > 6)
			return true;
		else if (MajorVersion == 2 && MinorVersion == 6 && Revision >= 1760)
			return true;
		else
			return false;
    }
    /// <summary>
    /// Same two-location lookup as the 2003 check, but for ".2005" entries, with a minimum of
    /// 2.4.1757. For example, 2.4.1757.0 passes and 2.3.9000.0 fails.
    /// </summary>
    internal static bool CheckObroVikMSO_2005_CompatibleVersion() {
		int MajorVersion,MinorVersion,Revision,BuildNumber;
        ExtractVersion(AddADXMSO_2005_LastInstalledVersionFull(),out MajorVersion,out MinorVersion,out Revision,out BuildNumber);
		if(MajorVersion <= 0)
			ExtractVersion(AddADXMSO_2005_LastInstalledVersionFull2(),out MajorVersion,out MinorVersion,out Revision,out BuildNumber);
		
		if (MajorVersion > 2)
			return true;
		else if (MajorVersion == 2 && MinorVersion > 4)
			return true;
		else if (MajorVersion == 2 && MinorVersion == 4 && Revision >= 1757)
			return true;
		else
			return false;
    }
	

    /// <summary>
    /// A null product throws from ToUpper. The index checks are separate ifs, so an unknown index
    /// adds nothing. Nor does a runtime that the first location does not list: an empty version
    /// name would open InstalledProducts itself. Removal is guarded the same way.
    /// </summary>
    internal static void AddADXMSOCommand(string product,string index) {
       // add OBDELIX OLFormsManager 
        if(product.ToUpper() == Consts.productOBDELIXOlFormsManager) {
            if(index == Consts.index_2003 && AddADXMSO_2003_LastInstalledVersionFull() != string.Empty) {
				AddADXMSO_2003_OL_Command();
            }
            if(index == Consts.index_2005 && AddADXMSO_2005_LastInstalledVersionFull() != string.Empty) {
				AddADXMSO_2005_OL_Command();
            }
        }
        // add OBDELIX XLFormsManager
        if(product.ToUpper() == Consts.productOBDELIXXlFormsManager) {
            if(index == Consts.index_2003 && AddADXMSO_2003_LastInstalledVersionFull() != string.Empty) {
				AddADXMSO_2003_XL_Command();
            }
            if(index == Consts.index_2005 && AddADXMSO_2005_LastInstalledVersionFull() != string.Empty) {
				AddADXMSO_2005_XL_Command();
            }
        }
    }
		
	/// <summary>
	/// Both sides are upper-cased here, so the product name matches in any letter case.
	/// </summary>
	internal static void DeleteADXMSOCommand(string product,string index) {
		// remove OBDELIX OLFormsManager 
		if(product.ToUpper() == Consts.productOBDELIXOlFormsManager.ToUpper()) {
			if(index == Consts.index_2003 && AddADXMSO_2003_LastInstalledVersionFull() != string.Empty) {
				DeleteADXMSO_2003_OL_Command();
            }
            if(index == Consts.index_2005 && AddADXMSO_2005_LastInstalledVersionFull() != string.Empty) {
				DeleteADXMSO_2005_OL_Command();
            }
        }
        // remove OBDELIX XLFormsManager
        if(product.ToUpper() == Consts.productOBDELIXXlFormsManager.ToUpper()) {
            if(index == Consts.index_2003 && AddADXMSO_2003_LastInstalledVersionFull() != string.Empty) {
				DeleteADXMSO_2003_XL_Command();
            }
            if(index == Consts.index_2005 && AddADXMSO_2005_LastInstalledVersionFull() != string.Empty) {
				DeleteADXMSO_2005_XL_Command();
            }
        }
    }
	
				
	
	/// <summary>
	/// The InstalledProducts child named by the newest runtime entry is opened writable. If any key
	/// on the chain is missing, OpenSubKey returns null, the next call throws, and the empty catch
	/// leaves mkey null, so nothing happens.
	/// </summary>
	internal static void DeleteADXMSO_2003_OL_Command() {
		RegistryKey mkey = null;
		try{
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("ObroVik",true).OpenSubKey("InstalledProducts",true).OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(),true);
        }
		catch{}

        if(mkey != null) {
			// DeleteSubKeyTree removes the version key together with its Commands subtree. The
			// existence check keeps it from throwing when the key is already gone.
			if(mkey.OpenSubKey(Consts.ObroVikOL_2003_VersionFull) != null) {
				mkey.DeleteSubKeyTree(Consts.ObroVikOL_2003_VersionFull);
			}
            mkey.Close();
        }
    }

	/// <summary>
	/// Same removal as the Outlook variant, applied to the Excel version key.
	/// </summary>
	internal static void DeleteADXMSO_2003_XL_Command() {
		RegistryKey mkey = null;
		try{
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("ObroVik",true).OpenSubKey("InstalledProducts",true).OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(),true);
        }
		catch{}
        if(mkey != null) {
			if(mkey.OpenSubKey(Consts.ObroVikXL_2003_VersionFull) != null) {
				mkey.DeleteSubKeyTree(Consts.ObroVikXL_2003_VersionFull);
			}
            mkey.Close();
        }
    }
	
	/// <summary>
	/// Same removal as the 2003 Outlook variant, but under the newest ".2005" runtime entry.
	/// </summary>
	internal static void DeleteADXMSO_2005_OL_Command() {
		RegistryKey mkey = null;
		try{
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("ObroVik",true).OpenSubKey("InstalledProducts",true).OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(),true);
        }
		catch{}

        if(mkey != null) {
			if(mkey.OpenSubKey(Consts.ObroVikOL_2005_VersionFull) != null) {
				mkey.DeleteSubKeyTree(Consts.ObroVikOL_2005_VersionFull);
			}
            mkey.Close();
        }
    }

	/// <summary>
	/// Removes the Excel version key under the newest ".2005" runtime entry.
	/// </summary>
	internal static void DeleteADXMSO_2005_XL_Command() {
		RegistryKey mkey = null;
		try{
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("ObroVik",true).OpenSubKey("InstalledProducts",true).OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(),true);
        }
		catch{}
        if(mkey != null) {
			if(mkey.OpenSubKey(Consts.ObroVikXL_2005_VersionFull) != null) {
				mkey.DeleteSubKeyTree(Consts.ObroVikXL_2005_VersionFull);
			}
            mkey.Close();
        }
    }

	/// <summary>
	/// Builds &lt;runtime entry&gt;\&lt;OL 2003 version&gt;\Commands\&lt;command&gt; and sets the
	/// command key's default value to the form manager's type name.
	/// </summary>
	internal static void AddADXMSO_2003_OL_Command() {
        System.Diagnostics.Debug.WriteLine("AddADXMSO_2003_Command","Installer");
		RegistryKey mkey = null;
		try{
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("ObroVik",true).OpenSubKey("InstalledProducts",true).OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(),true);
        }
		catch{}

        if(mkey != null) {
			// CreateSubKey opens a key that already exists, so running this twice overwrites the
			// default value instead of failing.
			RegistryKey nkey = mkey.CreateSubKey(Consts.ObroVikOL_2003_VersionFull);
            if(nkey != null) {
                RegistryKey ncomkey = nkey.CreateSubKey("Commands");
                if(ncomkey != null) {
                    RegistryKey nadxfmkey = ncomkey.CreateSubKey(Consts.commandNewADXOLFormsManager);
                    if(nadxfmkey != null) {
                        nadxfmkey.SetValue("", "ObroVik.OL.OBDELIXOlFormsManager");
                        nadxfmkey.Close();
                    }
                    ncomkey.Close();
                }
                nkey.Close();
            }
            mkey.Close();
        }
    }

	/// <summary>
	/// Same layout as the Outlook command, using the Excel version key, command name and type name.
	/// </summary>
	internal static void AddADXMSO_2003_XL_Command() {
        System.Diagnostics.Debug.WriteLine("AddADXMSO_2003_Command","Installer");
		RegistryKey mkey = null;
		try{
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("ObroVik",true).OpenSubKey("InstalledProducts",true).OpenSubKey(AddADXMSO_2003_LastInstalledVersionFull(),true);
        }
		catch{}

        if(mkey != null) {
			RegistryKey nkey = mkey.CreateSubKey(Consts.ObroVikXL_2003_VersionFull);
            if(nkey != null) {
                RegistryKey ncomkey = nkey.CreateSubKey("Commands");
                if(ncomkey != null) {
                    RegistryKey nadxfmkey = ncomkey.CreateSubKey(Consts.commandNewADXXLFormsManager);
                    if(nadxfmkey != null) {
                        nadxfmkey.SetValue("", "ObroVik.XL.OBDELIXXlFormsManager");
                        nadxfmkey.Close();
                    }
                    ncomkey.Close();
                }
                nkey.Close();
            }
            mkey.Close();
        }
    }
	
	/// <summary>
	/// Parses an assembly display name such as "ObroVik.MSO, Version=2.6.1760.0, Culture=neutral"
	/// into 2, 6, 1760 and 0. Only the second comma-separated part is read, and only the text after
	/// its first "=". A name without a comma, fewer than four dotted numbers or a non-numeric part
	/// sets all four outputs to -1.
	/// </summary>
	internal static void ExtractVersion(string FullName,out int MajorVersion,out int MinorVersion,out int Revision,out int BuildNumber) {
        // Zeros are set first because out parameters must be assigned before the try. Any
        // exception replaces them with -1.
        MajorVersion = 0;
        MinorVersion = 0;
        Revision = 0;
        BuildNumber = 0;
        try {
            string delemiter = ",";
            char[] Delimiters = delemiter.ToCharArray();
            // For "A, Version=2.6.1760.0, Culture=neutral", the split gives "A", "
            // Version=2.6.1760.0" and the rest. A name with no comma has one item, so index 1
            // throws.
            string[] StringItems = FullName.Split(Delimiters, 4);
            string versionString = StringItems[1];
            // Takes the text after the first '='. If there is no '=', IndexOf gives -1 and the
            // whole part is kept, which Convert then fails on.
            versionString = versionString.Substring(versionString.IndexOf("=") + 1, versionString.Length - versionString.IndexOf("=") - 1);
            delemiter = ".";
            Delimiters = delemiter.ToCharArray();
            // The limit of 4 keeps any extra dots inside the last item. "2.6.1760.0.1" would put
            // "0.1" there, which Convert rejects, so every output becomes -1.
            string[] VersionItems = versionString.Split(Delimiters, 4);
            MajorVersion = Convert.ToInt32(VersionItems[0]);
            MinorVersion = Convert.ToInt32(VersionItems[1]);
            Revision = Convert.ToInt32(VersionItems[2]);
            BuildNumber = Convert.ToInt32(VersionItems[3]);
        }
        catch {
            MajorVersion = -1;
            MinorVersion = -1;
            Revision = -1;
            BuildNumber = -1;
        }
    }

	/// <summary>
	/// Returns the full subkey name with the highest major.minor.revision among matching names in
	/// the first location, or an empty string when the key or a match is missing. On a tie the
	/// later name wins because the test uses "&gt;=".
	/// </summary>
	internal static string AddADXMSO_2003_LastInstalledVersionFull() {
		System.Diagnostics.Debug.WriteLine("Run item","AddADXMSO_2003_LastInstalledVersionFull");
        try {
        RegistryKey mkey = null;
        try {
			// Each OpenSubKey in the chain returns null when a key is missing. The next call then
			// throws, and the inner catch turns that into a null mkey.
			mkey = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("Pelnonia", true).OpenSubKey("InstalledProducts", true);
        }
        catch {}
        if(mkey != null) {
            int maxMajor = 0;
            int maxMinor = 0;
            int maxBuild = 0;
            string maxin = string.Empty;

            // The names are copied into an array before Close, so the loop does not need the open
            // key.
            string[] Name = mkey.GetSubKeyNames();
            mkey.Close();
            for(int i = 0; i < Name.Length; i++) {
                // The comma right after the name keeps "ObroVik.MSO.2005," entries from matching
                // here.
                if(Name[i].IndexOf("ObroVik.MSO,", StringComparison.OrdinalIgnoreCase) > -1) {
                    int MajorVersion,MinorVersion,Revision,BuildNumber;
                    ExtractVersion(Name[i],out MajorVersion,out MinorVersion,out Revision,out BuildNumber);
                    // The maxima start at zero, so entries that failed to parse (-1) never win. A
                    // parsed 0.0.0 entry still wins against the start values. Trace: 2.6.1760 is
                    // taken first, then 2.7.5 replaces it because 7 > 6, and then 2.6.9999 is
                    // rejected because its minor is lower.
                    if(((MajorVersion > maxMajor) || ((MajorVersion == maxMajor) && (MinorVersion > maxMinor)) || ((MajorVersion == maxMajor) && (MinorVersion == maxMinor) && (Revision >= maxBuild)))) {
                        maxMajor = MajorVersion;
                        maxMinor = MinorVersion;
                        maxBuild = Revision;
                        maxin = Name[i];
						System.Diagnostics.Debug.WriteLine(maxin," KEY ");
                    }
                }
            }
			System.Diagnostics.Debug.WriteLine(maxin," AddADXMSO_2003_LastInstalledVersionFull ");
            // Can still be empty when no subkey name matched.
            return maxin;
        }
        }
        catch {}
		
        // Reached when the outer try catches an error such as a failing GetSubKeyNames, or when
        // the key was not found.
        return string.Empty;
    }
	
	/// <summary>
	/// Same selection as the first lookup, but it reads the subkeys of the "ObroVik .NET" key under
	/// InstalledProducts. It serves as the second location for the 2003 check.
	/// </summary>
	internal static string AddADXMSO_2003_LastInstalledVersionFull2() {
		System.Diagnostics.Debug.WriteLine("Run item","AddADXMSO_2003_LastInstalledVersionFull");
        try {
        RegistryKey mkey = null;
        try {
			mkey = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey("ObroVik .NET",true);
        }
        catch {}
        if(mkey != null) {
            int maxMajor = 0;
            int maxMinor = 0;
            int maxBuild = 0;
            string maxin = string.Empty;

            string[] Name = mkey.GetSubKeyNames();
            mkey.Close();
            for(int i = 0; i < Name.Length; i++) {
                if(Name[i].IndexOf("ObroVik.MSO,", StringComparison.OrdinalIgnoreCase) > -1) {
                    int MajorVersion,MinorVersion,Revision,BuildNumber;
                    ExtractVersion(Name[i],out MajorVersion,out MinorVersion,out Revision,out BuildNumber);
                    if(((MajorVersion > maxMajor) || ((MajorVersion == maxMajor) && (MinorVersion > maxMinor)) || ((MajorVersion == maxMajor) && (MinorVersion == maxMinor) && (Revision >= maxBuild)))) {
                        maxMajor = MajorVersion;
                        maxMinor = MinorVersion;
                        maxBuild = Revision;
                        maxin = Name[i];
						System.Diagnostics.Debug.WriteLine(maxin," KEY ");
                    }
                }
            }
			System.Diagnostics.Debug.WriteLine(maxin," AddADXMSO_2003_LastInstalledVersionFull ");
            return maxin;
        }
        }
        catch {}
		
        return string.Empty;
    }

    /// <summary>
    /// Picks the newest "ObroVik.MSO.2005," entry from the first location, using the same rules as
    /// the 2003 lookup. It returns an empty string when nothing is found.
    /// </summary>
    internal static string AddADXMSO_2005_LastInstalledVersionFull() {
        try {
        RegistryKey mkey = null;
        try {
			mkey = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("Pelnonia", true).OpenSubKey("InstalledProducts", true);
        }
        catch {}
        if(mkey != null) {
            int maxMajor = 0;
            int maxMinor = 0;
            int maxBuild = 0;
            string maxin = string.Empty;

            string[] Name = mkey.GetSubKeyNames();
            mkey.Close();
            for(int i = 0; i < Name.Length; i++) {
                // Only 2005 entries match, because plain "ObroVik.MSO," names lack the ".2005"
                // part.
                if(Name[i].IndexOf("ObroVik.MSO.2005,", StringComparison.OrdinalIgnoreCase) > -1) {
                    int MajorVersion,MinorVersion,Revision,BuildNumber;
                    ExtractVersion(Name[i],out MajorVersion,out MinorVersion,out Revision,out BuildNumber);
                    System.Diagnostics.Debug.WriteLine(MajorVersion," MajorVersion");
                    System.Diagnostics.Debug.WriteLine(MinorVersion," MinorVersion");
                    System.Diagnostics.Debug.WriteLine(Revision," Revision");
                    // Same rule as in the 2003 lookup: highest major, then minor, then revision,
                    // with later names winning ties.
                    if(((MajorVersion > maxMajor) || ((MajorVersion == maxMajor) && (MinorVersion > maxMinor)) || ((MajorVersion == maxMajor) && (MinorVersion == maxMinor) && (Revision >= maxBuild)))) {
                        maxMajor = MajorVersion;
                        maxMinor = MinorVersion;
                        maxBuild = Revision;
                        maxin = Name[i];
                    }
                }
            }
			System.Diagnostics.Debug.WriteLine(maxin," AddADXMSO_2005_LastInstalledVersionFull ");
            return maxin;
        }
        }
        catch {}
        return string.Empty;
    }
	
	/// <summary>
	/// Second location for the 2005 check. It reads the subkeys of the "ObroVik .NET" key and
	/// applies the same ".2005" filter and selection.
	/// </summary>
	internal static string AddADXMSO_2005_LastInstalledVersionFull2() {
        try {
        RegistryKey mkey = null;
        try {
			mkey = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("ObroVik", true).OpenSubKey("InstalledProducts", true).OpenSubKey("ObroVik .NET",true);
        }
        catch {}
        if(mkey != null) {
            int maxMajor = 0;
            int maxMinor = 0;
            int maxBuild = 0;
            string maxin = string.Empty;

            string[] Name = mkey.GetSubKeyNames();
            mkey.Close();
            for(int i = 0; i < Name.Length; i++) {
                if(Name[i].IndexOf("ObroVik.MSO.2005,", StringComparison.OrdinalIgnoreCase) > -1) {
                    int MajorVersion,MinorVersion,Revision,BuildNumber;
                    ExtractVersion(Name[i],out MajorVersion,out MinorVersion,out Revision,out BuildNumber);
                    System.Diagnostics.Debug.WriteLine(MajorVersion," MajorVersion");
                    System.Diagnostics.Debug.WriteLine(MinorVersion," MinorVersion");
                    System.Diagnostics.Debug.WriteLine(Revision," Revision");
                    if(((MajorVersion > maxMajor) || ((MajorVersion == maxMajor) && (MinorVersion > maxMinor)) || ((MajorVersion == maxMajor) && (MinorVersion == maxMinor) && (Revision >= maxBuild)))) {
                        maxMajor = MajorVersion;
                        maxMinor = MinorVersion;
                        maxBuild = Revision;
                        maxin = Name[i];
                    }
                }
            }
			System.Diagnostics.Debug.WriteLine(maxin," AddADXMSO_2005_LastInstalledVersionFull ");
            return maxin;
        }
        }
        catch {}
        return string.Empty;
    }
	
    /// <summary>
    /// Creates the Outlook command entry under the newest ".2005" runtime key, using the same
    /// nested layout as the 2003 variant.
    /// </summary>
    internal static void AddADXMSO_2005_OL_Command() {
        System.Diagnostics.Debug.WriteLine("AddADXMSO_2005_Command","Installer");
		RegistryKey mkey = null;
		try{
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("ObroVik",true).OpenSubKey("InstalledProducts",true).OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(),true);
        }
		catch{}

        if(mkey != null) {
            System.Diagnostics.Debug.WriteLine("Key != null","AddADXMSO_2005_Command");
            RegistryKey nkey = mkey.CreateSubKey(Consts.ObroVikOL_2005_VersionFull);
            if(nkey != null) {
                RegistryKey ncomkey = nkey.CreateSubKey("Commands");
                if(ncomkey != null) {
                    RegistryKey nadxfmkey = ncomkey.CreateSubKey(Consts.commandNewADXOLFormsManager);
                    if(nadxfmkey != null) {
                        nadxfmkey.SetValue("", "ObroVik.OL.OBDELIXOlFormsManager");
                        nadxfmkey.Close();
                    }
                    ncomkey.Close();
                }
                nkey.Close();
            }
            mkey.Close();
        }
    }
	
	/// <summary>
	/// Creates the Excel command entry under the newest ".2005" runtime key.
	/// </summary>
	internal static void AddADXMSO_2005_XL_Command() {
        System.Diagnostics.Debug.WriteLine("AddADXMSO_2005_Command","Installer");
		RegistryKey mkey = null;
		try{
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("ObroVik",true).OpenSubKey("InstalledProducts",true).OpenSubKey(AddADXMSO_2005_LastInstalledVersionFull(),true);
        }
		catch{}

        if(mkey != null) {
            System.Diagnostics.Debug.WriteLine("Key != null","AddADXMSO_2005_Command");
            RegistryKey nkey = mkey.CreateSubKey(Consts.ObroVikXL_2005_VersionFull);
            if(nkey != null) {
                RegistryKey ncomkey = nkey.CreateSubKey("Commands");
                if(ncomkey != null) {
                    RegistryKey nadxfmkey = ncomkey.CreateSubKey(Consts.commandNewADXXLFormsManager);
                    if(nadxfmkey != null) {
                        nadxfmkey.SetValue("", "ObroVik.XL.OBDELIXXlFormsManager");
                        nadxfmkey.Close();
                    }
                    ncomkey.Close();
                }
                nkey.Close();
            }
            mkey.Close();
        }
    }
	//********************************************************************************
	// Resgistry Functions
	internal static void RegisrtyPackage(string index,string strguid,string file) {
		// Only the 2005 index registers a package. Other indexes do nothing.
		if(index == Consts.index_2005) {
			RegisrtyPackage2005(strguid,file);
		}
    }
	/// <summary>
	/// Both known indexes take the same path into the two-argument overload. Any other index does
	/// nothing.
	/// </summary>
	internal static void RegistryAssemblyFolder(string index,string name,string dir) {
		if(index == Consts.index_2003) {
			RegistryAssemblyFolder(name,dir);
		}
        if(index == Consts.index_2005) {
			RegistryAssemblyFolder(name,dir);
		}
    }	
	internal static void UnRegistryAssemblyFolder(string index,string name,string dir) {
		if(index == Consts.index_2003) {
			UnRegistryAssemblyFolder(name,dir);
		}
        if(index == Consts.index_2005) {
			UnRegistryAssemblyFolder(name,dir);
		}
    }	
	/// <summary>
	/// Adds a named AssemblyFolders subkey whose default value is dir. An existing subkey is left
	/// unchanged, even if it points to another folder.
	/// </summary>
	internal static void RegistryAssemblyFolder(string name,string dir) {
        RegistryKey mkey = null;
        try {
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("Microsoft",true).OpenSubKey(".NETFramework",true).OpenSubKey("AssemblyFolders",true);
			if(mkey != null) {
				// Opened read-only only to test whether the key exists. This handle is not used
				// for writing.
				RegistryKey lkey = mkey.OpenSubKey(name);
				if(lkey == null) {
					lkey = mkey.CreateSubKey(name);
					if(lkey != null) {
						lkey.SetValue("",dir);
						lkey.Close();
					}
				}
				mkey.Close();
			}
        }
        catch { if(mkey !=null) mkey.Close();}         
    }
	
	/// <summary>
	/// Removes the named AssemblyFolders subkey. dir is not used for the match. DeleteSubKey throws
	/// if the key has children, and the catch closes mkey.
	/// </summary>
	internal static void UnRegistryAssemblyFolder(string name,string dir) {
        RegistryKey mkey = null;
        try {
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("Microsoft",true).OpenSubKey(".NETFramework",true).OpenSubKey("AssemblyFolders",true);
			if(mkey != null) {
				RegistryKey lkey = mkey.OpenSubKey(name);
				if(lkey != null) {
					mkey.DeleteSubKey(name);
					lkey.Close();
				}
				mkey.Close();
			}
        }
        catch { if(mkey !=null) mkey.Close();}         
    }
	
	/// <summary>
	/// Only the 2005 index removes a package. Other indexes do nothing.
	/// </summary>
	internal static void UnRegisrtyPackage(string index,string strguid,string file) {
		if(index == Consts.index_2005) {
			UnRegisrtyPackage2005(strguid,file);
		}
    }
	
	/// <summary>
	/// Writes the package GUID key under the 8.0 Packages key, with a description as its default
	/// value and the file path as InprocServer32. It writes only when the GUID key is absent.
	/// </summary>
	internal static void  RegisrtyPackage2005(string strguid,string file) {
        RegistryKey mkey = null;
        try {
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("Microsoft",true).OpenSubKey("VisualStudio",true).OpenSubKey("8.0",true).OpenSubKey("Packages",true);
			if(mkey != null) {
				RegistryKey lkey = mkey.OpenSubKey(strguid);
				if(lkey == null) {
					lkey = mkey.CreateSubKey(strguid);
					if(lkey != null) {
						lkey.SetValue("","ObroVik .NET Extensions for Microsoft Outlook Resources Library.");
						lkey.SetValue("InprocServer32",file);
						lkey.Close();
					}
				}
				mkey.Close();
			}
        }
        catch { if(mkey !=null) mkey.Close();}        
    }
	
	/// <summary>
	/// Deletes the package GUID key when present. Errors are swallowed after closing the parent
	/// key.
	/// </summary>
	internal static void  UnRegisrtyPackage2005(string strguid,string file) {
        RegistryKey mkey = null;
        try {
			mkey = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("Microsoft",true).OpenSubKey("VisualStudio",true).OpenSubKey("8.0",true).OpenSubKey("Packages",true);
			if(mkey != null) {
				RegistryKey lkey = mkey.OpenSubKey(strguid);
				if(lkey != null) {
					mkey.DeleteSubKey(strguid);
					lkey.Close();
				}
				mkey.Close();
			}
        }
        catch { if(mkey !=null) mkey.Close();}        
    }	

    //********************************************************************************
	// Install Functions
	internal static void InstallToolBox(string index,string strguid,string file) {
		// Dispatches by index, and only the first matching branch runs. An unknown index installs
		// nothing.
		if(index == Consts.index_2003) {
            InstallToolBox2003(strguid,file);
		} else  if(index == Consts.index_2005) {
			InstallToolBox2005(strguid,file);
		} else if(index == Consts.index_2008) {
            InstallToolBox2008(strguid,file);
        }
    }
    /// <summary>
    /// Empty body, so the 2003 index installs nothing into the toolbox.
    /// </summary>
    internal static void InstallToolBox2003(string strguid,string file) {

    }
    /// <summary>
    /// A missing file returns silently. Initialize must run before InstallToolbox. Any exception is
    /// swallowed, and when one is thrown Dispose is not reached.
    /// </summary>
    internal static void InstallToolBox2005(string strguid,string file) {
        if(!File.Exists(file)) return;
		try {
			ToolboxIntaller ti = new ToolboxIntaller(2005);
            ti.Initialize();
            ti.InstallToolbox(strguid,file);
			ti.Dispose();
        } catch {}
    }

    /// <summary>
    /// Same sequence as the 2005 variant, with the installer built for 2008.
    /// </summary>
    internal static void InstallToolBox2008(string strguid,string file) {
		if(!File.Exists(file)) return;
		try {
			ToolboxIntaller ti = new ToolboxIntaller(2008);
            ti.Initialize();
            ti.InstallToolbox(strguid,file);
			ti.Dispose();
        } catch {}
    }
	
	
	/// <summary>
	/// Dispatches like InstallToolBox, and also swallows any exception from the chosen method.
	/// </summary>
	internal static void UnInstallToolBox(string index,string strguid,string file) {
		try {
			if(index == Consts.index_2003) {
				UnInstallToolBox2003(strguid,file);
			} else  if(index == Consts.index_2005) {
				UnInstallToolBox2005(strguid,file);
			} else if(index == Consts.index_2008) {
				UnInstallToolBox2008(strguid,file);
			}
        }
		catch{}
    }
	
	/// <summary>
	/// Empty body, so the 2003 index removes nothing from the toolbox.
	/// </summary>
	internal static void UnInstallToolBox2003(string strguid,string file) {

    }

    /// <summary>
    /// A missing file returns silently. The installer is initialized before UninstallToolbox runs,
    /// and errors are swallowed.
    /// </summary>
    internal static void UnInstallToolBox2005(string strguid,string file) {
        if(!File.Exists(file)) return;
		try {
			ToolboxIntaller ti = new ToolboxIntaller(2005);
            ti.Initialize();
            ti.UninstallToolbox(strguid,file);
			ti.Dispose();
        }
		catch {}
    }

    /// <summary>
    /// Same removal sequence with the installer built for 2008.
    /// </summary>
    internal static void UnInstallToolBox2008(string strguid,string file) {
        if(!File.Exists(file)) return;
		try {
			ToolboxIntaller ti = new ToolboxIntaller(2008);
            ti.Initialize();
            ti.UninstallToolbox(strguid,file);
			ti.Dispose();
        }
		catch {}
    }

	// Assembly Registration
	internal static bool AssemblyRegistration(string assemblyName, string installPath) {
		// Returns false only when <installPath>\<assemblyName>.dll is missing. Exceptions from
		// LoadFrom or the cache calls propagate to the caller.
		RegistryKey registryKey = null;

		// Get the assembly path.
		string dir = installPath;
		if(!File.Exists(Path.Combine(dir, assemblyName + ".dll"))) {
			return false;
		}
		Assembly assembly = Assembly.LoadFrom(Path.Combine(dir, assemblyName + ".dll"));
		if( assembly != null ) {

			// Check if the assembly is in the GAC. It doesn't matter what version.
			if(!(GACInstall.IsInstalled(assembly.FullName)))  {

				// The assembly is NOT in the GAC, so we need to register it for Interop first.
				System.Runtime.InteropServices.RegistrationServices regsrv = new RegistrationServices();
				// Registers COM classes only when no version of the assembly is in the cache yet.
				// SetFullPathForMscoree then rewrites each InprocServer32 default with a full
				// mscoree.dll path.
				regsrv.RegisterAssembly(assembly,AssemblyRegistrationFlags.None);
				// An empty path makes SetFullPathForMscoree use mscoree.dll from the system
				// folder.
				SetFullPathForMscoree( assembly, regsrv, string.Empty );

			}

			// The assembly is added to the cache in both cases, whether or not the COM
			// registration above ran.
			GACInstall.AddAssemblyToCache(Path.Combine(dir, assemblyName + ".dll"),Path.Combine(dir, assemblyName + ".dll"));

			// Close the registry key
			try {
				if(registryKey != null) registryKey.Close();
            }
			catch {
				if(registryKey != null) registryKey.Close();
            }
		}
		return true;
    }

	/// <summary>
	/// Unregisters the file inside a new AppDomain so that the loaded assembly can be released by
	/// unloading that domain. A missing file does nothing.
	/// </summary>
	internal static void AssemblyUninstall(string assemblyfile) {
		System.Security.Policy.Evidence securityInfo = null;
		UnregistrationHelper helper = null;
		System.AppDomain temporaryDomain = null;
		System.AppDomain currentDomain = null;

		// The new GUID makes the domain name unique for each call.
		string uniqueDomainName =  "ADXEXUninstaller: " + Guid.NewGuid().ToString();

		// Get the path for the assembly.
		string assemblyPath = System.IO.Path.GetFullPath(assemblyfile);

		if(System.IO.File.Exists(assemblyfile)) {
			try {
				currentDomain = AppDomain.CurrentDomain;
				// The handler returns this assembly for every resolve request. This lets the proxy
				// returned by CreateInstanceFromAndUnwrap bind to UnregistrationHelper in the
				// current domain.
				currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);

				// Create the new AppDomain.
				temporaryDomain = System.AppDomain.CreateDomain(uniqueDomainName,securityInfo);
				// A null result is turned into an exception, so the finally block still runs
				// cleanup.
				if(temporaryDomain == null) {
					throw new System.ApplicationException("Unable to create a new AppDomain.");
				}
				// CreateInstanceFromAndUnwrap creates the helper inside the temporary domain.
				// Because the helper derives from MarshalByRefObject, the call below runs there
				// through a proxy.
				helper = temporaryDomain.CreateInstanceFromAndUnwrap(System.Reflection.Assembly.GetAssembly(typeof(UnregistrationHelper)).Location,typeof(UnregistrationHelper).FullName) as UnregistrationHelper;
				helper.AssemblyUnregister(assemblyfile);
			}
			finally {
				// The handler is removed even on failure, so later resolves in this domain are not
				// forced to this assembly.
				if(currentDomain != null)
					currentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
				// Unloading the domain releases the assembly loaded there. Exceptions from the try
				// still propagate after this cleanup.
				if(temporaryDomain != null) 
					System.AppDomain.Unload(temporaryDomain); 
			}
		}
    }
    /// <summary>
    /// Ignores args and always answers with the assembly that contains UnregistrationHelper.
    /// </summary>
    private static Assembly AssemblyResolveEventHandler(object sender,ResolveEventArgs args) {
        return typeof(UnregistrationHelper).Assembly;
    }

	/// <summary>
	/// Case-insensitive comparison under the invariant culture. Two nulls compare equal.
	/// </summary>
	private static bool CompareOBDELIXStrings(string str1,string str2) {
		if(String.Compare(str1,str2,true,OBDELIXCultureInfo) == 0) return true;
		else return false;
    }

	/// <summary>
	/// For each COM-visible type, this replaces the InprocServer32 default value with an absolute
	/// mscoree.dll path. It does so only when the CLSID's ProgID matches the type's ProgID, so
	/// classes owned by other ProgIDs are left untouched.
	/// </summary>
	private static void SetFullPathForMscoree(Assembly assembly, System.Runtime.InteropServices.RegistrationServices regService, string mscoreePath) {
		Guid classGuid;
		string progId;
		string tempString;
		RegistryKey managedAssembly = null;

		// Get all the types within the assembly.
		Type[] types = regService.GetRegistrableTypesInAssembly(assembly);
		// Errors are caught for each type, so one failing type does not stop the others.
		foreach( Type type in types ) {
			try {
				// Query the types.
				classGuid = type.GUID;
				progId = regService.GetProgIdForType(type);

				// Only set the path if the type is exposed to COM through an in-process server.
				if(classGuid != Guid.Empty && progId != String.Empty) {
					// Guid.ToString() returns the digits without braces, so the braces are added
					// to form the CLSID key name.
					managedAssembly = Registry.ClassesRoot.OpenSubKey("CLSID\\{"+classGuid.ToString()+"}\\ProgID",false);
					if(managedAssembly != null) {
						// The value defaults to an empty string when absent. A non-string value
						// makes the cast throw, which is caught below.
						tempString = (string)managedAssembly.GetValue("", string.Empty);
						managedAssembly.Close();
						if(CompareOBDELIXStrings(tempString,progId)) {
							managedAssembly = Registry.ClassesRoot.OpenSubKey("CLSID\\{"+classGuid.ToString()+"}\\InprocServer32",true);
							if(managedAssembly != null) {
								// For example, with an empty mscoreePath and the system folder
								// C:\Windows\System32, the default becomes
								// C:\Windows\System32\mscoree.dll.
								if(mscoreePath == string.Empty) managedAssembly.SetValue("",Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),"mscoree.dll"));
								else managedAssembly.SetValue("",Path.Combine(mscoreePath,"mscoree.dll"));
								managedAssembly.Close();
							}
						}
					}
				}
			}
			catch {
				// Closes whichever key was open when the error happened before moving on to the
				// next type.
				if(managedAssembly != null) managedAssembly.Close();
			}
		}
	}
	
  }
  #endregion InstallerUtils
  /// <summary>
  /// Runs in the temporary AppDomain that AssemblyUninstall creates. Its public methods are called
  /// through a cross-domain proxy.
  /// </summary>
  internal class UnregistrationHelper : MarshalByRefObject {
    /// <summary>
    /// The declared signature takes a type library GUID, a major and minor version, an LCID and a
    /// SYSKIND. With PreserveSig = false, a failing HRESULT is thrown as an exception.
    /// </summary>
    [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void UnRegisterTypeLib(ref Guid g, ushort wVerMajor,ushort wVerMinor, int LCID, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);
    public UnregistrationHelper():base() {}

    /// <summary>
    /// Shows a Yes/No error box. Answering No throws an exception carrying the message, and
    /// answering Yes returns normally.
    /// </summary>
    private void DoErrorQuestion(string message,string source) {
        if(System.Windows.Forms.MessageBox.Show(message + @" Click 'Yes' to continue.",source,System.Windows.Forms.MessageBoxButtons.YesNo,System.Windows.Forms.MessageBoxIcon.Error)==System.Windows.Forms.DialogResult.No){
            throw new System.Exception(message);		
        }
    }
    /// <summary>
    /// Loads the file and removes its COM registration without any of the cache or registry
    /// bookkeeping done by AssemblyUnregister.
    /// </summary>
    public void WizardUnregister(string fileName) {
        Assembly assembly = Assembly.LoadFrom(fileName);
        System.Runtime.InteropServices.RegistrationServices unregsrv = new System.Runtime.InteropServices.RegistrationServices();
        unregsrv.UnregisterAssembly( assembly );
	}
    /// <summary>
    /// Order matters: it checks the cache reference count, removes the COM registration, cleans up
    /// the product registry keys, and finally removes the assembly from the cache.
    /// </summary>
    public void AssemblyUnregister(string fileName) {
        RegistryKey managedAssembly = null;
		int cnt = 0;
		Assembly assembly = Assembly.LoadFrom(fileName);
		try {
			// The cache name adds the processor architecture to the full name. If the lookup
			// throws, cnt stays 0.
			cnt = GACInstall.GetReferenceCount(assembly.FullName + ", processorArchitecture=" + assembly.GetName().ProcessorArchitecture);
		}
        catch {}
		// With two or more references, for example cnt = 2 so cnt-1 = 1 > 0, the method stops and
		// leaves registration and the cache entry for the other users. With cnt = 1 or 0 it
		// continues.
		if(cnt-1 > 0) return;
        // Unregister the assembly using the registration services.
		System.Runtime.InteropServices.RegistrationServices unregsrvOld = new System.Runtime.InteropServices.RegistrationServices();
        unregsrvOld.UnregisterAssembly( assembly );
        try {
			bool b1 = false;
            // This try has no catch. A failure here is caught by the outer catch, which also skips
            // the check and the delete that follow.
            try { // Remove product
				// Opens the subkey named after this assembly's full name under InstalledProducts,
				// then tries to delete a child with that same name from it.
				managedAssembly = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("ObroVik",true).OpenSubKey("InstalledProducts",true).OpenSubKey(assembly.FullName,true);
				if(managedAssembly != null) managedAssembly.DeleteSubKey(assembly.FullName);
	        } finally {if(managedAssembly != null) managedAssembly.Close();}
			managedAssembly = null;
            // b1 becomes true only when the product key still exists and has no subkeys left.
            try { // Check product
				managedAssembly = Registry.LocalMachine.OpenSubKey("Software",false).OpenSubKey("ObroVik",false).OpenSubKey("InstalledProducts",false).OpenSubKey(assembly.FullName,false);
				if(managedAssembly != null) {
					if(managedAssembly.GetSubKeyNames().Length == 0) b1 = true;
	            }    
            } catch{} finally {if(managedAssembly != null) managedAssembly.Close();}
			managedAssembly = null;
			// Deletes the now-empty product key. throwOnMissingSubKey is false, so a key that is
			// already gone does not throw.
			if(b1) {
				try {
					managedAssembly = Registry.LocalMachine.OpenSubKey("Software",true).OpenSubKey("ObroVik",true).OpenSubKey("InstalledProducts",true);
					// Errors from any registry step are swallowed by the outer catch, so the cache
					// removal below still runs.
					if(managedAssembly != null) managedAssembly.DeleteSubKey(assembly.FullName,false);
		        } finally {if(managedAssembly != null) managedAssembly.Close();}
			}
        }  catch {}
		// Remove the existing version in the GAC.
		if(cnt > 0) GACInstall.RemoveAssemblyFromCache(assembly.FullName + ", processorArchitecture=" + assembly.GetName().ProcessorArchitecture,fileName);
	}
	
	
  }
}
