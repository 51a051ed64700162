/*
 * Edits the controls of a context-menu ADXCommandBar as a tree in listBox, and mirrors every
 * change into an optional COM preview, commandbarDesigner, hosted inside leftPanel.
 * OnEditValueChanged builds the tree and the preview from Context.Instance and Items. Adding,
 * deleting, moving and dragging then change the tree, the owning Controls collections, the Items
 * array and the preview together, while ComponentChanged forwards property edits through
 * UpdateProps. Every preview call is skipped while commandbarDesigner is null, so the editor still
 * works without it. Context-menu items share their index with toolbar buttons, and the handlers
 * find a menu item's command through that shared index.
 */
using System;
using System.Resources;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Collections;
using System.Reflection;
using EnvDTE;
using stdole;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// Hidden from COM; extends the tree-view collection form with a toolbar docked in topPanel, a
	/// splitter beside leftPanel, and the preview that CreateDesigner places inside leftPanel.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXContextMenuEditorForm : ADXCustomTreeViewCollectionEditor.ADXCustomCollectionForm
	{
		#region Fields
 
		/// <summary>
		/// Button-style codes sent to the preview for cptButtonStyle; TranslateButtonStyle picks
		/// one of these by name for each ADXMsoButtonStyle, so the numbers written here, not the
		/// source enum's numbers, reach the preview.
		/// </summary>
		private enum InternalButtonStyle
		{
			baButtonAutomatic = 0,
			baButtonIcon = 1,
			baButtonCaption = 2,
			baButtonIconAndCaption = 3,
			baButtonIconAndWrapCaption = 4,
			baButtonIconAndCaptionBellow = 5,
			baButtonWrapCaption = 6,
			baButtonIconAndWrapCaptionBellow = 7
		}

		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem buttonMenuItem;
		private System.Windows.Forms.MenuItem comboMenuItem;
		private System.Windows.Forms.MenuItem deleteMenuItem;
		private System.Windows.Forms.MenuItem upMenuItem;
		private System.Windows.Forms.MenuItem downMenuItem;
		/// <summary>
		/// menuItem1 and menuItem2 are the "-" separators at indices 7 and 9 of contextMenu, lining
		/// up with the toolbar separators at the same button indices.
		/// </summary>
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.ToolBar topToolBar;
		private System.Windows.Forms.ToolBarButton buttonButton;
		private System.Windows.Forms.ToolBarButton comboButton;
		private System.Windows.Forms.ToolBarButton dropdownButton;
		private System.Windows.Forms.ToolBarButton textButton;
		private System.Windows.Forms.ToolBarButton popupButton;
		private System.Windows.Forms.ToolBarButton controlButton;
		private System.Windows.Forms.ToolBarButton advancedButton;
		/// <summary>
		/// toolBarButton8, toolBarButton1 and toolBarButton2 are separators, but they still occupy
		/// button indices, which keeps each toolbar button at the same position as its contextMenu
		/// item.
		/// </summary>
		private System.Windows.Forms.ToolBarButton toolBarButton8;
		private System.Windows.Forms.ToolBarButton deleteButton;
		private System.Windows.Forms.MenuItem dropdownMenuItem;
		private System.Windows.Forms.MenuItem textMenuItem;
		private System.Windows.Forms.MenuItem popupMenuItem;
		private System.Windows.Forms.MenuItem controlMenuItem;
		private System.Windows.Forms.MenuItem advMenuItem;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton moveupButton;
		private System.Windows.Forms.ToolBarButton movedownButton;
		/// <summary>
		/// Runs at a 300 ms interval and turns itself off on its first tick.
		/// </summary>
		private System.Windows.Forms.Timer timerSize;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton styleButton;
		/// <summary>
		/// Drop-down of styleButton with three style entries; the index of the checked entry plus
		/// one is kept in currentStyle.
		/// </summary>
		private System.Windows.Forms.ContextMenu styleContextMenu;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		/// <summary>
		/// Separates leftPanel from the rest of the form; its SplitPosition is what OnSaveSetting
		/// returns and OnLoadSetting restores, and OnResize and DoBarResize keep a third of the
		/// client width free on its far side.
		/// </summary>
		private System.Windows.Forms.Splitter leftSplitter;

		/// <summary>
		/// Owns imageList1 and timerSize, so Dispose releases both through it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// COM preview created in CreateDesigner and released in DestroyDesigner; it is null before
		/// creation, after a failed creation and after release, and every use below checks it
		/// first.
		/// </summary>
		private IADXContextMenu  commandbarDesigner;
		/// <summary>
		/// Left panel width plus originalTableShift2, as last computed in DoBarResize;
		/// RestoreSettings reapplies it, and CreateDesigner subtracts it from originalTableWidth.
		/// </summary>
		private int leftPanelWidth;
		/// <summary>
		/// 1-based index of the checked style entry, kept between 1 and 3; Load applies it and the
		/// style toolbar button cycles it.
		/// </summary>
		private int currentStyle = 1;
		/// <summary>
		/// Cleared while DoControlSelect selects a node, so UpdateEnabled refreshes the commands
		/// without sending SelectControl back to the preview for that selection.
		/// </summary>
		private bool allowSelection = true;
		/// <summary>
		/// Event sink connected to the preview in CreateDesigner; DestroyDesigner disposes it
		/// before it destroys the menu.
		/// </summary>
		private DesignerEvents_SinkHelper designerEvents;

		/// <summary>
		/// A disabled splitter placed in topPanel; the toolbar is brought to the front above it.
		/// </summary>
		private Splitter topSplitter;
		#endregion Fields

		#region Constructors
 
		public ADXContextMenuEditorForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Hands the owning collection editor to the base form. Both constructors run
		/// InitializeComponent, which sets names on controls of the base form (topPanel, leftPanel,
		/// listBox and others), so those controls already exist when it runs.
		/// </summary>
		public ADXContextMenuEditorForm(ADXCustomTreeViewCollectionEditor editor): base(editor)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#endregion Constructors

		#region Implementation

		/// <summary>
		///  Disposes of any objects used by this instance.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Releases components, and with it the image list and the timer, only on explicit
			// disposal; the base call runs on both paths.
			if (disposing)
			{
				if (components != null) components.Dispose();
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		///  Required method for Designer support - do not modify
		///  the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ADXCommandBarEditorForm));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.buttonMenuItem = new System.Windows.Forms.MenuItem();
			this.comboMenuItem = new System.Windows.Forms.MenuItem();
			this.dropdownMenuItem = new System.Windows.Forms.MenuItem();
			this.textMenuItem = new System.Windows.Forms.MenuItem();
			this.popupMenuItem = new System.Windows.Forms.MenuItem();
			this.controlMenuItem = new System.Windows.Forms.MenuItem();
			this.advMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.deleteMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.upMenuItem = new System.Windows.Forms.MenuItem();
			this.downMenuItem = new System.Windows.Forms.MenuItem();
			this.topToolBar = new System.Windows.Forms.ToolBar();
			this.buttonButton = new System.Windows.Forms.ToolBarButton();
			this.comboButton = new System.Windows.Forms.ToolBarButton();
			this.dropdownButton = new System.Windows.Forms.ToolBarButton();
			this.textButton = new System.Windows.Forms.ToolBarButton();
			this.popupButton = new System.Windows.Forms.ToolBarButton();
			this.controlButton = new System.Windows.Forms.ToolBarButton();
			this.advancedButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton8 = new System.Windows.Forms.ToolBarButton();
			this.deleteButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.moveupButton = new System.Windows.Forms.ToolBarButton();
			this.movedownButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.styleButton = new System.Windows.Forms.ToolBarButton();
			this.styleContextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.timerSize = new System.Windows.Forms.Timer(this.components);
			this.leftSplitter = new System.Windows.Forms.Splitter();
			this.topSplitter = new System.Windows.Forms.Splitter();
			this.topPanel.SuspendLayout();
			this.leftPanel.SuspendLayout();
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
																						this.buttonMenuItem,
																						this.comboMenuItem,
																						this.dropdownMenuItem,
																						this.textMenuItem,
																						this.popupMenuItem,
																						this.controlMenuItem,
																						this.advMenuItem,
																						this.menuItem1,
																						this.deleteMenuItem,
																						this.menuItem2,
																						this.upMenuItem,
																						this.downMenuItem});
			// 
			// buttonMenuItem
			// 
			this.buttonMenuItem.Enabled = false;
			this.buttonMenuItem.Index = 0;
			this.buttonMenuItem.OwnerDraw = true;
			this.buttonMenuItem.Text = "Button";
			this.buttonMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.buttonMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.buttonMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// comboMenuItem
			// 
			this.comboMenuItem.Enabled = false;
			this.comboMenuItem.Index = 1;
			this.comboMenuItem.OwnerDraw = true;
			this.comboMenuItem.Text = "ComboBox";
			this.comboMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.comboMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.comboMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			this.comboMenuItem.Visible = false;
			// 
			// dropdownMenuItem
			// 
			this.dropdownMenuItem.Enabled = false;
			this.dropdownMenuItem.Index = 2;
			this.dropdownMenuItem.OwnerDraw = true;
			this.dropdownMenuItem.Text = "DropDown";
			this.dropdownMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.dropdownMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.dropdownMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			this.dropdownMenuItem.Visible = false;
			// 
			// textMenuItem
			// 
			this.textMenuItem.Enabled = false;
			this.textMenuItem.Index = 3;
			this.textMenuItem.OwnerDraw = true;
			this.textMenuItem.Text = "Edit";
			this.textMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.textMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.textMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			this.textMenuItem.Visible = false;
			// 
			// popupMenuItem
			// 
			this.popupMenuItem.Enabled = false;
			this.popupMenuItem.Index = 4;
			this.popupMenuItem.OwnerDraw = true;
			this.popupMenuItem.Text = "Popup Menu";
			this.popupMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.popupMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.popupMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// controlMenuItem
			// 
			this.controlMenuItem.Enabled = false;
			this.controlMenuItem.Index = 5;
			this.controlMenuItem.OwnerDraw = true;
			this.controlMenuItem.Text = "Office Control";
			this.controlMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.controlMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.controlMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// advMenuItem
			// 
			this.advMenuItem.Enabled = false;
			this.advMenuItem.Index = 6;
			this.advMenuItem.OwnerDraw = true;
			this.advMenuItem.Text = "Advanced Control";
			this.advMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.advMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.advMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			this.advMenuItem.Visible = false;
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 7;
			this.menuItem1.Text = "-";
			// 
			// deleteMenuItem
			// 
			this.deleteMenuItem.Enabled = false;
			this.deleteMenuItem.Index = 8;
			this.deleteMenuItem.OwnerDraw = true;
			this.deleteMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.deleteMenuItem.Text = "Delete";
			this.deleteMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.deleteMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.deleteMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 9;
			this.menuItem2.Text = "-";
			// 
			// upMenuItem
			// 
			this.upMenuItem.Enabled = false;
			this.upMenuItem.Index = 10;
			this.upMenuItem.OwnerDraw = true;
			this.upMenuItem.Text = "Move Up";
			this.upMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.upMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.upMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// downMenuItem
			// 
			this.downMenuItem.Enabled = false;
			this.downMenuItem.Index = 11;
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
																						   this.buttonButton,
																						   this.comboButton,
																						   this.dropdownButton,
																						   this.textButton,
																						   this.popupButton,
																						   this.controlButton,
																						   this.advancedButton,
																						   this.toolBarButton8,
																						   this.deleteButton,
																						   this.toolBarButton1,
																						   this.moveupButton,
																						   this.movedownButton,
																						   this.toolBarButton2,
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
			// buttonButton
			// 
			this.buttonButton.ImageIndex = 0;
			this.buttonButton.ToolTipText = "ADXCommandBarButton";
			// 
			// comboButton
			// 
			this.comboButton.ImageIndex = 1;
			this.comboButton.ToolTipText = "ADXCommandBarComboBox";
			this.comboButton.Visible = false;
			// 
			// dropdownButton
			// 
			this.dropdownButton.ImageIndex = 2;
			this.dropdownButton.ToolTipText = "ADXCommandBarDropDownList";
			this.dropdownButton.Visible = false;
			// 
			// textButton
			// 
			this.textButton.ImageIndex = 3;
			this.textButton.ToolTipText = "ADXCommandBarEdit";
			this.textButton.Visible = false;
			// 
			// popupButton
			// 
			this.popupButton.ImageIndex = 4;
			this.popupButton.ToolTipText = "ADXCommandBarPopup";
			// 
			// controlButton
			// 
			this.controlButton.ImageIndex = 5;
			this.controlButton.ToolTipText = "ADXCommandBarControl";
			// 
			// advancedButton
			// 
			this.advancedButton.ImageIndex = 6;
			this.advancedButton.ToolTipText = "ADXCommandBarAdvancedControl";
			this.advancedButton.Visible = false;
			// 
			// toolBarButton8
			// 
			this.toolBarButton8.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// deleteButton
			// 
			this.deleteButton.ImageIndex = 7;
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
			// toolBarButton2
			// 
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// styleButton
			// 
			this.styleButton.DropDownMenu = this.styleContextMenu;
			this.styleButton.ImageIndex = 11;
			this.styleButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.styleButton.ToolTipText = "Style";
			// 
			// styleContextMenu
			// 
			this.styleContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.menuItem3,
																							  this.menuItem4,
																							  this.menuItem5});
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
			// menuItem5
			// 
			this.menuItem5.Index = 2;
			this.menuItem5.Text = "Office 2000";
			this.menuItem5.Click += new System.EventHandler(this.styleMenu_Click);
			// 
			// timerSize
			// 
			this.timerSize.Interval = 300;
			this.timerSize.Tick += new System.EventHandler(this.timerSize_Tick);
			// 
			// leftSplitter
			// 
			this.leftSplitter.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.leftSplitter.Dock = System.Windows.Forms.DockStyle.Left;
			this.leftSplitter.Location = new System.Drawing.Point(200, 0);
			this.leftSplitter.Name = "leftSplitter";
			this.leftSplitter.Size = new System.Drawing.Size(2, 100);
			this.leftSplitter.TabIndex = 1;
			this.leftSplitter.TabStop = false;
			this.Controls.Add(this.leftSplitter);
			this.leftSplitter.BringToFront();
			// 
			// topSplitter
			// 
			this.topSplitter.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.topSplitter.Dock = System.Windows.Forms.DockStyle.Left;
			this.topSplitter.Location = new System.Drawing.Point(0, 0);
			this.topSplitter.Name = "topSplitter";
			this.topSplitter.Size = new System.Drawing.Size(2, 100);
			this.topSplitter.TabIndex = 1;
			this.topSplitter.TabStop = false;
			this.topSplitter.Enabled = false;
			this.topPanel.Controls.Add(this.topSplitter);
			this.topToolBar.BringToFront();
			// 
			// ADXCommandBarEditorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Icon = new System.Drawing.Icon(resources.GetStream("$this.Icon"));
			this.Name = "ADXCommandBarEditorForm";
			this.Load += new System.EventHandler(this.ADXTreeViewEditorForm_Load);
			this.leftPanel.ResumeLayout(false);
			this.topPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Realigns the table panel after the left area changes size. The left edge moves to width
		/// plus originalTableShift2, and the table's width changes by the opposite amount, so its
		/// right edge stays fixed. For example, with leftPanelWidth 210, width 250 and
		/// originalTableShift2 10, changeWidth is 210 - 260 = -50, so the table narrows by 50 and
		/// its Left becomes 260.
		/// </summary>
		internal override void DoBarResize(int width, int height)
		{
			// Keeps at least a third of the client width on the far side of leftSplitter while the
			// user drags it.
			leftSplitter.MinExtra = ClientSize.Width/3;

			int changeWidth = leftPanelWidth - (width + originalTableShift2);
			leftPanelWidth = width + originalTableShift2;

			// Top moves to just below topPanel, and Height grows by however far Top moved up, so
			// the bottom edge of the table stays put. With Top 40, topPanel.Height 28 and
			// originalTableShift 4, changeHeight is 8, Height grows by 8 and Top becomes 32.
			int changeHeight = overArchingTableLayoutPanel.Top - (topPanel.Height + originalTableShift);

			overArchingTableLayoutPanel.Height += changeHeight;
			overArchingTableLayoutPanel.Width += changeWidth;
			overArchingTableLayoutPanel.Top = topPanel.Height + originalTableShift;
			overArchingTableLayoutPanel.Left = leftPanelWidth;
		}

		/// <summary>
		/// Reapplies the stored left width and realigns the table under topPanel with its bottom
		/// edge fixed, the same way DoBarResize does, before the base RestoreSize runs.
		/// </summary>
		protected override void RestoreSettings()
		{
			leftPanel.Width = leftPanelWidth;

			int changeHeight = overArchingTableLayoutPanel.Top - (topPanel.Height + originalTableShift);

			overArchingTableLayoutPanel.Top = topPanel.Height + originalTableShift;
			overArchingTableLayoutPanel.Height += changeHeight;
			RestoreSize();
		}

		/// <summary>
		/// After the base resize, pulls leftSplitter back if the right side would become narrower
		/// than a third of the client width; this runs only once the preview exists and leftPanel
		/// is shown.
		/// </summary>
		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize (e);
			if (leftSplitter!= null && leftPanel != null && commandbarDesigner != null && leftPanel.Visible) 
			{
				int minRightPanelWidth = this.ClientSize.Width/3;
				// Example: at client width 900 the minimum right width is 300, so any
				// SplitPosition of 600 or more is reset to 900 - 300 - 10 = 590.
				if (leftSplitter.SplitPosition >= (this.ClientSize.Width - minRightPanelWidth))
				{
					leftSplitter.SplitPosition = this.ClientSize.Width - minRightPanelWidth - 10;
				}
			}
		}

		/// <summary>
		/// Interprets the saved setting entries. With five or more entries, the fifth is the
		/// leftSplitter position. With exactly two or four, the first two are overwritten with the
		/// form's current width plus leftPanel.Width and with its current height. Other lengths
		/// change nothing, and the method returns true in every case.
		/// </summary>
		protected override bool OnLoadSetting(string[] settings)
		{
			if (settings.Length >= 5)
			{
				// Convert.ToInt32 throws on text that is not an integer, so a malformed fifth
				// entry raises an exception out of this method.
				if (leftSplitter != null)
					leftSplitter.SplitPosition = Convert.ToInt32(settings[4].Trim());
			}
			else if ((settings.Length == 2) || (settings.Length == 4))
			{
				// The array is changed in place, so the caller sees the new values; the width is
				// widened by the left panel, for example a form width of 600 plus a panel width of
				// 200 gives 800.
				settings[0] = (this.Size.Width + leftPanel.Width).ToString();
				settings[1] = this.Size.Height.ToString();
			}
			return true;
		}

		/// <summary>
		/// The extra setting this form contributes is the splitter position as decimal text, the
		/// same kind of value that OnLoadSetting reads from the fifth entry.
		/// </summary>
		protected override string OnSaveSetting()
		{
			return leftSplitter.SplitPosition.ToString();
		}

		/// <summary>
		/// Finds the node whose component tag matches controlID under Globals.CompareADXStrings. It
		/// first checks every node of this level, and only if none matches does it search each
		/// child collection in order, recursively. A bar's tag is its CommandBarTag and any other
		/// value's tag is its ControlTag, so each node's Tag must hold a ListItem whose value is
		/// one of the two. Returns null when nothing matches or the collection is empty.
		/// </summary>
		protected TreeNode FindNode(string controlID, TreeNodeCollection collection)
		{
			TreeNode node = null;
			for(int i = 0; i < collection.Count; i++)
			{
				if (collection[i] != null)
				{
					string tempTag = string.Empty;
					object component = ((ListItem)collection[i].Tag).Value;
					if (component is ADXCommandBar)
					{
						tempTag = (component as ADXCommandBar).CommandBarTag;
					}
					else
					{
						tempTag = (component as ADXCommandBarControl).ControlTag;
					}
					if (Globals.CompareADXStrings(controlID, tempTag))
					{
						node = collection[i];
						break;
					}
				}
			}
			// Shallower matches win: a tag found at this level is returned even if a descendant of
			// an earlier sibling carries the same tag.
			if (node == null)
			{
				for (int i = 0; i < collection.Count; i++)
				{
					if (collection[i] != null && collection[i].Nodes != null && collection[i].Nodes.Count > 0)
					{
						node = FindNode(controlID, collection[i].Nodes);
						if (node != null)
							break;
					}
				}
			}
			return node;
		}
		/// <summary>
		/// Selects, in the tree, the node whose tag matches controlID and expands its parent so
		/// that the node is visible; an unknown ID leaves the selection as it was.
		/// </summary>
		internal override void DoControlSelect(string controlID)
		{
			// While this flag is false, UpdateEnabled refreshes the commands but skips
			// SelectControl; the finally block turns it back on even if the lookup throws.
			allowSelection = false;
			try
			{
				TreeNode node = FindNode(controlID, listBox.Nodes);
				if (node != null)
				{
					listBox.SelectedNode = node;
					if (node.Parent != null) 
						node.Parent.Expand();
					UpdateEnabled();
				}
			}
			finally
			{
				allowSelection = true;
			}
		}
		
		/// <summary>
		/// This runs only when no preview exists yet. If the ProgID is not registered, CreateObject
		/// throws and the catch below hides both panels. The preview window is created inside leftPanel,
		/// whose handle is passed to it. On any failure, both panels are hidden and the COM object
		/// is released, so the form falls back to the plain editor.
		/// </summary>
		internal override void CreateDesigner()
		{
			if (commandbarDesigner == null)
			{
				try
				{
					object type = Microsoft.VisualBasic.Interaction.CreateObject("AdxVSTODesign.AdxContextMenu"); 
					if (type != null)
					{
						commandbarDesigner = type as IADXContextMenu;
						// The preview receives leftPanel's window handle as an int and creates its
						// menu inside that window.
						commandbarDesigner.CreateMenu((int)leftPanel.Handle);
						// The sink is created and connected only after CreateMenu has returned, so
						// if CreateMenu throws, designerEvents is never assigned and the catch
						// block releases the COM object.
						designerEvents = new DesignerEvents_SinkHelper(this);
						designerEvents.ConnectTo(commandbarDesigner);
						
						// restore
						leftPanel.Width = 200;
						int changeHeight = overArchingTableLayoutPanel.Top - (topPanel.Height + originalTableShift);
						overArchingTableLayoutPanel.Top = topPanel.Height + originalTableShift;
						overArchingTableLayoutPanel.Height += changeHeight;
						// The table takes whatever width remains after leftPanelWidth; for
						// example, originalTableWidth 800 and leftPanelWidth 210 give 590.
						overArchingTableLayoutPanel.Width = originalTableWidth- leftPanelWidth;
						topPanel.Visible = true;
						leftPanel.Visible = true;
					}
				}
				catch(Exception e)
				{
					MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					topPanel.Visible = false;
					leftPanel.Visible = false;
					if (commandbarDesigner != null) 
					{
						if (System.Runtime.InteropServices.Marshal.IsComObject(commandbarDesigner)) System.Runtime.InteropServices.Marshal.ReleaseComObject(commandbarDesigner);
						commandbarDesigner = null;
					}
				}
			}
		}

		/// <summary>
		/// Tears the preview down in the reverse order of CreateDesigner: the event sink is
		/// disposed first, then DestroyMenu runs, then the COM reference is released and the field
		/// is set to null, so a second call does nothing.
		/// </summary>
		internal override void DestroyDesigner()
		{
			if (commandbarDesigner != null) 
			{
				designerEvents.Dispose();
				commandbarDesigner.DestroyMenu();
				if (System.Runtime.InteropServices.Marshal.IsComObject(commandbarDesigner)) System.Runtime.InteropServices.Marshal.ReleaseComObject(commandbarDesigner);
				commandbarDesigner = null;
			}
		}

		/// <summary>
		/// Fixed identifier this form returns for its base class.
		/// </summary>
		internal override string DesignerID()
		{
			return "ContextMenuControlsDesigner";
		}

		/// <summary>
		/// Walks a popup's controls depth-first. For each control it adds one tree node under
		/// parent, records the control in originalItems, registers it in the preview under its
		/// owning popup's ControlTag, and recurses into nested popups. OnEditValueChanged calls
		/// this inside its BeginUpdate/EndUpdate pair, so these preview additions are batched with
		/// the top-level ones.
		/// </summary>
		private void ProcessSubNodes(TreeNode parent, ADXCommandBarPopupControlCollection controls)
		{
			TreeNode node;
			ListItem item;
			ADXCommandBarControl component;
			for (int i = 0; i < controls.Count; i++)
			{
				component = controls[i];
				
				node = new TreeNode();
				item = new ListItem(component);
				node.Tag = item;
				node.ImageIndex = SetImage(component);
				node.SelectedImageIndex = node.ImageIndex;
				// An empty Caption falls back to the component's site name as the node text; the
				// same rule labels nodes everywhere in this form.
				if (component.Caption != string.Empty)
				{
					node.Text = component.Caption;
				}
				else 
				{
					node.Text = component.Site.Name;
				}
				parent.Nodes.Add(node);
				originalItems.Add(component);

				// add control into the designer
				if (commandbarDesigner != null) 
				{
					// The parent tag comes from the control's own Collection.Owner cast to
					// ADXCommandBarPopup; SynchronizeProps then pushes the control's current
					// properties to the tag that was just registered.
					commandbarDesigner.Items.AddControl(GetControlType(component), (component.Collection.Owner as ADXCommandBarPopup).ControlTag, component.ControlTag, component.Caption);
					SynchronizeProps(component);
				}

				if (component is ADXCommandBarPopup)
				{
					ProcessSubNodes(node, (component as ADXCommandBarPopup).Controls);
				}
			}
		}

		/// <summary>
		/// Rebuilds the tree and the preview from scratch whenever the edited value changes. The
		/// root node is Context.Instance, the ADXCommandBar being edited. Its children come from
		/// Items, and popups are expanded through ProcessSubNodes. originalItems is refilled with
		/// every control seen, and ComponentChanged later uses it to decide whether a change makes
		/// the collection dirty.
		/// </summary>
		protected override void OnEditValueChanged()
		{
			// Before rebuilding, collectionUpdated is set to false, and originalItems is created
			// on first use or emptied otherwise, so controls from a previous value never count as
			// original.
			this.collectionUpdated = false;
			if (originalItems == null)
			{
				originalItems = new ArrayList();
			}
			originalItems.Clear();
			listBox.Nodes.Clear();
			if (EditValue != null)
			{
				ListItem item;
				TreeNode node, node2;
				ADXCommandBar component = null;
				ADXCommandBarControl control = null;
				
				try 
				{
					// Tree and preview updates are batched; the finally block closes both batches
					// even if building a node throws, so neither is left suspended.
					listBox.BeginUpdate();
					if (commandbarDesigner != null) 
					{
						commandbarDesigner.Items.BeginUpdate(string.Empty);
					}
					
					// add Control into the property browser
					this.Text = "ADXContextMenu Controls Collection";
					propertyBrowser.Site = new PropertyGridSite(this.Context, propertyBrowser);
					node2 = new TreeNode();
					// Context.Instance is cast to ADXCommandBar; the root node's label and the
					// preview's root entry both come from this bar.
					component = this.Context.Instance as ADXCommandBar;
					item = new ListItem(component);
					node2.Tag = item;
					node2.ImageIndex = SetImage(component);
					node2.SelectedImageIndex = node2.ImageIndex;
					if (component.CommandBarName != string.Empty)
					{
						node2.Text = component.CommandBarName;
					}
					else 
					{
						node2.Text = component.Site.Name;
					}
					listBox.Nodes.Add(node2);

					// add control into the designer
					if (commandbarDesigner != null)
					{
						// The bar enters the preview as ctMenubar with an empty parent tag and an
						// empty caption; the top-level controls then name its CommandBarTag as
						// their parent.
						commandbarDesigner.Items.AddControl(ADXControlType.ctMenubar, string.Empty, component.CommandBarTag, string.Empty);
					}
					
					// Items holds only the top-level controls, each taken as an
					// ADXCommandBarControl; nested controls are reached through their popup's
					// Controls.
					foreach(object o in Items)
					{
						control = o as ADXCommandBarControl;

						node = new TreeNode();
						item = new ListItem(control);
						node.Tag = item;
						node.ImageIndex = SetImage(control);
						node.SelectedImageIndex = node.ImageIndex;
						if (control.Caption != string.Empty)
						{
							node.Text = control.Caption;
						}
						else 
						{
							node.Text = control.Site.Name;
						}
						node2.Nodes.Add(node);
						originalItems.Add(control);
                        
						// add control into the designer
						if (commandbarDesigner != null) 
						{
							commandbarDesigner.Items.AddControl(GetControlType(control), component.CommandBarTag, control.ControlTag, control.Caption);
							SynchronizeProps(control);
						}

						if (control is ADXCommandBarPopup)
						{
							ProcessSubNodes(node, (control as ADXCommandBarPopup).Controls);
						}
					}
				}
				finally 
				{
					listBox.EndUpdate();
					if (commandbarDesigner != null) 
					{
						commandbarDesigner.Items.EndUpdate(string.Empty);
					}
				}
				// After both batches close, the root is selected and the tree is fully expanded,
				// and UpdateEnabled sets the commands for a root selection.
				listBox.SelectedNode = node2;
				listBox.ExpandAll();
				UpdateEnabled();
			}
			// Runs whether or not EditValue was null, so an empty tree still gets its item height
			// adjusted.
			AdjustListBoxItemHeight();
		}

		/// <summary>
		/// Maps a control's runtime type to the preview's control kind. The specific types are
		/// tested before ADXCommandBarControl, which matches every control, so
		/// ADXCommandBarAdvancedControl and any other control both become ctAddInControl. Because
		/// the parameter is already an ADXCommandBarControl, only null reaches ctNone.
		/// </summary>
		private ADXControlType GetControlType(ADXCommandBarControl control)
		{
			if (control is ADXCommandBarButton)
			{
				return ADXControlType.ctButton;
			}
			if (control is ADXCommandBarComboBox)
			{
				return ADXControlType.ctComboBox;
			}
			if (control is ADXCommandBarEdit)
			{
				return ADXControlType.ctEditBox;
			}
			if (control is ADXCommandBarDropDownList)
			{
				return ADXControlType.ctDropDownList;
			}
			if (control is ADXCommandBarPopup)
			{
				return ADXControlType.ctPopup;
			}
			if (control is ADXCommandBarAdvancedControl)
			{
				return ADXControlType.ctAddInControl;
			}
			if (control is ADXCommandBarControl)
			{
				return ADXControlType.ctAddInControl;
			}
			return ADXControlType.ctNone;
		}

		/// <summary>
		/// Forwards one changed property of a control to the preview. The property name is compared
		/// with Globals.CompareADXStrings against a fixed list and mapped to an
		/// ADXControlPropertyType; a name that is not on the list sends nothing. The whole update
		/// sits between BeginUpdate and EndUpdate on the control's tag. Any exception, whether from
		/// the preview or from reading the control, is shown in a message box instead of
		/// propagating to ComponentChanged.
		/// </summary>
		private void UpdateProps(ADXCommandBarControl control, string propName, object oldValue, object newValue)
		{
			try 
			{
				// synchronize Designer state
				if (commandbarDesigner != null)
				{
					try 
					{
						commandbarDesigner.Items.BeginUpdate(control.ControlTag);
						
						// update properties
						if (Globals.CompareADXStrings(propName, "BeginGroup"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptBeginGroup, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Caption"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptCaption, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Enabled"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptEnabled, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Height"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptHeight, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Width"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptWidth, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "TooltipText"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptTooltipText, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Visible"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptVisible, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Style"))
						{
							// Buttons get their style translated to InternalButtonStyle; every
							// other control kind passes the new value through unchanged.
							if (control is ADXCommandBarButton) 
							{
                                commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptButtonStyle, TranslateButtonStyle((ADXMsoButtonStyle)newValue));	
							}
							else
							{
                                commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptButtonStyle, newValue);	
							}
						}
						else if (Globals.CompareADXStrings(propName, "State"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptState, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Image") ||
							Globals.CompareADXStrings(propName, "ImageTransparentColor"))
						{
							// Both Image and ImageTransparentColor rebuild the whole picture from
							// the control's current state rather than from newValue. The image
							// list is the button's own list or, when that is null, the list in the
							// Images property of the designer's root component, found through
							// IDesignerHost.
							IPicture picture = null;
							try 
							{
								if (control.AsButton.Image > -1)
								{
									ImageList imageList = null;
									if (control.AsButton.ImageList == null)
									{
										IDesignerHost idh = Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
										if (idh != null)
										{
											PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(idh.RootComponent);
											PropertyDescriptor pd = pdc.Find("Images", false);
											if (pd != null)
											{
												imageList = (ImageList)pd.GetValue(idh.RootComponent);
											}
										}
									}
									else
									{
										imageList = control.AsButton.ImageList;
									}
									if (imageList != null)
									{
										// The index must fall inside the list; for example, Image
										// 3 with only 3 images leaves the picture null.
										if (imageList.Images.Count > 0 && control.AsButton.Image < imageList.Images.Count)
										{
											Bitmap bitmap = null;

											try 
											{
												// Works on a clone, so MakeTransparent never alters
												// the bitmap held by the image list; the clone is
												// disposed in finally, after ImageToIPicture has
												// made the picture from it.
												bitmap = imageList.Images[control.AsButton.Image].Clone() as Bitmap;
												if (bitmap != null)
												{
													// A transparent color equal to
													// KnownColor.Transparent means that no color is
													// keyed out.
													if (!control.AsButton.ImageTransparentColor.Equals(Color.FromKnownColor(KnownColor.Transparent)))
													{
														bitmap.MakeTransparent(control.AsButton.ImageTransparentColor);	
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
								}

                                // Sent even when picture is still null, for example when Image is
                                // -1, so the preview receives a null picture in that case.
                                commandbarDesigner.Items.UpdatePicture(control.ControlTag, ADXControlPropertyType.cptImage, picture);
							}
							finally 
							{
								// Releases this form's reference to the converted picture once the
								// preview call has returned, whether that call succeeded or threw.
								if (picture != null)
								{
									System.Runtime.InteropServices.Marshal.ReleaseComObject(picture);
								}
							}
						}
                        else if (Globals.CompareADXStrings(propName, "ImageList"))
						{
                                // An ImageList change reads only the button's own list, not the
                                // root component's Images, and needs a non-null new list and an
                                // Image above -1. If the new list is empty or too short for the
                                // current index, the control's Image is reset to -1; for example,
                                // Image 4 with a 3-image list becomes -1 and a null picture is
                                // sent.
                                IPicture picture = null;
                                try
                                {
                                    if (newValue != null && control.AsButton.Image > -1)
                                    {
                                        ImageList imageList = control.AsButton.ImageList;
                                        if (imageList.Images.Count > 0 && control.AsButton.Image < imageList.Images.Count)
                                        {
                                            Bitmap bitmap = null;
                                            try
                                            {
                                                bitmap = imageList.Images[control.AsButton.Image].Clone() as Bitmap;
                                                if (bitmap != null)
                                                {
                                                    if (!control.AsButton.ImageTransparentColor.Equals(Color.FromKnownColor(KnownColor.Transparent)))
                                                    {
                                                        bitmap.MakeTransparent(control.AsButton.ImageTransparentColor);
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
                                        else // no images
                                            control.AsButton.Image = -1;
                                    }
                                    commandbarDesigner.Items.UpdatePicture(control.ControlTag, ADXControlPropertyType.cptImage, picture);
                                }
                                finally
                                {
                                    if (picture != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(picture);
                                    }
                                }
						}
						else if (Globals.CompareADXStrings(propName, "Text"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptText, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "SelectedItemIndex"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptSelectedItemIndex, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Items"))
						{
							// Items are sent as the ToString of the control's current item list
							// rather than as newValue; other control kinds send nothing for this
							// name.
							if (control is ADXCommandBarComboBox) 
							{
                                commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptItems, (control.AsComboBox.Items).ToString());
							}
							else if (control is ADXCommandBarDropDownList) 
							{
                                commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptItems, (control.AsDropDownList.Items).ToString());
							}
						}
						else if (Globals.CompareADXStrings(propName, "ListIndex")) // ComboBox & DropDownList
						{
                            // ListIndex of combo boxes and drop-down lists is sent as the selected
                            // item index, unboxed to int.
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptSelectedItemIndex, (int)newValue);
						}
						else if (Globals.CompareADXStrings(propName, "DropDownLines"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptDropDownLines, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "DropDownWidth"))
						{
                            commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptDropDownWidth, newValue);
						}
					} 
					finally 
					{
						commandbarDesigner.Items.EndUpdate(control.ControlTag);
					}
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Maps each ADXMsoButtonStyle to the InternalButtonStyle of the same meaning by name, so
		/// the numbers the preview receives do not depend on how the source enum is numbered; a
		/// value without a case falls back to baButtonAutomatic.
		/// </summary>
		private InternalButtonStyle TranslateButtonStyle(ADXMsoButtonStyle style)
		{
			switch (style)
			{
				case ADXMsoButtonStyle.msoButtonAutomatic:
					return InternalButtonStyle.baButtonAutomatic;
				case ADXMsoButtonStyle.msoButtonCaption:
					return InternalButtonStyle.baButtonCaption;
				case ADXMsoButtonStyle.msoButtonIcon:
					return InternalButtonStyle.baButtonIcon;
				case ADXMsoButtonStyle.msoButtonIconAndCaption:
					return InternalButtonStyle.baButtonIconAndCaption;
				case ADXMsoButtonStyle.msoButtonIconAndCaptionBelow:
					return InternalButtonStyle.baButtonIconAndCaptionBellow;
				case ADXMsoButtonStyle.msoButtonIconAndWrapCaption:
					return InternalButtonStyle.baButtonIconAndWrapCaption;
				case ADXMsoButtonStyle.msoButtonIconAndWrapCaptionBelow:
					return InternalButtonStyle.baButtonIconAndWrapCaptionBellow;
				case ADXMsoButtonStyle.msoButtonWrapCaption:
					return InternalButtonStyle.baButtonWrapCaption;
			}
			return InternalButtonStyle.baButtonAutomatic;
		}

		/// <summary>
		/// Pushes a control's complete current state to the preview right after it is registered,
		/// whereas UpdateProps sends one changed property. Common properties go first, then those
		/// of the control's kind: state, style and picture for buttons; items, text, index,
		/// drop-down size and style for combo boxes and drop-down lists; style and text for edits.
		/// Errors are shown in a message box rather than thrown, so a failing control does not stop
		/// the rest of a rebuild.
		/// </summary>
		private void SynchronizeProps(ADXCommandBarControl control)
		{
			try 
			{
				// synchronize Designer state
				if (commandbarDesigner != null)
				{
					// update properties
                    commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptBeginGroup, control.BeginGroup);
                    commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptCaption, control.Caption);
                    commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptEnabled, control.Enabled);
                    
					// Height is sent for every kind except ADXCommandBarComboBox; drop-down lists
					// and edits still get it.
					if (!(control is ADXCommandBarComboBox))
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptHeight, control.Height);
                    commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptTooltipText, control.TooltipText);
                    commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptVisible, control.Visible);
                    commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptWidth, control.Width);

					if (control is ADXCommandBarButton) 
					{
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptState, control.AsButton.State);
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptButtonStyle, TranslateButtonStyle(control.AsButton.Style));

						IPicture picture = null;
						try 
						{
							// Picture lookup follows the same rules as the Image case of
							// UpdateProps: the button's own image list or else the root
							// component's Images, an index within range, a clone with the
							// transparent color keyed out, and a null picture when nothing
							// resolves.
							if (control.AsButton.Image > -1)
							{
								ImageList imageList = null;
								if (control.AsButton.ImageList == null)
								{
									IDesignerHost idh = Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
									if (idh != null)
									{
										PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(idh.RootComponent);
										PropertyDescriptor pd = pdc.Find("Images", false);
										if (pd != null)
										{
											imageList = (ImageList)pd.GetValue(idh.RootComponent);
										}
									}
								}
								else
								{
									imageList = control.AsButton.ImageList;
								}
								if (imageList != null && imageList.Images.Count > 0 && control.AsButton.Image < imageList.Images.Count)
								{
									Bitmap bitmap = null;

									try 
									{
										bitmap = imageList.Images[control.AsButton.Image].Clone() as Bitmap;
										if (bitmap != null)
										{
											if (!control.AsButton.ImageTransparentColor.Equals(Color.FromKnownColor(KnownColor.Transparent)))
											{
												bitmap.MakeTransparent(control.AsButton.ImageTransparentColor);	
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
                            commandbarDesigner.Items.UpdatePicture(control.ControlTag, ADXControlPropertyType.cptImage, picture);
						}
						finally 
						{
							if (picture != null)
							{
								System.Runtime.InteropServices.Marshal.ReleaseComObject(picture);
							}
						}
					}
					if (control is ADXCommandBarComboBox) 
					{
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptItems, (control.AsComboBox.Items).ToString());
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptText, control.AsComboBox.Text);
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptSelectedItemIndex, control.AsComboBox.ListIndex);

                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptDropDownLines, control.AsComboBox.DropDownLines);
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptDropDownWidth, control.AsComboBox.DropDownWidth);
                        // Style is read through a cast to ADXCustomCommandBarComboBox, the same
                        // cast that is used for drop-down lists and edits below.
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptButtonStyle, (control.AsComboBox as ADXCustomCommandBarComboBox).Style);
					}
					else if (control is ADXCommandBarDropDownList) 
					{
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptItems, (control.AsDropDownList.Items).ToString());
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptText, control.AsDropDownList.Text);
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptSelectedItemIndex, control.AsDropDownList.ListIndex);

                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptDropDownLines, control.AsDropDownList.DropDownLines);
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptDropDownWidth, control.AsDropDownList.DropDownWidth);
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptButtonStyle, (control.AsDropDownList as ADXCustomCommandBarComboBox).Style);
					}
					else if (control is ADXCommandBarEdit) 
					{
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptButtonStyle, (control.AsEdit as ADXCustomCommandBarComboBox).Style);
                        commandbarDesigner.Items.UpdateProp(control.ControlTag, ADXControlPropertyType.cptText, control.AsEdit.Text);
					}

				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Returns the imageList1 index drawn beside a tree node. Each control index equals the
		/// ImageIndex of the toolbar button that creates that kind (0 button, 1 combo box, 2
		/// drop-down list, 3 edit, 4 popup, 5 control, 6 advanced), and a bar uses 10.
		/// ADXCommandBarAdvancedControl is tested before the ADXCommandBarControl fallback, and
		/// anything else yields -1.
		/// </summary>
		private int SetImage(object component)
		{
			if (component is ADXCommandBar)
			{
				return 10;
			}
			else if (component is ADXCommandBarButton)
			{
				return 0;
			}
			else if (component is ADXCommandBarComboBox)
			{
				return 1;
			}
			else if (component is ADXCommandBarDropDownList)
			{
				return 2;
			}
			else if (component is ADXCommandBarEdit)
			{
				return 3;
			}
			else if (component is ADXCommandBarPopup)
			{
				return 4;
			}
			else if (component is ADXCommandBarAdvancedControl)
			{
				return 6;
			}
			else if (component is ADXCommandBarControl)
			{
				return 5;
			}
			return -1;
		}

		/// <summary>
		/// Removal is allowed exactly when UpdateEnabled last enabled deleteButton, so a selected
		/// bar is never removable.
		/// </summary>
		protected override bool IsRemoveItemAllowed()
		{
			return deleteButton.Enabled;
		}

		/// <summary>
		/// Recomputes the enabled state of every command from the selected node. Everything is
		/// first disabled except styleButton, then re-enabled according to the selection. Up and
		/// down follow whether the node has a previous or next sibling. A bar enables all add
		/// commands; a popup enables the add commands except advanced controls, plus delete; any
		/// other control enables only delete. Each of these cases also tells the preview to select
		/// the matching tag unless allowSelection is off.
		/// </summary>
		protected override void UpdateEnabled()
		{
			// With no selection, or with a collection that is not editable, the property grid and
			// every command except the style button stay disabled.
			bool bFlag = ((listBox.SelectedNode != null) && CollectionEditable);
			this.propertyBrowser.Enabled = bFlag;
			for (int i = 0; i < this.topToolBar.Buttons.Count; i++)
			{
				this.topToolBar.Buttons[i].Enabled = false;
			}
			this.styleButton.Enabled = true;
			for (int i = 0; i < this.contextMenu.MenuItems.Count; i++)
			{
				this.contextMenu.MenuItems[i].Enabled = false;
			}
			this.upButton.Enabled = false;
			this.downButton.Enabled = false;
			if (bFlag)
			{
				if (listBox.SelectedNode.PrevNode != null)
				{
					upButton.Enabled = true;
					upMenuItem.Enabled = true;
				}
				if (listBox.SelectedNode.NextNode != null)
				{
					this.downButton.Enabled = true;
					this.downMenuItem.Enabled = true;
				}
				if (listBox.SelectedNode.Parent != null)
				{
					object objParent = ((ListItem)listBox.SelectedNode.Parent.Tag).Value;
				}
				object objItem;
				// The value of the selected node's ListItem decides which commands apply; every
				// enable below uses CollectionEditable, which is true here because bFlag required
				// it.
				if ((objItem = ((ListItem)listBox.SelectedNode.Tag).Value) is ADXCommandBar)
				{
					this.buttonButton.Enabled = CollectionEditable;
					this.comboButton.Enabled = CollectionEditable;
					this.dropdownButton.Enabled = CollectionEditable;
					this.textButton.Enabled = CollectionEditable;
					this.popupButton.Enabled = CollectionEditable;
					this.controlButton.Enabled = CollectionEditable;
					this.advancedButton.Enabled = CollectionEditable;

					this.buttonMenuItem.Enabled = CollectionEditable;
					this.comboMenuItem.Enabled = CollectionEditable;
					this.dropdownMenuItem.Enabled = CollectionEditable;
					this.textMenuItem.Enabled = CollectionEditable;
					this.popupMenuItem.Enabled = CollectionEditable;
					this.controlMenuItem.Enabled = CollectionEditable;
					this.advMenuItem.Enabled = CollectionEditable;
					if (allowSelection && commandbarDesigner != null) 
					{
						commandbarDesigner.Items.SelectControl((objItem as ADXCommandBar).CommandBarTag);
					}
				}
				else if (objItem is ADXCommandBarPopup)
				{
					this.buttonButton.Enabled = CollectionEditable;
					this.comboButton.Enabled = CollectionEditable;
					this.dropdownButton.Enabled = CollectionEditable;
					this.textButton.Enabled = CollectionEditable;
					this.popupButton.Enabled = CollectionEditable;
					this.controlButton.Enabled = CollectionEditable;
					this.deleteButton.Enabled = CollectionEditable;

					this.buttonMenuItem.Enabled = CollectionEditable;
					this.comboMenuItem.Enabled = CollectionEditable;
					this.dropdownMenuItem.Enabled = CollectionEditable;
					this.textMenuItem.Enabled = CollectionEditable;
					this.popupMenuItem.Enabled = CollectionEditable;
					this.controlMenuItem.Enabled = CollectionEditable;

					if (allowSelection && commandbarDesigner != null) 
					{
						commandbarDesigner.Items.SelectControl((objItem as ADXCommandBarPopup).ControlTag);
					}
				}
				else
				{
					this.deleteButton.Enabled = CollectionEditable;
					this.deleteMenuItem.Enabled = CollectionEditable;
					if (allowSelection && commandbarDesigner != null)
					{
						commandbarDesigner.Items.SelectControl((objItem as ADXCommandBarControl).ControlTag);
					}
				}

			}
			base.UpdateEnabled ();
		}

		/// <summary>
		/// Attaches the image list and context menu to the tree and tags each toolbar button with
		/// what it does: a Type to create for the add buttons, or a command string for remove, up,
		/// down and style. menuItem_Click and topToolBar_ButtonClick dispatch on these tags, so the
		/// tags are in place before either handler can act.
		/// </summary>
		private void ADXTreeViewEditorForm_Load(object sender, System.EventArgs e)
		{
			listBox.ImageList = imageList1;
			listBox.ContextMenu = contextMenu;
			buttonButton.Tag = typeof(ADXCommandBarButton);
			comboButton.Tag = typeof(ADXCommandBarComboBox);
			dropdownButton.Tag = typeof(ADXCommandBarDropDownList);
			textButton.Tag = typeof(ADXCommandBarEdit);
			popupButton.Tag = typeof(ADXCommandBarPopup);
			controlButton.Tag = typeof(ADXCommandBarControl);
			advancedButton.Tag = typeof(ADXCommandBarAdvancedControl);
			deleteButton.Tag = "remove";
			moveupButton.Tag = "up";
			movedownButton.Tag = "down";
            styleButton.Tag = "style";

			// Applies the starting style, currentStyle 1, by clicking entry 0 of the style menu,
			// which checks that entry and sends its code to the preview if a preview exists.
			styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], EventArgs.Empty);
		}

		/// <summary>
		/// Finds the command of a context-menu item through the toolbar button at the same index.
		/// For example, "Move Up" has index 10, Buttons[10] is moveupButton tagged "up", and
		/// UpButtonClick runs. Type tags create a new control, and the separators have no Click
		/// handler.
		/// </summary>
		private void menuItem_Click(object sender, System.EventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			ToolBarButton button = topToolBar.Buttons[item.Index];
			if (button.Tag is string)
			{
				if (Globals.CompareADXStrings((string)button.Tag, "remove"))
				{
					RemoveButtonClick(button, EventArgs.Empty);
				}
				else if (Globals.CompareADXStrings((string)button.Tag, "up"))
				{
					// The base form's upButton and downButton are passed as senders, not the
					// hidden toolbar buttons.
					UpButtonClick(upButton, EventArgs.Empty);
				}
				else if (Globals.CompareADXStrings((string)button.Tag, "down"))
				{
					DownButtonClick(downButton, EventArgs.Empty);
				}
			}
			else if (button.Tag is Type)
			{
				CreateAndAddInstance(button.Tag as Type);
			}
		}

		/// <summary>
		/// Owner-draws a context-menu item with MenuHelper. The background is drawn first, then
		/// either a separator or the item with the icon of the toolbar button at the same index;
		/// the icon index is -1 when the item's index is past the end of the toolbar.
		/// </summary>
		private void menuItem_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			MenuHelper helper = new MenuHelper(item, e.Graphics, imageList1);
			bool selected = ((e.State & DrawItemState.Selected) > 0);
			helper.DrawBackground(e.Bounds, selected);
			if (helper.IsSeperator())
			{
				helper.DrawSeperator(e.Bounds);
				return;
			}
			int imageIndex = -1;
			if (item.Index < topToolBar.Buttons.Count)
			{
				ToolBarButton button = topToolBar.Buttons[item.Index];
				imageIndex = button.ImageIndex;
			}
			helper.DrawMenu(e.Bounds, selected, imageIndex);
		}

		/// <summary>
		/// Sizes each owner-drawn item with a MenuHelper built on the same image list that drawing
		/// uses.
		/// </summary>
		private void menuItem_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			MenuHelper helper = new MenuHelper(item, e.Graphics, imageList1);
			e.ItemHeight = helper.CalcHeight();
			e.ItemWidth = helper.CalcWidth();
		}

		/// <summary>
		/// Deletes the selected control after a Yes/No prompt; answering No returns before anything
		/// changes. The neighbouring nodes are recorded first so that, afterwards, the selection
		/// moves to the previous sibling, else the parent, else the next visible node. The preview
		/// is told to delete the control's tag, and base.RemoveButtonClick runs last.
		/// </summary>
		protected override void RemoveButtonClick(object sender, System.EventArgs e)
		{
			TreeNode parent = null;
			TreeNode nextNode = null;
			TreeNode prevNode = null;
			if (listBox.SelectedNode != null)
			{
				object parentObject = null;
				ListItem item = (ListItem)listBox.SelectedNode.Tag;
				if (MessageBox.Show("Would you like to delete the '" + GetDisplayShortText(item) + "' control?", "Contoso .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}
				// dirty is set before the removal is attempted, so it stays set even if the
				// removal is refused.
				dirty = true;
				parent = listBox.SelectedNode.Parent;
				if (parent != null)
				{
					parentObject = ((ListItem)parent.Tag).Value;
				}
				prevNode = listBox.SelectedNode.PrevNode;
				// NextVisibleNode rather than NextNode, so when no sibling follows, the fallback
				// can be whatever node comes next in the expanded tree.
				nextNode = listBox.SelectedNode.NextVisibleNode;
				try
				{
					listBox.BeginUpdate();
					// Controls created during this session are destroyed and dropped from Items.
					// Controls that already existed must first pass CanRemoveInstance, and if they
					// do not, an error is shown instead.
					if (createdItems != null && createdItems.Contains(item.Value))
					{
						DestroyInstance(item.Value);
						createdItems.Remove(item.Value);
						listBox.SelectedNode.Remove();
						listBox.SelectedNode = null;

						// Items is rebuilt from the root's direct children only; for example, a
						// root holding Button and Popup(Edit) gives Items = [Button, Popup], and
						// Edit is reached through the popup.
						object[] items = new object[listBox.Nodes[0].Nodes.Count];
						for (int i = 0; i < items.Length; i++)
						{
							items[i] = ((ListItem)listBox.Nodes[0].Nodes[i].Tag).Value;
						}
						Items = items;
					}
					else
					{
						try
						{
							if (!CanRemoveInstance(item.Value))
							{
								throw new Exception("The collection editor can't remove the '" + GetDisplayText(item) + "' item.");
							}
							DestroyInstance(item.Value);
							if (parentObject is ADXCommandBarPopup) // detach from the parent
							{
								ADXCommandBarPopupControlCollection parentCollection = (parentObject as ADXCommandBarPopup).Controls;
								// The popup's Controls is replaced with a copy through its
								// property descriptor, and the old collection is cleared and
								// disposed; UpButtonClick, DownButtonClick, CreateAndAddInstance
								// and DragDropCondition swap collections the same way for owners
								// other than the root.
								TypeDescriptor.GetProperties(parentObject)["Controls"].SetValue(parentObject, parentCollection.Copy());
								parentCollection.Clear();
								parentCollection.Dispose();
							}
							listBox.SelectedNode.Remove();
							listBox.SelectedNode = null;
							object[] items = new object[listBox.Nodes[0].Nodes.Count];
							for (int i = 0; i < items.Length; i++)
							{
								items[i] = ((ListItem)listBox.Nodes[0].Nodes[i].Tag).Value;
							}
							Items = items;
						}
						catch (Exception ex)
						{
							DisplayError(ex);
						}
					}

					// Synchronize Designers
					if (commandbarDesigner != null)
					{
						commandbarDesigner.Items.BeginUpdate(string.Empty);
						// The control's tag is read from the ListItem that was saved before
						// removal, because the node itself is gone by now.
						ADXCommandBarControl control = item.Value as ADXCommandBarControl;
						commandbarDesigner.Items.DeleteControl(control.ControlTag);
						commandbarDesigner.Items.EndUpdate(string.Empty);
					}
				}
				finally
				{
					listBox.EndUpdate();
				}
			}
			// Example: deleting the second of three siblings selects the first; deleting the only
			// child of a popup selects the popup.
			if (prevNode != null)
			{
				listBox.SelectedNode = prevNode;
			}
			else if (parent != null)
			{
				listBox.SelectedNode = parent;
			}
			else if (nextNode != null)
			{
				listBox.SelectedNode = nextNode;
			}
			base.RemoveButtonClick (sender, e);
		}

        /// <summary>
        /// Moves the selected control one place up in its parent's collection, in the tree and in
        /// the preview. It needs a selected node with a parent; the root has no siblings, so
        /// UpdateEnabled never enables this command for it. The selected node is cloned, removed
        /// and reinserted at the previous sibling's node index, while the object is removed and
        /// reinserted at that sibling's collection index.
        /// </summary>
        protected override void UpButtonClick(object sender, EventArgs e)
        {
            TreeNode parent = listBox.SelectedNode.Parent;
            ListItem item = (ListItem)parent.Tag;
            IList collection = null;
            if (item.Value is ADXCommandBar)
            {
                collection = (item.Value as ADXCommandBar).Controls;
            }
            else if (item.Value is ADXCommandBarPopup)
            {
                collection = (item.Value as ADXCommandBarPopup).Controls;
            }
            if ((collection != null) && (listBox.SelectedNode.PrevNode != null))
            {
                TreeNode prevNode = listBox.SelectedNode.PrevNode;
                ListItem prevItem = (ListItem)prevNode.Tag;
                // Example: siblings A, B, C with C selected. B's index is 1; removing C gives A,
                // B, and inserting at 1 gives A, C, B in both the tree and the collection.
                int index = collection.IndexOf(prevItem.Value);
                if (index > -1)
                {
                    object obj = null;
                    dirty = true;
                    bool bExpended = listBox.SelectedNode.IsExpanded;
                    // TreeNode.Clone copies the child nodes and keeps the same Tag, so the moved
                    // node still points at the same ListItem and subtree.
                    TreeNode newNode = (TreeNode)listBox.SelectedNode.Clone();
                    ListItem newItem = (ListItem)newNode.Tag;
                    obj = newItem.Value;
                    listBox.SelectedNode.Remove();
                    listBox.SelectedNode = null;

                    // Remove is invoked by name on the collection's runtime type, with the moved
                    // object as its only argument.
                    collection.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, collection, new object[] { obj });
                    parent.Nodes.Insert(prevNode.Index, newNode);
                    collection.Insert(index, obj);

                    if (commandbarDesigner != null)
                    {
                        ADXCommandBarControl control = obj as ADXCommandBarControl;
                        // The preview re-parents the control under the same owner at the new
                        // index, and the owner's tag names both the update batch and the parent.
                        if (control.Collection.Owner is ADXCommandBar) // we are at the top level
                        {
                            ADXCommandBar cb = (control.Collection.Owner as ADXCommandBar);
                            commandbarDesigner.Items.BeginUpdate(cb.CommandBarTag);
                            commandbarDesigner.Items.SetParent(cb.CommandBarTag, control.ControlTag, index);
                            commandbarDesigner.Items.EndUpdate(cb.CommandBarTag);
                        }
                        else if (control.Collection.Owner is ADXCommandBarPopup)
                        {
                            ADXCommandBarPopup cb = (control.Collection.Owner as ADXCommandBarPopup);
                            commandbarDesigner.Items.BeginUpdate(cb.ControlTag);
                            commandbarDesigner.Items.SetParent(cb.ControlTag, control.ControlTag, index);
                            commandbarDesigner.Items.EndUpdate(cb.ControlTag);
                        }
                    }

                    // Detach/Attach Items
                    if (!Context.Instance.Equals(item.Value))
                    {
                        // For owners other than the edited root, the owner's Controls is replaced
                        // with a copy through its property descriptor and the old collection is
                        // cleared and disposed, so the new order is applied through the property
                        // and not only in place.
                        if (item.Value is ADXCommandBar)
                        {
                            TypeDescriptor.GetProperties(item.Value)["Controls"].SetValue(item.Value, (collection as ADXCommandBarControlCollection).Copy());
                            collection.Clear();
                            (collection as ADXCommandBarControlCollection).Dispose();
                        }
                        else if (item.Value is ADXCommandBarPopup)
                        {
                            TypeDescriptor.GetProperties(item.Value)["Controls"].SetValue(item.Value, (collection as ADXCommandBarPopupControlCollection).Copy());
                            collection.Clear();
                            (collection as ADXCommandBarPopupControlCollection).Dispose();
                        }
                    }
                    // The clone, not the removed original, becomes the selection, and its expanded
                    // state is restored with ExpandAll.
                    listBox.SelectedNode = newNode;
                    if (bExpended)
                    {
                        listBox.SelectedNode.ExpandAll();
                    }
                }
            }

            base.UpButtonClick(sender, e);
        }

        /// <summary>
        /// Moves the selected control one place down by taking its next sibling out and reinserting
        /// that sibling just before the selected node. Here nextNode is the selected node itself,
        /// and index is that node's position in the collection.
        /// </summary>
        protected override void DownButtonClick(object sender, EventArgs e)
        {
            TreeNode parent = listBox.SelectedNode.Parent;
            ListItem item = (ListItem)parent.Tag;
            IList collection = null;
            if (item.Value is ADXCommandBar)
            {
                collection = (item.Value as ADXCommandBar).Controls;
            }
            else if (item.Value is ADXCommandBarPopup)
            {
                collection = (item.Value as ADXCommandBarPopup).Controls;
            }
            if ((collection != null) && (listBox.SelectedNode.NextNode != null))
            {
                TreeNode nextNode = listBox.SelectedNode;
                ListItem nextItem = (ListItem)nextNode.Tag;
                // Example: siblings A, B, C with A selected. A's index is 0; B is cloned and
                // removed, giving A, C, and the clone is inserted at A's node index 0, giving B,
                // A, C, so A moves down while staying selected.
                int index = collection.IndexOf(nextItem.Value);
                if (index > -1)
                {
                    object obj = null;
                    dirty = true;
                    // The expanded state and the clone both belong to the sibling being moved, and
                    // ExpandAll later restores that state on the clone.
                    bool bExpended = listBox.SelectedNode.NextNode.IsExpanded;
                    TreeNode newNode = (TreeNode)listBox.SelectedNode.NextNode.Clone();
                    ListItem newItem = (ListItem)newNode.Tag;
                    obj = newItem.Value;
                    listBox.SelectedNode.NextNode.Remove();
                    listBox.SelectedNode = null;

                    collection.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, collection, new object[] { obj });
                    parent.Nodes.Insert(nextNode.Index, newNode);
                    collection.Insert(index, obj);

                    if (commandbarDesigner != null)
                    {
                        ADXCommandBarControl control = obj as ADXCommandBarControl;
                        if (control.Collection.Owner is ADXCommandBar) // we are at the top level
                        {
                            ADXCommandBar cb = (control.Collection.Owner as ADXCommandBar);
                            commandbarDesigner.Items.BeginUpdate(cb.CommandBarTag);
                            commandbarDesigner.Items.SetParent(cb.CommandBarTag, control.ControlTag, index);
                            commandbarDesigner.Items.EndUpdate(cb.CommandBarTag);
                        }
                        else if (control.Collection.Owner is ADXCommandBarPopup)
                        {
                            ADXCommandBarPopup cb = (control.Collection.Owner as ADXCommandBarPopup);
                            commandbarDesigner.Items.BeginUpdate(cb.ControlTag);
                            commandbarDesigner.Items.SetParent(cb.ControlTag, control.ControlTag, index);
                            commandbarDesigner.Items.EndUpdate(cb.ControlTag);
                        }
                    }

                    // Detach/Attach Items
                    if (!Context.Instance.Equals(item.Value))
                    {
                        if (item.Value is ADXCommandBar)
                        {
                            TypeDescriptor.GetProperties(item.Value)["Controls"].SetValue(item.Value, (collection as ADXCommandBarControlCollection).Copy());
                            collection.Clear();
                            (collection as ADXCommandBarControlCollection).Dispose();
                        }
                        else if (item.Value is ADXCommandBarPopup)
                        {
                            TypeDescriptor.GetProperties(item.Value)["Controls"].SetValue(item.Value, (collection as ADXCommandBarPopupControlCollection).Copy());
                            collection.Clear();
                            (collection as ADXCommandBarPopupControlCollection).Dispose();
                        }
                    }
                    listBox.SelectedNode = nextNode;
                    if (bExpended)
                    {
                        newNode.ExpandAll();
                    }
                }
            }

            base.DownButtonClick(sender, e);
        }

		/// <summary>
		/// Reacts to a component change reported by the designer host. dirty is set once the
		/// changed component is one of originalItems. When a bar's CommandBarName or Name changes,
		/// the selected node is relabelled. For a control, a Caption or Name change relabels the
		/// selected node, and every control change is forwarded to UpdateProps; changes to a bar
		/// never reach the preview.
		/// </summary>
		protected override void ComponentChanged(System.ComponentModel.Design.ComponentChangedEventArgs e)
		{
			if (!dirty)
			{
				foreach(object o in originalItems)
				{
					// The comparison is by reference; a newly created control is not in
					// originalItems and does not set dirty here, but CreateAndAddInstance sets
					// dirty itself.
					if (o == e.Component)
					{
						dirty = true;
						break;
					}
				}
			}
			if (e.Member != null && e.Component is ADXCommandBar)
			{
				if (Globals.CompareADXStrings(e.Member.Name, "CommandBarName") ||
					Globals.CompareADXStrings(e.Member.Name, "Name"))
				{
					if (listBox.SelectedNode != null)
					{
						// The label comes from the bar of the selected node, not from e.Component;
						// an empty CommandBarName falls back to the site name.
						ADXCommandBar cb = (((ListItem)listBox.SelectedNode.Tag).Value as ADXCommandBar);
						if (cb.CommandBarName != string.Empty)
						{
							listBox.SelectedNode.Text = cb.CommandBarName;
						}
						else 
						{
							listBox.SelectedNode.Text = cb.Site.Name;
						}
					}
				}
			}
            else if (e.Member != null && e.Component is ADXCommandBarControl)
            {
                if (Globals.CompareADXStrings(e.Member.Name, "Caption") ||
                    Globals.CompareADXStrings(e.Member.Name, "Name"))
                {
                    if (listBox.SelectedNode != null)
                    {
                        ADXCommandBarControl control = (((ListItem)listBox.SelectedNode.Tag).Value as ADXCommandBarControl);
                        if (control.Caption != string.Empty)
                        {
                            listBox.SelectedNode.Text = control.Caption;
                        }
                        else
                        {
                            listBox.SelectedNode.Text = control.Site.Name;
                        }
                    }
                    // After a Caption or Name change the method returns right after forwarding, so
                    // UpdateProps runs exactly once for these members, as it does for every other
                    // member.
                    UpdateProps(e.Component as ADXCommandBarControl, e.Member.Name, e.OldValue, e.NewValue);
                    return;
                }
                UpdateProps(e.Component as ADXCommandBarControl, e.Member.Name, e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Creates the tree node for a new control under nodes and, when the preview exists,
        /// registers the control under parentTag and pushes its full state; returns the node so the
        /// caller can select and expand around it.
        /// </summary>
        private TreeNode AddInstance(TreeNodeCollection nodes, ADXCommandBarControl control, string parentTag)
        {
            ListItem item = new ListItem(control);
            TreeNode node = new TreeNode();
            node.Tag = item;
            node.ImageIndex = SetImage(control);
            node.SelectedImageIndex = node.ImageIndex;
            string caption = control.Caption;
            if (caption != string.Empty) {
                node.Text = caption;
            } else {
                node.Text = control.Site.Name;
            }
            nodes.Add(node);

            if (commandbarDesigner != null)
            {
                commandbarDesigner.Items.AddControl(GetControlType(control), parentTag, control.ControlTag, control.Caption);
                SynchronizeProps(control);
            }

            return node;
        }

        /// <summary>
        /// Creates a control of the given type and adds it as the last child of the selected bar or
        /// popup: in its Controls collection, in the tree and in the preview. It then rebuilds
        /// Items and refreshes the commands. Any exception along the way is reported through
        /// DisplayError instead of propagating.
        /// </summary>
        private void CreateAndAddInstance(Type type)
        {
            IList collection = null;
            object parent = null;
            object item = null;
            ADXCommandBarControl newControl = null;
            TreeNode parentNode = null;
            TreeNode newNode = null;
 
            try
            {
                if (listBox.SelectedNode != null)
                {
                    parentNode = listBox.SelectedNode.Parent;
                    if (parentNode != null)
                    {
                        parent = ((ListItem)parentNode.Tag).Value;
                    }
                    item = ((ListItem)listBox.SelectedNode.Tag).Value;
                }
                // Nothing happens without a selection; UpdateEnabled enables the add commands only
                // when a bar or a popup is selected.
                if (item != null)
                {
                    newControl = CreateInstance(type) as ADXCommandBarControl;
                    if (newControl != null)
                    {
                        dirty = true;
                        if (createdItems == null)
                        {
                            createdItems = new ArrayList();
                        }
                        string parentTag = string.Empty;
                        if (item is ADXCommandBar)
                        {
                            collection = (item as ADXCommandBar).Controls;
                            parentTag = (item as ADXCommandBar).CommandBarTag;
                        }
                        else if (item is ADXCommandBarPopup)
                        {
                            collection = (item as ADXCommandBarPopup).Controls;
                            parentTag = (item as ADXCommandBarPopup).ControlTag;
                        }
                        if (collection != null)
                        {
                            collection.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, collection, new object[] { newControl });
                            // A non-null parent means the selected container is not the root, so
                            // its Controls is swapped for a copy through the property descriptor
                            // and the old collection is disposed, as in the other editing paths.
                            if (parent != null)
                            {
                                TypeDescriptor.GetProperties(item)["Controls"].SetValue(item, collection.GetType().InvokeMember("Copy", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, collection, null));
                                collection.Clear();
                                collection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, collection, null);
                            }

                            try
                            {
                                listBox.BeginUpdate();
                                if (commandbarDesigner != null)
                                {
                                    commandbarDesigner.Items.BeginUpdate(parentTag);
                                }
                                newNode = AddInstance(listBox.SelectedNode.Nodes, newControl, parentTag);
                                // Only controls added directly to the edited bar are recorded in
                                // createdItems; controls added inside a popup are not, so removing
                                // them later goes through CanRemoveInstance.
                                if (Context.Instance.Equals(item))
                                {
                                    createdItems.Add(newControl);
                                }
                            }
                            finally
                            {
                                listBox.EndUpdate();
                                if (commandbarDesigner != null)
                                {
                                    commandbarDesigner.Items.EndUpdate(parentTag);
                                }
                            }
                        }

                        // The container, not the new control, ends up expanded and selected, and
                        // the tree is repainted.
                        newNode.Parent.Expand();
                        listBox.SelectedNode = newNode.Parent;
                        listBox.Invalidate();

                        // Update the Items property
                        object[] items = new object[listBox.Nodes[0].Nodes.Count];
                        // Items again lists the root's direct children in tree order.
                        for (int i = 0; i < items.Length; i++)
                        {
                            items[i] = ((ListItem)listBox.Nodes[0].Nodes[i].Tag).Value;
                        }
                        Items = items;

                        UpdateEnabled();
                    }
                }
            }
            catch (Exception e)
            {
                DisplayError(e);
            }
        }

		protected override ImageList GetImages()
		{
			return imageList1;
		}

		/// <summary>
		/// Decides whether dragNode may be dropped on dropNode; it only ever sets Move and
		/// otherwise leaves the effect unchanged. Bars cannot be dragged. An advanced control may
		/// land on the bar or on a control whose owner is not a popup, but never on a popup, which
		/// keeps advanced controls at the bar's top level. Every other control may be dropped
		/// anywhere.
		/// </summary>
		protected override void DragOverCondition(TreeNode dropNode,System.Windows.Forms.DragEventArgs e)
		{
			object dropObject = ((ListItem)dragNode.Tag).Value;
			if (!(dropObject is ADXCommandBar))
			{
				object targetObject = ((ListItem)dropNode.Tag).Value;
				if (dropObject is ADXCommandBarAdvancedControl)
				{
					if (!(targetObject is ADXCommandBarPopup) && ((targetObject is ADXCommandBar) || !((targetObject as ADXCommandBarControl).Collection.Owner is ADXCommandBarPopup)))
					{
						e.Effect = DragDropEffects.Move;
					}
				}
				else
				{
					e.Effect = DragDropEffects.Move;
				}
			}
		}
		/// <summary>
		/// Moves the dragged control to where it was dropped, in the tree, the owning collections
		/// and the preview. The control is first detached from its old parent's node and
		/// collection; then the target decides where it goes. Dropped on the bar, it is appended to
		/// the bar's controls. Dropped on a popup, it is appended inside that popup unless it is
		/// itself a popup. Dropped on an ordinary control, it is inserted just before that control
		/// among the control's siblings.
		/// </summary>
		protected override void DragDropCondition(TreeNode dropNode, System.Windows.Forms.DragEventArgs e)
		{
			dirty = true;
			object dropObject = ((ListItem)dragNode.Tag).Value;
			TreeNode dragNodeParent = dragNode.Parent;
			object dragParentObject = ((ListItem)dragNodeParent.Tag).Value;
			IList collection = null;
			if (dragParentObject is ADXCommandBar)
			{
				collection = (dragParentObject as ADXCommandBar).Controls;
			}
			else if (dragParentObject is ADXCommandBarPopup)
			{
				collection = (dragParentObject as ADXCommandBarPopup).Controls;
			}
				// The node and the object leave the old parent before the target's index is looked
				// up, so a move within the same parent sees the shortened collection.
				dragNodeParent.Nodes.Remove(dragNode);
				collection.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, collection, new object[] { dropObject });
				object dropItem = ((ListItem)dropNode.Tag).Value;
				if (dropItem is ADXCommandBar)
				{
					ADXCommandBarControlCollection dropCollection = (dropItem as ADXCommandBar).Controls;
					dropNode.Nodes.Add(dragNode);
					dropCollection.Add(dropObject as ADXCommandBarControl);
					if (commandbarDesigner != null) 
					{
						commandbarDesigner.Items.BeginUpdate((dropItem as ADXCommandBar).CommandBarTag);
						commandbarDesigner.Items.SetParent((dropItem as ADXCommandBar).CommandBarTag, (dropObject as ADXCommandBarControl).ControlTag, dropCollection.IndexOf((dropObject as ADXCommandBarControl)));
						commandbarDesigner.Items.EndUpdate((dropItem as ADXCommandBar).CommandBarTag);
					}
				}
				else if (dropItem is ADXCommandBarPopup)
				{
					// A popup dropped on a popup is not nested; it is placed just before the
					// target popup in the target's own parent.
					if (dropObject is ADXCommandBarPopup)
					{
						TreeNode targetNode = dropNode.Parent;
						object targetObject = ((ListItem)targetNode.Tag).Value;
						int index = -1;
						string targetTag = string.Empty;
						IList targetCollection = null;
						if (targetObject is ADXCommandBar)
						{
							targetTag = (targetObject as ADXCommandBar).CommandBarTag;
							targetCollection = (targetObject as ADXCommandBar).Controls;
							index = (targetCollection as ADXCommandBarControlCollection).IndexOf((dropItem as ADXCommandBarControl));
						}
						else if (targetObject is ADXCommandBarPopup)
						{
							targetTag = (targetObject as ADXCommandBarPopup).ControlTag;
							targetCollection = (targetObject as ADXCommandBarPopup).Controls;
							index = (targetCollection as ADXCommandBarPopupControlCollection).IndexOf((dropItem as ADXCommandBarControl));
						}
						// Example: siblings A, B, C, and A is dragged onto C. After removal the
						// siblings are B, C, and the index of C is 1, so A is inserted at 1,
						// giving B, A, C in both the tree and the collection.
						if (index > -1)
						{
							targetNode.Nodes.Insert(dropNode.Index, dragNode);
							targetCollection.Insert(index, dropObject);
							if (commandbarDesigner != null) 
							{
								commandbarDesigner.Items.BeginUpdate(targetTag);
								commandbarDesigner.Items.SetParent(targetTag, (dropObject as ADXCommandBarControl).ControlTag, index);
								commandbarDesigner.Items.EndUpdate(targetTag);
							}
						}
						if (!targetObject.Equals(Context.Instance)) 
						{
							TypeDescriptor.GetProperties(targetObject)["Controls"].SetValue(targetObject, targetCollection.GetType().InvokeMember("Copy", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, targetCollection, null));
							targetCollection.Clear();
							targetCollection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, targetCollection, null);
						}
					}
					else 
					{
						ADXCommandBarPopupControlCollection dropCollection = (dropItem as ADXCommandBarPopup).Controls;
						dropNode.Nodes.Add(dragNode);
						dropCollection.Add(dropObject as ADXCommandBarControl);
						if (commandbarDesigner != null) 
						{
							commandbarDesigner.Items.BeginUpdate((dropItem as ADXCommandBarPopup).ControlTag);
							commandbarDesigner.Items.SetParent((dropItem as ADXCommandBarPopup).ControlTag, (dropObject as ADXCommandBarControl).ControlTag, dropCollection.IndexOf((dropObject as ADXCommandBarControl)));
							commandbarDesigner.Items.EndUpdate((dropItem as ADXCommandBarPopup).ControlTag);
						}
						// The popup's Controls is replaced with a copy here in every case, whereas
						// the other branches swap only when the owner is not the edited root.
						TypeDescriptor.GetProperties(dropItem)["Controls"].SetValue(dropItem, dropCollection.Copy());
						dropCollection.Clear();
						dropCollection.Dispose();
					}
				}
				else // ordinary control
				{
					TreeNode targetNode = dropNode.Parent;
					object targetObject = ((ListItem)targetNode.Tag).Value;
					int index = -1;
					string targetTag = string.Empty;
					IList targetCollection = null;
					if (targetObject is ADXCommandBar)
					{
						targetTag = (targetObject as ADXCommandBar).CommandBarTag;
						targetCollection = (targetObject as ADXCommandBar).Controls;
						index = (targetCollection as ADXCommandBarControlCollection).IndexOf((dropItem as ADXCommandBarControl));
					}
					else if (targetObject is ADXCommandBarPopup)
					{
						targetTag = (targetObject as ADXCommandBarPopup).ControlTag;
						targetCollection = (targetObject as ADXCommandBarPopup).Controls;
						index = (targetCollection as ADXCommandBarPopupControlCollection).IndexOf((dropItem as ADXCommandBarControl));
					}
					if (index > -1)
					{
						targetNode.Nodes.Insert(dropNode.Index, dragNode);
						targetCollection.Insert(index, dropObject);
						if (commandbarDesigner != null) 
						{
							commandbarDesigner.Items.BeginUpdate(targetTag);
							commandbarDesigner.Items.SetParent(targetTag, (dropObject as ADXCommandBarControl).ControlTag, index);
							commandbarDesigner.Items.EndUpdate(targetTag);
						}
						// Only owners other than the edited root get their collection swapped for
						// a copy.
						if (!targetObject.Equals(Context.Instance)) 
						{
							TypeDescriptor.GetProperties(targetObject)["Controls"].SetValue(targetObject, targetCollection.GetType().InvokeMember("Copy", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, targetCollection, null));
							targetCollection.Clear();
							targetCollection.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, targetCollection, null);
						}
					}
				}
		}

		/// <summary>
		/// Dispatches toolbar clicks by tag: a Type creates a control of that kind, "remove"
		/// deletes the selection, and "style" advances to the next style. The hidden up and down
		/// toolbar buttons have no branch here.
		/// </summary>
		private void topToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button.Tag is string)
			{
				if (Globals.CompareADXStrings((string)e.Button.Tag, "remove"))
				{
					RemoveButtonClick(e.Button, EventArgs.Empty);
				}
                else if (Globals.CompareADXStrings((string)e.Button.Tag, "style"))
                {
                    // Cycles 1, 2, 3 and then back to 1; for example, from 3 it wraps to 1, and
                    // entry 0 of the style menu is clicked.
                    currentStyle++;
                    if (currentStyle > 3)
                    {
                        currentStyle = 1;
                    }
                    styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], EventArgs.Empty);
                }
			}
			else if (e.Button.Tag is Type)
			{
				CreateAndAddInstance(e.Button.Tag as Type);
			}
		}

		/// <summary>
		/// Turns itself off on the first tick, so once enabled it fires a single time, 300 ms
		/// later.
		/// </summary>
		private void timerSize_Tick(object sender, System.EventArgs e)
		{
			timerSize.Enabled = false;
		}

		/// <summary>
		/// Checks only the clicked style entry, sends that entry's code to the preview for the
		/// empty tag, and stores the entry's index plus one in currentStyle. Entry 0 sends 4, entry
		/// 1 sends 2 and entry 2 sends 1. currentStyle is updated even without a preview, so the
		/// toolbar cycle continues from the entry shown as checked.
		/// </summary>
		private void styleMenu_Click(object sender, System.EventArgs e)
		{
			int i;
			for (i = 0; i < styleContextMenu.MenuItems.Count; i++)
			{
				styleContextMenu.MenuItems[i].Checked = false;
			}
			MenuItem item = sender as MenuItem;
			item.Checked = true;
			if (commandbarDesigner != null)
			{
				switch (item.Index)
				{
					case 0:
						commandbarDesigner.Items.UpdateProp(string.Empty, ADXControlPropertyType.cptButtonStyle, 4);
						break;
					case 1:
						commandbarDesigner.Items.UpdateProp(string.Empty, ADXControlPropertyType.cptButtonStyle, 2);
						break;
					case 2:
						commandbarDesigner.Items.UpdateProp(string.Empty, ADXControlPropertyType.cptButtonStyle, 1);
						break;
				}
			}
			currentStyle = item.Index + 1;
		}
		#endregion Implementation
	}
}
