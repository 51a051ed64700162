/*
 * Finds Visual Studio and Express template folders in the local machine registry and builds from
 * them the folders that hold the OBDELIX Outlook items. Each *TemplatesPath reader walks a fixed
 * chain of subkeys down to one project key under Projects and returns its ItemTemplatesDir or
 * ProjectTemplatesDir value. Any failure on the way yields an empty string. The *OutlookItemsPath
 * methods treat an empty string as no folder. Otherwise they call the reader again and append a
 * subfolder from Consts for that language and version, either the shared items folder or its
 * Outlook one. The three *Path__ methods only build relative Packages key paths and open nothing.
 */
using Microsoft.Win32;
using System.IO;

namespace ObroVik.OL
{
  internal class VSADXPaths
  {
    /// <summary>
    /// Builds a key path relative to whatever hive the caller opens. For example, "8.0" gives
    /// Software\Microsoft\VBExpress\8.0\Packages.
    /// </summary>
    public static string VBExpressPackagePath__(string vsVersion)
    {
      return @"Software\Microsoft\VBExpress\" + vsVersion + @"\Packages";
    }

    /// <summary>
    /// Same shape under VCSExpress, for example Software\Microsoft\VCSExpress\8.0\Packages.
    /// </summary>
    public static string VCSExpressPackagePath__(string vsVersion)
    {
      return @"Software\Microsoft\VCSExpress\" + vsVersion + @"\Packages";
    }

    /// <summary>
    /// Same shape under VisualStudio, for the full editions.
    /// </summary>
    public static string PackagePath__(string vsVersion)
    {
      return @"Software\Microsoft\VisualStudio\" + vsVersion + @"\Packages";
    }

