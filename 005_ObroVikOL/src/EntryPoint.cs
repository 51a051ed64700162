/*
 * Runs as a command-line installer helper: args[0] names the product, args[1] the operation
 * (install or uninstall) and args[2] the object to act on, with more positional arguments for each
 * object. Main compares each word case-insensitively against the Consts names and passes the
 * remaining arguments to FileInstaller, InstallerUtils, AssemblyInstaller and WizardInstaller. The
 * tests are separate ifs, not an else chain, so every block whose name matches runs. Errors raised
 * after a failed check or registration appear in a message box with exit code 1. Any other error
 * is passed to OBDELIXExceptionManager with exit code 0.
 */
using System.Runtime.Remoting;
using System.Security.Cryptography;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices.Expando;

namespace ObroVik.OL
{
  /// <summary>
  /// Bit flags: a value of 3 means both v2005 (1) and v2008 (2).
  /// </summary>
  [Flags]
  internal enum VisualStudioVersion
  {
    v2005 = 1,
    v2008 = 2
  }

  internal class EntryPoint
  {
    /// <summary>The Visual Studio versions Macroses installs for, as a bit set.</summary>
    internal static VisualStudioVersion VisualStudioVersion;

    private static void VSTOPRE_Install()
    {
    }

    private static void VSTOPRE_Uninstall()
    {
      System.Windows.Forms.MessageBox.Show("VSTOPRE_Uninstall");
    }



