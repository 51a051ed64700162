using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObroVik.VSTO
{
	/// <summary>
	/// A page the module adds to the Properties dialog of Outlook folders. PageType names the
	/// page's control, an OBDELIXOlPropertyPage of the add-in; no two pages share one.
	/// </summary>
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	public class OBDELIXOlFolderPage : Component
	{
		private string pageType = string.Empty;

		public OBDELIXOlFolderPage() { }

		public OBDELIXOlFolderPage(IContainer container) : this()
		{
			container.Add(this);
		}

		[Editor(DesignTypes.Name + "OBDELIXProgIdEditor" + DesignTypes.Assembly, DesignTypes.UITypeEditor)]
		[TypeConverter(DesignTypes.Name + "OBDELIXForCheckingPurposesConverter" + DesignTypes.Assembly)]
		[DefaultValue("")]
		public string PageType
		{
			get { return pageType; }
			set { pageType = value == null ? string.Empty : value; }
		}
	}

	public class OBDELIXOlFolderPageCollection : CollectionBase
	{
		public OBDELIXOlFolderPage this[int index]
		{
			get { return (OBDELIXOlFolderPage)List[index]; }
		}

		public int Add(OBDELIXOlFolderPage page)
		{
			return List.Add(page);
		}
	}

	/// <summary>
	/// The base of the controls shown as Outlook folder property pages.
	/// </summary>
	public class OBDELIXOlPropertyPage : UserControl
	{
	}

	/// <summary>
	/// A keyboard shortcut the add-in handles in the host.
	/// </summary>
	[Designer(DesignTypes.Name + "ADXShortcutsDesigner" + DesignTypes.Assembly)]
	[ToolboxItem(false)]
	public class OBDELIXKeyboardShortcut : Component
	{
		public OBDELIXKeyboardShortcut() { }

		public OBDELIXKeyboardShortcut(IContainer container) : this()
		{
			container.Add(this);
		}
	}

	/// <summary>
	/// Manages the add-in's groups and shortcuts on the Outlook bar.
	/// </summary>
	[Designer(DesignTypes.Name + "ADXShortcutsDesigner" + DesignTypes.Assembly)]
	[ToolboxItem(false)]
	public class OBDELIXOlBarShortcutManager : Component
	{
		public OBDELIXOlBarShortcutManager() { }

		public OBDELIXOlBarShortcutManager(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
