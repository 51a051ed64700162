using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace ObroVik.VSTO
{
	/// <summary>
	/// The add-in module: the root component of an add-in's designer. It holds the images its
	/// controls share, the add-in's registration values, and tells the designer which kinds of
	/// components the host it is made for can have.
	/// </summary>
	[Designer(DesignTypes.Name + "AddinModuleDesigner" + DesignTypes.Assembly, DesignTypes.RootDesigner)]
	[ToolboxItem(false)]
	public class OBDELIXAddinModule : Component
	{
		private ImageList images = null;
		private string addinName = string.Empty;
		private string description = string.Empty;
		private OBDELIXLoadBehavior loadBehavior = OBDELIXLoadBehavior._Connected | OBDELIXLoadBehavior._LoadAtStartup;

		public OBDELIXAddinModule()
		{
		}

		/// <summary>
		/// The image list of the controls that have none of their own.
		/// </summary>
		[DefaultValue(null)]
		public ImageList Images
		{
			get { return images; }
			set { images = value; }
		}

		/// <summary>
		/// The FriendlyName written to the add-in's registry key; empty means the ProgID.
		/// </summary>
		[DefaultValue("")]
		public string AddinName
		{
			get { return addinName; }
			set { addinName = value == null ? string.Empty : value; }
		}

		[DefaultValue("")]
		public string Description
		{
			get { return description; }
			set { description = value == null ? string.Empty : value; }
		}

		[TypeConverter(DesignTypes.Name + "OBDELIXLoadBehaviorConvertor" + DesignTypes.Assembly)]
		[DefaultValue(OBDELIXLoadBehavior._Connected | OBDELIXLoadBehavior._LoadAtStartup)]
		public OBDELIXLoadBehavior LoadBehavior
		{
			get { return loadBehavior; }
			set { loadBehavior = value; }
		}

		/// <summary>
		/// The ProgID the add-in is registered under: its ProgId attribute, else its full name.
		/// </summary>
		public string GetProgID()
		{
			return Marshal.GenerateProgIdForType(GetType());
		}

		public virtual bool CanAddCommandBar() { return true; }
		public virtual bool CanAddMainMenu() { return true; }
		public virtual bool CanAddExplorerBar() { return false; }
		public virtual bool CanAddInspectorBar() { return false; }
		public virtual bool CanAddBuiltInControl() { return true; }
		public virtual bool CanAddRibbons() { return false; }

		/// <summary>
		/// Removes the module's permanent command bars (Temporary false) from the host, which
		/// keeps them after the add-in is gone. The host is started through its ProgID; the
		/// bars are the ones the module's InitializeComponent made.
		/// </summary>
		public void UninstallControls(int hostApp)
		{
			string progId;
			switch ((OBDELIXOfficeHostApp)hostApp)
			{
				case OBDELIXOfficeHostApp.ohaExcel: progId = "Excel.Application"; break;
				case OBDELIXOfficeHostApp.ohaWord: progId = "Word.Application"; break;
				case OBDELIXOfficeHostApp.ohaOutlook: progId = "Outlook.Application"; break;
				case OBDELIXOfficeHostApp.ohaPowerPoint: progId = "PowerPoint.Application"; break;
				case OBDELIXOfficeHostApp.ohaProject: progId = "MSProject.Application"; break;
				case OBDELIXOfficeHostApp.ohaVisio: progId = "Visio.Application"; break;
				case OBDELIXOfficeHostApp.ohaInfoPath: progId = "InfoPath.Application"; break;
				default: return;
			}
			object app = Interaction.CreateObject(progId);
			try
			{
				// Outlook keeps its bars on the explorer window, the other hosts on the application.
				object bars = hostApp == (int)OBDELIXOfficeHostApp.ohaOutlook
					? Interaction.CallByName(Interaction.CallByName(app, "ActiveExplorer", CallType.Method), "CommandBars", CallType.Get)
					: Interaction.CallByName(app, "CommandBars", CallType.Get);
				foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					OBDELIXCommandBar bar = field.GetValue(this) as OBDELIXCommandBar;
					if (bar == null || bar.Temporary || bar.CommandBarName == string.Empty)
						continue;
					try
					{
						object hostBar = Interaction.CallByName(bars, "Item", CallType.Get, bar.CommandBarName);
						Interaction.CallByName(hostBar, "Delete", CallType.Method);
					}
					catch
					{
						// A bar the host does not have is already gone.
					}
				}
			}
			finally
			{
				if (Marshal.IsComObject(app))
					Marshal.ReleaseComObject(app);
			}
		}
	}

	/// <summary>
	/// Modules and add-ins by host. The Excel, Word and Outlook add-ins derive from their
	/// host's module, so a test for the module holds for the add-in too.
	/// </summary>
	public class OBDELIXExcelModule : OBDELIXAddinModule
	{
		public override bool CanAddRibbons() { return true; }
	}

	public class OBDELIXWordModule : OBDELIXAddinModule
	{
		public override bool CanAddRibbons() { return true; }
	}

	public class OBDELIXOutlookModule : OBDELIXAddinModule
	{
		private OBDELIXOlFolderPageCollection folderPages;

		public OBDELIXOutlookModule()
		{
			folderPages = new OBDELIXOlFolderPageCollection();
		}

		/// <summary>
		/// The pages the module adds to the Properties dialog of Outlook folders.
		/// </summary>
		[Editor(DesignTypes.Name + "OBDELIXOlFolderPageCollectionEditor" + DesignTypes.Assembly, DesignTypes.UITypeEditor)]
		[TypeConverter(DesignTypes.Name + "OBDELIXOlFolderPageCollectionConverter" + DesignTypes.Assembly)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXOlFolderPageCollection FolderPages
		{
			get { return folderPages; }
		}

		public override bool CanAddMainMenu() { return false; }
		public override bool CanAddExplorerBar() { return true; }
		public override bool CanAddInspectorBar() { return true; }
	}

	public class OBDELIXExcelAddin : OBDELIXExcelModule
	{
	}

	public class OBDELIXWordAddin : OBDELIXWordModule
	{
	}

	public class OBDELIXOutlookAddin : OBDELIXOutlookModule
	{
		public override bool CanAddRibbons() { return true; }
	}

	public class OBDELIXPowerPointAddin : OBDELIXAddinModule
	{
		public override bool CanAddRibbons() { return true; }
	}

	public class OBDELIXVisioAddin : OBDELIXAddinModule
	{
	}

	public class OBDELIXInfoPathAddin : OBDELIXAddinModule
	{
	}

	public class OBDELIXMSProjectAddin : OBDELIXAddinModule
	{
	}
}
