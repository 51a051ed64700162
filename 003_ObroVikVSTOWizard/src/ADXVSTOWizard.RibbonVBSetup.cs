using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using DeployPluginsLib80;

namespace ObroVik.VSTO.Wizard
{
    public partial class ADXVSTOWizard : IDTWizard, IWin32Window
    {
        /// <summary>
        /// The partial ThisAddIn class that hands the module to the host when it asks for the
        /// ribbon interface, unless the project has a ribbon of its own (OfficeRibbon). The VB
        /// module's type is looked up by "&lt;project name&gt;.&lt;class&gt;".
        /// </summary>
        string GetRibbonSupportCode(ADXProjectLang lang, string className, string projectName)
        {
            string code = string.Empty;
            if (lang == ADXProjectLang.VB)
            {
                code += "\r\nPartial Public Class ThisAddIn\r\n";
                code += "\r\n";
                code += "\tProtected Overrides Function RequestService(ByVal serviceGuid As Guid) As Object\r\n";
                code += "\t\tIf serviceGuid = GetType(Office.IRibbonExtensibility).GUID Then\r\n";
                code += "\t\t\tDim useMSORibbon As Boolean = False\r\n";
                code += "\t\t\tDim types As Type() = Me.GetType().Assembly.GetTypes()\r\n";
                code += "\t\t\r\n";
                code += "\t\t\tFor i As Integer = 0 To types.Length - 1\r\n";
                code += "\t\t\t\tIf (types(i).IsClass AndAlso types(i).BaseType.FullName.Equals(\"Microsoft.Office.Tools.Ribbon.OfficeRibbon\")) Then\r\n";
                code += "\t\t\t\t\tuseMSORibbon = True\r\n";
                code += "\t\t\t\t\tExit For\r\n";
                code += "\t\t\t\tEnd If\r\n";
                code += "\t\t\tNext\r\n";
                code += "\t\t\r\n";
                code += "\t\t\tIf (Not useMSORibbon) Then\r\n";
                code += "\t\t\t\t" + className + ".Initialize(Me, System.Type.GetType(\"" + projectName + "." + className + "\"))\r\n";
                code += "\t\t\t\tReturn " + className + ".CurrentInstance\r\n";
                code += "\t\t\tEnd If\r\n";
                code += "\t\tEnd If\r\n";
                code += "\r\n";
                code += "\t\tReturn MyBase.RequestService(serviceGuid)\r\n";
                code += "\tEnd Function\r\n";
                code += "\r\n";
                code += "End Class\r\n";
            }
            else
            {
                code += "\r\n\tpublic partial class ThisAddIn\r\n";
                code += "\t{\r\n";
                code += "\t\tprotected override object RequestService(Guid serviceGuid)\r\n";
                code += "\t\t{\r\n";
                code += "\t\t\tif (serviceGuid == typeof(Office.IRibbonExtensibility).GUID)\r\n";
                code += "\t\t\t{\r\n";
                code += "\t\t\t\tbool useMSORibbon = false;\r\n";
                code += "\t\t\t\tType[] types = this.GetType().Assembly.GetTypes();\r\n";
                code += "\t\t\t\t\r\n";
                code += "\t\t\t\tfor(int i = 0; i < types.Length; i++)\r\n";
                code += "\t\t\t\t{\r\n";
                code += "\t\t\t\t\tif (types[i].IsClass && types[i].BaseType.FullName.Equals(\"Microsoft.Office.Tools.Ribbon.OfficeRibbon\"))\r\n";
                code += "\t\t\t\t\t{\r\n";
                code += "\t\t\t\t\t\tuseMSORibbon = true;\r\n";
                code += "\t\t\t\t\t\tbreak;\r\n";
                code += "\t\t\t\t\t}\r\n";
                code += "\t\t\t\t}\r\n";
                code += "\t\t\t\t\r\n";
                code += "\t\t\t\tif (!useMSORibbon)\r\n";
                code += "\t\t\t\t{\r\n";
                code += "\t\t\t\t\t" + className + ".Initialize(this, typeof(" + className + "));\r\n";
                code += "\t\t\t\t\treturn " + className + ".CurrentInstance;\r\n";
                code += "\t\t\t\t}\r\n";
                code += "\t\t\t}\r\n";
                code += "\r\n";
                code += "\t\t\treturn base.RequestService(serviceGuid);\r\n";
                code += "\t\t}\r\n";
                code += "\t}\r\n";
            }
            return code;
        }

