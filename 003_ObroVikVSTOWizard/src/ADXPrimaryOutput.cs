/*
 * Inspects and registers an add-in assembly from inside a separate application domain, which it
 * reaches as a MarshalByRefObject proxy. RegisterPrimaryOutput loads the assembly and finds the
 * first public class whose direct base type names a supported host. It creates that class and,
 * through reflection on the instance, clears and optionally rewrites the host's per-user registry
 * entries or code access security policy. ExaminePrimaryOutput reads identity data, product and
 * company names, a host flag and, on request, a dependency list gathered recursively by
 * ScanDependencies. Both public methods return a failure as an Exception instead of throwing it,
 * and ScanDependencies keeps its visited names in checkList across calls.
 */
namespace ObroVik.VSTO.Wizard
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Reflection;
    using System.IO;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Policy;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    internal class ADXPrimaryOutput:MarshalByRefObject
    {
        /// <summary>
        /// Culture used by CompareADXStrings for its case-insensitive comparison; being invariant,
        /// the result does not depend on the machine's locale.
        /// </summary>
        private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
        /// <summary>
        /// Set only by SetHandle; null until then.
        /// </summary>
        private MainWindow mainWindow = null;
        /// <summary>
        /// Assembly simple names already walked by ScanDependencies, mapped to their locations. It
        /// lives as long as this instance, so an assembly reached again through another reference
        /// is not scanned twice and reference cycles end.
        /// </summary>
        private SortedList checkList = new SortedList();

        public ADXPrimaryOutput()
        {
        }

        /// <summary>
        /// Wraps the caller's native window handle so it can be used wherever an IWin32Window owner
        /// is expected.
        /// </summary>
        public void SetHandle(int handle)
        {
            mainWindow = new MainWindow(handle);
        }

        /// <summary>
        /// Returns true when the two strings are equal ignoring case under the invariant culture,
        /// so "Outlook" and "OUTLOOK" match.
        /// </summary>
        private bool CompareADXStrings(string str1, string str2)
        {
            if (String.Compare(str1, str2, true, wizardLocalization) == 0) return true;
            else return false;
        }

        /// <summary>
        /// Returns null on success, or an Exception carrying only the message of what failed, so
        /// the caller in the other domain decides whether to throw. opMode 1 also writes new
        /// registration data; any other value only removes old data. useCasPol chooses between code
        /// access security policy and the registry for that cleanup and writing.
        /// </summary>
        public Exception RegisterPrimaryOutput(string primaryOutput, int opMode, bool useCasPol)
        {
            string superType;
            // Set for the Excel and Word module bases; such add-ins skip all registry cleanup and
            // writing below.
            bool noSecurity = false;
            Assembly attributes = null;
            Exception result = null;
            // Stays ohaUnknown until a class matches; it is not reset for each type, but the loop
            // stops at the first match.
            ADXOfficeHostApp app = ADXOfficeHostApp.ohaUnknown;

            try
            {
                attributes = Assembly.LoadFrom(primaryOutput);
                if (attributes != null)
                {
                    object m = null;
                    foreach (Type current in attributes.GetTypes())
                    {
                        // Only public classes are candidates; the first one whose base type
                        // matches ends the scan at the break below.
                        if (current.IsPublic && current.IsClass)
                        {
                            try
                            {
                                // Matching uses the direct base type's full name, so a class that
                                // reaches a supported base through an intermediate class is not
                                // recognised.
                                superType = current.BaseType.FullName;
                                if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXOutlookAddin")) { app = ADXOfficeHostApp.ohaOutlook; }
                                else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXOutlookModule")) { app = ADXOfficeHostApp.ohaOutlook; }
                                else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXExcelAddin")) { app = ADXOfficeHostApp.ohaExcel; }
                                else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXExcelModule")) { app = ADXOfficeHostApp.ohaExcel; noSecurity = true; }
                                else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXWordAddin")) { app = ADXOfficeHostApp.ohaWord; }
                                else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXWordModule")) { app = ADXOfficeHostApp.ohaWord; noSecurity = true; }
                                else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXPowerPointAddin")) { app = ADXOfficeHostApp.ohaPowerPoint; }
                                else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXVisioAddin")) { app = ADXOfficeHostApp.ohaVisio; }
                                else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXInfoPathAddin")) { app = ADXOfficeHostApp.ohaInfoPath; }
                                else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXMSProjectAddin")) { app = ADXOfficeHostApp.ohaProject; }

                                if (app != ADXOfficeHostApp.ohaUnknown)
                                {
                                    // The add-in class is created through its parameterless
                                    // constructor; the finally block below disposes it by
                                    // reflection even if a later step throws.
                                    m = Activator.CreateInstance(current);
                                    if (m != null)
                                    {
                                        // Format "B" gives the braced GUID, which is then
                                        // upper-cased, so fullAddinName looks like
                                        // "{XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX} MyAddin", with
                                        // the assembly's simple name after the space; it names the
                                        // code group in the policy calls.
                                        string addinGuid = m.GetType().GUID.ToString("B").ToUpper();
                                        string fullAddinName = addinGuid + " " + attributes.GetName().Name;
                                        // GetProgID is invoked by name through reflection; its
                                        // result names the add-in's registry key under the host.
                                        string progID = Convert.ToString(m.GetType().InvokeMember("GetProgID", BindingFlags.InvokeMethod, null, m, null));
                                        if (useCasPol)
                                        {
                                            // Removes any earlier code group with the same name
                                            // before a new one may be added; any failure here,
                                            // such as there being no such group, is ignored.
                                            try { CaspolSecurityPolicyCreator.RemoveSecurityPolicy(false, fullAddinName); }
                                            catch { }
                                        }
                                        else
                                        {
                                            if (noSecurity == false)
                                            {
                                                string path = String.Empty;
                                                // Reads the add-in's own registered manifest
                                                // location with the key opened read-only. For
                                                // "C:\Addins\MyAddin.vsto|vstolocal" the suffix is
                                                // removed and the directory "C:\Addins" is kept;
                                                // path stays empty if the key or value is missing,
                                                // which skips the cleanup.
                                                using (ADXRegistry rKey = ADXRegistry.CurrentUser.OpenKey(NativeMethods.GetVSTORegKey(app, progID), false))
                                                {
                                                    if (rKey.CurrentKey != null)
                                                    {
                                                        path = (string)rKey.CurrentKey.GetValue("Manifest", String.Empty);
                                                        if (String.IsNullOrEmpty(path) == false)
                                                        {
                                                            path = path.Replace("|vstolocal", String.Empty);
                                                            path = Path.GetDirectoryName(path);
                                                        }
                                                    }
                                                }
                                                if (String.IsNullOrEmpty(path) == false)
                                                {
                                                    ArrayList guidList = new ArrayList();
                                                    // Opens the host's VSTO key itself (empty subkey
                                                    // name) and collects every other add-in key whose
                                                    // manifest sits in the same directory; the add-in's
                                                    // own key is excluded by the ProgID comparison.
                                                    using (ADXRegistry rKey = ADXRegistry.CurrentUser.OpenKey(NativeMethods.GetVSTORegKey(app, String.Empty), false))
                                                    {
                                                        if (rKey.CurrentKey != null)
                                                        {
                                                            string[] subKeyNames = rKey.CurrentKey.GetSubKeyNames();
                                                            for (int i = 0; i < subKeyNames.Length; i++)
                                                            {
                                                                if (NativeMethods.CompareADXStrings(subKeyNames[i], progID) == false)
                                                                {
                                                                    using (ADXRegistry rKey1 = ADXRegistry.CurrentUser.OpenKey(NativeMethods.GetVSTORegKey(app, subKeyNames[i]), false))
                                                                    {
                                                                        if (rKey1.CurrentKey != null)
                                                                        {
                                                                            string manifestPath = (string)rKey1.CurrentKey.GetValue("Manifest", String.Empty);
                                                                            if (String.IsNullOrEmpty(manifestPath) == false)
                                                                            {
                                                                                manifestPath = manifestPath.Replace("|vstolocal", String.Empty);
                                                                                manifestPath = Path.GetDirectoryName(manifestPath);
                                                                                // Directories are compared ignoring case.
                                                                                if (NativeMethods.CompareADXStrings(manifestPath, path)) 
                                                                                {
                                                                                    guidList.Add(subKeyNames[i]);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // Deleting happens only after enumeration has
                                                    // finished, each time with the parent key opened
                                                    // writable; DeleteSubKey with false does not throw
                                                    // when the key is already gone.
                                                    if (guidList.Count > 0)
                                                    {
                                                        for (int i = 0; i < guidList.Count; i++)
                                                        {
                                                            using (ADXRegistry rKey = ADXRegistry.CurrentUser.OpenKey(NativeMethods.GetVSTORegKey(app, String.Empty), true))
                                                            {
                                                                if (rKey.CurrentKey != null)
                                                                {
                                                                    rKey.CurrentKey.DeleteSubKey((string)guidList[i], false);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // The registration step runs after cleanup, and only for
                                        // opMode 1.
                                        if (opMode == 1)
                                        {
                                            // Adds a code group for the assembly file under
                                            // fullAddinName, described by the assembly name and
                                            // the file name.
                                            if (useCasPol) CaspolSecurityPolicyCreator.AddSecurityPolicy(m, false, fullAddinName, attributes.GetName().Name + " - code group.",
                                                primaryOutput, Path.GetFileNameWithoutExtension(primaryOutput), Path.GetFileName(primaryOutput) + " - code group.");

                                            if (noSecurity == false)
                                            {
                                                // LoadBehavior, Description and AddinName are read
                                                // by name as properties of the instance; a missing
                                                // property throws here, outside the inner try, and
                                                // fails the whole call.
                                                int loadBehavior = Convert.ToInt32(m.GetType().InvokeMember("LoadBehavior", BindingFlags.GetProperty, null, m, null));
                                                string description = Convert.ToString(m.GetType().InvokeMember("Description", BindingFlags.GetProperty, null, m, null));
                                                string friendlyName = Convert.ToString(m.GetType().InvokeMember("AddinName", BindingFlags.GetProperty, null, m, null));
                                                try
                                                {

                                                    using (ADXRegistry rKey = ADXRegistry.CurrentUser.OpenKey(NativeMethods.GetVSTORegKey(app, progID), true))
                                                    {
                                                        if (rKey.CurrentKey != null)
                                                        {
                                                            // Empty values fall back to the ProgID: an empty
                                                            // description for ProgID "MyAddin.Connect" becomes
                                                            // "MyAddin.Connect  -- an addin created with VSTO
                                                            // technology". Errors while writing are swallowed by
                                                            // the empty catch.
                                                            rKey.CurrentKey.SetValue("FriendlyName", friendlyName != String.Empty ? friendlyName : progID);
                                                            rKey.CurrentKey.SetValue("Description", description != String.Empty ? description : progID + "  -- an addin created with VSTO technology");
                                                            rKey.CurrentKey.SetValue("LoadBehavior", loadBehavior);
                                                        }
                                                    }
                                                }
                                                catch { }
                                            }
                                        }
                                    }
                                    // Only the first matching class is handled.
                                    break;
                                }
                            }
                            finally
                            {
                                // Disposes the instance by invoking its Dispose method by name,
                                // then clears m so that the finally block for any later type does
                                // nothing.
                                if (m != null)
                                {
                                    m.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, m, null);
                                    m = null;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Keeps only the message; the exception type, inner exception and stack trace are
                // dropped.
                result = new Exception(e.Message);
            }
            finally
            {
                attributes = null;
            }
            
            return result;
        }

        /// <summary>
        /// Fills the ref arguments from the assembly at assemblyfile. publicToken and dependencies
        /// are appended to, so callers pass them in empty. apps is left unchanged when no class
        /// matches. Returns null, or an Exception carrying the failure message.
        /// </summary>
        public Exception ExaminePrimaryOutput(bool scanDependencies, string assemblyfile, ref string processor, ref string version, ref string publicToken, ref string culture, ref string dependencies, ref string appName, ref string publisher, ref int apps)
        {
            Exception result = null;
            Assembly a = null;
            try
            {
                a = Assembly.LoadFrom(assemblyfile);
                if (a != null)
                {
                    processor = a.GetName().ProcessorArchitecture.ToString();
                    version = a.GetName().Version.ToString(4);
                    // Each byte becomes two lowercase hex digits, and bytes of 0x0f and below get
                    // a leading zero, so bytes 0x0a and 0xb7 give "0ab7". An unsigned assembly
                    // yields an empty token.
                    byte[] key = a.GetName().GetPublicKeyToken();
                    for (int i = 0; i < key.Length; i++)
                    {
                        if (key[i] > 0x0f) publicToken = publicToken + key[i].ToString("x");
                        else publicToken = publicToken + "0" + key[i].ToString("x");
                    }
                    culture = a.GetName().CultureInfo.Name;
                    // An assembly with the invariant culture has an empty culture name, which is
                    // reported as "neutral".
                    if (String.IsNullOrEmpty(culture)) culture = "neutral";
                    // Only the first AssemblyProductAttribute and the first
                    // AssemblyCompanyAttribute are read; without them, appName and publisher keep
                    // their incoming values.
                    object[] attributes = a.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if (attributes.Length > 0)
                    {
                        if (attributes[0] is AssemblyProductAttribute)
                        {
                            appName = (attributes[0] as AssemblyProductAttribute).Product;
                        }
                    }
                    attributes = a.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    if (attributes.Length > 0)
                    {
                        if (attributes[0] is AssemblyCompanyAttribute)
                        {
                            publisher = (attributes[0] as AssemblyCompanyAttribute).Company;
                        }
                    }

                    string superType;
                    foreach (Type current in a.GetTypes())
                    {
                        if (current.IsClass)
                        {
                            // Classes without a base type are skipped before FullName is read.
                            if (current.BaseType == null) continue;
                            superType = current.BaseType.FullName;
                            // Each supported base sets apps to one host flag: Excel 0x0001, Word
                            // 0x0002, Outlook 0x0004, PowerPoint 0x0008, Project 0x0020, Visio
                            // 0x0100 and InfoPath 0x0400.
                            if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXOutlookAddin")) apps = 0x0004;
                            if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXOutlookModule")) apps = 0x0004;
                            else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXExcelAddin")) apps = 0x0001;
                            else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXExcelModule")) apps = 0x0001;
                            else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXWordAddin")) apps = 0x0002;
                            else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXWordModule")) apps = 0x0002;
                            else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXPowerPointAddin")) apps = 0x0008;
                            else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXVisioAddin")) apps = 0x0100;
                            else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXInfoPathAddin")) apps = 0x0400;
                            else if (NativeMethods.CompareADXStrings(superType, "ObroVik.VSTO.OBDELIXMSProjectAddin")) apps = 0x0020;
                            // The scan stops at the first class after which apps is nonzero.
                            if (apps != 0) break;
                        }
                    }
                    if (scanDependencies)
                    {
                        // Keyed by assembly simple name, so each dependency appears once and the
                        // output comes in sorted name order; the values are file locations.
                        SortedList dpn = new SortedList();
                        AssemblyName[] dependency = a.GetReferencedAssemblies();
                        for (int i = 0; i < dependency.Length; i++) { ScanDependencies(dependency[i], dpn); }
                        for (int i = 0; i < dpn.Count; i++) 
                        {
                            // Joins the locations with semicolons, so two entries give
                            // "pathA;pathB"; a non-empty incoming value gets a separator before
                            // the first entry.
                            if(dependencies != String.Empty) dependencies = dependencies + ";";
                            dependencies = dependencies + dpn.GetValueList()[i]; 
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = new Exception(e.Message);
            }
            finally
            {
                a = null;
            }
            return result;

        }

        /// <summary>
        /// Loads the referenced assembly into the current domain and adds its location to dpnList
        /// under its simple name, except in the global assembly cache cases below. It then walks
        /// that assembly's own references, at most once per name, using checkList.
        /// </summary>
        private void ScanDependencies(AssemblyName assembly, SortedList dpnList)
        {
            bool exit = false;
            object[] pia = null;
            Assembly a = AppDomain.CurrentDomain.Load(assembly.FullName);
            if (a != null)
            {
                // For assemblies in the global assembly cache, the custom attributes decide. A
                // primary interop assembly is listed, and one whose company lacks "Microsoft" is
                // listed. A company containing it stops the loop, and that assembly's references
                // are not followed. The outcome depends on the order in which the attributes are
                // returned. A cache assembly with neither attribute is not listed but is still
                // walked.
                if (a.GlobalAssemblyCache)
                {
                    pia = a.GetCustomAttributes(false);
                    for (int k = 0; k < pia.Length; k++)
                    {
                        if (pia[k] is PrimaryInteropAssemblyAttribute)
                        {
                            if (dpnList.ContainsKey(a.GetName().Name) == false) dpnList[a.GetName().Name] = a.Location;
                        }
                        else if (pia[k] is AssemblyCompanyAttribute)
                        {
                            if (NativeMethods.IndexOfADXString((pia[k] as AssemblyCompanyAttribute).Company, "Microsoft") == -1)
                            {
                                if (dpnList.ContainsKey(a.GetName().Name) == false) dpnList[a.GetName().Name] = a.Location;
                            }
                            else
                            {
                                exit = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Assemblies outside the global assembly cache, such as those beside the
                    // add-in, are always listed.
                    if (dpnList.ContainsKey(a.GetName().Name) == false) dpnList[a.GetName().Name] = a.Location;
                }
            }
            if (exit == false)
            {
                // Marks the name before recursing, so a reference cycle leading back to it returns
                // at once.
                if (checkList.ContainsKey(a.GetName().Name) == false)
                {
                    checkList[a.GetName().Name] = a.Location;
                    AssemblyName[] dependency = a.GetReferencedAssemblies();
                    for (int i = 0; i < dependency.Length; i++)
                    {
                        ScanDependencies(dependency[i], dpnList);
                    }
                }
            }
        }

        /// <summary>
        /// Presents a native window handle, stored as an int, through IWin32Window for APIs that
        /// take an owner window.
        /// </summary>
        private class MainWindow : System.Windows.Forms.IWin32Window
        {
            private int handle = 0;

            public MainWindow(int handle)
            {
                this.handle = handle;
            }

            public IntPtr Handle
            {
                get { return new IntPtr(handle); }
            }
        }
    }
}
