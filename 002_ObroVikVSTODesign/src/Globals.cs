/*
 * Shared design-time helpers: case-insensitive comparison and casing pinned to one culture, a COM
 * release that swallows failures, and registry probes for an installed Office host application and
 * installed .NET Framework versions. IsHostAppInstalled relies on IndexOfApp to turn an enum value
 * into an index into Consts.adxOfficeProgIDs, so that array must follow the order in which
 * GetFields returns the enum's fields.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Security.Cryptography;
using System.Globalization;

namespace ObroVik.VSTO.Design
{
	internal class Globals
	{
		public const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		public const string VBProjectKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
		public const string VCProjectKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
		public const string JSharpProjectKind = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
		public const string ChromeProjectKind = "{656346D9-4656-40DA-A068-22D5425D4639}";

		/// <summary>
		/// Every string and char helper below uses this culture, so results do not change with the
		/// machine's locale settings.
		/// </summary>
		public static CultureInfo ADXCultureInfo = CultureInfo.InvariantCulture;

		public static MarshalByRefObject CurrentProxy = null;

		public static bool AddinInstallationCanceled = false;

		public Globals()
		{
		}

		/// <summary>
		/// Ignores case, so "controls" equals "Controls"; the command bar and popup designers use
		/// this to skip changes to their Controls member.
		/// </summary>
		public static bool CompareADXStrings(string str1, string str2)
		{
			if (string.Compare(str1, str2, true, ADXCultureInfo) == 0)
				return true;
			else
				return false;
		}

		public static int IndexOfADXString(string source, string str)
		{
			return ADXCultureInfo.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
		}

		public static string ToUpperADXString(string source)
		{
			return source.ToUpper(ADXCultureInfo);
		}

		public static char ToUpperADXChar(char ch)
		{
			return Char.ToUpper(ch, ADXCultureInfo);
		}

		public static string ToLowerADXString(string source)
		{
			return source.ToLower(ADXCultureInfo);
		}

		public static char ToLowerADXChar(char ch)
		{
			return Char.ToLower(ch, ADXCultureInfo);
		}

		public static void ReleaseComObject(object obj)
		{
			// Any exception, for example when obj is not a COM object, is discarded.
			try
			{
				Marshal.ReleaseComObject(obj);
			}
			catch {};
		}

		/// <summary>
		/// Position of the value's static field among the enum's public static fields; if ToString
		/// yields no field name, such as for an undefined value, GetField returns null and the
		/// result is -1.
		/// </summary>
		public static int IndexOfApp(ADXOfficeHostApp host)
		{
			FieldInfo[] fields = host.GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.GetField);
			return Array.IndexOf(fields, host.GetType().GetField(host.ToString(), BindingFlags.Public | BindingFlags.Static | BindingFlags.GetField));
		}

		public static bool IsHostAppInstalled(ADXOfficeHostApp host)
		{
			// The version-independent ProgID is tried first; the registry search runs only if it
			// is not registered.
			Type outlookType = Type.GetTypeFromProgID(Consts.adxOfficeProgIDs[IndexOfApp(host)], false);
			if (outlookType == null)
			{
				try
				{
					using (ADXRegistry hkw = ADXRegistry.CurrentUser.OpenKey(@"Software\Microsoft\Office", false))
					{
						if (hkw.CurrentKey != null)
						{
							// Keeps the highest numeric subkey name, e.g. "11.0", "12.0" and
							// "Common" give 12; names that fail to parse count as 0.
							double currVer = 0;
							double subKey = 0;
							string[] subKeyNames = hkw.CurrentKey.GetSubKeyNames();
							for (int i = 0; i < subKeyNames.Length; i++)
							{
								subKey = 0;
								try
								{
									subKey = Convert.ToDouble(subKeyNames[i], CultureInfo.InvariantCulture.NumberFormat);
								}
								catch 
								{
								}								
								if (subKey > currVer)
									currVer = subKey;
							}
							// A version of 12 appends ".12" to the ProgID; Replace turns a comma
							// decimal separator from the current culture into a dot.
							if (currVer != 0)
								outlookType = Type.GetTypeFromProgID(Consts.adxOfficeProgIDs[IndexOfApp(host)] + "." + currVer.ToString().Replace(",","."), false);
						}
					}
				}
				catch {}
			}
			return (outlookType != null);
		}

		public static ArrayList GetFrameworkVersions()
		{
			ArrayList ar = new ArrayList();
			try
			{
				using (ADXRegistry hklm = ADXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false))
				{
					if (hklm.CurrentKey != null)
					{
						string installRoot = (string) hklm.CurrentKey.GetValue("InstallRoot", String.Empty);
						if (installRoot != String.Empty)
						{
							// A folder counts only if it matches "v?.*" and holds
							// CONFIG\machine.config; any registry or IO failure returns what was
							// collected so far.
							string[] versions = Directory.GetDirectories(installRoot, "v?.*");
							for (int i = 0; i < versions.Length; i++)
							{
								if (File.Exists(Path.Combine(versions[i], @"CONFIG\machine.config")))
									ar.Add(Path.GetFileName(versions[i]));
							}
						}
					}
				}
			}
			catch {}
			return ar;
		}


	}
}
