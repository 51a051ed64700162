/*
 * Edits the controls nested under an ADXRibbonTab, ADXRibbonOfficeMenu or
 * ADXRibbonQuickAccessToolbar as a tree and, for a tab, mirrors changes into a COM preview hosted
 * in the top panel. OnEditValueChanged builds the tree from the edited component and its Items,
 * recursing through ProcessSubNodes; each node's Tag is a ListItem wrapping its control. The add,
 * delete, move and drag-drop handlers change the tree, the controls' collections and the preview
 * together, while property edits reach the preview through ComponentChanged and UpdateProps.
 * UpdateEnabled decides what may be added under the selected node, and each context menu entry is
 * matched to a toolbar button by position.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// Tree-based collection editor form for ribbon controls; ComVisible(false) keeps the class out
	/// of COM type export.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXRibbonEditorForm : ADXCustomTreeViewCollectionEditor.ADXCustomCollectionForm
	{
		/// <summary>
		/// Holds the 16x16 icon strip shared by the toolbar, the tree nodes and the owner-drawn
		/// menu entries. SetImage and the toolbar's ImageIndex values both index into it, so index
		/// 3 is the icon of the Button toolbar button and also of every ADXRibbonButton node.
		/// </summary>
		private System.Windows.Forms.ImageList imageList1;
		/// <summary>
		/// Context menu of the tree. Entry N stands for toolbar button N, because menuItem_Click
		/// and menuItem_DrawItem look up topToolBar.Buttons by the entry's Index, and UpdateEnabled
		/// enables both by the same numbers.
		/// </summary>
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem buttonMenuItem;
		private System.Windows.Forms.MenuItem comboMenuItem;
		private System.Windows.Forms.MenuItem deleteMenuItem;
		private System.Windows.Forms.MenuItem upMenuItem;
		private System.Windows.Forms.MenuItem downMenuItem;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		/// <summary>
		/// Its add, delete and style buttons keep a fixed order whose positions are hard-coded in
		/// UpdateEnabled (0 group, 4 button, 18 delete and so on) and mirrored by contextMenu.
		/// </summary>
		private System.Windows.Forms.ToolBar topToolBar;
		private System.Windows.Forms.ToolBarButton deleteButton;
		private System.Windows.Forms.MenuItem dropdownMenuItem;
		private System.Windows.Forms.MenuItem menuMenuItem;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton moveupButton;
		private System.Windows.Forms.ToolBarButton movedownButton;
		private System.Windows.Forms.ToolBarButton groupButton;
		private System.Windows.Forms.ToolBarButton boxButton;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ToolBarButton buttonButton;
		private System.Windows.Forms.ToolBarButton splitButton;
		private System.Windows.Forms.ToolBarButton labelButton;
		private System.Windows.Forms.ToolBarButton checkboxButton;
		private System.Windows.Forms.ToolBarButton editboxButton;
		private System.Windows.Forms.ToolBarButton comboboxButton;
		private System.Windows.Forms.ToolBarButton dropdownButton;
		private System.Windows.Forms.ToolBarButton galleryButton;
		private System.Windows.Forms.ToolBarButton menuButton;
		private System.Windows.Forms.ToolBarButton toolBarButton15;
		private System.Windows.Forms.ToolBarButton sepButton;
		private System.Windows.Forms.ToolBarButton menusepButton;
		private System.Windows.Forms.ToolBarButton launcherButton;
		private System.Windows.Forms.ToolBarButton toolBarButton19;
		private System.Windows.Forms.ToolBarButton buttonGroupButton;
		private System.Windows.Forms.MenuItem groupMenuItem;
		private System.Windows.Forms.MenuItem boxMenuItem;
		private System.Windows.Forms.MenuItem buttonGroupMenuItem;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem splitMenuItem;
		private System.Windows.Forms.MenuItem labelMenuItem;
		private System.Windows.Forms.MenuItem checkMenuItem;
		private System.Windows.Forms.MenuItem editMenuItem;
		private System.Windows.Forms.MenuItem galleryMenuItem;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem sepMenuItem;
		private System.Windows.Forms.MenuItem menusepMenuItem;
		private System.Windows.Forms.MenuItem launcherMenuItem;
		/// <summary>
		/// Drop-down of styleButton with three entries; styleMenu_Click uses the chosen entry's
		/// index to pick the style value sent to the preview.
		/// </summary>
		private System.Windows.Forms.ContextMenu styleContextMenu;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.ToolBarButton styleButton;
		private System.Windows.Forms.ToolBarButton styleSepButton;

		/// <summary>
		/// Container that owns imageList1 and is disposed with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// COM preview object. It is null until CreateDesigner succeeds, and null again after
		/// DestroyDesigner or a failed creation; most preview calls check it for null, so the tree
		/// editor keeps working without a preview.
		/// </summary>
		private IADXRibbon ribbonDesigner = null;
		/// <summary>
		/// Panel height computed in DoBarResize and reapplied by RestoreSettings; it stays 0 until
		/// DoBarResize runs for a tab.
		/// </summary>
		private int topPanelHeight;
		/// <summary>
		/// Event sink connected to ribbonDesigner in CreateDesigner and disposed in DestroyDesigner
		/// before the preview is torn down.
		/// </summary>
		private DesignerEvents_SinkHelper designerEvents;
		/// <summary>
		/// One-based position of the checked styleContextMenu entry, kept in the range 1 to 3; the
		/// style toolbar button advances it and styleMenu_Click resets it from the chosen entry.
		/// </summary>
		private int currentStyle = 1;
		/// <summary>
		/// Cleared by DoControlSelect while it moves the tree selection, so UpdateEnabled does not
		/// send that selection back to the preview through SelectControl.
		/// </summary>
		private bool allowSelection = true;

		/// <summary>
		/// Builds the same controls as the parameterless constructor, passing the owning collection
		/// editor to the base form.
		/// </summary>
		public ADXRibbonEditorForm(ADXCustomTreeViewCollectionEditor editor) : 
			  base(editor)
		{
			InitializeComponent();
		}

		/// <summary>
		/// Builds the form through the base parameterless constructor, without an editor.
		/// </summary>
		public ADXRibbonEditorForm() : 
			base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Disposing the components container also disposes imageList1, which was created in it;
		/// the base form handles the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the menus, toolbar and image list and wires their handlers. The two AddRange
		/// lists must keep the same order, because each context menu entry's Index is used as a
		/// position in topToolBar.Buttons: entry 18 (Delete) resolves to deleteButton and entry 20
		/// (Move Up) to moveupButton. Separator entries ("-") have no Click handler and are not
		/// owner-drawn. Every other entry starts disabled until UpdateEnabled turns it on. The
		/// toolbar starts docked at the bottom of topPanel, and CreateDesigner re-docks it at the
		/// top when the edited component is not a tab.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ADXRibbonEditorForm));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.groupMenuItem = new System.Windows.Forms.MenuItem();
			this.boxMenuItem = new System.Windows.Forms.MenuItem();
			this.buttonGroupMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.buttonMenuItem = new System.Windows.Forms.MenuItem();
			this.splitMenuItem = new System.Windows.Forms.MenuItem();
			this.labelMenuItem = new System.Windows.Forms.MenuItem();
			this.checkMenuItem = new System.Windows.Forms.MenuItem();
			this.editMenuItem = new System.Windows.Forms.MenuItem();
			this.comboMenuItem = new System.Windows.Forms.MenuItem();
			this.dropdownMenuItem = new System.Windows.Forms.MenuItem();
			this.galleryMenuItem = new System.Windows.Forms.MenuItem();
			this.menuMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.sepMenuItem = new System.Windows.Forms.MenuItem();
			this.menusepMenuItem = new System.Windows.Forms.MenuItem();
			this.launcherMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.deleteMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.upMenuItem = new System.Windows.Forms.MenuItem();
			this.downMenuItem = new System.Windows.Forms.MenuItem();
			this.topToolBar = new System.Windows.Forms.ToolBar();
			this.groupButton = new System.Windows.Forms.ToolBarButton();
			this.boxButton = new System.Windows.Forms.ToolBarButton();
			this.buttonGroupButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
			this.buttonButton = new System.Windows.Forms.ToolBarButton();
			this.splitButton = new System.Windows.Forms.ToolBarButton();
			this.labelButton = new System.Windows.Forms.ToolBarButton();
			this.checkboxButton = new System.Windows.Forms.ToolBarButton();
			this.editboxButton = new System.Windows.Forms.ToolBarButton();
			this.comboboxButton = new System.Windows.Forms.ToolBarButton();
			this.dropdownButton = new System.Windows.Forms.ToolBarButton();
			this.galleryButton = new System.Windows.Forms.ToolBarButton();
			this.menuButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton15 = new System.Windows.Forms.ToolBarButton();
			this.sepButton = new System.Windows.Forms.ToolBarButton();
			this.menusepButton = new System.Windows.Forms.ToolBarButton();
			this.launcherButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton19 = new System.Windows.Forms.ToolBarButton();
			this.deleteButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.moveupButton = new System.Windows.Forms.ToolBarButton();
			this.movedownButton = new System.Windows.Forms.ToolBarButton();
			this.styleSepButton = new System.Windows.Forms.ToolBarButton();
			this.styleButton = new System.Windows.Forms.ToolBarButton();
			this.styleContextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// addButton
			// 
			this.addButton.Name = "addButton";
			// 
			// cancelButton
			// 
			this.cancelButton.Name = "cancelButton";
			// 
			// addDownButton
			// 
			this.addDownButton.Name = "addDownButton";
			// 
			// listBox
			// 
			this.listBox.Name = "listBox";
			// 
			// propertyBrowser
			// 
			this.propertyBrowser.Name = "propertyBrowser";
			// 
			// downButton
			// 
			this.downButton.Name = "downButton";
			// 
			// okButton
			// 
			this.okButton.Name = "okButton";
			// 
			// helpButton
			// 
			this.helpButton.Name = "helpButton";
			// 
			// membersLabel
			// 
			this.membersLabel.Name = "membersLabel";
			// 
			// propertiesLabel
			// 
			this.propertiesLabel.Name = "propertiesLabel";
			// 
			// upButton
			// 
			this.upButton.Name = "upButton";
			// 
			// removeButton
			// 
			this.removeButton.Name = "removeButton";
			// 
			// groupBox1
			// 
			this.groupBox1.Name = "groupBox1";
			// 
			// topPanel
			// 
			this.topPanel.BackColor = System.Drawing.SystemColors.Control;
			this.topPanel.Controls.Add(this.topToolBar);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(665, 28);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.Images.AddStrip(System.Drawing.Image.FromStream(resources.GetStream("imageList1.ImageStrip")));
			this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.groupMenuItem,
			this.boxMenuItem,
			this.buttonGroupMenuItem,
			this.menuItem6,
			this.buttonMenuItem,
			this.splitMenuItem,
			this.labelMenuItem,
			this.checkMenuItem,
			this.editMenuItem,
			this.comboMenuItem,
			this.dropdownMenuItem,
			this.galleryMenuItem,
			this.menuMenuItem,
			this.menuItem5,
			this.sepMenuItem,
			this.menusepMenuItem,
			this.launcherMenuItem,
			this.menuItem1,
			this.deleteMenuItem,
			this.menuItem2,
			this.upMenuItem,
			this.downMenuItem});
			// 
			// groupMenuItem
			// 
			this.groupMenuItem.Enabled = false;
			this.groupMenuItem.Index = 0;
			this.groupMenuItem.OwnerDraw = true;
			this.groupMenuItem.Text = "Group";
			this.groupMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.groupMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.groupMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// boxMenuItem
			// 
			this.boxMenuItem.Enabled = false;
			this.boxMenuItem.Index = 1;
			this.boxMenuItem.OwnerDraw = true;
			this.boxMenuItem.Text = "Box";
			this.boxMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.boxMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.boxMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// buttonGroupMenuItem
			// 
			this.buttonGroupMenuItem.Enabled = false;
			this.buttonGroupMenuItem.Index = 2;
			this.buttonGroupMenuItem.OwnerDraw = true;
			this.buttonGroupMenuItem.Text = "Button Group";
			this.buttonGroupMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.buttonGroupMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.buttonGroupMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 3;
			this.menuItem6.Text = "-";
			// 
			// buttonMenuItem
			// 
			this.buttonMenuItem.Enabled = false;
			this.buttonMenuItem.Index = 4;
			this.buttonMenuItem.OwnerDraw = true;
			this.buttonMenuItem.Text = "Button";
			this.buttonMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.buttonMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.buttonMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// splitMenuItem
			// 
			this.splitMenuItem.Enabled = false;
			this.splitMenuItem.Index = 5;
			this.splitMenuItem.OwnerDraw = true;
			this.splitMenuItem.Text = "Split Button";
			this.splitMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.splitMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.splitMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// labelMenuItem
			// 
			this.labelMenuItem.Enabled = false;
			this.labelMenuItem.Index = 6;
			this.labelMenuItem.OwnerDraw = true;
			this.labelMenuItem.Text = "Label";
			this.labelMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.labelMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.labelMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// checkMenuItem
			// 
			this.checkMenuItem.Enabled = false;
			this.checkMenuItem.Index = 7;
			this.checkMenuItem.OwnerDraw = true;
			this.checkMenuItem.Text = "Check Box";
			this.checkMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.checkMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.checkMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// editMenuItem
			// 
			this.editMenuItem.Enabled = false;
			this.editMenuItem.Index = 8;
			this.editMenuItem.OwnerDraw = true;
			this.editMenuItem.Text = "Edit Box";
			this.editMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.editMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.editMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// comboMenuItem
			// 
			this.comboMenuItem.Enabled = false;
			this.comboMenuItem.Index = 9;
			this.comboMenuItem.OwnerDraw = true;
			this.comboMenuItem.Text = "Combo Box";
			this.comboMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.comboMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.comboMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// dropdownMenuItem
			// 
			this.dropdownMenuItem.Enabled = false;
			this.dropdownMenuItem.Index = 10;
			this.dropdownMenuItem.OwnerDraw = true;
			this.dropdownMenuItem.Text = "Drop Down";
			this.dropdownMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.dropdownMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.dropdownMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// galleryMenuItem
			// 
			this.galleryMenuItem.Enabled = false;
			this.galleryMenuItem.Index = 11;
			this.galleryMenuItem.OwnerDraw = true;
			this.galleryMenuItem.Text = "Gallery";
			this.galleryMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.galleryMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.galleryMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menuMenuItem
			// 
			this.menuMenuItem.Enabled = false;
			this.menuMenuItem.Index = 12;
			this.menuMenuItem.OwnerDraw = true;
			this.menuMenuItem.Text = "Menu";
			this.menuMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.menuMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.menuMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 13;
			this.menuItem5.Text = "-";
			// 
			// sepMenuItem
			// 
			this.sepMenuItem.Enabled = false;
			this.sepMenuItem.Index = 14;
			this.sepMenuItem.OwnerDraw = true;
			this.sepMenuItem.Text = "Separator";
			this.sepMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.sepMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.sepMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menusepMenuItem
			// 
			this.menusepMenuItem.Enabled = false;
			this.menusepMenuItem.Index = 15;
			this.menusepMenuItem.OwnerDraw = true;
			this.menusepMenuItem.Text = "Menu Separator";
			this.menusepMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.menusepMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.menusepMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// launcherMenuItem
			// 
			this.launcherMenuItem.Enabled = false;
			this.launcherMenuItem.Index = 16;
			this.launcherMenuItem.OwnerDraw = true;
			this.launcherMenuItem.Text = "Dialog Box Launcher";
			this.launcherMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.launcherMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.launcherMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 17;
			this.menuItem1.Text = "-";
			// 
			// deleteMenuItem
			// 
			this.deleteMenuItem.Enabled = false;
			this.deleteMenuItem.Index = 18;
			this.deleteMenuItem.OwnerDraw = true;
			this.deleteMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.deleteMenuItem.Text = "Delete";
			this.deleteMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.deleteMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.deleteMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 19;
			this.menuItem2.Text = "-";
			// 
			// upMenuItem
			// 
			this.upMenuItem.Enabled = false;
			this.upMenuItem.Index = 20;
			this.upMenuItem.OwnerDraw = true;
			this.upMenuItem.Text = "Move Up";
			this.upMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.upMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.upMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// downMenuItem
			// 
			this.downMenuItem.Enabled = false;
			this.downMenuItem.Index = 21;
			this.downMenuItem.OwnerDraw = true;
			this.downMenuItem.Text = "Move Down";
			this.downMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.downMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.downMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// topToolBar
			// 
			this.topToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.topToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
			this.groupButton,
			this.boxButton,
			this.buttonGroupButton,
			this.toolBarButton4,
			this.buttonButton,
			this.splitButton,
			this.labelButton,
			this.checkboxButton,
			this.editboxButton,
			this.comboboxButton,
			this.dropdownButton,
			this.galleryButton,
			this.menuButton,
			this.toolBarButton15,
			this.sepButton,
			this.menusepButton,
			this.launcherButton,
			this.toolBarButton19,
			this.deleteButton,
			this.toolBarButton1,
			this.moveupButton,
			this.movedownButton,
			this.styleSepButton,
			this.styleButton});
			this.topToolBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.topToolBar.DropDownArrows = true;
			this.topToolBar.ImageList = this.imageList1;
			this.topToolBar.Location = new System.Drawing.Point(0, 0);
			this.topToolBar.Name = "topToolBar";
			this.topToolBar.ShowToolTips = true;
			this.topToolBar.Size = new System.Drawing.Size(665, 28);
			this.topToolBar.TabIndex = 0;
			this.topToolBar.Wrappable = false;
			this.topToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.topToolBar_ButtonClick);
			// 
			// groupButton
			// 
			this.groupButton.ImageIndex = 0;
			this.groupButton.ToolTipText = "ADXRibbonGroup";
			// 
			// boxButton
			// 
			this.boxButton.ImageIndex = 1;
			this.boxButton.ToolTipText = "ADXRibbonBox";
			// 
			// buttonGroupButton
			// 
			this.buttonGroupButton.ImageIndex = 2;
			this.buttonGroupButton.ToolTipText = "ADXRibbonButtonGroup";
			// 
			// toolBarButton4
			// 
			this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// buttonButton
			// 
			this.buttonButton.ImageIndex = 3;
			this.buttonButton.ToolTipText = "ADXRibbonButton";
			// 
			// splitButton
			// 
			this.splitButton.ImageIndex = 4;
			this.splitButton.ToolTipText = "ADXRibbonSplitButton";
			// 
			// labelButton
			// 
			this.labelButton.ImageIndex = 5;
			this.labelButton.ToolTipText = "ADXRibbonLabel";
			// 
			// checkboxButton
			// 
			this.checkboxButton.ImageIndex = 6;
			this.checkboxButton.ToolTipText = "ADXRibbonCheckBox";
			// 
			// editboxButton
			// 
			this.editboxButton.ImageIndex = 7;
			this.editboxButton.ToolTipText = "ADXRibbonEditBox";
			// 
			// comboboxButton
			// 
			this.comboboxButton.ImageIndex = 8;
			this.comboboxButton.ToolTipText = "ADXRibbonComboBox";
			// 
			// dropdownButton
			// 
			this.dropdownButton.ImageIndex = 9;
			this.dropdownButton.ToolTipText = "ADXRibbonDropDown";
			// 
			// galleryButton
			// 
			this.galleryButton.ImageIndex = 10;
			this.galleryButton.ToolTipText = "ADXRibbonGallery";
			// 
			// menuButton
			// 
			this.menuButton.ImageIndex = 11;
			this.menuButton.ToolTipText = "ADXRibbonMenu";
			// 
			// toolBarButton15
			// 
			this.toolBarButton15.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// sepButton
			// 
			this.sepButton.ImageIndex = 12;
			this.sepButton.ToolTipText = "ADXRibbonSeparator";
			// 
			// menusepButton
			// 
			this.menusepButton.ImageIndex = 13;
			this.menusepButton.ToolTipText = "ADXRibbonMenuSeparator";
			// 
			// launcherButton
			// 
			this.launcherButton.ImageIndex = 14;
			this.launcherButton.ToolTipText = "ADXRibbonDialogBoxLauncher";
			// 
			// toolBarButton19
			// 
			this.toolBarButton19.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// deleteButton
			// 
			this.deleteButton.ImageIndex = 15;
			this.deleteButton.ToolTipText = "Delete";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButton1.Visible = false;
			// 
			// moveupButton
			// 
			this.moveupButton.ImageIndex = 8;
			this.moveupButton.ToolTipText = "Move Up";
			this.moveupButton.Visible = false;
			// 
			// movedownButton
			// 
			this.movedownButton.ImageIndex = 9;
			this.movedownButton.ToolTipText = "Move Down";
			this.movedownButton.Visible = false;
			// 
			// styleSepButton
			// 
			this.styleSepButton.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// styleButton
			// 
			this.styleButton.DropDownMenu = this.styleContextMenu;
			this.styleButton.ImageIndex = 21;
			this.styleButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.styleButton.ToolTipText = "Style";
			// 
			// styleContextMenu
			// 
			this.styleContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.menuItem3,
			this.menuItem4,
			this.menuItem7});
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 0;
			this.menuItem3.Text = "Office 2003";
			this.menuItem3.Click += new System.EventHandler(this.styleMenu_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.Text = "Office XP";
			this.menuItem4.Click += new System.EventHandler(this.styleMenu_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 2;
			this.menuItem7.Text = "Office 2000";
			this.menuItem7.Click += new System.EventHandler(this.styleMenu_Click);
			// 
			// ADXRibbonEditorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Icon = new System.Drawing.Icon(resources.GetStream("$this.Icon"));
			this.Name = "ADXRibbonEditorForm";
			this.Load += new System.EventHandler(this.ADXTreeViewEditorForm_Load);
			this.topPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// When editing a tab, reapplies the panel height last computed by DoBarResize. It then
		/// moves the table layout to sit just under the panel, keeping its bottom edge in place,
		/// and finally restores the saved form size.
		/// </summary>
		protected override void RestoreSettings()
		{
			if (this.Context.Instance is ADXRibbonTab)
			{
				this.topPanel.Height = this.topPanelHeight;
				// heightDelta is the old top minus the new top, so adding it to Height keeps the
				// bottom edge fixed. With Top 50, panel height 144 and originalTableShift 6, the
				// new Top is 150, heightDelta is -100 and the table becomes 100 pixels shorter.
				int heightDelta = overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);

				overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
				overArchingTableLayoutPanel.Height += heightDelta;
			}

			this.RestoreSize();
		}

		/// <summary>
		/// For a tab, sizes the panel to the given height plus one toolbar button row and a 6-pixel
		/// margin. It stores the result for RestoreSettings and shifts the table layout the same
		/// way RestoreSettings does. The width is not used, and for other edited components the
		/// layout is left unchanged.
		/// </summary>
		internal override void DoBarResize(int width, int height)
		{
			if (this.Context.Instance is ADXRibbonTab)
			{
				// Example: a height of 100 with a 22-pixel button row gives 100 + 22 + 6 = 128.
				this.topPanelHeight = height + this.topToolBar.Buttons[0].Rectangle.Height + 6;
				this.topPanel.Height = this.topPanelHeight;
				int heightDelta = overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);

				overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
				overArchingTableLayoutPanel.Height += heightDelta;
			}
		}

		/// <summary>
		/// Searches the tree for the node whose control Id matches controlID and returns the first
		/// match, or null. It checks every node of one level before recursing into each node's
		/// children in order. Nodes whose value is not an IADXRibbonComponent are compared using an
		/// empty Id.
		/// </summary>
		protected TreeNode FindNode(string controlID, TreeNodeCollection collection)
		{
			TreeNode targetNode = null;
			for (int i = 0; i < collection.Count; i++)
			{
				if (collection[i] != null)
				{
					string currentNodeID = string.Empty;
					// Assumes every node's Tag is a ListItem, as every node-building method in
					// this form sets it.
					object obj = ((ListItem)collection[i].Tag).Value;
					if (obj is IADXRibbonComponent)
					{
						currentNodeID = (obj as IADXRibbonComponent).Id;
					}
					if (Globals.CompareADXStrings(controlID, currentNodeID))
					{
						targetNode = collection[i];
						break;
					}
				}
			}

			// The subtrees are searched only when no node at this level matched, so a match nearer
			// the top wins over one deeper in an earlier branch.
			if (targetNode == null)
			{
				for (int i = 0; i < collection.Count; i++)
				{
					// Only nodes that have children are recursed into.
					if (collection[i] != null && collection[i].Nodes != null && collection[i].Nodes.Count > 0)
					{
						targetNode = FindNode(controlID, collection[i].Nodes);
						if (targetNode != null)
						{
							break;
						}
					}
				}
			}

			return targetNode;
		}

		/// <summary>
		/// Selects the node of the given control Id, expands its parent so the node is visible, and
		/// refreshes the command states. An unknown Id leaves the selection unchanged.
		/// </summary>
		internal override void DoControlSelect(string controlID)
		{
			// While this flag is false, UpdateEnabled skips Tabs.SelectControl, so this selection
			// is not pushed back to the preview. The finally block restores the flag even if the
			// search or the selection throws.
			this.allowSelection = false;
			try
			{
				TreeNode foundNode = this.FindNode(controlID, this.listBox.Nodes);
				if (foundNode != null)
				{
					this.listBox.SelectedNode = foundNode;
					if (foundNode.Parent != null)
					{
						foundNode.Parent.Expand();
					}
					this.UpdateEnabled();
				}
			}
			finally
			{
				this.allowSelection = true;
			}
		}

		/// <summary>
		/// Creates the COM preview once and hosts it in topPanel by passing the panel's window
		/// handle. It then connects the event sink and lays out the panel. A second call while a
		/// preview exists does nothing.
		/// </summary>
		internal override void CreateDesigner()
		{
			if (this.ribbonDesigner == null)
			{
				try
				{
					// CreateObject throws for an unregistered ProgID; the catch below shows why, and
					// the editor then runs without a preview.
					object ribbonType = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTODesign.AdxRibbon");
					if (ribbonType != null)
					{
						// A COM object that does not implement IADXRibbon gives null here, so the
						// next call throws and the catch below hides the panel.
						this.ribbonDesigner = ribbonType as IADXRibbon;
						this.ribbonDesigner.CreateRibbon(this.topPanel.Handle.ToInt32());
						// The sink is created after CreateRibbon, so it connects to a preview that
						// already has its window.
						this.designerEvents = new DesignerEvents_SinkHelper(this);
						this.designerEvents.ConnectTo(this.ribbonDesigner);

                        // A tab gets a fixed 144-pixel panel for the preview. The table layout is
                        // moved below the panel with its bottom edge kept in place, using the same
                        // arithmetic as RestoreSettings.
                        if (this.Context.Instance is ADXRibbonTab)
						{
							this.topPanel.Height = 144;
							int heightDelta = overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);

							overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
							overArchingTableLayoutPanel.Height += heightDelta;
						}
                        else
                        {
							// For other components the panel keeps its height, the toolbar moves
							// to the panel's top edge, and the panel is brought to the front of
							// the z-order.
							int heightDelta = overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);

							overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
							overArchingTableLayoutPanel.Height += heightDelta;
							this.topToolBar.Dock = DockStyle.Top;
							this.topPanel.BringToFront();
                        }

						this.topPanel.Visible = true ;
					}
				}
				catch (System.Exception ex)
				{
					// The failure is shown to the user and the editor continues without a preview.
					// Any partly created object is released, so ribbonDesigner is null again.
					MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.topPanel.Visible = false;
					if (this.ribbonDesigner != null)
					{
						if (Marshal.IsComObject(this.ribbonDesigner)) Marshal.ReleaseComObject(this.ribbonDesigner);
						this.ribbonDesigner = null;
					}
				}
			}
		}

		/// <summary>
		/// Returns the fixed identifier string this form supplies through the DesignerID override.
		/// </summary>
		internal override string DesignerID()
		{
			return "RibbonControlsDesigner";
		}

		/// <summary>
		/// Tears the preview down in a fixed order: the event sink is disposed, the ribbon is
		/// destroyed, then the COM reference is released. Clearing the field makes later calls skip
		/// the preview and lets CreateDesigner build a new one. Nothing happens when no preview
		/// exists.
		/// </summary>
		internal override void DestroyDesigner()
		{
			if (this.ribbonDesigner != null)
			{
				this.designerEvents.Dispose();

				this.ribbonDesigner.DestroyRibbon();

				if (Marshal.IsComObject(this.ribbonDesigner)) Marshal.ReleaseComObject(this.ribbonDesigner);
				this.ribbonDesigner = null;
			}
		}

		/// <summary>
		/// Adds one tree node under parent for each control in children, recursing depth-first into
		/// each control's own Controls, so grandchildren are added before the next sibling. Each
		/// control is recorded in originalItems, so that ComponentChanged can mark the editor dirty
		/// when it changes. With a preview, each control is also added there under its owner's Id
		/// and given its properties.
		/// </summary>
		private void ProcessSubNodes(TreeNode parent, ADXRibbonControlCollection children)
		{
			// Create a node.
			TreeNode node;
			ListItem item;
			ADXRibbonCustomControl adxCtrl;
			for (int i = 0; i < children.Count; i++)
			{
				adxCtrl = children[i];
				node = new TreeNode();
				item = new ListItem(adxCtrl);
				node.Tag = item;
				node.ImageIndex = this.SetImage(adxCtrl);
				node.SelectedImageIndex = node.ImageIndex;
                // A control without a caption is shown by its site name.
                if (adxCtrl.AsRibbon.Caption != string.Empty)
                {
					node.Text = adxCtrl.AsRibbon.Caption;
                }
                else
                {
					node.Text = adxCtrl.Site.Name;
				}
				parent.Nodes.Add(node);
				this.originalItems.Add(adxCtrl);

				if (this.ribbonDesigner != null)
				{
					// AddControl takes the type, the parent's Id, the control's Id and the
					// caption. The parent must already exist in the preview, which the recursion
					// guarantees by adding each parent before its children.
					this.ribbonDesigner.Tabs.AddControl(this.GetRibbonType(adxCtrl), adxCtrl.Collection.Owner.AsRibbon.Id, adxCtrl.AsRibbon.Id, adxCtrl.AsRibbon.Caption);
					this.SynchronizeProps(adxCtrl);
				}

				if (adxCtrl.AsRibbon.Controls != null && adxCtrl.AsRibbon.Controls.Count > 0)
				{
					this.ProcessSubNodes(node, adxCtrl.AsRibbon.Controls);
				}
			}
		}

		/// <summary>
		/// Maps the control's XmlType string to the preview's control type using an exact,
		/// case-sensitive switch. "toggleButton" and "button" share ctRibbonButton, and any
		/// unlisted name, "Button" included, gives ctNone.
		/// </summary>
		private ADXControlType GetRibbonType(ADXRibbonCustomControl control)
		{
			switch (control.AsRibbon.XmlType)
			{
				case "tab": 
					return ADXControlType.ctTab;
				case "group":
					return ADXControlType.ctRibbonGroup;
				case "toggleButton":
					return ADXControlType.ctRibbonButton;
				case "button":
					return ADXControlType.ctRibbonButton;
				case "checkBox":
					return ADXControlType.ctRibbonCheckBox;
				case "labelControl":
					return ADXControlType.ctRibbonLabel;
				case "separator":
					return ADXControlType.ctRibbonSeparator;
				case "editBox":
					return ADXControlType.ctRibbonEditBox;
				case "item":
					return ADXControlType.ctRibbonItem;
				case "comboBox":
					return ADXControlType.ctRibbonComboBox;
				case "dropDown":
					return ADXControlType.ctRibbonDropDown;
				case "gallery":
					return ADXControlType.ctRibbonGallery;
				case "dialogBoxLauncher":
					return ADXControlType.ctRibbonDialogLauncher;
				case "menu":
					return ADXControlType.ctRibbonMenu;
				case "menuSeparator":
					return ADXControlType.ctRibbonMenuSeparator;
				case "splitButton":
					return ADXControlType.ctRibbonSplitButton;
				case "buttonGroup":
					return ADXControlType.ctRibbonButtonGroup;
				case "box":
					return ADXControlType.ctRibbonBox;
			}
			return ADXControlType.ctNone;
		}

		/// <summary>
		/// Pushes one changed property of control to the preview, and only when a tab is edited and
		/// a preview exists. Each property name maps to one UpdateProp or UpdatePicture call,
		/// wrapped in BeginUpdate and EndUpdate for the control's Id. Unlisted names, such as Name,
		/// only open and close that update. Exceptions are shown in a message box and are not
		/// rethrown.
		/// </summary>
		private void UpdateProps(ADXRibbonCustomControl control, string propName, object oldValue, object newValue)
		{
			try
			{
				if (this.Context.Instance is ADXRibbonTab && this.ribbonDesigner != null)
				{
					try
					{
						this.ribbonDesigner.Tabs.BeginUpdate(control.AsRibbon.Id);

						if (Globals.CompareADXStrings(propName, "Id"))
						{
							// An Id change is keyed by the old Id, which the preview still knows,
							// and carries the new Id as its value.
							this.ribbonDesigner.Tabs.UpdateProp((string) oldValue, ADXControlPropertyType.ctId, control.AsRibbon.Id);
						}
						else if (Globals.CompareADXStrings(propName, "Caption"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctCaption, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Description"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctDescription, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Enabled"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctEnabled, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "ToggleButton"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctToggle, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Pressed"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctPressed, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Image") || Globals.CompareADXStrings(propName, "ImageTransparentColor"))
						{
							// Rebuilds the picture from the control's Image index and its own
							// image list, falling back to the root component's "Images" list when
							// the control has none. A missing list or an out-of-range index sends
							// a null picture.
							stdole.IPicture picture = null;
							try
							{
								if (control.AsRibbon.Image > -1)
								{
									ImageList ribbonImages = null;
									if (control.AsRibbon.ImageList == null)
									{
										IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
										if (host != null)
										{
											PropertyDescriptorCollection bProps = System.ComponentModel.TypeDescriptor.GetProperties(host.RootComponent);
											PropertyDescriptor propImages = bProps.Find("Images", false);
											if (propImages != null)
											{
												ribbonImages = (ImageList) propImages.GetValue(host.RootComponent);
											}
										}
									}
									else
									{
										ribbonImages = control.AsRibbon.ImageList;
									}

									// The index check covers both ends: Image is above -1 from the
									// outer test and below Images.Count here, so with 5 images
									// only indexes 0 to 4 produce a picture.
									if (ribbonImages != null && ribbonImages.Images.Count > 0 && control.AsRibbon.Image < ribbonImages.Images.Count)
									{
										Bitmap bitmap = null;
										try
										{
											// The image is cloned so transparency is applied to a
											// separate copy. The copy is disposed in the finally
											// block after conversion, and the converted picture is
											// released after UpdatePicture.
											bitmap = ribbonImages.Images[control.AsRibbon.Image].Clone() as Bitmap;
											if (bitmap != null)
											{
												// With Color.Transparent as the chosen color, the
												// bitmap is converted unchanged.
												if (!control.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
												{
													bitmap.MakeTransparent(control.AsRibbon.ImageTransparentColor);
												}
												picture = PictureConverter.ImageToIPicture(bitmap);
											}
										}
										finally
										{
											if (bitmap != null)
											{
												bitmap.Dispose();
											}
										} 
									}
								}
								this.ribbonDesigner.Tabs.UpdatePicture(control.AsRibbon.Id, ADXControlPropertyType.ctImage, picture);
							}
							finally
							{
								if (picture != null)
								{
									Marshal.ReleaseComObject(picture);
								}
							}
						}
						else if (Globals.CompareADXStrings(propName, "ImageList"))
						{
							// Unlike the Image branch, this reads only the control's own
							// ImageList. A null new list sends a null picture, and an Image index
							// past the end of the new list is reset to -1.
							stdole.IPicture picture = null;
							try
							{
								if (newValue != null)
								{
									if (control.AsRibbon.Image > -1)
									{
										ImageList ribbonImages = control.AsRibbon.ImageList;
										if (ribbonImages.Images.Count > 0 && control.AsRibbon.Image < ribbonImages.Images.Count)
										{
											Bitmap bitmap = null;
											try
											{
												bitmap = ribbonImages.Images[control.AsRibbon.Image].Clone() as Bitmap;
												if (bitmap != null)
												{
													if (!control.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
													{
														bitmap.MakeTransparent(control.AsRibbon.ImageTransparentColor);
													}
													picture = PictureConverter.ImageToIPicture(bitmap);
												}
											}
											finally
											{
												if (bitmap != null)
												{
													bitmap.Dispose();
												}
											} 
										}
										else
										{
											// Example: an Image of 7 with a new list of 5 images
											// becomes -1, and a null picture is sent.
											control.AsRibbon.Image = -1;
										}
									}
								}
								this.ribbonDesigner.Tabs.UpdatePicture(control.AsRibbon.Id, ADXControlPropertyType.ctImage, picture);
							}
							finally
							{
								if (picture != null)
								{
									Marshal.ReleaseComObject(picture);
								}
							}
						}
						else if (Globals.CompareADXStrings(propName, "ScreenTip"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctScreenTip, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "SuperTip"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSuperTip, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "KeyTip"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctKeyTip, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Size"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSize, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Title"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctTitle, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "ShowCaption"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctShowCaption, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "ShowItemCaption"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctShowItemCaption, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "SizeString"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSizeString, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "MaxLength"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctMaxLength, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Text"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctText, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Rows"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctRows, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Columns"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctColumns, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "SelectedItemId"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSelectedItemId, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "SelectedItemIndex"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSelectedItemIndex, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "ItemHeight"))
						{
							// A value of -1 is sent to the preview as 0; other values pass through
							// unchanged, so 48 stays 48.
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctItemHeight, (int)newValue == -1 ? 0 : (int)newValue);
						}
						else if (Globals.CompareADXStrings(propName, "ItemWidth"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctItemWidth, (int)newValue == -1 ? 0 : (int)newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Items"))
						{
							// The preview holds a control's items under a child container named
							// with the control's Id plus "_Items". That container is deleted and,
							// when there are items, rebuilt with one ctRibbonItem per entry in
							// order, each with its tips and picture. An empty Items list leaves no
							// container.
							if (control.AsRibbon.Items != null)
							{
								this.ribbonDesigner.Tabs.DeleteControl(control.AsRibbon.Id + "_Items");

								if (control.AsRibbon.Items.Count > 0)
								{
									stdole.IPicture picture = null;
									ImageList ribbonImages = null;

									this.ribbonDesigner.Tabs.AddControl(ADXControlType.ctRibbonMenuItems, control.AsRibbon.Id, control.AsRibbon.Id + "_Items", string.Empty);

									for (int i = 0; i < control.AsRibbon.Items.Count; i++)
									{
										// Each item gets its own picture, looked up the same way
										// as for the control itself. picture is reset for every
										// item, so one item's image is never sent for the next.
										ADXRibbonCustomControl control2 = control.AsRibbon.Items[i] as ADXRibbonCustomControl;
										this.ribbonDesigner.Tabs.AddControl(ADXControlType.ctRibbonItem, control.AsRibbon.Id + "_Items", control2.AsRibbon.Id, control2.AsRibbon.Caption);
										this.ribbonDesigner.Tabs.UpdateProp(control2.AsRibbon.Id, ADXControlPropertyType.ctScreenTip, control2.AsRibbon.ScreenTip);
										this.ribbonDesigner.Tabs.UpdateProp(control2.AsRibbon.Id, ADXControlPropertyType.ctSuperTip, control2.AsRibbon.SuperTip);
										picture = null;
										try
										{
											if (control2.AsRibbon.Image > -1)
											{
												ribbonImages = null;
												if (control2.AsRibbon.ImageList == null)
												{
													IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
													if (host != null)
													{
														PropertyDescriptorCollection bProps = System.ComponentModel.TypeDescriptor.GetProperties(host.RootComponent);
														PropertyDescriptor propImages = bProps.Find("Images", false);
														if (propImages != null)
														{
															ribbonImages = (ImageList) propImages.GetValue(host.RootComponent);
														}
													}
												}
												else
												{
													ribbonImages = control2.AsRibbon.ImageList;
												}

												if (ribbonImages != null && ribbonImages.Images.Count > 0 && control2.AsRibbon.Image < ribbonImages.Images.Count)
												{
													Bitmap bitmap = null;
													try
													{
														bitmap = ribbonImages.Images[control2.AsRibbon.Image].Clone() as Bitmap;
														if (bitmap != null)
														{
															if (!control2.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
															{
																bitmap.MakeTransparent(control2.AsRibbon.ImageTransparentColor);
															}
															picture = PictureConverter.ImageToIPicture(bitmap);
														}
													}
													finally
													{
														if (bitmap != null)
														{
															bitmap.Dispose();
														}
													} 
												}
											}
											this.ribbonDesigner.Tabs.UpdatePicture(control2.AsRibbon.Id, ADXControlPropertyType.ctImage, picture);
										}
										finally
										{
											if (picture != null)
											{
												Marshal.ReleaseComObject(picture);
											}
										}
									}

								}
							}
						}
						else if (Globals.CompareADXStrings(propName, "Visible"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctVisible, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "BoxStyle"))
						{
							this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctBoxStyle, newValue);
						}
					}
					finally
					{ 
						// EndUpdate runs even if a property call throws, so the preview's update
						// bracket stays balanced.
						this.ribbonDesigner.Tabs.EndUpdate(control.AsRibbon.Id);
					}
				}
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Sends every property of a newly added control to the preview in one fixed sequence,
		/// where UpdateProps sends a single changed one. Type-specific properties are sent only for
		/// their types: ToggleButton for buttons and split buttons, SizeString and MaxLength for
		/// ADXRibbonCustomComboBox, SizeString and ShowItemCaption for drop-downs, layout values
		/// for galleries, and BoxStyle for boxes. Like UpdateProps, it acts only for a tab with a
		/// preview, and it shows exceptions instead of rethrowing them.
		/// </summary>
		private void SynchronizeProps(ADXRibbonCustomControl control)
		{
			stdole.IPicture picture = null;
			ImageList ribbonImages = null;
			try
			{
				if (this.Context.Instance is ADXRibbonTab && this.ribbonDesigner != null)
				{
					// Description and Enabled are sent for every control type.
					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctDescription, control.AsRibbon.Description);
					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctEnabled, control.AsRibbon.Enabled);

					if (control is ADXRibbonButton)
					{
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctToggle, (control as ADXRibbonButton).ToggleButton);
					}
					else if (control is ADXRibbonSplitButton)
					{
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctToggle, (control as ADXRibbonSplitButton).ToggleButton);
					}

					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctPressed, control.AsRibbon.Pressed);

					try
					{
						// The picture lookup matches the Image branch of UpdateProps. Without an
						// image, or with an out-of-range index, a null picture is still sent.
						if (control.AsRibbon.Image > -1)
						{
							if (control.AsRibbon.ImageList == null)
							{
								IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
								if (host != null)
								{
									PropertyDescriptorCollection bProps = System.ComponentModel.TypeDescriptor.GetProperties(host.RootComponent);
									PropertyDescriptor propImages = bProps.Find("Images", false);
									if (propImages != null)
									{
										ribbonImages = (ImageList) propImages.GetValue(host.RootComponent);
									}
								}
							}
							else
							{
								ribbonImages = control.AsRibbon.ImageList;
							}

							if (ribbonImages != null && ribbonImages.Images.Count > 0 && control.AsRibbon.Image < ribbonImages.Images.Count)
							{
								Bitmap bitmap = null;
								try
								{
									bitmap = ribbonImages.Images[control.AsRibbon.Image].Clone() as Bitmap;
									if (bitmap != null)
									{
										if (!control.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
										{
											bitmap.MakeTransparent(control.AsRibbon.ImageTransparentColor);
										}
										picture = PictureConverter.ImageToIPicture(bitmap);
									}
								}
								finally
								{
									if (bitmap != null)
									{
										bitmap.Dispose();
									}
								} 
							}
						}
						this.ribbonDesigner.Tabs.UpdatePicture(control.AsRibbon.Id, ADXControlPropertyType.ctImage, picture);
					}
					finally
					{
						if (picture != null)
						{
							Marshal.ReleaseComObject(picture);
						}
					}

					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctScreenTip, control.AsRibbon.ScreenTip);
					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSuperTip, control.AsRibbon.SuperTip);
					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctKeyTip, control.AsRibbon.KeyTip);
					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSize, control.AsRibbon.Size);
					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctTitle, control.AsRibbon.Title);
					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctShowCaption, control.AsRibbon.ShowCaption);

					if (control is ADXRibbonCustomComboBox)
					{
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSizeString, (control as ADXRibbonCustomComboBox).SizeString);
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctMaxLength, (control as ADXRibbonCustomComboBox).MaxLength);
					}
					else if (control is ADXRibbonDropDown)
					{
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSizeString, (control as ADXRibbonDropDown).SizeString);
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctShowItemCaption, (control as ADXRibbonDropDown).ShowItemCaption);
					}

					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctText, control.AsRibbon.Text);

					if (control is ADXRibbonGallery)
					{
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctRows, (control as ADXRibbonGallery).Rows);
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctColumns, (control as ADXRibbonGallery).Columns);
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctShowItemCaption, (control as ADXRibbonGallery).ShowItemCaption);
						// A value of -1 for ItemHeight or ItemWidth is sent as 0, matching
						// UpdateProps.
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctItemHeight, (control as ADXRibbonGallery).ItemHeight == -1 ? 0 : (control as ADXRibbonGallery).ItemHeight);
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctItemWidth, (control as ADXRibbonGallery).ItemWidth == -1 ? 0 : (control as ADXRibbonGallery).ItemWidth);
					}

					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSelectedItemId, control.AsRibbon.SelectedItemId);
					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctSelectedItemIndex, control.AsRibbon.SelectedItemIndex);

					// Items are rebuilt the same way as in UpdateProps, under the control's Id
					// plus "_Items".
					if (control.AsRibbon.Items != null)
					{
						this.ribbonDesigner.Tabs.DeleteControl(control.AsRibbon.Id + "_Items");

						if (control.AsRibbon.Items.Count > 0)
						{
							ADXRibbonCustomControl control2 = null;

							this.ribbonDesigner.Tabs.AddControl(ADXControlType.ctRibbonMenuItems, control.AsRibbon.Id, control.AsRibbon.Id + "_Items", string.Empty);

							for (int i = 0; i < control.AsRibbon.Items.Count; i++)
							{
								control2 = control.AsRibbon.Items[i];
								this.ribbonDesigner.Tabs.AddControl(ADXControlType.ctRibbonItem, control.AsRibbon.Id + "_Items", control2.AsRibbon.Id, control2.AsRibbon.Caption);
								this.ribbonDesigner.Tabs.UpdateProp(control2.AsRibbon.Id, ADXControlPropertyType.ctScreenTip, control2.AsRibbon.ScreenTip);
								this.ribbonDesigner.Tabs.UpdateProp(control2.AsRibbon.Id, ADXControlPropertyType.ctSuperTip, control2.AsRibbon.SuperTip);

								// picture and ribbonImages are shared with the control's own image
								// above, so both are reset for each item.
								picture = null;
								try
								{
									if (control2.AsRibbon.Image > -1)
									{
										ribbonImages = null;
										if (control2.AsRibbon.ImageList == null)
										{
											IDesignerHost host = this.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
											if (host != null)
											{
												PropertyDescriptorCollection bProps = System.ComponentModel.TypeDescriptor.GetProperties(host.RootComponent);
												PropertyDescriptor propImages = bProps.Find("Images", false);
												if (propImages != null)
												{
													ribbonImages = (ImageList) propImages.GetValue(host.RootComponent);
												}
											}
										}
										else
										{
											ribbonImages = control2.AsRibbon.ImageList;
										}

										if (ribbonImages != null && ribbonImages.Images.Count > 0 && control2.AsRibbon.Image < ribbonImages.Images.Count)
										{
											Bitmap bitmap = null;
											try
											{
												bitmap = ribbonImages.Images[control2.AsRibbon.Image].Clone() as Bitmap;
												if (bitmap != null)
												{ 
													if (!control2.AsRibbon.ImageTransparentColor.Equals(Color.Transparent))
													{
														bitmap.MakeTransparent(control2.AsRibbon.ImageTransparentColor);
													}
													picture = PictureConverter.ImageToIPicture(bitmap);
												}
											}
											finally
											{
												if (bitmap != null)
												{
													bitmap.Dispose();
												}
											} 
										}
									}
									this.ribbonDesigner.Tabs.UpdatePicture(control2.AsRibbon.Id, ADXControlPropertyType.ctImage, picture);
								}
								finally
								{
									if (picture != null)
									{
										Marshal.ReleaseComObject(picture);
									}
								}
							}
						}
					}
					// Visible is sent for every type, followed by BoxStyle for boxes only.
					this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctVisible, control.AsRibbon.Visible);

					if (control is ADXRibbonBox)
					{
						this.ribbonDesigner.Tabs.UpdateProp(control.AsRibbon.Id, ADXControlPropertyType.ctBoxStyle, (control as ADXRibbonBox).BoxStyle);
					}
				}
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Rebuilds the tree, and for a tab the preview, whenever the edited value changes. The
		/// edited component becomes the single root node, each entry of Items becomes a child of
		/// it, and deeper controls come from ProcessSubNodes. Only the children and their
		/// descendants are recorded in originalItems, so changes to the root itself do not mark the
		/// editor dirty. Finally the root is selected, the tree is expanded and the command states
		/// are refreshed.
		/// </summary>
		protected override void OnEditValueChanged()
		{
			this.collectionUpdated = false;

			if (this.originalItems == null)
			{
				this.originalItems = new ArrayList();
			}
			this.originalItems.Clear();
            this.listBox.Nodes.Clear();
            
			if (this.EditValue != null)
			{
				TreeNode node, rootNode = null;
				ListItem item;
				ADXRibbonCustomControl adxCtrl = null;

				try
				{
					this.listBox.BeginUpdate();

					// The title follows the edited component's type. Only a tab opens a preview
					// update bracket for the whole rebuild, and the finally block closes it.
					if (this.Context.Instance is ADXRibbonTab)
					{
						this.Text = "ADXRibbonTab Controls Collection";
						if (this.ribbonDesigner != null)
						{
							this.ribbonDesigner.Tabs.BeginUpdate(string.Empty);
						}
					}
					else if (this.Context.Instance is ADXRibbonOfficeMenu)
					{
						this.Text = "ADXRibbonOfficeMenu Controls Collection";
					}

					if (this.Context.Instance is ADXRibbonQuickAccessToolbar)
					{
						this.Text = "ADXRibbonQuickAccessToolbar Controls Collection";
					}

					// Gives the property grid a site built on the editor context.
					this.propertyBrowser.Site = new PropertyGridSite(this.Context, this.propertyBrowser);

					rootNode = new TreeNode();

					// The root is assumed to be an ADXRibbonCustomControl with a site; its
					// Caption, or its site name when the caption is empty, labels the node.
					adxCtrl = this.Context.Instance as ADXRibbonCustomControl;
					item = new ListItem(adxCtrl);
					rootNode.Tag = item;
					rootNode.ImageIndex = this.SetImage(adxCtrl);
					rootNode.SelectedImageIndex = rootNode.ImageIndex;
                    if (adxCtrl.AsRibbon.Caption != string.Empty)
                    {
						rootNode.Text = adxCtrl.AsRibbon.Caption;
                    }
                    else
                    {
						rootNode.Text = adxCtrl.Site.Name;
                    }
					this.listBox.Nodes.Add(rootNode);

					if (this.ribbonDesigner != null && this.Context.Instance is ADXRibbonTab)
					{
						// The root is added with an empty parent Id, so each child can then name
						// it as its owner.
						this.ribbonDesigner.Tabs.AddControl(this.GetRibbonType(adxCtrl), String.Empty, adxCtrl.AsRibbon.Id, adxCtrl.AsRibbon.Caption);
						this.SynchronizeProps(adxCtrl);
					}

					// Items holds only the root's direct children. Each one is added to the
					// preview under the Id of its Collection.Owner, which is the root.
					foreach(object control in this.Items) 
					{
						adxCtrl = control as ADXRibbonCustomControl;

						node = new TreeNode();
				    		item = new ListItem(adxCtrl);
						node.Tag = item;
						node.ImageIndex = this.SetImage(adxCtrl);
						node.SelectedImageIndex = node.ImageIndex;
                        if (adxCtrl.AsRibbon.Caption != string.Empty)
                        {
							node.Text = adxCtrl.AsRibbon.Caption;
                        }
                        else
                        {
							node.Text = adxCtrl.Site.Name;
						}
						rootNode.Nodes.Add(node);
						this.originalItems.Add(adxCtrl);

						if (this.ribbonDesigner != null && this.Context.Instance is ADXRibbonTab)
						{
							this.ribbonDesigner.Tabs.AddControl(this.GetRibbonType(adxCtrl), adxCtrl.Collection.Owner.AsRibbon.Id, adxCtrl.AsRibbon.Id, adxCtrl.AsRibbon.Caption);
							this.SynchronizeProps(adxCtrl);
						}

						if (adxCtrl.AsRibbon.Controls != null && adxCtrl.AsRibbon.Controls.Count > 0)
						{
							this.ProcessSubNodes(node, adxCtrl.AsRibbon.Controls);
						}
					}
				}
				finally 
				{
					this.listBox.EndUpdate();
					if (this.Context.Instance is ADXRibbonTab && this.ribbonDesigner != null)
					{
						this.ribbonDesigner.Tabs.EndUpdate(string.Empty);
					}
				}

				// Because the root is selected first, for a tab only the add-group command can
				// start enabled.
				this.listBox.SelectedNode = rootNode;
				this.listBox.ExpandAll();
				this.UpdateEnabled();
			}
			// Runs even when EditValue is null, after the tree has been cleared.
			this.AdjustListBoxItemHeight();
		}

		/// <summary>
		/// Returns the imageList1 icon index for a control's type, matching the toolbar icon used
		/// to create that type. The checks run in order and the first matching type wins. Tabs,
		/// ADXRibbonOfficeMenu and quick access toolbars use 18, 19 and 20, and any other object
		/// gives -1.
		/// </summary>
		private Int32 SetImage(Object control)
		{
			if (control is ADXRibbonGroup)
			{
				return 0;
			}
			else if (control is ADXRibbonBox)
			{
				return 1;
			}
			else if (control is ADXRibbonButtonGroup)
			{
				return 2;
			}
			else if (control is ADXRibbonButton)
			{
				return 3;
			}
			else if (control is ADXRibbonSplitButton)
			{
				return 4;
			}	
			else if (control is ADXRibbonLabel)
			{
				return 5;
			}
			else if (control is ADXRibbonCheckBox)
			{
				return 6;
			}
			else if (control is ADXRibbonEditBox)
			{
				return 7;
			}
			else if (control is ADXRibbonComboBox)
			{
				return 8;
			}
			else if (control is ADXRibbonDropDown)
			{
				return 9;
			}
			else if (control is ADXRibbonGallery)
			{
				return 10;
			}
			else if (control is ADXRibbonMenu)
			{
				return 11;
			}
			else if (control is ADXRibbonSeparator)
			{
				return 12;
			}
			else if (control is ADXRibbonMenuSeparator)
			{
				return 13;
			}
			else if (control is ADXRibbonDialogBoxLauncher)
			{
				return 14;
			}
			else if (control is ADXRibbonTab)
			{
				return 18;
			}
			else if (control is ADXRibbonOfficeMenu)
			{
				return 19;
			}
			else if (control is ADXRibbonQuickAccessToolbar)
			{
				return 20;
			}
			return -1;
		}


		/// <summary>
		/// Base removal is allowed exactly when UpdateEnabled left the delete button enabled.
		/// </summary>
		protected override bool IsRemoveItemAllowed()
		{
			return this.deleteButton.Enabled;
		}

		/// <summary>
		/// Recomputes which commands apply to the selected node. Everything is disabled first and
		/// then re-enabled: up and down by whether the node has a previous or next sibling, add
		/// commands by the selected control's type and the room left in it, and delete for every
		/// type below the root except a menu directly under a split button. Finally the preview is
		/// told to select the same control, unless DoControlSelect is running.
		/// </summary>
		protected override void UpdateEnabled()
		{
			// Nothing is enabled without a selected node or when the collection cannot be edited;
			// the property grid follows the same rule.
			bool enableControls = (listBox.SelectedNode != null && this.CollectionEditable);
			this.propertyBrowser.Enabled = enableControls;

			for (int i = 0; i < this.topToolBar.Buttons.Count; i++)
			{
				this.topToolBar.Buttons[i].Enabled = false;
			}
			// The style button stays enabled even though the Load handler hides it.
			this.styleButton.Enabled = true;

			for (int i = 0; i < this.contextMenu.MenuItems.Count; i++)
			{
				this.contextMenu.MenuItems[i].Enabled = false;
			}

			this.upButton.Enabled = false;
			this.downButton.Enabled = false;

			if (enableControls)
			{
				if (this.listBox.SelectedNode.PrevNode != null)
				{
					this.upButton.Enabled = true;
					// Entries 20 and 21 are Move Up and Move Down; they are enabled together with
					// the base form's up and down buttons.
					this.contextMenu.MenuItems[20].Enabled = true;
				}
				if (this.listBox.SelectedNode.NextNode != null)
				{
					this.downButton.Enabled = true;
					this.contextMenu.MenuItems[21].Enabled = true;
				}

				// get Parent Component
				ADXRibbonCustomControl parentControl = null;
				if (this.listBox.SelectedNode.Parent != null) 
				{
					parentControl = ((ListItem)this.listBox.SelectedNode.Parent.Tag).Value as ADXRibbonCustomControl;
				}

				// selected Component
				ADXRibbonCustomControl control = null;
				control = ((ListItem)this.listBox.SelectedNode.Tag).Value as ADXRibbonCustomControl;

				if (control is ADXRibbonTab)
				{
					// A ControlsRestricted of 0 means no limit. Otherwise the add commands need
					// fewer children than the limit, so with a limit of 3 and 3 child nodes
					// nothing can be added. A tab accepts only groups.
					if (control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
					{
						this.topToolBar.Buttons[0].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[0].Enabled = this.CollectionEditable;
					}
				}
				else if (control is ADXRibbonOfficeMenu)
				{
					// An ADXRibbonOfficeMenu offers button, split button, check box, gallery, menu
					// and menu separator (positions 4, 5, 7, 11, 12 and 15); ADXRibbonMenu below
					// uses the same set.
					if (control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
					{
						this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[5].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[7].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[11].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[12].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[15].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[5].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[7].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[11].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[12].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[15].Enabled = this.CollectionEditable;
					}
				}
				else if (control is ADXRibbonQuickAccessToolbar)
				{
					// A quick access toolbar offers only buttons and separators (positions 4 and
					// 14).
					if (control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
					{
						this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[14].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[14].Enabled = this.CollectionEditable;
					}
				}
				else if (control is ADXRibbonGroup)
				{
					// A group offers every control type except groups and menu separators, plus
					// one dialog box launcher. The launcher stays disabled once any child is
					// already a launcher.
					if (control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
					{
						this.topToolBar.Buttons[1].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[2].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[5].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[6].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[7].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[8].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[9].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[10].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[11].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[12].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[14].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[1].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[2].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[5].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[6].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[7].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[8].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[9].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[10].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[11].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[12].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[14].Enabled = this.CollectionEditable;

						bool apIsAdded = false;
						ADXRibbonCustomControl childControl;
						for (int i = 0; i < this.listBox.SelectedNode.Nodes.Count; i++)
						{
							childControl = ((ListItem)this.listBox.SelectedNode.Nodes[i].Tag).Value as ADXRibbonCustomControl;
							if (childControl is ADXRibbonDialogBoxLauncher)
							{
								apIsAdded = true;
								break;
							}
						}

						if (!apIsAdded)
						{
							this.topToolBar.Buttons[16].Enabled = this.CollectionEditable;
							this.contextMenu.MenuItems[16].Enabled = this.CollectionEditable;
						}
					}
					// Groups can be deleted whether or not their child limit is reached; the same
					// holds for the types handled below.
					this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
				}
				else if (control is ADXRibbonMenu)
				{
					if (control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
					{
						this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[5].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[7].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[11].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[12].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[15].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[5].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[7].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[11].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[12].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[15].Enabled = this.CollectionEditable;
					}

					// A menu directly under a split button cannot be deleted; CreateAndAddInstance
					// gives each new split button such a menu.
					if (!(parentControl is ADXRibbonSplitButton))
					{
						this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
					}
				}
				else if (control is ADXRibbonButtonGroup)
				{
					// A button group offers buttons, split buttons, galleries and menus.
					if (control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
					{
						this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[5].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[11].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[12].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[5].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[11].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[12].Enabled = this.CollectionEditable;
					}
					this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
				}
				else if (control is ADXRibbonBox)
				{
					// A box offers the same types as a group except separators and dialog box
					// launchers.
					if (control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
					{
						this.topToolBar.Buttons[1].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[2].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[5].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[6].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[7].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[8].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[9].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[10].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[11].Enabled = this.CollectionEditable;
						this.topToolBar.Buttons[12].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[1].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[2].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[5].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[6].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[7].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[8].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[9].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[10].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[11].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[12].Enabled = this.CollectionEditable;
					}
					this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
				}
				else if (control is ADXRibbonGallery || control is ADXRibbonDropDown)
				{
					// Galleries and drop-downs accept only buttons as children.
					if (control.AsRibbon.ControlsRestricted == 0 || this.listBox.SelectedNode.Nodes.Count < control.AsRibbon.ControlsRestricted)
					{
						this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
						this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
					}
					this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
				}
				else if (control is ADXRibbonSplitButton)
				{
					// Split buttons, like every leaf type in the final branch, get only the delete
					// command.
					this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
				}
				else
				{
					this.topToolBar.Buttons[18].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[18].Enabled = this.CollectionEditable;
				}

				// The preview call is skipped while DoControlSelect has allowSelection set to
				// false, and also when no preview exists.
				if (this.allowSelection && this.ribbonDesigner != null && control != null)
				{
					this.ribbonDesigner.Tabs.SelectControl(((IADXRibbonComponent)control).Id);
				}
			}

			base.UpdateEnabled();
		}

		/// <summary>
		/// Attaches the shared image list and the context menu to the tree. Each toolbar button is
		/// tagged with what a click does: add buttons get the Type to create, while delete, move
		/// and style get a command string. The style button and its separator are hidden.
		/// </summary>
		private void ADXTreeViewEditorForm_Load(object sender, System.EventArgs e)
		{
			this.listBox.ImageList = imageList1;
			this.listBox.ContextMenu = contextMenu;

			groupButton.Tag = typeof(ADXRibbonGroup);
			boxButton.Tag = typeof(ADXRibbonBox);
			buttonGroupButton.Tag = typeof(ADXRibbonButtonGroup);
			buttonButton.Tag = typeof(ADXRibbonButton);
			splitButton.Tag = typeof(ADXRibbonSplitButton);
			labelButton.Tag = typeof(ADXRibbonLabel);
			checkboxButton.Tag = typeof(ADXRibbonCheckBox);
			editboxButton.Tag = typeof(ADXRibbonEditBox);
			comboboxButton.Tag = typeof(ADXRibbonComboBox);
			dropdownButton.Tag = typeof(ADXRibbonDropDown);
			galleryButton.Tag = typeof(ADXRibbonGallery);
			menuButton.Tag = typeof(ADXRibbonMenu);
			sepButton.Tag = typeof(ADXRibbonSeparator);
			menusepButton.Tag = typeof(ADXRibbonMenuSeparator);
			launcherButton.Tag = typeof(ADXRibbonDialogBoxLauncher);
			deleteButton.Tag = "remove";
			moveupButton.Tag = "up";
			movedownButton.Tag = "down";
			styleButton.Tag = "style";

			this.styleButton.Visible = false;
			this.styleSepButton.Visible = false;
		}

		/// <summary>
		/// Runs a context menu entry by looking up the toolbar button at the same position and
		/// acting on its Tag. "remove", "up" and "down" call the base form's actions, and a Type
		/// creates a control of that type under the selected node.
		/// </summary>
		private void menuItem_Click(object sender, System.EventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			ToolBarButton btn = topToolBar.Buttons[menuItem.Index];

			if (btn.Tag is string)
			{
				if (Globals.CompareADXStrings((string) btn.Tag, "remove"))
				{
					this.RemoveButtonClick(btn, EventArgs.Empty);
					return;
				}
				if (Globals.CompareADXStrings((string) btn.Tag, "up"))
				{
					this.UpButtonClick(this.upButton, EventArgs.Empty);
					return;
				}
				if (Globals.CompareADXStrings((string) btn.Tag, "down"))
				{
					this.DownButtonClick(this.downButton, EventArgs.Empty);
					return;
				}
			}
			else if (btn.Tag is Type)
			{
				this.CreateAndAddInstance(btn.Tag as Type);
			}
		}

		/// <summary>
		/// Owner-draws a context menu entry using the icon of the toolbar button at the same
		/// position. An entry without a matching button is drawn with index -1.
		/// </summary>
		private void menuItem_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e )
		{
			MenuItem menuItem = (MenuItem)sender;
			MenuHelper mh = new MenuHelper(menuItem , e.Graphics, imageList1);
			// The Selected flag is set exactly when OR-ing it into State leaves State unchanged.
			bool is_selected = (e.State == (e.State | System.Windows.Forms.DrawItemState.Selected));
			mh.DrawBackground(e.Bounds, is_selected);
	  
			if (mh.IsSeperator())
			{
				mh.DrawSeperator(e.Bounds);
				return;
			}

			int imgIndex = -1;
			if (menuItem.Index < this.topToolBar.Buttons.Count)
			{
				ToolBarButton btn = this.topToolBar.Buttons[menuItem.Index];
				imgIndex = btn.ImageIndex;
			}
			mh.DrawMenu(e.Bounds, is_selected, imgIndex);
		}
		
		/// <summary>
		/// Sizes each owner-drawn entry through MenuHelper, using the shared image list.
		/// </summary>
		private void menuItem_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			MenuHelper mh = new MenuHelper(menuItem , e.Graphics, imageList1);

			e.ItemHeight = (mh.CalcHeight());
			e.ItemWidth = (mh.CalcWidth());
		}

		/// <summary>
		/// Deletes the selected control after a yes/no confirmation, then selects its previous
		/// sibling, else its parent, else the next visible node, and lets the base form finish. A
		/// control created in this session is destroyed and forgotten directly; any other must pass
		/// CanRemoveInstance, and a refusal is shown through DisplayError. With a preview for a
		/// tab, the control is also deleted there by Id.
		/// </summary>
		protected override void RemoveButtonClick(object sender, EventArgs e)
		{
			TreeNode parentNode = null, leftNode = null, rightNode = null;

			if (this.listBox.SelectedNode != null)
			{
				ADXRibbonCustomControl parentControl = null;
				ListItem item = (ListItem) this.listBox.SelectedNode.Tag;
				// Answering No returns before anything is changed or marked dirty.
				if (MessageBox.Show("Would you like to delete the '" + this.GetDisplayShortText(item) + "' control?", "ObroVik .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;
				this.dirty = true;
				parentNode = this.listBox.SelectedNode.Parent;
				if (parentNode != null)
				{
					parentControl = ((ListItem)parentNode.Tag).Value as ADXRibbonCustomControl;
				}
				leftNode = this.listBox.SelectedNode.PrevNode;
				// The neighbours are captured before removal, because the node's links are gone
				// afterwards. NextVisibleNode can also be a node outside this parent.
				rightNode = this.listBox.SelectedNode.NextVisibleNode;
				try
				{
					this.listBox.BeginUpdate();
					// A control created during this session is destroyed and dropped from Items. An
					// existing control must pass CanRemoveInstance first.
					if (this.createdItems != null && this.createdItems.Contains(item.Value) == true)
					{
						this.DestroyInstance(item.Value);
						this.createdItems.Remove(item.Value);
						this.listBox.SelectedNode.Remove();
						this.listBox.SelectedNode = null;

						// Items is rebuilt from the root's direct children, so it matches the
						// first tree level after the removal.
						object[] values = new Object[this.listBox.Nodes[0].Nodes.Count];
						for (int i=0; i<values.Length; i++)
						{
							values[i] = ((ListItem) this.listBox.Nodes[0].Nodes[i].Tag).Value;
						}
						this.Items = values;
					}
					else
					{
						try
						{
							if (this.CanRemoveInstance(item.Value) == false) throw new Exception("The collection editor can't remove the '" + this.GetDisplayText(item) + "' item.");
							this.DestroyInstance(item.Value);

							// A parent other than the root gets a copy of its remaining Controls
							// assigned through its property descriptor, and the old collection is
							// cleared and disposed. The root's children are updated through Items
							// instead. The same copy-and-replace pattern appears wherever a nested
							// Controls collection changes.
							if (parentControl != null && !parentControl.AsRibbon.Root.Equals(parentControl))
							{
								ADXRibbonControlCollection children = parentControl.AsRibbon.Controls;
								TypeDescriptor.GetProperties(parentControl)["Controls"].SetValue(parentControl, children.Copy());
								children.Clear();
								children.Dispose();
							}

							this.listBox.SelectedNode.Remove();
							this.listBox.SelectedNode = null;
							object[] values = new Object[this.listBox.Nodes[0].Nodes.Count];
							for (int i=0; i<values.Length; i++)
							{
								values[i] = ((ListItem) this.listBox.Nodes[0].Nodes[i].Tag).Value;
							}
							this.Items = values;
						}
						catch (Exception ex)
						{
							DisplayError(ex);
						}
					}
					// The preview deletion by Id runs after either removal path, inside its own
					// update bracket.
					if (this.ribbonDesigner != null && this.Context.Instance is ADXRibbonTab)
					{
						this.ribbonDesigner.Tabs.BeginUpdate(string.Empty) ;

						ADXRibbonCustomControl control = item.Value as ADXRibbonCustomControl;
						this.ribbonDesigner.Tabs.DeleteControl(control.AsRibbon.Id);

						this.ribbonDesigner.Tabs.EndUpdate(string.Empty) ;
					}
				}
				finally
				{
					this.listBox.EndUpdate();
				}
			}

			if (leftNode != null) this.listBox.SelectedNode = leftNode;
			else if (parentNode != null) this.listBox.SelectedNode = parentNode;
			else if (rightNode != null) this.listBox.SelectedNode = rightNode;
			
			base.RemoveButtonClick(sender, e);
		}

		/// <summary>
		/// Swaps the selected control with its previous sibling, in both the tree and the parent's
		/// Controls. The selected node must have a parent; this holds because the root has no
		/// siblings, so UpdateEnabled never enables Move Up for it.
		/// </summary>
		protected override void UpButtonClick(object sender, EventArgs e)
		{
			// get parent node
			TreeNode nodeParent = this.listBox.SelectedNode.Parent;
			ListItem item2Parent = (ListItem)nodeParent.Tag;
			// get controls collection
			ADXRibbonControlCollection children = (item2Parent.Value as ADXRibbonCustomControl).AsRibbon.Controls;
			// Nothing moves when the parent has no Controls collection or the node is already
			// first.
			if ((children != null) && (this.listBox.SelectedNode.PrevNode != null))
			{
				TreeNode prevNode = this.listBox.SelectedNode.PrevNode;
				ListItem prevItem2Parent = (ListItem)prevNode.Tag;			
				// The control takes its previous sibling's place. With children A, B, C and C
				// selected, B's index is 1, so C is removed and reinserted at 1, giving A, C, B.
				int oldControlIndex = children.IndexOf(prevItem2Parent.Value as ADXRibbonCustomControl);
				if (oldControlIndex > -1)
				{
					ADXRibbonCustomControl control = null;					
					dirty= true;
					bool isExpanded = this.listBox.SelectedNode.IsExpanded;
					// The node is cloned with its subtree and Tag, and the clone is what gets
					// inserted, so the original must be removed first. Its expanded state is
					// reapplied afterwards.
					TreeNode newNode = this.listBox.SelectedNode.Clone() as TreeNode;
					ListItem newItem = (ListItem)newNode.Tag;
					control = newItem.Value as ADXRibbonCustomControl;
					// remove selected node
					this.listBox.SelectedNode.Remove();
					this.listBox.SelectedNode = null;
					children.Remove(control);
					nodeParent.Nodes.Insert(prevNode.Index, newNode);
					children.Insert(oldControlIndex, control);
					if (this.ribbonDesigner != null && this.Context.Instance is ADXRibbonTab)
					{
						this.ribbonDesigner.Tabs.BeginUpdate(control.Collection.Owner.AsRibbon.Id);
						// SetParent reports the control's new position under its owner to the
						// preview.
						this.ribbonDesigner.Tabs.SetParent(control.Collection.Owner.AsRibbon.Id, control.AsRibbon.Id, oldControlIndex);
						this.ribbonDesigner.Tabs.EndUpdate(control.Collection.Owner.AsRibbon.Id);
					}
					// When the parent is not the sibling's root, the parent's Controls is replaced
					// by a copy, as in RemoveButtonClick.
					if (!(prevItem2Parent.Value as IADXRibbonComponent).Root.Equals(item2Parent.Value))
					{
						TypeDescriptor.GetProperties(item2Parent.Value)["Controls"].SetValue(item2Parent.Value, children.Copy());
						children.Clear();
						children.Dispose();
					}
					this.listBox.SelectedNode = newNode;
					if (isExpanded) this.listBox.SelectedNode.ExpandAll();
				}
			}
			base.UpButtonClick(sender, e);
		}

		/// <summary>
		/// Moves the selected control down by lifting its next sibling up into the selected
		/// control's place, so the selected node stays in the tree and keeps the selection.
		/// Example: with A, B, C and A selected, B is removed and inserted at index 0, giving B, A,
		/// C.
		/// </summary>
		protected override void DownButtonClick(object sender, EventArgs e)
		{
			// get parent node
			TreeNode nodeParent = this.listBox.SelectedNode.Parent;
			ListItem item2Parent = (ListItem)nodeParent.Tag;
			// get controls collection
			ADXRibbonControlCollection children = (item2Parent.Value as ADXRibbonCustomControl).AsRibbon.Controls;
			if ((children != null) && (this.listBox.SelectedNode.NextNode != null))
			{
				TreeNode node = this.listBox.SelectedNode;
				ListItem itemComponent = (ListItem)node.Tag;			
				int oldControlIndex = children.IndexOf(itemComponent.Value as ADXRibbonCustomControl);
				if (oldControlIndex > -1)
				{
					ADXRibbonCustomControl control = null;					
					dirty= true;
					// The expanded state saved here is the next sibling's, since that node is the
					// one cloned and reinserted.
					bool isExpanded = this.listBox.SelectedNode.NextNode.IsExpanded;
					// create new node from node wich should be moved up
					TreeNode newNode = this.listBox.SelectedNode.NextNode.Clone() as TreeNode;
					ListItem newItem = (ListItem)newNode.Tag;
					control = newItem.Value as ADXRibbonCustomControl;
					// remove next node
					this.listBox.SelectedNode.NextNode.Remove();
					this.listBox.SelectedNode = null;
					children.Remove(control);
					nodeParent.Nodes.Insert(node.Index, newNode);
					children.Insert(oldControlIndex, control);
					if (this.ribbonDesigner != null && this.Context.Instance is ADXRibbonTab)
					{
						this.ribbonDesigner.Tabs.BeginUpdate(control.Collection.Owner.AsRibbon.Id);
						// The index sent is the moved sibling's, which now occupies the selected
						// control's old position.
						this.ribbonDesigner.Tabs.SetParent(control.Collection.Owner.AsRibbon.Id, control.AsRibbon.Id, oldControlIndex);
						this.ribbonDesigner.Tabs.EndUpdate(control.Collection.Owner.AsRibbon.Id);
					}
					if (!(itemComponent.Value as IADXRibbonComponent).Root.Equals(item2Parent.Value))
					{
						TypeDescriptor.GetProperties(item2Parent.Value)["Controls"].SetValue(item2Parent.Value, children.Copy());
						children.Clear();
						children.Dispose();
					}
					this.listBox.SelectedNode = node;
					if (isExpanded) newNode.ExpandAll();
				}
			}
			base.DownButtonClick(sender, e);
		}

		/// <summary>
		/// Marks the editor dirty when a control loaded into the tree changes. On Caption or Name
		/// changes it relabels the selected node. Every member change of a ribbon control is
		/// forwarded to UpdateProps for the preview.
		/// </summary>
		protected override void ComponentChanged(ComponentChangedEventArgs e)
		{
			if (!this.dirty)
			{
				foreach (object item in this.originalItems)
				{
					if (item == e.Component) 
					{
						this.dirty = true;
						break ;
					}
				}
			}

			if (e.Member != null && e.Component is ADXRibbonCustomControl)
			{
				if (Globals.CompareADXStrings(e.Member.Name, "Caption") || Globals.CompareADXStrings(e.Member.Name, "Name"))
				{
					if (this.listBox.SelectedNode != null)
					{
						ADXRibbonCustomControl control = ((ListItem) this.listBox.SelectedNode.Tag).Value as ADXRibbonCustomControl;
						// Boxes and button groups are always labelled by site name. Other controls
						// use their caption, or the site name when the caption is empty. The node
						// relabelled is the selected one, whichever component raised the event.
						if ((control is ADXRibbonBox) || (control is ADXRibbonButtonGroup))
						{
							this.listBox.SelectedNode.Text = control.Site.Name;
						}
						else if (control.AsRibbon.Caption != string.Empty)
						{
							this.listBox.SelectedNode.Text = control.AsRibbon.Caption;
						}
						else
						{
							this.listBox.SelectedNode.Text = control.Site.Name;
						}
					}
					// For Name, UpdateProps has no matching branch, so only the label changes.
					this.UpdateProps(e.Component as ADXRibbonCustomControl, e.Member.Name, e.OldValue, e.NewValue);
				}
				else
				{
					this.UpdateProps(e.Component as ADXRibbonCustomControl, e.Member.Name, e.OldValue, e.NewValue);
				}
			}
		}

		/// <summary>
		/// Creates, appends and returns the tree node for control, and adds the control to the
		/// preview under its collection owner's Id. The control must already be in a Controls
		/// collection, since Collection.Owner names its parent.
		/// </summary>
		private TreeNode AddInstance(TreeNodeCollection nodes, ADXRibbonCustomControl control ) 
		{ 
			ListItem item = new ListItem(control);
			
			TreeNode newNode = new TreeNode();
			newNode.Tag = item;
			newNode.ImageIndex = this.SetImage(control);
			newNode.SelectedImageIndex = newNode.ImageIndex;
            if (control.AsRibbon.Caption != string.Empty)
            {
				newNode.Text = control.AsRibbon.Caption;
            }
            else
            {
				newNode.Text = control.Site.Name;
			}

			nodes.Add(newNode);

			if (this.ribbonDesigner != null && this.Context.Instance is ADXRibbonTab)
			{
				this.ribbonDesigner.Tabs.AddControl(this.GetRibbonType(control), control.Collection.Owner.AsRibbon.Id, control.AsRibbon.Id, control.AsRibbon.Caption);
				this.SynchronizeProps(control);
			}

			return newNode;
		}

		/// <summary>
		/// Creates a control of the given type as the last child of the selected node, which must
		/// have a Controls collection. A new split button also gets a child menu, created and added
		/// the same way. Afterwards the selection moves to the new node's parent, Items is rebuilt
		/// from the root's children, and the command states are refreshed. Any exception goes to
		/// DisplayError.
		/// </summary>
		private void CreateAndAddInstance(Type type) 
		{ 
			TreeNode parentNode = null;
			TreeNode treeNode = null;
			ADXRibbonCustomControl control = null;
			ADXRibbonCustomControl parentControl = null;
			ADXRibbonCustomControl adxNode = null;

			try
			{
				if (this.listBox.SelectedNode != null)
				{
					parentNode = this.listBox.SelectedNode.Parent;
					// get Parent Component
					if (parentNode != null) 
					{
						parentControl = ((ListItem)parentNode.Tag).Value as ADXRibbonCustomControl;
					}
					// get Component
					adxNode = ((ListItem)this.listBox.SelectedNode.Tag).Value as ADXRibbonCustomControl;
				}
				if (adxNode != null) 
				{
					// A null or non-ribbon result from CreateInstance leaves everything unchanged.
					control = this.CreateInstance(type) as ADXRibbonCustomControl;					

					if (control != null) 
					{
						this.dirty = true;
						if (this.createdItems == null)
						{
							this.createdItems = new ArrayList();
						}
						if (adxNode.AsRibbon.Controls != null)
						{
							// add to controls collection
							adxNode.AsRibbon.Controls.Add(control, adxNode.AsRibbon.Ribbons);
							// add to personal controls collection
							if (parentControl != null) 
							{
								// A selected node that has a parent is not the root, so its
								// Controls is replaced by a copy, as elsewhere.
								ADXRibbonControlCollection children = adxNode.AsRibbon.Controls;
								TypeDescriptor.GetProperties(adxNode)["Controls"].SetValue(adxNode, children.Copy());
								children.Clear();
								children.Dispose();
							}
							// add new node to control
							try
							{ 
								this.listBox.BeginUpdate();
								if (this.ribbonDesigner != null && this.Context.Instance is ADXRibbonTab)
								{
									this.ribbonDesigner.Tabs.BeginUpdate(control.Collection.Owner.AsRibbon.Id);
								}

								// The node goes under the selected node, so new controls are
								// always children of the selection, never siblings.
								treeNode = this.AddInstance(this.listBox.SelectedNode.Nodes, control);
                                if (control is ADXRibbonSplitButton)
                                {
									// The split button's menu is added to the split button's own
									// Controls before its node is created, because AddInstance
									// reads the menu's collection owner.
									ADXRibbonCustomControl childControl = this.CreateInstance(typeof(ADXRibbonMenu)) as ADXRibbonCustomControl;
									control.AsRibbon.Controls.Add(childControl, control.AsRibbon.Ribbons);
									this.AddInstance(treeNode.Nodes, childControl);
									treeNode.Expand();
                                }

								// Only controls added directly under the root are tracked in
								// createdItems, so only they take the direct removal path in
								// RemoveButtonClick.
								if (this.Context.Instance.Equals(adxNode)) this.createdItems.Add(control);	
							}
							finally
							{
								this.listBox.EndUpdate();
								if (this.ribbonDesigner != null && this.Context.Instance is ADXRibbonTab)
								{
									this.ribbonDesigner.Tabs.EndUpdate(control.Collection.Owner.AsRibbon.Id);
								}
							}
						}

						// apply new nodes
						treeNode.Parent.Expand();
						// The new node's parent is the node that was selected, so reselecting it
						// means repeated clicks keep adding under the same container.
						this.listBox.SelectedNode = treeNode.Parent;
						this.listBox.Invalidate();
						object[] values = new Object[this.listBox.Nodes[0].Nodes.Count];
						for (int i=0; i<values.Length; i++)
						{
							values[i] = ((ListItem) this.listBox.Nodes[0].Nodes[i].Tag).Value;
						}
						this.Items = values;
						this.UpdateEnabled();
					}
				}
			}
			catch (Exception ex)
			{
				this.DisplayError(ex);
			}
		}

		/// <summary>
		/// Lets the base form use the same icon strip as the toolbar and the tree.
		/// </summary>
		protected override ImageList GetImages() 
		{ 
			return this.imageList1;
		}

		/// <summary>
		/// Sets a Move effect when the dragged node may be dropped on dropNode, and otherwise
		/// leaves e.Effect as it is. The root cannot be dragged, nor can a control inside a split
		/// button. A target with its own Controls must accept the dragged type and would receive it
		/// as a child. A target without Controls passes the test to its parent, where the control
		/// would be inserted before the target. Moves within the same parent are always allowed;
		/// moves to another parent only while its limit leaves room.
		/// </summary>
		protected override void DragOverCondition(TreeNode dropNode, DragEventArgs e) 
		{
			IADXRibbonComponent dragControl = ((ListItem)dragNode.Tag).Value as IADXRibbonComponent;
			// Can't drag control in Control collection
			if (!(dragControl.Root).Equals(dragControl)) 
			{
				// For a non-root control the dragged node has a parent node; its control is
				// compared with the target below to detect a reorder.
				IADXRibbonComponent dragControlParent  = ((ListItem)dragNode.Parent.Tag).Value as IADXRibbonComponent;
				// Can't drag control from SpliButton collection
				if (dragControlParent is ADXRibbonSplitButton)
				{
					return;
				}

				IADXRibbonComponent  control = ((ListItem)dropNode.Tag).Value as IADXRibbonComponent;
				IADXRibbonComponent  parentControl  = null;
				if (dropNode.Parent != null) 
				{
					parentControl = ((ListItem)dropNode.Parent.Tag).Value as IADXRibbonComponent ;
				}

				// Can drag-drop if Control has it's own Controls collection
				if (control.Controls != null)
				{
					if (control.IsControlAllowed(dragControl))
					{
						// drag on same parent
						if (control.Equals(dragControlParent))
						{
							e.Effect = DragDropEffects.Move;
							return;
						}
						// or in any other parent
						if (control.Controls.Restricted == 0 || control.Controls.Count < control.Controls.Restricted) 
						{
							e.Effect = DragDropEffects.Move;
							return;
						}
					}
				}
				// In this case we will drag on the parent who controls the Controls collection!!!
				else if (parentControl != null && parentControl.IsControlAllowed(dragControl))
				{
					// drag on same parent
					if (parentControl.Equals(dragControlParent))
					{
						e.Effect = DragDropEffects.Move;
						return;
					}
					// or in any other parent
					if (parentControl.Controls.Restricted == 0 || parentControl.Controls.Count < parentControl.Controls.Restricted) 
					{
						e.Effect = DragDropEffects.Move;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Moves the dragged node and its control out of their parent and into the drop target. A
		/// target with its own Controls gets the control appended as its last child; otherwise the
		/// control is inserted just before the target in the target's parent. The preview gets the
		/// new position through SetParent, and a receiving parent that is not the root gets a copy
		/// of its Controls assigned, as elsewhere.
		/// </summary>
		protected override void DragDropCondition(TreeNode dropNode, DragEventArgs e) 
		{
			this.dirty = true;
			IADXRibbonComponent dragControl = ((ListItem)dragNode.Tag).Value as IADXRibbonComponent;
			// remove drag node
			TreeNode parentDragNode = dragNode.Parent;
			ADXRibbonControlCollection childrenDragNode = (((ListItem)parentDragNode.Tag).Value as IADXRibbonComponent).Controls;
			// The node and its control are detached from the old parent first, and the old
			// parent's Controls is changed in place.
			parentDragNode.Nodes.Remove(dragNode);
			// remove component from control
			childrenDragNode.Remove(dragControl as ADXRibbonCustomControl);
			
			IADXRibbonComponent control = ((ListItem)dropNode.Tag).Value as IADXRibbonComponent;
			// If control has it's own Controls collection ...
			if (control.Controls != null)
			{
				ADXRibbonControlCollection children = control.Controls;
				// The dragged node, with its subtree, is appended to the target node, matching the
				// Add to the target's collection.
				dropNode.Nodes.Add(dragNode);
				// add component to control
				children.Add(dragControl as ADXRibbonCustomControl);

				if (this.ribbonDesigner != null && this.Context.Instance is ADXRibbonTab)
				{
					this.ribbonDesigner.Tabs.BeginUpdate(dragControl.Collection.Owner.AsRibbon.Id);
					this.ribbonDesigner.Tabs.SetParent(dragControl.Collection.Owner.AsRibbon.Id, dragControl.Id, children.IndexOf(dragControl as ADXRibbonCustomControl));
					this.ribbonDesigner.Tabs.EndUpdate(dragControl.Collection.Owner.AsRibbon.Id);
				}

				if (!((control).Root.Equals(control)))
				{
					TypeDescriptor.GetProperties(control)["Controls"].SetValue(control, children.Copy());
					children.Clear();
					children.Dispose();
				}
			}
			else
			{
				TreeNode parentDropNode = dropNode.Parent;
				IADXRibbonComponent parentControl = ((ListItem)parentDropNode.Tag).Value as IADXRibbonComponent;
				ADXRibbonControlCollection childrenDropNode = (parentControl).Controls;
				// The index is read after the dragged control was removed. With A, B, C and A
				// dropped on C, C is at 1 and A is inserted there, giving B, A, C; the tree insert
				// at dropNode.Index gives the same order.
				int index = childrenDropNode.IndexOf(control as ADXRibbonCustomControl);
				if (index > -1)
				{
					parentDropNode.Nodes.Insert(dropNode.Index, dragNode);
					// add component to control
					childrenDropNode.Insert(index, dragControl as ADXRibbonCustomControl);
					if (this.ribbonDesigner != null && this.Context.Instance is ADXRibbonTab)
					{
						this.ribbonDesigner.Tabs.BeginUpdate(dragControl.Collection.Owner.AsRibbon.Id);
						this.ribbonDesigner.Tabs.SetParent(dragControl.Collection.Owner.AsRibbon.Id, dragControl.Id, index);
						this.ribbonDesigner.Tabs.EndUpdate(dragControl.Collection.Owner.AsRibbon.Id);
					}
					if (!((parentControl).Root.Equals(parentControl)))
					{
						TypeDescriptor.GetProperties(parentControl)["Controls"].SetValue(parentControl, childrenDropNode.Copy());
						childrenDropNode.Clear();
						childrenDropNode.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Handles toolbar clicks: a Type tag creates that control, "remove" deletes the selection,
		/// and "style" advances to the next style entry. The "up" and "down" tags are handled only
		/// from the context menu.
		/// </summary>
		private void topToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (e.Button.Tag is string)
			{
				if (Globals.CompareADXStrings((string) e.Button.Tag, "remove"))
				{
					this.RemoveButtonClick(e.Button, EventArgs.Empty);
					return;
				}

				if (Globals.CompareADXStrings((string) e.Button.Tag, "style"))
				{
					// Cycles 1, 2, 3, 1; from 3 it wraps to 1, and entry 0 is applied.
					currentStyle++;
					if (currentStyle > 3) currentStyle = 1;
					this.styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], EventArgs.Empty);
					return;
				}
			}
			else if (e.Button.Tag is Type)
			{
				this.CreateAndAddInstance(e.Button.Tag as Type);
			}
		}

		/// <summary>
		/// Checks only the chosen style entry, sends that entry's style value to the preview with
		/// an empty control Id, and stores the entry's one-based position in currentStyle.
		/// </summary>
		private void styleMenu_Click(object sender, EventArgs e)
		{
			int i;
			for(i = 0; i < styleContextMenu.MenuItems.Count; i++)
			{
				styleContextMenu.MenuItems[i].Checked = false;
			}

			MenuItem item = sender as MenuItem;
			item.Checked = true;

			switch (item.Index)
			{
				case 0: //office 2003
					this.ribbonDesigner.Tabs.UpdateProp(string.Empty, ADXControlPropertyType.ctStyle, 4);
					break; 
				case 1: //office xp
					this.ribbonDesigner.Tabs.UpdateProp(string.Empty, ADXControlPropertyType.ctStyle, 2);
					break; 
				case 2: // office 2000
					this.ribbonDesigner.Tabs.UpdateProp(string.Empty, ADXControlPropertyType.ctStyle, 1);
					break;
			}

			// Keeps the toolbar's cycling in step with a choice made from the menu: picking entry
			// 1 makes the next toolbar click apply entry 2.
			currentStyle = item.Index + 1;
		}
	}
}
