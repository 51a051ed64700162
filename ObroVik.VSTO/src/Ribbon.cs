using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.VSTO
{
	/// <summary>
	/// What the designers read and write on every ribbon control. XmlType is the control's
	/// element name in the ribbon XML; Root is the tab, Quick Access Toolbar or Office menu at
	/// the top of the control's tree.
	/// </summary>
	public interface IOBDELIXRibbonComponent
	{
		string Caption { get; set; }
		OBDELIXRibbonControlCollection Collection { get; }
		OBDELIXRibbonControlCollection Controls { get; set; }
		int ControlsRestricted { get; }
		string Description { get; set; }
		bool Enabled { get; set; }
		string Id { get; set; }
		int Image { get; set; }
		ImageList ImageList { get; set; }
		Color ImageTransparentColor { get; set; }
		OBDELIXRibbonControlCollection Items { get; }
		string KeyTip { get; set; }
		bool Pressed { get; set; }
		OBDELIXRibbons Ribbons { get; set; }
		IOBDELIXRibbonComponent Root { get; }
		string ScreenTip { get; set; }
		string SuperTip { get; set; }
		string SelectedItemId { get; set; }
		int SelectedItemIndex { get; set; }
		bool ShowCaption { get; set; }
		OBDELIXRibbonXControlSize Size { get; set; }
		int Tag { get; set; }
		string Text { get; set; }
		string Title { get; set; }
		bool Visible { get; set; }
		string XmlType { get; }
		bool IsControlAllowed(IOBDELIXRibbonComponent control);
	}

	/// <summary>
	/// The child controls (or items) of a ribbon control. Restricted is the most children it
	/// may have, 0 for no limit.
	/// </summary>
	public class OBDELIXRibbonControlCollection : CollectionBase, IDisposable
	{
		private OBDELIXRibbonCustomControl owner;
		private int restricted;

		public OBDELIXRibbonControlCollection(OBDELIXRibbonCustomControl owner, int restricted)
		{
			this.owner = owner;
			this.restricted = restricted;
		}

		public OBDELIXRibbonCustomControl Owner
		{
			get { return owner; }
		}

		public int Restricted
		{
			get { return restricted; }
		}

		public OBDELIXRibbonCustomControl this[int index]
		{
			get { return (OBDELIXRibbonCustomControl)List[index]; }
		}

		public int Add(OBDELIXRibbonCustomControl control)
		{
			return List.Add(control);
		}

		/// <summary>
		/// Adds the control and gives it the ribbons of its new parent.
		/// </summary>
		public int Add(OBDELIXRibbonCustomControl control, OBDELIXRibbons ribbons)
		{
			control.Ribbons = ribbons;
			return List.Add(control);
		}

		public void Insert(int index, OBDELIXRibbonCustomControl control)
		{
			List.Insert(index, control);
		}

		public void Remove(OBDELIXRibbonCustomControl control)
		{
			List.Remove(control);
		}

		public int IndexOf(OBDELIXRibbonCustomControl control)
		{
			return List.IndexOf(control);
		}

		/// <summary>
		/// A new collection of the same owner and limit holding the same controls.
		/// </summary>
		public OBDELIXRibbonControlCollection Copy()
		{
			OBDELIXRibbonControlCollection copy = new OBDELIXRibbonControlCollection(owner, restricted);
			foreach (OBDELIXRibbonCustomControl control in this)
				copy.Add(control);
			return copy;
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((OBDELIXRibbonCustomControl)value).collection = this;
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			OBDELIXRibbonCustomControl control = (OBDELIXRibbonCustomControl)value;
			if (control.collection == this)
				control.collection = null;
		}

		protected override void OnClear()
		{
			foreach (OBDELIXRibbonCustomControl control in InnerList)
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
		}
	}

	/// <summary>
	/// The base of the ribbon controls. A control that can hold others gets its Controls from
	/// its class, with the element names it accepts.
	/// </summary>
	[Designer(DesignTypes.Name + "ADXRibbonComponentDesigner" + DesignTypes.Assembly)]
	[ToolboxItem(false)]
	public abstract class OBDELIXRibbonCustomControl : Component, IOBDELIXRibbonComponent
	{
		internal OBDELIXRibbonControlCollection collection = null;
		private OBDELIXRibbonControlCollection controls = null;
		private OBDELIXRibbonControlCollection items = null;
		private string[] allowed;
		private string caption = string.Empty;
		private string description = string.Empty;
		private string id = string.Empty;
		private string keyTip = string.Empty;
		private string screenTip = string.Empty;
		private string superTip = string.Empty;
		private string selectedItemId = string.Empty;
		private string text = string.Empty;
		private string title = string.Empty;
		private bool enabled = true;
		private bool pressed = false;
		private bool showCaption = true;
		private bool visible = true;
		private int image = -1;
		private int selectedItemIndex = -1;
		private int tag = 0;
		private ImageList imageList = null;
		private Color imageTransparentColor = Color.Transparent;
		private OBDELIXRibbons ribbons = 0;
		private OBDELIXRibbonXControlSize size = OBDELIXRibbonXControlSize.Regular;

		protected OBDELIXRibbonCustomControl() : this(null, 0, false)
		{
		}

		/// <param name="allowed">The element names of the controls it can hold; null for none.</param>
		/// <param name="restricted">The most controls it can hold, 0 for no limit.</param>
		/// <param name="hasItems">Whether it has a list of items.</param>
		protected OBDELIXRibbonCustomControl(string[] allowed, int restricted, bool hasItems)
		{
			this.allowed = allowed;
			if (allowed != null)
				controls = new OBDELIXRibbonControlCollection(this, restricted);
			if (hasItems)
				items = new OBDELIXRibbonControlCollection(this, 0);
		}

		/// <summary>
		/// A control destroyed in the designer leaves the control that holds it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && collection != null)
				collection.Remove(this);
			base.Dispose(disposing);
		}

		[Browsable(false)]
		public IOBDELIXRibbonComponent AsRibbon
		{
			get { return this; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public OBDELIXRibbonControlCollection Collection
		{
			get { return collection; }
		}

		[Browsable(false)]
		public abstract string XmlType { get; }

		[Browsable(false)]
		public IOBDELIXRibbonComponent Root
		{
			get
			{
				OBDELIXRibbonCustomControl root = this;
				while (root.collection != null)
					root = root.collection.Owner;
				return root;
			}
		}

		public bool IsControlAllowed(IOBDELIXRibbonComponent control)
		{
			return allowed != null && Array.IndexOf(allowed, control.XmlType) >= 0;
		}

		[TypeConverter(DesignTypes.Name + "OBDELIXRibbonControlCollectionConverter" + DesignTypes.Assembly)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual OBDELIXRibbonControlCollection Controls
		{
			get { return controls; }
			set { controls = value; }
		}

		[Browsable(false)]
		public int ControlsRestricted
		{
			get { return controls == null ? 0 : controls.Restricted; }
		}

		[TypeConverter(DesignTypes.Name + "OBDELIXRibbonItemCollectionConverter" + DesignTypes.Assembly)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public OBDELIXRibbonControlCollection Items
		{
			get { return items; }
		}

		[DefaultValue("")]
		public string Caption { get { return caption; } set { caption = value == null ? string.Empty : value; } }
		[DefaultValue("")]
		public string Description { get { return description; } set { description = value == null ? string.Empty : value; } }
		public string Id { get { return id; } set { id = value == null ? string.Empty : value; } }
		[DefaultValue("")]
		public string KeyTip { get { return keyTip; } set { keyTip = value == null ? string.Empty : value; } }
		[DefaultValue("")]
		public string ScreenTip { get { return screenTip; } set { screenTip = value == null ? string.Empty : value; } }
		[DefaultValue("")]
		public string SuperTip { get { return superTip; } set { superTip = value == null ? string.Empty : value; } }
		[DefaultValue("")]
		public string SelectedItemId { get { return selectedItemId; } set { selectedItemId = value == null ? string.Empty : value; } }
		[DefaultValue("")]
		public string Text { get { return text; } set { text = value == null ? string.Empty : value; } }
		[DefaultValue("")]
		public string Title { get { return title; } set { title = value == null ? string.Empty : value; } }
		[DefaultValue(true)]
		public bool Enabled { get { return enabled; } set { enabled = value; } }
		[DefaultValue(false)]
		public bool Pressed { get { return pressed; } set { pressed = value; } }
		[DefaultValue(true)]
		public bool ShowCaption { get { return showCaption; } set { showCaption = value; } }
		[DefaultValue(true)]
		public bool Visible { get { return visible; } set { visible = value; } }
		[DefaultValue(-1)]
		[TypeConverter(DesignTypes.Name + "AdvancedImageIndexConverter" + DesignTypes.Assembly)]
		public int Image { get { return image; } set { image = value; } }
		[DefaultValue(-1)]
		public int SelectedItemIndex { get { return selectedItemIndex; } set { selectedItemIndex = value; } }
		/// <summary>
		/// A number of the control's own; non-zero tags are unique in the module.
		/// </summary>
		[DefaultValue(0)]
		public int Tag { get { return tag; } set { tag = value; } }
		[DefaultValue(null)]
		public ImageList ImageList { get { return imageList; } set { imageList = value; } }
		public Color ImageTransparentColor { get { return imageTransparentColor; } set { imageTransparentColor = value; } }
		[TypeConverter(DesignTypes.Name + "OBDELIXRibbonsConvertor" + DesignTypes.Assembly)]
		public OBDELIXRibbons Ribbons { get { return ribbons; } set { ribbons = value; } }
		[DefaultValue(OBDELIXRibbonXControlSize.Regular)]
		public OBDELIXRibbonXControlSize Size { get { return size; } set { size = value; } }
	}

	/// <summary>
	/// The element names of the controls each container accepts.
	/// </summary>
	internal static class RibbonContent
	{
		internal static readonly string[] Group = { "button", "toggleButton", "checkBox", "labelControl", "separator", "editBox", "comboBox", "dropDown", "gallery", "dialogBoxLauncher", "menu", "splitButton", "buttonGroup", "box" };
		internal static readonly string[] Box = { "button", "toggleButton", "checkBox", "labelControl", "editBox", "comboBox", "dropDown", "gallery", "menu", "splitButton", "buttonGroup", "box" };
		internal static readonly string[] Menu = { "button", "toggleButton", "checkBox", "gallery", "menu", "menuSeparator", "splitButton" };
		internal static readonly string[] ButtonGroup = { "button", "toggleButton", "gallery", "menu", "splitButton" };
		internal static readonly string[] Qat = { "button", "toggleButton", "checkBox", "labelControl", "separator", "editBox", "comboBox", "dropDown", "gallery", "menu", "splitButton", "buttonGroup", "box" };
	}

	/// <summary>
	/// A tab of the ribbon: the root of a ribbon tree, holding groups.
	/// </summary>
	public class OBDELIXRibbonTab : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonTab() : base(new string[] { "group" }, 0, false) { }
		public OBDELIXRibbonTab(IContainer container) : this() { container.Add(this); }

		public override string XmlType { get { return "tab"; } }

		[Editor(DesignTypes.Name + "OBDELIXRibbonCollectionEditor" + DesignTypes.Assembly, DesignTypes.UITypeEditor)]
		public override OBDELIXRibbonControlCollection Controls
		{
			get { return base.Controls; }
			set { base.Controls = value; }
		}
	}

	public class OBDELIXRibbonQuickAccessToolbar : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonQuickAccessToolbar() : base(RibbonContent.Qat, 0, false) { }
		public OBDELIXRibbonQuickAccessToolbar(IContainer container) : this() { container.Add(this); }

		public override string XmlType { get { return "qat"; } }

		[Editor(DesignTypes.Name + "OBDELIXRibbonCollectionEditor" + DesignTypes.Assembly, DesignTypes.UITypeEditor)]
		public override OBDELIXRibbonControlCollection Controls
		{
			get { return base.Controls; }
			set { base.Controls = value; }
		}
	}

	public class OBDELIXRibbonOfficeMenu : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonOfficeMenu() : base(RibbonContent.Menu, 0, false) { }
		public OBDELIXRibbonOfficeMenu(IContainer container) : this() { container.Add(this); }

		public override string XmlType { get { return "officeMenu"; } }

		[Editor(DesignTypes.Name + "OBDELIXRibbonCollectionEditor" + DesignTypes.Assembly, DesignTypes.UITypeEditor)]
		public override OBDELIXRibbonControlCollection Controls
		{
			get { return base.Controls; }
			set { base.Controls = value; }
		}
	}

	/// <summary>
	/// Repurposes a built-in control of the host, named by its Id.
	/// </summary>
	public class OBDELIXRibbonCommand : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonCommand() { }
		public OBDELIXRibbonCommand(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "command"; } }
	}

	public class OBDELIXRibbonGroup : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonGroup() : base(RibbonContent.Group, 0, false) { }
		public OBDELIXRibbonGroup(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "group"; } }
	}

	public class OBDELIXRibbonBox : OBDELIXRibbonCustomControl
	{
		private OBDELIXRibbonXBoxStyle boxStyle = OBDELIXRibbonXBoxStyle.Horizontal;

		public OBDELIXRibbonBox() : base(RibbonContent.Box, 0, false) { }
		public OBDELIXRibbonBox(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "box"; } }

		[DefaultValue(OBDELIXRibbonXBoxStyle.Horizontal)]
		public OBDELIXRibbonXBoxStyle BoxStyle { get { return boxStyle; } set { boxStyle = value; } }
	}

	public class OBDELIXRibbonButtonGroup : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonButtonGroup() : base(RibbonContent.ButtonGroup, 0, false) { }
		public OBDELIXRibbonButtonGroup(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "buttonGroup"; } }
	}

	public class OBDELIXRibbonMenu : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonMenu() : base(RibbonContent.Menu, 0, false) { }
		public OBDELIXRibbonMenu(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "menu"; } }
	}

	/// <summary>
	/// A button; a ToggleButton keeps its Pressed state.
	/// </summary>
	public class OBDELIXRibbonButton : OBDELIXRibbonCustomControl
	{
		private bool toggleButton = false;

		public OBDELIXRibbonButton() { }
		public OBDELIXRibbonButton(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return toggleButton ? "toggleButton" : "button"; } }

		[DefaultValue(false)]
		public bool ToggleButton { get { return toggleButton; } set { toggleButton = value; } }
	}

	/// <summary>
	/// A button with a menu, its one child control.
	/// </summary>
	public class OBDELIXRibbonSplitButton : OBDELIXRibbonCustomControl
	{
		private bool toggleButton = false;

		public OBDELIXRibbonSplitButton() : base(new string[] { "menu" }, 1, false) { }
		public OBDELIXRibbonSplitButton(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "splitButton"; } }

		[DefaultValue(false)]
		public bool ToggleButton { get { return toggleButton; } set { toggleButton = value; } }
	}

	public class OBDELIXRibbonCheckBox : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonCheckBox() { }
		public OBDELIXRibbonCheckBox(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "checkBox"; } }
	}

	public class OBDELIXRibbonLabel : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonLabel() { }
		public OBDELIXRibbonLabel(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "labelControl"; } }
	}

	public class OBDELIXRibbonSeparator : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonSeparator() { }
		public OBDELIXRibbonSeparator(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "separator"; } }
	}

	public class OBDELIXRibbonMenuSeparator : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonMenuSeparator() { }
		public OBDELIXRibbonMenuSeparator(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "menuSeparator"; } }
	}

	/// <summary>
	/// The launcher at the corner of a group: one button.
	/// </summary>
	public class OBDELIXRibbonDialogBoxLauncher : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonDialogBoxLauncher() : base(new string[] { "button" }, 1, false) { }
		public OBDELIXRibbonDialogBoxLauncher(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "dialogBoxLauncher"; } }
	}

	/// <summary>
	/// An entry of the Items of a drop-down, combo box or gallery.
	/// </summary>
	public class OBDELIXRibbonItem : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonItem() { }
		public OBDELIXRibbonItem(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "item"; } }
	}

	/// <summary>
	/// A gallery: a grid of Items, with buttons below them.
	/// </summary>
	public class OBDELIXRibbonGallery : OBDELIXRibbonCustomControl
	{
		private int rows = 0;
		private int columns = 0;
		private int itemWidth = -1;
		private int itemHeight = -1;
		private bool showItemCaption = true;

		public OBDELIXRibbonGallery() : base(new string[] { "button" }, 0, true) { }
		public OBDELIXRibbonGallery(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "gallery"; } }

		[DefaultValue(0)]
		public int Rows { get { return rows; } set { rows = value; } }
		[DefaultValue(0)]
		public int Columns { get { return columns; } set { columns = value; } }
		/// <summary>-1 leaves the width to the host.</summary>
		[DefaultValue(-1)]
		public int ItemWidth { get { return itemWidth; } set { itemWidth = value; } }
		/// <summary>-1 leaves the height to the host.</summary>
		[DefaultValue(-1)]
		public int ItemHeight { get { return itemHeight; } set { itemHeight = value; } }
		[DefaultValue(true)]
		public bool ShowItemCaption { get { return showItemCaption; } set { showItemCaption = value; } }
	}

	public class OBDELIXRibbonDropDown : OBDELIXRibbonCustomControl
	{
		private string sizeString = string.Empty;
		private bool showItemCaption = true;

		public OBDELIXRibbonDropDown() : base(null, 0, true) { }
		public OBDELIXRibbonDropDown(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "dropDown"; } }

		/// <summary>A text as wide as the control should be.</summary>
		[DefaultValue("")]
		public string SizeString { get { return sizeString; } set { sizeString = value == null ? string.Empty : value; } }
		[DefaultValue(true)]
		public bool ShowItemCaption { get { return showItemCaption; } set { showItemCaption = value; } }
	}

	/// <summary>
	/// What combo boxes and edit boxes share.
	/// </summary>
	public abstract class OBDELIXRibbonCustomComboBox : OBDELIXRibbonCustomControl
	{
		private string sizeString = string.Empty;
		private int maxLength = 0;

		protected OBDELIXRibbonCustomComboBox(bool hasItems) : base(null, 0, hasItems) { }

		[DefaultValue("")]
		public string SizeString { get { return sizeString; } set { sizeString = value == null ? string.Empty : value; } }
		/// <summary>The most characters the text may have; 0 for no limit.</summary>
		[DefaultValue(0)]
		public int MaxLength { get { return maxLength; } set { maxLength = value; } }
	}

	public class OBDELIXRibbonComboBox : OBDELIXRibbonCustomComboBox
	{
		public OBDELIXRibbonComboBox() : base(true) { }
		public OBDELIXRibbonComboBox(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "comboBox"; } }
	}

	public class OBDELIXRibbonEditBox : OBDELIXRibbonCustomComboBox
	{
		public OBDELIXRibbonEditBox() : base(false) { }
		public OBDELIXRibbonEditBox(IContainer container) : this() { container.Add(this); }
		public override string XmlType { get { return "editBox"; } }
	}
}