    /// <summary>
    /// Returns the process exit code. STAThread puts the thread in a single-threaded apartment, as
    /// Windows Forms and COM code expect.
    /// </summary>
    [STAThread]
    internal static int Main(string[] args)
    {
      // Set to true only just before the reason from a failed compatibility check or registration
      // is thrown. The catch uses it to choose between a message box with exit code 1 and a report
      // through OBDELIXExceptionManager with exit code 0.
      bool showMessageException = false;
      try
      {
        // No arguments does nothing and exits with 0. Only this count is tested: with one
        // argument, reading args[1] below throws IndexOutOfRangeException, which the catch
        // reports, and the process still returns 0.
        if (args.Length == 0)
          return 0;

        // For the VSTO product, args[1] picks VSTOPRE_Install or VSTOPRE_Uninstall, and no further
        // arguments are read.
        if (args[0].ToUpper() == Consts.productVSTO.ToUpper())
        {
          if (args[1].ToUpper() == Consts.operationInstall.ToUpper())
          {
            VSTOPRE_Install();
          }
          if (args[1].ToUpper() == Consts.operationUnInstall.ToUpper())
          {
            VSTOPRE_Uninstall();
          }
        }

        // Either product name leads into the same dispatch on args[1] and args[2]. Only the
        // extract operations pass args[0] itself on.
        if (args[0].ToUpper() == Consts.productANY.ToUpper() || args[0].ToUpper() == Consts.productOBDELIXOlFormsManager.ToUpper())
        {
          if (args[1].ToUpper() == Consts.operationInstall.ToUpper())
          {
            // Old activation data is deleted before the compatibility check, so it is removed even
            // when the check then fails. args[3] is the Visual Studio version and args[4] the
            // product version.
            if (args[2].ToUpper() == Consts.typeObjectCheckADXMSOVersion.ToUpper())
            {
              InstallerUtils.DeleteActivationOldVersion();
              string vsVersion = args[3];
              string sObroVikVersion = args[4];
              string reason = "";
              if (!InstallerUtils.CheckObroVikMSOCompatibleVersion(vsVersion, out reason, sObroVikVersion))
              {
                showMessageException = true;
                throw new Exception(reason);
              }
            }

            if(args[2].ToUpper()==Consts.typeObjectDeleteFile.ToUpper())
            {
              string fileName = args[3];
              ObroVik.OL.FileInstaller.DeleteFile(fileName);
            }

            // args[0] is passed as typed, not upper-cased, so the receiver sees the caller's
            // spelling.
            if(args[2].ToUpper()==Consts.typeObjectExtractFile.ToUpper())
            {
              string product = args[0];
              string vsVersion = args[3];
              string theRepositoryFileName = args[4];
              ObroVik.OL.FileInstaller.ExtractFile(product, vsVersion, theRepositoryFileName);
            }
            // Works like ExtractFile with a key added in args[5], so this form needs six
            // arguments.
            if (args[2].ToUpper() == Consts.typeObjectExtractCryptFile.ToUpper())
            {
              string product = args[0];
              string vsVersion = args[3];
              string theRepositoryFileName = args[4];
              string key = args[5];
              ObroVik.OL.FileInstaller.ExtractCryptFile(product, vsVersion, theRepositoryFileName, key);
            }

            // The arguments here are crypt file, key and target, in that order. UncryptDirectory
            // below takes only the crypt file and key.
            if (args[2].ToUpper() == Consts.typeObjectUncryptFiles.ToUpper())
            {
              string cryptFileName = args[3];
              string key = args[4];
              string targetFileName = args[5];
              ObroVik.OL.FileInstaller.UncryptFiles(cryptFileName, key, targetFileName);
            }

            if (args[2].ToUpper() == Consts.typeObjectUncryptDirectory.ToUpper())
            {
              string cryptFileName = args[3];
              string key = args[4];
              ObroVik.OL.FileInstaller.UncryptDirectory(cryptFileName, key);
            }

            // For the two 2005 Express editions, the forms manager command is added with an empty
            // ProgID before the wizards are created. Other versions only get the wizards.
            // vsVersion is compared as typed, without case folding.
            if(args[2].ToUpper()==Consts.typeObjectWizards.ToUpper())
            {
              string vsVersion = args[3];
              string targetFolder = args[4];
              string targetIDEFolder = args[5];
              if (vsVersion == Consts.index_VB2005Express || vsVersion == Consts.index_VCS2005Express)
              {
                ObroVik.OL.InstallerUtils.AddADXOlFormsManagerCommandToAddinModule(vsVersion, string.Empty);
              }
              ObroVik.OL.WizardInstaller.CreateWizards(vsVersion, targetFolder, targetIDEFolder);
            }

            // Registers with a fixed set of flags. Read against the parameter order used in the
            // next block, GAC, COM, MSCOREE, CODEBASE, OBDELIX and ADXINSTALLDIR are on and
            // TYPELIB is off. args[5] is read, so six arguments must be given.
            if (args[2].ToUpper() == Consts.typeObjectRegisterComponent.ToUpper())
            {
              string vsVersion = args[3];
              string installFolder = args[4];
              string currentFramework =  args[5];
              string reason = "";
              if (!ObroVik.OL.AssemblyInstaller.RegisterComponent(vsVersion, installFolder, true, true, true,
                                                                       false, true, true, true, out reason))
              {
                showMessageException = true;
                throw new Exception(reason);
              }
            }
            if (args[2].ToUpper() == Consts.typeObjectRegisterAssembly.ToUpper())
            {
              string vsVersion = args[3];
              string installFolder = args[4];
              ObroVik.OL.AssemblyInstaller.RegisterAssembly(vsVersion, installFolder);
            }

            // sParams is a list of flags, each ending in a semicolon and found by substring search
            // after upper-casing. Example: "gac;com;" sets only bGac and bCom, while "GAC" without
            // a semicolon sets nothing.
            if (args[2].ToUpper() == Consts.typeObjectRegister.ToUpper())
            {
              string vsVersion = args[3];
              string installFolder = args[4];
              string sParams = args[5];
              bool bGac = sParams.ToUpper().IndexOf("GAC;") >= 0;
              bool bCom = sParams.ToUpper().IndexOf("COM;") >= 0;
              bool bMscoree = sParams.ToUpper().IndexOf("MSCOREE;") >= 0;
              bool bTypeLib = sParams.ToUpper().IndexOf("TYPELIB;") >= 0;
              bool bCodeBase = sParams.ToUpper().IndexOf("CODEBASE;") >= 0;
              bool bAX = sParams.ToUpper().IndexOf("OBDELIX;") >= 0;
              bool bInstall = sParams.ToUpper().IndexOf("ADXINSTALLDIR;") >= 0;
              string reason = "";
              // As with RegisterComponent, a failed registration is shown and returns 1.
              if (!ObroVik.OL.AssemblyInstaller.RegisterComponent(vsVersion, installFolder, bGac, bCom, bMscoree, bTypeLib,
                                                                  bCodeBase, bAX, bInstall, out reason))
              {
                showMessageException = true;
                throw new Exception(reason);
              }
            }

            if (args[2].ToUpper() == Consts.typeObjectADXMSOCommand.ToUpper())
            {
              string vsVersion =args[3];
              string addinProgId = args[4];
              ObroVik.OL.InstallerUtils.AddADXOlFormsManagerCommandToAddinModule(vsVersion, addinProgId);
            }

            // args[4] and args[5] arrive as file name then commands key, but they are passed in
            // the opposite order, commands key first.
            if (args[2].ToUpper() == Consts.typeObjectRegisterPackage.ToUpper())
            {
              string vsVersion = args[3];
              string targetFileName = args[4];
              string CommandsKey = args[5];
              ObroVik.OL.InstallerUtils.RegisrtyPackage(vsVersion, CommandsKey, targetFileName);
            }

            if (args[2].ToUpper() == Consts.typeObjectAssemblyFolder.ToUpper()) 
            {
              string vsVersion = args[3];
              string assemblyName = args[4];
              string installFolder = args[5];
              ObroVik.OL.InstallerUtils.RegisrtyAssemblyFolder(vsVersion, assemblyName, installFolder);
            }

            // Only args[3] is read; the settings come from a new UtilsParams instance.
            if(args[2].ToUpper()==Consts.typeObjectOBDELIXUtils.ToUpper())
            {
              string vsVersion = args[3];
              UtilsParams param = new UtilsParams();
              ObroVik.OL.InstallerUtils.RegisterADXUtils(vsVersion, param);
            }

           }
          // This is tested apart from the install branch, so an args[1] that matches neither
          // operation does nothing and returns 0.
          if (args[1].ToUpper() == Consts.operationUnInstall.ToUpper())
          {
            if(args[2].ToUpper()==Consts.typeObjectDeleteFile.ToUpper())
            {
              string fileName = args[3];
              ObroVik.OL.FileInstaller.DeleteFile(fileName);
            }
            if(args[2].ToUpper()==Consts.typeObjectDeleteDir.ToUpper())
            {
              string dirName = args[3];
              ObroVik.OL.FileInstaller.DeleteDirWithFiles(dirName);
            }

            // Reverses the install step: the wizards are deleted first, then the forms manager
            // command for the two 2005 Express editions.
            if(args[2].ToUpper()==Consts.typeObjectWizards.ToUpper())
            {
              string vsVersion = args[3];
              ObroVik.OL.WizardInstaller.DeleteWizards(vsVersion);
              if (vsVersion == Consts.index_VB2005Express || vsVersion == Consts.index_VCS2005Express)
              {
                ObroVik.OL.InstallerUtils.DeleteADXOlFormsManagerCommand(vsVersion);
              }
            }

            if (args[2].ToUpper() == Consts.typeObjectUnRegisterComponent.ToUpper())
            {
              string vsVersion = args[3];
              string installFolder = args[4];
              ObroVik.OL.AssemblyInstaller.UnRegisterComponent(vsVersion, installFolder);
            }

            if (args[2].ToUpper() == Consts.typeObjectUnRegisterAssembly.ToUpper())
            {
              string vsVersion = args[3];
              string installFolder = args[4];
              ObroVik.OL.AssemblyInstaller.UnRegisterAssembly(vsVersion, installFolder);
            }

            if (args[2].ToUpper() == Consts.typeObjectADXMSOCommand.ToUpper())
            {
              string vsVersion =args[3];
              ObroVik.OL.InstallerUtils.DeleteADXOlFormsManagerCommand(vsVersion);
            }

            // Uses the same argument order as the install form: file name in args[4], commands key
            // in args[5].
            if (args[2].ToUpper() == Consts.typeObjectRegisterPackage.ToUpper())
            {
              string vsVersion = args[3];
              string targetFileName = args[4];
              string CommandsKey = args[5];
              ObroVik.OL.InstallerUtils.UnRegisrtyPackage(vsVersion, CommandsKey, targetFileName);
            }

            if (args[2].ToUpper() == Consts.typeObjectAssemblyFolder.ToUpper()) 
            {
              string vsVersion = args[3];
              string assemblyName = args[4];
              string installFolder = args[5];
              ObroVik.OL.InstallerUtils.UnRegisrtyAssemblyFolder(vsVersion, assemblyName, installFolder);
            }
            // Needs no arguments beyond args[2].
            if(args[2].ToUpper()==Consts.typeObjectActivation.ToUpper())
            {
              ObroVik.OL.InstallerUtils.DeleteActivation();
            }
            // args[3] must still be present, because it is read before UnregisterADXUtils is
            // called with a new UtilsParams.
            if(args[2].ToUpper()==Consts.typeObjectOBDELIXUtils.ToUpper())
            {
              string vsVersion = args[3];
              UtilsParams param = new UtilsParams();
              ObroVik.OL.InstallerUtils.UnregisterADXUtils(param);
            }
          }
        }
      }
      catch(Exception e)
      {
        if (showMessageException)
        {
          // The exception text, which is the reason from the failed call, is shown with the
          // product name as caption, and the process exits with 1.
          System.Windows.Forms.MessageBox.Show(e.Message , Consts.productFullName , System.Windows.Forms.MessageBoxButtons.OK , System.Windows.Forms.MessageBoxIcon.Error);
          return 1;
        }
        else
        {
          // Any other error, including a missing argument, goes to the exception manager under
          // "ADXOLInstaller", and the process still exits with 0.
          ObroVik.OL.OBDELIXExceptionManager.DoError(e , null , "ADXOLInstaller");
          return 0;
        }
      }
      return 0;
    }
  }
}