    /// <summary>
    /// Opens the &lt;Consts.SWKey&gt;\Microsoft\VisualStudio\&lt;vsVersion&gt;\Projects\&lt;project
    /// key&gt; path under HKLM read-only and returns ItemTemplatesDir. OpenSubKey returns null for
    /// a missing key, so the next call in the chain throws NullReferenceException. The inner catch
    /// turns that into null, and the method returns an empty string. A missing value also gives an
    /// empty string, through the "" default.
    /// </summary>
    public static string CSharpItemsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if(newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ItemTemplatesDir", "");
          // The key is closed before the cast, so it is released on the success path too.
          newLocalMachine.Close();
          // If the value exists but is not a string, this cast throws, and the outer catch ends in
          // an empty string.
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// Same walk under VCSExpress instead of VisualStudio, with the same project key as
    /// CSharpItemsTemplatesPath.
    /// </summary>
    public static string CSharpExpressItemsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VCSExpress").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if(newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ItemTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// Same walk under VisualStudio with the VB project key. VBProjectsTemplatesPath reads the same
    /// key for ProjectTemplatesDir.
    /// </summary>
    public static string VBItemsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if (newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ItemTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// Express counterpart of VBItemsTemplatesPath, under VBExpress with the same project key.
    /// </summary>
    public static string VBExpressItemsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VBExpress").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if (newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ItemTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// The chain starts from the literal Software key rather than Consts.SWKey, so a change to
    /// SWKey does not affect this reader. VCProjectsTemplatesPath does use SWKey for the same
    /// project key.
    /// </summary>
    public static string VCItemsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if(newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ItemTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// Reader for the J# project key; JSharpOBDELIXOutlookItemsPath is built on it.
    /// </summary>
    public static string JShartItemsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if(newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ItemTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }


    /// <summary>
    /// Reader for the Chrome project key; ChromeOBDELIXOutlookItemsPath is built on it.
    /// </summary>
    public static string ChromeItemsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{656346D9-4656-40DA-A068-22D5425D4639}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if(newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ItemTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// Opens the same project key as CSharpItemsTemplatesPath but returns ProjectTemplatesDir. Any
    /// failure gives the same empty-string result.
    /// </summary>
    public static string CSharpProjectsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if(newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ProjectTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// Reads ProjectTemplatesDir from the key that VBItemsTemplatesPath reads ItemTemplatesDir
    /// from.
    /// </summary>
    public static string VBProjectsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if(newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ProjectTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// Reads ProjectTemplatesDir from the same project key as VCItemsTemplatesPath, but through
    /// Consts.SWKey.
    /// </summary>
    public static string VCProjectsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if(newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ProjectTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// Reads ProjectTemplatesDir from the J# project key; failures give an empty string.
    /// </summary>
    public static string JSharpProjectsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if(newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ProjectTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// Reads ProjectTemplatesDir from the Chrome project key; failures give an empty string.
    /// </summary>
    public static string ChromeProjectsTemplatesPath(string vsVersion)
    {
      RegistryKey newLocalMachine = null;
      try
      {
        try
        {
          newLocalMachine = Registry.LocalMachine.OpenSubKey(Consts.SWKey).OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey(vsVersion).OpenSubKey("Projects").OpenSubKey("{656346D9-4656-40DA-A068-22D5425D4639}", false);
        }
        catch
        {
          newLocalMachine = null;
        }
        if(newLocalMachine != null)
        {
          object tmpValue = newLocalMachine.GetValue("ProjectTemplatesDir", "");
          newLocalMachine.Close();
          return (string)tmpValue;
        }
      }
      catch
      {
        if (newLocalMachine != null)
          newLocalMachine.Close();
      }
      return string.Empty;
    }

    /// <summary>
    /// total picks the shared items subfolder, otherwise the Outlook one. The registry is read once
    /// to test for a template folder and again to build the path. Only "7.1" and "8.0" are known,
    /// so "9.0" or a missing folder gives an empty string. Example: "8.0" with total false and
    /// ItemTemplatesDir C:\T gives C:\T combined with Consts.CSharp80ObroVikItemsOutlook.
    /// </summary>
    public static string CSharpOBDELIXOutlookItemsPath(string vsVersion, bool total)
    {
      if (CSharpItemsTemplatesPath(vsVersion) != string.Empty)
      {
        // Each inner if has its own else, so the else that follows binds to the version test.
        // Adding or removing an inner else would change which if it binds to.
        if (vsVersion == "7.1")
          if (total)
          {
            // Example: with ItemTemplatesDir "C:\T" and 7.1, gives
            // "C:\T\LocalProjectItems\ObroVikVSTOItems".
            return Path.Combine(CSharpItemsTemplatesPath(vsVersion), Consts.CSharp71ObroVikItems);
          }
          else
          {
            return Path.Combine(CSharpItemsTemplatesPath(vsVersion), Consts.CSharp71ObroVikItemsOutlook);
          }
        else  if (vsVersion == "8.0")
          if (total)
          {
            return Path.Combine(CSharpItemsTemplatesPath(vsVersion), Consts.CSharp80ObroVikItems);
          }
          else
          {
            return Path.Combine(CSharpItemsTemplatesPath(vsVersion), Consts.CSharp80ObroVikItemsOutlook);
          }
        else
          return string.Empty;
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// The folder of the J# Outlook forms, laid out as the C# one; J# has no shared items
    /// folder, so there is no total form.
    /// </summary>
    public static string JSharpOBDELIXOutlookItemsPath(string vsVersion)
    {
      // A missing J# template folder, or a version other than 7.1 or 8.0, gives an empty string.
      if (JShartItemsTemplatesPath(vsVersion) != string.Empty)
      {
        if (vsVersion == "7.1")
          return Path.Combine(JShartItemsTemplatesPath(vsVersion), Consts.CSharp71ObroVikItemsOutlook);
        else if (vsVersion == "8.0")
          return Path.Combine(JShartItemsTemplatesPath(vsVersion), Consts.CSharp80ObroVikItemsOutlook);
        else
          return string.Empty;
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// The Express edition is handled only for "8.0". Version 7.1, any other version, and a missing
    /// VCSExpress template folder all give an empty string. total selects
    /// Consts.CSharpExpress80ObroVikItems over the Outlook subfolder.
    /// </summary>
    public static string CSharpExpressOBDELIXOutlookItemsPath(string vsVersion, bool total)
    {
      if (CSharpExpressItemsTemplatesPath(vsVersion) != string.Empty)
      {
        if (vsVersion == "8.0")
          if (total)
          {
            return Path.Combine(CSharpExpressItemsTemplatesPath(vsVersion), Consts.CSharpExpress80ObroVikItems);
          }
          else
          {
            return Path.Combine(CSharpExpressItemsTemplatesPath(vsVersion), Consts.CSharpExpress80ObroVikItemsOutlook);
          }
        else
          return string.Empty;
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Same selection as the C# method, using the Chrome reader and the Chrome71/Chrome80
    /// constants. total picks the shared folder.
    /// </summary>
    public static string ChromeOBDELIXOutlookItemsPath(string vsVersion, bool total)
    {
      if (ChromeItemsTemplatesPath(vsVersion) != string.Empty)
      {
        if (vsVersion == "7.1")
          if (total)
          {
            return Path.Combine(ChromeItemsTemplatesPath(vsVersion), Consts.Chrome71ObroVikItems);
          }
          else
          {
            return Path.Combine(ChromeItemsTemplatesPath(vsVersion), Consts.Chrome71ObroVikItemsOutlook);
          }
        else if (vsVersion == "8.0")
          if (total)
          {
            return Path.Combine(ChromeItemsTemplatesPath(vsVersion), Consts.Chrome80ObroVikItems);
          }
          else
          {
            return Path.Combine(ChromeItemsTemplatesPath(vsVersion), Consts.Chrome80ObroVikItemsOutlook);
          }
        else
          return string.Empty;
      }
      else
      {
        return string.Empty;
      }      
    }

    /// <summary>
    /// VB counterpart of CSharpOBDELIXOutlookItemsPath, with braces for each version. For example,
    /// "7.1" with total true gives the VB template folder combined with Consts.VB71ObroVikItems.
    /// </summary>
    public static string VBADXOutlookItemsPath(string vsVersion, bool total)
    {
      if (VBItemsTemplatesPath(vsVersion) != string.Empty)
      {
        if (vsVersion == "7.1")
        {
          if (total)
          {
            return Path.Combine(VBItemsTemplatesPath(vsVersion), Consts.VB71ObroVikItems); 
          }
          else
          {
            return Path.Combine(VBItemsTemplatesPath(vsVersion), Consts.VB71ObroVikItemsOutlook); 
          }
        }
        else if (vsVersion == "8.0")
        {
          if (total)
          {
            return Path.Combine(VBItemsTemplatesPath(vsVersion), Consts.VB80ObroVikItems); 
          }
          else
          {
            return Path.Combine(VBItemsTemplatesPath(vsVersion), Consts.VB80ObroVikItemsOutlook); 
          }
        }
        else
          return string.Empty;
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// VB Express counterpart, known only for "8.0"; anything else gives an empty string.
    /// </summary>
    public static string VBExpressOBDELIXOutlookItemsPath(string vsVersion, bool total)
    {
      if (VBExpressItemsTemplatesPath(vsVersion) != string.Empty)
      {
        if (vsVersion == "8.0")
        {
          if (total)
          {
            return Path.Combine(VBExpressItemsTemplatesPath(vsVersion), Consts.VBExpress80ObroVikItems);
          }
          else
          {
            return Path.Combine(VBExpressItemsTemplatesPath(vsVersion), Consts.VBExpress80ObroVikItemsOutlook);
          }
        }
        else
          return string.Empty;
      }
      else
      {
        return string.Empty;
      }
    }

    public VSADXPaths()
    {
    }
  }
}
