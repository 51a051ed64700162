using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ObroVik.OL
{
	/// <summary>
	/// Type library registration of oleaut32.dll and the running object table of ole32.dll
	/// (Windows only).
	/// </summary>
	internal class Win32
	{
		[DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
		internal static extern void RegisterTypeLib(ITypeLib ptlib, string szFullPath, string szHelpDir);

		[DllImport("oleaut32.dll", PreserveSig = false)]
		internal static extern void UnRegisterTypeLib(ref Guid libID, ushort wVerMajor, ushort wVerMinor, int lcid, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);

		[DllImport("ole32.dll")]
		internal static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

		[DllImport("ole32.dll")]
		internal static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);
	}
}
