using System;

namespace ObroVik.VSTO.Wizard
{
	/// <summary>
	/// The GUID of the Visual Studio package (ADXVSTOPackage). Its resource package, named in the
	/// .vsdir files the installer writes, is this GUID with the last byte raised by one. The
	/// package's commands are in the command set guidVSTOPackageCmdSet.
	/// </summary>
	public static class GuidList
	{
		public const string guidVSTOPackagePkgString = "3d98cc11-b777-48a8-b8bf-27ec178e7638";
		public static readonly Guid guidVSTOPackagePkg = new Guid(guidVSTOPackagePkgString);
		public static readonly Guid guidVSTOPackageCmdSet = new Guid("c9dc8832-5e7b-4906-afac-8db52c2adfb8");
	}
}
