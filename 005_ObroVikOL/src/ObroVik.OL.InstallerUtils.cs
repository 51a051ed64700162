/*
 * Writes and removes the registry entries an add-in setup needs. It checks that a minimum assembly
 * version is installed by scanning subkey names under HKLM SWKey\CompanyName\InsProdKey\<product
 * key> and parsing the version out of each name. It adds or removes plugin and command subkeys
 * under those product keys for each index value, then walks back up and removes parent keys left
 * empty. It also writes COM ProgID, CLSID and TypeLib entries under HKEY_CLASSES_ROOT, and
 * AssemblyFolders and Packages entries. Most entry points map an index string from Consts to one
 * or two product keys and pass each to a per-key worker, and all state lives in the registry.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ObroVik.OL
{
	/// <summary>
	/// Every member is static and the class holds no fields, so each call reads and writes the
	/// registry directly and nothing carries over between calls.
	/// </summary>
	public class InstallerUtils
	{
		#region Check Versions
		/// <summary>
		/// Returns whether the installed assembly for index meets MinADXMSOVersion. When it
		/// doesn't, exceptionMessage is filled from the Consts template for that index, with
		/// MinADXMSOVersion as the single format argument. An index that none of the four checks
		/// match returns false with an empty message, because r starts false and no branch sets the
		/// message.
		/// </summary>
		internal static bool CheckObroVikMSOCompatibleVersion(string index, out string exceptionMessage, string MinADXMSOVersion)
		{
			exceptionMessage = "";
			bool r = false;
			
			//  --  2003 --
			if(index == Consts.index_2003)
			{
				// On success exceptionMessage stays empty, so callers can use an empty string to
				// mean no error.
				r = CheckObroVikMSO_CompatibleVersion(index, MinADXMSOVersion);
				if(!r) exceptionMessage = string.Format(Consts.msgNotCompatibleVersion_ADXMSO2003, MinADXMSOVersion);
			}

			//  --  2005 --
			if(index == Consts.index_2005)
			{
				r = CheckObroVikMSO_CompatibleVersion(index, MinADXMSOVersion);
				if(!r) exceptionMessage = string.Format(Consts.msgNotCompatibleVersion_ADXMSO2005, MinADXMSOVersion);
			}

			//  --  2008 --
			if(index == Consts.index_2008)
			{
				r = CheckObroVikMSO_CompatibleVersion(index, MinADXMSOVersion);
				if(!r) exceptionMessage = string.Format(Consts.msgNotCompatibleVersion_ADXMSO2008, MinADXMSOVersion);
			}

			//  --  2005 EXPRESS--
			if(index == Consts.index_VS2005Express)
			{
				r = CheckObroVikMSO_CompatibleVersion(index, MinADXMSOVersion);
				if(!r) exceptionMessage = string.Format(Consts.msgNotCompatibleVersion_ADXMSO2005Express, MinADXMSOVersion);
			}
				
			return r;
		}
		internal static bool CheckObroVikMSO_CompatibleVersion(string index, string MinADXMSOVersion)
		{
			int MajorVersion = 0;
			int MinorVersion = 0;
			int Revision = 0;
			int BuildNumber = 0;

			int MinMajorVersion = 0;
			int MinMinorVersion = 0;
			int MinRevision = 0;
			int MinBuildNumber = 0;

			// A minimum that is not four dot-separated integers sets every Min part to -1.
			ParseVersion(MinADXMSOVersion, out MinMajorVersion, out MinMinorVersion, out MinRevision, out MinBuildNumber);

			// Check 2003
			if(index == Consts.index_2003)
			{
				ExtractVersion(ADX_LastInstalledVersionFull(Consts.ObroVikKey, "ObroVik.MSO,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
				return CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);
			}
			// Check 2005 or 2008 beta 2 (Both built as 2005)
			else if(index == Consts.index_2005)
			{
				ExtractVersion(ADX_LastInstalledVersionFull(Consts.ObroVikKey, "ObroVik.MSO.2005,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
				return CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);
			}
			// Check 2008
			else if(index == Consts.index_2008)
			{
				// Reads the same product key and prefix as the 2005 branch, so 2005 and 2008
				// report the same installed version.
				ExtractVersion(ADX_LastInstalledVersionFull(Consts.ObroVikKey, "ObroVik.MSO.2005,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
				return CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);
			}
			// Check 2005 Express (VB or C#)
			else if(index == Consts.index_VS2005Express)
			{
				// The Express editions keep separate VB and C# product keys; either one being new
				// enough is enough.
				bool VB_Result, CS_Result;
				// Check VB 2005 Express
				ExtractVersion(ADX_LastInstalledVersionFull(Consts.ObroVikVB2005ExpressKey, "ObroVik.MSO.2005,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
				// The VB result is stored before the same out variables are reused for the C#
				// read.
				VB_Result =CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);
				// Check CS 2005 Express
				ExtractVersion(ADX_LastInstalledVersionFull(Consts.ObroVikVCS2005ExpressKey, "ObroVik.MSO.2005,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
				CS_Result = CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);

				return VB_Result || CS_Result;
			}
			// Check 2008 Express (VB or C#)
			else if(index == Consts.index_VS2008Express)
			{
				// Same pattern as the 2005 Express branch, using the 2008 Express product keys.
				bool VB_Result, CS_Result;
				// Check VB   2008 Express
				ExtractVersion(ADX_LastInstalledVersionFull(Consts.ObroVikVB2008ExpressKey, "ObroVik.MSO.2005,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
				VB_Result =CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);
				// Check CS  2008 Express
				ExtractVersion(ADX_LastInstalledVersionFull(Consts.ObroVikVCS2008ExpressKey, "ObroVik.MSO.2005,"), out MajorVersion, out MinorVersion, out Revision, out BuildNumber);
				CS_Result = CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);

				return VB_Result || CS_Result;
			}
			// unknown
			else 
				return CompareVersions(MajorVersion, MinorVersion, Revision, BuildNumber, MinMajorVersion, MinMinorVersion, MinRevision, MinBuildNumber);
		}
		internal static bool CompareVersions(int MajorVersion, int MinorVersion, int Revision, int BuildNumber,
			int MinMajorVersion, int MinMinorVersion, int MinRevision, int MinBuildNumber)
		{
			if(MajorVersion > MinMajorVersion) return true;
			else if(MajorVersion == MinMajorVersion && MinorVersion > MinMinorVersion) return true;
			else if(MajorVersion == MinMajorVersion && MinorVersion == MinMinorVersion && Revision >= MinRevision) return true;
			else return false;
		}

		#endregion

		#region Add Command

		/// <summary>
		/// The checks are independent ifs, not else-if, so exactly one branch runs for a known
		/// index. 2003, 2005 and 2008 all register under the shared ObroVikKey. The combined
		/// Express indexes register under both the VB and the C# Express keys, and the
		/// single-language indexes register under one.
		/// </summary>
		internal static void AddADXOlFormsManagerCommandToAddinModule(string index, string InstallDir)
		{
			// An index matching none of the checks registers nothing and raises nothing.
			if(index == Consts.index_2003)
			{
				RegisterADXOlFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_2005) 
			{
				RegisterADXOlFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_2008) 
			{
				RegisterADXOlFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_VS2005Express)
			{
				// RegisterADXOlFormsManager catches failures while opening its chain, so a VB key
				// that can't be reached still lets the C# key be written.
				RegisterADXOlFormsManager(Consts.ObroVikVB2005ExpressKey, InstallDir);
				RegisterADXOlFormsManager(Consts.ObroVikVCS2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VS2008Express)
			{
				RegisterADXOlFormsManager(Consts.ObroVikVB2008ExpressKey, InstallDir);
				RegisterADXOlFormsManager(Consts.ObroVikVCS2008ExpressKey, InstallDir);
			}
			if(index == Consts.index_VB2005Express)
			{
				RegisterADXOlFormsManager(Consts.ObroVikVB2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VCS2005Express)
			{
				RegisterADXOlFormsManager(Consts.ObroVikVCS2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VB2008Express)
			{
				RegisterADXOlFormsManager(Consts.ObroVikVB2008ExpressKey, InstallDir);
			}
			if(index == Consts.index_VCS2008Express)
			{
				RegisterADXOlFormsManager(Consts.ObroVikVCS2008ExpressKey, InstallDir);
			}
		}
		/// <summary>
		/// Same index-to-key mapping as AddADXOlFormsManagerCommandToAddinModule, but each call
		/// writes the ADXXXLProductName plugin through RegisterADXXlFormsManager.
		/// </summary>
		internal static void AddADXXlFormsManagerCommandToAddinModule(string index, string InstallDir)
		{
			if(index == Consts.index_2003)
			{
				RegisterADXXlFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_2005)
			{
				RegisterADXXlFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_2008) 
			{
				RegisterADXXlFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_VS2005Express)
			{
				// Both Express product keys get their own copy of the plugin entry.
				RegisterADXXlFormsManager(Consts.ObroVikVB2005ExpressKey, InstallDir);
				RegisterADXXlFormsManager(Consts.ObroVikVCS2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VS2008Express)
			{
				RegisterADXXlFormsManager(Consts.ObroVikVB2008ExpressKey, InstallDir);
				RegisterADXXlFormsManager(Consts.ObroVikVCS2008ExpressKey, InstallDir);
			}
			if(index == Consts.index_VB2005Express)
			{
				RegisterADXXlFormsManager(Consts.ObroVikVB2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VCS2005Express)
			{
				RegisterADXXlFormsManager(Consts.ObroVikVCS2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VB2008Express)
			{
				RegisterADXXlFormsManager(Consts.ObroVikVB2008ExpressKey, InstallDir);
			}
			if(index == Consts.index_VCS2008Express)
			{
				RegisterADXXlFormsManager(Consts.ObroVikVCS2008ExpressKey, InstallDir);
			}
		}
		/// <summary>
		/// Same index-to-key mapping as the other Add methods, writing the ADXXWDProductName plugin
		/// through RegisterADXWdFormsManager.
		/// </summary>
		internal static void AddADXWdFormsManagerCommandToAddinModule(string index, string InstallDir)
		{
			if(index == Consts.index_2003)
			{
				RegisterADXWdFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_2005)
			{
				RegisterADXWdFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_2008) 
			{
				RegisterADXWdFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_VS2005Express)
			{
				RegisterADXWdFormsManager(Consts.ObroVikVB2005ExpressKey, InstallDir);
				RegisterADXWdFormsManager(Consts.ObroVikVCS2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VS2008Express)
			{
				RegisterADXWdFormsManager(Consts.ObroVikVB2008ExpressKey, InstallDir);
				RegisterADXWdFormsManager(Consts.ObroVikVCS2008ExpressKey, InstallDir);
			}
			if(index == Consts.index_VB2005Express)
			{
				RegisterADXWdFormsManager(Consts.ObroVikVB2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VCS2005Express)
			{
				RegisterADXWdFormsManager(Consts.ObroVikVCS2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VB2008Express)
			{
				RegisterADXWdFormsManager(Consts.ObroVikVB2008ExpressKey, InstallDir);
			}
			if(index == Consts.index_VCS2008Express)
			{
				RegisterADXWdFormsManager(Consts.ObroVikVCS2008ExpressKey, InstallDir);
			}
		}
		/// <summary>
		/// Same index-to-key mapping as the other Add methods, writing the ADXXPPProductName plugin
		/// through RegisterADXPpFormsManager.
		/// </summary>
		internal static void AddADXPpFormsManagerCommandToAddinModule(string index, string InstallDir)
		{
			if(index == Consts.index_2003)
			{
				RegisterADXPpFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_2005)
			{
				RegisterADXPpFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_2008) 
			{
				RegisterADXPpFormsManager(Consts.ObroVikKey, InstallDir);
			}
			if(index == Consts.index_VS2005Express)
			{
				RegisterADXPpFormsManager(Consts.ObroVikVB2005ExpressKey, InstallDir);
				RegisterADXPpFormsManager(Consts.ObroVikVCS2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VS2008Express)
			{
				RegisterADXPpFormsManager(Consts.ObroVikVB2008ExpressKey, InstallDir);
				RegisterADXPpFormsManager(Consts.ObroVikVCS2008ExpressKey, InstallDir);
			}
			if(index == Consts.index_VB2005Express)
			{
				RegisterADXPpFormsManager(Consts.ObroVikVB2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VCS2005Express)
			{
				RegisterADXPpFormsManager(Consts.ObroVikVCS2005ExpressKey, InstallDir);
			}
			if(index == Consts.index_VB2008Express)
			{
				RegisterADXPpFormsManager(Consts.ObroVikVB2008ExpressKey, InstallDir);
			}
			if(index == Consts.index_VCS2008Express)
			{
				RegisterADXPpFormsManager(Consts.ObroVikVCS2008ExpressKey, InstallDir);
			}
		}
		#endregion

		#region Delete
		/// <summary>
		/// Undoes AddADXOlFormsManagerCommandToAddinModule for the same index. Because 2003, 2005
		/// and 2008 share ObroVikKey, removing the entry for any one of them also removes the entry
		/// the other two use.
		/// </summary>
		internal static void DeleteADXOlFormsManagerCommand(string index)
		{
			if(index == Consts.index_2003)
			{
				UnregisterADXOlFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_2005) 
			{
				UnregisterADXOlFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_2008) 
			{
				UnregisterADXOlFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_VS2005Express)
			{
				// Each call prunes its own emptied parent keys through CleanCompanyKey, so the VB
				// cleanup runs before the C# key is touched.
				UnregisterADXOlFormsManager(Consts.ObroVikVB2005ExpressKey);
				UnregisterADXOlFormsManager(Consts.ObroVikVCS2005ExpressKey);
			}
			if(index == Consts.index_VS2008Express)
			{
				UnregisterADXOlFormsManager(Consts.ObroVikVB2008ExpressKey);
				UnregisterADXOlFormsManager(Consts.ObroVikVCS2008ExpressKey);
			}
			if(index == Consts.index_VB2005Express)
			{
				UnregisterADXOlFormsManager(Consts.ObroVikVB2005ExpressKey);
			}
			if(index == Consts.index_VCS2005Express)
			{
				UnregisterADXOlFormsManager(Consts.ObroVikVCS2005ExpressKey);
			}
			if(index == Consts.index_VB2008Express)
			{
				UnregisterADXOlFormsManager(Consts.ObroVikVB2008ExpressKey);
			}
			if(index == Consts.index_VCS2008Express)
			{
				UnregisterADXOlFormsManager(Consts.ObroVikVCS2008ExpressKey);
			}
		}
		/// <summary>
		/// Removal counterpart of AddADXXlFormsManagerCommandToAddinModule, with the same
		/// index-to-key mapping and the same sharing of ObroVikKey.
		/// </summary>
		internal static void DeleteADXXlFormsManagerCommand(string index)
		{
			if(index == Consts.index_2003)
			{
				UnregisterADXXlFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_2005) 
			{
				UnregisterADXXlFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_2008) 
			{
				UnregisterADXXlFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_VS2005Express)
			{
				UnregisterADXXlFormsManager(Consts.ObroVikVB2005ExpressKey);
				UnregisterADXXlFormsManager(Consts.ObroVikVCS2005ExpressKey);
			}
			if(index == Consts.index_VS2008Express)
			{
				UnregisterADXXlFormsManager(Consts.ObroVikVB2008ExpressKey);
				UnregisterADXXlFormsManager(Consts.ObroVikVCS2008ExpressKey);
			}
			if(index == Consts.index_VB2005Express)
			{
				UnregisterADXXlFormsManager(Consts.ObroVikVB2005ExpressKey);
			}
			if(index == Consts.index_VCS2005Express)
			{
				UnregisterADXXlFormsManager(Consts.ObroVikVCS2005ExpressKey);
			}
			if(index == Consts.index_VB2008Express)
			{
				UnregisterADXXlFormsManager(Consts.ObroVikVB2008ExpressKey);
			}
			if(index == Consts.index_VCS2008Express)
			{
				UnregisterADXXlFormsManager(Consts.ObroVikVCS2008ExpressKey);
			}
		}

		/// <summary>
		/// Removal counterpart of AddADXWdFormsManagerCommandToAddinModule, with the same
		/// index-to-key mapping.
		/// </summary>
		internal static void DeleteADXWdFormsManagerCommand(string index)
		{
			if(index == Consts.index_2003)
			{
				UnregisterADXWdFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_2005) 
			{
				UnregisterADXWdFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_2008) 
			{
				UnregisterADXWdFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_VS2005Express)
			{
				UnregisterADXWdFormsManager(Consts.ObroVikVB2005ExpressKey);
				UnregisterADXWdFormsManager(Consts.ObroVikVCS2005ExpressKey);
			}
			if(index == Consts.index_VS2008Express)
			{
				UnregisterADXWdFormsManager(Consts.ObroVikVB2008ExpressKey);
				UnregisterADXWdFormsManager(Consts.ObroVikVCS2008ExpressKey);
			}
			if(index == Consts.index_VB2005Express)
			{
				UnregisterADXWdFormsManager(Consts.ObroVikVB2005ExpressKey);
			}
			if(index == Consts.index_VCS2005Express)
			{
				UnregisterADXWdFormsManager(Consts.ObroVikVCS2005ExpressKey);
			}
			if(index == Consts.index_VB2008Express)
			{
				UnregisterADXWdFormsManager(Consts.ObroVikVB2008ExpressKey);
			}
			if(index == Consts.index_VCS2008Express)
			{
				UnregisterADXWdFormsManager(Consts.ObroVikVCS2008ExpressKey);
			}
		}
		/// <summary>
		/// Removal counterpart of AddADXPpFormsManagerCommandToAddinModule, with the same
		/// index-to-key mapping.
		/// </summary>
		internal static void DeleteADXPpFormsManagerCommand(string index)
		{
			if(index == Consts.index_2003)
			{
				UnregisterADXPpFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_2005)
			{
				UnregisterADXPpFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_2008) 
			{
				UnregisterADXPpFormsManager(Consts.ObroVikKey);
			}
			if(index == Consts.index_VS2005Express)
			{
				UnregisterADXPpFormsManager(Consts.ObroVikVB2005ExpressKey);
				UnregisterADXPpFormsManager(Consts.ObroVikVCS2005ExpressKey);
			}
			if(index == Consts.index_VS2008Express)
			{
				UnregisterADXPpFormsManager(Consts.ObroVikVB2008ExpressKey);
				UnregisterADXPpFormsManager(Consts.ObroVikVCS2008ExpressKey);
			}
			if(index == Consts.index_VB2005Express)
			{
				UnregisterADXPpFormsManager(Consts.ObroVikVB2005ExpressKey);
			}
			if(index == Consts.index_VCS2005Express)
			{
				UnregisterADXPpFormsManager(Consts.ObroVikVCS2005ExpressKey);
			}
			if(index == Consts.index_VB2008Express)
			{
				UnregisterADXPpFormsManager(Consts.ObroVikVB2008ExpressKey);
			}
			if(index == Consts.index_VCS2008Express)
			{
				UnregisterADXPpFormsManager(Consts.ObroVikVCS2008ExpressKey);
			}
		}
		/// <summary>
		/// Removes the Outlook plugin key from under the latest "ObroVik.MSO.2005," subkey of
		/// ObroVikKey. The chained OpenSubKey calls are not guarded, so a missing SWKey, company
		/// or InsProdKey key throws to the caller.
		/// </summary>
		internal static void DeleteADXMSO_Command()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(AddADXMSO_LastInstalledVersionFull(), true);
			if(key != null) 
			{
				// The plugin key is probed first because DeleteSubKeyTree throws when the named
				// subkey does not exist.
				if(key.OpenSubKey(Consts.ADXXNETOLVersionFull) != null) 
				{
					// DeleteSubKeyTree also removes the Commands children in the same call, which
					// DeleteSubKey would refuse to do.
					key.DeleteSubKeyTree(Consts.ADXXNETOLVersionFull);
				}

				key.Close();
			}
		}
		#endregion

		#region AddADXXXLFormsManagerMSO_Command
		/// <summary>
		/// Writes Commands\&lt;commandNewADXOLFormsManager&gt; with the Outlook forms manager type
		/// name. It goes under the plugin key inside the latest "ObroVik.MSO.2005," subkey of
		/// ObroVikKey. Existing keys are reopened, so repeated calls leave a single entry.
		/// </summary>
		internal static void AddADXOlFormsManagerMSO_Command()
		{
			// Uses the same unguarded chain as DeleteADXMSO_Command, so a missing SWKey, company
			// or InsProdKey key throws out of this method instead of being skipped.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(AddADXMSO_LastInstalledVersionFull(), true);
			if(key != null) 
			{
				RegistryKey AddinKey = key.CreateSubKey(Consts.ADXXNETOLVersionFull);
				if(AddinKey != null) 
				{
					RegistryKey CommandKey = AddinKey.CreateSubKey("Commands");
					if(CommandKey != null) 
					{
						RegistryKey SubCommandKey = CommandKey.CreateSubKey(Consts.commandNewADXOLFormsManager);

						if (SubCommandKey != null) 
						{
							// Setting the value named "" writes the key's default value.
							SubCommandKey.SetValue("", "ObroVik.OL.ADXOlFormsManager");
							SubCommandKey.Close();
						}
						CommandKey.Close();
					}
					AddinKey.Close();
				}
				key.Close();
			}
		}
		/// <summary>
		/// Mirrors AddADXOlFormsManagerMSO_Command, but writes under ADXXNETXLVersionFull with
		/// commandNewADXXLFormsManager and its own type name. Repeated calls reopen the existing
		/// keys and overwrite the default value.
		/// </summary>
		internal static void AddADXXlFormsManagerMSO_Command()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(AddADXMSO_LastInstalledVersionFull(), true);
			if(key != null) 
			{
				RegistryKey AddinKey = key.CreateSubKey(Consts.ADXXNETXLVersionFull);
				if(AddinKey != null) 
				{
					RegistryKey CommandKey = AddinKey.CreateSubKey("Commands");
					if(CommandKey != null) 
					{
						RegistryKey SubCommandKey = CommandKey.CreateSubKey(Consts.commandNewADXXLFormsManager);

						if (SubCommandKey != null) 
						{
							SubCommandKey.SetValue("", "ObroVik.XL.ADXExcelTaskPanesManager");
							SubCommandKey.Close();
						}
						CommandKey.Close();
					}
					AddinKey.Close();
				}
				key.Close();
			}
		}
		/// <summary>
		/// Mirrors AddADXOlFormsManagerMSO_Command under ADXXNETWDVersionFull with
		/// commandNewADXWDFormsManager and its own type name.
		/// </summary>
		internal static void AddADXWdFormsManagerMSO_Command()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(AddADXMSO_LastInstalledVersionFull(), true);
			if(key != null) 
			{
				RegistryKey AddinKey = key.CreateSubKey(Consts.ADXXNETWDVersionFull);
				if(AddinKey != null) 
				{
					RegistryKey CommandKey = AddinKey.CreateSubKey("Commands");
					if(CommandKey != null) 
					{
						RegistryKey SubCommandKey = CommandKey.CreateSubKey(Consts.commandNewADXWDFormsManager);

						if (SubCommandKey != null) 
						{
							SubCommandKey.SetValue("", "ObroVik.WD.ADXWordTaskPanesManager");
							SubCommandKey.Close();
						}
						CommandKey.Close();
					}
					AddinKey.Close();
				}
				key.Close();
			}
		}

		/// <summary>
		/// Mirrors AddADXOlFormsManagerMSO_Command under ADXXNETPPVersionFull with
		/// commandNewADXPPFormsManager and its own type name.
		/// </summary>
		internal static void AddADXPpFormsManagerMSO_Command()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(AddADXMSO_LastInstalledVersionFull(), true);
			if(key != null) 
			{
				RegistryKey AddinKey = key.CreateSubKey(Consts.ADXXNETPPVersionFull);
				if(AddinKey != null) 
				{
					RegistryKey CommandKey = AddinKey.CreateSubKey("Commands");
					if(CommandKey != null) 
					{
						RegistryKey SubCommandKey = CommandKey.CreateSubKey(Consts.commandNewADXPPFormsManager);

						if (SubCommandKey != null) 
						{
							SubCommandKey.SetValue("", "ObroVik.PP.ADXPowerPointTaskPanesManager");
							SubCommandKey.Close();
						}
						CommandKey.Close();
					}
					AddinKey.Close();
				}
				key.Close();
			}
		}
		#endregion

		#region Register
		/// <summary>
		/// Creates or reopens ProductKey\PluginsKey\ADXXOLProductName under HKLM
		/// SWKey\CompanyName\InsProdKey. It stores the version-full name, product version and
		/// install directory there, then a CommandsKey subkey holding one command entry. SWKey,
		/// CompanyName and InsProdKey are opened, not created, so they must already exist. Any
		/// failure along the chain is caught and nothing is written. A second call overwrites the
		/// same values.
		/// </summary>
		internal static void RegisterADXOlFormsManager(string ProductKey, string InstallDir)
		{
			RegistryKey PluginsKey = null;
			try
			{
				PluginsKey = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).
					OpenSubKey(Consts.InsProdKey, true).CreateSubKey(ProductKey).CreateSubKey(Consts.PluginsKey).CreateSubKey(Consts.ADXXOLProductName);
			}
			catch
			{
				PluginsKey = null;
			}

			if(PluginsKey != null) 
			{
				// The default value names the plugin by its version-full string; Version and
				// InstallDir are stored as named values beside it.
				PluginsKey.SetValue("", Consts.ADXXNETOLVersionFull);
				PluginsKey.SetValue(Consts.VersionValue, Consts.ProductVersionAndPackage);
				PluginsKey.SetValue(Consts.InstallDirValue, InstallDir);

				RegistryKey CommandsKey = PluginsKey.CreateSubKey(Consts.CommandsKey);
				if(CommandsKey != null) 
				{
					CommandsKey.SetValue("", Consts.ADXXNETOLVersionFull);
					
					// CreateSubKey returns the existing key when present, so repeated registration
					// does not duplicate the command.
					RegistryKey ADXNewOlForm = CommandsKey.CreateSubKey(Consts.commandNewADXOLFormsManager);
					if(ADXNewOlForm != null) 
					{
						ADXNewOlForm.SetValue("", Consts.ADXOlFormsManagerType);
						ADXNewOlForm.Close();
					}

					CommandsKey.Close();
				}
				PluginsKey.Close();
			}
		}
		/// <summary>
		/// Same steps as RegisterADXOlFormsManager, with the XL product name, version-full string,
		/// command name and manager type from Consts.
		/// </summary>
		internal static void RegisterADXXlFormsManager(string ProductKey, string InstallDir)
		{
			RegistryKey PluginsKey = null;
			try
			{
				PluginsKey = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).
					OpenSubKey(Consts.InsProdKey, true).CreateSubKey(ProductKey).CreateSubKey(Consts.PluginsKey).CreateSubKey(Consts.ADXXXLProductName);
			}
			catch
			{
				PluginsKey = null;
			}

			if(PluginsKey != null) 
			{
				PluginsKey.SetValue("", Consts.ADXXNETXLVersionFull);
				PluginsKey.SetValue(Consts.VersionValue, Consts.ProductVersionAndPackage);
				PluginsKey.SetValue(Consts.InstallDirValue, InstallDir);

				RegistryKey CommandsKey = PluginsKey.CreateSubKey(Consts.CommandsKey);
				if(CommandsKey != null) 
				{
					CommandsKey.SetValue("", Consts.ADXXNETXLVersionFull);
					
					RegistryKey ADXNewOlForm = CommandsKey.CreateSubKey(Consts.commandNewADXXLFormsManager);
					if(ADXNewOlForm != null) 
					{
						ADXNewOlForm.SetValue("", Consts.ADXXlFormsManagerType);
						ADXNewOlForm.Close();
					}

					CommandsKey.Close();
				}
				PluginsKey.Close();
			}
		}
		/// <summary>
		/// Same steps as RegisterADXOlFormsManager, with the WD product name, version-full string,
		/// command name and manager type from Consts.
		/// </summary>
		internal static void RegisterADXWdFormsManager(string ProductKey, string InstallDir)
		{
			RegistryKey PluginsKey = null;
			try
			{
				PluginsKey = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).
					OpenSubKey(Consts.InsProdKey, true).CreateSubKey(ProductKey).CreateSubKey(Consts.PluginsKey).CreateSubKey(Consts.ADXXWDProductName);
			}
			catch
			{
				PluginsKey = null;
			}

			if(PluginsKey != null) 
			{
				PluginsKey.SetValue("", Consts.ADXXNETWDVersionFull);
				PluginsKey.SetValue(Consts.VersionValue, Consts.ProductVersionAndPackage);
				PluginsKey.SetValue(Consts.InstallDirValue, InstallDir);

				RegistryKey CommandsKey = PluginsKey.CreateSubKey(Consts.CommandsKey);
				if(CommandsKey != null) 
				{
					CommandsKey.SetValue("", Consts.ADXXNETWDVersionFull);
					
					RegistryKey ADXNewOlForm = CommandsKey.CreateSubKey(Consts.commandNewADXWDFormsManager);
					if(ADXNewOlForm != null) 
					{
						ADXNewOlForm.SetValue("", Consts.ADXWdFormsManagerType);
						ADXNewOlForm.Close();
					}

					CommandsKey.Close();
				}
				PluginsKey.Close();
			}
		}
		/// <summary>
		/// Same steps as RegisterADXOlFormsManager, with the PP product name, version-full string,
		/// command name and manager type from Consts.
		/// </summary>
		internal static void RegisterADXPpFormsManager(string ProductKey, string InstallDir)
		{
			RegistryKey PluginsKey = null;
			try
			{
				PluginsKey = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).OpenSubKey(Consts.CompanyName, true).
					OpenSubKey(Consts.InsProdKey, true).CreateSubKey(ProductKey).CreateSubKey(Consts.PluginsKey).CreateSubKey(Consts.ADXXPPProductName);
			}
			catch
			{
				PluginsKey = null;
			}

			if(PluginsKey != null) 
			{
				PluginsKey.SetValue("", Consts.ADXXNETPPVersionFull);
				PluginsKey.SetValue(Consts.VersionValue, Consts.ProductVersionAndPackage);
				PluginsKey.SetValue(Consts.InstallDirValue, InstallDir);

				RegistryKey CommandsKey = PluginsKey.CreateSubKey(Consts.CommandsKey);
				if(CommandsKey != null) 
				{
					CommandsKey.SetValue("", Consts.ADXXNETPPVersionFull);
					
					RegistryKey ADXNewOlForm = CommandsKey.CreateSubKey(Consts.commandNewADXPPFormsManager);
					if(ADXNewOlForm != null) 
					{
						ADXNewOlForm.SetValue("", Consts.ADXPpFormsManagerType);
						ADXNewOlForm.Close();
					}

					CommandsKey.Close();
				}
				PluginsKey.Close();
			}
		}
		#endregion

		#region CleanRegistry

		/// <summary>
		/// Deletes SubKey from Key only when it exists and has no subkeys of its own; any values it
		/// holds do not stop the delete. This lets callers prune a chain of parents without
		/// removing anything still in use. A null Key does nothing, and Key must be writable or the
		/// delete throws.
		/// </summary>
		internal static void CleanSubKey(RegistryKey Key, string SubKey)
		{
			if(Key != null) 
			{
				if(Key.OpenSubKey(SubKey) != null) 
				{
					// The child count is checked because DeleteSubKey throws for a key that still
					// has subkeys.
					if(Key.OpenSubKey(SubKey).SubKeyCount == 0)
					{
						Key.DeleteSubKey(SubKey);
					}
				}
			}
		}

		/// <summary>
		/// Prunes empty keys from the bottom up: PluginsKey under ProductKey, then ProductKey,
		/// InsProdKey and finally CompanyName. Each level can only be empty once the level below it
		/// is gone, so the order must stay as it is. Example: after the last plugin is
		/// unregistered, PluginsKey is empty and goes, which leaves ProductKey empty, and so on
		/// upward. If another product key remains, InsProdKey and CompanyName are kept.
		/// </summary>
		internal static void CleanCompanyKey(string ProductKey)
		{
			RegistryKey key = null;
			key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true);
			if(key != null) 
			{
				RegistryKey companyKey = key.OpenSubKey(Consts.CompanyName, true);
				if(companyKey != null) 
				{
					RegistryKey instProdKey = companyKey.OpenSubKey(Consts.InsProdKey, true);
					if(instProdKey != null) 
					{
						RegistryKey instKey = instProdKey.OpenSubKey(ProductKey, true);
						if(instKey != null) 
						{
							CleanSubKey(instKey, Consts.PluginsKey);
							instKey.Close();
						}

						// This runs even when ProductKey could not be opened; CleanSubKey then
						// finds no subkey and does nothing.
						CleanSubKey(instProdKey, ProductKey);
						instProdKey.Close();
					}
					CleanSubKey(companyKey, Consts.InsProdKey);			
					companyKey.Close();
				}
				CleanSubKey(key, Consts.CompanyName);
				key.Close();
			}
			
		}

		#endregion

		#region Delete activation registry path

		/// <summary>
		/// Clears activation data under HKCU for the "Pelnonia" key by removing the
		/// ADX2_OL_NET_FULL and ADX2_OL_NET subkeys. DeleteSubKey is not recursive, so a subkey
		/// that has children throws to the caller.
		/// </summary>
		internal static void DeleteActivationOldVersion()
		{
			RegistryKey key = null;
			key = Registry.CurrentUser.OpenSubKey(Consts.SWKey, true);
			
			if(key != null) 
			{
				RegistryKey companyKey = key.OpenSubKey("Pelnonia", true);
				if(companyKey != null) 
				{
					// Each name is probed first because DeleteSubKey throws when the subkey is
					// missing.
					if(companyKey.OpenSubKey("ADX2_OL_NET_FULL") != null) 
					{
						companyKey.DeleteSubKey("ADX2_OL_NET_FULL");
					}

					if(companyKey.OpenSubKey("ADX2_OL_NET") != null) 
					{
						companyKey.DeleteSubKey("ADX2_OL_NET");
					}
					
					companyKey.Close();
				}
			}
			// Afterwards the CompanyName key under the HKCU software key is pruned if it has no
			// subkeys left.
			CleanSubKey(key, Consts.CompanyName);
			key.Close();
		}

		/// <summary>
		/// Removes the ProductNameForActivation subkey under HKCU SWKey\CompanyName, then prunes
		/// CompanyName if it has no subkeys left. DeleteSubKey is not recursive, so a product key
		/// that has children throws to the caller.
		/// </summary>
		internal static void DeleteActivation()
		{
			RegistryKey key = null;
			key = Registry.CurrentUser.OpenSubKey(Consts.SWKey, true);
			
			if(key != null) 
			{
				RegistryKey companyKey = key.OpenSubKey(Consts.CompanyName, true);
				if(companyKey != null) 
				{
					if(companyKey.OpenSubKey(Consts.ProductNameForActivation) != null) 
					{
						companyKey.DeleteSubKey(Consts.ProductNameForActivation);
					}
					companyKey.Close();
				}
			}
			CleanSubKey(key, Consts.CompanyName);
			key.Close();
		}
		#endregion

		#region Unregister
		/// <summary>
		/// Removes the ADXXOLProductName plugin tree from ProductKey's PluginsKey, drops PluginsKey
		/// when no other plugins remain, and then calls CleanCompanyKey to prune emptied parents.
		/// CleanCompanyKey runs even when the product key could not be opened, because it checks
		/// every level itself.
		/// </summary>
		internal static void UnregisterADXOlFormsManager(string ProductKey)
		{
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).
					OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(ProductKey, true);
			}
			catch
			{
				key = null;
			}

			if(key != null) 
			{
				RegistryKey PluginsKey = key.OpenSubKey(Consts.PluginsKey, true);
					
				if(PluginsKey != null) 
				{
					if(PluginsKey.OpenSubKey(Consts.ADXXOLProductName) != null)
					{
						PluginsKey.DeleteSubKeyTree(Consts.ADXXOLProductName);
					}
					// Names are read after the delete, so the plugin just removed is not counted,
					// and PluginsKey is closed before its parent deletes it.
					string[] subKeys = PluginsKey.GetSubKeyNames();
					PluginsKey.Close();
					if(subKeys.Length == 0)
					{
						// Only other plugin subkeys keep PluginsKey alive; values stored on it do
						// not.
						key.DeleteSubKeyTree(Consts.PluginsKey);
					}
				}
				key.Close();
			}
			CleanCompanyKey(ProductKey);
		}
		/// <summary>
		/// Same steps as UnregisterADXOlFormsManager for the ADXXXLProductName plugin.
		/// </summary>
		internal static void UnregisterADXXlFormsManager(string ProductKey)
		{
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).
					OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(ProductKey, true);
			}
			catch
			{
				key = null;
			}

			if(key != null) 
			{
				RegistryKey PluginsKey = key.OpenSubKey(Consts.PluginsKey, true);
					
				if(PluginsKey != null) 
				{
					if(PluginsKey.OpenSubKey(Consts.ADXXXLProductName) != null)
					{
						PluginsKey.DeleteSubKeyTree(Consts.ADXXXLProductName);
					}
					string[] subKeys = PluginsKey.GetSubKeyNames();
					PluginsKey.Close();
					if(subKeys.Length == 0)
					{
						key.DeleteSubKeyTree(Consts.PluginsKey);
					}
				}
				key.Close();
			}
			CleanCompanyKey(ProductKey);
		}

		/// <summary>
		/// Same steps as UnregisterADXOlFormsManager for the ADXXWDProductName plugin.
		/// </summary>
		internal static void UnregisterADXWdFormsManager(string ProductKey)
		{
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).
					OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(ProductKey, true);
			}
			catch
			{
				key = null;
			}

			if(key != null) 
			{
				RegistryKey PluginsKey = key.OpenSubKey(Consts.PluginsKey, true);
					
				if(PluginsKey != null) 
				{
					if(PluginsKey.OpenSubKey(Consts.ADXXWDProductName) != null)
					{
						PluginsKey.DeleteSubKeyTree(Consts.ADXXWDProductName);
					}
					string[] subKeys = PluginsKey.GetSubKeyNames();
					PluginsKey.Close();
					if(subKeys.Length == 0)
					{
						key.DeleteSubKeyTree(Consts.PluginsKey);
					}
				}
				key.Close();
			}
			CleanCompanyKey(ProductKey);
		}

		/// <summary>
		/// Same steps as UnregisterADXOlFormsManager for the ADXXPPProductName plugin.
		/// </summary>
		internal static void UnregisterADXPpFormsManager(string ProductKey)
		{
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).
					OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(ProductKey, true);
			}
			catch
			{
				key = null;
			}

			if(key != null) 
			{
				RegistryKey PluginsKey = key.OpenSubKey(Consts.PluginsKey, true);
					
				if(PluginsKey != null) 
				{
					if(PluginsKey.OpenSubKey(Consts.ADXXPPProductName) != null)
					{
						PluginsKey.DeleteSubKeyTree(Consts.ADXXPPProductName);
					}
					string[] subKeys = PluginsKey.GetSubKeyNames();
					PluginsKey.Close();
					if(subKeys.Length == 0)
					{
						key.DeleteSubKeyTree(Consts.PluginsKey);
					}
				}
				key.Close();
			}
			CleanCompanyKey(ProductKey);
		}
		#endregion
		#region Extract version
		internal static void ExtractVersion(string FullName, out int MajorVersion, out int MinorVersion, out int Revision, out int BuildNumber)
		{
			MajorVersion = 0;
			MinorVersion = 0;
			Revision = 0;
			BuildNumber = 0;

			try
			{
				string PublicKeyPrefix = ",";
				// The limit of 4 keeps everything after the third comma in one piece; only
				// subStr[1] is used.
				string[] subStr = FullName.Split(PublicKeyPrefix.ToCharArray(), 4);
				string verFull = subStr[1];
				// If the field has no '=', IndexOf gives -1 and the whole field is kept.
				verFull = verFull.Substring(verFull.IndexOf("=")+1, verFull.Length-verFull.IndexOf("=")-1);

				PublicKeyPrefix = ".";
				// With a limit of 4, a fifth part stays joined to the fourth, so "2.1.5.7.1"
				// yields "7.1" and the conversion fails.
				string[] subVer = verFull.Split(PublicKeyPrefix.ToCharArray(), 4);
				MajorVersion = Convert.ToInt32(subVer[0]);
				MinorVersion = Convert.ToInt32(subVer[1]);
				Revision = Convert.ToInt32(subVer[2]);
				BuildNumber = Convert.ToInt32(subVer[3]);
			}
			catch
			{
				MajorVersion = -1;
				MinorVersion = -1;
				Revision = -1;
				BuildNumber = -1;
			}
		}
		internal static void ParseVersion(string version, out int MajorVersion, out int MinorVersion, out int Revision, out int BuildNumber)
		{
			MajorVersion = 0;
			MinorVersion = 0;
			Revision = 0;
			BuildNumber = 0;

			try
			{
				string PublicKeyPrefix = ".";
				string[] subStr = version.Split(PublicKeyPrefix.ToCharArray(), 4);
				MajorVersion = Convert.ToInt32(subStr[0]);
				MinorVersion = Convert.ToInt32(subStr[1]);
				Revision = Convert.ToInt32(subStr[2]);
				BuildNumber = Convert.ToInt32(subStr[3]);
			}
			catch
			{
				MajorVersion = -1;
				MinorVersion = -1;
				Revision = -1;
				BuildNumber = -1;
			}
		}
		
		/// <summary>
		/// Same scan as ADX_LastInstalledVersionFull, but fixed to ObroVikKey and the
		/// "ObroVik.MSO.2005," prefix. The Add*MSO_Command and DeleteADXMSO_Command methods use
		/// its result as the name of the subkey to open.
		/// </summary>
		internal static string AddADXMSO_LastInstalledVersionFull()
		{
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).
					OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(Consts.ObroVikKey, true);
			}
			catch
			{
				key = null;
			}

			if(key != null) 
			{
				int _MajorVersion_	= 0;
				int _MinorVersion_	= 0;
				int _Revision_		= 0;

				int prodMajorVersion = 0;
				int prodMinorVersion = 0;
				int prodRevision	 = 0;
				int prodBuildNumber  = 0;
				
				string ChekVersionFull = string.Empty;
				// The names are copied into an array, so the key can be closed before the loop.
				string[] subKeys = key.GetSubKeyNames();
				key.Close();
				for(int Index= 0; Index < subKeys.Length; Index++)
				{
					if(subKeys[Index].IndexOf("ObroVik.MSO.2005,", StringComparison.OrdinalIgnoreCase) > -1)
					{
						ExtractVersion(subKeys[Index], out prodMajorVersion, out prodMinorVersion, out prodRevision, out prodBuildNumber);
						if(prodMajorVersion > _MajorVersion_ || (prodMajorVersion == _MajorVersion_ && 
							(prodMinorVersion > _MinorVersion_ || (prodMinorVersion == _MinorVersion_ && prodRevision >= _Revision_) )))
						{
							_MajorVersion_ = prodMajorVersion;
							_MinorVersion_ = prodMinorVersion;
							_Revision_	= prodRevision;
							ChekVersionFull = subKeys[Index];
						}
					}
				}
				return ChekVersionFull;
			}
			else return string.Empty;
		}

		/// <summary>
		/// Returns the subkey name under ProductKey that contains AssemblyPrefix (case-insensitive,
		/// anywhere in the name) and has the highest major.minor.revision. It returns an empty
		/// string when the key can't be opened or no name qualifies. BuildNumber is parsed but not
		/// compared, and ties go to the later name in GetSubKeyNames order because the test uses
		/// &gt;=. Example: names at 2.1.3 and 2.2.0 give the 2.2.0 name.
		/// </summary>
		internal static string ADX_LastInstalledVersionFull(string ProductKey, string AssemblyPrefix)
		{
			RegistryKey key = null;
			try
			{
				key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).
					OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(ProductKey, true);
			}
			catch
			{
				key = null;
			}

			if(key != null) 
			{
				// The running best starts at 0.0.0, so a name whose version fails to parse into -1
				// parts is never chosen, while a name at exactly 0.0.0 is.
				int _MajorVersion_	= 0;
				int _MinorVersion_	= 0;
				int _Revision_		= 0;

				int prodMajorVersion = 0;
				int prodMinorVersion = 0;
				int prodRevision	 = 0;
				int prodBuildNumber  = 0;
				
				string ChekVersionFull = string.Empty;
				string[] subKeys = key.GetSubKeyNames();
				key.Close();
				for(int Index= 0; Index < subKeys.Length; Index++)
				{
					// The prefixes passed in end with a comma, so "ObroVik.MSO," does not match
					// "ObroVik.MSO.2005, ...". The 2003 and 2005 names stay apart.
					if(subKeys[Index].IndexOf(AssemblyPrefix, StringComparison.OrdinalIgnoreCase) > -1)
					{
						ExtractVersion(subKeys[Index], out prodMajorVersion, out prodMinorVersion, out prodRevision, out prodBuildNumber);
						if(prodMajorVersion > _MajorVersion_ || (prodMajorVersion == _MajorVersion_ && 
							(prodMinorVersion > _MinorVersion_ || (prodMinorVersion == _MinorVersion_ && prodRevision >= _Revision_) )))
						{
							_MajorVersion_ = prodMajorVersion;
							_MinorVersion_ = prodMinorVersion;
							_Revision_	= prodRevision;
							ChekVersionFull = subKeys[Index];
						}
					}
				}
				return ChekVersionFull;
			}
			else return string.Empty;
		}
		#endregion

		#region Installation help Methods

		#region Reg/UnReg Package
		/// <summary>
		/// Forwards to RegisrtyPackage2005, which chooses the Packages key from index.
		/// </summary>
		internal static void RegisrtyPackage(string index, string strguid, string file)
		{
			RegisrtyPackage2005(index, strguid, file);
		}

		/// <summary>
		/// Forwards name and dir to the two-argument overload, which writes under AssemblyFolders
		/// for every index alike.
		/// </summary>
		internal static void RegisrtyAssemblyFolder(string index, string name, string dir)
		{
			RegisrtyAssemblyFolder(name, dir);
		}

		internal static void UnRegisrtyAssemblyFolder(string index, string name, string dir)
		{
			UnRegisrtyAssemblyFolder(name, dir);
		}
		#endregion

		#region RegisterADXUtils
		/// <summary>
		/// Registers three COM classes and their type library under HKEY_CLASSES_ROOT, all served
		/// from binPath. Each class gets a ProgID key pointing to its CLSID and a CLSID key with
		/// InprocServer32, ProgID, TypeLib and Version. The library gets a TypeLib entry at version
		/// 1.0 with win32 path, FLAGS and HELPDIR. Each block is written only when its key is
		/// absent, so existing entries, including ones with an older binPath, stay unchanged. Any
		/// exception ends the remaining blocks through the outer empty catch.
		/// </summary>
		public static void RegisterADXUtils(string binPath, ObroVik.OL.UtilsParams typeLib)
		{
			try
			{
				//-------ADXVBTools-------
				bool bAdd = true;
				// bAdd stays true only when the ProgID key is absent; the read-only handle is
				// disposed before anything is created.
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey(typeLib.UtilsDTTools_FULLNAME, false))
				{
					if(null != pKey)
					{
						bAdd = false;
					}
				}

				if(bAdd)
				{
					using (RegistryKey pKey = 
							   Registry.ClassesRoot.CreateSubKey(typeLib.UtilsDTTools_FULLNAME))
					{
						if(null != pKey)
						{
							// This ProgID default uses the fixed text "DTTools Object", while the
							// other two ProgIDs build theirs from their NAME fields.
							pKey.SetValue("", "DTTools Object");
							using (RegistryKey pKey1 = pKey.CreateSubKey("CLSID"))
							{
								if(null != pKey1)
								{
									pKey1.SetValue("", typeLib.UtilsDTTools_CLSID);
								}
							}
						}
					}
				}
				//-------ADXTemplateGenerator-------
				bAdd = true;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey(typeLib.UtilsTemplateGenerator_FULLNAME, false))
				{
					if(null != pKey)
					{
						bAdd = false;
					}
				}

				if(bAdd)
				{
					using (RegistryKey pKey = 
							   Registry.ClassesRoot.CreateSubKey(typeLib.UtilsTemplateGenerator_FULLNAME))
					{
						if(null != pKey)
						{
							pKey.SetValue("", typeLib.UtilsTemplateGenerator_NAME + " Object");
							using (RegistryKey pKey1 = pKey.CreateSubKey("CLSID"))
							{
								if(null != pKey1)
								{
									pKey1.SetValue("", typeLib.UtilsTemplateGenerator_CLSID);
								}
							}
						}
					}
				}
				//-------ADXWizardGenerator-------
				bAdd = true;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey(typeLib.UtilsWizardGenerator_FULLNAME, false))
				{
					if(null != pKey)
					{
						bAdd = false;
					}
				}

				if(bAdd)
				{
					using (RegistryKey pKey = 
							   Registry.ClassesRoot.CreateSubKey(typeLib.UtilsWizardGenerator_FULLNAME))
					{
						if(null != pKey)
						{
							pKey.SetValue("", typeLib.UtilsWizardGenerator_NAME + " Object");
							using (RegistryKey pKey1 = pKey.CreateSubKey("CLSID"))
							{
								if(null != pKey1)
								{
									pKey1.SetValue("", typeLib.UtilsWizardGenerator_CLSID);
								}
							}
						}
					}
				}

				//-------CLSID-------
				//-------ADXVBTools-------
				bAdd = true;
				// The existence test opens CLSID\<id> directly, while creation goes through a
				// writable handle on CLSID, since a handle opened without true is read-only.
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey("CLSID\\" + typeLib.UtilsDTTools_CLSID, false))
				{
					if(null != pKey)
					{
						bAdd = false;
					}
				}

				if(bAdd)
				{
					
					using (RegistryKey pKey = 
							   Registry.ClassesRoot.OpenSubKey("CLSID", true))
					{
						if(null != pKey)
						{
							using (RegistryKey pKeyCLSID = pKey.CreateSubKey(typeLib.UtilsDTTools_CLSID))
							{
								if(null != pKeyCLSID)
								{
									pKeyCLSID.SetValue("", typeLib.UtilsDTTools_NAME + " Object");
									using (RegistryKey pKey1 = pKeyCLSID.CreateSubKey("InprocServer32"))
									{
										if(null != pKey1)
										{
											pKey1.SetValue("", binPath);
											// Apartment is the threading model written for all
											// three classes.
											pKey1.SetValue("ThreadingModel", "Apartment");
										}
									}
									using (RegistryKey pKey2 = pKeyCLSID.CreateSubKey("ProgID"))
									{
										if(null != pKey2)
										{
											pKey2.SetValue("", typeLib.UtilsDTTools_FULLNAME);
										}
									}
									using (RegistryKey pKey3 = pKeyCLSID.CreateSubKey("TypeLib"))
									{
										if(null != pKey3)
										{
											// TypeLib links each class to the library entry
											// written later under the same TypeLibrary_ID.
											pKey3.SetValue("", typeLib.TypeLibrary_ID);
										}
									}
									using (RegistryKey pKey4 = pKeyCLSID.CreateSubKey("Version"))
									{
										if(null != pKey4)
										{
											pKey4.SetValue("", "1.0");
										}
									}
								}
							}
						}
					}
				}
				//-------ADXWizardGenerator-------
				bAdd = true;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey("CLSID\\" + typeLib.UtilsWizardGenerator_CLSID, false))
				{
					if(null != pKey)
					{
						bAdd = false;
					}
				}

				if(bAdd)
				{
					using (RegistryKey pKey = 
							   Registry.ClassesRoot.OpenSubKey("CLSID", true))
					{
						if(null != pKey)
						{
							using (RegistryKey pKeyCLSID = pKey.CreateSubKey(typeLib.UtilsWizardGenerator_CLSID))
							{
								if(null != pKeyCLSID)
								{
									pKeyCLSID.SetValue("", typeLib.UtilsWizardGenerator_NAME + " Object");
									using (RegistryKey pKey1 = pKeyCLSID.CreateSubKey("InprocServer32"))
									{
										if(null != pKey1)
										{
											pKey1.SetValue("", binPath);
											pKey1.SetValue("ThreadingModel", "Apartment");
										}
									}
									using (RegistryKey pKey2 = pKeyCLSID.CreateSubKey("ProgID"))
									{
										if(null != pKey2)
										{
											pKey2.SetValue("", typeLib.UtilsWizardGenerator_FULLNAME);
										}
									}
									using (RegistryKey pKey3 = pKeyCLSID.CreateSubKey("TypeLib"))
									{
										if(null != pKey3)
										{
											pKey3.SetValue("", typeLib.TypeLibrary_ID);
										}
									}
									using (RegistryKey pKey4 = pKeyCLSID.CreateSubKey("Version"))
									{
										if(null != pKey4)
										{
											pKey4.SetValue("", "1.0");
										}
									}
								}
							}
						}
					}
				}
				//-------ADXTemplateGenerator-------
				bAdd = true;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey("CLSID\\" + typeLib.UtilsTemplateGenerator_CLSID, false))
				{
					if(null != pKey)
					{
						bAdd = false;
					}
				}

				if(bAdd)
				{
					using (RegistryKey pKey = 
							   Registry.ClassesRoot.OpenSubKey("CLSID", true))
					{
						if(null != pKey)
						{
							using (RegistryKey pKeyCLSID = pKey.CreateSubKey(typeLib.UtilsTemplateGenerator_CLSID))
							{
								if(null != pKeyCLSID)
								{
									pKeyCLSID.SetValue("", typeLib.UtilsTemplateGenerator_NAME + " Object");
									using (RegistryKey pKey1 = pKeyCLSID.CreateSubKey("InprocServer32"))
									{
										if(null != pKey1)
										{
											pKey1.SetValue("", binPath);
											pKey1.SetValue("ThreadingModel", "Apartment");
										}
									}
									using (RegistryKey pKey2 = pKeyCLSID.CreateSubKey("ProgID"))
									{
										if(null != pKey2)
										{
											pKey2.SetValue("", typeLib.UtilsTemplateGenerator_FULLNAME);
										}
									}
									using (RegistryKey pKey3 = pKeyCLSID.CreateSubKey("TypeLib"))
									{
										if(null != pKey3)
										{
											pKey3.SetValue("", typeLib.TypeLibrary_ID);
										}
									}
									using (RegistryKey pKey4 = pKeyCLSID.CreateSubKey("Version"))
									{
										if(null != pKey4)
										{
											pKey4.SetValue("", "1.0");
										}
									}
								}
							}
						}
					}
				}

				//-------TypeLib-------
				bAdd = true;
				// The library is checked and written after the classes; an existing TypeLib\<id>
				// key skips the whole block.
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey("TypeLib\\" + typeLib.TypeLibrary_ID, false))
				{
					if(null != pKey)
					{
						bAdd = false;
					}
				}

				if(bAdd)
				{
					using (RegistryKey pKey = 
							   Registry.ClassesRoot.OpenSubKey("TypeLib", true))
					{
						if(null != pKey)
						{
							using (RegistryKey pKeyTypeLib = pKey.CreateSubKey(typeLib.TypeLibrary_ID))
							{
								if(null != pKeyTypeLib)
								{
									using (RegistryKey pKeyVer = pKeyTypeLib.CreateSubKey("1.0"))
									{
										if(null != pKeyVer)
										{
											pKeyVer.SetValue("", typeLib.TypeLibrary_NAME + " Library");
											
											// Together with the version key this forms
											// TypeLib\<id>\1.0\0\win32, the standard layout where
											// 0 is the locale and win32 holds the library file
											// path.
											using (RegistryKey pKey1 = pKeyVer.CreateSubKey("0"))
											{
												if(null != pKey1)
												{
													using (RegistryKey pKey2 = pKey1.CreateSubKey("win32"))
													{
														if(null != pKey2)
														{
															pKey2.SetValue("", binPath);
														}
													}
												}
											}

											using (RegistryKey pKey3 = pKeyVer.CreateSubKey("FLAGS"))
											{
												if(null != pKey3)
												{
													pKey3.SetValue("", "0");
												}
											}

											using (RegistryKey pKey4 = pKeyVer.CreateSubKey("HELPDIR"))
											{
												if(null != pKey4)
												{
													// GetDirectoryName drops the file name and a
													// backslash is appended; for binPath dir\lib.dll the
													// value is dir\.
													pKey4.SetValue("", System.IO.Path.GetDirectoryName(binPath) + "\\");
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
		#endregion

		#region UnregisterADXUtils
		/// <summary>
		/// Removes what RegisterADXUtils writes: the three ProgID trees, the three CLSID trees and
		/// the TypeLib tree, each only when its key exists. Each deletion has its own empty catch,
		/// so one failure does not stop the rest. Whatever sits under those names is removed, since
		/// the contents are not checked.
		/// </summary>
		public static void UnregisterADXUtils(ObroVik.OL.UtilsParams typeLib)
		{
			try
			{
				//-------ADXVBTools-------
				bool bAdd = false;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey(typeLib.UtilsDTTools_FULLNAME, false))
				{
					if(null != pKey)
					{
						bAdd = true;
					}
				}

				if(bAdd)
				{
					try
					{
						Registry.ClassesRoot.DeleteSubKeyTree(typeLib.UtilsDTTools_FULLNAME);
					}
					catch 
					{
					}
				}
				//-------ADXTemplateGenerator-------
				bAdd = false;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey(typeLib.UtilsTemplateGenerator_FULLNAME, false))
				{
					if(null != pKey)
					{
						bAdd = true;
					}
				}

				if(bAdd)
				{
					try
					{
						Registry.ClassesRoot.DeleteSubKeyTree(typeLib.UtilsTemplateGenerator_FULLNAME);
					}
					catch 
					{
					}
				}
				//-------ADXWizardGenerator-------
				bAdd = false;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey(typeLib.UtilsWizardGenerator_FULLNAME, false))
				{
					if(null != pKey)
					{
						bAdd = true;
					}
				}

				if(bAdd)
				{
					try
					{
						Registry.ClassesRoot.DeleteSubKeyTree(typeLib.UtilsWizardGenerator_FULLNAME);
					}
					catch 
					{
					}
				}

				//-------CLSID-------
				//-------ADXVBTools-------
				bAdd = false;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey("CLSID\\" + typeLib.UtilsDTTools_CLSID, false))
				{
					if(null != pKey)
					{
						bAdd = true;
					}
				}

				if(bAdd)
				{
					try
					{
						using (RegistryKey pKey = 
								   Registry.ClassesRoot.OpenSubKey("CLSID", true))
						{
							if(null != pKey)
							{
								try
								{
									pKey.DeleteSubKeyTree(typeLib.UtilsDTTools_CLSID);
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
				//-------ADXWizardGenerator-------
				bAdd = false;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey("CLSID\\" + typeLib.UtilsWizardGenerator_CLSID, false))
				{
					if(null != pKey)
					{
						bAdd = true;
					}
				}

				if(bAdd)
				{
					try
					{
						using (RegistryKey pKey = 
								   Registry.ClassesRoot.OpenSubKey("CLSID", true))
						{
							if(null != pKey)
							{
								try
								{
									pKey.DeleteSubKeyTree(typeLib.UtilsWizardGenerator_CLSID);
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
				//-------ADXTemplateGenerator-------
				bAdd = false;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey("CLSID\\" + typeLib.UtilsTemplateGenerator_CLSID, false))
				{
					if(null != pKey)
					{
						bAdd = true;
					}
				}

				if(bAdd)
				{
					// delete ADXTemplateGenerator
					try
					{
						using (RegistryKey pKey = 
								   Registry.ClassesRoot.OpenSubKey("CLSID", true))
						{
							if(null != pKey)
							{
								try
								{
									pKey.DeleteSubKeyTree(typeLib.UtilsTemplateGenerator_CLSID);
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

				//-------TypeLib-------
				bAdd = false;
				using (RegistryKey pKey = 
						   Registry.ClassesRoot.OpenSubKey("TypeLib\\" + typeLib.TypeLibrary_ID, false))
				{
					if(null != pKey)
					{
						bAdd = true;
					}
				}

				if(bAdd)
				{
					try
					{
						using (RegistryKey pKey = 
								   Registry.ClassesRoot.OpenSubKey("TypeLib", true))
						{
							if(null != pKey)
							{
								try
								{
									pKey.DeleteSubKeyTree(typeLib.TypeLibrary_ID);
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
		#endregion

		#region Reg/UnReg Assembly / Package
		/// <summary>
		/// Adds an AssemblyFolders entry called name whose default value is dir, under HKLM
		/// SWKey\Microsoft\.NETFramework. Only the last key of the chain is opened writable,
		/// because only it is changed. An existing entry is left as it is, so a new dir is not
		/// written over an old one. Errors are caught and the key is closed.
		/// </summary>
		internal static void RegisrtyAssemblyFolder(string name, string dir)
		{
			RegistryKey key = null;
			try
			{
				try
				{
					key = Registry.LocalMachine.OpenSubKey(Consts.SWKey).
						OpenSubKey("Microsoft").
						OpenSubKey(".NETFramework").
						OpenSubKey("AssemblyFolders", true);
				}
				catch
				{
					key = null;
				}
						

				if(key != null) 
				{
					RegistryKey key1 = key.OpenSubKey(name);
					if(key1 == null)
					{
						key1 = key.CreateSubKey(name);
						if(key1 != null) 
						{
							key1.SetValue("", dir);	
							key1.Close();
						}
					}

					key.Close();
				}
			}
			catch 
			{
  				// Closes the writable handle if a later step threw after it was opened.
  				if(key != null) key.Close();
			}
		}

		/// <summary>
		/// Creates a name subkey holding dir under the Outlook plugin key of ObroVikKey, only when
		/// that subkey does not exist yet. Errors are swallowed.
		/// </summary>
		internal static void RegisrtyInstallDirADXXOlProduct(string name, string dir)
		{
			RegistryKey key = null;
			try
			{
				try
				{
					key = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey(Consts.CompanyName).
						OpenSubKey(Consts.InsProdKey).OpenSubKey(Consts.ObroVikKey).OpenSubKey(Consts.PluginsKey).
						OpenSubKey(Consts.ADXXOLProductName);

					// A null anywhere along either chain throws, and the inner catch turns that
					// into a null key, so nothing is written.
					key = Registry.LocalMachine.OpenSubKey(Consts.SWKey, true).
						OpenSubKey(Consts.CompanyName, true).OpenSubKey(Consts.InsProdKey, true).OpenSubKey(Consts.ObroVikKey, true).
						OpenSubKey(Consts.PluginsKey, true).OpenSubKey(Consts.ADXXOLProductName, true);
				}
				catch
				{
					key = null;
				}
						

				if(key != null) 
				{
					RegistryKey key1 = key.OpenSubKey(name);
					if(key1 == null)
					{
						key1 = key.CreateSubKey(name);
						if(key1 != null) 
						{
							key1.SetValue("", dir);	
							key1.Close();
						}
					}

					key.Close();
				}
			}
			catch 
			{
				if(key != null) key.Close();
			}
		}

		/// <summary>
		/// Deletes the name entry under AssemblyFolders if it is present. DeleteSubKey is not
		/// recursive, so an entry with children throws, and the outer catch absorbs that after
		/// closing the key.
		/// </summary>
		internal static void UnRegisrtyAssemblyFolder(string name, string dir)
		{
			RegistryKey key = null;
			try
			{
				try
				{
					key = Registry.LocalMachine.OpenSubKey(Consts.SWKey).
						OpenSubKey("Microsoft").
						OpenSubKey(".NETFramework").
						OpenSubKey("AssemblyFolders", true);
				}
				catch
				{
					key = null;
				}
						

				if(key != null) 
				{
					RegistryKey key1 = key.OpenSubKey(name);
					if(key1 != null)
					{
						key.DeleteSubKey(name);
						key1.Close();
					}
					key.Close();
				}
			}
			catch 
			{
				if(key != null) key.Close();
			}
		}

		/// <summary>
		/// Forwards to UnRegisrtyPackage2005, which chooses the same Packages key as registration.
		/// </summary>
		internal static void UnRegisrtyPackage(string index, string strguid, string file)
		{
			UnRegisrtyPackage2005(index, strguid, file);
		}

		/// <summary>
		/// Writes a Packages\&lt;strguid&gt; entry whose default value is a description and whose
		/// InprocServer32 value is file. The entry sits under HKLM
		/// Software\Microsoft\&lt;VisualStudio, VBExpress or VCSExpress&gt;\&lt;ver&gt;, where ver
		/// is "8.0" for the 2005 indexes and "9.0" for the 2008 ones. Example: index_VB2008Express
		/// gives ver 9.0 and the path Software\Microsoft\VBExpress\9.0\Packages. An existing entry
		/// is reopened and its values overwritten.
		/// </summary>
		internal static void RegisrtyPackage2005(string index, string strguid, string file)
		{
			string ver = string.Empty;
			if(index == Consts.index_2005) 
			{
				ver = "8.0";
			}
			if(index == Consts.index_2008) 
			{
				ver = "9.0";
			}
			if(index == Consts.index_VB2005Express) 
			{
				ver = "8.0";
			}
			if(index == Consts.index_VCS2005Express) 
			{
				ver = "8.0";
			}
			if(index == Consts.index_VB2008Express) 
			{
				ver = "9.0";
			}
			if(index == Consts.index_VCS2008Express) 
			{
				ver = "9.0";
			}

			RegistryKey key = null;
			try
			{
				// Case labels must be constants, so the index_* values used here are compile-time
				// constants in Consts. Any other index, including index_2003 and the combined
				// Express indexes, reaches default, which passes an exception to
				// ADXExceptionManager.DoError and leaves key null, so nothing is written.
				switch (index)
				{
					case Consts.index_2005:
						// Only Packages is opened writable; a missing key along the path throws
						// into the catch below.
						key = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").
							OpenSubKey("VisualStudio").OpenSubKey(ver).OpenSubKey("Packages", true);
						break;
					case Consts.index_2008:
						key = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").
							OpenSubKey("VisualStudio").OpenSubKey(ver).OpenSubKey("Packages", true);
						break;
					case Consts.index_VB2005Express:
					case Consts.index_VB2008Express:
						key = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").
							OpenSubKey("VBExpress").OpenSubKey(ver).OpenSubKey("Packages", true);
						break;
					case Consts.index_VCS2005Express:
					case Consts.index_VCS2008Express:
						key = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").
							OpenSubKey("VCSExpress").OpenSubKey(ver).OpenSubKey("Packages", true);
						break;
					default:
						ADXExceptionManager.DoError(new Exception("Version has not defined."), null, "RegisrtyPackage2005");
						break;
				}

				if(key != null) 
				{
					// The GUID key is reopened writable when present, so its values are
					// overwritten instead of duplicated.
					RegistryKey key1 = key.OpenSubKey(strguid, true);
					if(key1 == null)
					{
						key1 = key.CreateSubKey(strguid);
					}

					if(key1 != null) 
					{
						key1.SetValue("", "ADX Extensions .NET for Microsoft Outlook Resources Library.");	
						key1.SetValue("InprocServer32", file);	
						key1.Close();
					}
					key.Close();
				}
			}
			catch 
			{
				if(key != null) key.Close();
			}
		}
	
		/// <summary>
		/// Mirrors RegisrtyPackage2005 for removal, with the same version and product choice, and
		/// then deletes Packages\&lt;strguid&gt; if it is present. This path starts from
		/// Consts.SWKey instead of the literal "Software" used when writing, so both must name the
		/// same key for the two methods to match.
		/// </summary>
		internal static void UnRegisrtyPackage2005(string index, string strguid, string file)
		{
			string ver = string.Empty;
			if(index == Consts.index_2005) 
			{
				ver = "8.0";
			}
			if(index == Consts.index_2008) 
			{
				ver = "9.0";
			}
			if(index == Consts.index_VB2005Express) 
			{
				ver = "8.0";
			}
			if(index == Consts.index_VCS2005Express) 
			{
				ver = "8.0";
			}
			if(index == Consts.index_VB2008Express) 
			{
				ver = "9.0";
			}
			if(index == Consts.index_VCS2008Express) 
			{
				ver = "9.0";
			}

			RegistryKey key = null;
			try
			{
				switch (index)
				{
					case Consts.index_2005:
						key = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").
							OpenSubKey("VisualStudio").OpenSubKey(ver).OpenSubKey("Packages", true);
						break;
					case Consts.index_2008:
						key = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").
							OpenSubKey("VisualStudio").OpenSubKey(ver).OpenSubKey("Packages", true);
						break;
					case Consts.index_VB2005Express:
					case Consts.index_VB2008Express:
						key = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").
							OpenSubKey("VBExpress").OpenSubKey(ver).OpenSubKey("Packages", true);
						break;
					case Consts.index_VCS2005Express:
					case Consts.index_VCS2008Express:
						key = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").
							OpenSubKey("VCSExpress").OpenSubKey(ver).OpenSubKey("Packages", true);
						break;
					default:
						ADXExceptionManager.DoError(new Exception("Version has not defined."), null, "RegisrtyPackage2005");
						break;
				}

				if(key != null) 
				{
					if(key.OpenSubKey(strguid) != null)
					{
						// DeleteSubKey is not recursive, so a GUID key with children throws and
						// the catch below absorbs it.
						key.DeleteSubKey(strguid);
					}
					key.Close();
				}
			}
			catch 
			{
				if(key != null) key.Close();
			}
		}
		#endregion


		#endregion

	}
}
