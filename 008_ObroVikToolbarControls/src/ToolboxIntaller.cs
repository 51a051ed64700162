/*
 * Drives an IDE instance through the EnvDTE automation object to add or remove a toolbox tab
 * holding a .NET component. The constructor creates the DTE instance into a static field.
 * Initialize registers the object as the COM message filter, so calls rejected by a busy IDE are
 * retried. InstallToolbox or UninstallToolbox then does the work, and Dispose closes the solution,
 * releases the DTE object and removes the filter. Because the DTE field is static, constructing a
 * second instance replaces the object the first one uses.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
namespace ObroVik.ToolbarControls {
	#region ToolboxIntaller
	internal class ToolboxIntaller : IOleMessageFilter{
		#region Fields
		static EnvDTE.DTE designTimeEnvironment;
		[DllImport("ole32.dll")]
		static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);
		#endregion Fields
		#region Constructor
		public ToolboxIntaller(int version) {
			string vsProgId = null;
			if (version == 2005) {
				vsProgId = "VisualStudio.DTE.8.0";
			} else if (version == 2008) {
				vsProgId = "VisualStudio.DTE.9.0";
			}
			// If the version is neither 2005 nor 2008, vsProgId stays null and creating the
			// instance throws.
			designTimeEnvironment = (EnvDTE.DTE)Microsoft.VisualBasic.Interaction.CreateObject(vsProgId);
		}
		#endregion Constructor
		#region Methods
		public void Initialize() {
			IOleMessageFilter oldFilter;
			CoRegisterMessageFilter(this, out oldFilter);
		}
		public void Dispose() {
			try {
				GC.SuppressFinalize(this);
				designTimeEnvironment.Solution.Close(false);
				Marshal.ReleaseComObject(designTimeEnvironment);
				IOleMessageFilter oldFilter;
				CoRegisterMessageFilter(null, out oldFilter);
			} catch { }
		}
		internal void InstallToolbox(string toolboxTabName, string assemblyPath) {
			// The project name comes from a fresh temp file, which GetTempFileName also creates
			// empty. For example, tmpA1.tmp gives projectName tmpA1 and uniqueName equal to the
			// temp path followed by tmpA1.
			String projectName = Path.GetFileNameWithoutExtension(Path.GetTempFileName());
			string uniqueName = String.Format("{0}{1}", Path.GetTempPath(), projectName);
			EnvDTE80.Solution2 solution = designTimeEnvironment.Solution as EnvDTE80.Solution2;
			string projectTemplate = string.Empty;
			try {
				projectTemplate = solution.GetProjectTemplate("WindowsApplication.zip", "CSharp");
			} catch { }
			// The C# template is tried first and the VB one only if that failed; with neither
			// found, the method returns before any project is created or the toolbox is touched.
			if (projectTemplate == string.Empty) {
				try {
					projectTemplate = solution.GetProjectTemplate("WindowsApplication.zip", "VisualBasic");
				} catch { }
			}
			if (projectTemplate == string.Empty) return;
			solution.AddFromTemplate(projectTemplate, uniqueName, projectName, false);
			EnvDTE.Window window = designTimeEnvironment.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);
			EnvDTE.ToolBox toolBox = (EnvDTE.ToolBox)window.Object;
			EnvDTE.ToolBoxTab toolBoxTab = null;
			foreach (EnvDTE.ToolBoxTab currentTab in toolBox.ToolBoxTabs) {
				// Tab names are compared exactly, case included; when no tab matches, a new one is
				// added under toolboxTabName.
				if (currentTab.Name == toolboxTabName) {
					toolBoxTab = currentTab;
					break;
				}
			}
			if (toolBoxTab == null) {
				toolBoxTab = toolBox.ToolBoxTabs.Add(toolboxTabName);
			}
			toolBoxTab.Activate();
			// The item is always added under the display name MyUserControl, with assemblyPath as
			// its data.
			toolBoxTab.ToolBoxItems.Add("MyUserControl", assemblyPath, EnvDTE.vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
		}
		internal void UninstallToolbox(string toolboxTabName, string fileName) {
			EnvDTE.Window window = designTimeEnvironment.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);
			EnvDTE.ToolBox toolBox = (EnvDTE.ToolBox)window.Object;
			EnvDTE.ToolBoxTab toolBoxTab = null;
			foreach (EnvDTE.ToolBoxTab currentTab in toolBox.ToolBoxTabs) {
				if (currentTab.Name == toolboxTabName) {
					toolBoxTab = currentTab;
					break;
				}
			}
			if (toolBoxTab != null) {
				toolBoxTab.Activate();
				// Delete removes the whole tab together with every item on it, not only the
				// component this class added.
				toolBoxTab.Delete();
			}
		}

		#region Implementation of IMessageFilter
		/// <summary>
		/// Returning 0 (SERVERCALL_ISHANDLED) accepts every incoming call.
		/// </summary>
		public int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo) {
			return 0;
		}
		public int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType) {
			return 2;  //PENDINGMSG_WAITDEFPROCESS
		}
		public int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType) {
			// These values follow the COM IMessageFilter contract. For a SERVERCALL_RETRYLATER
			// rejection (2), returning 99 asks COM to retry after 99 ms; -1 cancels the call for
			// any other rejection type.
			if (dwRejectType == 2) {
				return 99;
			}
			return -1;
		}
		#endregion Implementation of IMessageFilter
		
		#endregion Methods
	}
	#endregion ToolboxIntaller
}
