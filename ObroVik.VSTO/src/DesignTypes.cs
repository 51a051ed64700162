namespace ObroVik.VSTO
{
	/// <summary>
	/// The design-time types of ObroVik.VSTO.Design, named by string so that this runtime does
	/// not reference the design assembly: Name + class + Assembly.
	/// </summary>
	internal static class DesignTypes
	{
		internal const string Name = "ObroVik.VSTO.Design.";
		internal const string Assembly = ", ObroVik.VSTO.Design";
		internal const string UITypeEditor = "System.Drawing.Design.UITypeEditor, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
		internal const string RootDesigner = "System.ComponentModel.Design.IRootDesigner, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
	}
}
