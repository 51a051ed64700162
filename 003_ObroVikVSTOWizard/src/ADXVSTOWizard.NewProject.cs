/*
 * Generates a new Office add-in project and, when asked, a matching setup project. NewProject
 * shows the OBDELIXWizUI dialog and turns its choices into host- and version-specific strings. It
 * then pulls numbered source templates from a late-bound TemplateGenerator COM object, fills their
 * %SAFE_...% placeholders and writes the results to disk. The project file is added to the DTE
 * solution and given references, a strong-name key and, for Office version 12, a manifest
 * certificate. A setup project is generated and pruned, and the add-in module is opened in the
 * code editor; the fields officeVersion and runtimeVersion are overwritten on the way.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Configuration.Install;
using System.Xml;
using EnvDTE;
using DeployPluginsLib80;

namespace ObroVik.VSTO.Wizard
{
    #region ADXVSTOWizard

    public partial class ADXVSTOWizard : IDTWizard, IWin32Window
    {
        #region NewProject
        /// <summary>
        /// Returns the wizardResult that follows from how the dialog closed: OK gives
        /// wizardResultSuccess, Retry gives wizardResultBackOut, Cancel gives wizardResultCancel,
        /// and any other result gives wizardResultFailure. Failures while generating files or the
        /// setup project are shown through NativeMethods.DoError and swallowed, so OK still yields
        /// success even if part of the output is missing. A failure while creating the template
        /// object, the project folder or the solution is not caught and leaves the method by
        /// exception. customParams must hold at least four items, because index 3 is read before
        /// the dialog opens.
        /// </summary>
        private wizardResult NewProject(OBDELIXNewProjectType prjType, string newProjectName, string newProjectLocation, string vsInstallDiretory, bool exclusiveProject, string newSolutionName, bool runSilent, object[] customParams, string assembliesFolder, string sdkRoot)
        {
            // Language of the generated project. Each language branch below overwrites it, and the
            // setup step later uses it to pick its template and its assembly-pruning rules. If no
            // language option was checked, no branch runs and it stays CSharp.
            OBDELIXProjectLang prjLang = OBDELIXProjectLang.CSharp;
            // These are defaults only. needSetup, needSign and supportUACAnswer are overwritten
            // from the dialog's check boxes after it closes, whether or not it was shown.
            bool needSetup = true;
            bool supportUACAnswer = true;
            bool sdkIsAvailable = false;
            bool needSign = true;
            // Starts as the IDE's registry root and is cut down to a version string below. That
            // string is passed to the dialog and to the deployment and language checks, and is
            // compared with 8.0.
            string redistPath = ((_DTE)application).RegistryRoot;
            // The fourth custom parameter is expected to be a string. A value of another type
            // makes this cast throw before any dialog appears.
            string redistDir = (string)customParams[3];
            // When the parameter carries the WIZARD_INSTALL_PATH = marker, everything up to and
            // including the marker is cut off and the rest is trimmed; 21 is the marker's length.
            // For example, "WIZARD_INSTALL_PATH = C:\Kit\Bin" becomes "C:\Kit\Bin". Without the
            // marker the value is used as given. The result later feeds %SAFE_BIN_DIR% and
            // %SAFE_BIN_REDIST% in the setup template.
            if (NativeMethods.IndexOfADXString(redistDir, "WIZARD_INSTALL_PATH =") != -1)
                redistDir = redistDir.Remove(0, NativeMethods.IndexOfADXString(redistDir, "WIZARD_INSTALL_PATH =") + 21).Trim();

            // Keeps only the last three characters of the registry root, so a root ending in \9.0
            // leaves 9.0 and one ending in \8.0 leaves 8.0. The root must be at least three
            // characters long for Remove to succeed.
            redistPath = redistPath.Remove(0, redistPath.Length - 3);

            // Records whether sn.exe exists under sdkRoot\Bin. Each language branch later hands
            // this same sn.exe path to CreateSNKFile.
            sdkIsAvailable = File.Exists(Path.Combine(sdkRoot, "Bin\\sn.exe"));

            // The dialog is built with the trimmed IDE version string and then told which project
            // type it is creating.
            OBDELIXWizUI wizard = new OBDELIXWizUI(redistPath);
            wizard.ProjectType = prjType;
            // Only the Addin type gets its own title and note. Any other type keeps whatever texts
            // the dialog starts with.
            switch (prjType)
            {
                case OBDELIXNewProjectType.Addin:
                    wizard.Text = "ObroVik 2009 for Microsoft VSTO Wizard: New Add-in Project";
                    wizard.LbNote.Text = "This will create a Microsoft Office Add-in Project.";
                    break;
                default:
                    break;
            }
            // The setup check box is usable only when IsDeploymentAvailable reports true for this
            // IDE version, and it starts checked exactly when it is usable. A disabled box stays
            // unchecked, so needSetup ends up false and no setup project is made.
            wizard.ChkSetup.Enabled = this.IsDeploymentAvailable(redistPath);
            wizard.ChkSetup.Checked = wizard.ChkSetup.Enabled;
            // Cancel is the fallback. If wizard_UI is false the dialog is never shown, so the
            // method ends in the Cancel case after reading the controls' initial values.
            DialogResult dlgResult = DialogResult.Cancel;
            // Language options and ProjectApp visibility are prepared only when the dialog is
            // actually going to be shown.
            if (this.wizard_UI)
            {
                // Each language option is enabled by asking whether that language's package GUID
                // is installed for this IDE version. The Chrome option uses its own check.
                wizard.CSharp.Enabled = this.IsLanguageInstalled(redistPath, "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}");
                wizard.VB.Enabled = this.IsLanguageInstalled(redistPath, "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}");
                wizard.Chrome.Enabled = this.IsChromeInstalled(redistPath);
                // The first enabled option of CSharp, VB and Chrome, in that order, is
                // preselected. With none of them enabled, the Next button is disabled.
                if (wizard.CSharp.Enabled)
                    wizard.CSharp.Checked = true;
                else if (wizard.VB.Enabled)
                    wizard.VB.Checked = true;
                else if (wizard.Chrome.Enabled)
                    wizard.Chrome.Checked = true;
                else
                    wizard.btnNext.Enabled = false;

                // For IDE version 8.0 the ProjectApp control is hidden.
                if (NativeMethods.CompareADXStrings(redistPath, "8.0"))
                {
                    wizard.ProjectApp.Visible = false;
                }

                // The wizard class itself implements IWin32Window, so passing this makes the
                // dialog owned by it.
                dlgResult = wizard.ShowDialog(this);
            }
            // Choices are read after the dialog has closed. These reads happen for every dialog
            // result, including Cancel.
            needSetup = wizard.ChkSetup.Checked;
            needSign = wizard.ChkUser.Checked;
            supportUACAnswer = wizard.ChkUAC.Checked;
            // The Office version picked in the combo box is mapped to a major version number used
            // throughout: 2003 becomes 11, 2007 becomes 12, and any other item becomes 13. The
            // combo box must have a selected item, since SelectedItem.ToString() is called on it.
            // The result goes into the officeVersion field, which later decides templates,
            // references and signing.
            officeVersion = wizard.cmbVersion.SelectedItem.ToString();
            if (officeVersion.Equals("2003"))
                officeVersion = "11";
            else if (officeVersion.Equals("2007"))
                officeVersion = "12";
            else
                officeVersion = "13";
            // The host application chosen in the dialog. The switch below handles seven single
            // hosts. A value matching none of them leaves all host strings empty, and the
            // placeholders that take those strings are then filled with empty text.
            TargetApplications targetAppType = wizard.SupportedApps;

            // Everything that creates files runs only in the OK case. The other results just
            // dispose the dialog and report back.
            switch (dlgResult)
            {
                // In the OK path, targetAppType, officeVersion and the language option checked in
                // the dialog decide every step that follows.
                case DialogResult.OK:
                    // itemFile holds the path of the temporary project template written under the
                    // user's Templates folder. template holds the late-bound TemplateGenerator
                    // object, which the finally block at the end releases.
                    string itemFile = "";
                    object template = null;
                    wizard.Dispose();
                    // These host strings all start empty. Whichever ones the host switch does not
                    // set are later substituted as empty strings into the templates.
                    string hostAssemblyID = string.Empty;
                    string appType = string.Empty;
                    string hostName = string.Empty;
                    string hostPackage = string.Empty;
                    string itemTemplates = string.Empty;
                    string debugInfo = string.Empty;
                    string hostAssemblyName = string.Empty;
                    string hostAssemblyType = string.Empty;
                    string officeAssemblies = string.Empty;
                    string piaAlias = string.Empty;

                    // Office version 11 uses one host package GUID and every other version uses
                    // the second one. The value goes into %SAFE_HOSTPACKAGE% of the project
                    // template.
                    if (officeVersion.Equals("11"))
                        hostPackage = "{D53BAEDE-5B63-42BE-8267-3DED11EDC582}";
                    else
                        hostPackage = "{D2B20FF5-A6E5-47E1-90E8-463C6860CB05}";
                    // A runtimeVersion that is already set is forced to 3.5 for Office versions
                    // other than 11, and kept as it is for 11. An empty runtimeVersion stays
                    // empty, so %FRAMEWORK_VERSION% is left untouched in the project template and
                    // the 3.5 references are not added.
                    if (runtimeVersion != string.Empty)
                    {
                        if (!officeVersion.Equals("11"))
                        {
                            runtimeVersion = "3.5";
                        }
                    }
                    // Fills the host strings for the chosen application. appType and hostName
                    // match except for Project, whose hostName is MSProject. debugInfo has the
                    // shape #registry key#executable; for example, with officeVersion 12 and Excel
                    // it is #Software\Microsoft\Office\12.0\Excel\InstallRoot\Path#excel.exe.
                    switch (targetAppType)
                    {
                        // Besides the common host strings, Excel is later the only host to get the
                        // ExcelLocale1033 lines, and one of the two hosts that get smart-tag code.
                        case TargetApplications.ohaExcel:
                            appType = "Excel";
                            hostName = "Excel";
                            hostAssemblyName = "Microsoft.Office.Interop.Excel";
                            hostAssemblyType = "Microsoft.Office.Interop.Excel.Application";
                            // Item-template GUIDs are set only when the C# or VB option is checked
                            // and officeVersion is not 11. With the Chrome option, or with version
                            // 11, itemTemplates stays empty.
                            if (wizard.CSharp.Checked)
                            {
                                if (officeVersion.Equals("11"))
                                    itemTemplates = string.Empty;
                                else
                                    itemTemplates = "{147FB6A7-F239-4523-AE65-B6A4E49B361F}";
                            }
                            else if (wizard.VB.Checked)
                            {
                                if (officeVersion.Equals("11"))
                                    itemTemplates = string.Empty;
                                else
                                    itemTemplates = "{2606E7C9-5071-4B63-9A83-C66A32B1669F}";
                            }
                            debugInfo = "#Software\\Microsoft\\Office\\" + officeVersion + ".0\\Excel\\InstallRoot\\Path#excel.exe";
                            // officeAssemblies and hostAssemblyID feed %SAFE_FEATURE% and
                            // %SAFE_PIAFEATURE%. piaAlias feeds %SAFE_USING% and %SAFE_PIA% and is
                            // written as an alias declaration, Excel =
                            // Microsoft.Office.Interop.Excel.
                            officeAssemblies = "EXCELFiles";
                            hostAssemblyID = "EXCEL_PIA";
                            piaAlias = "Excel = Microsoft.Office.Interop.Excel";
                            break;
                        // InfoPath sets no item-template GUID for any language, so
                        // %SAFE_ITEMTEMPLATES% becomes empty for it.
                        case TargetApplications.ohaInfoPath:
                            appType = "InfoPath";
                            hostName = "InfoPath";
                            hostAssemblyName = "Microsoft.Office.Interop.InfoPath";
                            hostAssemblyType = "Microsoft.Office.Interop.InfoPath.Application";
                            debugInfo = "#Software\\Microsoft\\Office\\" + officeVersion + ".0\\InfoPath\\InstallRoot\\Path#infopath.exe";
                            officeAssemblies = "XDOCSFiles";
                            hostAssemblyID = "XDocs_PIA";
                            piaAlias = "InfoPath = Microsoft.Office.Interop.InfoPath";
                            break;
                        // Outlook has its own pair of item-template GUIDs, unlike PowerPoint and
                        // Word, which reuse the Excel pair.
                        case TargetApplications.ohaOutlook:
                            appType = "Outlook";
                            hostName = "Outlook";
                            hostAssemblyName = "Microsoft.Office.Interop.Outlook";
                            hostAssemblyType = "Microsoft.Office.Interop.Outlook.Application";
                            if (wizard.CSharp.Checked)
                            {
                                if (officeVersion.Equals("11"))
                                    itemTemplates = string.Empty;
                                else
                                    itemTemplates = "{6E5EA054-14B1-4B94-B572-EC515AE24E91}";
                            }
                            else if (wizard.VB.Checked)
                            {
                                if (officeVersion.Equals("11"))
                                    itemTemplates = string.Empty;
                                else
                                    itemTemplates = "{66FE057A-6BD5-4A46-8060-3C3E596574A0}";
                            }
                            debugInfo = "#Software\\Microsoft\\Office\\" + officeVersion + ".0\\Outlook\\InstallRoot\\Path#outlook.exe";
                            officeAssemblies = "OUTLOOKFiles";
                            hostAssemblyID = "Outlook_PIA";
                            piaAlias = "Outlook = Microsoft.Office.Interop.Outlook";
                            break;
                        // PowerPoint reuses the same C# and VB item-template GUIDs as Excel and
                        // Word.
                        case TargetApplications.ohaPowerPoint:
                            appType = "PowerPoint";
                            hostName = "PowerPoint";
                            hostAssemblyName = "Microsoft.Office.Interop.PowerPoint";
                            hostAssemblyType = "Microsoft.Office.Interop.PowerPoint.Application";
                            if (wizard.CSharp.Checked)
                            {
                                if (officeVersion.Equals("11"))
                                    itemTemplates = string.Empty;
                                else
                                    itemTemplates = "{147FB6A7-F239-4523-AE65-B6A4E49B361F}";
                            }
                            else if (wizard.VB.Checked)
                            {
                                if (officeVersion.Equals("11"))
                                    itemTemplates = string.Empty;
                                else
                                    itemTemplates = "{2606E7C9-5071-4B63-9A83-C66A32B1669F}";
                            }
                            debugInfo = "#Software\\Microsoft\\Office\\" + officeVersion + ".0\\PowerPoint\\InstallRoot\\Path#powerpnt.exe";
                            officeAssemblies = "PPTFiles";
                            hostAssemblyID = "PowerPoint_PIA";
                            piaAlias = "PowerPoint = Microsoft.Office.Interop.PowerPoint";
                            break;
                        // Project is the one host whose hostName (MSProject) differs from its
                        // appType (Project). The registry path in debugInfo uses Project, and the
                        // executable is winproj.exe. Like InfoPath and Visio, it gets no
                        // item-template GUID.
                        case TargetApplications.ohaProject:
                            appType = "Project";
                            hostName = "MSProject";
                            hostAssemblyName = "Microsoft.Office.Interop.MSProject";
                            hostAssemblyType = "Microsoft.Office.Interop.MSProject.Application";
                            debugInfo = "#Software\\Microsoft\\Office\\" + officeVersion + ".0\\Project\\InstallRoot\\Path#winproj.exe";
                            officeAssemblies = "PROJECTFiles";
                            hostAssemblyID = "PROJECT_PIA";
                            piaAlias = "MSProject = Microsoft.Office.Interop.MSProject";
                            break;
                        // Visio, like Project, later gets empty custom-task-pane and smart-tag
                        // code and no MyRibbon files.
                        case TargetApplications.ohaVisio:
                            appType = "Visio";
                            hostName = "Visio";
                            hostAssemblyName = "Microsoft.Office.Interop.Visio";
                            hostAssemblyType = "Microsoft.Office.Interop.Visio.Application";
                            debugInfo = "#Software\\Microsoft\\Office\\" + officeVersion + ".0\\Visio\\InstallRoot\\Path#visio.exe";
                            officeAssemblies = "VISIOFiles";
                            hostAssemblyID = "Visio_PIA";
                            piaAlias = "Visio = Microsoft.Office.Interop.Visio";
                            break;
                        // Word reuses the Excel item-template GUIDs and, with Excel, is one of the
                        // two hosts that later get smart-tag code.
                        case TargetApplications.ohaWord:
                            appType = "Word";
                            hostName = "Word";
                            hostAssemblyName = "Microsoft.Office.Interop.Word";
                            hostAssemblyType = "Microsoft.Office.Interop.Word.Application";
                            if (wizard.CSharp.Checked)
                            {
                                if (officeVersion.Equals("11"))
                                    itemTemplates = string.Empty;
                                else
                                    itemTemplates = "{147FB6A7-F239-4523-AE65-B6A4E49B361F}";
                            }
                            else if (wizard.VB.Checked)
                            {
                                if (officeVersion.Equals("11"))
                                    itemTemplates = string.Empty;
                                else
                                    itemTemplates = "{2606E7C9-5071-4B63-9A83-C66A32B1669F}";
                            }
                            debugInfo = "#Software\\Microsoft\\Office\\" + officeVersion + ".0\\Word\\InstallRoot\\Path#WINWORD.EXE";
                            officeAssemblies = "WORDFiles";
                            hostAssemblyID = "WORD_PIA";
                            piaAlias = "Word = Microsoft.Office.Interop.Word";
                            break;
                    }

                    // This try has only a finally, which releases the COM template object. Work
                    // done before the inner try (creating the template object, the project folder
                    // and the solution) is therefore not caught, and a failure there leaves
                    // NewProject by exception. Later work is guarded by inner catch blocks.
                    try
                    {
                        // The template source is created by ProgID through late-bound COM. Each
                        // later GetTemplate call passes an integer index and converts the returned
                        // value to a string.
                        template = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTOUtils.TemplateGenerator");

                        // strProjectMask starts empty and gets "<project>\" when a solution name
                        // is supplied. It is overwritten with OBDELIXModule before the code-window
                        // search that uses it.
                        string strProjectMask = "";
                        string solutionFullName = string.Empty;
                        // RootProject is set only when a language branch adds the project to the
                        // solution. The setup step and the code-window step read it afterward.
                        Project RootProject = null;
                        Window windowProperties = null;
                        Solution currSolution = ((_DTE)application).Solution;

                        // The project name is the file name without its extension, so
                        // MyAddin.csproj gives MyAddin. A name containing a dot, such as My.Addin,
                        // also loses its last part and gives My.
                        string strProjectName = Path.GetFileNameWithoutExtension(newProjectName);
                        // The project folder is created up front, because every language branch
                        // first checks that it exists and does nothing when it is missing.
                        if (!Directory.Exists(newProjectLocation))
                            Directory.CreateDirectory(newProjectLocation);
                        // With no solution name supplied, the name of the currently open solution
                        // is reused, or the project name if no saved solution is open. A new
                        // solution is then created in the project folder only for an exclusive
                        // project.
                        if (newSolutionName == string.Empty)
                        {
                            if (((_Solution)currSolution).FullName != string.Empty)
                                newSolutionName = Path.GetFileNameWithoutExtension(((_Solution)currSolution).FullName);
                            else
                                newSolutionName = newProjectName;
                            if (exclusiveProject)
                            {
                                // solutionFullName is set only when a solution is created here.
                                // Otherwise it stays empty and the SaveAs at the end is
                                // skipped.
                                solutionFullName = Path.Combine(newProjectLocation, newSolutionName + ".sln");
                                ((_Solution)currSolution).Create(newProjectLocation, newSolutionName);
                            }
                        }
                        else
                        {
                            strProjectMask = newProjectName + "\\";
                            if (exclusiveProject)
                            {
                                // With a solution name supplied and an exclusive project, the
                                // solution goes into the parent of the project folder. For
                                // newProjectLocation C:\Work\Addin1 and the name Sol, the solution
                                // file is C:\Work\Sol.sln; GetFullPath collapses the ..\ step.
                                solutionFullName = Path.GetFullPath(Path.Combine(newProjectLocation, "..\\" + newSolutionName + ".sln"));
                                ((_Solution)currSolution).Create(Path.GetFullPath(Path.Combine(newProjectLocation, "..\\")), newSolutionName);
                            }
                        }

                        // Errors inside the three language branches are shown by
                        // NativeMethods.DoError. Execution then continues with the setup step and
                        // the code-window step.
                        try
                        {
                            #region C#
                            // Exactly one of the C#, VB and Chrome branches runs, following the
                            // option checked in the dialog; none runs if no option was checked.
                            // Each branch writes its source files, builds a project template, adds
                            // the project to the solution, sets up references and signing, and
                            // saves the project.
                            if (wizard.CSharp.Checked)
                            {
                                prjLang = OBDELIXProjectLang.CSharp;
                                string[] splitArray = null;
                                string itemString = string.Empty;
                                if (Directory.Exists(newProjectLocation))
                                {
                                    // The C# branch writes its source files straight into the
                                    // project folder. The Properties subfolder is created first so
                                    // the files under it can be written.
                                    Directory.CreateDirectory(Path.Combine(newProjectLocation, "Properties"));
                                    // AssemblyInfo.cs comes from template 30 for Office version 11
                                    // and from template 31 otherwise. Only the template-31 text
                                    // gets the Excel-specific using line and ExcelLocale1033
                                    // attribute; for other hosts those two placeholders are
                                    // removed.
                                    if (officeVersion.Equals("11"))
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 30 }));
                                    else
                                    {
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 31 }));
                                        if (targetAppType == TargetApplications.ohaExcel)
                                        {
                                            itemString = itemString.Replace("%SAFE_EXCEL_TOOLS%", "using Microsoft.Office.Tools.Excel;");
                                            itemString = itemString.Replace("%SAFE_EXCEL_LOCAL%", "[assembly: ExcelLocale1033(true)]");
                                        }
                                        else
                                        {
                                            itemString = itemString.Replace("%SAFE_EXCEL_TOOLS%", string.Empty);
                                            itemString = itemString.Replace("%SAFE_EXCEL_LOCAL%", string.Empty);
                                        }
                                    }
                                    // Each project gets a fresh GUID for %SAFE_PROJECT_GUID%, in
                                    // "D" form: 32 lowercase hex digits in 8-4-4-4-12 groups. The
                                    // project name becomes its namespace.
                                    itemString = itemString.Replace("%SAFE_PROJECT_GUID%", Guid.NewGuid().ToString("D"));
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    // Templates use ^ as a separator, and WriteStrings receives
                                    // the pieces split on it. Split returns at least one element
                                    // even for an empty string, so the Length check passes and the
                                    // file is written every time.
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "Properties\\AssemblyInfo.cs"), splitArray);
                                    // Template 32 becomes Properties\Resources.Designer.cs and
                                    // template 33 becomes Properties\Settings.Designer.cs. Both
                                    // only need the namespace filled in.
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 32 }));
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "Properties\\Resources.Designer.cs"), splitArray);
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 33 }));
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "Properties\\Settings.Designer.cs"), splitArray);
                                    // Templates 16 and 17 become Resources.resx and
                                    // Settings.settings. No placeholders are replaced in them
                                    // here, and all three language branches use the same two
                                    // texts.
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 16 }));
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "Properties\\Resources.resx"), splitArray);
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 17 }));
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "Properties\\Settings.settings"), splitArray);
                                    // The designer template depends on version and host: 34 for
                                    // Office 11, 50 for Outlook on later versions, and 35 for
                                    // every other host on later versions.
                                    if (officeVersion.Equals("11"))
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 34 }));
                                    else
                                    {
                                        if (targetAppType == TargetApplications.ohaOutlook)
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 50 }));
                                        else
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 35 }));
                                    }
                                    // Like the other generated sources, the designer takes the
                                    // project name as its namespace, so a project named Addin1
                                    // produces namespace Addin1.
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    // The host assembly name and application type chosen by the
                                    // host switch go into the designer, for example
                                    // Microsoft.Office.Interop.Excel and
                                    // Microsoft.Office.Interop.Excel.Application.
                                    itemString = itemString.Replace("%SAFE_HOST_ASSEMBLY%", hostAssemblyName);
                                    itemString = itemString.Replace("%SAFE_HOST_TYPE%", hostAssemblyType);
                                    // Project and Visio get no custom task pane code, so all five
                                    // CTP placeholders are removed for them. Every other host gets
                                    // a CustomTaskPanes field plus its Dispose, BeginInit, EndInit
                                    // and construction lines. Each placeholder is replaced in both
                                    // cases, so no literal %SAFE_CTP_...% text is left in the
                                    // source.
                                    if (targetAppType == TargetApplications.ohaProject ||
                                        targetAppType == TargetApplications.ohaVisio)
                                    {
                                        itemString = itemString.Replace("%SAFE_CTP_DECL%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_CTP_DISPOSE%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_CTP_BEGININIT%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_CTP_ENDINIT%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_CTP_INIT%", string.Empty);
                                    }
                                    else
                                    {
                                        // These strings are literal C# statements placed into the
                                        // designer. The construction line refers to ItemProvider
                                        // and HostContext on the generated class.
                                        itemString = itemString.Replace("%SAFE_CTP_DECL%", "internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;");
                                        itemString = itemString.Replace("%SAFE_CTP_DISPOSE%", "this.CustomTaskPanes.Dispose();");
                                        itemString = itemString.Replace("%SAFE_CTP_BEGININIT%", "this.CustomTaskPanes.BeginInit();");
                                        itemString = itemString.Replace("%SAFE_CTP_ENDINIT%", "this.CustomTaskPanes.EndInit();");
                                        itemString = itemString.Replace("%SAFE_CTP_INIT%",
                                            "this.CustomTaskPanes = new Microsoft.Office.Tools.CustomTaskPaneCollection(this.ItemProvider, this.HostContext, \"CustomTaskPanes\", this, \"CustomTaskPanes\");");
                                    }
                                    // Smart-tag code is filled in only for Excel and Word. For the
                                    // other five hosts, all %SAFE_STT_...% placeholders are
                                    // emptied.
                                    if (targetAppType == TargetApplications.ohaExcel ||
                                        targetAppType == TargetApplications.ohaWord)
                                    {
                                        itemString = itemString.Replace("%SAFE_STT_DECL%", "internal Microsoft.Office.Tools.SmartTagCollection VstoSmartTags;");
                                        itemString = itemString.Replace("%SAFE_STT_DISPOSE%", "this.VstoSmartTags.Dispose();");
                                        itemString = itemString.Replace("%SAFE_STT_BEGININIT%", "this.VstoSmartTags.BeginInit();");
                                        itemString = itemString.Replace("%SAFE_STT_ENDINIT%", "this.VstoSmartTags.EndInit();");
                                        itemString = itemString.Replace("%SAFE_STT_INIT%",
                                            "this.VstoSmartTags = new Microsoft.Office.Tools.SmartTagCollection(this.ItemProvider, this.HostContext, \"VstoSmartTags\", this, \"VstoSmartTags\");");
                                    }
                                    else
                                    {
                                        itemString = itemString.Replace("%SAFE_STT_DECL%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_STT_DISPOSE%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_STT_BEGININIT%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_STT_ENDINIT%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_STT_INIT%", string.Empty);
                                    }
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "ThisAddin.Designer.cs"), splitArray);
                                    // The designer XML comes from GetThisAddInXML for the host and
                                    // version rather than from the COM template object. Only its
                                    // namespace is replaced.
                                    itemString = GetThisAddInXML(targetAppType, officeVersion);
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "ThisAddin.Designer.xml"), splitArray);
                                    // ThisAddIn.cs uses template 36 for Office 11, where only
                                    // Excel gets a line wrapping Application in
                                    // ExcelLocale1033Proxy. Later versions use template 37 and
                                    // always drop the proxy placeholder.
                                    if (officeVersion.Equals("11"))
                                    {
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 36 }));
                                        if (targetAppType == TargetApplications.ohaExcel)
                                            itemString = itemString.Replace("%SAFE_EXCEL_PROXY%", "this.Application = (Excel.Application)Microsoft.Office.Tools.Excel.ExcelLocale1033Proxy.Wrap(typeof(Excel.Application), this.Application);");
                                        else
                                            itemString = itemString.Replace("%SAFE_EXCEL_PROXY%", string.Empty);
                                    }
                                    else
                                    {
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 37 }));
                                        itemString = itemString.Replace("%SAFE_EXCEL_PROXY%", string.Empty);
                                    }
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    // The add-in class name is fixed. The file written below and
                                    // the search that opens the code window near the end both rely
                                    // on the name "OBDELIXModule".
                                    itemString = itemString.Replace("%SAFE_CLASS_NAME%", "OBDELIXModule");
                                    // %SAFE_USING% receives the alias text from the host switch,
                                    // for example Word = Microsoft.Office.Interop.Word.
                                    itemString = itemString.Replace("%SAFE_USING%", piaAlias);
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "ThisAddIn.cs"), splitArray);
                                    // Template 1 is the add-in module class. Its placeholders have
                                    // different names from those in the ThisAddIn templates:
                                    // %SAFE_NAMESPACE_NAME%, %SAFE_CLASS%, %SAFE_PIA% and
                                    // %SAFE_APPCLASS%.
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 1 }));
                                    itemString = itemString.Replace("%SAFE_NAMESPACE_NAME%", strProjectName);
                                    itemString = itemString.Replace("%SAFE_CLASS%", "OBDELIXModule");
                                    itemString = itemString.Replace("%SAFE_PIA%", piaAlias);
                                    itemString = itemString.Replace("%SAFE_APPCLASS%", hostAssemblyType);
                                    // Each host maps to an OBDELIX...Addin base class and an
                                    // accessor property name; for example, Outlook gives
                                    // OBDELIXOutlookAddin and OutlookApp. A host outside these
                                    // seven leaves both placeholders in the text.
                                    switch (targetAppType)
                                    {
                                        case TargetApplications.ohaExcel:
                                            itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXExcelAddin");
                                            itemString = itemString.Replace("%SAFE_PROPERTY%", "ExcelApp");
                                            break;
                                        case TargetApplications.ohaOutlook:
                                            itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXOutlookAddin");
                                            itemString = itemString.Replace("%SAFE_PROPERTY%", "OutlookApp");
                                            break;
                                        case TargetApplications.ohaPowerPoint:
                                            itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXPowerPointAddin");
                                            itemString = itemString.Replace("%SAFE_PROPERTY%", "PowerPointApp");
                                            break;
                                        case TargetApplications.ohaWord:
                                            itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXWordAddin");
                                            itemString = itemString.Replace("%SAFE_PROPERTY%", "WordApp");
                                            break;
                                        case TargetApplications.ohaInfoPath:
                                            itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXInfoPathAddin");
                                            itemString = itemString.Replace("%SAFE_PROPERTY%", "InfoPathApp");
                                            break;
                                        case TargetApplications.ohaProject:
                                            itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXMSProjectAddin");
                                            itemString = itemString.Replace("%SAFE_PROPERTY%", "ProjectApp");
                                            break;
                                        case TargetApplications.ohaVisio:
                                            itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXVisioAddin");
                                            itemString = itemString.Replace("%SAFE_PROPERTY%", "VisioApp");
                                            break;
                                    }
                                    // On Office 11 the ribbon interface is replaced with the
                                    // ObroVik.VSTO one, so the generated code does not depend on
                                    // the Office ribbon type there.
                                    string ribbonSupport = this.GetRibbonSupportCode(OBDELIXProjectLang.CSharp, "OBDELIXModule", strProjectName);
                                    if (officeVersion.Equals("11"))
                                    {
                                        ribbonSupport = ribbonSupport.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                                    }
                                    // The ribbon code is spliced in just before the last closing
                                    // brace, so it lands inside the outermost block. For text
                                    // ending in "  }" followed by a final "}", the insertion goes
                                    // before that final brace. If the search returns 0 or less,
                                    // the module is written without ribbon code.
                                    int commaPos = NativeMethods.LastIndexOfADXString(itemString, "}");
                                    if (commaPos > 0)
                                        itemString = itemString.Insert(commaPos, ribbonSupport);
                                    splitArray = itemString.Split('\''); // the module's item template, split as the item wizard splits it

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "OBDELIXModule.cs"), splitArray);
                                    // MyRibbon files are generated only for Office version 12, and
                                    // only for Excel, Outlook, PowerPoint and Word. Versions 11
                                    // and 13, and the other three hosts, get none.
                                    if (officeVersion.Equals("12"))
                                    {
                                        if (targetAppType != TargetApplications.ohaInfoPath &&
                                            targetAppType != TargetApplications.ohaVisio &&
                                            targetAppType != TargetApplications.ohaProject)
                                        {
                                            // Template 38 becomes MyRibbon.Designer.cs, filled
                                            // with a ribbon type string per host. Outlook's value
                                            // lists two ribbon IDs separated by a comma.
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 38 }));
                                            itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                            itemString = itemString.Replace("%SAFE_CLASS_NAME%", "MyRibbon");
                                            switch (targetAppType)
                                            {
                                                case TargetApplications.ohaExcel:
                                                    itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.Excel.Workbook");
                                                    break;
                                                case TargetApplications.ohaOutlook:
                                                    itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.Outlook.Mail.Compose, Microsoft.Outlook.Mail.Read");
                                                    break;
                                                case TargetApplications.ohaPowerPoint:
                                                    itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.PowerPoint.Presentation");
                                                    break;
                                                case TargetApplications.ohaWord:
                                                    itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.Word.Document");
                                                    break;
                                                case TargetApplications.ohaExcel | TargetApplications.ohaWord:
                                                    break;
                                            }
                                            splitArray = itemString.Split('^');

                                            if (splitArray.Length > 0)
                                                WriteStrings(Path.Combine(newProjectLocation, "MyRibbon.Designer.cs"), splitArray);
                                            // Template 39 becomes MyRibbon.cs, with the same fixed
                                            // class name MyRibbon as its designer part.
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 39 }));
                                            itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                            itemString = itemString.Replace("%SAFE_CLASS_NAME%", "MyRibbon");
                                            splitArray = itemString.Split('^');

                                            if (splitArray.Length > 0)
                                                WriteStrings(Path.Combine(newProjectLocation, "MyRibbon.cs"), splitArray);
                                        }
                                    }
                                    // The project template is first written to the user's
                                    // Templates special folder under the fixed name Empty
                                    // Project.csproj, and that folder is created if it is missing.
                                    // The template is copied into the project folder and deleted
                                    // once the project has been added.
                                    itemFile = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Templates), "Empty Project.csproj"));
                                    if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Templates)))
                                        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Templates));
                                    // InfoPath, Visio and Project ask GetCSharpTemplate for the
                                    // false variant, and the other hosts ask for the true one.
                                    // These are the same three hosts that are left out of the
                                    // MyRibbon files.
                                    if (targetAppType == TargetApplications.ohaInfoPath ||
                                        targetAppType == TargetApplications.ohaVisio ||
                                        targetAppType == TargetApplications.ohaProject)
                                    {
                                        itemString = GetCSharpTemplate(false, officeVersion);
                                    }
                                    else
                                    {
                                        itemString = GetCSharpTemplate(true, officeVersion);
                                    }
                                    // Fills the project template with the name, the framework
                                    // version (only when runtimeVersion is set), host type and
                                    // name, host package, item templates, debug info, namespace,
                                    // feature names and Office version.
                                    itemString = itemString.Replace("%PROJECTNAME%", strProjectName);
                                    if (runtimeVersion != string.Empty)
                                        itemString = itemString.Replace("%FRAMEWORK_VERSION%", runtimeVersion);
                                    itemString = itemString.Replace("%SAFE_APPTYPE%", appType);
                                    itemString = itemString.Replace("%SAFE_HOSTNAME%", hostName);
                                    itemString = itemString.Replace("%SAFE_HOSTPACKAGE%", hostPackage);
                                    itemString = itemString.Replace("%SAFE_ITEMTEMPLATES%", itemTemplates);
                                    itemString = itemString.Replace("%SAFE_DEBUGINFO%", debugInfo);
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    itemString = itemString.Replace("%SAFE_FEATURE%", officeAssemblies);
                                    itemString = itemString.Replace("%SAFE_PIAFEATURE%", hostAssemblyID);
                                    itemString = itemString.Replace("%SAFE_OFFICE_VERSION%", officeVersion);
                                    splitArray = itemString.Split('^');
                                    if (splitArray.Length > 0)
                                        WriteStrings(itemFile, splitArray);

                                    // The template is copied into the project folder as
                                    // <project>.csproj, next to the sources already written, and
                                    // that copy is added to the solution with exclusiveProject as
                                    // the second argument. The temporary template is deleted
                                    // afterward. If the template was not written, the exception
                                    // sends control to the catch below and no project is added.
                                    if (File.Exists(itemFile))
                                    {
                                        File.Copy(itemFile, Path.Combine(newProjectLocation, strProjectName + ".csproj"));
                                        RootProject = ((_Solution)currSolution).AddFromFile(Path.Combine(newProjectLocation, strProjectName + ".csproj"), exclusiveProject);
                                        File.Delete(itemFile);
                                    }
                                    else
                                        throw new Exception("Error while creating an empty template of the project.");
                                    // Versions other than 11 get an empty Manifests folder in the
                                    // project.
                                    if (!officeVersion.Equals("11"))
                                    {
                                        if (!Directory.Exists(Path.Combine(newProjectLocation, "Manifests")))
                                            Directory.CreateDirectory(Path.Combine(newProjectLocation, "Manifests"));
                                    }
                                    // References are reached late-bound: the References property
                                    // of RootProject.Object, then its Add method. CopyLocal is set
                                    // to false on each returned reference, so none of these
                                    // assemblies is copied to the build output.
                                    object objProject = RootProject.Object;
                                    object references = objProject.GetType().InvokeMember("References",
                                        BindingFlags.GetProperty,
                                        null,
                                        objProject,
                                        null);
                                    // ObroVik.VSTO.dll is added for every host and version.
                                    object vsProjReference = references.GetType().InvokeMember("Add",
                                        BindingFlags.Default | BindingFlags.InvokeMethod,
                                        null,
                                        references,
                                        new object[] { "ObroVik.VSTO.dll" });
                                    vsProjReference.GetType().InvokeMember("CopyLocal",
                                        BindingFlags.SetProperty,
                                        null,
                                        vsProjReference,
                                        new object[] { false });
                                    // System.Core.dll and System.Xml.Linq.dll are added only when
                                    // runtimeVersion equals 3.5. For Office versions other than
                                    // 11, any non-empty runtimeVersion was already set to 3.5
                                    // earlier.
                                    if (NativeMethods.CompareADXStrings(runtimeVersion, "3.5"))
                                    {
                                        vsProjReference = references.GetType().InvokeMember("Add",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            references,
                                            new object[] { "System.Core.dll" });
                                        vsProjReference.GetType().InvokeMember("CopyLocal",
                                            BindingFlags.SetProperty,
                                            null,
                                            vsProjReference,
                                            new object[] { false });
                                        vsProjReference = references.GetType().InvokeMember("Add",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            references,
                                            new object[] { "System.Xml.Linq.dll" });
                                        vsProjReference.GetType().InvokeMember("CopyLocal",
                                            BindingFlags.SetProperty,
                                            null,
                                            vsProjReference,
                                            new object[] { false });
                                    }
                                    // Only Outlook, Excel and Word get a Microsoft.Office.Tools
                                    // host assembly: the plain name for Office 11 and the .v9.0
                                    // name for later versions. PowerPoint, InfoPath, Project and
                                    // Visio get none here.
                                    if (officeVersion.Equals("11"))
                                    {
                                        if (targetAppType == TargetApplications.ohaOutlook)
                                        {
                                            vsProjReference = references.GetType().InvokeMember("Add",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                references,
                                                new object[] { "Microsoft.Office.Tools.Outlook" });
                                            vsProjReference.GetType().InvokeMember("CopyLocal",
                                                BindingFlags.SetProperty,
                                                null,
                                                vsProjReference,
                                                new object[] { false });
                                        }
                                        else if (targetAppType == TargetApplications.ohaExcel)
                                        {
                                            vsProjReference = references.GetType().InvokeMember("Add",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                references,
                                                new object[] { "Microsoft.Office.Tools.Excel" });
                                            vsProjReference.GetType().InvokeMember("CopyLocal",
                                                BindingFlags.SetProperty,
                                                null,
                                                vsProjReference,
                                                new object[] { false });
                                        }
                                        else if (targetAppType == TargetApplications.ohaWord)
                                        {
                                            vsProjReference = references.GetType().InvokeMember("Add",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                references,
                                                new object[] { "Microsoft.Office.Tools.Word" });
                                            vsProjReference.GetType().InvokeMember("CopyLocal",
                                                BindingFlags.SetProperty,
                                                null,
                                                vsProjReference,
                                                new object[] { false });
                                        }
                                    }
                                    else
                                    {
                                        if (targetAppType == TargetApplications.ohaOutlook)
                                        {
                                            vsProjReference = references.GetType().InvokeMember("Add",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                references,
                                                new object[] { "Microsoft.Office.Tools.Outlook.v9.0" });
                                            vsProjReference.GetType().InvokeMember("CopyLocal",
                                                BindingFlags.SetProperty,
                                                null,
                                                vsProjReference,
                                                new object[] { false });
                                        }
                                        else if (targetAppType == TargetApplications.ohaExcel)
                                        {
                                            vsProjReference = references.GetType().InvokeMember("Add",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                references,
                                                new object[] { "Microsoft.Office.Tools.Excel.v9.0" });
                                            vsProjReference.GetType().InvokeMember("CopyLocal",
                                                BindingFlags.SetProperty,
                                                null,
                                                vsProjReference,
                                                new object[] { false });
                                        }
                                        else if (targetAppType == TargetApplications.ohaWord)
                                        {
                                            vsProjReference = references.GetType().InvokeMember("Add",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                references,
                                                new object[] { "Microsoft.Office.Tools.Word.v9.0" });
                                            vsProjReference.GetType().InvokeMember("CopyLocal",
                                                BindingFlags.SetProperty,
                                                null,
                                                vsProjReference,
                                                new object[] { false });
                                        }
                                    }
                                    // CreateSNKFile is expected to leave <project>.snk in the
                                    // project folder. Signing is switched on only if that file
                                    // exists, and the project stores just the file name, which is
                                    // relative to the project folder.
                                    string strKernFileName = string.Empty;
                                    CreateSNKFile(Path.Combine(sdkRoot, "Bin\\sn.exe"), newProjectLocation, strProjectName);
                                    if (File.Exists(Path.Combine(newProjectLocation, strProjectName + ".snk")))
                                        strKernFileName = strProjectName + ".snk";
                                    if (!string.IsNullOrEmpty(strKernFileName))
                                    {
                                        RootProject.Properties.Item("SignAssembly").Value = true;
                                        RootProject.Properties.Item("AssemblyOriginatorKeyFile").Value = strKernFileName;
                                    }
                                    string keyFile = string.Empty;
                                    // A manifest-signing certificate is generated only for Office
                                    // version 12. For 11 and 13, keyFile stays empty and manifest
                                    // signing is not set.
                                    if (officeVersion.Equals("12"))
                                    {
                                        FileStream fileStream = null;
                                        try
                                        {
                                            // The key lives in a signature key container named
                                            // after the current Windows account
                                            // (WindowsIdentity.GetCurrent().Name), with provider
                                            // type 1. CreateCertificate returns the certificate
                                            // bytes, which are written to <project>.pfx;
                                            // FileMode.Create overwrites any earlier file of that
                                            // name.
                                            CspParameters cspParams = new CspParameters();
                                            cspParams.KeyNumber = (int)KeyNumber.Signature;
                                            cspParams.KeyContainerName = WindowsIdentity.GetCurrent().Name;
                                            cspParams.ProviderType = 1;
                                            byte[] arrCert = CreateCertificate(cspParams);
                                            fileStream = new FileStream(Path.Combine(newProjectLocation, strProjectName + ".pfx"), FileMode.Create);
                                            fileStream.Write(arrCert, 0, arrCert.Length);
                                            keyFile = Path.Combine(newProjectLocation, strProjectName + ".pfx");
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure is shown in a message box and keyFile
                                            // stays empty. The certificate step below is then
                                            // skipped, but project creation continues.
                                            MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        }
                                        finally
                                        {
                                            // The stream is closed here, before the certificate is
                                            // read back from disk, so the X509Certificate2
                                            // constructor sees the complete file.
                                            if (fileStream != null)
                                                fileStream.Close();
                                        }
                                    }
                                    // The certificate is read back from the .pfx to get its
                                    // thumbprint. The project then gets the thumbprint, the .pfx
                                    // file name only, and SignManifests set to true.
                                    if (!string.IsNullOrEmpty(keyFile))
                                    {
                                        X509Certificate2 cert = new X509Certificate2(keyFile);
                                        RootProject.Properties.Item("ManifestCertificateThumbprint").Value = cert.Thumbprint;
                                        RootProject.Properties.Item("ManifestKeyFile").Value = Path.GetFileName(keyFile);
                                        RootProject.Properties.Item("SignManifests").Value = true;
                                    }
                                    // Saving under the same .csproj path keeps the references and
                                    // properties set above.
                                    RootProject.Save(Path.Combine(newProjectLocation, strProjectName + ".csproj"));
                                }
                            }
                            #endregion
                            #region VB.NET
                            else if (wizard.VB.Checked)
                            {
                                // The VB branch writes the project template and all sources into a
                                // temporary folder first and lets the IDE create the project from
                                // there. The C# branch, by contrast, writes into the project
                                // folder.
                                prjLang = OBDELIXProjectLang.VB;
                                string[] splitArray = null;
                                string itemString = string.Empty;
                                if (Directory.Exists(newProjectLocation))
                                {
                                    // The temporary folder is <Templates>\<project>, so the
                                    // template path is, for example, <Templates>\Addin1\Empty
                                    // Project.vbproj. Both the Templates folder and this subfolder
                                    // are created if missing.
                                    itemFile = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Templates), strProjectName + "\\Empty Project.vbproj"));
                                    if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Templates)))
                                        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Templates));
                                    string tmpName = Path.GetDirectoryName(itemFile);
                                    if (!Directory.Exists(tmpName))
                                        Directory.CreateDirectory(tmpName);
                                    if (targetAppType == TargetApplications.ohaInfoPath ||
                                        targetAppType == TargetApplications.ohaVisio ||
                                        targetAppType == TargetApplications.ohaProject)
                                    {
                                        // As in C#, the false template variant is requested for
                                        // InfoPath, Visio and Project.
                                        itemString = GetVBTemplate(false, officeVersion);
                                    }
                                    else
                                    {
                                        itemString = GetVBTemplate(true, officeVersion);
                                    }
                                    // The VB project template receives the same placeholder values
                                    // as the C# one.
                                    itemString = itemString.Replace("%PROJECTNAME%", strProjectName);
                                    if (runtimeVersion != string.Empty)
                                        itemString = itemString.Replace("%FRAMEWORK_VERSION%", runtimeVersion);
                                    itemString = itemString.Replace("%SAFE_APPTYPE%", appType);
                                    itemString = itemString.Replace("%SAFE_HOSTNAME%", hostName);
                                    itemString = itemString.Replace("%SAFE_HOSTPACKAGE%", hostPackage);
                                    itemString = itemString.Replace("%SAFE_ITEMTEMPLATES%", itemTemplates);
                                    itemString = itemString.Replace("%SAFE_DEBUGINFO%", debugInfo);
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    itemString = itemString.Replace("%SAFE_FEATURE%", officeAssemblies);
                                    itemString = itemString.Replace("%SAFE_PIAFEATURE%", hostAssemblyID);
                                    itemString = itemString.Replace("%SAFE_OFFICE_VERSION%", officeVersion);
                                    splitArray = itemString.Split('^');
                                    if (splitArray.Length > 0)
                                        WriteStrings(itemFile, splitArray);

                                    // Source files are written only after the template file
                                    // exists, into tmpName and its My Project subfolder. Without
                                    // the template, the exception sends control to the catch
                                    // below.
                                    if (File.Exists(itemFile))
                                    {
                                        // My Project holds the VB AssemblyInfo, resource and
                                        // settings files, the way Properties does in the C#
                                        // branch.
                                        Directory.CreateDirectory(Path.Combine(tmpName, "My Project"));
                                        // AssemblyInfo.vb uses template 40 for Office 11 and
                                        // template 41 otherwise. As in C#, only the later-version
                                        // text gets the Excel Imports line and the ExcelLocale1033
                                        // attribute, here in VB syntax.
                                        if (officeVersion.Equals("11"))
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 40 }));
                                        else
                                        {
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 41 }));
                                            if (targetAppType == TargetApplications.ohaExcel)
                                            {
                                                itemString = itemString.Replace("%SAFE_EXCEL_TOOLS%", "Imports Microsoft.Office.Tools.Excel");
                                                itemString = itemString.Replace("%SAFE_EXCEL_LOCAL%", "<Assembly: ExcelLocale1033(True)>");
                                            }
                                            else
                                            {
                                                itemString = itemString.Replace("%SAFE_EXCEL_TOOLS%", string.Empty);
                                                itemString = itemString.Replace("%SAFE_EXCEL_LOCAL%", string.Empty);
                                            }
                                        }
                                        // Each run generates a new GUID, so two projects created
                                        // with the same name still get different project GUIDs.
                                        itemString = itemString.Replace("%SAFE_PROJECT_GUID%", Guid.NewGuid().ToString("D"));
                                        itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                        splitArray = itemString.Split('^');

                                        if (splitArray.Length > 0)
                                            WriteStrings(Path.Combine(tmpName, "My Project\\AssemblyInfo.vb"), splitArray);
                                        // Templates 42 and 43 are the VB resource and settings
                                        // designers. Templates 16 and 17 are the same resx and
                                        // settings texts used by the other branches.
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 42 }));
                                        itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                        splitArray = itemString.Split('^');

                                        if (splitArray.Length > 0)
                                            WriteStrings(Path.Combine(tmpName, "My Project\\Resources.Designer.vb"), splitArray);
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 43 }));
                                        itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                        splitArray = itemString.Split('^');

                                        if (splitArray.Length > 0)
                                            WriteStrings(Path.Combine(tmpName, "My Project\\Settings.Designer.vb"), splitArray);
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 16 }));
                                        splitArray = itemString.Split('^');

                                        if (splitArray.Length > 0)
                                            WriteStrings(Path.Combine(tmpName, "My Project\\Resources.resx"), splitArray);
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 17 }));
                                        splitArray = itemString.Split('^');

                                        if (splitArray.Length > 0)
                                            WriteStrings(Path.Combine(tmpName, "My Project\\Settings.settings"), splitArray);
                                        // The VB designer uses template 44 for Office 11, template
                                        // 52 for Outlook on later versions, and template 45 for
                                        // the other hosts.
                                        if (officeVersion.Equals("11"))
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 44 }));
                                        else
                                        {
                                            if (targetAppType == TargetApplications.ohaOutlook)
                                                itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                    BindingFlags.Default | BindingFlags.InvokeMethod,
                                                    null,
                                                    template,
                                                    new object[] { 52 }));
                                            else
                                                itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                    BindingFlags.Default | BindingFlags.InvokeMethod,
                                                    null,
                                                    template,
                                                    new object[] { 45 }));
                                        }
                                        itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                        itemString = itemString.Replace("%SAFE_HOST_ASSEMBLY%", hostAssemblyName);
                                        itemString = itemString.Replace("%SAFE_HOST_TYPE%", hostAssemblyType);
                                        // The same host rules as in C# apply: no task panes for
                                        // Project and Visio, and smart tags only for Excel and
                                        // Word. Here they are written as VB Friend WithEvents
                                        // fields and Me. calls.
                                        if (targetAppType == TargetApplications.ohaProject ||
                                            targetAppType == TargetApplications.ohaVisio)
                                        {
                                            itemString = itemString.Replace("%SAFE_CTP_DECL%", string.Empty);
                                            itemString = itemString.Replace("%SAFE_CTP_DISPOSE%", string.Empty);
                                            itemString = itemString.Replace("%SAFE_CTP_BEGININIT%", string.Empty);
                                            itemString = itemString.Replace("%SAFE_CTP_ENDINIT%", string.Empty);
                                            itemString = itemString.Replace("%SAFE_CTP_INIT%", string.Empty);
                                        }
                                        else
                                        {
                                            itemString = itemString.Replace("%SAFE_CTP_DECL%", "Friend WithEvents CustomTaskPanes As Microsoft.Office.Tools.CustomTaskPaneCollection");
                                            itemString = itemString.Replace("%SAFE_CTP_DISPOSE%", "Me.CustomTaskPanes.Dispose");
                                            itemString = itemString.Replace("%SAFE_CTP_BEGININIT%", "Me.CustomTaskPanes.BeginInit");
                                            itemString = itemString.Replace("%SAFE_CTP_ENDINIT%", "Me.CustomTaskPanes.EndInit");
                                            itemString = itemString.Replace("%SAFE_CTP_INIT%",
                                                "Me.CustomTaskPanes = New Microsoft.Office.Tools.CustomTaskPaneCollection(Me.ItemProvider, Me.HostContext, \"CustomTaskPanes\", Me, \"CustomTaskPanes\")");
                                        }
                                        if (targetAppType == TargetApplications.ohaExcel ||
                                              targetAppType == TargetApplications.ohaWord)
                                        {
                                            itemString = itemString.Replace("%SAFE_STT_DECL%", "Friend WithEvents VstoSmartTags As Microsoft.Office.Tools.SmartTagCollection");
                                            itemString = itemString.Replace("%SAFE_STT_DISPOSE%", "Me.VstoSmartTags.Dispose");
                                            itemString = itemString.Replace("%SAFE_STT_BEGININIT%", "Me.VstoSmartTags.BeginInit");
                                            itemString = itemString.Replace("%SAFE_STT_ENDINIT%", "Me.VstoSmartTags.EndInit");
                                            itemString = itemString.Replace("%SAFE_STT_INIT%",
                                                "Me.VstoSmartTags = New Microsoft.Office.Tools.SmartTagCollection(Me.ItemProvider, Me.HostContext, \"VstoSmartTags\", Me, \"VstoSmartTags\")");
                                        }
                                        else
                                        {
                                            itemString = itemString.Replace("%SAFE_STT_DECL%", string.Empty);
                                            itemString = itemString.Replace("%SAFE_STT_DISPOSE%", string.Empty);
                                            itemString = itemString.Replace("%SAFE_STT_BEGININIT%", string.Empty);
                                            itemString = itemString.Replace("%SAFE_STT_ENDINIT%", string.Empty);
                                            itemString = itemString.Replace("%SAFE_STT_INIT%", string.Empty);
                                        }
                                        // The VB designer is written into tmpName rather than the
                                        // project folder, like every VB source.
                                        splitArray = itemString.Split('^');

                                        if (splitArray.Length > 0)
                                            WriteStrings(Path.Combine(tmpName, "ThisAddin.Designer.vb"), splitArray);
                                        itemString = GetThisAddInXML(targetAppType, officeVersion);
                                        itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                        splitArray = itemString.Split('^');

                                        if (splitArray.Length > 0)
                                            WriteStrings(Path.Combine(tmpName, "ThisAddin.Designer.xml"), splitArray);
                                        // ThisAddIn.vb uses template 46 for Office 11, with the
                                        // proxy line only for Excel. Later versions use template
                                        // 47, with the proxy placeholder removed.
                                        if (officeVersion.Equals("11"))
                                        {
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 46 }));
                                            if (targetAppType == TargetApplications.ohaExcel)
                                                itemString = itemString.Replace("%SAFE_EXCEL_PROXY%", "Me.Application = CType(Microsoft.Office.Tools.Excel.ExcelLocale1033Proxy.Wrap(GetType(Excel.Application), Me.Application), Excel.Application)");
                                            else
                                                itemString = itemString.Replace("%SAFE_EXCEL_PROXY%", string.Empty);
                                        }
                                        else
                                        {
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 47 }));
                                            itemString = itemString.Replace("%SAFE_EXCEL_PROXY%", string.Empty);
                                        }
                                        itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                        // The VB ThisAddIn also fixes the module class name to
                                        // OBDELIXModule, so the code-window search later finds
                                        // OBDELIXModule.vb.
                                        itemString = itemString.Replace("%SAFE_CLASS_NAME%", "OBDELIXModule");
                                        itemString = itemString.Replace("%SAFE_USING%", piaAlias);
                                        splitArray = itemString.Split('^');

                                        if (splitArray.Length > 0)
                                            WriteStrings(Path.Combine(tmpName, "ThisAddIn.vb"), splitArray);
                                        // Template 2 is the VB module class, filled with the same
                                        // base class and property names as the C# module.
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 2 }));
                                        itemString = itemString.Replace("%SAFE_NAMESPACE_NAME%", strProjectName);
                                        itemString = itemString.Replace("%SAFE_CLASS%", "OBDELIXModule");
                                        itemString = itemString.Replace("%SAFE_PIA%", piaAlias);
                                        itemString = itemString.Replace("%SAFE_APPCLASS%", hostAssemblyType);
                                        switch (targetAppType)
                                        {
                                            case TargetApplications.ohaExcel:
                                                itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXExcelAddin");
                                                itemString = itemString.Replace("%SAFE_PROPERTY%", "ExcelApp");
                                                break;
                                            case TargetApplications.ohaOutlook:
                                                itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXOutlookAddin");
                                                itemString = itemString.Replace("%SAFE_PROPERTY%", "OutlookApp");
                                                break;
                                            case TargetApplications.ohaPowerPoint:
                                                itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXPowerPointAddin");
                                                itemString = itemString.Replace("%SAFE_PROPERTY%", "PowerPointApp");
                                                break;
                                            case TargetApplications.ohaWord:
                                                itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXWordAddin");
                                                itemString = itemString.Replace("%SAFE_PROPERTY%", "WordApp");
                                                break;
                                            case TargetApplications.ohaInfoPath:
                                                itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXInfoPathAddin");
                                                itemString = itemString.Replace("%SAFE_PROPERTY%", "InfoPathApp");
                                                break;
                                            case TargetApplications.ohaProject:
                                                itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXMSProjectAddin");
                                                itemString = itemString.Replace("%SAFE_PROPERTY%", "ProjectApp");
                                                break;
                                            case TargetApplications.ohaVisio:
                                                itemString = itemString.Replace("%SAFE_BASECLASS%", "OBDELIXVisioAddin");
                                                itemString = itemString.Replace("%SAFE_PROPERTY%", "VisioApp");
                                                break;
                                        }
                                        // Ribbon-support code is requested in VB form. For Office
                                        // 11, its IRibbonExtensibility reference is switched to
                                        // the ObroVik.VSTO interface, as in C#.
                                        string ribbonSupport = this.GetRibbonSupportCode(OBDELIXProjectLang.VB, "OBDELIXModule", strProjectName);
                                        if (officeVersion.Equals("11"))
                                        {
                                            ribbonSupport = ribbonSupport.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                                        }
                                        // In VB, the ribbon code is appended after the whole
                                        // module text rather than inserted before a closing brace
                                        // as in C#.
                                        itemString = itemString + ribbonSupport;
                                        splitArray = itemString.Split('\''); // the module's item template, split as the item wizard splits it

                                        if (splitArray.Length > 0)
                                            WriteStrings(Path.Combine(tmpName, "OBDELIXModule.vb"), splitArray);
                                        // The VB ribbon files come from templates 48 and 49, under
                                        // the same Office 12 and four-host rule as in C#.
                                        if (officeVersion.Equals("12"))
                                        {
                                            if (targetAppType != TargetApplications.ohaInfoPath &&
                                                targetAppType != TargetApplications.ohaVisio &&
                                                targetAppType != TargetApplications.ohaProject)
                                            {
                                                itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                    BindingFlags.Default | BindingFlags.InvokeMethod,
                                                    null,
                                                    template,
                                                    new object[] { 48 }));
                                                itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                                itemString = itemString.Replace("%SAFE_CLASS_NAME%", "MyRibbon");
                                                switch (targetAppType)
                                                {
                                                    case TargetApplications.ohaExcel:
                                                        itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.Excel.Workbook");
                                                        break;
                                                    case TargetApplications.ohaOutlook:
                                                        itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.Outlook.Mail.Compose, Microsoft.Outlook.Mail.Read");
                                                        break;
                                                    case TargetApplications.ohaPowerPoint:
                                                        itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.PowerPoint.Presentation");
                                                        break;
                                                    case TargetApplications.ohaWord:
                                                        itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.Word.Document");
                                                        break;
                                                    case TargetApplications.ohaExcel | TargetApplications.ohaWord:
                                                        break;
                                                }
                                                splitArray = itemString.Split('^');

                                                if (splitArray.Length > 0)
                                                    WriteStrings(Path.Combine(tmpName, "MyRibbon.Designer.vb"), splitArray);
                                                itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                    BindingFlags.Default | BindingFlags.InvokeMethod,
                                                    null,
                                                    template,
                                                    new object[] { 49 }));
                                                itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                                itemString = itemString.Replace("%SAFE_CLASS_NAME%", "MyRibbon");
                                                splitArray = itemString.Split('^');

                                                if (splitArray.Length > 0)
                                                    WriteStrings(Path.Combine(tmpName, "MyRibbon.vb"), splitArray);
                                            }
                                        }
                                        // AddFromTemplate creates <project>.vbproj in
                                        // newProjectLocation from the temporary template. The
                                        // temporary folder is then deleted with all its contents,
                                        // so the new project must have taken everything it needs
                                        // from it by this point.
                                        RootProject = ((_Solution)currSolution).AddFromTemplate(itemFile, newProjectLocation, strProjectName + ".vbproj", exclusiveProject);
                                        Directory.Delete(tmpName, true);
                                    }
                                    else
                                        throw new Exception("Error while creating an empty template of the project.");
                                    // Everything after this point needs the added project, so it
                                    // is skipped when AddFromTemplate returned null.
                                    if (RootProject != null)
                                    {
                                        if (!officeVersion.Equals("11"))
                                        {
                                            if (!Directory.Exists(Path.Combine(newProjectLocation, "Manifests")))
                                                Directory.CreateDirectory(Path.Combine(newProjectLocation, "Manifests"));
                                        }
                                        // References, the strong-name key and the certificate are
                                        // handled exactly as in the C# branch, and the project is
                                        // saved as <project>.vbproj.
                                        object objProject = RootProject.Object;
                                        object references = objProject.GetType().InvokeMember("References",
                                            BindingFlags.GetProperty,
                                            null,
                                            objProject,
                                            null);
                                        object vsProjReference = references.GetType().InvokeMember("Add",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            references,
                                            new object[] { "ObroVik.VSTO.dll" });
                                        vsProjReference.GetType().InvokeMember("CopyLocal",
                                            BindingFlags.SetProperty,
                                            null,
                                            vsProjReference,
                                            new object[] { false });
                                        if (NativeMethods.CompareADXStrings(runtimeVersion, "3.5"))
                                        {
                                            vsProjReference = references.GetType().InvokeMember("Add",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                references,
                                                new object[] { "System.Core.dll" });
                                            vsProjReference.GetType().InvokeMember("CopyLocal",
                                                BindingFlags.SetProperty,
                                                null,
                                                vsProjReference,
                                                new object[] { false });
                                            vsProjReference = references.GetType().InvokeMember("Add",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                references,
                                                new object[] { "System.Xml.Linq.dll" });
                                            vsProjReference.GetType().InvokeMember("CopyLocal",
                                                BindingFlags.SetProperty,
                                                null,
                                                vsProjReference,
                                                new object[] { false });
                                        }
                                        if (officeVersion.Equals("11"))
                                        {
                                            if (targetAppType == TargetApplications.ohaOutlook)
                                            {
                                                vsProjReference = references.GetType().InvokeMember("Add",
                                                    BindingFlags.Default | BindingFlags.InvokeMethod,
                                                    null,
                                                    references,
                                                    new object[] { "Microsoft.Office.Tools.Outlook" });
                                                vsProjReference.GetType().InvokeMember("CopyLocal",
                                                    BindingFlags.SetProperty,
                                                    null,
                                                    vsProjReference,
                                                    new object[] { false });
                                            }
                                            else if (targetAppType == TargetApplications.ohaExcel)
                                            {
                                                vsProjReference = references.GetType().InvokeMember("Add",
                                                    BindingFlags.Default | BindingFlags.InvokeMethod,
                                                    null,
                                                    references,
                                                    new object[] { "Microsoft.Office.Tools.Excel" });
                                                vsProjReference.GetType().InvokeMember("CopyLocal",
                                                    BindingFlags.SetProperty,
                                                    null,
                                                    vsProjReference,
                                                    new object[] { false });
                                            }
                                            else if (targetAppType == TargetApplications.ohaWord)
                                            {
                                                vsProjReference = references.GetType().InvokeMember("Add",
                                                    BindingFlags.Default | BindingFlags.InvokeMethod,
                                                    null,
                                                    references,
                                                    new object[] { "Microsoft.Office.Tools.Word" });
                                                vsProjReference.GetType().InvokeMember("CopyLocal",
                                                    BindingFlags.SetProperty,
                                                    null,
                                                    vsProjReference,
                                                    new object[] { false });
                                            }
                                        }
                                        else
                                        {
                                            if (targetAppType == TargetApplications.ohaOutlook)
                                            {
                                                vsProjReference = references.GetType().InvokeMember("Add",
                                                    BindingFlags.Default | BindingFlags.InvokeMethod,
                                                    null,
                                                    references,
                                                    new object[] { "Microsoft.Office.Tools.Outlook.v9.0" });
                                                vsProjReference.GetType().InvokeMember("CopyLocal",
                                                    BindingFlags.SetProperty,
                                                    null,
                                                    vsProjReference,
                                                    new object[] { false });
                                            }
                                            else if (targetAppType == TargetApplications.ohaExcel)
                                            {
                                                vsProjReference = references.GetType().InvokeMember("Add",
                                                    BindingFlags.Default | BindingFlags.InvokeMethod,
                                                    null,
                                                    references,
                                                    new object[] { "Microsoft.Office.Tools.Excel.v9.0" });
                                                vsProjReference.GetType().InvokeMember("CopyLocal",
                                                    BindingFlags.SetProperty,
                                                    null,
                                                    vsProjReference,
                                                    new object[] { false });
                                            }
                                            else if (targetAppType == TargetApplications.ohaWord)
                                            {
                                                vsProjReference = references.GetType().InvokeMember("Add",
                                                    BindingFlags.Default | BindingFlags.InvokeMethod,
                                                    null,
                                                    references,
                                                    new object[] { "Microsoft.Office.Tools.Word.v9.0" });
                                                vsProjReference.GetType().InvokeMember("CopyLocal",
                                                    BindingFlags.SetProperty,
                                                    null,
                                                    vsProjReference,
                                                    new object[] { false });
                                            }
                                        }
                                        string strKernFileName = string.Empty;
                                        CreateSNKFile(Path.Combine(sdkRoot, "Bin\\sn.exe"), newProjectLocation, strProjectName);
                                        if (File.Exists(Path.Combine(newProjectLocation, strProjectName + ".snk")))
                                            strKernFileName = strProjectName + ".snk";
                                        if (!string.IsNullOrEmpty(strKernFileName))
                                        {
                                            RootProject.Properties.Item("SignAssembly").Value = true;
                                            RootProject.Properties.Item("AssemblyOriginatorKeyFile").Value = strKernFileName;
                                        }
                                        string keyFile = string.Empty;
                                        if (officeVersion.Equals("12"))
                                        {
                                            FileStream fileStream = null;
                                            try
                                            {
                                                CspParameters cspParams = new CspParameters();
                                                cspParams.KeyNumber = (int)KeyNumber.Signature;
                                                cspParams.KeyContainerName = WindowsIdentity.GetCurrent().Name;
                                                cspParams.ProviderType = 1;
                                                byte[] arrCert = CreateCertificate(cspParams);
                                                fileStream = new FileStream(Path.Combine(newProjectLocation, strProjectName + ".pfx"), FileMode.Create);
                                                fileStream.Write(arrCert, 0, arrCert.Length);
                                                keyFile = Path.Combine(newProjectLocation, strProjectName + ".pfx");
                                            }
                                            catch (Exception ex)
                                            {
                                                MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            }
                                            finally
                                            {
                                                if (fileStream != null)
                                                    fileStream.Close();
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(keyFile))
                                        {
                                            X509Certificate2 cert = new X509Certificate2(keyFile);
                                            RootProject.Properties.Item("ManifestCertificateThumbprint").Value = cert.Thumbprint;
                                            RootProject.Properties.Item("ManifestKeyFile").Value = Path.GetFileName(keyFile);
                                            RootProject.Properties.Item("SignManifests").Value = true;
                                        }
                                        RootProject.Save(Path.Combine(newProjectLocation, strProjectName + ".vbproj"));
                                    }
                                }
                            }
                            #endregion
                            #region Delphi.NET
                            else if (wizard.Chrome.Checked)
                            {
                                // The Chrome branch writes sources directly into the project
                                // folder, as C# does, but also creates bin\Debug and obj\Debug. It
                                // adds its references through the typed VSProject interface.
                                prjLang = OBDELIXProjectLang.Chrome;
                                string[] splitArray = null;
                                string itemString = string.Empty;
                                if (Directory.Exists(newProjectLocation))
                                {
                                    Directory.CreateDirectory(Path.Combine(newProjectLocation, "bin\\Debug"));
                                    Directory.CreateDirectory(Path.Combine(newProjectLocation, "obj\\Debug"));
                                    Directory.CreateDirectory(Path.Combine(newProjectLocation, "Properties"));
                                    // The strong-name key is created before AssemblyInfo.pas
                                    // because its file name goes into %SAFE_SNK_FILE% of template
                                    // 13. If no .snk was produced, that placeholder becomes empty.
                                    string strKernFileName = string.Empty;
                                    CreateSNKFile(Path.Combine(sdkRoot, "Bin\\sn.exe"), newProjectLocation, strProjectName);
                                    if (File.Exists(Path.Combine(newProjectLocation, strProjectName + ".snk")))
                                        strKernFileName = strProjectName + ".snk";
                                    // Template 13 becomes Properties\AssemblyInfo.pas.
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                        BindingFlags.Default | BindingFlags.InvokeMethod,
                                        null,
                                        template,
                                        new object[] { 13 }));
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    itemString = itemString.Replace("%SAFE_SNK_FILE%", strKernFileName);
                                    // Office 11 removes both Excel placeholders for every host.
                                    // Later versions give Excel a Microsoft.Office.Tools.Excel,
                                    // entry (with its trailing comma) and the ExcelLocale1033
                                    // attribute.
                                    if (officeVersion.Equals("11"))
                                    {
                                        itemString = itemString.Replace("%SAFE_EXCEL_TOOLS%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_EXCEL_LOCAL%", string.Empty);
                                    }
                                    else
                                    {
                                        if (targetAppType == TargetApplications.ohaExcel)
                                        {
                                            itemString = itemString.Replace("%SAFE_EXCEL_TOOLS%", "Microsoft.Office.Tools.Excel,");
                                            itemString = itemString.Replace("%SAFE_EXCEL_LOCAL%", "[assembly: ExcelLocale1033(true)]");
                                        }
                                        else
                                        {
                                            itemString = itemString.Replace("%SAFE_EXCEL_TOOLS%", string.Empty);
                                            itemString = itemString.Replace("%SAFE_EXCEL_LOCAL%", string.Empty);
                                        }
                                    }
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "Properties\\AssemblyInfo.pas"), splitArray);
                                    // Templates 14 and 15 are the Chrome resource and settings
                                    // designers.
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                        BindingFlags.Default | BindingFlags.InvokeMethod,
                                        null,
                                        template,
                                        new object[] { 14 }));
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "Properties\\Resources.Designer.pas"), splitArray);
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                        BindingFlags.Default | BindingFlags.InvokeMethod,
                                        null,
                                        template,
                                        new object[] { 15 }));
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "Properties\\Settings.Designer.pas"), splitArray);
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                        BindingFlags.Default | BindingFlags.InvokeMethod,
                                        null,
                                        template,
                                        new object[] { 16 }));
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "Properties\\Resources.resx"), splitArray);
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                        BindingFlags.Default | BindingFlags.InvokeMethod,
                                        null,
                                        template,
                                        new object[] { 17 }));
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "Properties\\Settings.settings"), splitArray);
                                    // The designer uses template 29 for Office 11, template 54 for
                                    // Outlook on later versions, and template 18 for the other
                                    // hosts.
                                    if (officeVersion.Equals("11"))
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 29 }));
                                    else
                                    {
                                        if (targetAppType == TargetApplications.ohaOutlook)
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 54 }));
                                        else
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 18 }));
                                    }
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    itemString = itemString.Replace("%SAFE_HOST_ASSEMBLY%", hostAssemblyName);
                                    itemString = itemString.Replace("%SAFE_HOST_TYPE%", hostAssemblyType);
                                    // Only the custom task pane placeholders are handled here,
                                    // emptied for Project and Visio. Unlike the C# and VB
                                    // branches, no %SAFE_STT_...% replacement is made.
                                    if (targetAppType == TargetApplications.ohaProject ||
                                        targetAppType == TargetApplications.ohaVisio)
                                    {
                                        itemString = itemString.Replace("%SAFE_CTP_DECL%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_CTP_DISPOSE%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_CTP_BEGININIT%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_CTP_ENDINIT%", string.Empty);
                                        itemString = itemString.Replace("%SAFE_CTP_INIT%", string.Empty);
                                    }
                                    else
                                    {
                                        // The Chrome task pane lines use self and :=, and quote
                                        // their strings with single quotes.
                                        itemString = itemString.Replace("%SAFE_CTP_DECL%", "CustomTaskPanes: Microsoft.Office.Tools.CustomTaskPaneCollection;");
                                        itemString = itemString.Replace("%SAFE_CTP_DISPOSE%", "self.CustomTaskPanes.Dispose();");
                                        itemString = itemString.Replace("%SAFE_CTP_BEGININIT%", "self.CustomTaskPanes.BeginInit();");
                                        itemString = itemString.Replace("%SAFE_CTP_ENDINIT%", "self.CustomTaskPanes.EndInit();");
                                        itemString = itemString.Replace("%SAFE_CTP_INIT%", "self.CustomTaskPanes := new Microsoft.Office.Tools.CustomTaskPaneCollection(self.ItemProvider, self.HostContext, 'CustomTaskPanes', self, 'CustomTaskPanes');");
                                    }
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "ThisAddin.Designer.pas"), splitArray);
                                    // The same designer XML as in C# and VB is written next to the
                                    // Chrome designer.
                                    itemString = GetThisAddInXML(targetAppType, officeVersion);
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "ThisAddin.Designer.xml"), splitArray);
                                    // ThisAddIn.pas uses template 19, except for Outlook on
                                    // versions other than 11, which uses template 55. No Excel
                                    // proxy replacement is made in this branch.
                                    if (officeVersion.Equals("11"))
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 19 }));
                                    else
                                    {
                                        if (targetAppType == TargetApplications.ohaOutlook)
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 55 }));
                                        else
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 19 }));
                                    }
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    // ThisAddIn.pas refers to the fixed module class name
                                    // OBDELIXModule, which matches the OBDELIXModule.pas written
                                    // below.
                                    itemString = itemString.Replace("%SAFE_CLASS_NAME%", "OBDELIXModule");
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "ThisAddIn.pas"), splitArray);
                                    // The Chrome ribbon files come from templates 20 and 21, under
                                    // the same Office 12 and four-host rule.
                                    if (officeVersion.Equals("12"))
                                    {
                                        if (targetAppType != TargetApplications.ohaInfoPath &&
                                            targetAppType != TargetApplications.ohaVisio &&
                                            targetAppType != TargetApplications.ohaProject)
                                        {
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 20 }));
                                            itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                            itemString = itemString.Replace("%SAFE_CLASS_NAME%", "MyRibbon");
                                            switch (targetAppType)
                                            {
                                                case TargetApplications.ohaExcel:
                                                    itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.Excel.Workbook");
                                                    break;
                                                case TargetApplications.ohaOutlook:
                                                    itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.Outlook.Mail.Compose, Microsoft.Outlook.Mail.Read");
                                                    break;
                                                case TargetApplications.ohaPowerPoint:
                                                    itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.PowerPoint.Presentation");
                                                    break;
                                                case TargetApplications.ohaWord:
                                                    itemString = itemString.Replace("%SAFE_RIBBON_TYPE%", "Microsoft.Word.Document");
                                                    break;
                                                case TargetApplications.ohaExcel | TargetApplications.ohaWord:
                                                    break;
                                            }
                                            splitArray = itemString.Split('^');

                                            if (splitArray.Length > 0)
                                                WriteStrings(Path.Combine(newProjectLocation, "MyRibbon.Designer.pas"), splitArray);
                                            itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                                BindingFlags.Default | BindingFlags.InvokeMethod,
                                                null,
                                                template,
                                                new object[] { 21 }));
                                            itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                            itemString = itemString.Replace("%SAFE_CLASS_NAME%", "MyRibbon");
                                            splitArray = itemString.Split('^');

                                            if (splitArray.Length > 0)
                                                WriteStrings(Path.Combine(newProjectLocation, "MyRibbon.pas"), splitArray);
                                        }
                                    }
                                    // Template 22 is the Chrome module class. Its placeholders are
                                    // %SAFE_BASE_CLASS% and %SAFE_HOST_ACCESS%, which are named
                                    // differently from those in the C# and VB module templates.
                                    itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                        BindingFlags.Default | BindingFlags.InvokeMethod,
                                        null,
                                        template,
                                        new object[] { 22 }));
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    itemString = itemString.Replace("%SAFE_CLASS_NAME%", "OBDELIXModule");
                                    switch (targetAppType)
                                    {
                                        case TargetApplications.ohaExcel:
                                            itemString = itemString.Replace("%SAFE_BASE_CLASS%", "OBDELIXExcelAddin");
                                            // Each host-access text is a whole read-only property
                                            // line. It returns HostApplication cast with as to the
                                            // host's Interop Application type, for example
                                            // ExcelApp of type
                                            // Microsoft.Office.Interop.Excel.Application.
                                            itemString = itemString.Replace("%SAFE_HOST_ACCESS%", "    property ExcelApp: Microsoft.Office.Interop.Excel.Application read (self.HostApplication as Microsoft.Office.Interop.Excel.Application);");
                                            break;
                                        case TargetApplications.ohaOutlook:
                                            itemString = itemString.Replace("%SAFE_BASE_CLASS%", "OBDELIXOutlookAddin");
                                            itemString = itemString.Replace("%SAFE_HOST_ACCESS%", "    property OutlookApp: Microsoft.Office.Interop.Outlook.Application read (self.HostApplication as Microsoft.Office.Interop.Outlook.Application);");
                                            break;
                                        case TargetApplications.ohaPowerPoint:
                                            itemString = itemString.Replace("%SAFE_BASE_CLASS%", "OBDELIXPowerPointAddin");
                                            itemString = itemString.Replace("%SAFE_HOST_ACCESS%", "    property PowerPointApp: Microsoft.Office.Interop.PowerPoint.Application read (self.HostApplication as Microsoft.Office.Interop.PowerPoint.Application);");
                                            break;
                                        case TargetApplications.ohaWord:
                                            itemString = itemString.Replace("%SAFE_BASE_CLASS%", "OBDELIXWordAddin");
                                            itemString = itemString.Replace("%SAFE_HOST_ACCESS%", "    property WordApp: Microsoft.Office.Interop.Word.Application read (self.HostApplication as Microsoft.Office.Interop.Word.Application);");
                                            break;
                                        case TargetApplications.ohaInfoPath:
                                            itemString = itemString.Replace("%SAFE_BASE_CLASS%", "OBDELIXInfoPathAddin");
                                            itemString = itemString.Replace("%SAFE_HOST_ACCESS%", "    property InfoPathApp: Microsoft.Office.Interop.InfoPath.Application read (self.HostApplication as Microsoft.Office.Interop.InfoPath.Application);");
                                            break;
                                        case TargetApplications.ohaProject:
                                            itemString = itemString.Replace("%SAFE_BASE_CLASS%", "OBDELIXMSProjectAddin");
                                            itemString = itemString.Replace("%SAFE_HOST_ACCESS%", "    property ProjectApp: Microsoft.Office.Interop.MSProject.Application read (self.HostApplication as Microsoft.Office.Interop.MSProject.Application);");
                                            break;
                                        case TargetApplications.ohaVisio:
                                            itemString = itemString.Replace("%SAFE_BASE_CLASS%", "OBDELIXVisioAddin");
                                            itemString = itemString.Replace("%SAFE_HOST_ACCESS%", "    property VisioApp: Microsoft.Office.Interop.Visio.Application read (self.HostApplication as Microsoft.Office.Interop.Visio.Application);");
                                            break;
                                    }
                                    // Unlike the C# and VB modules, the Chrome module is split on
                                    // ^ and gets no ribbon-support code.
                                    splitArray = itemString.Split('^');

                                    if (splitArray.Length > 0)
                                        WriteStrings(Path.Combine(newProjectLocation, "OBDELIXModule.pas"), splitArray);
                                    // The certificate is made before the project template here
                                    // because its thumbprint is substituted into %SAFE_THUMBPRINT%
                                    // of that template rather than set as a project property.
                                    string keyFile = string.Empty;
                                    if (officeVersion.Equals("12"))
                                    {
                                        FileStream fileStream = null;
                                        try
                                        {
                                            CspParameters cspParams = new CspParameters();
                                            cspParams.KeyNumber = (int)KeyNumber.Signature;
                                            cspParams.KeyContainerName = WindowsIdentity.GetCurrent().Name;
                                            cspParams.ProviderType = 1;
                                            byte[] arrCert = CreateCertificate(cspParams);
                                            fileStream = new FileStream(Path.Combine(newProjectLocation, strProjectName + ".pfx"), FileMode.Create);
                                            fileStream.Write(arrCert, 0, arrCert.Length);
                                            keyFile = Path.Combine(newProjectLocation, strProjectName + ".pfx");
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        }
                                        finally
                                        {
                                            if (fileStream != null)
                                                fileStream.Close();
                                        }
                                    }
                                    // The Chrome template is written as Empty Project.oxygene in
                                    // the Templates folder and deleted after AddFromTemplate.
                                    itemFile = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Templates), "Empty Project.oxygene"));
                                    if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Templates)))
                                        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Templates));
                                    // The host split is the same as for the C# and VB templates:
                                    // InfoPath, Visio and Project ask for the false variant.
                                    if (targetAppType == TargetApplications.ohaInfoPath ||
                                        targetAppType == TargetApplications.ohaVisio ||
                                        targetAppType == TargetApplications.ohaProject)
                                        itemString = GetChromeTemplate(false, officeVersion);
                                    else
                                        itemString = GetChromeTemplate(true, officeVersion);
                                    itemString = itemString.Replace("%PROJECTNAME%", strProjectName);
                                    if (runtimeVersion != string.Empty)
                                        itemString = itemString.Replace("%FRAMEWORK_VERSION%", runtimeVersion);
                                    itemString = itemString.Replace("%SAFE_APPTYPE%", appType);
                                    itemString = itemString.Replace("%SAFE_HOSTNAME%", hostName);
                                    itemString = itemString.Replace("%SAFE_HOSTPACKAGE%", hostPackage);
                                    itemString = itemString.Replace("%SAFE_ITEMTEMPLATES%", itemTemplates);
                                    itemString = itemString.Replace("%SAFE_DEBUGINFO%", debugInfo);
                                    itemString = itemString.Replace("%SAFE_NAMESPACE%", strProjectName);
                                    itemString = itemString.Replace("%SAFE_FEATURE%", officeAssemblies);
                                    itemString = itemString.Replace("%SAFE_PIAFEATURE%", hostAssemblyID);
                                    itemString = itemString.Replace("%SAFE_OFFICE_VERSION%", officeVersion);
                                    // Without a certificate (any version other than 12, or a
                                    // failed creation), %SAFE_THUMBPRINT% is left unreplaced in
                                    // the project file.
                                    if (!string.IsNullOrEmpty(keyFile))
                                    {
                                        // The thumbprint is read from <project>.pfx, the same file
                                        // that keyFile points to.
                                        X509Certificate2 cert = new X509Certificate2(Path.Combine(newProjectLocation, strProjectName + ".pfx"));
                                        itemString = itemString.Replace("%SAFE_THUMBPRINT%", cert.Thumbprint);
                                    }
                                    splitArray = itemString.Split('^');
                                    if (splitArray.Length > 0)
                                        WriteStrings(itemFile, splitArray);

                                    if (File.Exists(itemFile))
                                    {
                                        // AddFromTemplate creates <project>.oxygene in the project
                                        // folder from the temporary template, with
                                        // exclusiveProject passed as its Exclusive argument.
                                        RootProject = ((_Solution)currSolution).AddFromTemplate(itemFile, newProjectLocation, strProjectName + ".oxygene", exclusiveProject);
                                        File.Delete(itemFile);
                                    }
                                    else
                                        throw new Exception("Error while creating an empty template of the project.");

                                    // Chrome projects get a Manifests folder for every Office
                                    // version, including 11.
                                    if (!Directory.Exists(Path.Combine(newProjectLocation, "Manifests")))
                                        Directory.CreateDirectory(Path.Combine(newProjectLocation, "Manifests"));
                                    // The as cast gives null if the project object is not a
                                    // VSProject. The next line would then throw, and the catch
                                    // below would report it.
                                    VSProject prj = RootProject.Object as VSProject;
                                    References refs = prj.References;
                                    // Chrome references are added one by one, each with CopyLocal
                                    // off. Framework assemblies come first, then System.Core and
                                    // System.Xml.Linq for runtime 3.5, then version-specific tools
                                    // assemblies, ObroVik.VSTO.dll, and finally the PIAs found on
                                    // disk.
                                    Reference reference = refs.Add("Accessibility.dll");

                                    reference.CopyLocal = false;
                                    if (NativeMethods.CompareADXStrings(runtimeVersion, "3.5"))
                                    {
                                        reference = refs.Add("System.Core.dll");
                                        reference.CopyLocal = false;
                                        reference = refs.Add("System.Xml.Linq.dll");
                                        reference.CopyLocal = false;
                                    }
                                    reference = refs.Add("System.Design.dll");
                                    reference.CopyLocal = false;
                                    reference = refs.Add("System.Drawing.dll");
                                    reference.CopyLocal = false;
                                    reference = refs.Add("System.Configuration.Install.dll");
                                    reference.CopyLocal = false;
                                    reference = refs.Add("System.Windows.Forms.dll");
                                    reference.CopyLocal = false;
                                    // Office 11 uses the unversioned Tools.Common and
                                    // Applications.Runtime names. Later versions use the .v9.0
                                    // names plus Microsoft.Office.Tools.v9.0. Host tools
                                    // assemblies again exist only for Outlook, Excel and Word.
                                    if (officeVersion.Equals("11"))
                                    {
                                        reference = refs.Add("Microsoft.Office.Tools.Common");
                                        reference.CopyLocal = false;
                                        reference = refs.Add("Microsoft.VisualStudio.Tools.Applications.Runtime");
                                        reference.CopyLocal = false;
                                        if (targetAppType == TargetApplications.ohaOutlook)
                                        {
                                            reference = refs.Add("Microsoft.Office.Tools.Outlook");
                                            reference.CopyLocal = false;
                                        }
                                        else if (targetAppType == TargetApplications.ohaExcel)
                                        {
                                            reference = refs.Add("Microsoft.Office.Tools.Excel");
                                            reference.CopyLocal = false;
                                        }
                                        else if (targetAppType == TargetApplications.ohaWord)
                                        {
                                            reference = refs.Add("Microsoft.Office.Tools.Word");
                                            reference.CopyLocal = false;
                                        }
                                    }
                                    else
                                    {
                                        reference = refs.Add("Microsoft.Office.Tools.Common.v9.0");
                                        reference.CopyLocal = false;
                                        reference = refs.Add("Microsoft.Office.Tools.v9.0");
                                        reference.CopyLocal = false;
                                        reference = refs.Add("Microsoft.VisualStudio.Tools.Applications.Runtime.v9.0");
                                        reference.CopyLocal = false;
                                        if (targetAppType == TargetApplications.ohaOutlook)
                                        {
                                            reference = refs.Add("Microsoft.Office.Tools.Outlook.v9.0");
                                            reference.CopyLocal = false;
                                        }
                                        else if (targetAppType == TargetApplications.ohaExcel)
                                        {
                                            reference = refs.Add("Microsoft.Office.Tools.Excel.v9.0");
                                            reference.CopyLocal = false;
                                        }
                                        else if (targetAppType == TargetApplications.ohaWord)
                                        {
                                            reference = refs.Add("Microsoft.Office.Tools.Word.v9.0");
                                            reference.CopyLocal = false;
                                        }
                                    }
                                    // ObroVik.VSTO.dll is added after the Office tools assemblies,
                                    // for every version.
                                    reference = refs.Add("ObroVik.VSTO.dll");
                                    reference.CopyLocal = false;
                                    // The PIA folder is two levels above the IDE install folder,
                                    // under Visual Studio Tools for Office\PIA\Office<version>.
                                    // For vsInstallDiretory C:\VS\Common7\IDE and version 12, this
                                    // gives C:\VS\Visual Studio Tools for Office\PIA\Office12. If
                                    // the folder is missing, Office.dll, stdole.dll and the host
                                    // PIA are not referenced.
                                    string dllDir = Path.GetFullPath(Path.Combine(vsInstallDiretory, "..\\..\\"));
                                    dllDir = Path.Combine(dllDir, "Visual Studio Tools for Office\\PIA\\Office" + officeVersion);
                                    if (System.IO.Directory.Exists(dllDir))
                                    {
                                        reference = refs.Add(Path.Combine(dllDir, "Office.dll"));
                                        reference.CopyLocal = false;
                                        reference = refs.Add(Path.Combine(dllDir, "stdole.dll"));
                                        reference.CopyLocal = false;
                                        // The host PIA file name is hostAssemblyName plus .dll,
                                        // for example Microsoft.Office.Interop.Outlook.dll.
                                        reference = refs.Add(Path.Combine(dllDir, hostAssemblyName + ".dll"));
                                        reference.CopyLocal = false;
                                    }
                                    // Saving as <project>.oxygene keeps the references added
                                    // above.
                                    RootProject.Save(Path.Combine(newProjectLocation, strProjectName + ".oxygene"));
                                }
                            }
                            #endregion
                            if (!string.IsNullOrEmpty(solutionFullName))
                                ((_Solution)currSolution).SaveAs(solutionFullName);
                        }
                        catch (Exception ex)
                        {
                            // Reports a failure from any language branch. The setup step still
                            // runs afterward and reads RootProject, which may still be null.
                            NativeMethods.DoError(this, ex);
                        }
                        // A setup project is generated only when the setup check box was checked,
                        // and the box can only be checked when IsDeploymentAvailable was true.
                        if (needSetup)
                        {
                            string itemString = string.Empty;
                            try
                            {
                                // The setup project lives in a <project>Setup subfolder of the
                                // project folder, for example
                                // C:\Work\Addin1\Addin1Setup\Addin1Setup.vdproj.
                                if (!Directory.Exists(Path.Combine(newProjectLocation, strProjectName + "Setup")))
                                    Directory.CreateDirectory(Path.Combine(newProjectLocation, strProjectName + "Setup"));
                                // Template 23 is used for all three languages. Any other prjLang
                                // value would leave itemString empty.
                                switch (prjLang)
                                {
                                    case OBDELIXProjectLang.CSharp:
                                    case OBDELIXProjectLang.VB:
                                    case OBDELIXProjectLang.Chrome:
                                        itemString = Convert.ToString(template.GetType().InvokeMember("GetTemplate",
                                            BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null,
                                            template,
                                            new object[] { 23 }));
                                        break;
                                }
                                // PrjName, <project>Setup, fills %SAFE_PROJECT_NAME%, and
                                // %SAFE_ADDIN_NAME% gets the add-in project name.
                                string PrjName = strProjectName + "Setup";
                                string PrjNameItr = Path.Combine(Path.Combine(newProjectLocation, strProjectName + "Setup"), PrjName + ".vdproj");
                                itemString = itemString.Replace("%SAFE_PROJECT_NAME%", PrjName);
                                itemString = itemString.Replace("%SAFE_ADDIN_NAME%", strProjectName);
                                // The manifest extension in the setup template is dll.manifest for
                                // Office 11 and vsto for later versions.
                                if (officeVersion.Equals("11"))
                                    itemString = itemString.Replace("%SAFE_ADDIN_MANIFESTEXT%", "dll.manifest");
                                else
                                    itemString = itemString.Replace("%SAFE_ADDIN_MANIFESTEXT%", "vsto");
                                // Each %SAFE_GUIDn% gets its own new GUID in "D" form with the
                                // hyphens removed (32 hex digits), passed through
                                // ToUpperADXString. GUID8, GUID10 and GUID12 instead keep the
                                // group separators as underscores, giving 8_4_4_4_12 digits.
                                itemString = itemString.Replace("%SAFE_GUID1%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID2%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID3%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID4%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID5%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID6%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID7%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID8%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "_")));
                                itemString = itemString.Replace("%SAFE_GUID9%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID10%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "_")));
                                itemString = itemString.Replace("%SAFE_GUID11%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID12%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "_")));
                                itemString = itemString.Replace("%SAFE_GUID13%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID14%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                // The wizard assembly's own version, written as
                                // Major.Minor.Build.Revision.
                                itemString = itemString.Replace("%SAFE_ADXVSTO_VERSION%", GetType().Assembly.GetName().Version.Major.ToString() + "." + GetType().Assembly.GetName().Version.Minor.ToString() + "." + GetType().Assembly.GetName().Version.Build.ToString() + "." + GetType().Assembly.GetName().Version.Revision.ToString());
                                // Paths are inserted with each backslash doubled, so C:\Kit\Bin
                                // becomes C:\\Kit\\Bin. The redistributables path is the
                                // Redistributables sibling of redistDir, so C:\Kit\Bin gives
                                // C:\Kit\Redistributables.
                                itemString = itemString.Replace("%SAFE_BIN_DIR%", redistDir.Replace("\\", "\\\\"));
                                itemString = itemString.Replace("%SAFE_BIN_REDIST%", Path.GetFullPath(Path.Combine(redistDir, "..\\Redistributables")).Replace("\\", "\\\\"));
                                itemString = itemString.Replace("%SAFE_GUID15%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID16%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                // Package, product and upgrade codes keep the hyphenated "D" form
                                // and are wrapped in braces. Each call generates a new GUID, so
                                // every generated setup project gets its own codes.
                                itemString = itemString.Replace("%SAFE_PACKAGE_CODE%", "{" + NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D")) + "}");
                                itemString = itemString.Replace("%SAFE_PRODUCT_CODE%", "{" + NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D")) + "}");
                                itemString = itemString.Replace("%SAFE_UPGRADE_CODE%", "{" + NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D")) + "}");
                                itemString = itemString.Replace("%SAFE_GUID17%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID18%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID19%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID20%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID21%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID22%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID23%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID24%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID25%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID26%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID27%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID28%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID29%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID30%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID31%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID32%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID33%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID34%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID35%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID36%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID37%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                itemString = itemString.Replace("%SAFE_GUID38%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString("D").Replace("-", "")));
                                // The add-in project file is read as XML to find its project GUID
                                // for %SAFE_PROJECT_GUID%. Any failure here, including a null
                                // RootProject, is ignored and leaves prjGUID empty.
                                XmlTextReader busy = null;
                                string prjGUID = string.Empty;
                                try
                                {
                                    // RootProject.FullName is the path of the add-in project file
                                    // saved by the language branch.
                                    busy = new XmlTextReader(RootProject.FullName);
                                    // With no resolver set, the reader does not fetch external
                                    // resources such as a referenced DTD.
                                    busy.XmlResolver = null;
                                    busy.MoveToContent();
                                    // For a CPP project, the GUID is read as an attribute of the
                                    // root element. For the other languages, the reader walks
                                    // forward until CompareADXStrings matches an element name with
                                    // PROJECTGUID, and takes that element's text.
                                    if (prjLang == OBDELIXProjectLang.CPP)
                                    {
                                        prjGUID = busy.GetAttribute("ProjectGUID");
                                    }
                                    else
                                    {
                                        // The first Read moves past the root element's start. Each
                                        // iteration then advances one node and skips to the next
                                        // content node, until an element matches or the end of the
                                        // document is reached.
                                        busy.Read();
                                        while (!busy.EOF)
                                        {
                                            busy.Read();
                                            busy.MoveToContent();
                                            if (busy.NodeType == XmlNodeType.Element)
                                            {
                                                if (NativeMethods.CompareADXStrings(busy.Name, "PROJECTGUID"))
                                                {
                                                    // ReadElementContentAsString returns the element's
                                                    // text as the project GUID, and the loop ends.
                                                    prjGUID = busy.ReadElementContentAsString();
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                }
                                catch
                                {
                                    //ignore
                                }
                                finally
                                {
                                    // The reader is closed on every path, so the project file is
                                    // not left open.
                                    if (busy != null)
                                        busy.Close();
                                }

                                // If no GUID was found, the placeholder is replaced with an empty
                                // string.
                                itemString = itemString.Replace("%SAFE_PROJECT_GUID%", prjGUID);

                                string[] splitArray = itemString.Split('^');
                                if (splitArray.Length > 0)
                                {
                                    // The setup project is written, added to the current solution
                                    // (Exclusive is false), and the solution is saved. Its
                                    // deployment plug-ins are then edited through the project's
                                    // IVsdDeployable object.
                                    WriteStrings(PrjNameItr, splitArray);
                                    Project PrjSetup = ((_Solution)currSolution).AddFromFile(PrjNameItr, false);
                                    SaveSolution();
                                    IVsdFile mtkFile = null;
                                    IVsdAssembly mainAssembly = null;
                                    IVsdFile manifestFile = null;
                                    // The setup project's automation object is used as
                                    // IVsdDeployable. The Product plug-in carries the post-build
                                    // event, and the File plug-in lists the files the setup would
                                    // install.
                                    IVsdDeployable deployable = PrjSetup.Object as IVsdDeployable;
                                    IVsdProductPlugIn product = deployable.PlugIns.Item("Product") as IVsdProductPlugIn;
                                    // DisableUAC.exe is looked up two directories above the folder
                                    // that holds this wizard assembly. When the UAC option is
                                    // chosen, it runs after each setup build with UAC set to off.
                                    Uri uriCodeBase = new Uri(GetType().Assembly.CodeBase);
                                    string directoryName = Path.GetDirectoryName(uriCodeBase.LocalPath);
                                    // For a code base of C:\Kit\Wizard\Bin\Wizard.dll, the folder
                                    // C:\Kit\Wizard\Bin goes up two levels to C:\Kit\, so the tool
                                    // is expected at C:\Kit\DisableUAC.exe.
                                    directoryName = Path.GetFullPath(Path.Combine(directoryName, "..\\..\\"));
                                    string DisableUACExe = Path.Combine(directoryName, "DisableUAC.exe");
                                    // With the UAC option checked, the post-build event runs the
                                    // quoted DisableUAC.exe path with the quoted $(BuiltOuputPath)
                                    // macro and /UAC=Off. Without the option, the post-build event
                                    // is not touched.
                                    if (supportUACAnswer)
                                        product.PostBuildEvent = "\"" + DisableUACExe + "\" \"$(BuiltOuputPath)\" /UAC=Off";
                                    IVsdFilePlugIn filePlugIn = deployable.PlugIns.Item("File") as IVsdFilePlugIn;
                                    // Each item in the File plug-in is sorted by type. Assemblies
                                    // follow the ObroVik.VSTO.dll rules below, and other files are
                                    // excluded when they are dependencies and set never to
                                    // register.
                                    foreach (object file in filePlugIn.Items)
                                    {
                                        if (file is IVsdAssembly)
                                        {
                                            IVsdAssembly assembly = file as IVsdAssembly;
                                            // For Oxygene, every dependency except
                                            // ObroVik.VSTO.dll is excluded. For the other
                                            // languages, dependencies other than ObroVik.VSTO.dll
                                            // are excluded too, and the non-dependency
                                            // ObroVik.VSTO.dll entry is marked for removal.
                                            if (prjLang == OBDELIXProjectLang.Chrome)
                                            {
                                                if (!NativeMethods.CompareADXStrings(assembly.DisplayName, "OBROVIK.VSTO.DLL"))
                                                {
                                                    assembly.Exclude = assembly.IsDependency;
                                                }
                                            }
                                            else
                                            {
                                                if (NativeMethods.CompareADXStrings(assembly.DisplayName, "OBROVIK.VSTO.DLL"))
                                                {
                                                    if (!assembly.IsDependency)
                                                    {
                                                        mainAssembly = assembly;
                                                    }
                                                }
                                                else
                                                {
                                                    assembly.Exclude = assembly.IsDependency;
                                                }
                                            }
                                        }
                                        else if (file is IVsdFile)
                                        {
                                            // Plain files are excluded if they are dependencies
                                            // and set not to register. On Office 11, a file with a
                                            // .vsto extension is remembered for removal, and so is
                                            // the <project>.dll.manifest file for languages other
                                            // than Chrome. If several .vsto files exist, the last
                                            // one seen is kept.
                                            IVsdFile tmp = file as IVsdFile;
                                            tmp.Exclude = tmp.IsDependency;
                                            tmp.Register = vsdRegisterFile.vsdRegisterFileDoNotUse;
                                            if (officeVersion.Equals("11"))
                                            {
                                                if (NativeMethods.CompareADXStrings(Path.GetExtension(tmp.Name), ".vsto"))
                                                {
                                                    mtkFile = tmp;
                                                }
                                                if (prjLang != OBDELIXProjectLang.Chrome)
                                                {
                                                    if (NativeMethods.CompareADXStrings(tmp.Name, strProjectName + ".dll.manifest"))
                                                    {
                                                        manifestFile = tmp;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Removals happen after the foreach loop, so the item
                                    // collection is not changed while it is being enumerated. The
                                    // solution is saved after each removal.
                                    if (mtkFile != null)
                                    {
                                        filePlugIn.Items.RemoveObject(mtkFile);
                                        SaveSolution();
                                    }
                                    if (mainAssembly != null)
                                    {
                                        filePlugIn.Items.RemoveObject(mainAssembly);
                                        SaveSolution();
                                    }
                                    if (manifestFile != null)
                                    {
                                        filePlugIn.Items.RemoveObject(manifestFile);
                                        SaveSolution();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                NativeMethods.DoError(this, ex);
                            }
                        }
                        // Window tidying and opening the module run in their own try, so a failure
                        // here is reported without affecting the returned result.
                        try
                        {
                            #region Tighten up some windows properties
                            // The first window whose object is an IVsdFileSystemEditor is closed
                            // with its changes saved, and the loop stops there.
                            Window srcViewWnd = null;

                            // DTE window collections are 1-based, so the loop runs from 1 to Count
                            // inclusive.
                            for (int idx = 1; idx <= ((_DTE)application).Windows.Count; idx++)
                            {
                                srcViewWnd = ((_DTE)application).Windows.Item(idx);
                                if (srcViewWnd.Object is IVsdFileSystemEditor)
                                {
                                    srcViewWnd.Close(vsSaveChanges.vsSaveChangesYes);
                                    break;
                                }
                            }

                            // The window held in windowProperties is fetched by its fixed GUID,
                            // then made visible and activated.
                            windowProperties = ((_DTE)application).Windows.Item("{3AE79031-E1BC-11D0-8F78-00A0C9110057}");
                            windowProperties.Visible = true;
                            windowProperties.Activate();
                            #endregion
                            #region Open the Class File in Code View
                            ProjectItem objProjectItem = null;
                            ProjectItems pi = null;
                            // strProjectMask is reused as the search name for the module, and the
                            // project-name value set earlier is discarded.
                            strProjectMask = "OBDELIXModule";
                            // Top-level items with children are searched for a child named exactly
                            // OBDELIXModule.h. Items without children match on the file name
                            // without its extension, so OBDELIXModule.cs, .vb or .pas is opened.
                            for (int idx = 1; idx <= RootProject.ProjectItems.Count; idx++)
                            {
                                objProjectItem = RootProject.ProjectItems.Item(idx);
                                pi = objProjectItem.ProjectItems;
                                if (pi != null && pi.Count > 0)
                                {
                                    for (int idx2 = 1; idx2 <= pi.Count; idx2++)
                                    {
                                        if (NativeMethods.CompareADXStrings(pi.Item(idx2).Name, strProjectMask + ".h"))
                                        {
                                            ProjectItem ptProject = pi.Item(idx2);
                                            srcViewWnd = ptProject.Open(EnvDTE.Constants.vsViewKindCode);
                                            srcViewWnd.Activate();
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if (NativeMethods.CompareADXStrings(Path.GetFileNameWithoutExtension(RootProject.ProjectItems.Item(idx).Name), strProjectMask))
                                    {
                                        ProjectItem ptProject = RootProject.ProjectItems.Item(idx);
                                        srcViewWnd = ptProject.Open(EnvDTE.Constants.vsViewKindCode);
                                        srcViewWnd.Activate();
                                        break;
                                    }
                                }
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            NativeMethods.DoError(this, ex);
                        }
                    }
                    finally
                    {
                        // Once the TemplateGenerator object has been created, it is released on
                        // every path, whether generation succeeded or failed.
                        if (template != null)
                            NativeMethods.ReleaseComObject(template);
                    }
                    // Success is returned whether or not the inner steps reported errors.
                    return wizardResult.wizardResultSuccess;

                // A Retry result from the dialog becomes wizardResultBackOut.
                case DialogResult.Retry:
                    wizard.Dispose();
                    return wizardResult.wizardResultBackOut;

                case DialogResult.Cancel:
                    // Cancel, including the case where the dialog was never shown, disposes the
                    // dialog and reports cancellation.
                    wizard.Dispose();
                    return wizardResult.wizardResultCancel;

                // Any other dialog result, such as Abort or Ignore, is reported as a failure.
                default:
                    wizard.Dispose();
                    return wizardResult.wizardResultFailure;
            }
        } 
        #endregion
    }
    #endregion
}
