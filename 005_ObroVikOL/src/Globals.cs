using System.Globalization;

namespace ObroVik.OL
{
	/// <summary>
	/// String helpers of the setup parts: names of keys, types and ProgIDs are compared
	/// ignoring case and independent of the user's locale, as Windows does.
	/// </summary>
	internal class Globals
	{
		internal static bool CompareOBDELIXStrings(string str1, string str2)
		{
			return string.Compare(str1, str2, true, CultureInfo.InvariantCulture) == 0;
		}
	}
}
