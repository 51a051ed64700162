/*
 * Holds the setup code's string tables in one internal partial class: lookup tags, registry key
 * and value names, assembly and type names, project-item folders, template file names and message
 * texts. The tags at the top are compile-time constants. The rest are ordinary static fields,
 * which the type initializer fills in the order they are written. Several later fields are built
 * by concatenating earlier ones (currentVersion, ProductVersion, CompileVersion). None of the
 * static fields is readonly, and the derived ones are computed only once, so reassigning a base
 * value later leaves everything already built from it unchanged.
 */
using System;

namespace ObroVik.OL
{
internal partial class Consts
{
	/// <summary>
	/// Because these tags are const, the compiler substitutes their values wherever they are used,
	/// and they can serve as case labels in a switch. index_2003, further down, is a plain static
	/// field and cannot be used that way.
	/// </summary>
	internal const string index_D9 = "D9";
	internal const string index_D10 = "D10";
	/// <summary>
	/// The crypt tags pair a year, 2003 or 2005, with an application suffix (OL, XL, WD or PP), one
	/// for each combination. Each one begins with the same text as cryptext below.
	/// </summary>
	internal const string index_crypt2003OL = "crypt2003OL";
	internal const string index_crypt2005OL = "crypt2005OL";
	internal const string index_crypt2003XL = "crypt2003XL";
	internal const string index_crypt2005XL = "crypt2005XL";
	internal const string index_crypt2003WD = "crypt2003WD";
	internal const string index_crypt2005WD = "crypt2005WD";
	internal const string index_crypt2003PP = "crypt2003PP";
	internal const string index_crypt2005PP = "crypt2005PP";
	internal const string index_2005 = "2005";
	internal const string index_2008 = "2008";
	internal const string index_encrypt = "encrypt";
	internal const string index_exsources = "exsources";
	internal const string index_CHR2003 = "CHR2003";
	internal const string index_CHR2005 = "CHR2005";
	/// <summary>
	/// The Express tags are entirely upper case, so a case-sensitive comparison against mixed-case
	/// text such as "2005Express" would not match them.
	/// </summary>
	internal const string index_VS2005Express = "2005EXPRESS";
	internal const string index_VS2008Express = "2008EXPRESS";
	internal const string index_VB2005Express = "VB2005EXPRESS";
	internal const string index_VCS2005Express = "VCS2005EXPRESS";
	internal const string index_VB2008Express = "VB2008EXPRESS";
	internal const string index_VCS2008Express = "VCS2008EXPRESS";


	/// <summary>
	/// This must stay above the four full assembly names. If it were moved below them, they would
	/// be built while it is still null and come out as "ObroVik.OL.VSTO.2005, , Culture=neutral,
	/// ...".
	/// </summary>
	private static string currentVersion = "Version=5.0.1187.2005";

