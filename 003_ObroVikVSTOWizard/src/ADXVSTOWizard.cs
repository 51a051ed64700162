using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Configuration.Install;
using System.Globalization;
using System.CodeDom.Compiler;
using System.Runtime.Remoting;
using System.Reflection;
using EnvDTE;
using System.Resources;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Reflection.Emit;
using Microsoft.Build.Framework;
using Microsoft.Build.Tasks;
using Microsoft.Build.Utilities;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Security;

namespace ObroVik.VSTO.Wizard
{
    #region ADXVSTOWizard

    [Guid("C6539F1E-8B59-4ccb-B77F-AF956881F42F")]
    [ProgId("ADXNET.ADXVSTOWizard")]
    public partial class ADXVSTOWizard : IDTWizard, IWin32Window
    {
        private EnvDTE.DTE application;
        private ProjectItems projectItems;
        private object[] activeContext;
        private IntPtr owner;
        private bool wizard_UI = false;
        private string officeVersion = string.Empty;
        private string runtimeVersion = string.Empty;
        private System.Resources.ResourceManager resources = null;
        private System.Globalization.CultureInfo wizardLocalization = CultureInfo.InvariantCulture;

        public ADXVSTOWizard()
        {
        }

        #region IWin32Window Members

        /// <summary>
        /// The DTE main window serves as owner for dialogs shown with this object.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return application.MainWindow.HWnd;
            }
        }

        #endregion

        public void Execute(object Application, IntPtr hwndOwner, ref object[] contextParams, ref object[] customParams, ref EnvDTE.wizardResult retval)
        {
            application = (EnvDTE.DTE)Application;
            activeContext = contextParams;
            owner = hwndOwner;
            string wizardType = (string)contextParams[0];
            resources = new ResourceManager(this.GetType());
            string sdkInstallRoot = "";
            string sdkRoot = "";

            string vsVersion = application.RegistryRoot;
            // Keeps the last three characters of the registry root, so
            // "Software\Microsoft\VisualStudio\9.0" gives "9.0". Later checks compare only against
            // "9.0".
            vsVersion = vsVersion.Remove(0, vsVersion.Length - 3);

            // This GUID selects the new-project path, and the one below selects adding an item.
            // The two paths read contextParams with different layouts, so an index valid in one
            // means something else in the other.
            if (string.Compare(wizardType, "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
            {
                if (!IsVSTOInstalled(vsVersion))
                {
                    MessageBox.Show("The 'Microsoft Visual Studio Tools for Office' product is not installed.", "ObroVik 2009 for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    retval = wizardResult.wizardResultBackOut;
                    return;
                }
                else if (!IsOfficeInstalled(ref officeVersion))
                {
                    MessageBox.Show("The supported version of Microsoft Office is not installed.", "ObroVik 2009 for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    retval = wizardResult.wizardResultBackOut;
                    return;
                }
                else
                {
                    // The runtime version is optional. With fewer than eight context entries it
                    // stays empty.
                    if (contextParams.Length >= 8)
                        runtimeVersion = (string)contextParams[7];

                    // Reads the default value of this key. sdkInstallRoot stays empty when the key
                    // or the value is missing.
                    using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(application.RegistryRoot + "\\AssemblyFolders\\PublicAssemblies", false))
                    {
                        if (vsKey.CurrentKey != null)
                        {
                            sdkInstallRoot = (string)vsKey.CurrentKey.GetValue("", string.Empty);
                        }
                    }
                    using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows", false))
                    {
                        if (vsKey.CurrentKey != null)
                        {
                            sdkRoot = (string)vsKey.CurrentKey.GetValue("CurrentInstallFolder", string.Empty);
                        }
                    }

                    string itemName = (string)contextParams[1];
                    if (CheckName(itemName))
                    {
                        // Keep the caller's SuppressUI value so it can be put back once the
                        // project has been created.
                        bool suppressUI = application.SuppressUI;
                        application.SuppressUI = true;
                        try
                        {
                        string locationName = (string)contextParams[2];
                        string productInstallDirectory = (string)contextParams[3];
                        bool runSilent = (bool)contextParams[4];
                        string wizUIsetting = (string)contextParams[5];
                        bool bBail = (bool)contextParams[6];
                        // In this path customParams must hold at least three entries: [0] picks
                        // the wizard and [2] turns on wizard_UI.
                        if (NativeMethods.CompareADXStrings(((string)customParams[2]).Trim(), "WIZARD_UI = TRUE"))
                            wizard_UI = true;
                        string setting = ((string)customParams[0]).Trim();
                        // Only this setting creates a project. With any other setting retval stays
                        // as the caller passed it.
                        if (NativeMethods.CompareADXStrings(setting, "WIZARD_NAME = ADXVSTOWIZ"))
                        {
                            retval = NewProject(OBDELIXNewProjectType.Addin, itemName, locationName, productInstallDirectory, runSilent, wizUIsetting, bBail, customParams, sdkInstallRoot, sdkRoot);
                        }
                        // The solution is saved only after a successful create. After a failure or
                        // back-out it is left unsaved.
                        if (retval == wizardResult.wizardResultSuccess)
                            SaveSolution();
                        }
                        finally
                        {
                            application.SuppressUI = suppressUI;
                        }
                    }
                }
            }
            else if (string.Compare(wizardType, "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
            {
                // Lookup failures are swallowed, and sdkRoot then stays empty and is passed on as
                // such.
                try
                {
                    // VS 9.0 takes the Windows SDK folder, while any other version takes the .NET
                    // Framework 2.0 SDK root.
                    if (NativeMethods.CompareADXStrings(vsVersion, "9.0"))
                    {
                        using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows", false))
                        {
                            if (vsKey.CurrentKey != null)
                            {
                                sdkRoot = (string)vsKey.CurrentKey.GetValue("CurrentInstallFolder", string.Empty);
                            }
                        }
                    }
                    else
                    {
                        using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false))
                        {
                            if (vsKey.CurrentKey != null)
                            {
                                sdkRoot = (string)vsKey.CurrentKey.GetValue("sdkInstallRootv2.0", string.Empty);
                            }
                        }
                    }
                }
                catch
                { }

                string itemName = (string)contextParams[4];
                if (CheckName(itemName))
                {
                    string projectName = (string)contextParams[1];
                    projectItems = (EnvDTE.ProjectItems)contextParams[2];
                    string locationName = (string)contextParams[3];
                    string productInstallDirectory = (string)contextParams[5];
                    // The bail flag is optional in this context and defaults to false.
                    bool bBail = false;
                    if (contextParams.Length > 6)
                        bBail = (bool)contextParams[6];
                    // This check comes before SuppressUI is changed, so throwing here leaves the
                    // IDE setting as it was.
                    if (customParams.Length < 2)
                        throw new Exception("Wrong length of custom parameters.");
                    string prjKind = "";
                    // Solution.Projects is 1-based, hence the loop runs from 1 up to Count
                    // inclusive.
                    for (int i = 1; i <= application.Solution.Projects.Count; i++)
                    {
                        if (application.Solution.Projects.Item(i).Name == projectName)
                        {
                            prjKind = application.Solution.Projects.Item(i).Kind;
                            // When the item was requested inside a folder, the project's root
                            // collection is used instead. The item is then added at the root, and
                            // Parent further down is the Project itself.
                            if (projectItems.Parent != (object)application.Solution.Projects.Item(i))
                                projectItems = application.Solution.Projects.Item(i).ProjectItems;
                            break;
                        }
                    }
                    // Keep the caller's SuppressUI value so it can be put back after the item is
                    // added.
                    bool suppressUI = application.SuppressUI;
                    application.SuppressUI = true;
                    try
                    {
                    // An empty prjKind, left when no project matched projectName, falls to the
                    // default case and throws.
                    switch (NativeMethods.ToUpperADXString(prjKind))
                    {
                        case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}":
                            retval = AddItemToCSharpProject(projectName, projectItems, locationName, itemName, productInstallDirectory, bBail, customParams, sdkRoot);
                            break;
                        case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}":
                            retval = AddItemToVBProject(projectName, projectItems, locationName, itemName, productInstallDirectory, bBail, customParams, sdkRoot);
                            break;
                        case "{656346D9-4656-40DA-A068-22D5425D4639}":
                            retval = AddItemToChromeProject(projectName, projectItems, locationName, itemName, productInstallDirectory, bBail, customParams, sdkRoot);
                            break;
                        default:
                            throw new Exception("Unsupported project type.");
                    }
                    // The setup project is updated and the solution saved only after the item was
                    // added successfully.
                    if (retval == wizardResult.wizardResultSuccess)
                    {
                        // projectItems.Parent is the Project here because of the replacement
                        // inside the search loop.
                        ModifySetupProject(projectName, projectItems.Parent as Project);
                        SaveSolution();
                    }
                    }
                    finally
                    {
                        application.SuppressUI = suppressUI;
                    }
                }
                else
                {
                    // An invalid name backs out of the wizard rather than failing it.
                    MessageBox.Show(string.Concat("The item name '", itemName, "' is not valid. You can use letters and digits only."), "ObroVik 2009 for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    retval = wizardResult.wizardResultBackOut;
                }
            }
            else
            {
                throw new Exception("Unsupported wizard type.");
            }
        }

        private bool IsChromeInstalled(string vsVersion)
        {
            // Any failure, including a non-numeric major part, counts as not installed.
            try
            {
                using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Packages\{5133A728-E83E-4C0D-BCB9-AB02B9C172C0}", false))
                {
                    if (reg.CurrentKey != null)
                    {
                        string ver = (string)reg.CurrentKey.GetValue("ProductVersion", string.Empty);
                        if (!string.IsNullOrEmpty(ver))
                        {
                            // Keeps the major part before the first '.'. For example,
                            // ProductVersion "3.0.1234" gives 3, which meets the minimum of 3.
                            ver = ver.Split(NumberFormatInfo.InvariantInfo.NumberDecimalSeparator[0])[0];
                            if (Convert.ToInt32(ver) >= 3)
                                return true;
                        }
                    }
                }
            }
            catch
            { }
            return false;
        }

        private bool IsDeploymentAvailable(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Projects\{54435603-DBB4-11D2-8724-00A0C9A8B90C}", false))
                {
                    if (reg.CurrentKey != null)
                    {
                        string package = (string)reg.CurrentKey.GetValue("Package", string.Empty);
                        // A non-empty Package value is all that is required.
                        if (!string.IsNullOrEmpty(package))
                            return true;
                    }
                }
            }
            catch
            { }
            return false;
        }

        private bool IsVSTOInstalled(string vsVersion)
        {
            try
            {
                // VS 9.0 and other versions register the tools under different package GUIDs. Both
                // need a non-empty InprocServer32 value.
                if (NativeMethods.CompareADXStrings(vsVersion, "9.0"))
                {
                    using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Packages\{D26B5834-CA88-4677-912A-EF20D6C4D589}", false))
                    {
                        if (reg.CurrentKey != null)
                        {
                            string codeBase = (string)reg.CurrentKey.GetValue("InprocServer32", string.Empty);
                            if (!string.IsNullOrEmpty(codeBase))
                                return true;
                        }
                    }
                }
                else
                {
                    using (OBDELIXRegistry reg = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Packages\{B3B1084D-C66C-4f4c-B279-5C1BA6092AFB}", false))
                    {
                        if (reg.CurrentKey != null)
                        {
                            string codeBase = (string)reg.CurrentKey.GetValue("InprocServer32", string.Empty);
                            if (!string.IsNullOrEmpty(codeBase))
                                return true;
                        }
                    }
                }
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Excel, Word and Outlook are tried in that order, and the first with major version 11 or
        /// above wins. Each attempt overwrites version, so after a false result it holds whatever
        /// was read last.
        /// </summary>
        private bool IsOfficeInstalled(ref string version)
        {
            try
            {
                using (OBDELIXRegistry reg = OBDELIXRegistry.ClassesRoot.OpenKey(@"Excel.Application\CurVer", false))
                {
                    if (reg.CurrentKey != null)
                    {
                        // The CurVer default value has the form "Excel.Application.12", which
                        // leaves "12" after the last dot. When the value is absent, the fallback
                        // "Excel.Application.9" gives 9, which is below the minimum.
                        version = reg.CurrentKey.GetValue("", @"Excel.Application.9").ToString();
                        int pos = version.LastIndexOf(@".");
                        if (pos >= 0)
                        {
                            version = version.Remove(0, pos + 1);
                            if (Convert.ToInt32(version) >= 11)
                                return true;
                        }
                    }
                }
                using (OBDELIXRegistry reg = OBDELIXRegistry.ClassesRoot.OpenKey(@"Word.Application\CurVer", false))
                {
                    if (reg.CurrentKey != null)
                    {
                        version = reg.CurrentKey.GetValue("", @"Word.Application.9").ToString();
                        int pos = version.LastIndexOf(@".");
                        if (pos >= 0)
                        {
                            version = version.Remove(0, pos + 1);
                            if (Convert.ToInt32(version) >= 11)
                                return true;
                        }
                    }
                }
                using (OBDELIXRegistry reg = OBDELIXRegistry.ClassesRoot.OpenKey(@"Outlook.Application\CurVer", false))
                {
                    if (reg.CurrentKey != null)
                    {
                        version = reg.CurrentKey.GetValue("", @"Outlook.Application.9").ToString();
                        int pos = version.LastIndexOf(@".");
                        if (pos >= 0)
                        {
                            version = version.Remove(0, pos + 1);
                            if (Convert.ToInt32(version) >= 11)
                                return true;
                        }
                    }
                }
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Only the name without its extension is checked, so "Module1.cs" passes and "My
        /// Module.cs" fails on the space. Char.IsLetterOrDigit accepts any Unicode letter or digit
        /// but rejects underscores. An empty name passes because no character is checked.
        /// </summary>
        private bool CheckName(string itemName)
        {
            string name = Path.GetFileNameWithoutExtension(itemName);
            for (int i = 0; i < name.Length; i++)
                if (!Char.IsLetterOrDigit(name, i))
                    return false;
            return true;
        }

        /// <summary>
        /// Walks the base list depth-first and stops as soon as found is set. found is never reset
        /// here, so the caller must start it false.
        /// </summary>
        private void ProcessClass(EnvDTE.CodeClass _class, Type baseType, ref bool found)
        {
            Type baseClass;
            string baseClassName;
            EnvDTE.CodeElement ce = null;
            EnvDTE.CodeElements cElements = null;
            // Reading Bases can throw, and it also throws when _class is null, which happens when
            // the as-cast in a recursive call yields no CodeClass. In either case the class is
            // treated as having no bases.
            try
            {
                cElements = _class.Bases;
            }
            catch
            { }
            if (cElements != null)
            {
                int classIndex = 0;
                while (classIndex < cElements.Count && !found)
                {
                    // DTE collections are 1-based, so the index is raised before the first Item
                    // call.
                    classIndex = ++classIndex;
                    ce = cElements.Item(classIndex);
                    if (ce.Kind == EnvDTE.vsCMElement.vsCMElementClass ||
                        ce.Kind == EnvDTE.vsCMElement.vsCMElementVCBase)
                    {
                        baseClassName = ce.FullName;
                        // C++ names use "::", and replacing it lets the name resolve as a .NET
                        // type name.
                        baseClassName = baseClassName.Replace(@"::", ".");
                        // Unqualified names are assumed to live in ObroVik.VSTO, so
                        // "OBDELIXAddinModule" becomes "ObroVik.VSTO.OBDELIXAddinModule".
                        if (baseClassName.IndexOf(".") == -1)
                            baseClassName = "ObroVik.VSTO." + baseClassName;
                        // The lookup is case-insensitive. It searches the calling assembly and
                        // mscorlib first, then the assembly that defines baseType.
                        baseClass = Type.GetType(baseClassName, false, true);
                        if (baseClass == null)
                            baseClass = baseType.Assembly.GetType(baseClassName, false, true);
                        if (baseClass != null)
                        {
                            // Types from ObroVik.VSTO are compared with baseType directly. Any
                            // other base, resolved or not, is searched through its own bases.
                            if (NativeMethods.IndexOfADXString(baseClass.FullName, "ObroVik.VSTO") >= 0)
                            {
                                if (baseClass.IsSubclassOf(baseType) || baseClass.Equals(baseType))
                                {
                                    found = true;
                                }
                            }
                            else
                                ProcessClass(ce as EnvDTE.CodeClass, baseType, ref found);
                        }
                        else
                            ProcessClass(ce as EnvDTE.CodeClass, baseType, ref found);
                    }
                }
            }
        }

        /// <summary>
        /// Nested namespaces are searched recursively. Only classes are checked, and other member
        /// kinds are skipped.
        /// </summary>
        private void ProcessNamespace(EnvDTE.CodeNamespace _namespace, Type baseType, ref bool found)
        {
            EnvDTE.CodeElements cElements = null;
            EnvDTE.CodeElement ce = null;
            int index = 0;

            cElements = _namespace.Members;
            while (index < cElements.Count && !found)
            {
                index = ++index;
                ce = cElements.Item(index);
                switch (ce.Kind)
                {
                    case EnvDTE.vsCMElement.vsCMElementNamespace:
                        ProcessNamespace(ce as EnvDTE.CodeNamespace, baseType, ref found);
                        break;
                    case EnvDTE.vsCMElement.vsCMElementClass:
                        ProcessClass(ce as EnvDTE.CodeClass, baseType, ref found);
                        break;
                }
            }
        }

        /// <summary>
        /// rootItemObj may be a Project or a ProjectItem. Both expose ProjectItems but share no
        /// interface, so the property is read late-bound.
        /// </summary>
        private void ProcessItems(object rootItemObj, Type baseType, ref bool found)
        {
            int ProjItemsCount = 0;
            int CElementsCount = 0;
            EnvDTE.FileCodeModel fileCodeModel = null;
            EnvDTE.ProjectItem pItem = null;
            EnvDTE.ProjectItems ProjItems = null;
            EnvDTE.CodeElement ce = null;
            EnvDTE.CodeElements cElements = null;

            ProjItems = rootItemObj.GetType().InvokeMember("ProjectItems", System.Reflection.BindingFlags.GetProperty, null, rootItemObj, null) as EnvDTE.ProjectItems;

            while (ProjItemsCount < ProjItems.Count && !found)
            {
                ProjItemsCount = ++ProjItemsCount;
                pItem = ProjItems.Item(ProjItemsCount);
                fileCodeModel = pItem.FileCodeModel;
                // Items without a code model, such as folders, are searched through their own
                // children.
                if (fileCodeModel != null)
                {
                    CElementsCount = 0;
                    cElements = fileCodeModel.CodeElements;
                    while (CElementsCount < cElements.Count && !found)
                    {
                        CElementsCount = ++CElementsCount;
                        ce = cElements.Item(CElementsCount);
                        switch (ce.Kind)
                        {
                            case EnvDTE.vsCMElement.vsCMElementNamespace:
                                ProcessNamespace(ce as EnvDTE.CodeNamespace, baseType, ref found);
                                break;
                            case EnvDTE.vsCMElement.vsCMElementClass:
                                ProcessClass(ce as EnvDTE.CodeClass, baseType, ref found);
                                break;
                        }
                    }
                }
                else
                    ProcessItems(pItem, baseType, ref found);
            }
        }

        private bool IsModuleExists(string vstoAssembly)
        {
            try
            {
                bool found = false;
                // An empty path arrives here when the wizard's ProgID could not be resolved. The
                // exception is reported below and the method returns true.
                if (vstoAssembly == string.Empty)
                    throw new ApplicationException("The ObroVik.VSTO.dll assembly doesn't exist in the project referencies.");
                Assembly fileAsm = Assembly.LoadFrom(vstoAssembly);
                Type obdelixModuleType = fileAsm.GetType("ObroVik.VSTO.OBDELIXAddinModule", true, true);
                // Scans every code file of the containing project for a class that is, or derives
                // from, OBDELIXAddinModule. Only one such module is allowed per project.
                ProcessItems(projectItems.ContainingProject, obdelixModuleType, ref found);
                if (found)
                    MessageBox.Show("It is not allowable to add more than one OBDELIX Module to the VSTO based project.", "ObroVik 2009 for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    return false;
            }
            catch (Exception ex)
            {
                NativeMethods.DoError(this, ex);
            }

            // Reached both when a module was found and after an error, so callers treat any
            // failure as "module exists" and add nothing.
            return true;
        }

        private bool IsValidApp(ProjectItems projectItems, string appName)
        {
            string _projectDir = string.Empty;
            string _projectName = string.Empty;
            string _RootNamespace = string.Empty;
            string _SafePassthroughName = string.Empty;
            string _AssemblyFile = string.Empty;
            // True only when GetExtension succeeds and the directory value it returns equals
            // appName.
            if (GetExtension(projectItems.ContainingProject.FullName, ref _projectDir, ref _projectName, ref _RootNamespace, ref _SafePassthroughName, ref _AssemblyFile))
            {
                if (NativeMethods.CompareADXStrings(_projectDir, appName))
                {
                    return true;
                }
            }
            return false;
        }

        #region C#

        private wizardResult AddItemToCSharpProject(string projectName, EnvDTE.ProjectItems projectItems, string newItemLocation, string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            object objRef = null;
            string vsVersion = application.RegistryRoot;
            vsVersion = vsVersion.Remove(0, vsVersion.Length - 3);
            // In VS 9.0 the target must be a VSTO 3 add-in project, and in other versions a VSTO 2
            // one.
            if (NativeMethods.CompareADXStrings(vsVersion, "9.0"))
            {
                if (!IsVSTO3AddInProject(projectItems.ContainingProject.FullName))
                {
                    MessageBox.Show("The wrong project type.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return wizardResult.wizardResultFailure;
                }
            }
            else
            {
                if (!IsVSTO2AddInProject(projectItems.ContainingProject.FullName))
                {
                    MessageBox.Show("The wrong project type.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return wizardResult.wizardResultFailure;
                }
            }
            // References is read late-bound from the language-specific project object. If that
            // fails, objRef stays null and no reference is added, but the item still is.
            try
            {
                object autoObject = projectItems.ContainingProject.Object;
                objRef = autoObject.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, autoObject, null);
            }
            catch
            { }
            string setting = ((string)customParams[0]).Trim();
            if (NativeMethods.CompareADXStrings(setting, "WIZARD_NAME = ADXMODULEWIZ"))
            {
                string vstoPath = string.Empty;
                Type t = Microsoft.VisualBasic.Interaction.CreateObject("ADXNET.ADXVSTOWizard").GetType();
                if (t != null)
                {
                    Uri uri = new Uri(t.Assembly.CodeBase);
                    // CodeBase is a file URI, so LocalPath turns it into a path. The DLL is looked
                    // for two folders above the wizard assembly: a wizard at C:\X\Bin\Wizard\w.dll
                    // gives C:\X\ObroVik.VSTO.dll.
                    vstoPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(uri.LocalPath), @"..\..\"));
                    vstoPath = Path.Combine(vstoPath, "ObroVik.VSTO.dll");
                }
                // IsModuleExists also returns true after any error, including an empty vstoPath
                // when the ProgID is not registered. So the module is added only when the scan
                // finished and found no existing module. Otherwise execution falls through to the
                // failure return at the end of the method.
                if (!IsModuleExists(vstoPath))
                {
                    if (objRef != null)
                    {
                        try
                        {
                            // The reference is added only when Find returns null, meaning it is
                            // not there yet. It is then set not to copy locally and not to bind to
                            // a specific version. Failures here are ignored and do not stop the
                            // item from being added.
                            if (objRef.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" }) == null)
                            {
                                object referenceObj = objRef.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" });
                                if (referenceObj != null)
                                {
                                    referenceObj.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                                    referenceObj.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                                }
                            }
                        }
                        catch
                        { }
                    }
                    // The first argument picks the template, and each item kind passes its own.
                    return AddProjectItem(RenderTemplateCSharp(1, "WIZARD_NAME = ADXMODULEWIZ", newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion, null), projectItems, string.Empty, string.Empty);
                }
            }
            else if (NativeMethods.CompareADXStrings(setting, "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ"))
            {
                // Option pages and event handlers are for Outlook projects only. The click-once
                // module has no such check.
                if (!IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return wizardResult.wizardResultFailure;
                }
                if (objRef != null)
                {
                    try
                    {
                        if (objRef.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" }) == null)
                        {
                            object referenceObj = objRef.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" });
                            if (referenceObj != null)
                            {
                                referenceObj.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                                referenceObj.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                            }
                        }
                    }
                    catch
                    { }
                }
                return AddProjectItem(RenderTemplateCSharp(3, "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ", newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion, null), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(setting, "WIZARD_NAME = OUTLOOKITEMSEVENTSWIZ"))
            {
                if (!IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return wizardResult.wizardResultFailure;
                }
                if (objRef != null)
                {
                    try
                    {
                        if (objRef.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" }) == null)
                        {
                            object referenceObj = objRef.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" });
                            if (referenceObj != null)
                            {
                                referenceObj.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                                referenceObj.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                            }
                        }
                    }
                    catch
                    { }
                }
                return AddProjectItem(RenderTemplateCSharp(4, "WIZARD_NAME = OUTLOOKITEMSEVENTSWIZ", newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion, null), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(setting, "WIZARD_NAME = OUTLOOKFOLDERSEVENTSWIZ"))
            {
                if (!IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return wizardResult.wizardResultFailure;
                }
                if (objRef != null)
                {
                    try
                    {
                        if (objRef.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" }) == null)
                        {
                            object referenceObj = objRef.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" });
                            if (referenceObj != null)
                            {
                                referenceObj.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                                referenceObj.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                            }
                        }
                    }
                    catch
                    { }
                }
                return AddProjectItem(RenderTemplateCSharp(5, "WIZARD_NAME = OUTLOOKFOLDERSEVENTSWIZ", newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion, null), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(setting, "WIZARD_NAME = OUTLOOKITEMEVENTSWIZ"))
            {
                if (!IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return wizardResult.wizardResultFailure;
                }
                if (objRef != null)
                {
                    try
                    {
                        if (objRef.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" }) == null)
                        {
                            object referenceObj = objRef.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" });
                            if (referenceObj != null)
                            {
                                referenceObj.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                                referenceObj.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                            }
                        }
                    }
                    catch
                    { }
                }
                return AddProjectItem(RenderTemplateCSharp(6, "WIZARD_NAME = OUTLOOKITEMEVENTSWIZ", newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion, null), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(setting, "WIZARD_NAME = ADXCLICKONCEMODULEWIZ"))
            {
                if (objRef != null)
                {
                    try
                    {
                        if (objRef.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" }) == null)
                        {
                            object referenceObj = objRef.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objRef, new object[] { "ObroVik.VSTO.dll" });
                            if (referenceObj != null)
                            {
                                referenceObj.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                                referenceObj.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, referenceObj, new object[] { false });
                            }
                        }
                    }
                    catch
                    { }
                }
                return AddProjectItem(RenderTemplateCSharp(11, "WIZARD_NAME = ADXCLICKONCEMODULEWIZ", newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion, null), projectItems, string.Empty, string.Empty);
            }
            // Reached when the setting names no known item, or when a module already exists.
            return wizardResult.wizardResultFailure;
        }
        #endregion

    }
    #endregion
}
