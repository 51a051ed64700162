/*
 * Runs as a Visual Studio item-template wizard that, when an item is added to a single selected C#
 * or Visual Basic Office add-in project, fills the template's replacement tokens and decides
 * whether the item is added at all. RunStarted picks the language handler from the project kind.
 * The handler makes sure the library reference exists, and for a module item it first scans the
 * project's code model for a class already deriving from the library's module type.
 * RenderTemplateCSharp or RenderTemplateVB then reads the host application from the project file
 * through GetExtension and fills the tokens; for a module it also inserts Initialize and Finalize
 * calls into the host class's Startup and Shutdown methods. Failures while checking or rendering,
 * and a duplicate module, clear the shared shouldAddProjectItem flag, which Visual Studio later
 * reads through ShouldAddProjectItem.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using EnvDTE;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.VisualStudio.TemplateWizard;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;
using System.Security.Permissions;

namespace ObroVik.VSTO.Wizard {
	#region public class ADXVSTO3Wizard : IWizard, IWin32Window
	/// <summary>
	/// Implements IWizard for the item template, and IWin32Window to expose the Visual Studio main
	/// window handle; hidden from COM.
	/// </summary>
	[ComVisible(false)]
	public class ADXVSTO3Wizard : IWizard, IWin32Window {
		/// <summary>
		/// Automation root, assigned at the start of RunStarted; Handle and all later project work
		/// depend on it.
		/// </summary>
		private DTE application;
		/// <summary>
		/// The single active project the item is being added to; set only when exactly one project
		/// is selected, and read afterwards by the item handlers and by GetExtension.
		/// </summary>
		private Project currentProject;
		/// <summary>
		/// Answer returned from ShouldAddProjectItem; it starts true and is only ever cleared, by a
		/// duplicate module, a failed module check or a failed render.
		/// </summary>
		private bool shouldAddProjectItem = true;
		private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
		public ADXVSTO3Wizard() {}

		/// <summary>
		/// Reads the main window handle through application, so it throws NullReferenceException if
		/// read before RunStarted assigns that field.
		/// </summary>
		public IntPtr Handle {
			get {
				return application.MainWindow.HWnd;
			}
		}

		/// <summary>
		/// These IWizard callbacks do no work; all token filling and code insertion happen inside
		/// RunStarted.
		/// </summary>
		public void BeforeOpeningFile(EnvDTE.ProjectItem projectItem) {}
		public void ProjectFinishedGenerating(EnvDTE.Project project) {}
		public void ProjectItemFinishedGenerating(EnvDTE.ProjectItem projectItem) {}
		public void RunFinished() {}

		/// <summary>
		/// Visual Studio calls this before generating the item, and replacementsDictionary is the
		/// token table it uses afterwards, so tokens added here reach the template files.
		/// customParams[0] carries the template file path, whose base name selects the item kind.
		/// </summary>
		public void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams) {
			try {
				application = (DTE)automationObject;
				if (runKind == WizardRunKind.AsNewItem) {
					try {
						string version = application.RegistryRoot;
						version = version.Remove(0, version.Length - 3);
						if (Globals.CompareADXStrings(version, "9.0")) {
							using (ADXRegistry sdk = ADXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows", false)) {
								if (sdk.CurrentKey != null) {
									version = (string)sdk.CurrentKey.GetValue("CurrentInstallFolder", (string)string.Empty);
								}
							}
						}
						else {
							using (ADXRegistry sdk = ADXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false)) {
								if (sdk.CurrentKey != null) {
									version = (string)sdk.CurrentKey.GetValue("sdkInstallRootv2.0", string.Empty);
								}
							}
						}
					}
					catch {}
					// Exactly one selected project is required; with none or several, no tokens
					// are added here and shouldAddProjectItem stays true.
					Array activeProjects = application.ActiveSolutionProjects as Array;
					if (activeProjects.Length == 1) {
						currentProject = activeProjects.GetValue(0) as Project;
						// UI suppression is switched on for the handler and restored in finally,
						// so an exception from the handler cannot leave Visual Studio with its UI
						// suppressed.
						bool saveValue = application.SuppressUI;
						application.SuppressUI = true;
						try {
						// The project kind GUID picks the language handler; any other kind throws,
						// ends in the error dialog below and leaves shouldAddProjectItem
						// unchanged.
						switch (Globals.ToUpperADXString(currentProject.Kind)) {
							case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}": {
								this.ProcessCSharpItem((string)customParams[0], ref replacementsDictionary);
								break;
							}
							case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}": {
								this.ProcessVBItem((string)customParams[0], ref replacementsDictionary);
								break;
							}
							default: {
								throw new Exception("Unsupported project type.");
							}
						}
						}
						finally {
							application.SuppressUI = saveValue;
						}
					}
				}
				else {
					// Only a run that adds a new item is handled; any other run kind is reported
					// as an error.
					throw new Exception("Unsupported wizard type.");
				}
			}
			catch (Exception E) {
				// Every exception from the run, including both unsupported-type ones, is shown to
				// the user and not rethrown.
				ADXVSTO3Wizard.DoError(this, E);
			}
		}


		/// <summary>
		/// Shows an error dialog titled with the sender's full type name; the body text differs
		/// only by whether the sender is this wizard class.
		/// </summary>
		internal static void DoError(object sender, Exception e) {
			string message;
			if (sender is ADXVSTO3Wizard)
				message = "Error occured in the code of ObroVik 2009 for VSTO Wizard library. See 'Details' section to get more detailed information about the error.";
			else
				message = "Error occured in the code of ObroVik 2009 for VSTO Package library. See 'Details' section to get more detailed information about the error.";
			ADXExceptionManager.ShowDialog(string.Format("{0} error: the wizard has fired an exception. ", sender.GetType().FullName), message, e, MessageBoxButtons.OK, MessageBoxIcon.Error, ADXExceptionManager.UserErrorDefaultButton.Default);
		}

		/// <summary>
		/// filePath is ignored, so the same answer applies to every file of the item.
		/// </summary>
		public bool ShouldAddProjectItem(string filePath) {
			return shouldAddProjectItem;
		}

		/// <summary>
		/// Makes sure the project references the library, records the referenced assembly's path,
		/// then renders the template matching the template file's base name. References are reached
		/// through late-bound reflection on project.Object, so the same calls work on any project
		/// object exposing References and Find. A template name matching none of the six branches
		/// adds no tokens.
		/// </summary>
		private void ProcessCSharpItem(string template, ref Dictionary<string, string> replacementsDictionary) {
			string extensionPath = string.Empty;
			string itemTemplate = Path.GetFileNameWithoutExtension(template);
			try {
				EnvDTE.Project project = this.currentProject;
				object references = project.Object;
				references = references.GetType().InvokeMember("References", BindingFlags.GetProperty, null, references, null);
				object extensionAssembly = references.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, references, new object[] { "ObroVik.VSTO" });
				// A newly added reference is set not to copy locally and not to bind to a specific
				// version (001's SolutionManager adds it and unpins the version).
				if (extensionAssembly == null) {
					SolutionManager.AddReferenceToProject(project.Object, "ObroVik.VSTO.dll", "ObroVik.VSTO");
					extensionAssembly = references.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, references, new object[] { "ObroVik.VSTO" });
					extensionAssembly.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, extensionAssembly, new object[] { false });
				}
				if (extensionAssembly != null) {
					extensionPath = Convert.ToString(extensionAssembly.GetType().InvokeMember("Path", BindingFlags.GetProperty, null, extensionAssembly, null));
				}
			}
			catch {}
			#region Item creation
			// An empty extensionPath from a failed lookup makes IsModuleExists fail, which blocks
			// the module item; the other item kinds never use the path.
			if (Globals.CompareADXStrings(itemTemplate, "ADXModule")) {
				// A module is rendered only when the project has no class deriving from the
				// library's module type; otherwise IsModuleExists has already cleared
				// shouldAddProjectItem.
				if (!this.IsModuleExists(extensionPath))
					this.RenderTemplateCSharp((int)ADXProjectTemplates.CSharpModule, ref replacementsDictionary);
			}
			else if (Globals.CompareADXStrings(itemTemplate, "OptionsPage")) {
				this.RenderTemplateCSharp((int)ADXProjectTemplates.CSharpOptionsPage, ref replacementsDictionary);
			}
			else if (Globals.CompareADXStrings(itemTemplate, "OutlookItemsEventsClass")) {
				this.RenderTemplateCSharp((int)ADXProjectTemplates.CSharpOutlookItemsEvents, ref replacementsDictionary);
			}
			else if (Globals.CompareADXStrings(itemTemplate, "OutlookFoldersEventsClass")) {
				this.RenderTemplateCSharp((int)ADXProjectTemplates.CSharpOutlookFoldersEvents, ref replacementsDictionary);
			}
			else if (Globals.CompareADXStrings(itemTemplate, "OutlookItemEventsClass")) {
				this.RenderTemplateCSharp((int)ADXProjectTemplates.CSharpOutlookItemEvents, ref replacementsDictionary);
			}
			else if (Globals.CompareADXStrings(itemTemplate, "ClickOnceModule")) {
				this.RenderTemplateCSharp((int)ADXProjectTemplates.CSharpClickOnceModule, ref replacementsDictionary);
			}
			#endregion
		}

		/// <summary>
		/// Visual Basic counterpart of ProcessCSharpItem, with the same reference handling and the
		/// same six template names, rendering through RenderTemplateVB instead.
		/// </summary>
		private void ProcessVBItem(string template, ref Dictionary<string, string> replacementsDictionary) {
			string extensionPath = string.Empty;
			string itemTemplate = Path.GetFileNameWithoutExtension(template);
			try {
				EnvDTE.Project project = this.currentProject;
				object references = project.Object;
				references = references.GetType().InvokeMember("References", BindingFlags.GetProperty, null, references, null);
				object extensionAssembly = references.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, references, new object[] { "ObroVik.VSTO" });
				// Same add-then-find step as the C# path: a new reference is added, looked up
				// again and set not to copy locally.
				if (extensionAssembly == null) {
					SolutionManager.AddReferenceToProject(project.Object, "ObroVik.VSTO.dll", "ObroVik.VSTO");
					extensionAssembly = references.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, references, new object[] { "ObroVik.VSTO" });
					extensionAssembly.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, extensionAssembly, new object[] { false });
				}
				if (extensionAssembly != null) {
					extensionPath = Convert.ToString(extensionAssembly.GetType().InvokeMember("Path", BindingFlags.GetProperty, null, extensionAssembly, null));
				}
			}
			catch {}
			#region Item creation
			if (Globals.CompareADXStrings(itemTemplate, "ADXModule")) {
				if (!this.IsModuleExists(extensionPath))
					this.RenderTemplateVB((int)ADXProjectTemplates.VBModule, ref replacementsDictionary);
			}
			else if (Globals.CompareADXStrings(itemTemplate, "OptionsPage")) {
				this.RenderTemplateVB((int)ADXProjectTemplates.VBOptionsPage, ref replacementsDictionary);
			}
			else if (Globals.CompareADXStrings(itemTemplate, "OutlookItemsEventsClass")) {
				this.RenderTemplateVB((int)ADXProjectTemplates.VBOutlookItemsEvents, ref replacementsDictionary);
			}
			else if (Globals.CompareADXStrings(itemTemplate, "OutlookFoldersEventsClass")) {
				this.RenderTemplateVB((int)ADXProjectTemplates.VBOutlookFoldersEvents, ref replacementsDictionary);
			}
			else if (Globals.CompareADXStrings(itemTemplate, "OutlookItemEventsClass")) {
				this.RenderTemplateVB((int)ADXProjectTemplates.VBOutlookItemEvents, ref replacementsDictionary);
			}
			else if (Globals.CompareADXStrings(itemTemplate, "ClickOnceModule")) {
				this.RenderTemplateVB((int)ADXProjectTemplates.VBClickOnceModule, ref replacementsDictionary);
			}
			#endregion
		}

		/// <summary>
		/// Depth-first walk up a class's base list that sets found when a base resolves to a
		/// library type equal to or derived from baseType. Bases that resolve to a type outside the
		/// library, or to no type at all, are followed into their own code-model class. A user
		/// class that inherits the module through an intermediate project class is therefore still
		/// detected. found is shared by reference across the recursion, so every loop stops as soon
		/// as one match appears.
		/// </summary>
		private void ProcessClass(CodeClass _class, Type baseType, ref bool found) {
			Type lookFor;
			string className;
			CodeElement ce = null;
			CodeElements bases = null;
			// Bases can throw for some elements, and a null _class from a failed cast below throws
			// here too; both leave bases null, so the walk along that path simply ends.
			try {
				bases = _class.Bases;
			}
			catch {}
			if (bases != null) {
				for (int i = 0; i < bases.Count && !found; i++) {
					// Code-model collections are 1-based, hence i+1.
					ce = bases.Item(i+1);
					if (ce.Kind == vsCMElement.vsCMElementClass || ce.Kind == vsCMElement.vsCMElementVCBase) {
						className = ce.FullName;
						// C++-style scope separators are normalized so the name matches a .NET
						// type name, e.g. "A::B" becomes "A.B".
						className = className.Replace("::", ".");
						// An unqualified base name is assumed to live in the library namespace.
						// For example, "OBDELIXAddinModule" becomes "ObroVik.VSTO.OBDELIXAddinModule".
						if (className.IndexOf(".") == -1)
							className = "ObroVik.VSTO." + className;
						// Resolution ignores case: first through Type.GetType, which looks in the
						// calling assembly and mscorlib, then inside the assembly that defines
						// baseType.
						lookFor = Type.GetType(className, false, true);
						if (lookFor == null) {
							lookFor = baseType.Assembly.GetType(className, false, true);
						}
						if (lookFor != null) {
							// A type from the library namespace ends the walk along this base,
							// either matching baseType or not; any other resolved type is walked
							// further through its code-model class.
							if (Globals.IndexOfADXString(lookFor.FullName, "ObroVik.VSTO") >= 0) {
								if (lookFor.IsSubclassOf(baseType) || lookFor.Equals(baseType)) {
									found = true;
								}
							}
							else {
								this.ProcessClass(ce as CodeClass, baseType, ref found);
							}
						}
						else {
							this.ProcessClass(ce as CodeClass, baseType, ref found);
						}
					}
				}
			}
		}

		/// <summary>
		/// Recurses through a namespace's members, sending classes to ProcessClass and nested
		/// namespaces back here; other member kinds are skipped.
		/// </summary>
		private void ProcessNamespace(CodeNamespace _namespace, Type baseType, ref bool found) {
			CodeElements members = null;
			CodeElement ce = null;
			members = _namespace.Members;
			for (int i = 0; i < members.Count && !found; i++) {
				ce = members.Item(i+1);
				switch(ce.Kind) {
					case vsCMElement.vsCMElementClass: {
						this.ProcessClass(ce as CodeClass, baseType, ref found);
						break;
					}
					case vsCMElement.vsCMElementNamespace: {
						this.ProcessNamespace(ce as CodeNamespace, baseType, ref found);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Walks project items depth-first, scanning each file's top-level code elements and
		/// recursing into items that have no code model, such as folders. ProjectItems is read by
		/// reflection because the first call passes the Project itself and later calls pass
		/// ProjectItem objects, and both expose that property.
		/// </summary>
		private void ProcessItems(object rootItemObj, Type baseType, ref bool found) {
			int i = 0;
			int y;
			FileCodeModel fileModel = null;
			ProjectItem item = null;
			ProjectItems members = null;
			CodeElement ce = null;
			CodeElements elements = null;
			members = rootItemObj.GetType().InvokeMember("ProjectItems", BindingFlags.GetProperty, null, rootItemObj, null) as ProjectItems;
			// i is incremented before use because ProjectItems is 1-based; the loop also checks
			// found, so it ends right after a match.
			while (i < members.Count && !found) {
				i++;
				item = members.Item(i);
				// FileCodeModel is null for items that are not parsed code files, and that null
				// sends them down the recursive branch.
				fileModel = item.FileCodeModel;
				if (fileModel != null) {
					y = 0;
					elements = fileModel.CodeElements;
					while (y < elements.Count && !found) {
						y++;
						ce = elements.Item(y);
						switch(ce.Kind) {
							case vsCMElement.vsCMElementClass: {
								this.ProcessClass(ce as CodeClass, baseType, ref found);
								break;
							}
							case vsCMElement.vsCMElementNamespace: {
								this.ProcessNamespace(ce as CodeNamespace, baseType, ref found);
								break;
							}
						}
					}
				}
				else {
					this.ProcessItems(item, baseType, ref found);
				}
			}
		}

		/// <summary>
		/// Returns false only when the scan finds no existing module. True means the module must
		/// not be rendered, either because one already exists (a warning is shown) or because the
		/// check itself failed, and both of those cases clear shouldAddProjectItem.
		/// </summary>
		private bool IsModuleExists(string vstoAssembly) {
			try {
				bool found = false;
				// An empty path from the reference lookup throws straight into the catch, so the
				// item is blocked without a message.
				if (vstoAssembly == string.Empty)
					throw new ApplicationException("The ObroVik.VSTO.dll assembly doesn't exist in the project referencies.");
				// Loads the referenced library from disk so the code-model bases can be compared
				// with its real OBDELIXAddinModule type.
				Assembly _asm = Assembly.LoadFrom(vstoAssembly);
				// throwOnError is true, so an assembly without that type also ends in the catch;
				// the name lookup ignores case.
				Type baseType = _asm.GetType("ObroVik.VSTO.OBDELIXAddinModule", true, true);
				// The scan starts from currentProject, which RunStarted must already have set.
				this.ProcessItems(currentProject, baseType, ref found);
				if (found) {
					shouldAddProjectItem = false;
					MessageBox.Show("It is not allowable to add more than one ADX Module to the VSTO based project.", "ObroVik 2009 for VSTO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
					return false;
			}
			catch {
				shouldAddProjectItem = false;
			}
			return true;
		}

		/// <summary>
		/// Builds the C# token values for one template id and, for a module, patches the host class
		/// with connection code. The template text comes from a COM object created by ProgID, which
		/// is released on the normal path and in each catch. An unknown or unsupported host raises
		/// ADXUnknownAppTypeException, shown as a warning. Any other exception, including a
		/// duplicate key from Dictionary.Add, goes to DoError, and both paths clear
		/// shouldAddProjectItem.
		/// </summary>
		private void RenderTemplateCSharp(int template, ref Dictionary<string, string> replacementsDictionary) {
			object extGenerator = null;
			try {
				extGenerator = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTOUtils.TemplateGenerator");
				// The project's DefaultNamespace property wins when present, otherwise the project
				// name is used; Properties is 1-based.
				string namespaceName = currentProject.Name;
				for (int i = 1; i <= currentProject.Properties.Count; i++) {
					if (Globals.CompareADXStrings(currentProject.Properties.Item(i).Name, "DefaultNamespace")) {
						namespaceName = (string)currentProject.Properties.Item(i).Value;
						break;
					}
				}
				// $rootname$ holds the file name chosen for the new item; e.g. "AddinModule1.cs"
				// gives the class name "AddinModule1".
				string className = Path.GetFileNameWithoutExtension(replacementsDictionary["$rootname$"]);
				string customCode = string.Empty;
				// Partial ThisAddIn class, offered as $ribbon_support$, that overrides
				// RequestService. For the ribbon extensibility interface it initializes the module
				// and returns its CurrentInstance, unless the add-in assembly already has a class
				// whose direct base is the Office tools ribbon class.
				customCode += "\r\n\tpublic partial class ThisAddIn\r\n";
				customCode += "\t{\r\n";
				customCode += "\t\tprotected override object RequestService(Guid serviceGuid)\r\n";
				customCode += "\t\t{\r\n";
				customCode += "\t\t\tif (serviceGuid == typeof(Office.IRibbonExtensibility).GUID)\r\n";
				customCode += "\t\t\t{\r\n";
				customCode += "\t\t\t\tbool useMSORibbon = false;\r\n";
				customCode += "\t\t\t\tType[] types = this.GetType().Assembly.GetTypes();\r\n";
				customCode += "\t\t\t\t\r\n";
				customCode += "\t\t\t\tfor(int i = 0; i < types.Length; i++)\r\n";
				customCode += "\t\t\t\t{\r\n";
				customCode += "\t\t\t\t\tif (types[i].IsClass && types[i].BaseType.FullName.Equals(\"Microsoft.Office.Tools.Ribbon.OfficeRibbon\"))\r\n";
				customCode += "\t\t\t\t\t{\r\n";
				customCode += "\t\t\t\t\t\tuseMSORibbon = true;\r\n";
				customCode += "\t\t\t\t\t\tbreak;\r\n";
				customCode += "\t\t\t\t\t}\r\n";
				customCode += "\t\t\t\t}\r\n";
				customCode += "\t\t\t\t\r\n";
				customCode += "\t\t\t\tif (!useMSORibbon)\r\n";
				customCode += "\t\t\t\t{\r\n";
				customCode += "\t\t\t\t\t" + className + ".Initialize(this, typeof(" + className + "));\r\n";
				customCode += "\t\t\t\t\treturn " + className + ".CurrentInstance;\r\n";
				customCode += "\t\t\t\t}\r\n";
				customCode += "\t\t\t}\r\n";
				customCode += "\r\n";
				customCode += "\t\t\treturn base.RequestService(serviceGuid);\r\n";
				customCode += "\t\t}\r\n";
				customCode += "\t}\r\n";
				string templateContent = Convert.ToString(extGenerator.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, extGenerator, new object[] { template }));
				string[] parts = templateContent.Split('\'');
				if (parts.Length > 0) {
					string appType = string.Empty;
					string hostName = string.Empty;
					string canonicalName = string.Empty;
					string productGuid = string.Empty;
					switch (template) {
						case (int)ADXProjectTemplates.CSharpModule: {
							// $rootnamespace$ is set through the indexer and overwrites the value
							// Visual Studio supplied; the other tokens use Add, so they must not
							// already exist.
							replacementsDictionary["$rootnamespace$"] = namespaceName;
							replacementsDictionary.Add("$class$", className);
							// GetExtension fills appType, hostName, canonicalName and productGuid
							// from the project file; false means no Host element was found, and
							// the item is refused as an unknown application type.
							if (this.GetExtension(currentProject.FullName, ref appType, ref hostName, ref canonicalName, ref productGuid)) {
								#region Outlook
								// Outlook takes one of two shapes. A host item whose canonical
								// name contains "application" gets the module base class and no
								// RequestService override; any other gets the add-in base class
								// and the ribbon override.
								if (Globals.CompareADXStrings(appType, "outlook")) {
									if (Globals.IndexOfADXString(canonicalName, "application") != -1) {
										replacementsDictionary.Add("$ribbon_support$", string.Empty);
										replacementsDictionary.Add("$base_class$", "OBDELIXOutlookModule");
									}
									else {
										// Without a ribbon-capable product code, the generated
										// override asks for the library's own ribbon interface
										// instead of the Office one.
										if (!this.IsRibbonSupported(productGuid)) {
											customCode = customCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
										}
										replacementsDictionary.Add("$ribbon_support$", customCode);
										replacementsDictionary.Add("$base_class$", "OBDELIXOutlookAddin");
									}
									replacementsDictionary.Add("$pia$", "Outlook = Microsoft.Office.Interop.Outlook");
									replacementsDictionary.Add("$app_class$", "Outlook._Application");
									replacementsDictionary.Add("$app_property$", "OutlookApp");
								}
								#endregion
								#region Excel
								// These host checks form several separate if chains rather than
								// one else-if chain; an appType matching none of them adds no host
								// tokens but still reaches AddConnectionCode.
								if (Globals.CompareADXStrings(appType, "excel")) {
									if (!this.IsRibbonSupported(productGuid)) {
										customCode = customCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
									}
									replacementsDictionary.Add("$ribbon_support$", customCode);
									replacementsDictionary.Add("$base_class$", "OBDELIXExcelAddin");
									replacementsDictionary.Add("$pia$", "Excel = Microsoft.Office.Interop.Excel");
									replacementsDictionary.Add("$app_class$", "Excel._Application");
									replacementsDictionary.Add("$app_property$", "ExcelApp");
								}
								#endregion
								#region Word
								if (Globals.CompareADXStrings(appType, "word")) {
									if (!this.IsRibbonSupported(productGuid)) {
										customCode = customCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
									}
									replacementsDictionary.Add("$ribbon_support$", customCode);
									replacementsDictionary.Add("$base_class$", "OBDELIXWordAddin");
									replacementsDictionary.Add("$pia$", "Word = Microsoft.Office.Interop.Word");
									replacementsDictionary.Add("$app_class$", "Word._Application");
									replacementsDictionary.Add("$app_property$", "WordApp");
								}
								else if (Globals.CompareADXStrings(appType, "DOC")) {
									// These four application type values are refused with the
									// unsupported-type warning.
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								else if (Globals.CompareADXStrings(appType, "DOT")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								#endregion
								#region Excel
								if (Globals.CompareADXStrings(appType, "XLS")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								else if (Globals.CompareADXStrings(appType, "XLT")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								#endregion
								#region PowerPoint 2007
								else if (Globals.CompareADXStrings(appType, "PowerPoint")) {
									if (!this.IsRibbonSupported(productGuid)) {
										customCode = customCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
									}
									replacementsDictionary.Add("$ribbon_support$", customCode);
									replacementsDictionary.Add("$base_class$", "OBDELIXPowerPointAddin");
									replacementsDictionary.Add("$pia$", "PowerPoint = Microsoft.Office.Interop.PowerPoint");
									replacementsDictionary.Add("$app_class$", "PowerPoint._Application");
									replacementsDictionary.Add("$app_property$", "PowerPointApp");
								}
								#endregion
								#region Visio 2007
								else if (Globals.CompareADXStrings(appType, "Visio")) {
									replacementsDictionary.Add("$ribbon_support$", string.Empty);
									replacementsDictionary.Add("$base_class$", "OBDELIXVisioAddin");
									replacementsDictionary.Add("$pia$", "Visio = Microsoft.Office.Interop.Visio");
									replacementsDictionary.Add("$app_class$", "Visio.Application");
									replacementsDictionary.Add("$app_property$", "VisioApp");
								} 
								#endregion
								#region InfoPath 2007
								else if (Globals.CompareADXStrings(appType, "InfoPath")) {
									replacementsDictionary.Add("$ribbon_support$", string.Empty);
									replacementsDictionary.Add("$base_class$", "OBDELIXInfoPathAddin");
									replacementsDictionary.Add("$pia$", "InfoPath = Microsoft.Office.Interop.InfoPath");
									replacementsDictionary.Add("$app_class$", "InfoPath._Application3");
									replacementsDictionary.Add("$app_property$", "InfoPathApp");
								}
								#endregion
								// Runs after the tokens are in place and edits the existing host
								// class file; its plain Exception for a missing file or class goes
								// to DoError.
								this.AddConnectionCode(ADXProjectLang.CSharp, hostName, className, canonicalName);
							}
							else {
								throw new ADXUnknownAppTypeException("Unknown application type.");
							}
							break;
						}
						case (int)ADXProjectTemplates.CSharpOptionsPage:
						case (int)ADXProjectTemplates.CSharpOutlookItemsEvents:
						case (int)ADXProjectTemplates.CSharpOutlookFoldersEvents:
						case (int)ADXProjectTemplates.CSharpOutlookItemEvents:
						// Option pages, the three Outlook event classes and the ClickOnce module
						// need only the namespace and class tokens.
						case (int)ADXProjectTemplates.CSharpClickOnceModule: {
							replacementsDictionary["$rootnamespace$"] = namespaceName;
							replacementsDictionary.Add("$class$", className);
							if (this.GetExtension(currentProject.FullName, ref appType, ref hostName, ref canonicalName, ref productGuid)) {
								// An Outlook options page also sets the project's ComVisible
								// property to true when that property exists.
								if (Globals.CompareADXStrings(appType, "outlook") && template == (int)ADXProjectTemplates.CSharpOptionsPage) {
									for (int i = 1; i <= currentProject.Properties.Count; i++) {
										if (Globals.CompareADXStrings(currentProject.Properties.Item(i).Name, "ComVisible")) {
											currentProject.Properties.Item(i).Value = true;
											break;
										}
									}
								}							
							}
							else {
								#region Word
								// GetExtension can return false after already reading
								// ApplicationType, when the project file has ProjectProperties but
								// no Host element; these four values get the unsupported warning
								// and any other value gets the unknown-type one.
								if (Globals.CompareADXStrings(appType, "DOC")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								else if (Globals.CompareADXStrings(appType, "DOT")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								#endregion
								#region Excel
								else if (Globals.CompareADXStrings(appType, "XLS")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								else if (Globals.CompareADXStrings(appType, "XLT")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								#endregion
								else {
									throw new ADXUnknownAppTypeException("Unknown application type.");
								}
							}
							break;
						}
					}
				}
				// Released here on success; the catches release it only if creation had succeeded.
				Globals.ReleaseComObject(extGenerator);
			}
			catch (ADXUnknownAppTypeException E_) {
				// A known refusal: a warning box titled with the exception's Source, and no error
				// dialog.
				shouldAddProjectItem = false;
				MessageBox.Show(E_.Message, E_.Source, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				if (extGenerator != null)
					Globals.ReleaseComObject(extGenerator);
			}
			catch (Exception E) {
				shouldAddProjectItem = false; 
				ADXVSTO3Wizard.DoError(this, E);
				if (extGenerator != null)
					Globals.ReleaseComObject(extGenerator);
			}
		}

		/// <summary>
		/// Visual Basic counterpart of RenderTemplateCSharp, with the same COM template source,
		/// tokens, host values and error handling. Its module case tests the hosts in one else-if
		/// chain.
		/// </summary>
		private void RenderTemplateVB(int template, ref Dictionary<string, string> replacementsDictionary) {
			object extGenerator = null;
			try {
				extGenerator = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTOUtils.TemplateGenerator");
				string namespaceName = currentProject.Name;
				for (int i = 1; i <= currentProject.Properties.Count; i++) {
					if (Globals.CompareADXStrings(currentProject.Properties.Item(i).Name, "DefaultNamespace")) {
						namespaceName = (string)currentProject.Properties.Item(i).Value;
						break;
					}
				}
				string className = Path.GetFileNameWithoutExtension(replacementsDictionary["$rootname$"]);
				string customCode = string.Empty;
				customCode += "\r\nPartial Public Class ThisAddIn\r\n";
				customCode += "\r\n";
				customCode += "\tProtected Overrides Function RequestService(ByVal serviceGuid As Guid) As Object\r\n";
				customCode += "\t\tIf serviceGuid = GetType(Office.IRibbonExtensibility).GUID Then\r\n";
				customCode += "\t\t\tDim useMSORibbon As Boolean = False\r\n";
				customCode += "\t\t\tDim types As Type() = Me.GetType().Assembly.GetTypes()\r\n";
				customCode += "\t\t\r\n";
				customCode += "\t\t\tFor i As Integer = 0 To types.Length - 1\r\n";
				customCode += "\t\t\t\tIf (types(i).IsClass AndAlso types(i).BaseType.FullName.Equals(\"Microsoft.Office.Tools.Ribbon.OfficeRibbon\")) Then\r\n";
				customCode += "\t\t\t\t\tuseMSORibbon = True\r\n";
				customCode += "\t\t\t\t\tExit For\r\n";
				customCode += "\t\t\t\tEnd If\r\n";
				customCode += "\t\t\tNext\r\n";
				customCode += "\t\t\r\n";
				customCode += "\t\t\tIf (Not useMSORibbon) Then\r\n";
				// The module type is found by name at run time as project name plus class name;
				// e.g. project "MyAddin" and class "AddinModule1" give "MyAddin.AddinModule1".
				customCode += "\t\t\t\t" + className + ".Initialize(Me, System.Type.GetType(\"" + currentProject.Name + "." + className + "\"))\r\n";
				customCode += "\t\t\t\tReturn " + className + ".CurrentInstance\r\n";
				customCode += "\t\t\tEnd If\r\n";
				customCode += "\t\tEnd If\r\n";
				customCode += "\r\n";
				customCode += "\t\tReturn MyBase.RequestService(serviceGuid)\r\n";
				customCode += "\tEnd Function\r\n";
				customCode += "\r\n";
				customCode += "End Class\r\n";
				string templateContent = Convert.ToString(extGenerator.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, extGenerator, new object[] { template }));
				string[] parts = templateContent.Split('\'');
				if (parts.Length > 0) {
						string appType = string.Empty;
						string hostName = string.Empty;
						string canonicalName = string.Empty;
						string productGuid = string.Empty;
					switch (template) {
						case (int)ADXProjectTemplates.VBModule: {
							replacementsDictionary.Add("$class$", className);
							if (this.GetExtension(currentProject.FullName, ref appType, ref hostName, ref canonicalName, ref productGuid)) {
								#region Outlook
								// One else-if chain, so the first matching host value wins and
								// later ones are not tested.
								if (Globals.CompareADXStrings(appType, "outlook")) {
									if (Globals.IndexOfADXString(canonicalName, "application") != -1) {
										replacementsDictionary.Add("$ribbon_support$", string.Empty);
										replacementsDictionary.Add("$base_class$", "OBDELIXOutlookModule");
									}
									else {
										if (!this.IsRibbonSupported(productGuid)) {
											customCode = customCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
										}
										replacementsDictionary.Add("$ribbon_support$", customCode);
										replacementsDictionary.Add("$base_class$", "OBDELIXOutlookAddin");
									}
									replacementsDictionary.Add("$pia$", "Outlook = Microsoft.Office.Interop.Outlook");
									replacementsDictionary.Add("$app_class$", "Outlook._Application");
									replacementsDictionary.Add("$app_property$", "OutlookApp");
								}
								#endregion
								#region Excel
								else if (Globals.CompareADXStrings(appType, "excel")) {
									if (!this.IsRibbonSupported(productGuid)) {
										customCode = customCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
									}
									replacementsDictionary.Add("$ribbon_support$", customCode);
									replacementsDictionary.Add("$base_class$", "OBDELIXExcelAddin");
									replacementsDictionary.Add("$pia$", "Excel = Microsoft.Office.Interop.Excel");
									replacementsDictionary.Add("$app_class$", "Excel._Application");
									replacementsDictionary.Add("$app_property$", "ExcelApp");
								}
								#endregion
								#region Word
								else if (Globals.CompareADXStrings(appType, "word")) {
									if (!this.IsRibbonSupported(productGuid)) {
										customCode = customCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
									}
									replacementsDictionary.Add("$ribbon_support$", customCode);
									replacementsDictionary.Add("$base_class$", "OBDELIXWordAddin");
									replacementsDictionary.Add("$pia$", "Word = Microsoft.Office.Interop.Word");
									replacementsDictionary.Add("$app_class$", "Word._Application");
									replacementsDictionary.Add("$app_property$", "WordApp");
								}
								else if (Globals.CompareADXStrings(appType, "DOC")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								else if (Globals.CompareADXStrings(appType, "DOT")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								#endregion
								#region Excel
								else if (Globals.CompareADXStrings(appType, "XLS")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								else if (Globals.CompareADXStrings(appType, "XLT")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								#endregion
								#region PowerPoint 2007
								else if (Globals.CompareADXStrings(appType, "PowerPoint")) {
									if (!this.IsRibbonSupported(productGuid)) {
										customCode = customCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
									}
									replacementsDictionary.Add("$ribbon_support$", customCode);
									replacementsDictionary.Add("$base_class$", "OBDELIXPowerPointAddin");
									replacementsDictionary.Add("$pia$", "PowerPoint = Microsoft.Office.Interop.PowerPoint");
									replacementsDictionary.Add("$app_class$", "PowerPoint._Application");
									replacementsDictionary.Add("$app_property$", "PowerPointApp");
								}
								#endregion
								#region Visio 2007
								else if (Globals.CompareADXStrings(appType, "Visio")) {
									replacementsDictionary.Add("$ribbon_support$", string.Empty);
									replacementsDictionary.Add("$base_class$", "OBDELIXVisioAddin");
									replacementsDictionary.Add("$pia$", "Visio = Microsoft.Office.Interop.Visio");
									replacementsDictionary.Add("$app_class$", "Visio.Application");
									replacementsDictionary.Add("$app_property$", "VisioApp");
								} 
								#endregion
								#region InfoPath 2007
								else if (Globals.CompareADXStrings(appType, "InfoPath")) {
									replacementsDictionary.Add("$ribbon_support$", string.Empty);
									replacementsDictionary.Add("$base_class$", "OBDELIXInfoPathAddin");
									replacementsDictionary.Add("$pia$", "InfoPath = Microsoft.Office.Interop.InfoPath");
									replacementsDictionary.Add("$app_class$", "InfoPath._Application3");
									replacementsDictionary.Add("$app_property$", "InfoPathApp");
								}
								#endregion
								this.AddConnectionCode(ADXProjectLang.VB, hostName, className, canonicalName);
							}
							else {
								throw new ADXUnknownAppTypeException("Unknown application type.");
							}
							break;
						}
						case (int)ADXProjectTemplates.VBOptionsPage:
						case (int)ADXProjectTemplates.VBOutlookItemsEvents:
						case (int)ADXProjectTemplates.VBOutlookFoldersEvents:
						case (int)ADXProjectTemplates.VBOutlookItemEvents:
						case (int)ADXProjectTemplates.VBClickOnceModule: {
							replacementsDictionary["$rootnamespace$"] = namespaceName;
							replacementsDictionary.Add("$class$", className);
							if (this.GetExtension(currentProject.FullName, ref appType, ref hostName, ref canonicalName, ref productGuid)) {
								if (Globals.CompareADXStrings(appType, "outlook") && template == (int)ADXProjectTemplates.VBOptionsPage) {
									for (int i = 1; i <= currentProject.Properties.Count; i++) {
										if (Globals.CompareADXStrings(currentProject.Properties.Item(i).Name, "ComVisible")) {
											currentProject.Properties.Item(i).Value = true;
											break;
										}
									}
								}							
							}
							else {
								#region Word
								if (Globals.CompareADXStrings(appType, "DOC")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								else if (Globals.CompareADXStrings(appType, "DOT")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								#endregion
								#region Excel
								else if (Globals.CompareADXStrings(appType, "XLS")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								else if (Globals.CompareADXStrings(appType, "XLT")) {
									throw new ADXUnknownAppTypeException("Unsupported project type.");
								}
								#endregion
								else {
									throw new ADXUnknownAppTypeException("Unknown application type.");
								}
							}
							break;
						}
					}
				}
				Globals.ReleaseComObject(extGenerator);
			}
			catch (ADXUnknownAppTypeException E_) {
				shouldAddProjectItem = false;
				MessageBox.Show(E_.Message, E_.Source, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				if (extGenerator != null)
					Globals.ReleaseComObject(extGenerator);
			}
			catch (Exception E) {
				shouldAddProjectItem = false; 
				ADXVSTO3Wizard.DoError(this, E);
				if (extGenerator != null)
					Globals.ReleaseComObject(extGenerator);
			}
		}

		/// <summary>
		/// True only when the product code is non-empty and, as Globals.IndexOfADXString reports,
		/// "12" is found at index 3 and "000000FF1CE" at index 26. In a braced GUID string, index 3
		/// is the third digit of the first group and index 26 the second character of the last
		/// group, so the check relies on that braced format.
		/// </summary>
		private bool IsRibbonSupported(string productGuid) {
			if (productGuid != null && productGuid != string.Empty && Globals.IndexOfADXString(productGuid, "12") == 3 && Globals.IndexOfADXString(productGuid, "000000FF1CE") == 26)
				return true;
			return false;
		}
		/// <summary>
		/// Reads the project file as XML to pull host data from its ProjectExtensions section:
		/// ApplicationType, the Host Name, the CanonicalName of the next HostItem and the Code of
		/// the first Product under VSTO_CompatibleProducts. Each lookup uses ReadToFollowing, which
		/// moves forward in document order rather than only through children, and an absent element
		/// leaves its ref argument unchanged. Returns true as soon as a Host element is reached and
		/// false at end of file; XML errors propagate to the caller.
		/// </summary>
		private bool GetExtension(string fileName, ref string appType, ref string hostName, ref string canonicalName, ref string productGuid) {
			XmlTextReader reader = null;
			try {
				reader = new XmlTextReader(fileName); 
				// No resolver, so external resources referenced by the file are not fetched.
				reader.XmlResolver = null;
				// Steps past the root element so the loop starts inside it.
				reader.MoveToContent(); reader.Read();
				while(!reader.EOF) {
					// The reader advances before each test; MoveToContent skips whitespace and
					// comments to the next content node.
					reader.Read(); reader.MoveToContent();
					if (reader.NodeType == XmlNodeType.Element && Globals.CompareADXStrings(reader.Name, "ProjectExtensions")) {
						if (reader.ReadToFollowing("ProjectProperties")) {
							appType = reader.GetAttribute("ApplicationType");
							#region Host
							if (reader.ReadToFollowing("Host")) {
								hostName = reader.GetAttribute("Name");
								if (reader.ReadToFollowing("HostItem")) {
									canonicalName = reader.GetAttribute("CanonicalName");
								}
								if (reader.ReadToFollowing("VSTO_CompatibleProducts") && reader.ReadToDescendant("Product"))
									productGuid = reader.GetAttribute("Code");
								return true;
							}
							#endregion
						}
					}
				}
			}
			finally {
				// The reader is closed on both return paths and when parsing throws.
				if (reader != null)
					reader.Close();
			}
			return false;
		}

		/// <summary>
		/// Finds the host class file for the project's host, then inserts module Initialize and
		/// Finalize calls at the start of that class's Startup and Shutdown method bodies. The host
		/// name picks the class and file. For Outlook, a canonicalName containing "Application"
		/// selects ThisApplication and anything else selects ThisAddIn. The two document hosts use
		/// ThisWorkbook or ThisDocument, and the other add-in hosts use ThisAddIn.
		/// </summary>
		private void AddConnectionCode(ADXProjectLang lang, string host, string moduleName, string canonicalName) {
			string itemName = string.Empty;
			string className = string.Empty;
			#region Item
			if (Globals.CompareADXStrings(host, "Outlook")) {
				switch (lang) {
					case ADXProjectLang.CSharp: {
						if (Globals.IndexOfADXString(canonicalName, "Application") != -1) {
							className = "ThisApplication";
							itemName = "ThisApplication.cs";
						}
						else {
							className = "ThisAddIn";
							itemName = "ThisAddIn.cs";
						}
						break;
					}
					case ADXProjectLang.VB: { 
						if (Globals.IndexOfADXString(canonicalName, "Application") != -1) {
							className = "ThisApplication";
							itemName = "ThisApplication.vb";
						}
						else {
							className = "ThisAddIn";
							itemName = "ThisAddIn.vb";
						}
						break;
					}
				}
			}
			else if (Globals.CompareADXStrings(host, "Excel Document")) {
				className = "ThisWorkbook";
				switch (lang) {
					case ADXProjectLang.CSharp: {
						itemName = "ThisWorkbook.cs";
						break;
					}
					case ADXProjectLang.VB: { 
						itemName = "ThisWorkbook.vb";
						break;
					}
				}
			}
			else if (Globals.CompareADXStrings(host, "Word Document")) {
				className = "ThisDocument";
				switch (lang) {
					case ADXProjectLang.CSharp: {
						itemName = "ThisDocument.cs";
						break;
					}
					case ADXProjectLang.VB: { 
						itemName = "ThisDocument.vb";
						break;
					}
				}
			}
			else if (Globals.CompareADXStrings(host, "PowerPoint") || Globals.CompareADXStrings(host, "Visio") || Globals.CompareADXStrings(host, "Excel") || Globals.CompareADXStrings(host, "Word") || Globals.CompareADXStrings(host, "InfoPath")) {
				className = "ThisAddIn";
				switch (lang) {
					case ADXProjectLang.CSharp: {
						itemName = "ThisAddIn.cs";
						break;
					}
					case ADXProjectLang.VB: { 
						itemName = "ThisAddIn.vb";
						break;
					}
				}
			}
			#endregion
			// Searches the top-level items and one folder level below them; setting j past the
			// count ends the outer loop once a nested match is found.
			ProjectItem item = null;
			for (int j = 1; j <= currentProject.ProjectItems.Count; j++) {
				ProjectItem i = currentProject.ProjectItems.Item(j);
				if (Globals.CompareADXStrings(i.Name, itemName)) {
					item = i;
					break;
				}
				if (i.ProjectItems.Count > 0) {
					for (int z = 1; z <= i.ProjectItems.Count; z++) {
						if (Globals.CompareADXStrings(i.ProjectItems.Item(z).Name, itemName)) {
							item = i.ProjectItems.Item(z);
							j = currentProject.ProjectItems.Count + 1;
							break;
						}
					} 
				}
			}
			if (item == null)
				throw new Exception("The '" + itemName + "' item doesn't exist in the project.");
			// The class is looked up by name through the file's code model, descending into
			// namespaces.
			CodeClass _class = this.GetApplicationClass(item.FileCodeModel.CodeElements, className) as CodeClass;
			if (_class == null)
				throw new Exception("The '" + className + "' class doesn't exist in the '" + itemName + "' item.");
			TextPoint thisAddInStartup = null;
			EditPoint edit = null;
			CodeElement ce = null;
			CodeFunction function = null;
			// Each Startup or Shutdown method found gets its lines inserted at the start of its
			// body. For module "AddinModule1" in ThisAddIn, ThisAddIn_Startup gains
			// "AddinModule1.Initialize(this, typeof(AddinModule1));" inside a region. Members with
			// other names are left alone.
			for(int i = 1; i <= _class.Members.Count; i++) {
				ce = _class.Members.Item(i);
				if (ce.Kind == vsCMElement.vsCMElementFunction) {
					#region Initialize
					if (Globals.CompareADXStrings(ce.Name, className + "_Startup")) {
						function = ce as CodeFunction;
						thisAddInStartup = function.GetStartPoint(vsCMPart.vsCMPartBody);
						edit = thisAddInStartup.CreateEditPoint();
						switch (lang) {
							case ADXProjectLang.CSharp: {
								edit.Insert("#region ObroVik for VSTO generated code;\r\n");
								edit.Insert(moduleName + ".Initialize(this, typeof(" + moduleName + "));\r\n");
								edit.Insert("#endregion;\r\n");
								break;
							}
							case ADXProjectLang.VB: {
								edit.Insert("'ObroVik for VSTO generated code\r\n");
								// VB resolves the module type by project name plus module name,
								// the same form the generated RequestService override uses.
								edit.Insert(moduleName + ".Initialize(Me, System.Type.GetType(\"" + currentProject.Name + "." + moduleName + "\"))\r\n");
								break;
							}
						}
						// The edit point has moved past the inserted text, so formatting from the
						// body start up to it re-indents just the new lines.
						edit.SmartFormat(thisAddInStartup);
					}
					#endregion
					#region Finalize
					else if (Globals.CompareADXStrings(ce.Name, className + "_Shutdown")) {
						function = ce as CodeFunction;
						thisAddInStartup = function.GetStartPoint(vsCMPart.vsCMPartBody);
						edit = thisAddInStartup.CreateEditPoint();
						switch (lang) {
							case ADXProjectLang.CSharp: {
								edit.Insert("#region ObroVik for VSTO generated code;\r\n");
								edit.Insert(moduleName + ".Finalize(this);\r\n");
								edit.Insert("#endregion;\r\n");
								break;
							}
							case ADXProjectLang.VB: {
								edit.Insert("'ObroVik for VSTO generated code\r\n");
								edit.Insert(moduleName + ".Finalize(Me)\r\n");
								break;
							}
						}
						edit.SmartFormat(thisAddInStartup);
					} 
					#endregion
				}
			}
		}
		/// <summary>
		/// Depth-first search for a class by name through a code-element collection, descending
		/// into namespaces but not into classes; it returns the first match, or null if there is
		/// none. The while condition stops the scan once a nested call returns a match.
		/// </summary>
		private CodeElement GetApplicationClass(CodeElements collection, string className) {
			int i = 0;
			CodeElement ce;
			CodeElement retValue = null;
			while (i < collection.Count && retValue == null) {
				i++;
				ce = collection.Item(i);
				if (ce.Kind == vsCMElement.vsCMElementClass && Globals.CompareADXStrings(ce.Name, className)) {
					retValue = ce;
				}
				else if (ce.Kind == vsCMElement.vsCMElementNamespace) {
					retValue = GetApplicationClass((ce as CodeNamespace).Members, className);
				}
			}
			return retValue;
		}
	}
	#endregion
}