	/// <summary>
	/// ProductVersion is the base for the four ObroVik*_VersionFull names and for
	/// ProductVersionAndPackage, and it is declared above all of them. With the value here,
	/// ProductVersionAndPackage is "5.0.1187 Standard". currentVersion holds the same digits in a
	/// separate literal, so editing ProductVersion leaves the four ADXXNET names unchanged.
	/// </summary>
	internal static string ProductVersion = "5.0.1187";
	/// <summary>
	/// Builds an assembly display name from its parts: name, Version, Culture and PublicKeyToken.
	/// With currentVersion as set above, the result is "ObroVik.OL.VSTO.2005,
	/// Version=5.0.1187.2005, Culture=neutral, PublicKeyToken=…". The four VSTO names differ only
	/// in the application code after "ObroVik.". Because the class is partial, these order
	/// dependencies hold only while base and derived fields stay in this one part; C# leaves the
	/// order of initializers across different parts unspecified.
	/// </summary>
	internal static string ADXXNETOLVersionFull = "ObroVik.OL.VSTO.2005, " + currentVersion + ", Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
	internal static string ADXXNETXLVersionFull = "ObroVik.XL.VSTO.2005, " + currentVersion + ", Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
	internal static string ADXXNETWDVersionFull = "ObroVik.WD.VSTO.2005, " + currentVersion + ", Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
	internal static string ADXXNETPPVersionFull = "ObroVik.PP.VSTO.2005, " + currentVersion + ", Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
	/// <summary>
	/// The forms managers of the toolbar controls setup, one assembly per Visual Studio version;
	/// each names the key that holds its commands under the ObroVik.MSO product key.
	/// </summary>
	internal static string ObroVikOL_2003_VersionFull = "ObroVik.OL.2003, Version=" + ProductVersion + ".2003, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
	/// <summary>
	/// Here the fourth version component comes from a literal suffix: "5.0.1187" plus ".2005" gives
	/// "Version=5.0.1187.2005". The 2003 names get "Version=5.0.1187.2003" in the same way.
	/// </summary>
	internal static string ObroVikOL_2005_VersionFull = "ObroVik.OL.2005, Version=" + ProductVersion + ".2005, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
	internal static string ObroVikXL_2003_VersionFull = "ObroVik.XL.2003, Version=" + ProductVersion + ".2003, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
	internal static string ObroVikXL_2005_VersionFull = "ObroVik.XL.2005, Version=" + ProductVersion + ".2005, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
	/// <summary>
	/// Evaluated once at type initialization, so a later assignment to ProductVersion does not
	/// change this text.
	/// </summary>
	internal static string ProductVersionAndPackage = ProductVersion + " Standard";
	internal static string ProductNameForActivation = "ADX NET VSTO 3 Standard";
	internal static string CommandsKey = "VS2005 Commands";
	internal static string commandNewADXOLFormsManager = "Add Outlook Forms Manager";
	internal static string commandNewADXXLFormsManager = "Add Excel Task Panes Manager";
	internal static string commandNewADXWDFormsManager = "Add Word Task Panes Manager";
	internal static string commandNewADXPPFormsManager = "Add PowerPoint Task Panes Manager";
	internal static string CompanyName = "ObroVik";
	/// <summary>
	/// These are namespace-qualified type names. They match the recource values further down
	/// character for character, but the two sets are independent fields.
	/// </summary>
	internal static string ADXOlFormsManagerType = "ObroVik.OL.ADXOlFormsManager";
	internal static string ADXXlFormsManagerType = "ObroVik.XL.ADXExcelTaskPanesManager";
	internal static string ADXWdFormsManagerType = "ObroVik.WD.ADXWordTaskPanesManager";
	internal static string ADXPpFormsManagerType = "ObroVik.PP.ADXPowerPointTaskPanesManager";
	internal static string ADXXProductName = "ADX Extensions .NET";
	internal static string ADXXOLProductName = "ADX Extensions .NET for Microsoft Outlook";
	internal static string ADXXXLProductName = "ADX Extensions .NET for Microsoft Excel";
	internal static string ADXXWDProductName = "ADX Extensions .NET for Microsoft Word";
	internal static string ADXXPPProductName = "ADX Extensions .NET for Microsoft PowerPoint";
	internal static string InsProdKey = "InstalledProducts";
	/// <summary>
	/// ObroVikKey is a different name from the four Express keys further down, which all share a
	/// single value.
	/// </summary>
	internal static string ObroVikKey = "ObroVik 2009 for VSTO";
	/// <summary>
	/// CompileVersion is spliced into every template file name below, so it must keep its place
	/// above them. If it were moved after them, string concatenation would treat the still-null
	/// value as empty and silently yield "ADXOLNewFolderForm.vsz".
	/// </summary>
	internal static string CompileVersion = "VSTO";

