using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.VSTO
{
	/// <summary>
	/// The controls of a command bar or a popup, in the order they are shown. Every control
	/// knows the collection that holds it, and the collection knows its owner.
	/// </summary>
	public class OBDELIXBaseControlCollection : CollectionBase, IDisposable
	{
		private Component owner;

		protected OBDELIXBaseControlCollection(Component owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// The command bar or popup whose controls these are.
		/// </summary>
		public Component Owner
		{
			get { return owner; }
		}

		public OBDELIXCommandBarControl this[int index]
		{
			get { return (OBDELIXCommandBarControl)List[index]; }
		}

		public int Add(OBDELIXCommandBarControl control)
		{
			return List.Add(control);
		}

		public void Insert(int index, OBDELIXCommandBarControl control)
		{
			List.Insert(index, control);
		}

		public void Remove(OBDELIXCommandBarControl control)
		{
			List.Remove(control);
		}

		public int IndexOf(OBDELIXCommandBarControl control)
		{
			return List.IndexOf(control);
		}

		/// <summary>
		/// Moves the controls of another collection into this one.
		/// </summary>
		protected void CopyFrom(OBDELIXBaseControlCollection source)
		{
			foreach (OBDELIXCommandBarControl control in source)
				Add(control);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((OBDELIXCommandBarControl)value).collection = this;
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			OBDELIXCommandBarControl control = (OBDELIXCommandBarControl)value;
			if (control.collection == this)
				control.collection = null;
		}

		protected override void OnClear()
		{
			foreach (OBDELIXCommandBarControl control in InnerList)
				if (control.collection == this)
					control.collection = null;
		}

		/// <summary>
		/// Lets the controls go without disposing them; they may already sit in a copy.
		/// </summary>
		public void Dispose()
		{
			OnClear();
			InnerList.Clear();
			owner = null;
		}
	}

	public class OBDELIXCommandBarControlCollection : OBDELIXBaseControlCollection
	{
		public OBDELIXCommandBarControlCollection(OBDELIXCommandBar owner) : base(owner)
		{
		}

		/// <summary>
		/// A new collection of the same owner holding the same controls.
		/// </summary>
		public OBDELIXCommandBarControlCollection Copy()
		{
			OBDELIXCommandBarControlCollection copy = new OBDELIXCommandBarControlCollection((OBDELIXCommandBar)Owner);
			copy.CopyFrom(this);
			return copy;
		}
	}

	public class OBDELIXCommandBarPopupControlCollection : OBDELIXBaseControlCollection
	{
		public OBDELIXCommandBarPopupControlCollection(OBDELIXCommandBarPopup owner) : base(owner)
		{
		}

		public OBDELIXCommandBarPopupControlCollection Copy()
		{
			OBDELIXCommandBarPopupControlCollection copy = new OBDELIXCommandBarPopupControlCollection((OBDELIXCommandBarPopup)Owner);
			copy.CopyFrom(this);
			return copy;
		}
	}

	/// <summary>
	/// A command bar of the host. CommandBarName is the bar's name in the host; CommandBarTag
	/// tells the add-in's bars apart; a Temporary bar is not kept by the host between sessions.
	/// </summary>
	[Designer(DesignTypes.Name + "ADXCommandBarDesigner" + DesignTypes.Assembly)]
	[ToolboxItem(false)]
	public class OBDELIXCommandBar : Component
	{
		private string commandBarName = string.Empty;
		private string commandBarTag = Guid.NewGuid().ToString();
		private bool temporary = false;
		private OBDELIXCommandBarControlCollection controls;
		private int updateCounter = 0;

		public OBDELIXCommandBar()
		{
			controls = new OBDELIXCommandBarControlCollection(this);
		}

		public OBDELIXCommandBar(IContainer container) : this()
		{
			container.Add(this);
		}

		[DefaultValue("")]
		public virtual string CommandBarName
		{
			get { return commandBarName; }
			set { commandBarName = value == null ? string.Empty : value; }
		}

		public string CommandBarTag
		{
			get { return commandBarTag; }
			set { commandBarTag = value; }
		}

		[DefaultValue(false)]
		public bool Temporary
		{
			get { return temporary; }
			set { temporary = value; }
		}

		[Editor(DesignTypes.Name + "OBDELIXCommandBarCollectionEditor" + DesignTypes.Assembly, DesignTypes.UITypeEditor)]
		[TypeConverter(DesignTypes.Name + "OBDELIXCommandBarControlCollectionConverter" + DesignTypes.Assembly)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual OBDELIXCommandBarControlCollection Controls
		{
			get { return controls; }
			set { controls = value; }
		}

		/// <summary>
		/// Counts the design-time changes of the bar; the designers raise it.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int UpdateCounter
		{
			get { return updateCounter; }
			set { updateCounter = value; }
		}
	}

	/// <summary>
	/// A command bar of Outlook explorers, shown for folders of the given item types.
	/// </summary>
	public class OBDELIXOlExplorerCommandBar : OBDELIXCommandBar
	{
		private OBDELIXOlExplorerItemTypes itemTypes = (OBDELIXOlExplorerItemTypes)0xFF;

		public OBDELIXOlExplorerCommandBar() { }
		public OBDELIXOlExplorerCommandBar(IContainer container) : base(container) { }

		[TypeConverter(DesignTypes.Name + "OBDELIXOlExplorerItemTypesConvertor" + DesignTypes.Assembly)]
		public OBDELIXOlExplorerItemTypes ItemTypes
		{
			get { return itemTypes; }
			set { itemTypes = value; }
		}
	}

	/// <summary>
	/// A command bar of Outlook inspectors, shown for items of the given types.
	/// </summary>
	public class OBDELIXOlInspectorCommandBar : OBDELIXCommandBar
	{
		private OBDELIXOlInspectorItemTypes itemTypes = (OBDELIXOlInspectorItemTypes)0x1FFFF;

		public OBDELIXOlInspectorCommandBar() { }
		public OBDELIXOlInspectorCommandBar(IContainer container) : base(container) { }

		[TypeConverter(DesignTypes.Name + "OBDELIXOlInspectorItemTypesConvertor" + DesignTypes.Assembly)]
		public OBDELIXOlInspectorItemTypes ItemTypes
		{
			get { return itemTypes; }
			set { itemTypes = value; }
		}
	}

	/// <summary>
	/// The host's main menu; CommandBarName picks which of the host's menu bars it is.
	/// </summary>
	public class OBDELIXMainMenu : OBDELIXCommandBar
	{
		public OBDELIXMainMenu() { }
		public OBDELIXMainMenu(IContainer container) : base(container) { }

		[Editor(DesignTypes.Name + "OBDELIXMainMenuEditor" + DesignTypes.Assembly, DesignTypes.UITypeEditor)]
		public override string CommandBarName
		{
			get { return base.CommandBarName; }
			set { base.CommandBarName = value; }
		}

		[Editor(DesignTypes.Name + "OBDELIXMainMenuCollectionEditor" + DesignTypes.Assembly, DesignTypes.UITypeEditor)]
		public override OBDELIXCommandBarControlCollection Controls
		{
			get { return base.Controls; }
			set { base.Controls = value; }
		}
	}

	public class OBDELIXOlExplorerMainMenu : OBDELIXMainMenu
	{
		public OBDELIXOlExplorerMainMenu() { }
		public OBDELIXOlExplorerMainMenu(IContainer container) : base(container) { }
	}

	public class OBDELIXOlInspectorMainMenu : OBDELIXMainMenu
	{
		public OBDELIXOlInspectorMainMenu() { }
		public OBDELIXOlInspectorMainMenu(IContainer container) : base(container) { }
	}

	/// <summary>
	/// One of the host's context menus; CommandBarName picks which.
	/// </summary>
	public class OBDELIXContextMenu : OBDELIXCommandBar
	{
		public OBDELIXContextMenu() { }
		public OBDELIXContextMenu(IContainer container) : base(container) { }

		[Editor(DesignTypes.Name + "OBDELIXContextMenuEditor" + DesignTypes.Assembly, DesignTypes.UITypeEditor)]
		public override string CommandBarName
		{
			get { return base.CommandBarName; }
			set { base.CommandBarName = value; }
		}

		[Editor(DesignTypes.Name + "OBDELIXContextMenuCollectionEditor" + DesignTypes.Assembly, DesignTypes.UITypeEditor)]
		public override OBDELIXCommandBarControlCollection Controls
		{
			get { return base.Controls; }
			set { base.Controls = value; }
		}
	}

	/// <summary>
	/// A control of a command bar or popup. A plain one stands for a built-in Office control.
	/// </summary>
	[Designer(DesignTypes.Name + "ADXCommandBarControlDesigner" + DesignTypes.Assembly)]
	[ToolboxItem(false)]
	public class OBDELIXCommandBarControl : Component
	{
		internal OBDELIXBaseControlCollection collection = null;
		private string caption = string.Empty;
		private string controlTag = Guid.NewGuid().ToString();
		private string tooltipText = string.Empty;
		private bool beginGroup = false;
		private bool enabled = true;
		private bool visible = true;
		private int height = 0;
		private int width = 0;
		private int updateCounter = 0;

		public OBDELIXCommandBarControl()
		{
		}

		public OBDELIXCommandBarControl(IContainer container) : this()
		{
			container.Add(this);
		}

		/// <summary>
		/// A control destroyed in the designer leaves the bar or popup that holds it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && collection != null)
				collection.Remove(this);
			base.Dispose(disposing);
		}

		/// <summary>
		/// The collection that holds the control, or null.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public OBDELIXBaseControlCollection Collection
		{
			get { return collection; }
		}

		[Browsable(false)]
		public OBDELIXCommandBarButton AsButton { get { return this as OBDELIXCommandBarButton; } }
		[Browsable(false)]
		public OBDELIXCommandBarComboBox AsComboBox { get { return this as OBDELIXCommandBarComboBox; } }
		[Browsable(false)]
		public OBDELIXCommandBarDropDownList AsDropDownList { get { return this as OBDELIXCommandBarDropDownList; } }
		[Browsable(false)]
		public OBDELIXCommandBarEdit AsEdit { get { return this as OBDELIXCommandBarEdit; } }

		[DefaultValue("")]
		public string Caption
		{
			get { return caption; }
			set { caption = value == null ? string.Empty : value; }
		}

		public string ControlTag
		{
			get { return controlTag; }
			set { controlTag = value; }
		}

		[DefaultValue("")]
		public string TooltipText
		{
			get { return tooltipText; }
			set { tooltipText = value == null ? string.Empty : value; }
		}

		[DefaultValue(false)]
		public bool BeginGroup
		{
			get { return beginGroup; }
			set { beginGroup = value; }
		}

		[DefaultValue(true)]
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		[DefaultValue(true)]
		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		[DefaultValue(0)]
		public int Height
		{
			get { return height; }
			set { height = value; }
		}

		[DefaultValue(0)]
		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int UpdateCounter
		{
			get { return updateCounter; }
			set { updateCounter = value; }
		}
	}

	[Designer(DesignTypes.Name + "ADXCommandBarButtonDesigner" + DesignTypes.Assembly)]
	public class OBDELIXCommandBarButton : OBDELIXCommandBarControl
	{
		private int image = -1;
		private ImageList imageList = null;
		private Color imageTransparentColor = Color.Transparent;
		private OBDELIXMsoButtonState state = OBDELIXMsoButtonState.msoButtonUp;
		private OBDELIXMsoButtonStyle style = OBDELIXMsoButtonStyle.msoButtonAutomatic;

		public OBDELIXCommandBarButton() { }
		public OBDELIXCommandBarButton(IContainer container) : base(container) { }

		/// <summary>
		/// The index in ImageList, or in the module's Images when ImageList is null; -1 is none.
		/// </summary>
		[TypeConverter(DesignTypes.Name + "AdvancedImageIndexConverter" + DesignTypes.Assembly)]
		[DefaultValue(-1)]
		public int Image
		{
			get { return image; }
			set { image = value; }
		}

		[DefaultValue(null)]
		public ImageList ImageList
		{
			get { return imageList; }
			set { imageList = value; }
		}

		public Color ImageTransparentColor
		{
			get { return imageTransparentColor; }
			set { imageTransparentColor = value; }
		}

		[DefaultValue(OBDELIXMsoButtonState.msoButtonUp)]
		public OBDELIXMsoButtonState State
		{
			get { return state; }
			set { state = value; }
		}

		[DefaultValue(OBDELIXMsoButtonStyle.msoButtonAutomatic)]
		public OBDELIXMsoButtonStyle Style
		{
			get { return style; }
			set { style = value; }
		}
	}

	/// <summary>
	/// The items of a combo box or drop-down list, one a line as the host's AddItem takes them.
	/// </summary>
	[TypeConverter(DesignTypes.Name + "OBDELIXStringCollectionConverter" + DesignTypes.Assembly)]
	public class OBDELIXStringCollection : StringCollection
	{
		public override string ToString()
		{
			string[] items = new string[Count];
			CopyTo(items, 0);
			return string.Join("\r\n", items);
		}
	}

	/// <summary>
	/// What combo boxes, drop-down lists and edits share.
	/// </summary>
	public class OBDELIXCustomCommandBarComboBox : OBDELIXCommandBarControl
	{
		private OBDELIXMsoComboStyle style = OBDELIXMsoComboStyle.msoComboNormal;
		private int dropDownLines = 0;
		private int dropDownWidth = 0;
		private int listIndex = 0;
		private string text = string.Empty;
		private OBDELIXStringCollection items = new OBDELIXStringCollection();

		public OBDELIXCustomCommandBarComboBox() { }
		public OBDELIXCustomCommandBarComboBox(IContainer container) : base(container) { }

		[DefaultValue(OBDELIXMsoComboStyle.msoComboNormal)]
		public OBDELIXMsoComboStyle Style
		{
			get { return style; }
			set { style = value; }
		}

		[DefaultValue(0)]
		public int DropDownLines
		{
			get { return dropDownLines; }
			set { dropDownLines = value; }
		}

		[DefaultValue(0)]
		public int DropDownWidth
		{
			get { return dropDownWidth; }
			set { dropDownWidth = value; }
		}

		[DefaultValue(0)]
		public int ListIndex
		{
			get { return listIndex; }
			set { listIndex = value; }
		}

		[DefaultValue("")]
		public string Text
		{
			get { return text; }
			set { text = value == null ? string.Empty : value; }
		}

		[Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", DesignTypes.UITypeEditor)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXStringCollection Items
		{
			get { return items; }
		}
	}

	[Designer(DesignTypes.Name + "ADXCommandBarComboBoxDesigner" + DesignTypes.Assembly)]
	public class OBDELIXCommandBarComboBox : OBDELIXCustomCommandBarComboBox
	{
		public OBDELIXCommandBarComboBox() { }
		public OBDELIXCommandBarComboBox(IContainer container) : base(container) { }
	}

	[Designer(DesignTypes.Name + "ADXCommandBarDropDownListDesigner" + DesignTypes.Assembly)]
	public class OBDELIXCommandBarDropDownList : OBDELIXCustomCommandBarComboBox
	{
		public OBDELIXCommandBarDropDownList() { }
		public OBDELIXCommandBarDropDownList(IContainer container) : base(container) { }
	}

	[Designer(DesignTypes.Name + "ADXCommandBarEditDesigner" + DesignTypes.Assembly)]
	public class OBDELIXCommandBarEdit : OBDELIXCustomCommandBarComboBox
	{
		public OBDELIXCommandBarEdit() { }
		public OBDELIXCommandBarEdit(IContainer container) : base(container) { }
	}

	/// <summary>
	/// A popup menu on a bar, with controls of its own.
	/// </summary>
	[Designer(DesignTypes.Name + "ADXCommandBarPopupDesigner" + DesignTypes.Assembly)]
	public class OBDELIXCommandBarPopup : OBDELIXCommandBarControl
	{
		private OBDELIXCommandBarPopupControlCollection controls;

		public OBDELIXCommandBarPopup()
		{
			controls = new OBDELIXCommandBarPopupControlCollection(this);
		}

		public OBDELIXCommandBarPopup(IContainer container) : this()
		{
			container.Add(this);
		}

		[TypeConverter(DesignTypes.Name + "OBDELIXCommandBarControlCollectionConverter" + DesignTypes.Assembly)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXCommandBarPopupControlCollection Controls
		{
			get { return controls; }
			set { controls = value; }
		}
	}

	/// <summary>
	/// A bar control that hosts a Windows Forms control.
	/// </summary>
	[Designer(DesignTypes.Name + "ADXCommandBarAdvancedControlDesigner" + DesignTypes.Assembly)]
	public class OBDELIXCommandBarAdvancedControl : OBDELIXCommandBarControl
	{
		private Control control = null;

		public OBDELIXCommandBarAdvancedControl() { }
		public OBDELIXCommandBarAdvancedControl(IContainer container) : base(container) { }

		[DefaultValue(null)]
		public Control Control
		{
			get { return control; }
			set { control = value; }
		}
	}

	/// <summary>
	/// Connects the add-in to a built-in control of the host, optionally on one bar only.
	/// </summary>
	[Designer(DesignTypes.Name + "ADXBuiltInControlDesigner" + DesignTypes.Assembly)]
	[ToolboxItem(false)]
	public class OBDELIXBuiltInControl : Component
	{
		private OBDELIXCommandBar commandBar = null;

		public OBDELIXBuiltInControl() { }

		public OBDELIXBuiltInControl(IContainer container) : this()
		{
			container.Add(this);
		}

		[DefaultValue(null)]
		public OBDELIXCommandBar CommandBar
		{
			get { return commandBar; }
			set { commandBar = value; }
		}
	}
}
