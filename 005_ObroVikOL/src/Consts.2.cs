using System;

namespace ObroVik.OL
{
  /// <summary>
  /// Holds the names, registry keys, folder names and command keywords shared by the setup helper;
  /// most fields are static but not readonly, so they can be changed at run time.
  /// </summary>
  internal class Consts
  {
    internal const string index_D9 = "D9";
    internal const string index_D10 = "D10";
    internal const string index_crypt2003 = "crypt2003";
    internal const string index_crypt2005 = "crypt2005";
    internal const string index_2005 = "2005";
    internal const string index_encrypt = "encrypt";

    internal const string index_CHR2003 = "CHR2003";
    internal const string index_CHR2005 = "CHR2005";

    internal const string index_VS2005Express = "2005EXPRESS";
    internal const string index_VB2005Express = "VB2005EXPRESS";
    internal const string index_VCS2005Express = "VCS2005EXPRESS";

    /// <summary>
    /// Full assembly display name; version, culture and public key token must match the shipped
    /// assembly exactly or a lookup by this name will not bind.
    /// </summary>
    static internal string ADXXNETOLVersionFull = "ObroVik.OL.VSTO.2005, Version=3.3.905.2005, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
    static internal string ProductVersionAndPackage = "3.3.0905 Trial";
    static internal string ProductNameForActivation = "OBDELIX NET VSTO 3 Trial";
    static internal string CommandsKey = "VS2005 Commands";
    static internal string commandNewADXOLFormsManager = "Add Outlook Forms Manager";
    static internal string CompanyName = "ObroVik";
    static internal string OBDELIXOlFormsManagerType = "ObroVik.OL.OBDELIXOlFormsManager";
    static internal string ProductName = "OBDELIX Extensions .NET for Microsoft Outlook";  
    static internal string InsProdKey = "InstalledProducts";
    static internal string ObroVikKey = "ObroVik 2007 for VSTO";
    static internal string CompileVersion = "VSTO";
    /// <summary>
    /// Item template subfolders are joined under the IDE's ItemTemplatesDir, so these are relative
    /// paths; the 7.1 forms nest under a LocalProjectItems folder while 8.0 and Express forms sit
    /// at the top.
    /// </summary>
    static internal string CSharp71ObroVikItems = "LocalProjectItems\\ObroVikVSTOItems";
    static internal string CSharp71ObroVikItemsOutlook = "LocalProjectItems\\ObroVikVSTOItems\\Outlook";
    static internal string CSharp80ObroVikItems = "ObroVikVSTOItems";
    static internal string CSharp80ObroVikItemsOutlook = "ObroVikVSTOItems\\Outlook";
    /// <summary>
    /// The Visual Basic 7.1 subfolder is spelled with spaces, unlike the C# one, so the two cannot
    /// share one constant.
    /// </summary>
    static internal string VB71ObroVikItems = "Local Project Items\\ObroVikVSTOItems";
    static internal string VB71ObroVikItemsOutlook = "Local Project Items\\ObroVikVSTOItems\\Outlook";
    static internal string VB80ObroVikItems = "ObroVikVSTOItems";
    static internal string VB80ObroVikItemsOutlook = "ObroVikVSTOItems\\Outlook";
    static internal string CSharpExpress80ObroVikItems = "ObroVikItems";
    static internal string CSharpExpress80ObroVikItemsOutlook = "ObroVikItems\\Outlook";
    static internal string VBExpress80ObroVikItems = "ObroVikItems";
    static internal string VBExpress80ObroVikItemsOutlook = "ObroVikItems\\Outlook";
    static internal string Chrome71ObroVikItems = "ObroVikItems";
    static internal string Chrome71ObroVikItemsOutlook = "ObroVikItems\\Outlook";
    static internal string Chrome80ObroVikItems = "ObroVikItems";
    static internal string Chrome80ObroVikItemsOutlook = "ObroVikItems\\Outlook";