	/// <summary>
	/// The 71-level paths carry a leading folder: LocalProjectItems for C#, and "Local Project
	/// Items" with spaces for VB. Every later level, Express and Chrome included, uses the bare
	/// ObroVikVSTOItems root. The strings are verbatim, so each backslash is a single literal
	/// character; the line break before the semicolon has no effect.
	/// </summary>
	internal static string CSharp71ObroVikItems = @"LocalProjectItems\ObroVikVSTOItems"
		;
	internal static string CSharp71ObroVikItemsOutlook = @"LocalProjectItems\ObroVikVSTOItems\Outlook"
		;
	internal static string CSharp71ObroVikItemsExcel = @"LocalProjectItems\ObroVikVSTOItems\Excel"
		;
	internal static string CSharp71ObroVikItemsWord = @"LocalProjectItems\ObroVikVSTOItems\Word"
		;
	internal static string CSharp71ObroVikItemsPowerPoint = @"LocalProjectItems\ObroVikVSTOItems\PowerPoint"
		;
	/// <summary>
	/// The 80, 90, Express and Chrome sets are identical text: one root plus one subfolder per
	/// application. Because they are separate fields, one set can be changed without touching the
	/// others.
	/// </summary>
	internal static string CSharp80ObroVikItems = "ObroVikVSTOItems";
	internal static string CSharp80ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string CSharp80ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string CSharp80ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string CSharp80ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	internal static string CSharp90ObroVikItems = "ObroVikVSTOItems";
	internal static string CSharp90ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string CSharp90ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string CSharp90ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string CSharp90ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	internal static string VB71ObroVikItems = @"Local Project Items\ObroVikVSTOItems"
		;
	internal static string VB71ObroVikItemsOutlook = @"Local Project Items\ObroVikVSTOItems\Outlook"
		;
	internal static string VB71ObroVikItemsExcel = @"Local Project Items\ObroVikVSTOItems\Excel"
		;
	internal static string VB71ObroVikItemsWord = @"Local Project Items\ObroVikVSTOItems\Word"
		;
	internal static string VB71ObroVikItemsPowerPoint = @"Local Project Items\ObroVikVSTOItems\PowerPoint"
		;
	internal static string VB80ObroVikItems = "ObroVikVSTOItems";
	internal static string VB80ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string VB80ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string VB80ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string VB80ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	internal static string VB90ObroVikItems = "ObroVikVSTOItems";
	internal static string VB90ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string VB90ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string VB90ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string VB90ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	internal static string CSharpExpress80ObroVikItems = "ObroVikVSTOItems";
	internal static string CSharpExpress80ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string CSharpExpress80ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string CSharpExpress80ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string CSharpExpress80ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	internal static string VBExpress80ObroVikItems = "ObroVikVSTOItems";
	internal static string VBExpress80ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string VBExpress80ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string VBExpress80ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string VBExpress80ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	internal static string CSharpExpress90ObroVikItems = "ObroVikVSTOItems";
	internal static string CSharpExpress90ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string CSharpExpress90ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string CSharpExpress90ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string CSharpExpress90ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	internal static string VBExpress90ObroVikItems = "ObroVikVSTOItems";
	internal static string VBExpress90ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string VBExpress90ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string VBExpress90ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string VBExpress90ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	internal static string Chrome71ObroVikItems = "ObroVikVSTOItems";
	internal static string Chrome71ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string Chrome71ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string Chrome71ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string Chrome71ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	internal static string Chrome80ObroVikItems = "ObroVikVSTOItems";
	internal static string Chrome80ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string Chrome80ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string Chrome80ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string Chrome80ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	internal static string Chrome90ObroVikItems = "ObroVikVSTOItems";
	internal static string Chrome90ObroVikItemsOutlook = @"ObroVikVSTOItems\Outlook";
	internal static string Chrome90ObroVikItemsExcel = @"ObroVikVSTOItems\Excel";
	internal static string Chrome90ObroVikItemsWord = @"ObroVikVSTOItems\Word";
	internal static string Chrome90ObroVikItemsPowerPoint = @"ObroVikVSTOItems\PowerPoint";
	/// <summary>
	/// Traced: "ADXOL" + "VSTO" + "NewFolderForm.vsz" gives "ADXOLVSTONewFolderForm.vsz". Each
	/// application has a .vsz and .vsdir pair named after its new-item template, plus an
	/// Items.vsdir.
	/// </summary>
	internal static string adxOLNewFolderForm_vsz_FileName = "ADXOL" + CompileVersion + "NewFolderForm.vsz";
	internal static string adxOLNewFolderForm_vsdir_FileName = "ADXOL" + CompileVersion + "NewFolderForm.vsdir";
	internal static string adxOLItems_vsdir_FileName = "ADXOL" + CompileVersion + "Items.vsdir";
	internal static string adxXLNewADXXlForm_vsz_FileName = "ADXXL" + CompileVersion + "NewADXExcelTaskPane.vsz"
		;
	internal static string adxXLNewADXXlForm_vsdir_FileName = "ADXXL" + CompileVersion + "NewADXExcelTaskPane.vsdir"
		;
	internal static string adxXLItems_vsdir_FileName = "ADXXL" + CompileVersion + "Items.vsdir";
	internal static string adxWDNewADXWdForm_vsz_FileName = "ADXWD" + CompileVersion + "NewADXWordTaskPane.vsz"
		;
	internal static string adxWDNewADXWdForm_vsdir_FileName = "ADXWD" + CompileVersion + "NewADXWordTaskPane.vsdir"
		;
	internal static string adxWDItems_vsdir_FileName = "ADXWD" + CompileVersion + "Items.vsdir";
	internal static string adxPPNewADXPpForm_vsz_FileName = "ADXPP" + CompileVersion + "NewADXPowerPointTaskPane.vsz"
		;
	internal static string adxPPNewADXPpForm_vsdir_FileName = "ADXPP" + CompileVersion + "NewADXPowerPointTaskPane.vsdir"
		;
	internal static string adxPPItems_vsdir_FileName = "ADXPP" + CompileVersion + "Items.vsdir";
	/// <summary>
	/// InstallDirValue and VersionValue are value names, as opposed to the key names around them.
	/// </summary>
	internal static string InstallDirValue = "InstallDir";
	internal static string VersionValue = "Version";
	/// <summary>
	/// All four Express keys hold the same text, so C# and VB of either year resolve to one key
	/// name.
	/// </summary>
	internal static string ObroVikVCS2005ExpressKey = "ObroVik 2009 for VS Express";
	internal static string ObroVikVB2005ExpressKey = "ObroVik 2009 for VS Express";
	internal static string ObroVikVCS2008ExpressKey = "ObroVik 2009 for VS Express";
	internal static string ObroVikVB2008ExpressKey = "ObroVik 2009 for VS Express";
	internal static string PluginsKey = "Plugins";
	internal static string SWKey = "Software";
	internal static string operationInstall = "Install";
	internal static string operationUnInstall = "UnInstall";
	/// <summary>
	/// The typeObject tags are all distinct from one another. However, "Register" is the start of
	/// RegisterPackage, RegisterComponent and RegisterAssembly, and "Wizards" is the end of
	/// "VSTOWizards", so only a whole-string comparison tells these apart.
	/// </summary>
	internal static string typeObjectUpdate = "Update";
	internal static string typeObjectMacros = "Macros";
	internal static string typeObjectCheckADXMSOVersion = "CheckADXMSOVersion";
	internal static string typeObjectDeleteFile = "DeleteFile";
	internal static string typeObjectDeleteDir = "DeleteDir";
	internal static string typeObjectExtractFile = "ExtractFile";
	internal static string typeObjectExtractCryptFile = "ExtractCryptFile";
	internal static string typeObjectExtractResourceFile = "ExtractResourceFile";
	internal static string typeObjectUncryptFiles = "UncryptFiles";
	internal static string typeObjectUncryptDirectory = "UncryptDirectory";
	internal static string typeObjectWizards = "Wizards";
	internal static string typeObjectVSTOWizards = "VSTOWizards";
	internal static string typeObjectADXMSOCommand = "ADXMSOCommand";
	internal static string typeObjectRegisterPackage = "RegisterPackage";
	internal static string typeObjectRegisterComponent = "RegisterComponent";
	internal static string typeObjectRegisterAssembly = "RegisterAssembly";
	internal static string typeObjectRegister = "Register";
	internal static string typeObjectUnRegisterComponent = "UnRegisterComponent";
	internal static string typeObjectUnRegisterAssembly = "UnRegisterAssembly";
	internal static string typeObjectAssemblyFolder = "AssemblyFolder";
	internal static string typeObjectActivation = "Activation";
	/// <summary>
	/// The value is "ADXOLUTILS" in upper case, whatever the field name's casing, so a
	/// case-sensitive match must use this exact text.
	/// </summary>
	internal static string typeObjectADXUtils = "ADXOLUTILS";
	internal static string typeObjectRemoveRegKeys = "RemoveRegKeys";
	internal static string typeObjectGAC = "GAC";
	internal static string typeObjectToolBox = "ToolBox";
	internal static string productFullName = "ObroVik .NET Extensions";
	internal static string OLproductFullName = "ObroVik .NET Extensions for Microsoft Outlook"
		;
	internal static string XLproductFullName = "ObroVik .NET Extensions for Microsoft Excel"
		;
	internal static string WDproductFullName = "ObroVik .NET Extensions for Microsoft Word"
		;
	internal static string PPproductFullName = "ObroVik .NET Extensions for Microsoft PowerPoint"
		;
	/// <summary>
	/// Short product codes. "ADXXLFM" appears twice under two field names, so either field yields
	/// the same code.
	/// </summary>
	internal static string productADXOlFormsManager = "ADXOLFM";
	internal static string productADXXlFormsManager = "ADXXLFM";
	internal static string productOBDELIXXlFormsManager = "ADXXLFM";
	internal static string productADXWdFormsManager = "ADXWDFM";
	internal static string productADXPpFormsManager = "ADXPPFM";
	/// <summary>
	/// Each value repeats the matching ...FormsManagerType string above, one per application.
	/// </summary>
	internal static string recourceADXOlFormsManager = "ObroVik.OL.ADXOlFormsManager";
	internal static string recourceADXXlFormsManager = "ObroVik.XL.ADXExcelTaskPanesManager";
	internal static string recourceADXWdFormsManager = "ObroVik.WD.ADXWordTaskPanesManager";
	internal static string recourceADXPpFormsManager = "ObroVik.PP.ADXPowerPointTaskPanesManager";
	/// <summary>
	/// Every application's encrypt name keeps the type name ADXOLEncrypt under its own namespace,
	/// including XL, WD and PP.
	/// </summary>
	internal static string recourceADXOlEncrypt = "ObroVik.OL.ADXOLEncrypt";
	internal static string recourceADXXlEncrypt = "ObroVik.XL.ADXOLEncrypt";
	internal static string recourceADXWdEncrypt = "ObroVik.WD.ADXOLEncrypt";
	internal static string recourceADXPpEncrypt = "ObroVik.PP.ADXOLEncrypt";
	internal static string productANY = "ANY";
	internal static string productVSTO = "VSTO";
	/// <summary>
	/// Unlike the const tags at the top, index_2003 is a mutable static field, so it is read at run
	/// time and can be reassigned.
	/// </summary>
	internal static string index_2003 = "2003";
	/// <summary>
	/// cryptext, "crypt", is the common start of every index_crypt tag.
	/// </summary>
	internal static string cryptext = "crypt";
	internal static string OLADXXName = "ADX Extensions for Outlook";
	internal static string XLADXXName = "ADX Extensions for Excel";
	internal static string WDADXXName = "ADX Extensions for Word";
	internal static string PPADXXName = "ADX Extensions for PowerPoint";
	/// <summary>
	/// These are composite format strings with a single placeholder {0}, filled by one argument to
	/// String.Format. Any literal brace added to the text would have to be doubled as {{ or }}, or
	/// formatting throws FormatException. The 2003, 2005 and 2008 texts are identical; only the
	/// Express text differs.
	/// </summary>
	internal static string msgNotCompatibleVersion_ADXMSO2003 = "ADX Extensions requires ObroVik .NET version {0} or higher installed.";
	internal static string msgNotCompatibleVersion_ADXMSO2005 = "ADX Extensions requires ObroVik .NET version {0} or higher installed.";
	internal static string msgNotCompatibleVersion_ADXMSO2008 = "ADX Extensions requires ObroVik .NET version {0} or higher installed.";
	internal static string msgNotCompatibleVersion_ADXMSO2005Express = "ADX Extensions (Express Edition) requires ObroVik .NET version {0} or higher installed.";
	/// <summary>
	/// This message has no placeholders, so it can be used as it is, without String.Format.
	/// </summary>
	internal static string ExceptionWrongRegCode = "The assembly file is not found. May be you are using the Registration Key of another product.";
	/// <summary>
	/// A literal token, square brackets and percent signs included. It contains no braces, so
	/// passing it through String.Format would not alter it.
	/// </summary>
	internal static string ImageIDTemplate = "[%imageid%]";
	/// <summary>
	/// Declared public, but the containing class is internal, so this field is reachable no further
	/// than the class itself.
	/// </summary>
	public static string ADXAssemblyFileWithoutExt = "ObroVik.VSTO";
}
}