        /// <summary>
        /// The VB counterpart of RenderTemplateCSharp: fills the item template for the wizard named
        /// by templateName, writes it to destdir\newItemName and returns that path, or an empty
        /// string on failure. VB has no closing brace, so the module's ribbon code is appended.
        /// </summary>
        string RenderTemplateVB(int template, string templateName, string newItemName, string destdir, string projectName,
          bool shimed, string sdkRoot, string vsVersion)
        {
            object adxTemplateGen = null;
            try
            {
                adxTemplateGen = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTOUtils.TemplateGenerator");
                string nameSpace = projectName;
                for (int k = 1; k <= this.projectItems.ContainingProject.Properties.Count; k++)
                {
                    if (NativeMethods.CompareADXStrings(this.projectItems.ContainingProject.Properties.Item(k).Name, "DefaultNamespace"))
                    {
                        nameSpace = (string)this.projectItems.ContainingProject.Properties.Item(k).Value;
                        break;
                    }
                }
                string cleanNewItemName = Path.GetFileNameWithoutExtension(newItemName);
                string text = Convert.ToString(adxTemplateGen.GetType().InvokeMember("GetTemplate",
                  BindingFlags.InvokeMethod, null, adxTemplateGen, new object[] { template }));

                string fileExtension = string.Empty;
                string projectType = string.Empty;
                string appStrGuid = string.Empty;
                string productGuid = string.Empty;
                string guidVersion = string.Empty;
                if (!GetExtension(this.projectItems.ContainingProject.FullName, ref fileExtension, ref projectType,
                  ref appStrGuid, ref productGuid, ref guidVersion))
                    throw new ADXUnknownAppTypeException("Unknown application type.");
                bool documentProject = Array.Exists(new string[] { "DOC", "DOT", "XLS", "XLT" }, kind => NativeMethods.CompareADXStrings(fileExtension, kind));
                text = text.Replace("%SAFE_NAMESPACE_NAME%", nameSpace);
                switch (templateName)
                {
                    case "WIZARD_NAME = ADXMODULEWIZ":
                        // host kind, base class, interop namespace, application class, property,
                        // and the class that takes the ribbon code (none: no ribbon)
                        string[][] hosts = {
                            new string[] { "outlook", "OBDELIXOutlookAddin", "Outlook", "Outlook._Application", "OutlookApp", "ThisAddIn" },
                            new string[] { "excel", "OBDELIXExcelAddin", "Excel", "Excel._Application", "ExcelApp", "ThisAddIn" },
                            new string[] { "word", "OBDELIXWordAddin", "Word", "Word._Application", "WordApp", "ThisAddIn" },
                            new string[] { "DOC", "OBDELIXWordModule", "Word", "Word._Application", "WordApp", "ThisDocument" },
                            new string[] { "DOT", "OBDELIXWordModule", "Word", "Word._Application", "WordApp", "ThisDocument" },
                            new string[] { "XLS", "OBDELIXExcelModule", "Excel", "Excel._Application", "ExcelApp", "ThisWorkbook" },
                            new string[] { "XLT", "OBDELIXExcelModule", "Excel", "Excel._Application", "ExcelApp", "ThisWorkbook" },
                            new string[] { "PowerPoint", "OBDELIXPowerPointAddin", "PowerPoint", "PowerPoint._Application", "PowerPointApp", "ThisAddIn" },
                            new string[] { "Visio", "OBDELIXVisioAddin", "Visio", "Visio.Application", "VisioApp", null },
                            new string[] { "InfoPath", "OBDELIXInfoPathAddin", "InfoPath", "InfoPath._Application3", "InfoPathApp", null },
                            new string[] { "MSProject", "OBDELIXMSProjectAddin", "MSProject", "MSProject.Application", "ProjectApp", null } };
                        string[] host = Array.Find(hosts, h => NativeMethods.CompareADXStrings(h[0], fileExtension));
                        // Document and template projects are rejected under "8.0", and get ribbon
                        // code only for an Office version other than 11.0.
                        if (documentProject && NativeMethods.CompareADXStrings(vsVersion, "8.0"))
                            throw new ADXUnknownAppTypeException("Unsupported project type.");
                        text = text.Replace("%SAFE_CLASS%", cleanNewItemName);
                        if (host != null)
                        {
                            string ribbonClass = host[5];
                            if (documentProject && (string.IsNullOrEmpty(guidVersion) || NativeMethods.CompareADXStrings(guidVersion, "11.0")))
                                ribbonClass = null;
                            if (host[0] == "outlook" && NativeMethods.IndexOfADXString(appStrGuid, "application") != -1)
                            {
                                ribbonClass = null;
                                host[1] = "OBDELIXOutlookModule";
                            }
                            if (ribbonClass != null)
                            {
                                int startPos = NativeMethods.IndexOfADXString(text, "Public Class");
                                if (startPos >= 0)
                                    text = text.Insert(startPos, "<ComVisible(True)> _\r\n");
                                string ribbonSupportCode = GetRibbonSupportCode(ADXProjectLang.VB, cleanNewItemName,
                                  this.projectItems.ContainingProject.Name).Replace("ThisAddIn", ribbonClass);
                                if (!IsRibbonSupported(productGuid))
                                    ribbonSupportCode = ribbonSupportCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                                text = text + ribbonSupportCode;
                            }
                            text = text.Replace("%SAFE_BASECLASS%", host[1]);
                            text = text.Replace("%SAFE_PIA%", host[2] + " = Microsoft.Office.Interop." + host[2]);
                            text = text.Replace("%SAFE_APPCLASS%", host[3]);
                            text = text.Replace("%SAFE_PROPERTY%", host[4]);
                        }
                        AddConnectionCode(ADXProjectLang.VB, projectType, cleanNewItemName, appStrGuid);
                        break;

                    case "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ":
                    case "WIZARD_NAME = OUTLOOKITEMSEVENTSWIZ":
                    case "WIZARD_NAME = OUTLOOKFOLDERSEVENTSWIZ":
                    case "WIZARD_NAME = OUTLOOKITEMEVENTSWIZ":
                        if (documentProject)
                            throw new ADXUnknownAppTypeException("Unsupported project type.");
                        text = text.Replace("%SAFE_CLASS_NAME%", cleanNewItemName);
                        text = text.Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
                        text = text.Replace("%SAFE_PROGID%", projectName + "." + cleanNewItemName);
                        // Only the options page makes the project's assembly visible to COM.
                        if (NativeMethods.CompareADXStrings(fileExtension, "outlook") &&
                          NativeMethods.CompareADXStrings(templateName, "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ"))
                        {
                            for (int k = 1; k <= this.projectItems.ContainingProject.Properties.Count; k++)
                            {
                                if (NativeMethods.CompareADXStrings(this.projectItems.ContainingProject.Properties.Item(k).Name, "ComVisible"))
                                {
                                    this.projectItems.ContainingProject.Properties.Item(k).Value = true;
                                    break;
                                }
                            }
                        }
                        break;

                    case "WIZARD_NAME = ADXCLICKONCEMODULEWIZ":
                        text = text.Replace("%SAFE_CLASS%", cleanNewItemName);
                        break;
                }

                // Each quote ends a line of the template, as in the C# item templates.
                string[] template_strings = text.Split(new char[] { '\'' });
                WriteStrings(Path.Combine(destdir, newItemName), template_strings);
                return Path.Combine(destdir, newItemName);
            }
            catch (ADXUnknownAppTypeException e1)
            {
                MessageBox.Show(e1.Message, e1.Source, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception e1)
            {
                NativeMethods.DoError(this, e1);
            }
            finally
            {
                if (adxTemplateGen != null) NativeMethods.ReleaseComObject(adxTemplateGen);
            }
            return string.Empty;
        }

        /// <summary>
        /// After an item is added to an add-in project, brings the project's setup project (the
        /// "&lt;project&gt;Setup" project that the new-project wizard makes) in line again, as that
        /// wizard left it: detected dependencies other than ObroVik.VSTO.dll are excluded and no
        /// file is registered. Without a setup project nothing is done.
        /// </summary>
        void ModifySetupProject(string projectName, Project project)
        {
            if (project == null) return;
            try
            {
                for (int i = 1; i <= this.application.Solution.Projects.Count; i++)
                {
                    Project setup = this.application.Solution.Projects.Item(i);
                    if (!NativeMethods.CompareADXStrings(setup.Name, projectName + "Setup")) continue;
                    IVsdDeployable deployable = setup.Object as IVsdDeployable;
                    if (deployable == null) return;
                    IVsdFilePlugIn filePlugIn = deployable.PlugIns.Item("File") as IVsdFilePlugIn;
                    foreach (object file in filePlugIn.Items)
                    {
                        IVsdFile tmp = file as IVsdFile;
                        if (tmp == null) continue;
                        if (file is IVsdAssembly && NativeMethods.CompareADXStrings(((IVsdAssembly)file).DisplayName, "OBROVIK.VSTO.DLL"))
                            continue;
                        tmp.Exclude = tmp.IsDependency;
                        if (!(file is IVsdAssembly))
                            tmp.Register = vsdRegisterFile.vsdRegisterFileDoNotUse;
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                NativeMethods.DoError(this, ex);
            }
        }
    }
}
