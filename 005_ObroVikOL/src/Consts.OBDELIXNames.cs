using System;

namespace ObroVik.OL
{
  /// <summary>
  /// Holds the names, registry keys, folder names and command keywords shared by the setup helper;
  /// most fields are static but not readonly, so they can be changed at run time.
  /// </summary>
  internal partial class Consts
  {
    internal const string index_crypt2003 = "crypt2003";
    internal const string index_crypt2005 = "crypt2005";



    static internal string OBDELIXOlFormsManagerType = "ObroVik.OL.OBDELIXOlFormsManager";
    static internal string ProductName = "OBDELIX Extensions .NET for Microsoft Outlook";  

    /// <summary>
    /// Built from CompileVersion at type initialization, so this gives
    /// "ADXOLVSTONewFolderForm.vsz"; CompileVersion (Consts.cs) must stay declared above these fields, because
    /// static fields initialize in text order and a later field would still be null here: the project
    /// compiles this file after Consts.cs.
    /// </summary>
    static internal string obdelixOLNewFolderForm_vsz_FileName = "ADXOL" + CompileVersion +"NewFolderForm.vsz";
    static internal string obdelixOLNewFolderForm_vsdir_FileName = "ADXOL" + CompileVersion + "NewFolderForm.vsdir";

    /// <summary>
    /// Likewise gives "ADXOLVSTOItems.vsdir".
    /// </summary>
    static internal string obdelixOLItems_vsdir_FileName = "ADXOL"  + CompileVersion + "Items.vsdir";


    static internal string ObroVikVCSExpressKey = "ObroVik .NET for VCS";
    static internal string ObroVikVBExpressKey = "ObroVik .NET for VB";


    /// <summary>
    /// The command keyword here differs from the field name; the caller must pass "ADXOLUTILS".
    /// </summary>
    static internal string typeObjectOBDELIXUtils = "ADXOLUTILS";
   
    static internal string productOBDELIXOlFormsManager = "ADXOLFM";
    static internal string recourceOBDELIXOlFormsManager = "ObroVik.OL.OBDELIXOlFormsManager";
    static internal string recourceOBDELIXOlEncrypt = "ObroVik.OL.ADXOLEncrypt";
    static internal string ADXXName = "OBDELIX Extensions for Outlook";

    public static string OBDELIXAssemblyFileWithoutExt = "ObroVik.VSTO";
    public Consts()
    {
    }
  }
}
