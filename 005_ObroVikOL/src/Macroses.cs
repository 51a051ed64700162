/*
 * Drives install, uninstall and in-place update of a set of add-in DLLs by passing a long, fixed
 * series of string-array steps to EntryPoint.Main, one call per step. Each array holds a scope tag
 * (ANY or an FM tag) in slot 0, Install or UnInstall in slot 1, a step name in slot 2, and then
 * that step's arguments. Those arguments are mostly paths built by appending file names to a
 * target directory. The Update methods first read that directory from a registry key under
 * HKEY_LOCAL_MACHINE, and only when a Commands subkey is present. In every install and update
 * sequence the ExtractFile step for Encrypt.exe comes first and its DeleteFile step comes late, so
 * every step given that path must sit between them.
 */
using System;
using Microsoft.Win32;

namespace ObroVik.OL
{
    /// <summary>
    /// Holds only static methods and no fields, so no state carries from one call to the next. Each
    /// method reads the registry or EntryPoint.VisualStudioVersion afresh. Steps reach
    /// EntryPoint.Main in the order they are written, so that order is the order they run.
    /// </summary>
    class Macroses
    {
        /// <summary>
        /// Returns the InstallDir value stored under the ADXXOLProductName key. It returns an empty
        /// string when the Commands subkey below that key is absent, when the value is missing, or
        /// when reading it throws. The key path is walked twice: once down to Commands only to test
        /// that it exists, then down to the product key to read the value. Callers can treat an
        /// empty result as not installed, but they cannot tell which of these cases caused it.
        /// </summary>
        public static string GetTARGETDIRFromRegistry()
        {
            // Starts empty so that every path skipping the read, such as a missing Commands key,
            // returns an empty string rather than null.
            string strTARGETDIR = string.Empty;
            //ADXOLCore 2005
            RegistryKey subKey = null;
            try
            {
                // OpenSubKey returns null for a level that does not exist, so the next call in the
                // chain throws NullReferenceException, and the catch below turns that into a null
                // key. For example, if the Plugins level is missing, subKey is null after the
                // PluginsKey call, the product-name call throws, and the probe reports absent. No
                // writable flag is passed, so every key here is opened read-only.
                subKey = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                subKey = subKey.OpenSubKey(Consts.CompanyName);
                subKey = subKey.OpenSubKey(Consts.InsProdKey);
                subKey = subKey.OpenSubKey(Consts.ObroVikKey);
                subKey = subKey.OpenSubKey(Consts.PluginsKey);
                subKey = subKey.OpenSubKey(Consts.ADXXOLProductName);
                subKey = subKey.OpenSubKey(Consts.CommandsKey);
            }
            catch
            {
                // Any failure in the walk, whether a missing level or a refused permission, is
                // treated the same as the Commands key not existing.
                subKey = null;
            }
            // The existence result is captured before Close so that it survives the close. Only
            // the last key of the chain is closed here, and when the walk succeeded that key is
            // Commands itself.
            bool fExistOLCore_2005 = (subKey != null);
            if (subKey != null)
            {
                subKey.Close();
            }
            // The Commands key serves purely as a presence check. The value read below lives one
            // level up, on the product key, so the walk is redone without its final step.
            if (fExistOLCore_2005)
            {
                // Reset so that a failure in the second walk leaves null rather than the closed
                // key left over from the first walk.
                subKey = null;
                try
                {
                    subKey = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                    subKey = subKey.OpenSubKey(Consts.CompanyName);
                    subKey = subKey.OpenSubKey(Consts.InsProdKey);
                    subKey = subKey.OpenSubKey(Consts.ObroVikKey);
                    subKey = subKey.OpenSubKey(Consts.PluginsKey);
                    subKey = subKey.OpenSubKey(Consts.ADXXOLProductName);
                }
                catch
                {
                    subKey = null;
                }
                // A null key here means the second walk failed even though the first succeeded.
                // The read is then skipped and the empty string set at the top is returned.
                if (subKey != null)
                {
                    try
                    {
                        // Convert.ToString of a null object returns an empty string, so a missing
                        // InstallDir value gives an empty result without throwing. A present value
                        // is returned as stored, with no trailing separator added.
                        strTARGETDIR = Convert.ToString(subKey.GetValue(Consts.InstallDirValue));
                    }
                    catch
                    {
                        strTARGETDIR = string.Empty;
                        // Only a read that throws reaches this point. MessageBox.Show is modal and
                        // blocks until the user dismisses it, so this method must run where a
                        // window can be shown.
                        System.Windows.Forms.MessageBox.Show(
                            "Unable get InstallDir value.",
                            Consts.productFullName);
                        return string.Empty;
                    }
                }
            }
            // Holds either the stored InstallDir or an empty string when the Commands key or the
            // value is absent.
            return strTARGETDIR;
        }
        /// <summary>
        /// Re-runs the setup of the OL VSTO 2005 DLL in place, in a directory read from the
        /// registry. It extracts Encrypt.exe, unregisters and deletes the DLL, passes the same path
        /// to the crypt step, registers it, sets up command bars and deletes Encrypt.exe. It
        /// returns true once all seven steps are dispatched. It returns false if the Commands key
        /// is absent, if InstallDir is empty or missing, or if reading it throws. Nothing here
        /// inspects the outcome of an EntryPoint.Main call, so true does not mean that each step
        /// succeeded.
        /// </summary>
        public static bool UpdateOL()
        {
            RegistryKey subKey = null;
            try
            {
                // Same walk as in GetTARGETDIRFromRegistry. A missing level makes the next
                // OpenSubKey call throw on null, and the catch reports the product as absent.
                subKey = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                subKey = subKey.OpenSubKey(Consts.CompanyName);
                subKey = subKey.OpenSubKey(Consts.InsProdKey);
                subKey = subKey.OpenSubKey(Consts.ObroVikKey);
                subKey = subKey.OpenSubKey(Consts.PluginsKey);
                subKey = subKey.OpenSubKey(Consts.ADXXOLProductName);
                subKey = subKey.OpenSubKey(Consts.CommandsKey);
            }
            catch
            {
                subKey = null;
            }
            // The presence of the Commands subkey is the only test for whether this add-in is
            // installed. Without it the method returns false and dispatches no step at all.
            bool fExistOLCore = (subKey != null);
            if (subKey != null)
            {
                subKey.Close();
            }
            if (fExistOLCore)
            {
                // Reopened from the root because the probe key above was already closed and
                // pointed one level too deep for the InstallDir read.
                RegistryKey subKeyProduct = null;
                try
                {
                    subKeyProduct = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.CompanyName);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.InsProdKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.ObroVikKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.PluginsKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.ADXXOLProductName);
                }
                catch
                {
                    subKeyProduct = null;
                }
                // Declared empty so that a null product key falls through to the emptiness test
                // below and returns false.
                string strTARGETDIR = string.Empty;
                if (subKeyProduct != null)
                {
                    try
                    {
                        // An absent InstallDir converts to an empty string and ends the update
                        // quietly with false. Only an exception shows the message box and returns
                        // false at once.
                        strTARGETDIR = Convert.ToString(subKeyProduct.GetValue(Consts.InstallDirValue));
                    }
                    catch
                    {
                        strTARGETDIR = string.Empty;
                        System.Windows.Forms.MessageBox.Show(
                            "Unable get InstallDir value.",
                            Consts.productFullName);
                        return false;
                    }
                }
                // A value of length zero stops the update here. A non-empty value is used as a
                // plain string prefix, so it must end in a backslash to form valid paths. With
                // C:\App\ the first step gets C:\App\Encrypt.exe; without the trailing backslash
                // it would get C:\AppEncrypt.exe.
                if (strTARGETDIR != string.Empty)
                {
                    string strOBDELIXCoreDLL = string.Empty;
                    string strVSTOverPres = string.Empty;
                    // The DLL name and version text are fixed here. The version text feeds both
                    // the component steps and the crypt name, so crypt + 2005 + OL gives
                    // crypt2005OL, the same name Install passes literally for its OL crypt step.
                    strOBDELIXCoreDLL = "ObroVik.OL.VSTO.2005.dll";
                    strVSTOverPres = "2005";
                    //encrypt
                    string[] pInstParams = new string[5];
                    // This is step 1 of 7. The crypt step later passes this Encrypt.exe path as
                    // its last argument, and the final step deletes the file, so these two must
                    // stay at the ends of the sequence. Each step gets a new array sized to its
                    // own argument count (five here), so no slot from a previous step carries into
                    // the next.
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ExtractFile";
                    pInstParams[3] = "encrypt";
                    pInstParams[4] = strTARGETDIR + "Encrypt.exe";
                    EntryPoint.Main(pInstParams);
                    //unregister
                    pInstParams = new string[5];
                    // Unregistration runs before the delete that follows, while the DLL still
                    // exists at strTARGETDIR plus the DLL name. The version text goes in slot 3
                    // and the full DLL path in slot 4.
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "UnInstall";
                    pInstParams[2] = "UnRegisterComponent";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    EntryPoint.Main(pInstParams);
                    //delete dll
                    pInstParams = new string[4];
                    // DeleteFile takes four slots: scope, mode, step name and a single path. Here
                    // the path is the DLL that was just unregistered.
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "UnInstall";
                    pInstParams[2] = "DeleteFile";
                    pInstParams[3] = strTARGETDIR + strOBDELIXCoreDLL;
                    EntryPoint.Main(pInstParams);
                    //actualize dispids
                    pInstParams = new string[6];
                    // This step gets the DLL path that was just deleted, plus the Encrypt.exe
                    // path, and uses the ADXOLFM scope tag instead of ANY. It must follow the
                    // delete and come before registration, which is handed the same DLL path.
                    pInstParams[0] = "ADXOLFM";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ExtractCryptFile";
                    pInstParams[3] = "crypt" + strVSTOverPres + "OL";
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    pInstParams[5] = strTARGETDIR + "Encrypt.exe";
                    EntryPoint.Main(pInstParams);
                    //register
                    pInstParams = new string[6];
                    // Registration takes a sixth slot, the directory itself, besides the DLL path.
                    // In Install the same slot receives TARGETDIR with Bin\ appended.
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "RegisterComponent";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    pInstParams[5] = strTARGETDIR;
                    EntryPoint.Main(pInstParams);
                    //Command bars
                    pInstParams = new string[5];
                    // Command bar setup takes the directory rather than a DLL path. It carries the
                    // same FM tag as the crypt step, while the unregister, delete and register
                    // steps use ANY.
                    pInstParams[0] = "ADXOLFM";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ADXMSOCommand";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR;
                    EntryPoint.Main(pInstParams);
                    //delete exe
                    pInstParams = new string[4];
                    // Deletes the Encrypt.exe from step 1, after the crypt step, its only user in
                    // this sequence, has been dispatched.
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "DeleteFile";
                    pInstParams[3] = strTARGETDIR + "Encrypt.exe";
                    EntryPoint.Main(pInstParams);
                    // Reached only after all seven steps have been dispatched, in order.
                    return true;
                }
            }
            // Covers an absent Commands key and an empty InstallDir. The read-failure path has
            // already returned false after its message box.
            return false;
        }
        /// <summary>
        /// Same seven-step update as UpdateOL, keyed on Consts.ADXXXLProductName and acting on the
        /// XL VSTO 2005 DLL, with the ADXXLFM tag and crypt name crypt2005XL. Return values and
        /// failure paths match UpdateOL: no step runs unless both the Commands key and a non-empty
        /// InstallDir are found. The four Update methods share no helper, so a change to the step
        /// order has to be made in all four.
        /// </summary>
        public static bool UpdateXL()
        {
            RegistryKey subKey = null;
            try
            {
                subKey = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                subKey = subKey.OpenSubKey(Consts.CompanyName);
                subKey = subKey.OpenSubKey(Consts.InsProdKey);
                subKey = subKey.OpenSubKey(Consts.ObroVikKey);
                subKey = subKey.OpenSubKey(Consts.PluginsKey);
                // Only this product-name constant separates the XL probe from the OL one. The key
                // path above and CommandsKey below are shared by all four Update methods.
                subKey = subKey.OpenSubKey(Consts.ADXXXLProductName);
                subKey = subKey.OpenSubKey(Consts.CommandsKey);
            }
            catch
            {
                subKey = null;
            }
            // Computed exactly as in UpdateOL: true only when every level down to Commands opened
            // without an exception.
            bool fExistXLCore = (subKey != null);
            if (subKey != null)
            {
                subKey.Close();
            }
            if (fExistXLCore)
            {
                RegistryKey subKeyProduct = null;
                try
                {
                    // The reopen stops at the product key because InstallDir is read there, not
                    // from Commands.
                    subKeyProduct = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.CompanyName);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.InsProdKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.ObroVikKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.PluginsKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.ADXXXLProductName);
                }
                catch
                {
                    subKeyProduct = null;
                }
                string strTARGETDIR = string.Empty;
                if (subKeyProduct != null)
                {
                    try
                    {
                        // An absent value converts to empty and leads to a silent false. Only an
                        // exception shows the message box.
                        strTARGETDIR = Convert.ToString(subKeyProduct.GetValue(Consts.InstallDirValue));
                    }
                    catch
                    {
                        strTARGETDIR = string.Empty;
                        System.Windows.Forms.MessageBox.Show(
                            "Unable get InstallDir value.", 
                            Consts.productFullName);
                        return false;
                    }
                }
                // The directory from the registry is appended to without adding a separator, so
                // its stored form decides whether paths such as strTARGETDIR plus Encrypt.exe land
                // inside it.
                if (strTARGETDIR != string.Empty)
                {
                    string strOBDELIXCoreDLL = string.Empty;
                    string strVSTOverPres = string.Empty;
                    // Changing this file name also changes the path used by the unregister,
                    // delete, crypt and register steps, since each of them concatenates it.
                    strOBDELIXCoreDLL = "ObroVik.XL.VSTO.2005.dll";
                    strVSTOverPres = "2005";
                    //encrypt
                    string[] pInstParams = new string[5];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ExtractFile";
                    pInstParams[3] = "encrypt";
                    pInstParams[4] = strTARGETDIR + "Encrypt.exe";
                    EntryPoint.Main(pInstParams);
                    //unregister
                    pInstParams = new string[5];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "UnInstall";
                    pInstParams[2] = "UnRegisterComponent";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    EntryPoint.Main(pInstParams);
                    //delete dll
                    pInstParams = new string[4];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "UnInstall";
                    pInstParams[2] = "DeleteFile";
                    pInstParams[3] = strTARGETDIR + strOBDELIXCoreDLL;
                    EntryPoint.Main(pInstParams);
                    //actualize dispids
                    pInstParams = new string[6];
                    // The XL crypt step uses tag ADXXLFM and the name crypt2005XL, the
                    // concatenation of crypt, 2005 and XL. It receives both the DLL path and the
                    // Encrypt.exe path.
                    pInstParams[0] = "ADXXLFM";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ExtractCryptFile";
                    pInstParams[3] = "crypt" + strVSTOverPres + "XL";
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    pInstParams[5] = strTARGETDIR + "Encrypt.exe";
                    EntryPoint.Main(pInstParams);
                    //register
                    pInstParams = new string[6];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "RegisterComponent";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    pInstParams[5] = strTARGETDIR;
                    EntryPoint.Main(pInstParams);
                    //Command bars
                    pInstParams = new string[5];
                    // Uses the same ADXXLFM tag as the crypt step. Slot 4 is the bare directory
                    // from the registry.
                    pInstParams[0] = "ADXXLFM";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ADXMSOCommand";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR;
                    EntryPoint.Main(pInstParams);
                    //delete exe
                    pInstParams = new string[4];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "DeleteFile";
                    pInstParams[3] = strTARGETDIR + "Encrypt.exe";
                    // The DeleteFile step for Encrypt.exe stays last so that the crypt step above
                    // can still use the file.
                    EntryPoint.Main(pInstParams);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same seven-step update as UpdateOL, for the product key named by
        /// Consts.ADXXWDProductName, the WD VSTO 2005 DLL, tag ADXWDFM and crypt name crypt2005WD.
        /// It returns false without dispatching anything when the Commands key or InstallDir is
        /// missing. It returns false after a message box when the read throws, and true once every
        /// step is dispatched.
        /// </summary>
        public static bool UpdateWD()
        {
            RegistryKey subKey = null;
            try
            {
                subKey = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                subKey = subKey.OpenSubKey(Consts.CompanyName);
                subKey = subKey.OpenSubKey(Consts.InsProdKey);
                subKey = subKey.OpenSubKey(Consts.ObroVikKey);
                subKey = subKey.OpenSubKey(Consts.PluginsKey);
                // The WD product key, then Commands beneath it. A missing level at either point
                // throws on null and is caught below.
                subKey = subKey.OpenSubKey(Consts.ADXXWDProductName);
                subKey = subKey.OpenSubKey(Consts.CommandsKey);
            }
            catch
            {
                subKey = null;
            }
            // False here makes the method return false at the end without touching any file or
            // registration.
            bool fExistWDCore = (subKey != null);
            if (subKey != null)
            {
                subKey.Close();
            }
            if (fExistWDCore)
            {
                RegistryKey subKeyProduct = null;
                try
                {
                    subKeyProduct = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.CompanyName);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.InsProdKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.ObroVikKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.PluginsKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.ADXXWDProductName);
                }
                catch
                {
                    subKeyProduct = null;
                }
                string strTARGETDIR = string.Empty;
                if (subKeyProduct != null)
                {
                    try
                    {
                        // Reads InstallDir from the WD product key. This is independent of the
                        // value the OL, XL and PP keys hold, so each add-in can live in its own
                        // directory.
                        strTARGETDIR = Convert.ToString(subKeyProduct.GetValue(Consts.InstallDirValue));
                    }
                    catch
                    {
                        strTARGETDIR = string.Empty;
                        System.Windows.Forms.MessageBox.Show(
                            "Unable get InstallDir value.",
                            Consts.productFullName);
                        return false;
                    }
                }
                // Only a non-empty directory starts the steps. Every path below is this value with
                // a file name appended.
                if (strTARGETDIR != string.Empty)
                {
                    string strOBDELIXCoreDLL = string.Empty;
                    string strVSTOverPres = string.Empty;
                    // The WD DLL name feeds the unregister, delete, crypt and register steps,
                    // while the version text 2005 feeds the component steps and the crypt name.
                    strOBDELIXCoreDLL = "ObroVik.WD.VSTO.2005.dll";
                    strVSTOverPres = "2005";
                    //encrypt
                    string[] pInstParams = new string[5];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ExtractFile";
                    pInstParams[3] = "encrypt";
                    pInstParams[4] = strTARGETDIR + "Encrypt.exe";
                    // Placed in the same directory as the DLL, not under a Bin subfolder, because
                    // the Update methods use the registry value directly as the folder.
                    EntryPoint.Main(pInstParams);
                    //unregister
                    pInstParams = new string[5];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "UnInstall";
                    pInstParams[2] = "UnRegisterComponent";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    EntryPoint.Main(pInstParams);
                    //delete dll
                    pInstParams = new string[4];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "UnInstall";
                    pInstParams[2] = "DeleteFile";
                    pInstParams[3] = strTARGETDIR + strOBDELIXCoreDLL;
                    EntryPoint.Main(pInstParams);
                    //actualize dispids
                    pInstParams = new string[6];
                    // Tag ADXWDFM with crypt name crypt2005WD. The DLL path here matches the one
                    // deleted just before and registered just after.
                    pInstParams[0] = "ADXWDFM";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ExtractCryptFile";
                    pInstParams[3] = "crypt" + strVSTOverPres + "WD";
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    pInstParams[5] = strTARGETDIR + "Encrypt.exe";
                    EntryPoint.Main(pInstParams);
                    //register
                    pInstParams = new string[6];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "RegisterComponent";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    pInstParams[5] = strTARGETDIR;
                    // Registration follows the crypt step so that it is handed the DLL path only
                    // after that step has run.
                    EntryPoint.Main(pInstParams);
                    //Command bars
                    pInstParams = new string[5];
                    pInstParams[0] = "ADXWDFM";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ADXMSOCommand";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR;
                    EntryPoint.Main(pInstParams);
                    //delete exe
                    pInstParams = new string[4];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "DeleteFile";
                    pInstParams[3] = strTARGETDIR + "Encrypt.exe";
                    EntryPoint.Main(pInstParams);
                    // True reports dispatch of all seven steps, not their individual results.
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same seven-step update as UpdateOL, for the product key named by
        /// Consts.ADXXPPProductName, the PP VSTO 2005 DLL, tag ADXPPFM and crypt name crypt2005PP.
        /// An absent Commands key, an empty InstallDir or a failed read stops it with false before
        /// any step runs. It returns true once every step has been dispatched.
        /// </summary>
        public static bool UpdatePP()
        {
            RegistryKey subKey = null;
            try
            {
                subKey = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                subKey = subKey.OpenSubKey(Consts.CompanyName);
                subKey = subKey.OpenSubKey(Consts.InsProdKey);
                subKey = subKey.OpenSubKey(Consts.ObroVikKey);
                subKey = subKey.OpenSubKey(Consts.PluginsKey);
                // The PP product key and its Commands subkey decide whether this update runs at
                // all.
                subKey = subKey.OpenSubKey(Consts.ADXXPPProductName);
                subKey = subKey.OpenSubKey(Consts.CommandsKey);
            }
            catch
            {
                subKey = null;
            }
            // Captured before the probe key is closed, as in the other Update methods.
            bool fExistPPCore = (subKey != null);
            if (subKey != null)
            {
                subKey.Close();
            }
            if (fExistPPCore)
            {
                RegistryKey subKeyProduct = null;
                try
                {
                    subKeyProduct = Registry.LocalMachine.OpenSubKey(Consts.SWKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.CompanyName);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.InsProdKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.ObroVikKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.PluginsKey);
                    subKeyProduct = subKeyProduct.OpenSubKey(Consts.ADXXPPProductName);
                }
                catch
                {
                    subKeyProduct = null;
                }
                string strTARGETDIR = string.Empty;
                if (subKeyProduct != null)
                {
                    try
                    {
                        // A null value gives an empty string through Convert.ToString, which the
                        // emptiness test below turns into a false return.
                        strTARGETDIR = Convert.ToString(subKeyProduct.GetValue(Consts.InstallDirValue));
                    }
                    catch
                    {
                        strTARGETDIR = string.Empty;
                        System.Windows.Forms.MessageBox.Show(
                            "Unable get InstallDir value.",
                            Consts.productFullName);
                        return false;
                    }
                }
                // From here on the method always returns true, because none of the dispatched
                // steps can stop the sequence from this method.
                if (strTARGETDIR != string.Empty)
                {
                    string strOBDELIXCoreDLL = string.Empty;
                    string strVSTOverPres = string.Empty;
                    // The PP DLL name; the version text 2005 is shared by all four Update methods.
                    strOBDELIXCoreDLL = "ObroVik.PP.VSTO.2005.dll";
                    strVSTOverPres = "2005";
                    //encrypt
                    string[] pInstParams = new string[5];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ExtractFile";
                    pInstParams[3] = "encrypt";
                    pInstParams[4] = strTARGETDIR + "Encrypt.exe";
                    // First step: Encrypt.exe in the directory from the registry. Its path is
                    // reused by the crypt step and the final delete.
                    EntryPoint.Main(pInstParams);
                    //unregister
                    pInstParams = new string[5];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "UnInstall";
                    pInstParams[2] = "UnRegisterComponent";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    EntryPoint.Main(pInstParams);
                    //delete dll
                    pInstParams = new string[4];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "UnInstall";
                    pInstParams[2] = "DeleteFile";
                    pInstParams[3] = strTARGETDIR + strOBDELIXCoreDLL;
                    EntryPoint.Main(pInstParams);
                    //actualize dispids
                    pInstParams = new string[6];
                    // Tag ADXPPFM with crypt name crypt2005PP: crypt, then 2005, then PP.
                    pInstParams[0] = "ADXPPFM";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ExtractCryptFile";
                    pInstParams[3] = "crypt" + strVSTOverPres + "PP";
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    pInstParams[5] = strTARGETDIR + "Encrypt.exe";
                    EntryPoint.Main(pInstParams);
                    //register
                    pInstParams = new string[6];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "RegisterComponent";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR + strOBDELIXCoreDLL;
                    pInstParams[5] = strTARGETDIR;
                    EntryPoint.Main(pInstParams);
                    //Command bars
                    pInstParams = new string[5];
                    // The PP command bar step gets the directory, not the DLL path, and version
                    // text 2005.
                    pInstParams[0] = "ADXPPFM";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "ADXMSOCommand";
                    pInstParams[3] = strVSTOverPres;
                    pInstParams[4] = strTARGETDIR;
                    EntryPoint.Main(pInstParams);
                    //delete exe
                    pInstParams = new string[4];
                    pInstParams[0] = "ANY";
                    pInstParams[1] = "Install";
                    pInstParams[2] = "DeleteFile";
                    pInstParams[3] = strTARGETDIR + "Encrypt.exe";
                    EntryPoint.Main(pInstParams);
                    return true;
                }
            }
            // Reached when the PP Commands key is absent or its InstallDir is empty.
            return false;
        }
        /// <summary>
        /// Reports whether a fixed Common subfolder exists under TARGETDIR\Sources. Path.Combine
        /// adds a separator when TARGETDIR lacks one, so C:\App and C:\App\ both lead to
        /// C:\App\Sources\... . Directory.Exists returns false rather than throwing for an invalid
        /// or unreadable path, so those cases also count as missing. The install methods use the
        /// result to run ExSources.exe only when the folder is absent.
        /// </summary>
        private static bool ExistsSourcesDir(string TARGETDIR)
        {
            string Path = System.IO.Path.Combine(TARGETDIR,"Sources\\OBDELIX Extensions .NET for Microsoft Word\\OBDELIXWordTaskPanesManager\\Common");
            bool result = System.IO.Directory.Exists(Path);
            return result;
        }
        /// <summary>
        /// Performs the full install for the four 2005 DLLs under TARGETDIR\Bin. It runs the
        /// ExtractFile step for Encrypt.exe, one crypt step per DLL and one for ADXOLUtils.dll,
        /// then registers components and the wizard assembly, adds wizard and command bar entries,
        /// and registers dpplg80.dll with GAC;. It then runs ExSources.exe if the sources are
        /// absent, deletes the helper executables, registers the wizard UI package, records an
        /// assembly folder and deletes the .crypt files. TARGETDIR must end with a backslash,
        /// because every path is TARGETDIR plus Bin\ and a name.
        /// </summary>
        public static void Install(string TARGETDIR)
        {
            //encrypt
            string[] pInstParams = new string[5];
            // Encrypt.exe goes under Bin here, unlike the Update methods, which use the registry
            // directory directly. Every crypt step below and the ExSources.exe command line pass
            // this same path, so it must come first and be deleted only after ExSources.exe has
            // run.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractFile";
            pInstParams[3] = "encrypt";
            pInstParams[4] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            // The per-DLL crypt steps each pair an FM tag with a crypt name of the form crypt,
            // 2005, two-letter code. They must come before the RegisterComponent steps that
            // receive the same DLL paths.
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005OL";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.OL.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            pInstParams[0] = "ADXXLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005XL";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.XL.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            pInstParams[0] = "ADXWDFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005WD";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.WD.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            pInstParams[0] = "ADXPPFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005PP";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.PP.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);

            //actualize dispids
            pInstParams = new string[6];
            // A fifth crypt step uses the bare name crypt, the ADXOLFM tag and ADXOLUtils.dll as
            // its target. Uninstall later deletes that DLL with a plain DeleteFile step.
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt";
            pInstParams[4] = TARGETDIR + "Bin\\ADXOLUtils.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);

            //compile logo files
            pInstParams = new string[4];
            // ADXOLUTILS takes four slots, the last being the Utils.dll path. Uninstall runs the
            // same step name in UnInstall mode with the same path, but under the ADXOLFM tag
            // instead of ANY.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXOLUTILS";
            pInstParams[3] = TARGETDIR + "Bin\\Utils.dll";
            EntryPoint.Main(pInstParams);

            //register
            pInstParams = new string[6];
            // Each registration passes version text 2005, the DLL path, and the Bin directory with
            // a trailing backslash in the sixth slot. The four calls differ only in the DLL name.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.OL.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.XL.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.WD.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.PP.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);

            // The wizard assembly goes through the Register step with option text COM;CODEBASE; in
            // slot 5, rather than through RegisterComponent. Uninstall removes it through an
            // UnRegisterAssembly step.
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "Register";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ADXOLWizard.2005.dll";
            pInstParams[5] = "COM;CODEBASE;";
            EntryPoint.Main(pInstParams);
            
            // VisualStudioVersion is tested as a set of flags. Masking with v2005 and comparing to
            // v2005 is true whenever that flag is present, whatever other flags are set. With both
            // v2005 and v2008 set, each FM tag gets two Wizards steps, one with 2005 and one with
            // 2008. With neither set, none of the eight conditional wizard steps runs.
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                // All eight conditional wizard steps and the unconditional CHR2005 step pass the
                // same GUID string and wizard class name. The RegisterPackage steps later pass the
                // same GUID, so a change to one must be made in all of them.
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }

            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }

            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }

            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }

            // Runs whatever the detected versions, with version text CHR2005 and only the ADXOLFM
            // tag. Uninstall removes it the same way, also without a version check.
            pInstParams = new string[6];
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "Wizards";
            pInstParams[3] = "CHR2005";
            pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
            pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
            EntryPoint.Main(pInstParams);

            // Command bar steps run for all four tags with version text 2005 and the Bin
            // directory, independent of EntryPoint.VisualStudioVersion.
            pInstParams = new string[5];
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[5];
            pInstParams[0] = "ADXXLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[5];
            pInstParams[0] = "ADXWDFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[5];
            pInstParams[0] = "ADXPPFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            // dpplg80.dll goes through the Register step with option text GAC; rather than
            // COM;CODEBASE;. Like the command bar steps, it runs on every install whatever the
            // Visual Studio flags.
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "Register";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\dpplg80.dll";
            pInstParams[5] = "GAC;";
            EntryPoint.Main(pInstParams);

            // ExSources.exe runs only when the Common folder is missing, so a repeat install over
            // existing sources skips it. The call goes through FileInstaller.Execute, not
            // EntryPoint.Main, and receives two quoted arguments.
            if (!ExistsSourcesDir(TARGETDIR))
            {
                string exPath = TARGETDIR + "Bin\\ExSources.exe";

                // TrimEnd removes trailing backslashes and quotes before the first argument is
                // wrapped in quotes. Under the usual Windows command-line rules, a backslash just
                // before a closing quote escapes that quote. For TARGETDIR C:\App\ the two
                // arguments become "C:\App" and "C:\App\Bin\Encrypt.exe"; left untrimmed, the
                // first would end in a backslash-quote pair and the arguments would be misread.
                FileInstaller.Execute(exPath, 
                    "\"" + TARGETDIR.TrimEnd(new char[] {'\\','"'}) + "\" \"" + TARGETDIR + "Bin\\Encrypt.exe\"");
            }
            //delete exe
            pInstParams = new string[4];
            // Encrypt.exe is deleted only now, after ExSources.exe, the last user of its path, has
            // been started.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //delete exe
            pInstParams = new string[4];
            // ExSources.exe is deleted whether or not it was run above.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ExSources.exe";
            EntryPoint.Main(pInstParams);
            //register packege
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                // The package step uses the 1033 subfolder under Bin and the same GUID as the
                // wizard steps. Like them it depends on the version flags, so a machine with only
                // v2008 set gets just the 2008 entry.
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "Install";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "2005";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "Install";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "2008";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            //AssemblyFolder
            pInstParams = new string[6];
            // AssemblyFolder takes a fixed label in slot 4 and the Bin directory without a
            // trailing backslash in slot 5, unlike the registration steps. Every install and
            // uninstall method passes 2005 as its version text.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "AssemblyFolder";
            pInstParams[3] = "2005";
            pInstParams[4] = "OBDELIX Extensions .NET for Microsoft Outlook";
            pInstParams[5] = TARGETDIR + "Bin";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            // The four .crypt files under Bin are deleted last, after every step that handles the
            // DLLs. Uninstall issues the same four deletions again.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.OL.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.XL.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.WD.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.PP.2005.crypt";
            EntryPoint.Main(pInstParams);
        }
        /// <summary>
        /// Runs the install sequence using four explicit flags instead of
        /// EntryPoint.VisualStudioVersion, with Express version texts such as VB2005EXPRESS, and
        /// dispatches neither the CHR2005 wizard step nor any ADXMSOCommand step. The parameters
        /// come in the order VCS2005, VB2005, VCS2008, VB2008, while the body tests VB2005 first,
        /// so callers must match them by position. Each true flag adds four Wizards steps, one per
        /// FM tag, and one RegisterPackage step. With all four flags false, only the shared steps
        /// run.
        /// </summary>
        public static void InstallExpress(string TARGETDIR, bool VCS2005, bool VB2005, bool VCS2008, bool VB2008)
        {
            //encrypt
            string[] pInstParams = new string[5];
            // Same Encrypt.exe path under Bin as Install. The crypt steps and the ExSources.exe
            // call below depend on it, and its DeleteFile step follows them.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractFile";
            pInstParams[3] = "encrypt";
            pInstParams[4] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005OL";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.OL.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            pInstParams[0] = "ADXXLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005XL";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.XL.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            pInstParams[0] = "ADXWDFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005WD";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.WD.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            pInstParams[0] = "ADXPPFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005PP";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.PP.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);

            //actualize dispids
            pInstParams = new string[6];
            // The ADXOLUtils.dll crypt step and the ADXOLUTILS step keep the same order as in
            // Install: after the four per-DLL crypt steps and before registration.
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt";
            pInstParams[4] = TARGETDIR + "Bin\\ADXOLUtils.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //compile logo files
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXOLUTILS";
            pInstParams[3] = TARGETDIR + "Bin\\Utils.dll";
            EntryPoint.Main(pInstParams);

            //register
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.OL.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.XL.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.WD.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.PP.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);

            // The wizard assembly is registered with COM;CODEBASE; before any Express wizard step,
            // whichever flags are set.
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "Register";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ADXOLWizard.2005.dll";
            pInstParams[5] = "COM;CODEBASE;";
            EntryPoint.Main(pInstParams);

            // Each flag block sends the same GUID and wizard class through all four FM tags,
            // changing only the version text. With VB2005 and VCS2008 true, for example, eight
            // Wizards steps run: four with VB2005EXPRESS and four with VCS2008EXPRESS.
            if (VB2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2005EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2005EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2005EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2005EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            // VCS2005 tags its four steps VCS2005EXPRESS. It is the first parameter but the second
            // block to run.
            if (VCS2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2005EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2005EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2005EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2005EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            if (VB2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2008EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2008EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2008EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2008EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            if (VCS2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2008EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2008EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2008EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[6];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2008EXPRESS";
                pInstParams[4] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOL2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            // dpplg80.dll is registered with GAC; here regardless of the flags, just as in
            // Install.
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "Register";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\dpplg80.dll";
            pInstParams[5] = "GAC;";
            EntryPoint.Main(pInstParams);

            // Same guard and quoted arguments as in Install. The trimmed first argument keeps a
            // trailing backslash from escaping its closing quote.
            if (!ExistsSourcesDir(TARGETDIR))
            {
                string exPath = TARGETDIR + "Bin\\ExSources.exe";

                FileInstaller.Execute(exPath, 
                    "\"" + TARGETDIR.TrimEnd(new char[] {'\\','"'}) + "\" \"" + TARGETDIR + "Bin\\Encrypt.exe\"");
            }
            //delete exe
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //delete exe
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ExSources.exe";
            EntryPoint.Main(pInstParams);
            //register packege
            if (VB2005)
            {
                // One RegisterPackage step per true flag, each with the 1033 wizard UI DLL and the
                // same GUID as the wizard steps above.
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "Install";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "VB2005EXPRESS";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            if (VCS2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "Install";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "VCS2005EXPRESS";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            if (VB2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "Install";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "VB2008EXPRESS";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            if (VCS2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "Install";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "VCS2008EXPRESS";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            //AssemblyFolder
            pInstParams = new string[6];
            // The assembly folder entry uses version text 2005 even when only 2008 Express flags
            // are set, because it does not depend on any flag.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "AssemblyFolder";
            pInstParams[3] = "2005";
            pInstParams[4] = "OBDELIX Extensions .NET for Microsoft Outlook";
            pInstParams[5] = TARGETDIR + "Bin";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            // Deletes the four .crypt files for the non-VSTO DLLs. These are the same names that
            // Install and Uninstall handle.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.OL.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.XL.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.WD.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.PP.2005.crypt";
            EntryPoint.Main(pInstParams);
        }
        /// <summary>
        /// Installs the VSTO build with the same kinds of steps as Install, on the four VSTO 2005
        /// DLLs. It registers ADXOLWizard.VSTO.2005.dll with COM;CODEBASE; and a wizards assembly
        /// with GAC;, adds a VSTOWizards step when v2008 is set, and uses a second GUID string and
        /// wizard class for the wizard and package steps. There is no crypt step for ADXOLUtils.dll
        /// and no CHR2005 wizard step, and ADXOLUTILS runs after registration. TARGETDIR must end
        /// with a backslash.
        /// </summary>
        public static void InstallVSTO(string TARGETDIR)
        {
            //encrypt
            string[] pInstParams = new string[5];
            // Encrypt.exe under Bin comes first because all four crypt steps and the ExSources.exe
            // call take its path.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractFile";
            pInstParams[3] = "encrypt";
            pInstParams[4] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            // The crypt names stay crypt2005OL through crypt2005PP, the same as in Install. Only
            // the target paths change to the VSTO DLL names.
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005OL";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.OL.VSTO.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            pInstParams[0] = "ADXXLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005XL";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.XL.VSTO.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            pInstParams[0] = "ADXWDFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005WD";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.WD.VSTO.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //actualize dispids
            pInstParams = new string[6];
            pInstParams[0] = "ADXPPFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ExtractCryptFile";
            pInstParams[3] = "crypt2005PP";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.PP.VSTO.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);

            //register
            pInstParams = new string[6];
            // Registration runs directly after the crypt steps, each given a VSTO DLL path and the
            // Bin directory.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.OL.VSTO.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.XL.VSTO.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.WD.VSTO.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "RegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.PP.VSTO.2005.dll";
            pInstParams[5] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);

            //compile logo files
            pInstParams = new string[4];
            // Here ADXOLUTILS follows registration, whereas Install runs it before; moving it
            // changes its position relative to the RegisterComponent steps.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXOLUTILS";
            pInstParams[3] = TARGETDIR + "Bin\\Utils.dll";
            EntryPoint.Main(pInstParams);

            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "Register";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ADXOLWizard.VSTO.2005.dll";
            pInstParams[5] = "COM;CODEBASE;";
            EntryPoint.Main(pInstParams);

            // The wizards assembly is registered with GAC; and is removed in UninstallVSTO through
            // UnRegisterComponent.
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "Register";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.Extensions.Wizards.2005.dll";
            pInstParams[5] = "GAC;";
            EntryPoint.Main(pInstParams);

            // VSTOWizards carries only four slots and runs only when v2008 is set. No matching
            // step exists for 2005.
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ANY";
                pInstParams[1] = "Install";
                pInstParams[2] = "VSTOWizards";
                pInstParams[3] = "2008";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                // This GUID string and the class ADXOLVSTO2005.NewFolderFormWizard differ from
                // those in Install. The package steps further down pass the same GUID.
                pInstParams[4] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOLVSTO2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                pInstParams[4] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOLVSTO2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }

            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                pInstParams[4] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOLVSTO2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                pInstParams[4] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOLVSTO2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }

            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                pInstParams[4] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOLVSTO2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                pInstParams[4] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOLVSTO2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }

            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                pInstParams[4] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOLVSTO2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "Install";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                pInstParams[4] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                pInstParams[5] = "ADXOLVSTO2005.NewFolderFormWizard";
                EntryPoint.Main(pInstParams);
            }

            // Command bar steps run for all four tags whatever the version flags, each given
            // version text 2005 and the Bin directory.
            pInstParams = new string[5];
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[5];
            pInstParams[0] = "ADXXLFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[5];
            pInstParams[0] = "ADXWDFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[5];
            pInstParams[0] = "ADXPPFM";
            pInstParams[1] = "Install";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\";
            EntryPoint.Main(pInstParams);

            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "Register";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\dpplg80.dll";
            pInstParams[5] = "GAC;";
            EntryPoint.Main(pInstParams);

            // Same sources check and ExSources.exe call as in Install. It runs before Encrypt.exe
            // is deleted, because Encrypt.exe is its second argument.
            if (!ExistsSourcesDir(TARGETDIR))
            {
                string exPath = TARGETDIR + "Bin\\ExSources.exe";

                FileInstaller.Execute(exPath, 
                    "\"" + TARGETDIR.TrimEnd(new char[] {'\\','"'}) + "\" \"" + TARGETDIR + "Bin\\Encrypt.exe\"");
            }
            //delete exe
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //delete exe
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ExSources.exe";
            EntryPoint.Main(pInstParams);
            //AssemblyFolder
            pInstParams = new string[6];
            // Here the assembly folder step comes before the package steps, the reverse of
            // Install. It passes the same label and Bin path.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "AssemblyFolder";
            pInstParams[3] = "2005";
            pInstParams[4] = "OBDELIX Extensions .NET for Microsoft Outlook";
            pInstParams[5] = TARGETDIR + "Bin";
            EntryPoint.Main(pInstParams);

            //register packege
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                // The package steps use the 1033 wizard UI DLL with the VSTO GUID, gated on the
                // v2005 and v2008 flags.
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "Install";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "2005";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "Install";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "2008";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            //delete dll
            pInstParams = new string[4];
            // The VSTO .crypt files are deleted last. These names differ from the ones Install
            // deletes.
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.OL.VSTO.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.XL.VSTO.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.WD.VSTO.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "Install";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.PP.VSTO.2005.crypt";
            EntryPoint.Main(pInstParams);
        }

        /// <summary>
        /// Reverses Install. It unregisters and deletes the four 2005 DLLs, deletes ADXOLUtils.dll,
        /// unregisters the wizard assembly, removes the Wizards, CHR2005 and command bar entries,
        /// unregisters dpplg80.dll and deletes Encrypt.exe. It then removes the package and
        /// assembly folder entries, deletes the .crypt files, the Sources tree and the QDemo and
        /// Images folders, and finally handles the wizard DLL and Utils.dll. The version-gated
        /// steps read EntryPoint.VisualStudioVersion as Install does, so the flags need to match
        /// install time for every entry to be reached.
        /// </summary>
        public static void Uninstall(string TARGETDIR)
        {
            //unregister
            string[] pInstParams = new string[5];
            // All four DLLs are unregistered before any of them is deleted, so each
            // UnRegisterComponent step still finds its file.
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.OL.2005.dll";
            EntryPoint.Main(pInstParams);
            //unregister
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.XL.2005.dll";
            EntryPoint.Main(pInstParams);
            //unregister
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.WD.2005.dll";
            EntryPoint.Main(pInstParams);
            //unregister
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.PP.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            // The DLL deletions follow the unregister block. Each is a four-slot DeleteFile step
            // with a full path under Bin.
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.OL.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.XL.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.WD.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.PP.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ADXOLUtils.dll";
            EntryPoint.Main(pInstParams);

            // The wizard assembly registered through Register with COM;CODEBASE; is removed
            // through UnRegisterAssembly, given the version text and path.
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterAssembly";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ADXOLWizard.2005.dll";
            EntryPoint.Main(pInstParams);

            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                // UnInstall Wizards steps carry only four slots: there is no GUID or class name,
                // only the FM tag and the version text. The same flag tests as in Install decide
                // which of the eight run.
                pInstParams = new string[4];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                EntryPoint.Main(pInstParams);
            }

            // The CHR2005 entry is removed unconditionally, matching its unconditional install.
            pInstParams = new string[4];
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "Wizards";
            pInstParams[3] = "CHR2005";
            EntryPoint.Main(pInstParams);

            // Command bar removal needs only the tag and version text, not the Bin directory that
            // the install step received.
            pInstParams = new string[4];
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ADXXLFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ADXWDFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ADXPPFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            EntryPoint.Main(pInstParams);

            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\dpplg80.dll";
            EntryPoint.Main(pInstParams);

            // Encrypt.exe is deleted here in case it remains from an install.
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //UnregisterPackeage
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                // Package removal reuses the RegisterPackage step name with UnInstall in slot 1,
                // plus the same DLL path and GUID that Install passed.
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "2005";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "2008";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            //AssemblyFolder
            pInstParams = new string[6];
            // AssemblyFolder in UnInstall mode gets the same label and Bin path that Install
            // recorded.
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "AssemblyFolder";
            pInstParams[3] = "2005";
            pInstParams[4] = "OBDELIX Extensions .NET for Microsoft Outlook";
            pInstParams[5] = TARGETDIR + "Bin";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.OL.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.XL.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.WD.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.PP.2005.crypt";
            EntryPoint.Main(pInstParams);

            // Each named subfolder of Sources is removed with its contents through FileInstaller,
            // then Sources itself through DeleteDir. The parent goes last, after its four
            // subfolders.
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft Outlook");
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft Excel");
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft Word");
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft PowerPoint");
            FileInstaller.DeleteDir(TARGETDIR + "Sources");

            // QDemo and Images are removed through the DeleteDir step of EntryPoint.Main, rather
            // than through FileInstaller like the Sources folders above.
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteDir";
            pInstParams[3] = TARGETDIR + "QDemo";
            EntryPoint.Main(pInstParams);

            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteDir";
            pInstParams[3] = TARGETDIR + "Images";
            EntryPoint.Main(pInstParams);

            //delete dll
            pInstParams = new string[5];
            // This DeleteFile step for the wizard DLL carries five slots, with 2005 in slot 3 and
            // the path in slot 4, unlike the four-slot DeleteFile steps elsewhere.
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ADXOLWizard.2005.dll";
            EntryPoint.Main(pInstParams);
            // ADXOLUTILS in UnInstall mode runs under the ADXOLFM tag with the Utils.dll path, as
            // the final step.
            pInstParams = new string[4];
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXOLUTILS";
            pInstParams[3] = TARGETDIR + "Bin\\Utils.dll";
            EntryPoint.Main(pInstParams);
        }
        /// <summary>
        /// Reverses InstallExpress using the same four flags in the same positional order. Each
        /// true flag removes four Wizards entries and one package entry for its Express version
        /// text. It removes no CHR2005 or command bar entries, and it unregisters the wizard
        /// assembly near the end, after the folder deletions. The flags need to match those given
        /// at install time, because a flag left false skips its entries.
        /// </summary>
        public static void UninstallExpress(string TARGETDIR, bool VCS2005, bool VB2005, bool VCS2008, bool VB2008)
        {
            //unregister
            string[] pInstParams = new string[5];
            // The unregister-then-delete order for the four 2005 DLLs and ADXOLUtils.dll matches
            // Uninstall.
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.OL.2005.dll";
            EntryPoint.Main(pInstParams);
            //unregister
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.XL.2005.dll";
            EntryPoint.Main(pInstParams);
            //unregister
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.WD.2005.dll";
            EntryPoint.Main(pInstParams);
            //unregister
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.PP.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.OL.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.XL.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.WD.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.PP.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ADXOLUtils.dll";
            EntryPoint.Main(pInstParams);

            // The VB2005 block removes the four tag entries with VB2005EXPRESS. Like all UnInstall
            // Wizards steps, it passes no GUID.
            if (VB2005)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2005EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2005EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2005EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2005EXPRESS";
                EntryPoint.Main(pInstParams);
            }
            if (VCS2005)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2005EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2005EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2005EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2005EXPRESS";
                EntryPoint.Main(pInstParams);
            }
            if (VB2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2008EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2008EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2008EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VB2008EXPRESS";
                EntryPoint.Main(pInstParams);
            }
            if (VCS2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2008EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2008EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2008EXPRESS";
                EntryPoint.Main(pInstParams);
                pInstParams = new string[4];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "VCS2008EXPRESS";
                EntryPoint.Main(pInstParams);
            }

            // dpplg80.dll and Encrypt.exe are handled without any flag check, just as in
            // Uninstall.
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\dpplg80.dll";
            EntryPoint.Main(pInstParams);

            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //UnregisterPackeage
            if (VB2005)
            {
                // One package removal per true flag, each with the same GUID and wizard UI path
                // that InstallExpress registered.
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "VB2005EXPRESS";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            if (VCS2005)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "VCS2005EXPRESS";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            if (VB2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "VB2008EXPRESS";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            if (VCS2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "VCS2008EXPRESS";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-1005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            //AssemblyFolder
            pInstParams = new string[6];
            // The assembly folder entry is removed with version text 2005, independent of the
            // Express flags.
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "AssemblyFolder";
            pInstParams[3] = "2005";
            pInstParams[4] = "OBDELIX Extensions .NET for Microsoft Outlook";
            pInstParams[5] = TARGETDIR + "Bin";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.OL.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.XL.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.WD.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.PP.2005.crypt";
            EntryPoint.Main(pInstParams);

            // The Sources subfolders, then the Sources folder itself, are removed before QDemo and
            // Images, in the same order as Uninstall.
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft Outlook");
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft Excel");
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft Word");
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft PowerPoint");
            FileInstaller.DeleteDir(TARGETDIR + "Sources");

            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteDir";
            pInstParams[3] = TARGETDIR + "QDemo";
            EntryPoint.Main(pInstParams);

            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteDir";
            pInstParams[3] = TARGETDIR + "Images";
            EntryPoint.Main(pInstParams);

            //unregister
            pInstParams = new string[5];
            // In this method the wizard assembly is unregistered only after the folder deletions,
            // not right after the DLL deletions.
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterAssembly";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ADXOLWizard.2005.dll";
            EntryPoint.Main(pInstParams);

            // The final step, ADXOLUTILS in UnInstall mode under the ADXOLFM tag, is given the
            // Utils.dll path.
            pInstParams = new string[4];
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXOLUTILS";
            pInstParams[3] = TARGETDIR + "Bin\\Utils.dll";
            EntryPoint.Main(pInstParams);
        }

        /// <summary>
        /// Reverses InstallVSTO. It unregisters and deletes the four VSTO DLLs, unregisters the
        /// VSTO wizard assembly and the wizards assembly, and removes the VSTOWizards entry when
        /// v2008 is set. It then removes the per-tag Wizards and command bar entries, unregisters
        /// dpplg80.dll and deletes Encrypt.exe. Next come the package entries under the VSTO GUID,
        /// the assembly folder, the VSTO .crypt files, the Sources tree, QDemo and Images, and
        /// finally Utils.dll.
        /// </summary>
        public static void UninstallVSTO(string TARGETDIR)
        {
            //unregister
            string[] pInstParams = new string[5];
            // The four VSTO DLLs are all unregistered before any is deleted, so each unregister
            // step still finds its file.
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.OL.VSTO.2005.dll";
            EntryPoint.Main(pInstParams);
            //unregister
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.XL.VSTO.2005.dll";
            EntryPoint.Main(pInstParams);
            //unregister
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.WD.VSTO.2005.dll";
            EntryPoint.Main(pInstParams);
            //unregister
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.PP.VSTO.2005.dll";
            EntryPoint.Main(pInstParams);

            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.OL.VSTO.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.XL.VSTO.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.WD.VSTO.2005.dll";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.PP.VSTO.2005.dll";
            EntryPoint.Main(pInstParams);

            // ADXOLWizard.VSTO.2005.dll, registered with COM;CODEBASE; in InstallVSTO, is removed
            // through UnRegisterAssembly.
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterAssembly";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ADXOLWizard.VSTO.2005.dll";
            EntryPoint.Main(pInstParams);

            // The wizards assembly, registered with GAC; in InstallVSTO, is passed here to
            // UnRegisterComponent with its Bin path.
            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\ObroVik.Extensions.Wizards.2005.dll";
            EntryPoint.Main(pInstParams);

            // The VSTOWizards removal is gated on v2008, matching its install step, and carries no
            // path.
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ANY";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "VSTOWizards";
                pInstParams[3] = "2008";
                EntryPoint.Main(pInstParams);
            }

            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXOLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXXLFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXWDFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2005";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[4];
                pInstParams[0] = "ADXPPFM";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "Wizards";
                pInstParams[3] = "2008";
                EntryPoint.Main(pInstParams);
            }

            // Command bar entries for all four tags are removed with version text 2005, whatever
            // the version flags.
            pInstParams = new string[4];
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ADXXLFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ADXWDFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ADXPPFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXMSOCommand";
            pInstParams[3] = "2005";
            EntryPoint.Main(pInstParams);

            pInstParams = new string[5];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "UnRegisterComponent";
            pInstParams[3] = "2005";
            pInstParams[4] = TARGETDIR + "Bin\\dpplg80.dll";
            EntryPoint.Main(pInstParams);

            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\Encrypt.exe";
            EntryPoint.Main(pInstParams);
            //UnregisterPackeage
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2005) == VisualStudioVersion.v2005)
            {
                // Package removal passes the VSTO GUID, not the one used by Uninstall. Both are
                // gated on the same version flags as in InstallVSTO.
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "2005";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            if ((EntryPoint.VisualStudioVersion & VisualStudioVersion.v2008) == VisualStudioVersion.v2008)
            {
                pInstParams = new string[6];
                pInstParams[0] = "ANY";
                pInstParams[1] = "UnInstall";
                pInstParams[2] = "RegisterPackage";
                pInstParams[3] = "2008";
                pInstParams[4] = TARGETDIR + "Bin\\1033\\ADXOLWizardUI.dll";
                pInstParams[5] = "{ADE6F0D5-2005-406d-B0BF-F9879F000005}";
                EntryPoint.Main(pInstParams);
            }
            //AssemblyFolder
            pInstParams = new string[6];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "AssemblyFolder";
            pInstParams[3] = "2005";
            pInstParams[4] = "OBDELIX Extensions .NET for Microsoft Outlook";
            pInstParams[5] = TARGETDIR + "Bin";
            EntryPoint.Main(pInstParams);
            //delete dll
            pInstParams = new string[4];
            // Deletes the VSTO .crypt names, the same ones InstallVSTO deletes at its end.
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.OL.VSTO.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.XL.VSTO.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.WD.VSTO.2005.crypt";
            EntryPoint.Main(pInstParams);
            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteFile";
            pInstParams[3] = TARGETDIR + "Bin\\ObroVik.PP.VSTO.2005.crypt";
            EntryPoint.Main(pInstParams);

            // Same Sources teardown as in the other uninstall methods: the four subfolders first,
            // then the parent folder.
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft Outlook");
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft Excel");
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft Word");
            FileInstaller.DeleteDirWithFiles(TARGETDIR + "Sources\\OBDELIX Extensions .NET for Microsoft PowerPoint");
            FileInstaller.DeleteDir(TARGETDIR + "Sources");

            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteDir";
            pInstParams[3] = TARGETDIR + "QDemo";
            EntryPoint.Main(pInstParams);

            pInstParams = new string[4];
            pInstParams[0] = "ANY";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "DeleteDir";
            pInstParams[3] = TARGETDIR + "Images";
            EntryPoint.Main(pInstParams);

            // Ends with ADXOLUTILS in UnInstall mode under the ADXOLFM tag, given the Utils.dll
            // path.
            pInstParams = new string[4];
            pInstParams[0] = "ADXOLFM";
            pInstParams[1] = "UnInstall";
            pInstParams[2] = "ADXOLUTILS";
            pInstParams[3] = TARGETDIR + "Bin\\Utils.dll";
            EntryPoint.Main(pInstParams);
        }
    }
}