    /// <summary>
    /// Built from CompileVersion at type initialization, so this gives
    /// "ADXOLVSTONewFolderForm.vsz"; CompileVersion must stay declared above these fields, because
    /// static fields initialize in text order and a later field would still be null here.
    /// </summary>
    static internal string obdelixOLNewFolderForm_vsz_FileName = "ADXOL" + CompileVersion +"NewFolderForm.vsz";
    static internal string obdelixOLNewFolderForm_vsdir_FileName = "ADXOL" + CompileVersion + "NewFolderForm.vsdir";

    /// <summary>
    /// Likewise gives "ADXOLVSTOItems.vsdir".
    /// </summary>
    static internal string obdelixOLItems_vsdir_FileName = "ADXOL"  + CompileVersion + "Items.vsdir";

    static internal string InstallDirValue = "InstallDir";
    static internal string VersionValue = "Version";

    static internal string ObroVikVCSExpressKey = "ObroVik .NET for VCS";
    static internal string ObroVikVBExpressKey = "ObroVik .NET for VB";
    static internal string PluginsKey = "Plugins";
    static internal string SWKey = "Software";

    /// <summary>
    /// Operation and object keywords are compared case-insensitively in Main against the command
    /// arguments, so only their spelling matters, not their case.
    /// </summary>
    static internal string operationInstall = "Install";
    static internal string operationUnInstall = "UnInstall";

    static internal string typeObjectCheckADXMSOVersion = "CheckADXMSOVersion";
    static internal string typeObjectDeleteFile = "DeleteFile";
    static internal string typeObjectDeleteDir = "DeleteDir";
    static internal string typeObjectExtractFile = "ExtractFile";
    static internal string typeObjectExtractCryptFile = "ExtractCryptFile";
    static internal string typeObjectUncryptFiles = "UncryptFiles";
    static internal string typeObjectUncryptDirectory = "UncryptDirectory";
    static internal string typeObjectWizards = "Wizards";
    static internal string typeObjectADXMSOCommand = "ADXMSOCommand";
    static internal string typeObjectRegisterPackage = "RegisterPackage";
    static internal string typeObjectRegisterComponent = "RegisterComponent";
    static internal string typeObjectRegisterAssembly = "RegisterAssembly";
    static internal string typeObjectRegister = "Register";
    static internal string typeObjectUnRegisterComponent = "UnRegisterComponent";
    static internal string typeObjectUnRegisterAssembly = "UnRegisterAssembly";
    static internal string typeObjectAssemblyFolder = "AssemblyFolder";
    static internal string typeObjectActivation = "Activation";
    /// <summary>
    /// The command keyword here differs from the field name; the caller must pass "ADXOLUTILS".
    /// </summary>
    static internal string typeObjectOBDELIXUtils = "ADXOLUTILS";
   
    static internal string productFullName = "ObroVik .NET Extensions for Microsoft Outlook";
    static internal string productOBDELIXOlFormsManager = "ADXOLFM";
    static internal string recourceOBDELIXOlFormsManager = "ObroVik.OL.OBDELIXOlFormsManager";
    static internal string recourceOBDELIXOlEncrypt = "ObroVik.OL.ADXOLEncrypt";
    static internal string productANY = "ANY";
    static internal string productVSTO = "VSTO";
    static internal string index_2003 = "2003";
    static internal string cryptext = "crypt";
    static internal string ADXXName = "OBDELIX Extensions for Outlook";
    /// <summary>
    /// Each message has a {0} slot for the required version and must be passed through
    /// string.Format with one argument, or the placeholder shows literally.
    /// </summary>
    static internal string msgNotCompatibleVersion_ADXMSO2003 = "OBDELIX Extensions for Outlook requires ObroVik .NET version {0} or higher installed.";
    static internal string msgNotCompatibleVersion_ADXMSO2005 = "OBDELIX Extensions for Outlook requires ObroVik .NET version {0} or higher installed.";
    static internal string msgNotCompatibleVersion_ADXMSO2005Express = "OBDELIX Extensions for Outlook (Express Edition) requires ObroVik .NET version {0} or higher installed.";

    public static string OBDELIXAssemblyFileWithoutExt = "ObroVik.VSTO";
    public Consts()
    {
    }
  }
}
