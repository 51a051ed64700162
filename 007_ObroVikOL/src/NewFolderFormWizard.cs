/*
 * Implements a Visual Studio item wizard that is exposed to COM. When called with a project-item
 * context, it finds the target project and checks for a required base reference. It then adds the
 * per-application assembly reference if needed, renders a source file from a template supplied by
 * a COM generator, adds that file to the project and opens it in the designer. Execute stores the
 * project name, item collection, target directory, item name, project kind and sub-namespace in
 * fields, and ProcessString, EvaluateFragment and RenderTemplate read them later, so Execute must
 * set them before any template is expanded. Template text carries "[% name %]" directives, which
 * ProcessString replaces with the values EvaluateFragment computes.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using EnvDTE;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Xml.Schema;
using System.IO;
using System.DirectoryServices;
using System.Globalization;
using System.Security.Principal;
using Microsoft.Win32;

namespace ObroVik.OL
{
	/// <summary>
	/// The fixed Guid is the CLSID under which ComHelper adds or removes its "Control" subkey, and
	/// the ProgId is the name the host uses to create this wizard, so changing either changes how
	/// it is found.
	/// </summary>
	[Guid("ADE6F0D5-2005-406d-B0BF-F9879F000002"), ComVisible(true), ProgId("ADXOLVSTO2005.NewFolderFormWizard")]
	public sealed class NewFolderFormWizard: IDTWizard, System.Windows.Forms.IWin32Window
	{
		#region ComHelper

		/// <summary>
		/// Every kind constant is upper-case with braces, because each comparison upper-cases the
		/// project's Kind before matching; a lower-case constant would never match a switch case.
		/// </summary>
		internal class NativeMethods {
			// msdn.microsoft.com/library/en-us/dv_vsentsdk/html/vsoriEntVS7ProjectGUID.asp?
			public const string CSharpProjectKind		= "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
			public const string VBProjectKind			= "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
			public const string VCProjectKind			= "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
			public const string JSharpProjectKind		= "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
			public const string ChromeProjectKind		= "{656346D9-4656-40DA-A068-22D5425D4639}";
		}

		internal class ComHelper {
			/// <summary>
			/// Called at COM registration. Guid.ToString() yields the bare hyphenated form, so the
			/// braces are added here, giving for example
			/// "CLSID\{ade6f0d5-2005-406d-b0bf-f9879f000002}" for this class. If the CLSID key does
			/// not exist, nothing is written, and any registry exception is swallowed after the
			/// open keys are closed.
			/// </summary>
			public static void ControlRegister(Type t) {
				RegistryKey key = null; 
				RegistryKey subkey = null; 
				try {
					key = Registry.ClassesRoot.OpenSubKey("CLSID\\{" + t.GUID.ToString()+ "}", true); // writable
					if (key != null) {
						// CreateSubKey opens the subkey when it already exists, so registering
						// twice still leaves a single empty "Control" subkey.
						subkey = key.CreateSubKey("Control");
						if(subkey != null) subkey.Close(); 
						if(key != null) key.Close();
					}
				}
				catch {
					if(key != null) key.Close();
					if(subkey != null) subkey.Close();
				}
			}

			/// <summary>
			/// Passing false to DeleteSubKey means an absent "Control" subkey is not an error; a
			/// missing CLSID key is skipped, and other registry exceptions are swallowed.
			/// </summary>
			public static void ControlUnregister(Type t) {
				RegistryKey key = null; 
				try {
					key = Registry.ClassesRoot.OpenSubKey("CLSID\\{" + t.GUID.ToString()+ "}", true); // writable
					if (key != null) {
						key.DeleteSubKey("Control", false);
						key.Close();
					}
				}
				catch {
					if(key != null) key.Close();		
				}
			}
		}
		#endregion 

		#region Error handling

		/// <summary>
		/// Writes the message to the trace and shows the exception dialog with OK and Cancel. OK
		/// returns normally, so the caller goes on with its own fallback; Cancel rethrows the
		/// exception to the caller. ProcessString uses this overload, and the other overload below
		/// omits the trace line.
		/// </summary>
		private void DoError(System.Exception e, object sender, string whereHappened)
		{
			string _sToTrace = "Error occured in " + whereHappened + " . See 'Details' section to get more detailed information about the error.";
			System.Diagnostics.Trace.WriteLine(e.Message, _sToTrace);

			if (OBDELIXExceptionManager.ShowDialog(String.Format("{0} error: ", sender.GetType().FullName), _sToTrace, e, MessageBoxButtons.OKCancel, MessageBoxIcon.Error, 
				OBDELIXExceptionManager.UserErrorDefaultButton.Button3) == DialogResult.Cancel) throw e;
		}

		#endregion

		/// <summary>
		/// Lets this wizard act as a Windows Forms owner window by returning the IDE main window
		/// handle; application is assigned only in Execute, so this is meaningful only after
		/// Execute has started.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return application.MainWindow.HWnd;
			}
		}

		/// <summary>
		/// Depth-first search by name, compared case-insensitively with CompareOBDELIXStrings. A
		/// direct match returns the project itself; otherwise the method returns the result of
		/// searching the first child item whose Object is a Project, and it returns null when no
		/// such child exists.
		/// </summary>
		public Project GetProject (EnvDTE.Project project, String projectName )
		{
			Project existingProject = null;

			if (project == null) return null;
			if (CompareOBDELIXStrings (project.Name, projectName))
				return project;

			if (project.ProjectItems != null)
			{
				// EnvDTE collections are 1-based, so the loop runs from 1 to Count inclusive.
				for (int i = 1; i <= project.ProjectItems.Count; i++)
				{
					existingProject = project.ProjectItems.Item (i).Object as Project;

                    if (existingProject != null)
						return GetProject (existingProject, projectName);
				}
			}
			return null;
		}

		#region Fields

		/// <summary>
		/// Host automation object cast from the Application argument in Execute; every DTE call and
		/// the Handle property go through it.
		/// </summary>
		private EnvDTE.DTE application;

		/// <summary>
		/// Project name from ContextParams[1]; GetProject matches it against solution projects and
		/// the "projectname" directive returns it.
		/// </summary>
		private String _sProjectname;
		/// <summary>
		/// Stays empty when no solution project matches the name; IsChrome is then false, and
		/// Execute's language switch falls to its default branch and throws with diagnostic text.
		/// </summary>
		private String _sProjectKind = string.Empty;
		/// <summary>
		/// Item collection passed by the host. It is the fallback target for the new file and the
		/// source of ContainingProject for references and the default namespace.
		/// </summary>
		private EnvDTE.ProjectItems _projitems;
		/// <summary>
		/// The single selected item, kept only when it is not a physical file; it is reset to null
		/// if inspecting the selection throws.
		/// </summary>
		private EnvDTE.ProjectItem _selectedProjItem;
		/// <summary>
		/// Destination directory; replaced by the selected folder's first file name when a physical
		/// folder is selected, and read by the "directory" and "fullfilename" directives.
		/// </summary>
		private string _sNewItemDir;
		private string _sNewItemName;
		private string _sLangInstallDir;
		/// <summary>
		/// Set only when the host supplies a seventh context parameter; otherwise it keeps false.
		/// </summary>
		private bool _bRunSilent = false;

		/// <summary>
		/// Filled by GetSubNameSpace in Execute before any template is rendered, because the
		/// "namespace" directive appends it to the default namespace.
		/// </summary>
		string	_currentSubNameSpace;

		/// <summary>
		/// Template settings come from CustomParams after directive expansion, so their values may
		/// themselves contain "[% %]" directives.
		/// </summary>
		private String _sTemplateFileControl = "";
		private String _sTemplateFileHTM = "";

		private String _sWizardName = "";
		
		/// <summary>
		/// Upper-cases the project kind and compares it ordinally with the Chrome constant; the
		/// result is passed to every SolutionManager call and changes how references are read and
		/// added.
		/// </summary>
		private bool IsChrome
		{
			get
			{
				return _sProjectKind.ToUpper().CompareTo(NativeMethods.ChromeProjectKind)==0 ;
			}
	}


		/// <summary>
		/// Default culture for CompareOBDELIXStrings: every name, kind GUID and wizard-name match
		/// in this class is case-insensitive and independent of the user's locale.
		/// </summary>
		private System.Globalization.CultureInfo wizardLocalization = System.Globalization.CultureInfo.InvariantCulture;
		#endregion
		
		#region IDTWizard interface
		
		/// <summary>
		/// Every step runs inside one try block, so any exception ends in
		/// OBDELIXExceptionManager.DoError and wizardResultFailure. That includes the explicit
		/// exceptions for a missing manager or an unsupported project kind. The first context
		/// element selects the path: one recognised id always fails, the item-context id does the
		/// work, and any other id fails.
		/// </summary>
		public void Execute(object Application, IntPtr hwndOwner, ref object[] ContextParams, ref object[] CustomParams, ref wizardResult retval)
		{
			try
			{
				this.application = (EnvDTE.DTE) Application;
				
				String sAppID = (String) ContextParams[0];
				
				// Case-insensitive match on the context id. This branch casts its six parameters,
				// which checks their types, and always reports failure.
				if (String.Compare(sAppID, "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
				{
					string _sExtensionPath = (string) ContextParams[1];
					string _sWizardInstallPath = (string) ContextParams[2];
					string _sLinkedLibraryPath = (string) ContextParams[3];
					bool _bLinkedLibraryExecute =  (bool) ContextParams[4];
					string _sLinkedLibraryProgID = (string) ContextParams[5];
					bool _bWizardRunsAfterProjectUpgrade =  (bool) ContextParams[6];
					retval = wizardResult.wizardResultFailure;
					return;
				}
				
				else if (String.Compare(sAppID, "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
				{
					
					// Item-context layout: [1] project name, [2] target ProjectItems, [3]
					// directory, [4] new file name, [5] language install directory, and an
					// optional [6] silent flag.
					_sProjectname = (string)ContextParams[1];
					_projitems = (EnvDTE.ProjectItems)ContextParams[2];

					_sNewItemDir = (string)ContextParams[3];
					_sNewItemName = (string)ContextParams[4];
					_sLangInstallDir = (string)ContextParams[5];
					// GetUpperBound(0) >= 6 means the array has at least seven elements; a
					// six-element array therefore leaves _bRunSilent false instead of throwing.
					if (ContextParams.GetUpperBound(0) >= 6)
						_bRunSilent  = (bool)ContextParams[6];
					
					try {
						if (application.SelectedItems != null) 
						{
							// Only a single selection is examined; with several selected items
							// there is no single target folder to choose.
							if (application.SelectedItems.Count == 1)
							{
								EnvDTE.SelectedItem _prItem = application.SelectedItems.Item(1);	

								if (_prItem.ProjectItem!=null)
								{
									_selectedProjItem = _prItem.ProjectItem;
									if (_selectedProjItem != null)
									{
										// A file cannot contain the new item, so the selection is
										// dropped and the item goes into the collection passed by
										// the host.
										if(CompareOBDELIXStrings(_selectedProjItem.Kind, ProjectItemKinds.PhysicalFile))
										{
											_selectedProjItem = null;
										}

										if(CompareOBDELIXStrings(_selectedProjItem.Kind, ProjectItemKinds.PhysicalFolder))
										{
										}

										if(CompareOBDELIXStrings(_selectedProjItem.Kind, ProjectItemKinds.Subproject))
										{
										}

										if(CompareOBDELIXStrings(_selectedProjItem.Kind, ProjectItemKinds.VirtualFolder))
										{
										}
									}
								}
							}
						}
					}
					catch(Exception e) {
						// Any failure while reading the selection falls back to "no selection"
						// instead of aborting the wizard.
						_selectedProjItem = null;
					}

						// Each entry must have the form Key=Value, split at the first '=' and
						// trimmed on both sides. For example, "WIZARD_NAME = ADXOLFOLDERFORM"
						// gives key "WIZARD_NAME" and value "ADXOLFOLDERFORM". Unknown keys are
						// ignored, and an entry without '=' throws, which aborts the wizard.
						foreach (String s in CustomParams)
						{
							int pos = s.IndexOf("=");
							if (pos < 0) throw new Exception("Bad parameter format. Expected [Key]=[Value]. Got\n\n" + s);
							String key = s.Substring(0, pos).Trim();
							String val = s.Substring(pos+1).Trim();
							
							switch(key)
							{
								case ("TEMPLATE_FILE_CONTROL"):
									_sTemplateFileControl = ProcessString(val);
									break;
								case ("TEMPLATE_FILE_HTM"):
									_sTemplateFileHTM = ProcessString(val);
									break;
								case ("WIZARD_NAME"):
									_sWizardName = ProcessString(val);
									break;
							}					
						}
					
					// Searches each top-level project in order; the first match fixes
					// _sProjectKind. If none matches, currentProject ends as null.
					EnvDTE.Project currentProject = null;
					for (int iProjectCount=1;
						iProjectCount <=((Solution)((EnvDTE._DTE)application).Solution).Projects.Count;
						iProjectCount++)
					{
						currentProject = GetProject(((Solution)((EnvDTE._DTE)application).Solution).Projects.Item(iProjectCount), _sProjectname);

						if (currentProject!=null)
						{
							_sProjectKind = currentProject.Kind;
							break;
						}
					}

					// Diagnostic text that is used only in the message of the
					// unsupported-project-type exception.
					System.Text.StringBuilder _sb = new System.Text.StringBuilder();

					_sb.Append(Environment.NewLine + "New ADXOLForm Wizard ...");

					// When the lookup failed, every solution project name is listed so the message
					// shows which names were compared.
					if (_sProjectKind == string.Empty)
					{
						_sb.Append(Environment.NewLine + "Current project: " + _sProjectname + ".");

						for (int iProjectCount=1; iProjectCount<= ((Solution)((EnvDTE._DTE)application).Solution).Projects.Count; iProjectCount++)
						{
							_sb.Append(Environment.NewLine + "Project[" + iProjectCount + "]: " + ((Solution)((EnvDTE._DTE)application).Solution).Projects.Item(iProjectCount).Name + ".");
						}
						_sb.Append(Environment.NewLine + "Current project kind: [not found]");
					}
					else 
					{
						_sb.Append(Environment.NewLine + "Current project kind: [" + _sProjectKind + "]");
					}
					
					// The language-specific project object behind the DTE project; SolutionManager
					// reads and adds references through it.
					object objVsProject = _projitems.ContainingProject.Object;
					object vsRefCollection = null;
					vsRefCollection = SolutionManager.GetReferences(objVsProject, IsChrome);

					// The raw first custom parameter, trimmed but not split, so each check below
					// compares the whole "WIZARD_NAME = X" text, case-insensitively, including the
					// spaces around '='. "WIZARD_NAME=ADXOLFOLDERFORM" written without spaces
					// matches none of them.
					String sWizardName = ((String)CustomParams[0]).Trim();

					// Precondition: the project must already reference the base assembly named
					// here; otherwise a trace line and a message box are shown and nothing is
					// added.
					if (!SolutionManager.ExistsReference(objVsProject, "ObroVik.VSTO", IsChrome))
					{
						retval = wizardResult.wizardResultFailure;

						System.Diagnostics.Trace.WriteLine("This item can be added to an ObroVik 2009 for VSTO project only." + System.Environment.NewLine + "(ObroVik.VSTO)");

						System.Windows.Forms.MessageBox.Show("This item can be added to an ObroVik 2009 for VSTO project only." + System.Environment.NewLine, "ObroVik 2009 for VSTO");
						return;
					}

					// At most one of the four blocks below can match. Each adds the matching
					// per-application assembly when FindReference returns null, and
					// isNewAssemblyRef records the addition so a setup hint can be shown at the
					// end.
					bool isNewAssemblyRef = false;
					object oRef = null;

					if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXOLFOLDERFORM"))
					{
						oRef = SolutionManager.FindReference(vsRefCollection, "ObroVik.OL.VSTO.2005", IsChrome);

						if (oRef == null)
						{
							isNewAssemblyRef = true;
							oRef = SolutionManager.AddReferenceToProject(objVsProject, "ObroVik.OL.VSTO.2005.dll", "ObroVik.OL.VSTO.2005", IsChrome);
						}
					}

					if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXXXLFORM"))
					{
						oRef = SolutionManager.FindReference(vsRefCollection, "ObroVik.XL.VSTO.2005", IsChrome);

						if (oRef == null)
						{
							isNewAssemblyRef = true;
							oRef = SolutionManager.AddReferenceToProject(objVsProject, "ObroVik.XL.VSTO.2005.dll", "ObroVik.XL.VSTO.2005", IsChrome);
						}
					}

					if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXXWDFORM"))
					{
						oRef = SolutionManager.FindReference(vsRefCollection, "ObroVik.WD.VSTO.2005", IsChrome);

						if (oRef == null)
						{
							isNewAssemblyRef = true;
							oRef = SolutionManager.AddReferenceToProject(objVsProject, "ObroVik.WD.VSTO.2005.dll", "ObroVik.WD.VSTO.2005", IsChrome);
						}
					}

					if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXXPPFORM"))
					{
						oRef = SolutionManager.FindReference(vsRefCollection, "ObroVik.PP.VSTO.2005", IsChrome);

						if (oRef == null)
						{
							isNewAssemblyRef = true;
							oRef = SolutionManager.AddReferenceToProject(objVsProject, "ObroVik.PP.VSTO.2005.dll", "ObroVik.PP.VSTO.2005", IsChrome);
						}
					}

					string strRefKeyName = string.Empty;

					if (oRef != null)
						strRefKeyName = SolutionManager.ReferenceName(oRef, IsChrome);

					// A null reference here means either that adding it failed or that the wizard
					// name matched none of the four. Known names throw an explanatory exception.
					// An unknown name only sets failure and continues, and the AddItemTo methods
					// then return failure again.
					if (oRef == null)
					{
						retval = wizardResult.wizardResultFailure;

						if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXXXLFORM"))
						{
							throw new System.Exception("To add new Excel forms you should add an Excel Forms Manager to the add-in module");
						}

						if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXOLFOLDERFORM"))
						{
							throw new System.Exception("To add new Outlook forms you should add an Outlook Forms Manager to the add-in module");
						}

						if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXXWDFORM"))
						{
							throw new System.Exception("To add new Word forms you should add an Word Forms Manager to the add-in module");
						}

						if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXXPPFORM"))
						{
							throw new System.Exception("To add new PowerPoint task panes you should add an PowerPoint Task Panes Manager to the add-in module");
						}
					}

					// The IDE's own UI is suppressed while the file is generated and added; the
					// finally block restores the saved value even when generation throws.
					bool bSaveSuppressUI = application.SuppressUI;

					application.SuppressUI = true;
					try
					{
						// Target collection: the children of the selected item when there are any,
						// otherwise the collection the host passed.
						EnvDTE.ProjectItems _projItemHolder = null;

						if (_selectedProjItem != null)
							_projItemHolder = _selectedProjItem.ProjectItems;

						if (_projItemHolder == null)
							_projItemHolder = _projitems;

						// Must run before rendering, because the "namespace" directive reads
						// _currentSubNameSpace.
						_currentSubNameSpace = GetSubNameSpace(_projItemHolder);

						// For a selected physical folder, the first file name is the folder path,
						// and it becomes the directory in which RenderTemplate writes the file.
						if(_selectedProjItem != null && ProjectItemIsFolder(_selectedProjItem))
						{
							_sNewItemDir = GetProjectItemFirstFileName(_selectedProjItem);
						}

						// Only the C#, VB and Chrome kinds are dispatched. Any other kind,
						// including the empty kind left by a failed project lookup, throws with
						// the collected diagnostic text.
						switch(_sProjectKind.ToUpper())
						{
							case NativeMethods.CSharpProjectKind:
								retval = AddItemToCSharpProject(_sProjectname, _projItemHolder, _sNewItemDir, _sNewItemName, CustomParams);
								break;
							case NativeMethods.VBProjectKind:
								retval = AddItemToVBProject(_sProjectname, _projItemHolder, _sNewItemDir, _sNewItemName, CustomParams);
								break;
							case NativeMethods.ChromeProjectKind:
								retval = AddItemToChromeProject(_sProjectname, _projItemHolder, _sNewItemDir, _sNewItemName, CustomParams);
								break;

							default:
								throw new System.Exception("Unsupported project type " + _sProjectKind.ToUpper() + "." + Environment.NewLine + "C# " + NativeMethods.CSharpProjectKind + Environment.NewLine + "VB " + NativeMethods.VBProjectKind + Environment.NewLine + "Chrome " + NativeMethods.ChromeProjectKind + Environment.NewLine + _sb.ToString());
						}
						// Runs after the item has been added. OpenDesigner reports its own errors,
						// so a failure there does not change retval.
						OpenDesigner(currentProject, _sNewItemName);
					}
					finally
					{
						application.SuppressUI = bSaveSuppressUI;
					}

					// The setup hint appears only when this run added the per-application
					// reference.
					if (isNewAssemblyRef == true)
					{
						if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXXXLFORM"))
						{
							System.Windows.Forms.MessageBox.Show("For the task pane to work, you have to add the Excel Task Manager to the add-in module and set it up as described in the product documentation.", "ObroVik 2009 for VSTO");
						}

						if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXOLFOLDERFORM"))
						{
							System.Windows.Forms.MessageBox.Show("For the form to work, you have to add the Outlook Forms Manager to the add-in module and set it up as described in the product documentation.", "ObroVik 2009 for VSTO");
						}

						if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXXWDFORM"))
						{
							System.Windows.Forms.MessageBox.Show("For the task pane to work, you have to add the Word Task Manager to the add-in module and set it up as described in the product documentation.", "ObroVik 2009 for VSTO");
						}

						if (CompareOBDELIXStrings(sWizardName, "WIZARD_NAME = ADXXPPFORM"))
						{
							System.Windows.Forms.MessageBox.Show("For the task pane to work, you have to add the PowerPoint Task Manager to the add-in module and set it up as described in the product documentation.", "ObroVik 2009 for VSTO");
						}
					}
				}
				else
				{
					retval = wizardResult.wizardResultFailure;
				}
			}
			catch (Exception e)
			{
				// Single exit point for every failure in the item path, so the host always gets a
				// result value.
				OBDELIXExceptionManager.DoError(e, this, "NewFolderFormWizard.Execute");

				retval = wizardResult.wizardResultFailure;
			}
		}

		/// <summary>
		/// Receives the project found by GetProject, which is null when no project matched; the
		/// exception that follows is reported through the exception manager and does not stop the
		/// wizard.
		/// </summary>
		private void OpenDesigner (EnvDTE.Project currentProject, 
			string _sNewItemName)
		{
			try
			{
				Object internalProjItem = null;
				EnvDTE.Project internalProj = null;
				EnvDTE.ProjectItems internalProjItems = null;
				Window w = null;
				// The designer is opened only for an item found either inside a nested project or
				// at the top level of the project; the match is on the file name without extension.
				for (int i=1; i<=currentProject.ProjectItems.Count; i++)
				{
					internalProjItem = currentProject.ProjectItems.Item(i);
					internalProj = internalProjItem as EnvDTE.Project;
					if (internalProj != null)
					{
						internalProjItems = internalProj.ProjectItems;
						if ((internalProjItems != null) && (internalProjItems.Count > 0))
						{
							for (int j=1; j<=internalProjItems.Count; j++)
							{
								// Here the item name is compared with the new file name without
								// its extension; for new item "Form1.cs", an item named "Form1"
								// matches.
								if (CompareOBDELIXStrings(internalProjItems.Item(j).Name, Path.GetFileNameWithoutExtension(_sNewItemName)))
								{
									EnvDTE.ProjectItem projItem = internalProjItems.Item(j);
									w = projItem.Open (EnvDTE.Constants.vsViewKindDesigner);
									w.Activate();
									break;
								}
							}
						}	
					}
					else
					{
						// Both sides lose their extension, so "Form1.cs" in the project matches a
						// new item named "Form1.cs".
						if (CompareOBDELIXStrings(Path.GetFileNameWithoutExtension(currentProject.ProjectItems.Item(i).Name), Path.GetFileNameWithoutExtension(_sNewItemName)))
						{
							EnvDTE.ProjectItem projItem = currentProject.ProjectItems.Item(i);
							w = projItem.Open (EnvDTE.Constants.vsViewKindDesigner);
							w.Activate();
							break;
						}
					}
				}
			}
			catch (System.Exception e)
			{
				OBDELIXExceptionManager.DoError(e, this, "OpenDesigner");
			}
		}


		/// <summary>
		/// Maps each wizard name to a C# template id (5102, 6102, 7102, 8102) and uses the
		/// single-quote character as the line separator of the generator's output. An unrecognized
		/// name returns failure without rendering.
		/// </summary>
		private wizardResult AddItemToCSharpProject (string projectName, ProjectItems projectItems, string newItemDir, string newItemName, object[] customParams)
		{
			string wizardName = ((String)customParams[0]).Trim();

			if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXOLFOLDERFORM")) { 
				return AddProjectItem (RenderTemplate (5102, newItemName, newItemDir, projectName, projectItems, '\''), projectItems);
			
			}
			else if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXXXLFORM")) { 
				return AddProjectItem (RenderTemplate (6102, newItemName, newItemDir, projectName, projectItems, '\''), projectItems);
			
			}
			else if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXXWDFORM")) { 
				return AddProjectItem (RenderTemplate (7102, newItemName, newItemDir, projectName, projectItems, '\''), projectItems);
			
			}
			else if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXXPPFORM")) { 
				return AddProjectItem (RenderTemplate (8102, newItemName, newItemDir, projectName, projectItems, '\''), projectItems);
			
			}

			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Same mapping for Chrome projects, with template ids 5802 to 8802 and '@' as the line
		/// separator.
		/// </summary>
		private wizardResult AddItemToChromeProject (string projectName, ProjectItems projectItems, string newItemDir, string newItemName, object[] customParams)
		{
			string wizardName = ((String)customParams[0]).Trim();

			if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXOLFOLDERFORM")) { 
				return AddProjectItem (RenderTemplate (5802, newItemName, newItemDir, projectName, projectItems, '@'), projectItems);
			
			}
			else if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXXXLFORM")) { 
				return AddProjectItem (RenderTemplate (6802, newItemName, newItemDir, projectName, projectItems, '@'), projectItems);
			
			}
			else if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXXWDFORM")) { 
				return AddProjectItem (RenderTemplate (7802, newItemName, newItemDir, projectName, projectItems, '@'), projectItems);
			
			}
			else if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXXPPFORM")) { 
				return AddProjectItem (RenderTemplate (8802, newItemName, newItemDir, projectName, projectItems, '@'), projectItems);
			
			}

			return wizardResult.wizardResultFailure;
		}


		/// <summary>
		/// Same mapping for VB projects, with template ids 5202 to 8202 and ';' as the line
		/// separator.
		/// </summary>
		private wizardResult AddItemToVBProject (string projectName, ProjectItems projectItems, string newItemDir, string newItemName, object[] customParams)
		{
			string wizardName = ((String)customParams[0]).Trim();

			if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXOLFOLDERFORM")) { 
				return AddProjectItem (RenderTemplate (5202, newItemName, newItemDir, projectName, projectItems, ';'), projectItems);
			
			}
			else if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXXXLFORM")) { 
				return AddProjectItem (RenderTemplate (6202, newItemName, newItemDir, projectName, projectItems, ';'), projectItems);
			
			}
			else if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXXWDFORM")) { 
				return AddProjectItem (RenderTemplate (7202, newItemName, newItemDir, projectName, projectItems, ';'), projectItems);
			
			}
			else if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXXPPFORM")) { 
				return AddProjectItem (RenderTemplate (8202, newItemName, newItemDir, projectName, projectItems, ';'), projectItems);
			
			}

			return wizardResult.wizardResultFailure;

		}

		/// <summary>
		/// Supports only the folder-form wizard name, with template 5301 and the single-quote
		/// separator; any other name returns failure.
		/// </summary>
		private wizardResult AddItemToJSharpProject (string projectName, ProjectItems projectItems, string newItemDir, string newItemName, object[] customParams)
		{
			string wizardName = ((String)customParams[0]).Trim();

			if (CompareOBDELIXStrings(wizardName, "WIZARD_NAME = ADXOLFOLDERFORM")) { 
				return AddProjectItem (RenderTemplate (5301, newItemName, newItemDir, projectName, projectItems, '\''), projectItems);
			
			}
			
			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Returns an empty string for a null item or one with no files. Any other exception is
		/// rethrown with the method name added to its message, and the original exception type is
		/// not kept.
		/// </summary>
		private string GetProjectItemFirstFileName(ProjectItem projectItem)
		{
			if (projectItem == null)
				return string.Empty;

			try 
			{
				if (projectItem.FileCount > 0)
				{
					return projectItem.get_FileNames(0);
				}
				else
				{
					return string.Empty;
				}
			}
			catch (Exception e)
			{
				throw new Exception("GetProjectItemFirstFileName: " + e.Message);
			} 
		}

		/// <summary>
		/// AddFromFileCopy copies the rendered file into the project. If the project copy's path
		/// differs from the rendered path, compared case-insensitively, the rendered file is
		/// deleted; if the paths are the same, the file was rendered in place and is kept. Errors
		/// show the dialog and return failure, unless the user's Cancel rethrows them.
		/// </summary>
		private wizardResult AddProjectItem (string fileName, EnvDTE.ProjectItems projectItems)
		{
			try
			{
				ProjectItem item = null;
				item = projectItems.AddFromFileCopy (fileName);
				string strFileName = GetProjectItemFirstFileName(item);
				// Example: rendered "C:\Proj\Form1.cs" and a project copy at the same path leave
				// bNeedDeleteFile false, so the only copy survives.
				bool bNeedDeleteFile = !CompareOBDELIXStrings(fileName, strFileName);
		
				if (bNeedDeleteFile)
				{
					File.Delete (fileName);
				}

				item.Open (Constants.vsViewKindCode).Activate();

				return wizardResult.wizardResultSuccess;
			}
			catch (Exception e)
			{
				DoError(this, e);
			}

			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Only physical folders count; virtual folders and subprojects return false.
		/// </summary>
		private bool ProjectItemIsFolder(EnvDTE.ProjectItem projectItem)
		{
			return  CompareOBDELIXStrings(projectItem.Kind, ProjectItemKinds.PhysicalFolder);
		}


		/// <summary>
		/// Returns an empty string when the collection's parent is not a project item or is not a
		/// physical folder. Any failure is rethrown with the method name prefixed to its message.
		/// </summary>
		private string GetSubNameSpace(EnvDTE.ProjectItems projectItems)
		{
			try
			{
				// if we cannot define a namespace
				// let's add an item to
				// the root folder

				string strSubNameSpace = String.Empty;

				// did the user click on the physical folder
				// or has he indicated a namespace?
				EnvDTE.ProjectItem parent = projectItems.Parent as EnvDTE.ProjectItem;

				if (parent == null)
				{
					return strSubNameSpace;
				}

				// Example: project file "C:\Proj\App.csproj" and folder path "C:\Proj\Forms\Sub\"
				// give subPath "\Forms\Sub\", then ".Forms.Sub.", and the result "Forms.Sub". The
				// steps depend on the folder path starting with the project directory and ending
				// with a separator.
				if (ProjectItemIsFolder(parent))
				{
					//	if we can, let's get the file name of the parent folder item
					string existingPath = GetProjectItemFirstFileName(parent);

					// what is the root folder for this project?
					string rootFolder = System.IO.Path.GetDirectoryName(parent.ContainingProject.FileName);
			
					// strip the root off
					string subPath = existingPath.Replace(rootFolder, string.Empty);
			
					// change directory chars to dot chars
					// we need this to turn the subpath into a namespace
					string addInSubNamespace = subPath.Replace(System.IO.Path.DirectorySeparatorChar, '.');
			
					// strip off the first dot from the subnamespace
					addInSubNamespace = addInSubNamespace.Remove(0,1);
			
					// strip off the last dot from the subnamespace
					addInSubNamespace = addInSubNamespace.Remove(addInSubNamespace.Length-1,1);

					return addInSubNamespace;
				}
				else
				{
					return String.Empty;
				}
			}
			catch (Exception e)
			{
				throw new Exception ("GetSubNameSpace: " + e.Message);
			}
		}

		/// <summary>
		/// Creates the generator through its ProgID and calls GetTemplate by late binding. It
		/// splits the result on separator, runs each piece through ProcessString and writes each
		/// piece as its own line to destdir\newItemName, then returns that full path. The separator
		/// itself never reaches the output; for example, "a;b" with ';' becomes two lines. On an
		/// exception it shows the dialog, releases the COM object, closes the streams and returns
		/// an empty string.
		/// </summary>
		private string RenderTemplate (int template, string newItemName, string destdir, string projectName, EnvDTE.ProjectItems projectItems, char separator)
		{

			FileStream s = null;
			StreamWriter sw = null;
			object obdelixTemplateGeneratorObj = null;

			try
			{
				const string _sClassName = "ADXXNETOL1VSTOPREUtils.ADXOLTemplateGenerator" ; 
			
				// create an instance of our class
				
				obdelixTemplateGeneratorObj = Microsoft.VisualBasic.Interaction.CreateObject(_sClassName);

				// determine the namespace for the project
				// for new FOLDER forms, we should use
				// the project namespace

				// look through the properties until we find the namespace
				string projectRootNamespace = projectName;

				for (int i = 1; i <= projectItems.ContainingProject.Properties.Count; i++)
				{
					if (projectItems.ContainingProject.Properties.Item(i).Name == "DefaultNamespace")
					{
						projectRootNamespace = (string)projectItems.ContainingProject.Properties.Item(i).Value;
						break;
					}
				}
				
				// strip off the old extension
				string currentFormName = System.IO.Path.GetFileNameWithoutExtension(newItemName);

				// generate the template file code
				string[] fileLines = Convert.ToString(obdelixTemplateGeneratorObj.GetType().InvokeMember(
					"GetTemplate",
					BindingFlags.InvokeMethod,
					null,
					obdelixTemplateGeneratorObj,
					new object[] {template}
					)).Split(new char[] {separator});


				if (fileLines.Length > 0)
				{
					for (int i=0; i<fileLines.Length; i++)
					{
						fileLines[i] = ProcessString(fileLines[i]);
					}

					// FileMode.Create overwrites any existing file of the same name.
					s = new FileStream(System.IO.Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
					sw = new StreamWriter(s);
					for (int i=0; i<fileLines.Length; i++)
					{
						sw.WriteLine(fileLines[i]);
					}
					sw.Close();
					s.Close();

					return System.IO.Path.Combine(destdir, newItemName);
				}
				else
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(obdelixTemplateGeneratorObj);
				}
			}
			catch (Exception e)
			{
				DoError(this, e);

				if (obdelixTemplateGeneratorObj != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(obdelixTemplateGeneratorObj);

				if (sw != null)
					sw.Close();
				if (s != null)
					s.Close();
			}

			return string.Empty;
		}

		/// <summary>
		/// Editor-buffer form of ProcessString: each "[% ... %]" block in the document is replaced
		/// in place by its EvaluateFragment value. An opening marker without a closing one shows
		/// the exception text and returns wizardResultCancel.
		/// </summary>
		private wizardResult ProcessDocument(TextDocument td)
		{
			// traverse the entire document
			// and work on all directives

			EditPoint editorPoint = td.StartPoint.CreateEditPoint();

			EditPoint startMatchPoint = null;
			EditPoint endMatchPoint = null;

			EditPoint matchStart = null;
			EditPoint matchEnd = null;

			try
			{
				TextRanges substitutions = null;

				while (editorPoint.FindPattern ("[%", 0, ref startMatchPoint, ref substitutions))
				{
					matchStart = startMatchPoint.CreateEditPoint();

					if (!matchStart.FindPattern ("%]", 0, ref endMatchPoint, ref substitutions))
						throw new Exception ("Mismatched directive block! No end marker %] found.");

					string originalString = startMatchPoint.GetText (matchStart);
					originalString = originalString.Trim();

					string substituteString = EvaluateFragment(originalString);

					editorPoint.Delete(endMatchPoint);
					editorPoint.Insert(substituteString);
	
					// now set the start of search point to one after the end
					editorPoint.MoveToPoint(endMatchPoint);
				}
				return wizardResult.wizardResultSuccess;	
			}
			catch(Exception e)
			{
				MessageBox.Show (e.ToString());
				return wizardResult.wizardResultCancel;
			}
		}

		/// <summary>
		/// Repeatedly takes the first "[%" and the first "%]", trims the text between them,
		/// evaluates it, and replaces the whole block, markers included, with the value. Example:
		/// "namespace [% namespace %];" becomes "namespace MyApp.Forms;". A missing end marker goes
		/// to the error dialog, and on OK the text is returned with the substitutions made so far.
		/// </summary>
		private string ProcessString(string s)
		{
			try
			{
				while (s.IndexOf ("[%") >= 0)
				{
					int startPos = s.IndexOf ("[%");
					int s1 = startPos + 2;

					int endPos = s.IndexOf ("%]");
					int s2 = endPos + 2;

					if (endPos < 0)
						throw new Exception ("No end marker %] found in '" + s + "'!");

					string directive = s.Substring (s1, endPos - s1);
					directive = directive.Trim();
				
					string substitute = EvaluateFragment(directive);
				
					s = s.Remove (startPos, s2 - startPos);
					s = s.Insert (startPos, substitute);
				}	
				return s;
			}
			catch(Exception e)
			{
				DoError(e, this, GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
				return s;
			}
		}

		#region Class members

		/// <summary>
		/// The trimmed directive is matched exactly and case-sensitively. Unknown names are not
		/// errors; they produce visible "[Unknown fragment: x]" text in the generated file. Several
		/// cases read fields that Execute sets, so this method is valid only during Execute.
		/// </summary>
		private string EvaluateFragment (string fragment)
		{
			String result = "";
			
			switch(fragment)
			{
				// Yields the language-specific Outlook alias only when the project references the
				// interop assembly under exactly that name. Otherwise the result stays empty, and
				// the Chrome value starts with a comma and line break instead of a full statement.
				case("outlookinterop"):
					object objVsProject = _projitems.ContainingProject.Object;
					object vsRefCollection = null;
					vsRefCollection = SolutionManager.GetReferences(objVsProject, IsChrome);
					object oOutlookRef = SolutionManager.FindReference(vsRefCollection, "Microsoft.Office.Interop.Outlook", IsChrome);

					if (oOutlookRef != null)
					{
						string strRefKeyName = SolutionManager.ReferenceName(oOutlookRef, IsChrome);
						if (CompareOBDELIXStrings(strRefKeyName, "Microsoft.Office.Interop.Outlook"))
						{
							switch(_sProjectKind.ToUpper())
							{
								case NativeMethods.CSharpProjectKind:
									result = "using Outlook = Microsoft.Office.Interop.Outlook;";
									break;
								case NativeMethods.VBProjectKind:
									result = "Imports Outlook = Microsoft.Office.Interop.Outlook";
									break;
								case NativeMethods.JSharpProjectKind:
									result = string.Empty;
									break;
								case NativeMethods.ChromeProjectKind:
									result = "," + Environment.NewLine + "  Microsoft.Office.Interop.Outlook";
									break;
								default:
									throw new Exception("Unsupported project type " + _sProjectKind.ToUpper() + "." + Environment.NewLine + "C# " + NativeMethods.CSharpProjectKind + Environment.NewLine + "VB " + NativeMethods.VBProjectKind + Environment.NewLine + "Chrome " + NativeMethods.ChromeProjectKind);
							} 
						}
					}
					else
					{
						result = string.Empty;	
					};
					break;
				// The C#, VB and Chrome kinds get the same base class name, J# gets an empty
				// string, and any other kind throws.
				case ("parentclass"):
					switch(_sProjectKind.ToUpper())
					{
						case NativeMethods.CSharpProjectKind:
							result = "ObroVik.OL.OBDELIXOlForm";							
							break;
						case NativeMethods.VBProjectKind:
							result = "ObroVik.OL.OBDELIXOlForm";							
							break;
						case NativeMethods.JSharpProjectKind:
							result = string.Empty;							
							break;
						case NativeMethods.ChromeProjectKind:
							result = "ObroVik.OL.OBDELIXOlForm";
							break;
						default:
							throw new Exception("Unsupported project type " + _sProjectKind.ToUpper() + "." + Environment.NewLine + "C# " + NativeMethods.CSharpProjectKind + Environment.NewLine + "VB " + NativeMethods.VBProjectKind + Environment.NewLine + "Chrome " + NativeMethods.ChromeProjectKind);
					} 
					break;
				case ("fullfilename"):
					result = System.IO.Path.Combine(_sNewItemDir, _sNewItemName);
					break;
				case ("filename"):
					result = System.IO.Path.GetFileName (_sNewItemName);
					break;
				case ("filenamebase"):
					result = System.IO.Path.GetFileNameWithoutExtension (_sNewItemName);
					break;
				case ("directory"):
					result = _sNewItemDir;
					break;
				// Resolved from the directory through GetFullName; any directory failure
				// propagates to ProcessString's error handling.
				case ("fullusername"):
					result = GetFullName(Environment.UserDomainName + @"\" +  Environment.UserName);
					break;
				// Example: DefaultNamespace "MyApp" and sub-namespace "Forms.Sub" give
				// "MyApp.Forms.Sub". Any exception is swallowed, leaving whatever result holds at
				// that point.
				case ("namespace"):
						try
						{
							EnvDTE.Property prop = _projitems.ContainingProject.Properties.Item("DefaultNamespace");
							result = prop.Value as string;
							if (_currentSubNameSpace.Length > 0)
							{
								result = result + "." + _currentSubNameSpace;
							}
						}
						catch {}
						break;
				case ("domainname"):
					result = Environment.UserDomainName;
					break;
				case ("username"):
					result = Environment.UserName;
					break;
				case ("domainusername"):
				{
					WindowsIdentity idnty = WindowsIdentity.GetCurrent();
					result = idnty.Name;
				}
					break;
				case ("machinename"):
					result = Environment.MachineName;
					break;
				case ("projectname"):
					result = _sProjectname;
					break;
				// Formatted with the current culture's short date pattern.
				case ("curdate"):
					result = DateTime.Today.ToShortDateString();
					break;
				default:
					result = "[Unknown fragment: " + fragment + "]";
					break;
			}

			return result;
		}

		private string GetFullName(string strLogin)
		{
			string strRes = "";

			int iPos = strLogin.IndexOf('\\');
			if(iPos==-1)
			{
				iPos = strLogin.IndexOf('@');
			}

			string strDomain;
			string strUserLogin;

			if(iPos != -1)
			{
				strDomain = strLogin.Substring(0, iPos);
				strUserLogin = strLogin.Substring(iPos + 1);
			}
			else
			{
				strDomain = Environment.MachineName;
				strUserLogin = strLogin;
			}

			DirectoryEntry userEntry = null;

			userEntry = new DirectoryEntry("WinNT://" + strDomain + @"/" + strUserLogin);

			PropertyCollection propCollection = userEntry.Properties;
			object obVal = propCollection["FullName"].Value;
			strRes = obVal.ToString();

			return strRes;
		}

		/// <summary>
		/// XML schema validation callback that turns every warning or error into an exception whose
		/// message starts with the severity.
		/// </summary>
		private static void ValidationHandler(object sender, ValidationEventArgs args)
		{
			string msg = args.Severity + " " + args.Message;
			throw new Exception(msg);
		}

		#endregion 

		/// <summary>
		/// Case-insensitive comparison under the invariant culture; two nulls compare equal, while
		/// null and a non-null string do not.
		/// </summary>
		private bool CompareOBDELIXStrings(string str1, string str2)
		{
			if(String.Compare(str1, str2, true, wizardLocalization) == 0) return true;

			return false;	
		}

		/// <summary>
		/// Same dialog as the other overload, but the context comes from the sender's type name and
		/// no trace line is written; Cancel rethrows the exception.
		/// </summary>
		private void DoError(Object sender, System.Exception e)
		{
			string _sToTrace = "Error occured in the code of " + sender.GetType().Name + " . See 'Details' section to get more detailed information about the error.";

			if (OBDELIXExceptionManager.ShowDialog(String.Format("{0} error: the add-in installation has fired an exception. ", sender.GetType().FullName), _sToTrace, e, MessageBoxButtons.OKCancel, MessageBoxIcon.Error,OBDELIXExceptionManager.UserErrorDefaultButton.Button3) == DialogResult.Cancel) throw e;
		}
		#endregion
		
		#region Registration functions
		/// <summary>
		/// Called during COM registration of the assembly with this type, and adds the "Control"
		/// subkey under its CLSID.
		/// </summary>
		[ComRegisterFunction()]
		public static void RegisterFunction(Type t) 
		{
			ComHelper.ControlRegister(t);
		}

		/// <summary>
		/// Called during COM unregistration, and removes the "Control" subkey that registration
		/// added.
		/// </summary>
		[ComUnregisterFunction()]
		public static void UnregisterFunction(Type t) 
		{
			ComHelper.ControlUnregister(t);
		}
		#endregion
	}
}
