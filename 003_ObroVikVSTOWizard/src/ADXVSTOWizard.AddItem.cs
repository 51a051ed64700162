/*
 * Adds a generated source file to an open VSTO add-in project. It is reached through one of two
 * paths, AddItemToVBProject or AddItemToChromeProject. Each path first reads the project file with
 * an XmlTextReader to check the project type, and some item kinds also require the host
 * application to be "outlook". Each path then adds an ObroVik.VSTO.dll reference through
 * late-bound calls on the project's References collection and renders a template for the chosen
 * wizard. AddProjectItem then places the rendered file in the project, opens it in the designer
 * and saves the project.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using System.Xml;
using EnvDTE;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    ///   ADXVSTOWizard wizard.</summary>
    public partial class ADXVSTOWizard : IDTWizard, IWin32Window
    {
        /// <summary>
        /// Handles the VB path: checks the project type, fetches the References collection, then
        /// picks a branch by the wizard name in customParams[0]. Each branch adds the reference,
        /// renders a VB template and returns the result of AddProjectItem. A wizard name with no
        /// branch returns failure.
        /// </summary>
        private wizardResult AddItemToVBProject(string projectName, ProjectItems projectItems, string newItemLocation,
          string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            // Stays null if the project object does not expose References, and every branch below
            // checks for null before touching it.
            object vstoRefs = null;
            // RegistryRoot is the IDE's registry path. Casting this.application to _DTE means the
            // wizard must be hosted by a DTE automation object.
            string operand = ((_DTE)this.application).RegistryRoot;
            // Keeps only the last three characters, so a root ending in "\9.0" gives "9.0". The
            // result is used for the project-type check and is also passed to every template
            // render. A root shorter than three characters makes Remove throw
            // ArgumentOutOfRangeException.
            operand = operand.Remove(0, operand.Length - 3);
            // With "9.0" the project file must pass the VSTO3 check, and with any other value it
            // must pass the VSTO2 check. A failed check shows a message box and returns before
            // anything is changed.
            if (NativeMethods.CompareADXStrings(operand, "9.0"))
            {
                if (!this.IsVSTO3AddInProject(projectItems.ContainingProject.FullName))
                {
                    MessageBox.Show("The wrong project type.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
            }
            else
            {
                if (!this.IsVSTO2AddInProject(projectItems.ContainingProject.FullName))
                {
                    MessageBox.Show("The wrong project type.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
            }
            // The References property is read by reflection because its type depends on the
            // project's language service. Any failure here is ignored and leaves vstoRefs null, so
            // the item is still added but no reference is.
            try
            {
                object project = projectItems.ContainingProject.Object;
                vstoRefs = project.GetType().InvokeMember("References", BindingFlags.GetProperty, null, project, null);
            }
            catch
            {
            }
            // The first custom parameter selects the wizard, and surrounding spaces are trimmed
            // before the comparisons. If the array is empty or the element is null, this line
            // throws. An element that is not a string throws InvalidCastException.
            string propertyValue = ((string)customParams[0]).Trim();
            if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = ADXMODULEWIZ"))
            {
                // Stays empty if the type lookup below yields null. In that case IsModuleExists
                // receives an empty path.
                string obdelixPath = string.Empty;
                // Creates the COM object registered under this ProgID only to find the assembly
                // that implements it. That assembly's location is the anchor for the expected DLL
                // path.
                Type obdelixType = Microsoft.VisualBasic.Interaction.CreateObject("ADXNET.ADXVSTOWizard").GetType();
                if (obdelixType != null)
                {
                    // CodeBase is a URI, so it is turned into a local file path through
                    // Uri.LocalPath before the directory parts are taken.
                    Uri uri = new Uri(obdelixType.Assembly.CodeBase);
                    obdelixPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(uri.LocalPath), @"..\..\"));
                    obdelixPath = Path.Combine(obdelixPath, "ObroVik.VSTO.dll");
                }
                // The reference is added and the template rendered only when IsModuleExists
                // reports false for that path. Otherwise this branch skips its return and the
                // method reaches the final failure return.
                if (!IsModuleExists(obdelixPath))
                {
                    if (vstoRefs != null)
                    {
                        try
                        {
                            // Find returning null means the project has no reference by that name
                            // yet, so Add runs only once per project. Any exception from these
                            // late-bound calls is swallowed by the empty catch.
                            if (vstoRefs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, vstoRefs, new object[] { "ObroVik.VSTO.dll" }) == null)
                            {
                                object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                                  vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                                if (oItem != null)
                                {
                                    // CopyLocal and SpecificVersion are both set to false on the
                                    // new reference. The build then uses the DLL where it is
                                    // resolved, and does not bind to one exact assembly version.
                                    oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                                    oItem.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, oItem, new object[] { false });
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Template index 2 is passed with the wizard name, the new item's name and
                    // location, the project name and the IDE version in operand. The returned
                    // string is the file path that AddProjectItem adds.
                    return this.AddProjectItem(RenderTemplateVB(2, "WIZARD_NAME = ADXMODULEWIZ", newItemName,
                      newItemLocation, projectName, false, sdkRoot, operand), projectItems, string.Empty, string.Empty);
                }
            }
            else if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ"))
            {
                // Options-page items are refused unless IsValidApp reports the project's
                // application as "outlook". The project is left untouched on refusal.
                if (!this.IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
                if (vstoRefs != null)
                {
                    try
                    {
                        if (vstoRefs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, vstoRefs, new object[] { "ObroVik.VSTO.dll" }) == null)
                        {
                            object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                              vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                            if (oItem != null)
                            {
                                oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                                oItem.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, oItem, new object[] { false });
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // The same steps as the previous branch, with index 7 passed to RenderTemplateVB.
                return this.AddProjectItem(RenderTemplateVB(7, "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = OUTLOOKITEMSEVENTSWIZ"))
            {
                // The items-events, folders-events and item-events branches share one pattern: the
                // "outlook" check, the guarded reference add, and then a render with their own
                // index (8, 9, 10).
                if (!this.IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
                if (vstoRefs != null)
                {
                    try
                    {
                        if (vstoRefs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, vstoRefs, new object[] { "ObroVik.VSTO.dll" }) == null)
                        {
                            object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                              vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                            if (oItem != null)
                            {
                                oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                                oItem.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, oItem, new object[] { false });
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                return this.AddProjectItem(RenderTemplateVB(8, "WIZARD_NAME = OUTLOOKITEMSEVENTSWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = OUTLOOKFOLDERSEVENTSWIZ"))
            {
                if (!this.IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
                if (vstoRefs != null)
                {
                    try
                    {
                        if (vstoRefs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, vstoRefs, new object[] { "ObroVik.VSTO.dll" }) == null)
                        {
                            object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                              vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                            if (oItem != null)
                            {
                                oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                                oItem.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, oItem, new object[] { false });
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                return this.AddProjectItem(RenderTemplateVB(9, "WIZARD_NAME = OUTLOOKFOLDERSEVENTSWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = OUTLOOKITEMEVENTSWIZ"))
            {
                if (!this.IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
                if (vstoRefs != null)
                {
                    try
                    {
                        if (vstoRefs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, vstoRefs, new object[] { "ObroVik.VSTO.dll" }) == null)
                        {
                            object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                              vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                            if (oItem != null)
                            {
                                oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                                oItem.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, oItem, new object[] { false });
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                return this.AddProjectItem(RenderTemplateVB(10, "WIZARD_NAME = OUTLOOKITEMEVENTSWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = ADXCLICKONCEMODULEWIZ"))
            {
                // The ClickOnce module branch skips the application check, so it applies to any
                // project that passed the VSTO type check above.
                if (vstoRefs != null)
                {
                    try
                    {
                        if (vstoRefs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, vstoRefs, new object[] { "ObroVik.VSTO.dll" }) == null)
                        {
                            object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                              vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                            if (oItem != null)
                            {
                                oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                                oItem.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, oItem, new object[] { false });
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Index 12 is passed to RenderTemplateVB for this wizard name.
                return this.AddProjectItem(RenderTemplateVB(12, "WIZARD_NAME = ADXCLICKONCEMODULEWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand), projectItems, string.Empty, string.Empty);
            }
            // Reached for an unknown wizard name, or when the module branch finds the DLL already
            // present.
            return wizardResult.wizardResultFailure;
        }

        /// <summary>
        /// Follows the same flow as AddItemToVBProject but renders through RenderTemplateChrome
        /// with its own indexes. It also supports a form-region wizard that produces a main file
        /// plus a nested designer file.
        /// </summary>
        private wizardResult AddItemToChromeProject(string projectName, ProjectItems projectItems, string newItemLocation,
          string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            object vstoRefs = null;
            // Derives the same three-character version string as the VB path, with the same length
            // requirement on RegistryRoot.
            string operand = ((_DTE)this.application).RegistryRoot;
            operand = operand.Remove(0, operand.Length - 3);
            if (NativeMethods.CompareADXStrings(operand, "9.0"))
            {
                if (!this.IsVSTO3AddInProject(projectItems.ContainingProject.FullName))
                {
                    MessageBox.Show("The wrong project type.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
            }
            else
            {
                if (!this.IsVSTO2AddInProject(projectItems.ContainingProject.FullName))
                {
                    MessageBox.Show("The wrong project type.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
            }
            try
            {
                object project = projectItems.ContainingProject.Object;
                vstoRefs = project.GetType().InvokeMember("References", BindingFlags.GetProperty, null, project, null);
            }
            catch
            {
            }
            // Matches the trimmed first custom parameter against the wizard names this path
            // supports. Any other value falls through to the failure return at the end.
            string propertyValue = ((string)customParams[0]).Trim();
            if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ"))
            {
                if (!this.IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
                if (vstoRefs != null)
                {
                    try
                    {
                        // This path calls Add without a prior Find and sets only CopyLocal.
                        // Exceptions from Add, including any raised when the reference already
                        // exists, go to the empty catch and do not stop the item from being added.
                        object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                          vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                        if (oItem != null)
                            oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                    }
                    catch
                    {
                    }
                }

                // RenderTemplateChrome takes one more argument than the VB renderer, passed here
                // as null. The index 24 is paired with the options-page wizard name.
                return this.AddProjectItem(RenderTemplateChrome(24, "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand, null), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = OUTLOOKITEMSEVENTSWIZ"))
            {
                if (!this.IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
                if (vstoRefs != null)
                {
                    try
                    {
                        object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                          vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                        if (oItem != null)
                            oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                    }
                    catch
                    {
                    }
                }
                // Index 26 goes with the items-events wizard. The folders-events and item-events
                // branches below use 25 and 27.
                return this.AddProjectItem(RenderTemplateChrome(26, "WIZARD_NAME = OUTLOOKITEMSEVENTSWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand, null), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = OUTLOOKFOLDERSEVENTSWIZ"))
            {
                if (!this.IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
                if (vstoRefs != null)
                {
                    try
                    {
                        object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                          vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                        if (oItem != null)
                            oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                    }
                    catch
                    {
                    }
                }

                return this.AddProjectItem(RenderTemplateChrome(25, "WIZARD_NAME = OUTLOOKFOLDERSEVENTSWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand, null), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = OUTLOOKITEMEVENTSWIZ"))
            {
                if (!this.IsValidApp(projectItems, "outlook"))
                {
                    MessageBox.Show("This item can only be added to the Microsoft Outlook add-in project.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return wizardResult.wizardResultFailure;
                }
                if (vstoRefs != null)
                {
                    try
                    {
                        object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                          vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                        if (oItem != null)
                            oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                    }
                    catch
                    {
                    }
                }

                return this.AddProjectItem(RenderTemplateChrome(27, "WIZARD_NAME = OUTLOOKITEMEVENTSWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand, null), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = ADXCLICKONCEMODULEWIZ"))
            {
                if (vstoRefs != null)
                {
                    try
                    {
                        object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                          vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                        if (oItem != null)
                            oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                    }
                    catch
                    {
                    }
                }
                // The ClickOnce branch, like its VB counterpart, has no application check and
                // renders index 28.
                return this.AddProjectItem(RenderTemplateChrome(28, "WIZARD_NAME = ADXCLICKONCEMODULEWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand, null), projectItems, string.Empty, string.Empty);
            }
            else if (NativeMethods.CompareADXStrings(propertyValue, "WIZARD_NAME = OUTLOOKFORMREGIONWIZ"))
            {
                // All five strings start empty, so any value GetExtension leaves unset is still an
                // empty string, not null.
                string appType = string.Empty;
                string hostName = string.Empty;
                string canonicalName = string.Empty;
                string productGuid = string.Empty;
                string officeVersion = string.Empty;
                // The version and application check below runs only when GetExtension finds a Host
                // element in the project file. If it returns false, the check is skipped and the
                // form region is added without it.
                if (this.GetExtension(projectItems.ContainingProject.FullName, ref appType, ref hostName,
                  ref canonicalName, ref productGuid, ref officeVersion) == true)
                {
                    double f_version = 0.0;
                    try
                    {
                        // Invariant culture makes "12.0" parse as 12.0 even under a locale that
                        // uses a comma as the decimal separator.
                        f_version = Convert.ToDouble(officeVersion, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                    }
                    // Both conditions must hold. For example, appType "outlook" with OfficeVersion
                    // "14.0" passes, while "11.0", or any other application type, shows the
                    // message and returns failure.
                    if (!(NativeMethods.CompareADXStrings(appType, "outlook") == true && f_version >= 12.0))
                    {
                        MessageBox.Show("This item can only be added to the add-in project for Microsoft Outlook 2007 or later.", "ObroVik for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return wizardResult.wizardResultFailure;
                    }
                }
                
                if (vstoRefs != null)
                {
                    try
                    {
                        object oItem = vstoRefs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                          vstoRefs, new object[] { "ObroVik.VSTO.dll" });
                        if (oItem != null)
                            oItem.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, oItem, new object[] { false });
                    }
                    catch
                    {
                    }

                }
                // Builds the designer file name from the item name, so "Region1.pas" becomes
                // "Region1.Designer.pas".
                string designName = Path.GetFileNameWithoutExtension(newItemName) + ".Designer.pas";
                // Renders the designer file first and discards the returned path. It must already
                // exist on disk when AddProjectItem adds it next to the main file, and both
                // renders use the same newItemLocation so they land in one directory.
                RenderTemplateChrome(57, "WIZARD_NAME = OUTLOOKFORMREGIONWIZ", designName,
                  newItemLocation, projectName, false, sdkRoot, operand, null);

                // Passes the designer name as the sub-file and "UserControl" as the SubType.
                // AddProjectItem then nests the designer file under the main file and marks both
                // files.
                return this.AddProjectItem(RenderTemplateChrome(56, "WIZARD_NAME = OUTLOOKFORMREGIONWIZ", newItemName,
                  newItemLocation, projectName, false, sdkRoot, operand, null), projectItems, designName, "UserControl");
            }
            // Reached only when the wizard name matches none of the branches above.
            return wizardResult.wizardResultFailure;
        }

        /// <summary>
        /// Adds the rendered file to the project, optionally nests a sub-file under it, opens it in
        /// the designer and saves the project. Any exception is reported through DoError with this
        /// window as owner and turns into a failure result.
        /// </summary>
        private wizardResult AddProjectItem(string fileName, EnvDTE.ProjectItems projectItems,
          string subFile, string subType)
        {
            try
            {
                // An empty path returns failure without touching the project.
                if (fileName != string.Empty)
                {
                    // AddFromFile adds the existing file where it is, so the renderer must already
                    // have written it.
                    ProjectItem item = projectItems.AddFromFile(fileName);
                    // When a sub-file is given, the SubType property is set on both the main item
                    // and the nested item, and the sub-file path is built from the main file's
                    // directory.
                    if (!string.IsNullOrEmpty(subFile))
                    {
                        EnvDTE.Property property = item.Properties.Item("SubType");
                        property.Value = subType;
                        // Adding through item.ProjectItems, not the project's collection, is what
                        // nests the sub-file under the main item.
                        ProjectItem subItem = item.ProjectItems.AddFromFile(Path.Combine(Path.GetDirectoryName(fileName), subFile));
                        property = subItem.Properties.Item("SubType");
                        property.Value = subType;
                    }

                    // Opens the new item in the designer view and brings that window to the front.
                    item.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                    // Saves the project to its existing path, so the added reference and items are
                    // written to the project file.
                    projectItems.ContainingProject.Save(projectItems.ContainingProject.FullName);
    
                    return wizardResult.wizardResultSuccess;
                }
            }
            catch (Exception exc)
            {
                // Reached on any exception above, including a missing SubType property or a failed
                // save. The catch then falls through to the failure return below.
                NativeMethods.DoError(this, exc);
            }
            return wizardResult.wizardResultFailure;
        }

        /// <summary>
        /// Scans the project file for marks of a VSTO3 add-in. A HostPackage matching one of four
        /// GUIDs returns true at once. Otherwise a VSTO_CompatibleProducts Product with a Code
        /// attribute sets the result. An Import whose Project contains "OfficeTools2" returns false
        /// at once, so whichever of these the reader meets first decides the result.
        /// </summary>
        private bool IsVSTO3AddInProject(string fileName)
        {
            // Stays false unless the compatible-products path below sets it, and is returned after
            // the scan reaches the end of the file.
            bool result = false;
            XmlTextReader reader = null;
            string import_Project = string.Empty;
            string hostPackage = string.Empty;
            string vsto_CompatibleProduct = string.Empty;

            try
            {
                reader = new XmlTextReader(fileName);
                // With no resolver, the reader does not fetch external DTDs or entities while
                // reading the project file.
                reader.XmlResolver = null;
                // MoveToContent puts the reader on the root element, and the following Read steps
                // inside it, so the loop walks the root's descendants.
                reader.MoveToContent();
                reader.Read();
                // Each pass reads one node and skips non-content nodes such as whitespace and
                // comments. Only elements are examined.
                while (!reader.EOF)
                {
                    reader.Read();
                    reader.MoveToContent();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (NativeMethods.CompareADXStrings(reader.Name, "ProjectExtensions"))
                        {
                            // ReadToFollowing moves forward through the rest of the document, not
                            // just the ProjectExtensions subtree. When it finds nothing, the
                            // reader ends at EOF and the loop stops.
                            if (reader.ReadToFollowing("ProjectProperties"))
                            {
                                // GetAttribute returns null when HostPackage is absent, and that
                                // case goes on to the Host search below.
                                hostPackage = reader.GetAttribute("HostPackage");
                                if (!string.IsNullOrEmpty(hostPackage))
                                {
                                    if (NativeMethods.CompareADXStrings(hostPackage, "{B284B16A-C42C-4438-BDCD-B72F4AC43CFB}") == true ||
                                      NativeMethods.CompareADXStrings(hostPackage, "{6CE98B71-D55A-4305-87A8-0D6E368D9600}") == true ||
                                      NativeMethods.CompareADXStrings(hostPackage, "{42A976AE-48FF-4603-9794-9AB73A5A4891}") == true ||
                                      NativeMethods.CompareADXStrings(hostPackage, "{DF5D6357-F8E9-4257-8E6D-C94FD5C44B29}") == true)
                                      return true;
                                }
                                // Searched only after ProjectProperties, with Product taken as the
                                // first descendant of VSTO_CompatibleProducts.
                                if (reader.ReadToFollowing("Host"))
                                {
                                    if (reader.ReadToFollowing("VSTO_CompatibleProducts"))
                                    {
                                        if (reader.ReadToDescendant("Product"))
                                        {
                                            vsto_CompatibleProduct = reader.GetAttribute("Code");
                                            if (!string.IsNullOrEmpty(vsto_CompatibleProduct))
                                            {
                                                if (!string.IsNullOrEmpty(vsto_CompatibleProduct))
                                                    result = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (NativeMethods.CompareADXStrings(reader.Name, "Import"))
                        {
                            // A matching Import returns false even if a later ProjectExtensions
                            // block would have matched.
                            import_Project = reader.GetAttribute("Project");
                            if (!string.IsNullOrEmpty(import_Project))
                            {
                                // IndexOfADXString returning above -1 is treated as the substring
                                // being found.
                                if (NativeMethods.IndexOfADXString(import_Project, "OfficeTools2") > -1)
                                    return false;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Closes the file in every case, including when an early return or an exception
                // from opening or parsing leaves the method. Those exceptions still reach the
                // caller.
                if (reader != null)
                    reader.Close();
            }
            return result;
        }
        /// <summary>
        /// Returns true as soon as an Import element's Project attribute contains "OfficeTools2",
        /// and false if the scan reaches the end without one. A missing or malformed file throws to
        /// the caller after the reader is closed.
        /// </summary>
        private bool IsVSTO2AddInProject(string fileName)
        {
            XmlTextReader reader = null;
            string import_Project = string.Empty;
            try
            {
                reader = new XmlTextReader(fileName);
                reader.XmlResolver = null;
                reader.MoveToContent();
                reader.Read();
                while (!reader.EOF)
                {
                    reader.Read();
                    reader.MoveToContent();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (NativeMethods.CompareADXStrings(reader.Name, "Import"))
                        {
                            import_Project = reader.GetAttribute("Project");
                            if (!string.IsNullOrEmpty(import_Project))
                            {
                                if (NativeMethods.IndexOfADXString(import_Project, "OfficeTools2") > -1)
                                    return true;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return false;
        }
        /// <summary>
        /// Reads host details from the ProjectProperties, Host, HostItem and first Product elements
        /// into the ref arguments. It returns true once a Host element follows ProjectProperties,
        /// even if HostItem or Product are missing.
        /// </summary>
        private bool GetExtension(string fileName, ref string appType, ref string hostName, ref string canonicalName,
          ref string productGuid, ref string officeVersion)
        {
            XmlTextReader reader = null;
            string lang = string.Empty;
            try
            {
                reader = new XmlTextReader(fileName);
                reader.XmlResolver = null;
                reader.MoveToContent();
                reader.Read();
                while (!reader.EOF)
                {
                    reader.Read();
                    reader.MoveToContent();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Only the first ProjectExtensions element that leads to a Host element is
                        // used, because the method returns from inside this block.
                        if (NativeMethods.CompareADXStrings(reader.Name, "ProjectExtensions"))
                        {
                            if (reader.ReadToFollowing("ProjectProperties"))
                            {
                                // These two values are assigned from GetAttribute, so an absent
                                // attribute replaces the caller's value with null.
                                appType = reader.GetAttribute("ApplicationType");
                                officeVersion = reader.GetAttribute("OfficeVersion");
                                // If Host is not found, appType and officeVersion may already be
                                // updated even though the method goes on to return false.
                                if (reader.ReadToFollowing("Host"))
                                {
                                    hostName = reader.GetAttribute("Name");
                                    // HostItem is searched before VSTO_CompatibleProducts. If
                                    // HostItem appears later in the file, the forward-only reader
                                    // has already passed the products element.
                                    if (reader.ReadToFollowing("HostItem"))
                                        canonicalName = reader.GetAttribute("CanonicalName");
                                    if (reader.ReadToFollowing("VSTO_CompatibleProducts"))
                                    {
                                        if (reader.ReadToDescendant("Product"))
                                        {
                                            productGuid = reader.GetAttribute("Code");
                                        }
                                    }
                                    // Marks success even if canonicalName or productGuid were not
                                    // found; the caller only sees the values those ref arguments
                                    // held before.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            // Returned when no ProjectExtensions and ProjectProperties block is followed by a Host
            // element.
            return false;
        }
    }
}
