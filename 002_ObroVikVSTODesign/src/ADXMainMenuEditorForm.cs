/*
 * Implements the collection editor window for a main-menu command bar: a tree of the bar and its
 * nested controls, a property grid, and, when a COM designer object can be created, a live preview
 * drawn in the top panel. OnEditValueChanged builds the tree and the preview from the edited
 * component. Each later edit (add, remove, move, drag and drop, property change) then updates the
 * tree nodes, the Controls collections and the preview together. Every preview call sits behind a
 * null check on commandbarDesigner, so the editor still works without one. The context menu and
 * the toolbar share item positions, and the click and draw handlers rely on that.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// Hidden from COM, since the form is only used inside the managed design-time editor.
	/// </summary>
	[ComVisible(false)]
	public class ADXMainMenuEditorForm : ADXCustomTreeViewCollectionEditor.ADXCustomCollectionForm
	{
		#region Constructors

		/// <summary>
		/// Parameterless constructor used by the Windows Forms designer; the form has no editor to
		/// report to.
		/// </summary>
		public ADXMainMenuEditorForm() : base()
		{
			//
			// Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Runtime constructor: the editor is handed to the base form, and InitializeComponent then
		/// adds the toolbar, menus and image list on top of the base layout.
		/// </summary>
		public ADXMainMenuEditorForm(ADXCustomTreeViewCollectionEditor editor) : base(editor)
		{
			//
			// Windows Form Designer support
			//
			InitializeComponent();
		}

		#endregion

		#region Code behind object model

		/// <summary>
		/// Shared by the toolbar, the tree nodes and the owner-drawn menu items. Positions 0 to 6
		/// are the control kinds, 7 to 9 are delete and move, 10 is the bar itself and 11 is the
		/// style button.
		/// </summary>
		private ImageList imageList1;
		/// <summary>
		/// Context menu of the tree. Its item order matches topToolBar.Buttons one for one
		/// (separators included), so menuItem_Click and menuItem_DrawItem can look up the toolbar
		/// button with the same Index.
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
		/// Toolbar in the top panel. Each button's Tag is set in the Load handler to either a
		/// control Type to create or a command string, and the click handlers switch on that Tag.
		/// </summary>
		private System.Windows.Forms.ToolBar topToolBar;
		private System.Windows.Forms.ToolBarButton buttonButton;
		private System.Windows.Forms.ToolBarButton comboButton;
		private System.Windows.Forms.ToolBarButton dropdownButton;
		private System.Windows.Forms.ToolBarButton textButton;
		private System.Windows.Forms.ToolBarButton popupButton;
		private System.Windows.Forms.ToolBarButton controlButton;
		private System.Windows.Forms.ToolBarButton advancedButton;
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
		/// One-shot timer whose Tick handler only turns it off again.
		/// </summary>
		private System.Windows.Forms.Timer timerSize;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton styleButton;
		private System.Windows.Forms.ContextMenu styleContextMenu;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Preview object created by CreateDesigner and released by DestroyDesigner; null whenever
		/// no preview is running, and every use checks for that.
		/// </summary>
		private IADXCommandBar commandbarDesigner;
		/// <summary>
		/// Top panel height last computed by DoBarResize; RestoreSettings reapplies it. It stays 0
		/// until DoBarResize has run.
		/// </summary>
		private int topPanelHeight;

		/// <summary>
		/// Style numbers sent to the preview for buttons; TranslateButtonStyle maps each
		/// ADXMsoButtonStyle value to one of these before UpdateProp receives it.
		/// </summary>
		private enum InternalButtonStyle
		{
			baButtonAutomatic         = 0,
			baButtonIcon              = 1,
			baButtonCaption           = 2,
			baButtonIconAndCaption    = 3,
			baButtonIconAndWrapCaption = 4,
			baButtonIconAndCaptionBellow  = 5,
			baButtonWrapCaption  = 6,
			baButtonIconAndWrapCaptionBellow  = 7
		};

		/// <summary>
		/// One-based position of the checked item in styleContextMenu, so 1 is the first item; the
		/// Load handler and the style button both index the menu with currentStyle - 1.
		/// </summary>
		private int currentStyle = 1;

		#endregion

		#region Dispose

		/// <summary>
		/// Frees the components container (image list and timer) before the base form disposes
		/// itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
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
			this.topPanel.SuspendLayout();
			this.SuspendLayout();

			this.addButton.Name = "addButton";
			this.cancelButton.Name = "cancelButton";
			this.addDownButton.Name = "addDownButton";
			this.listBox.Name = "listBox";
			this.propertyBrowser.Name = "propertyBrowser";
			this.downButton.Name = "downButton";
			this.okButton.Name = "okButton";
			this.helpButton.Name = "helpButton";
			this.membersLabel.Name = "membersLabel";
			this.propertiesLabel.Name = "propertiesLabel";
			this.upButton.Name = "upButton";
			this.removeButton.Name = "removeButton";
			this.groupBox1.Name = "groupBox1";

			this.topPanel.BackColor = System.Drawing.SystemColors.Control;
			this.topPanel.Controls.Add(this.topToolBar);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(665, 28);

			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.Images.AddStrip(System.Drawing.Image.FromStream(resources.GetStream("imageList1.ImageStrip")));
			this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;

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

			this.buttonMenuItem.Enabled = false;
			this.buttonMenuItem.Index = 0;
			this.buttonMenuItem.OwnerDraw = true;
			this.buttonMenuItem.Text = "Button";
			this.buttonMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.buttonMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.buttonMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);

			this.comboMenuItem.Enabled = false;
			this.comboMenuItem.Index = 1;
			this.comboMenuItem.OwnerDraw = true;
			this.comboMenuItem.Text = "ComboBox";
			this.comboMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.comboMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.comboMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			this.comboMenuItem.Visible = false;


			this.dropdownMenuItem.Enabled = false;
			this.dropdownMenuItem.Index = 2;
			this.dropdownMenuItem.OwnerDraw = true; 
			this.dropdownMenuItem.Text = "DropDown";
			this.dropdownMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.dropdownMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.dropdownMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			this.dropdownMenuItem.Visible = false;

			this.textMenuItem.Enabled = false;
			this.textMenuItem.Index = 3;
			this.textMenuItem.OwnerDraw = true; 
			this.textMenuItem.Text = "Edit";
			this.textMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.textMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.textMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			this.textMenuItem.Visible = false;

			this.popupMenuItem.Enabled = false;
			this.popupMenuItem.Index = 4;
			this.popupMenuItem.OwnerDraw = true; 
			this.popupMenuItem.Text = "Popup Menu";
			this.popupMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.popupMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.popupMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);

			this.controlMenuItem.Enabled = false;
			this.controlMenuItem.Index = 5;
			this.controlMenuItem.OwnerDraw = true; 
			this.controlMenuItem.Text = "Office Control";
			this.controlMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.controlMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.controlMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);

			this.advMenuItem.Enabled = false;
			this.advMenuItem.Index = 6;
			this.advMenuItem.OwnerDraw = true;
			this.advMenuItem.Text = "Advanced Control";
			this.advMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.advMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.advMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			this.advMenuItem.Visible = false;

			this.menuItem1.Index = 7;
			this.menuItem1.Text = "-";

			this.deleteMenuItem.Enabled = false;
			this.deleteMenuItem.Index = 8;
			this.deleteMenuItem.OwnerDraw = true;
			this.deleteMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.deleteMenuItem.Text = "Delete";
			this.deleteMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.deleteMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.deleteMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);

			this.menuItem2.Index = 9;
			this.menuItem2.Text = "-";

			this.upMenuItem.Enabled = false;
			this.upMenuItem.Index = 10;
			this.upMenuItem.OwnerDraw = true;
			this.upMenuItem.Text = "Move Up";
			this.upMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.upMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.upMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);

			this.downMenuItem.Enabled = false;
			this.downMenuItem.Index = 11;
			this.downMenuItem.OwnerDraw = true;
			this.downMenuItem.Text = "Move Down";
			this.downMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.downMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.downMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);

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
				this.styleButton
				});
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

			this.buttonButton.ImageIndex = 0;
			this.buttonButton.ToolTipText = "ADXCommandBarButton";

			this.comboButton.ImageIndex = 1;
			this.comboButton.ToolTipText = "ADXCommandBarComboBox";
			this.comboButton.Visible = false;

			this.dropdownButton.ImageIndex = 2;
			this.dropdownButton.ToolTipText = "ADXCommandBarDropDownList";
			this.dropdownButton.Visible = false;

			this.textButton.ImageIndex = 3;
			this.textButton.ToolTipText = "ADXCommandBarEdit";
			this.textButton.Visible = false;

			this.popupButton.ImageIndex = 4;
			this.popupButton.ToolTipText = "ADXCommandBarPopup";

			this.controlButton.ImageIndex = 5;
			this.controlButton.ToolTipText = "ADXCommandBarControl";

			this.advancedButton.ImageIndex = 6;
			this.advancedButton.ToolTipText = "ADXCommandBarAdvancedControl";
			this.advancedButton.Visible = false;

			this.toolBarButton8.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;

			this.deleteButton.ImageIndex = 7;
			this.deleteButton.ToolTipText = "Delete";

			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButton1.Visible = false;

			this.moveupButton.ImageIndex = 8;
			this.moveupButton.ToolTipText = "Move Up";
			this.moveupButton.Visible = false;

			this.movedownButton.ImageIndex = 9;
			this.movedownButton.ToolTipText = "Move Down";
			this.movedownButton.Visible = false;

			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;

			this.styleButton.DropDownMenu = this.styleContextMenu;
			this.styleButton.ImageIndex = 11;
			this.styleButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.styleButton.ToolTipText = "Style";

			this.styleContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem3,
				this.menuItem4,
				this.menuItem5});

			this.menuItem3.Index = 0;
			this.menuItem3.Text = "Office 2003";
			this.menuItem3.Click += new System.EventHandler(this.styleMenu_Click);

			this.menuItem4.Index = 1;
			this.menuItem4.Text = "Office XP";
			this.menuItem4.Click += new System.EventHandler(this.styleMenu_Click);

			this.menuItem5.Index = 2;
			this.menuItem5.Text = "Office 2000";
			this.menuItem5.Click += new System.EventHandler(this.styleMenu_Click);

			this.timerSize.Interval = 300;
			this.timerSize.Tick += new System.EventHandler(this.timerSize_Tick);
						
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Icon = new System.Drawing.Icon(resources.GetStream("$this.Icon"));
			this.Name = "ADXCommandBarEditorForm";
			this.Load += new System.EventHandler(this.ADXTreeViewEditorForm_Load);
			this.topPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Bar Window behaviour

		/// <summary>
		/// Puts the top panel back at the saved height and moves the table layout below it by the
		/// same amount, then lets the base restore the window size.
		/// </summary>
		protected override void RestoreSettings()
		{
			topPanel.Height = topPanelHeight;

			// diff is the old top minus the new top. Adding it to Height keeps the table's bottom
			// edge where it was while its top moves.
			int diff = overArchingTableLayoutPanel.Top - (topPanel.Height + originalTableShift);
			overArchingTableLayoutPanel.Top = topPanel.Height + originalTableShift;
			overArchingTableLayoutPanel.Height += diff;
			RestoreSize();
		}

		/// <summary>
		/// Called with the preview bar's new size. The panel has to fit the bar plus one row of
		/// toolbar buttons plus 6 pixels; for example a bar height of 22 and a button height of 22
		/// give a panel 50 high.
		/// </summary>
		internal override void DoBarResize(int width, int height)
		{
			topPanelHeight = height + topToolBar.Buttons[0].Rectangle.Height + 6;
			topPanel.Height = topPanelHeight;

			// Same shift as RestoreSettings. If the old top was 40 and originalTableShift is 4,
			// the new top is 54, diff is -14, and the table loses 14 pixels of height so its
			// bottom stays put.
			int diff = overArchingTableLayoutPanel.Top - (topPanel.Height + originalTableShift);
			overArchingTableLayoutPanel.Top = topPanel.Height + originalTableShift;
			overArchingTableLayoutPanel.Height += diff;
		}

		#endregion

		#region Code for VSTO-desinger commandbar

		/// <summary>
		/// Searches the tree for the node whose component tag matches controlID. A whole level is
		/// checked before descending, then each child subtree is searched in order, and the first
		/// match wins. Returns null if nothing matches.
		/// </summary>
		protected TreeNode FindNode(string controlID, TreeNodeCollection collection)
		{
			TreeNode resultNode = null;
			for (int i = 0; i < collection.Count; i++)
			{
				if (collection[i] != null)
				{
					string id = String.Empty;
					// Each node's Tag is a ListItem wrapping the component. The root holds the
					// command bar and is matched by CommandBarTag; every other node is cast to
					// ADXCommandBarControl and matched by ControlTag.
					object item = ((ListItem)collection[i].Tag).Value;
					if (item is ADXCommandBar)  
					{
						id = ((ADXCommandBar)item).CommandBarTag;
					}
					else
					{
						id = ((ADXCommandBarControl)item).ControlTag;
					}

					if (Globals.CompareADXStrings(controlID, id))
					{
						resultNode = collection[i];
						break;
					}
				}
			}
			// Recursion happens only after no node on this level matched, so a match closer to the
			// root wins over a deeper one.
			if (resultNode == null)
			{
				for (int i = 0; i < collection.Count; i++)
				{
					if (collection[i] != null && collection[i].Nodes != null && collection[i].Nodes.Count > 0)
					{
						resultNode = FindNode(controlID, collection[i].Nodes);
						if (resultNode != null)
						{
							break;
						}
					}
				}
			}
			return resultNode;
		}

		/// <summary>
		/// While false, UpdateEnabled does not send the selection back to the preview.
		/// DoControlSelect uses this so that a selection coming from the preview is not echoed back
		/// to it.
		/// </summary>
		private bool allowSelection = true;

		/// <summary>
		/// Handles a control picked in the preview: it selects the matching tree node, expands its
		/// parent so the node shows, and refreshes the buttons. The finally block makes sure
		/// selection echoing is turned back on even if the lookup throws.
		/// </summary>
		internal override void DoControlSelect(string controlID)
		{
			allowSelection = false;
			try
			{
				TreeNode nodeToSelect = FindNode(controlID, listBox.Nodes);

				if (nodeToSelect != null)
				{
					listBox.SelectedNode = nodeToSelect;

					if (nodeToSelect.Parent != null)
					{
						nodeToSelect.Parent.Expand();
					}
					UpdateEnabled();
				}
			}
			finally
			{
				allowSelection = true;
			}
		}

		/// <summary>
		/// Starts the preview once: creates the COM object by ProgID, builds the bar inside the top
		/// panel window as a main menu, connects the event sink, and gives the panel a height of 56
		/// with the table moved below it.
		/// </summary>
		internal override void CreateDesigner()
		{           
			if (commandbarDesigner == null)
			{
				try
				{
					// CreateObject throws for a missing ProgID; the catch below shows why and the
					// form then runs without a preview. Every later call checks commandbarDesigner
					// for null.
					object type = Microsoft.VisualBasic.Interaction.CreateObject("AdxVSTODesign.AdxCommandBar");

					if (type != null)
					{
						// The object is cast with "as", so an object that does not implement
						// IADXCommandBar leaves commandbarDesigner null, and the next call throws
						// into the catch below.
						commandbarDesigner = type as IADXCommandBar;
						commandbarDesigner.CreateCommandBar((long)(int)topPanel.Handle, ADXDockingStyle.ADXMainMenu);
                        
						designerEvents = new DesignerEvents_SinkHelper(this);
						designerEvents.ConnectTo(commandbarDesigner);

						topPanel.Height = 56;

						int diff = overArchingTableLayoutPanel.Top - (topPanel.Height + originalTableShift);
						overArchingTableLayoutPanel.Top = topPanel.Height + originalTableShift;
						overArchingTableLayoutPanel.Height += diff;
                        
						topPanel.Visible = true;
					}
				}
				catch (Exception e)
				{
					// On any failure the error is shown, the panel is hidden, and any half-made
					// COM object is released, so the form continues with commandbarDesigner null.
					MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
					topPanel.Visible = false;
					if (commandbarDesigner != null)
					{
						if (Marshal.IsComObject(commandbarDesigner)) Marshal.ReleaseComObject(commandbarDesigner);
						commandbarDesigner = null;
					}
				}
			}
		}

		private DesignerEvents_SinkHelper designerEvents;

		/// <summary>
		/// Tears the preview down in reverse order of CreateDesigner: the event sink is disposed
		/// first, then the bar is destroyed, then the COM reference is released and the field
		/// cleared. Calling it again does nothing.
		/// </summary>
		internal override void DestroyDesigner()
		{
			if (commandbarDesigner != null)
			{
				designerEvents.Dispose();
				commandbarDesigner.DestroyCommandBar();
				if (Marshal.IsComObject(commandbarDesigner)) Marshal.ReleaseComObject(commandbarDesigner);
				commandbarDesigner = null;
			}
		}

		/// <summary>
		/// Fixed identifier this form reports for its preview designer.
		/// </summary>
		internal override string DesignerID()
		{
			return "MainMenuControlsDesigner";
		}

		#endregion

		#region Logic for editing Tag properties

		/// <summary>
		/// Adds one tree node per control in a popup's collection under parent, records each
		/// control in originalItems, and mirrors it in the preview. Popups inside are walked depth
		/// first, so the tree follows the collection nesting.
		/// </summary>
		private void ProcessSubNodes(TreeNode parent, ADXCommandBarPopupControlCollection controls)
		{
			for (int i = 0; i < controls.Count; i++)
			{
				ADXCommandBarControl control = controls[i];
				TreeNode node = new TreeNode();
				ListItem item = new ListItem(control);
				node.Tag = item;
				node.ImageIndex = SetImage(control);
				node.SelectedImageIndex = node.ImageIndex;
				// A control with an empty caption is labelled with its site name, the same rule
				// used for every node in this form.
				if (control.Caption != String.Empty)
				{
					node.Text = control.Caption;
				}
				else
				{
					node.Text = ((Component)control).Site.Name;
				}

				parent.Nodes.Add(node);
				originalItems.Add(control);

				if (commandbarDesigner != null)
				{
					// The preview parent is the popup that owns the control's collection, so the
					// control lands under the matching popup tag. SynchronizeProps then copies its
					// current properties over.
					commandbarDesigner.ToolBar.AddControl(GetControlType(control), ((control.Collection.Owner as ADXCommandBarPopup) as ADXCommandBarControl).ControlTag, control.ControlTag, control.Caption);
					SynchronizeProps(control);
				}
				if (control is ADXCommandBarPopup)
				{
					ProcessSubNodes(node, (control as ADXCommandBarPopup).Controls);
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole editor from the edited value: it clears originalItems and the tree,
		/// adds a root node for the bar being edited, adds one child per entry in Items, and walks
		/// popups through ProcessSubNodes. The preview receives the same structure.
		/// </summary>
		protected override void OnEditValueChanged()
		{
			collectionUpdated = false;
			if (originalItems == null)
			{
				originalItems = new ArrayList();
			}
			originalItems.Clear();
			listBox.Nodes.Clear();

			if (EditValue != null)
			{
				ADXCommandBar commandBar = null;
				ADXCommandBarControl control = null;
				TreeNode node = null;

				try 
				{
					// Both the tree and the preview are frozen while nodes are added; the finally
					// block releases both even if a control throws part way.
					listBox.BeginUpdate();
					if (commandbarDesigner != null)
					{
						commandbarDesigner.ToolBar.BeginUpdate(String.Empty);
					}
					// Window title depends on the runtime type of the edited component. The
					// Explorer check comes first, then Inspector, then the generic title.
					if (Context.Instance is ADXOlExplorerMainMenu)
					{
						Text = "ADXOlExplorerMainMenu Controls Collection";
					}
					else if (Context.Instance is ADXOlInspectorMainMenu)
					{
						Text = "ADXOlInspectorMainMenu Controls Collection";
					}
					else 
					{
						Text = "ADXMainMenu Controls Collection";
					}
					// Gives the property grid a site built from the editor context.
					propertyBrowser.Site = new PropertyGridSite(Context, propertyBrowser);

					//create main node
					node = new TreeNode();
					commandBar = Context.Instance as ADXCommandBar;

					ListItem item = new ListItem(commandBar);
					node.Tag = item;
					node.ImageIndex = SetImage(commandBar);
					node.SelectedImageIndex = node.ImageIndex;
					if (commandBar.CommandBarName != String.Empty)
					{
						node.Text = commandBar.CommandBarName;
					}
					else
					{
						node.Text = ((Component)commandBar).Site.Name;
					}
					listBox.Nodes.Add(node);

					if (commandbarDesigner != null)
					{
						// The bar itself is added first with an empty parent tag, so that every
						// top-level control added next can name it as its parent.
						commandbarDesigner.ToolBar.AddControl(ADXControlType.ADXMainMenu, String.Empty, commandBar.CommandBarTag, string.Empty);
					}

					//create child nodes
					foreach(object obj in Items)
					{
						control = obj as ADXCommandBarControl;
						TreeNode nd = new TreeNode();
						item = new ListItem(control);
						nd.Tag = item;
						nd.ImageIndex = SetImage(control);
						nd.SelectedImageIndex = nd.ImageIndex;
						if (control.Caption != String.Empty)
						{
							nd.Text = control.Caption;
						}
						else
						{
							nd.Text = ((Component)control).Site.Name;
						}
						node.Nodes.Add(nd);
						originalItems.Add(control);

						if (commandbarDesigner != null)
						{
							commandbarDesigner.ToolBar.AddControl(GetControlType(control), commandBar.CommandBarTag, control.ControlTag, control.Caption);
							SynchronizeProps(control);
						}
						if (control is ADXCommandBarPopup)
						{
							ProcessSubNodes(nd, (control as ADXCommandBarPopup).Controls);
						}
					}
				} 
				finally 
				{
					listBox.EndUpdate();
					if (commandbarDesigner != null)
					{
						commandbarDesigner.ToolBar.EndUpdate(String.Empty);
					}
				}
				// After the rebuild the root is selected and the whole tree expanded, so
				// UpdateEnabled starts from the bar with only the add commands on.
				listBox.SelectedNode = node;
				listBox.ExpandAll();
				UpdateEnabled();
			}
			// Runs even when EditValue is null, after the tree has been emptied.
			AdjustListBoxItemHeight();
		}

		#endregion

		#region VSTO commandbar helper methods

		/// <summary>
		/// Maps a control's runtime type to the kind the preview should create. The checks run from
		/// the most specific type down; any other non-null control falls back to the OCX kind, and
		/// null gives 0.
		/// </summary>
		private ADXControlType GetControlType(ADXCommandBarControl control)
		{
			if (control is ADXCommandBarButton)
			{
				return ADXControlType.ADXMsoControlButton;
			}
			else if (control is ADXCommandBarComboBox)
			{
				return ADXControlType.ADXMsoControlComboBox;
			}
			else if (control is ADXCommandBarEdit)
			{
				return ADXControlType.ADXMsoControlEdit;
			}
			else if (control is ADXCommandBarDropDownList)
			{
				return ADXControlType.ADXMsoControlDropdown;
			}
			else if (control is ADXCommandBarPopup)
			{
				return ADXControlType.ADXMsoControlPopup;
			}
			else if (control is ADXCommandBarAdvancedControl)
			{
				return ADXControlType.ADXMsoControlOCX;
			}
			else if (control != null)
			{
				return ADXControlType.ADXMsoControlOCX;
			}
			return 0;
		}

		/// <summary>
		/// Forwards one changed property to the preview. The member name picks the preview property
		/// type, and the call is bracketed by BeginUpdate and EndUpdate on the control's tag. Names
		/// with no branch only produce that empty bracket. Any exception ends in an error message
		/// box rather than escaping the change notification.
		/// </summary>
		private void UpdateProps(ADXCommandBarControl control, string propName, 
			object oldValue, object newValue)
		{
			try
			{
				if (commandbarDesigner != null)
				{
					try
					{
						commandbarDesigner.ToolBar.BeginUpdate(control.ControlTag);
						if (Globals.CompareADXStrings(propName, "BeginGroup"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeBool_BeginGroup, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Caption"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_Caption, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Enabled"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeBool_Enabled, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Height"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_Height, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Width"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_Width, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "TooltipText"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_Tooltip, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Visible"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeBool_Visible, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Style"))
						{
							if (control is ADXCommandBarButton)
							{
								// Button styles are converted through TranslateButtonStyle because
								// the preview uses InternalButtonStyle numbering. Other controls
								// pass their Style value unchanged.
								commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeInteger_Style, TranslateButtonStyle((ADXMsoButtonStyle)newValue));
							}
							else
							{
								commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeInteger_Style, newValue);
							}
						}
						else if (Globals.CompareADXStrings(propName, "State"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeButtonState, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Image") || Globals.CompareADXStrings(propName, "ImageTransparentColor"))
						{
							IPicture pic = null;
							try 
							{
								// An Image index of -1 or less sends a null picture, which leaves
								// the preview with no face image.
								if (control.AsButton.Image > -1)
								{
									System.Windows.Forms.ImageList imageList = null;

									// A button without its own ImageList falls back to the
									// "Images" property of the root component found through the
									// designer host. If there is no host or no such property, no
									// picture is sent.
									if (control.AsButton.ImageList == null)
									{
										IDesignerHost host = 
											Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
										if (host != null)
										{
											PropertyDescriptorCollection props = TypeDescriptor.GetProperties(host.RootComponent);

											PropertyDescriptor prop = props.Find("Images", false);
											if (prop != null)
											{
												imageList = (ImageList)prop.GetValue(host.RootComponent);
											}
										}
									}
									else
									{
										imageList = control.AsButton.ImageList;
									}
									
									if (imageList != null && imageList.Images.Count > 0 && control.AsButton.Image < imageList.Images.Count)
									{
										System.Drawing.Bitmap bmp = null;
										try
										{
											// The image is cloned, made transparent on the
											// control's colour unless that colour is Transparent,
											// turned into an IPicture, and the clone is disposed
											// in the finally block. The IPicture is released after
											// UpdatePicture.
											bmp = imageList.Images[control.AsButton.Image].Clone() as Bitmap;
											if (bmp != null)
											{
												if (!control.AsButton.ImageTransparentColor.Equals(Color.FromKnownColor(KnownColor.Transparent)))
												{
													bmp.MakeTransparent(control.AsButton.ImageTransparentColor);
												}

												pic = PictureConverter.ImageToIPicture(bmp);
											}
										}
										finally
										{
											if (bmp != null)
												bmp.Dispose();
										}
									}
								}
                                commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypePicture_FaceId, pic);
							}
							finally
							{
								if (pic != null)
									Marshal.ReleaseComObject(pic);
							}
						}
						else if (Globals.CompareADXStrings(propName, "ImageList"))
						{
							IPicture pic = null;
							try 
							{
								// Here the new ImageList is used directly. If the current index is
								// past the end of the new list, the button's Image is reset to -1
								// and a null picture is sent.
								if (newValue != null && control.AsButton.Image > -1)
								{
									System.Windows.Forms.ImageList imageList = control.AsButton.ImageList;
									if (imageList.Images.Count > 0 && control.AsButton.Image < imageList.Images.Count)
									{
										System.Drawing.Bitmap bmp = null;
										try
										{
											bmp = imageList.Images[control.AsButton.Image].Clone() as System.Drawing.Bitmap;
											if (bmp != null)
											{
												if (!control.AsButton.ImageTransparentColor.Equals(Color.FromKnownColor(KnownColor.Transparent)))
												{
													bmp.MakeTransparent(control.AsButton.ImageTransparentColor);
												}

												pic = PictureConverter.ImageToIPicture(bmp);
											}
										}
										finally
										{
											if (bmp != null)
												bmp.Dispose();
										}
									}
									else
									{
										control.AsButton.Image = -1;
									}
								}
								commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypePicture_FaceId, pic);
							}
							finally
							{
								if (pic != null)
									Marshal.ReleaseComObject(pic);
							}
						}
						else if (Globals.CompareADXStrings(propName, "Text"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_Text, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "SelectedItemIndex"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_ListIndex, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Items"))
						{
							if (control is ADXCommandBarComboBox)
							{
								// Combo box and drop-down list items go to the preview as the
								// string returned by the Items collection's ToString().
								commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_List,
																(control as ADXCommandBarComboBox).Items.ToString());
							}
							else if (control is ADXCommandBarDropDownList)
							{
								commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_List,
																(control as ADXCommandBarDropDownList).Items.ToString());
							}
						}
						else if (Globals.CompareADXStrings(propName, "ListIndex"))
						{
							// ListIndex is unboxed to int before sending, unlike the other numeric
							// properties, which pass newValue as it came.
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_ListIndex, ((int) newValue));
						}
						else if (Globals.CompareADXStrings(propName, "DropDownLines"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_DropdownLines, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "DropDownWidth"))
						{
							commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_DropdownWidth, newValue);
						}
					}
					finally
					{
						commandbarDesigner.ToolBar.EndUpdate(control.ControlTag);
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Converts a button style to the numbering the preview expects; a value with no case
		/// returns baButtonAutomatic.
		/// </summary>
		private InternalButtonStyle TranslateButtonStyle(ADXMsoButtonStyle style)
		{
			switch (style)
			{
				case ADXMsoButtonStyle.ADXMsoButtonAutomatic:
				{
					return InternalButtonStyle.baButtonAutomatic;
				}
				case ADXMsoButtonStyle.ADXMsoButtonCaption:
				{
					return InternalButtonStyle.baButtonCaption;
				}
				case ADXMsoButtonStyle.ADXMsoButtonIcon:
				{
					return InternalButtonStyle.baButtonIcon;
				}
				case ADXMsoButtonStyle.ADXMsoButtonIconAndCaption:
				{
					return InternalButtonStyle.baButtonIconAndCaption;
				}
				case ADXMsoButtonStyle.ADXMsoButtonIconAndCaptionBelow:
				{
					return InternalButtonStyle.baButtonIconAndCaptionBellow;
				}
				case ADXMsoButtonStyle.ADXMsoButtonIconAndWrapCaption:
				{
					return InternalButtonStyle.baButtonIconAndWrapCaption;
				}
				case ADXMsoButtonStyle.ADXMsoButtonIconAndWrapCaptionBelow:
				{
					return InternalButtonStyle.baButtonIconAndWrapCaptionBellow;
				}
				case ADXMsoButtonStyle.ADXMsoButtonWrapCaption:
				{
					return InternalButtonStyle.baButtonWrapCaption;
				}
			}
			return InternalButtonStyle.baButtonAutomatic;
		}

		/// <summary>
		/// Pushes every relevant property of one control to the preview, used right after the
		/// control is added there. Common properties go first; height is skipped for combo boxes.
		/// Then come type-specific ones: state, style and face picture for buttons, list, text,
		/// index, drop-down size and style for combo boxes and drop-down lists, and style and text
		/// for edits. Errors end in a message box.
		/// </summary>
		private void SynchronizeProps(ADXCommandBarControl control)
		{
			try 
			{
				if (commandbarDesigner != null)
				{
					commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeBool_BeginGroup, control.BeginGroup);
					commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_Caption, control.Caption);
					commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeBool_Enabled, control.Enabled);
					if (!(control is ADXCommandBarComboBox))
					{
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_Height, control.Height);
					}
					commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_Tooltip, control.TooltipText);
					commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeBool_Visible, control.Visible);
					commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_Width, control.Width);

					if (control is ADXCommandBarButton)
					{
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeButtonState, control.AsButton.State);
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeInteger_Style, TranslateButtonStyle(control.AsButton.Style));

						// Same picture logic as the Image branch in UpdateProps: resolve the image
						// list, clone and mask the bitmap, send it, and release the COM picture.
						IPicture pic = null;
						try 
						{
							if (control.AsButton.Image > -1)
							{
								System.Windows.Forms.ImageList imageList = null;

								if (control.AsButton.ImageList == null)
								{
									IDesignerHost host = 
										Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
									if (host != null)
									{
										PropertyDescriptorCollection props = TypeDescriptor.GetProperties(host.RootComponent);

										PropertyDescriptor prop = props.Find("Images", false);
										if (prop != null)
										{
											imageList = (ImageList)prop.GetValue(host.RootComponent);
										}
									}
								}
								else
								{
									imageList = control.AsButton.ImageList;
								}
                                    
								if (imageList != null && imageList.Images.Count > 0 && control.AsButton.Image < imageList.Images.Count)
								{
									System.Drawing.Bitmap bmp = null;
									try
									{
										bmp = imageList.Images[control.AsButton.Image].Clone() as Bitmap;
										if (bmp != null)
										{
											if (!control.AsButton.ImageTransparentColor.Equals(Color.FromKnownColor(KnownColor.Transparent)))
											{
												bmp.MakeTransparent(control.AsButton.ImageTransparentColor);
											}

											pic = PictureConverter.ImageToIPicture(bmp);
										}
									}
									finally
									{
										if (bmp != null)
											bmp.Dispose();
									}
								}
							}
							commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypePicture_FaceId, pic);
						}
						finally
						{
							if (pic != null)
								Marshal.ReleaseComObject(pic);
						}
					}
					if (control is ADXCommandBarComboBox)
					{
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_List, control.AsComboBox.Items.ToString());
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_Text, control.AsComboBox.Text);
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_ListIndex, control.AsComboBox.ListIndex);
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_DropdownLines, control.AsComboBox.DropDownLines);
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_DropdownWidth, control.AsComboBox.DropDownWidth);
						// Combo box, drop-down list and edit styles are all read through a cast to
						// ADXCustomCommandBarComboBox.
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeInteger_Style, ((ADXCustomCommandBarComboBox)control.AsComboBox).Style);
					}
					else if (control is ADXCommandBarDropDownList)
					{
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_List, control.AsDropDownList.Items.ToString());
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_Text, control.AsDropDownList.Text);
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_ListIndex, control.AsDropDownList.ListIndex);
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_DropdownLines, control.AsDropDownList.DropDownLines);
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeNumber_DropdownWidth, control.AsDropDownList.DropDownWidth);
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeInteger_Style, ((ADXCustomCommandBarComboBox)control.AsDropDownList).Style);
					}
					else if (control is ADXCommandBarEdit)
					{
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeInteger_Style, ((ADXCustomCommandBarComboBox)control.AsEdit).Style);
						commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.ADXMsoCBPropTypeString_Text, control.AsEdit.Text);
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Returns the imageList1 index for a tree node. The bar gets 10, each control kind gets
		/// the same index as its toolbar button, and an unknown object gets -1. More specific types
		/// are tested before the ADXCommandBarControl fallback, which gets 5.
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

		#endregion

		#region Special handling logic

		/// <summary>
		/// Removal is allowed exactly when the delete toolbar button is enabled, which
		/// UpdateEnabled decides from the selection.
		/// </summary>
		protected override bool IsRemoveItemAllowed()
		{
			return deleteButton.Enabled;
		}

		/// <summary>
		/// Recomputes every command from the selected node. All toolbar buttons and context menu
		/// items are first turned off (the style button is turned back on), then re-enabled by
		/// selection kind. Nothing beyond the grid state is enabled when nothing is selected or the
		/// collection cannot be edited. The selection is also pushed to the preview unless
		/// allowSelection is off.
		/// </summary>
		protected override void UpdateEnabled()
		{
			bool enable = listBox.SelectedNode != null && CollectionEditable;
			propertyBrowser.Enabled = enable;
			for (int i = 0; i < topToolBar.Buttons.Count; i++)
			{
				topToolBar.Buttons[i].Enabled = false;
			}
			styleButton.Enabled = true;
			for (int i = 0; i < contextMenu.MenuItems.Count; i++)
			{
				contextMenu.MenuItems[i].Enabled = false;
			}
			upButton.Enabled = false;
			downButton.Enabled = false;

			if ((enable) && (listBox.SelectedNode != null))
			{
				// Move up and down depend only on having a sibling before or after; the root has
				// none, so it can never be moved.
				if (listBox.SelectedNode.PrevNode != null)
				{
					upButton.Enabled = true;
					upMenuItem.Enabled = true;
				}
				if (listBox.SelectedNode.NextNode != null)
				{
					downButton.Enabled = true;
					downMenuItem.Enabled = true;
				}

				if (listBox.SelectedNode.Parent != null)
				{
					object parentOwner = ((ListItem) listBox.SelectedNode.Parent.Tag).Value;
				}

				object value = ((ListItem) listBox.SelectedNode.Tag).Value;
				// Bar selected: every add command is on and delete stays off, so the root cannot
				// be removed.
				if (value is ADXCommandBar)
				{
					buttonButton.Enabled = CollectionEditable;
					comboButton.Enabled = CollectionEditable;
					dropdownButton.Enabled = CollectionEditable;
					textButton.Enabled = CollectionEditable;
					popupButton.Enabled = CollectionEditable;
					controlButton.Enabled = CollectionEditable;
					advancedButton.Enabled = CollectionEditable;

					buttonMenuItem.Enabled = CollectionEditable;
					comboMenuItem.Enabled = CollectionEditable;
					dropdownMenuItem.Enabled = CollectionEditable;
					textMenuItem.Enabled = CollectionEditable;
					popupMenuItem.Enabled = CollectionEditable;
					controlMenuItem.Enabled = CollectionEditable;
					advMenuItem.Enabled = CollectionEditable;

					if (allowSelection && commandbarDesigner != null)
					{
						commandbarDesigner.ToolBar.SelectControl((value as ADXCommandBar).CommandBarTag);
					}
				}
				else if (value is ADXCommandBarPopup)
				{
					buttonButton.Enabled = CollectionEditable;
					comboButton.Enabled = CollectionEditable;
					dropdownButton.Enabled = CollectionEditable;
					textButton.Enabled = CollectionEditable;
					popupButton.Enabled = CollectionEditable;
					controlButton.Enabled = CollectionEditable;
					deleteButton.Enabled = CollectionEditable;

					buttonMenuItem.Enabled = CollectionEditable;
					comboMenuItem.Enabled = CollectionEditable;
					dropdownMenuItem.Enabled = CollectionEditable;
					textMenuItem.Enabled = CollectionEditable;
					popupMenuItem.Enabled = CollectionEditable;
					controlMenuItem.Enabled = CollectionEditable;

					if (allowSelection && commandbarDesigner != null)
					{
						commandbarDesigner.ToolBar.SelectControl((value as ADXCommandBarPopup).ControlTag);
					}
				}
				else
				{
					deleteButton.Enabled = CollectionEditable;
					deleteMenuItem.Enabled = CollectionEditable;

					if (allowSelection && commandbarDesigner != null)
					{
						commandbarDesigner.ToolBar.SelectControl((value as ADXCommandBarControl).ControlTag);
					}
				}
			}
			base.UpdateEnabled();
		}

		/// <summary>
		/// Wires the tree to the shared image list and context menu. It tags each toolbar button
		/// with the control Type it creates or the command string the click handlers test for, and
		/// applies the style at currentStyle, which starts at the first menu item.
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

			styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], EventArgs.Empty);
		}
		#endregion

		#region DrawItem and MeasureItem monitoring

		/// <summary>
		/// Routes a context menu click through the toolbar button at the same Index, so the menu
		/// and toolbar orders must stay aligned. For example, Delete at index 8 finds deleteButton
		/// with Tag "remove". The "up" and "down" commands call the base move handlers with the
		/// base form's up and down buttons as sender.
		/// </summary>
		private void menuItem_Click(object sender, System.EventArgs e)
		{
			MenuItem item = (MenuItem) sender;
			ToolBarButton  button = topToolBar.Buttons[item.Index];
			if (button.Tag is string)
			{
				if (Globals.CompareADXStrings(button.Tag as string, "remove"))
				{
					RemoveButtonClick(button, System.EventArgs.Empty);
					return;
				}
				else if (Globals.CompareADXStrings(button.Tag as string , "up"))
				{
					UpButtonClick(upButton, EventArgs.Empty);
					return;
				}
				else if (Globals.CompareADXStrings(button.Tag as string, "down"))
				{
					DownButtonClick(downButton, EventArgs.Empty);
					return;
				}
			}
			else if (button.Tag is Type)
			{
				CreateAndAddInstance(button.Tag as Type);
			}
		}

		/// <summary>
		/// Owner-draws a context menu item. Separators get only a background and a line; other
		/// items use the image of the toolbar button at the same Index, or -1 if the index is past
		/// the toolbar's end.
		/// </summary>
		private void menuItem_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			MenuItem item = (MenuItem) sender;
			MenuHelper menuHelper = new MenuHelper(item, e.Graphics, imageList1);
			
			bool selected = ((e.State & DrawItemState.Selected) == DrawItemState.Selected);
			
			menuHelper.DrawBackground(e.Bounds, selected);

			if (menuHelper.IsSeperator())
			{
				menuHelper.DrawSeperator(e.Bounds);
				return;
			}

			int index = -1;
			if (item.Index < topToolBar.Buttons.Count)
			{
				ToolBarButton itemButton = topToolBar.Buttons[item.Index];
				index = itemButton.ImageIndex;
			}
			menuHelper.DrawMenu(e.Bounds, selected, index);			
		}

		/// <summary>
		/// Owner-drawn items take their size from MenuHelper measuring the item text and the shared
		/// image list.
		/// </summary>
		private void menuItem_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
		{
			MenuItem item = (MenuItem) sender;
			MenuHelper menuHelper = new MenuHelper(item, e.Graphics, imageList1);
			e.ItemHeight = menuHelper.CalcHeight();
			e.ItemWidth = menuHelper.CalcWidth();
		}

		#endregion

		#region Button Events
		/// <summary>
		/// Deletes the selected control after a Yes/No confirmation; No returns before anything
		/// changes. Then the control is destroyed, its node removed, Items rebuilt from the root's
		/// direct children, the control deleted from the preview, and a neighbour selected.
		/// </summary>
		protected override void RemoveButtonClick(object sender, System.EventArgs e)
		{
			TreeNode parent = null;
			TreeNode nextVisible = null;
			TreeNode prevNode = null;
			if (listBox.SelectedNode != null)
			{
				object parentOwner = null;
				
				 ListItem item = (ListItem)listBox.SelectedNode.Tag;
				if (MessageBox.Show("Would you like to delete the '" + GetDisplayShortText(item) + "' control?", 
					"ObroVik .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}
				dirty = true;
				parent = listBox.SelectedNode.Parent;
				if (parent != null)
				{
					parentOwner = ((ListItem)parent.Tag).Value;
				}
				prevNode = listBox.SelectedNode.PrevNode;
				nextVisible = listBox.SelectedNode.NextVisibleNode;
                
				try 
				{
					listBox.BeginUpdate();
					//if the user is removing a node that was
					//just added, we can just remove the node
					if ((createdItems != null) && createdItems.Contains(item.Value))
					{
						DestroyInstance(item.Value);
						createdItems.Remove(item.Value);

						listBox.SelectedNode.Remove();
						listBox.SelectedNode = null;

						// Items is rebuilt from the root's first level only, so removing a control
						// nested in a popup still leaves Items listing the same top-level
						// controls.
						object[] values = new object[listBox.Nodes[0].Nodes.Count];
						for (int i = 0; i < values.Length; i++)
						{
							values[i] = ((ListItem)listBox.Nodes[0].Nodes[i].Tag).Value;
						}
						Items = values;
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
							//If we are editing the collections within a popup menu, reset the items collection
							if (parentOwner is ADXCommandBarPopup)
							{
								ADXCommandBarPopupControlCollection controls = (parentOwner as ADXCommandBarPopup).Controls;
								TypeDescriptor.GetProperties(parentOwner)[("Controls")].SetValue(parentOwner, controls.Copy());
								((IList)controls).Clear();
								controls.Dispose();
							}
							listBox.SelectedNode.Remove();
							listBox.SelectedNode = null;
							object[] values = new object[listBox.Nodes[0].Nodes.Count];
							for (int i = 0; i < values.Length; i++)
							{
								ListItem noded = (ListItem)listBox.Nodes[0].Nodes[i].Tag;
								values[i] = noded.Value;
							}
							Items = values;
						}
						catch (Exception exc)
						{
							// A refused or failing removal is reported, but the preview delete
							// below still runs for the same control.
							DisplayError(exc);
						}
					}
					if (commandbarDesigner != null)
					{
						commandbarDesigner.ToolBar.BeginUpdate(String.Empty);
						ADXCommandBarControl control = item.Value as ADXCommandBarControl;
						commandbarDesigner.ToolBar.DeleteControl(control.ControlTag);
						commandbarDesigner.ToolBar.EndUpdate(String.Empty);
					}
				}
				finally
				{
					listBox.EndUpdate();
				}
			}
			// Selection falls back to the previous sibling, then the parent, then the node that
			// followed the deleted one in display order.
			if (prevNode != null)
			{
				listBox.SelectedNode = prevNode;
			}
			else if (parent != null)
			{
				listBox.SelectedNode = parent;
			}
			else if (nextVisible != null)
			{
				listBox.SelectedNode = nextVisible;
			}
			base.RemoveButtonClick(sender, e);
		}

		/// <summary>
		/// Moves the selected node one place up among its siblings, in the tree and in the parent's
		/// Controls collection. For siblings A, B, C with C selected: B is at index 1, C is removed
		/// and reinserted at 1, giving A, C, B. The preview is re-parented at the same index.
		/// </summary>
		protected override void UpButtonClick(object sender, System.EventArgs e)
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
				TreeNode prev = listBox.SelectedNode.PrevNode;
				ListItem prevItem = (ListItem)prev.Tag;
				int idx = collection.IndexOf(prevItem.Value);
				if (idx > -1)
				{
					object value = null;
					dirty = true;
					bool expanded = listBox.SelectedNode.IsExpanded;
					// The node is cloned and the clone reinserted, because the original is removed
					// from the tree first. Its expanded state is captured beforehand so it can be
					// restored.
					TreeNode nd = (TreeNode)listBox.SelectedNode.Clone();
					ListItem nItem = (ListItem)nd.Tag;
					value = nItem.Value;
					listBox.SelectedNode.Remove();
					listBox.SelectedNode = null;
					// Removal goes through reflection on the collection's runtime type, so the
					// collection's own Remove runs rather than the IList one.
					collection.GetType().InvokeMember("Remove", 
						System.Reflection.BindingFlags.InvokeMethod, 
						null, collection, new object[]{value});
					parent.Nodes.Insert(prev.Index, nd);
					collection.Insert(idx, value);

					if (commandbarDesigner != null)
					{
						ADXCommandBarControl valueAsControl = value as ADXCommandBarControl;

						if (valueAsControl.Collection.Owner is ADXCommandBar)
						{
							ADXCommandBar parentBar = valueAsControl.Collection.Owner as ADXCommandBar;
							commandbarDesigner.ToolBar.BeginUpdate(parentBar.CommandBarTag);

							commandbarDesigner.ToolBar.SetParent(parentBar.CommandBarTag, (valueAsControl).ControlTag, idx);
							commandbarDesigner.ToolBar.EndUpdate(parentBar.CommandBarTag);
						}
						else if (valueAsControl.Collection.Owner is ADXCommandBarPopup)
						{
							ADXCommandBarPopup parentPopup = valueAsControl.Collection.Owner as ADXCommandBarPopup;
							commandbarDesigner.ToolBar.BeginUpdate(((ADXCommandBarControl)parentPopup).ControlTag);

							commandbarDesigner.ToolBar.SetParent(((ADXCommandBarControl)parentPopup).ControlTag, valueAsControl.ControlTag, idx);
							commandbarDesigner.ToolBar.EndUpdate(((ADXCommandBarControl)parentPopup).ControlTag);
						}
					}
					// For a container other than the edited component, the collection is written
					// back through the Controls property descriptor as a copy, and the old
					// instance is cleared and disposed.
					if (!Context.Instance.Equals(item.Value))
					{
						if (item.Value is ADXCommandBar)
						{
							TypeDescriptor.GetProperties(item.Value)[("Controls")].SetValue(item.Value, (collection as ADXCommandBarControlCollection).Copy());
							collection.Clear();
							(collection as ADXCommandBarControlCollection).Dispose();
						}
						else if (item.Value is ADXCommandBarPopup)
						{
							TypeDescriptor.GetProperties(item.Value)[("Controls")].SetValue(item.Value, (collection as ADXCommandBarPopupControlCollection).Copy());
							collection.Clear();
							(collection as ADXCommandBarPopupControlCollection).Dispose();
						}
					}
					listBox.SelectedNode = nd;
					if (expanded)
					{
						listBox.SelectedNode.ExpandAll();
					}
				}
			}
			base.UpButtonClick(sender, e);
		}

		/// <summary>
		/// Moves the selected node down by moving its next sibling up into the selected node's
		/// slot. For A, B, C with A selected: idx is 0, B is removed and reinserted at 0, giving B,
		/// A, C. The originally selected node stays selected, and the moved sibling's expanded
		/// state is what gets restored.
		/// </summary>
		protected override void DownButtonClick(object sender, System.EventArgs e)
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
				TreeNode prev = listBox.SelectedNode;
				ListItem prevItem = (ListItem)prev.Tag;
				int idx = collection.IndexOf(prevItem.Value);
				if (idx > -1)
				{
					object value = null;
					dirty = true;
					bool expanded = listBox.SelectedNode.NextNode.IsExpanded;
					TreeNode nd = (TreeNode)listBox.SelectedNode.NextNode.Clone();
					ListItem nItem = (ListItem)nd.Tag;
					value = nItem.Value;
					listBox.SelectedNode.NextNode.Remove();
					listBox.SelectedNode = null;
					collection.GetType().InvokeMember("Remove", 
						System.Reflection.BindingFlags.InvokeMethod, 
						null, collection, new object[]{value});
					parent.Nodes.Insert(prev.Index, nd);
					collection.Insert(idx, value);

					if (commandbarDesigner != null)
					{
						ADXCommandBarControl valueAsControl = value as ADXCommandBarControl;

						if (valueAsControl.Collection.Owner is ADXCommandBar)
						{
							ADXCommandBar parentBar = valueAsControl.Collection.Owner as ADXCommandBar;
							commandbarDesigner.ToolBar.BeginUpdate(parentBar.CommandBarTag);

							commandbarDesigner.ToolBar.SetParent(parentBar.CommandBarTag, (valueAsControl).ControlTag, idx);
							commandbarDesigner.ToolBar.EndUpdate(parentBar.CommandBarTag);
						}
						else if (valueAsControl.Collection.Owner is ADXCommandBarPopup)
						{
							ADXCommandBarPopup parentPopup = valueAsControl.Collection.Owner as ADXCommandBarPopup;

							commandbarDesigner.ToolBar.BeginUpdate(((ADXCommandBarControl)parentPopup).ControlTag);
							commandbarDesigner.ToolBar.SetParent(((ADXCommandBarControl)parentPopup).ControlTag, valueAsControl.ControlTag, idx);
							commandbarDesigner.ToolBar.EndUpdate(((ADXCommandBarControl)parentPopup).ControlTag);
						}
					}
					if (!Context.Instance.Equals(item.Value))
					{
						if (item.Value is ADXCommandBar)
						{
							TypeDescriptor.GetProperties(item.Value)[("Controls")].SetValue(item.Value, (collection as ADXCommandBarControlCollection).Copy());
							collection.Clear();
							(collection as ADXCommandBarControlCollection).Dispose();
						}
						else if (item.Value is ADXCommandBarPopup)
						{
							TypeDescriptor.GetProperties(item.Value)[("Controls")].SetValue(item.Value, (collection as ADXCommandBarPopupControlCollection).Copy());
							collection.Clear();
							(collection as ADXCommandBarPopupControlCollection).Dispose();
						}
					}
					listBox.SelectedNode = prev;
					if (expanded)
					{
						nd.ExpandAll();
					}
				}
			}
			base.DownButtonClick(sender, e);
		}
		
		#endregion

		#region Component changes monitoring

		/// <summary>
		/// Keeps the editor in step with property edits. A change to any component loaded by
		/// OnEditValueChanged marks the editor dirty. A name or caption change relabels the
		/// selected node, and every member change on a control is forwarded to the preview through
		/// UpdateProps. Changes on the bar itself only relabel its node.
		/// </summary>
		protected override void ComponentChanged(ComponentChangedEventArgs e)
		{
			if (!dirty)
			{
				foreach(object obj in originalItems)
				{
					if (obj == e.Component)
					{
						dirty = true;
						break;
					}
				}
			}
            
			if (e.Member != null && e.Component is ADXCommandBar)
			{
				if (Globals.CompareADXStrings(e.Member.Name, "CommandBarName") || Globals.CompareADXStrings(e.Member.Name, "Name"))
				{
					// The relabel is applied to the selected node, on the basis that the property
					// grid is editing the selected component.
					if (listBox.SelectedNode != null)
					{
						ADXCommandBar commandBar = ((ListItem) listBox.SelectedNode.Tag).Value as ADXCommandBar;
						if (commandBar.CommandBarName != String.Empty)
						{
							listBox.SelectedNode.Text = commandBar.CommandBarName;
						}
						else
						{
							listBox.SelectedNode.Text = ((Component)commandBar).Site.Name;
						}
					}
				}
			}
			else if (e.Member != null && e.Component is ADXCommandBarControl)
			{
				if (Globals.CompareADXStrings(e.Member.Name, "Caption") || Globals.CompareADXStrings(e.Member.Name, "Name"))
				{
					if (listBox.SelectedNode != null)
					{
						ADXCommandBarControl control = ((ListItem) listBox.SelectedNode.Tag).Value as ADXCommandBarControl;
						if (control.Caption != String.Empty)
						{
							listBox.SelectedNode.Text = control.Caption;
						}
						else
						{
							listBox.SelectedNode.Text = ((Component)control).Site.Name;
						}
					}
					UpdateProps(e.Component as ADXCommandBarControl, e.Member.Name, e.OldValue, e.NewValue);
				}
				else
				{
					UpdateProps(e.Component as ADXCommandBarControl, e.Member.Name, e.OldValue, e.NewValue);
				}
			}
		}

		#endregion

		#region Button member creations

		#region Add control simple to existing tree

		/// <summary>
		/// Adds a node for a freshly created control under nodes and, if a preview is running,
		/// creates it there under parentTag and copies its properties. Returns the new node.
		/// </summary>
		private TreeNode AddInstance(TreeNodeCollection nodes, ADXCommandBarControl control, 
			string parentTag)
		{
			ListItem item = new ListItem(control);
			TreeNode node = new TreeNode();
			node.Tag = item;
			node.ImageIndex = SetImage(control);
			node.SelectedImageIndex = node.ImageIndex;
			string caption = control.Caption;
			if (caption != String.Empty)
			{
				node.Text = caption;
			}
			else
			{
				node.Text = ((Component)control).Site.Name;
			}
			nodes.Add(node);

			if (commandbarDesigner != null)
			{
				commandbarDesigner.ToolBar.AddControl(GetControlType(control), parentTag, control.ControlTag, control.Caption);
				SynchronizeProps(control);
			}

			return node;
		}

		#endregion

		#region Create and add specified type

		/// <summary>
		/// Creates a control of the given type inside the selected container (the bar or a popup)
		/// and adds it to that container's Controls, the tree and the preview. The container stays
		/// selected and Items is rebuilt from the root's children. Any exception is shown through
		/// DisplayError.
		/// </summary>
		private void CreateAndAddInstance(Type type)
		{
			IList list = null;
			object parentOwner = null;
			object selectedOwner = null;
			ADXCommandBarControl newItem = null;
			TreeNode parent = null;
			TreeNode newNode = null;
			try 
			{
				if (listBox.SelectedNode != null)
				{
					parent = listBox.SelectedNode.Parent;
					if (parent != null)
					{
						parentOwner = ((ListItem) parent.Tag).Value;
					}
					selectedOwner = ((ListItem) listBox.SelectedNode.Tag).Value;
				}
				if (selectedOwner != null)
				{
					newItem = CreateInstance(type) as ADXCommandBarControl;
					if (newItem != null)
					{
						dirty = true;
						if (createdItems == null)
						{
							createdItems = new ArrayList();
						}

						string parentControlTag = String.Empty;

						// Only the bar or a popup yields a collection. UpdateEnabled enables the
						// add commands only for those two selections.
						if (selectedOwner is ADXCommandBar)
						{
							list = (selectedOwner as ADXCommandBar).Controls;
							parentControlTag = (selectedOwner as ADXCommandBar).CommandBarTag;
						}
						else if (selectedOwner is ADXCommandBarPopup)
						{
							list = (selectedOwner as ADXCommandBarPopup).Controls;
							parentControlTag = ((ADXCommandBarControl)(selectedOwner as ADXCommandBarPopup)).ControlTag;
						}

						if (list != null)
						{
							// The control is added through reflection on the collection's runtime
							// type. For a nested popup (one that has a parent node), the Controls
							// property is then reassigned a copy and the old collection cleared
							// and disposed, as in the move handlers.
							list.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, list, new object[]{newItem});
							if (parentOwner != null)
							{
								TypeDescriptor.GetProperties(selectedOwner)[("Controls")].SetValue(selectedOwner, list.GetType().InvokeMember("Copy", 
									System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod, null, list, null));
								list.Clear();
								list.GetType().InvokeMember("Dispose", 
									System.Reflection.BindingFlags.InvokeMethod, null, list, null);
							}
							try 
							{
								listBox.BeginUpdate();

								if (commandbarDesigner != null)
								{
									commandbarDesigner.ToolBar.BeginUpdate(parentControlTag);
								}

								newNode = AddInstance(listBox.SelectedNode.Nodes, newItem, parentControlTag);
								// Only controls added directly to the edited bar are recorded in
								// createdItems, so only those take the direct path in
								// RemoveButtonClick.
								if (Context.Instance.Equals(selectedOwner))
								{
									createdItems.Add(newItem);
								}
							}
							finally
							{
								listBox.EndUpdate();

								if (commandbarDesigner != null)
								{
									commandbarDesigner.ToolBar.EndUpdate(parentControlTag);
								}
							}
						}
						newNode.Parent.Expand();
						listBox.SelectedNode = newNode.Parent;
						listBox.Invalidate();
						object[] items = new object[listBox.Nodes[0].Nodes.Count];
						for (int i = 0; i < items.Length; i++)
						{
							ListItem item = (ListItem)listBox.Nodes[0].Nodes[i].Tag;
							items[i] =  item.Value;
						}
						Items = items;
						UpdateEnabled();
					}
				}
			}
			catch (Exception exc)
			{
				DisplayError(exc);
			}
		}

		#endregion

		/// <summary>
		/// Gives the base form the same image list the tree and toolbar use.
		/// </summary>
		protected override System.Windows.Forms.ImageList GetImages()
		{
			return imageList1;
		}

		/// <summary>
		/// Decides whether the dragged node may be dropped on dropNode, leaving e.Effect unchanged
		/// when it may not. The bar cannot be dragged. An advanced control may only land on the bar
		/// or on a control whose collection is not owned by a popup, so it stays at top level. Any
		/// other control may be dropped anywhere.
		/// </summary>
		protected override void DragOverCondition(TreeNode dropNode, DragEventArgs e)
		{
			object drag = ((ListItem)dragNode.Tag).Value;
			if (!(drag is ADXCommandBar))
			{
				object drop = ((ListItem)dropNode.Tag).Value;
				if (drag is ADXCommandBarAdvancedControl)
				{
					if (!(drop is ADXCommandBarPopup))
					{
						if (drop is ADXCommandBar)
						{
							e.Effect = DragDropEffects.Move;
						}
						else
						{
							ADXCommandBarControl control = drop as ADXCommandBarControl;
							if (!(control.Collection.Owner is ADXCommandBarPopup))
							{
								e.Effect = DragDropEffects.Move;
							}
						}
					}
				}
				else
				{
					e.Effect = DragDropEffects.Move;
				}
			}
		}

		/// <summary>
		/// Moves the dragged control: it is first removed from its old parent's node list and
		/// collection, then placed by drop target. Dropped on the bar it is appended there. Dropped
		/// on a popup it is appended inside it, unless it is itself a popup. Dropped on anything
		/// else it is inserted just before the target among the target's siblings. The preview is
		/// re-parented at the resulting index.
		/// </summary>
		protected override void DragDropCondition(TreeNode dropNode, DragEventArgs e)
		{
			dirty = true;
			object drag = ((ListItem)dragNode.Tag).Value;
			TreeNode parentNode = dragNode.Parent;
			object owner = ((ListItem)parentNode.Tag).Value;
			IList parentCollection = null;
			if (owner is ADXCommandBar)
			{
				parentCollection = (owner as ADXCommandBar).Controls;
			}
			else if (owner is ADXCommandBarPopup)
			{
				parentCollection = (owner as ADXCommandBarPopup).Controls;
			}
            
			parentNode.Nodes.Remove(dragNode);
			parentCollection.GetType().InvokeMember("Remove", 
				System.Reflection.BindingFlags.InvokeMethod, 
				null, parentCollection, new object[]{drag});
			object drop = ((ListItem)dropNode.Tag).Value;
			if (drop is ADXCommandBar)
			{
				ADXCommandBarControlCollection controls = (drop as ADXCommandBar).Controls;

				dropNode.Nodes.Add(dragNode);
				(controls as ADXBaseControlCollection).Add(drag as ADXCommandBarControl);
				if (commandbarDesigner != null)
				{
					commandbarDesigner.ToolBar.BeginUpdate((drop as ADXCommandBar).CommandBarTag);
					commandbarDesigner.ToolBar.SetParent((drop as ADXCommandBar).CommandBarTag, (drag as ADXCommandBarControl).ControlTag, (controls as ADXBaseControlCollection).IndexOf(drag as ADXCommandBarControl));
					commandbarDesigner.ToolBar.EndUpdate((drop as ADXCommandBar).CommandBarTag);
				}
				return;
			}
			else if (drop is ADXCommandBarPopup)
			{
				// A popup dropped on a popup becomes a sibling placed before it, not a child.
				// Since the dragged node was already removed, the index is taken after removal:
				// for siblings P, Q, R dragging R onto P gives index 0 and the order R, P, Q.
				if (drag is ADXCommandBarPopup)
				{
					TreeNode up = dropNode.Parent;
					object parent = ((ListItem)up.Tag).Value;
					int index = -1;
					string parentString = String.Empty;
					IList controls = null;
					if (parent is ADXCommandBar)
					{
						parentString = (parent as ADXCommandBar).CommandBarTag;
						controls = (parent as ADXCommandBar).Controls;
						index = ((parent as ADXCommandBar).Controls as ADXCommandBarControlCollection).IndexOf(drop as ADXCommandBarControl);
					}
					else if (parent is ADXCommandBarPopup)
					{
						parentString = ((ADXCommandBarControl)(parent as ADXCommandBarPopup)).ControlTag;
						controls = (parent as ADXCommandBarPopup).Controls;
						index = ((parent as ADXCommandBarPopup).Controls as ADXCommandBarPopupControlCollection).IndexOf(drop as ADXCommandBarControl);
					}
					if (index > -1)
					{
						up.Nodes.Insert(dropNode.Index, dragNode);
						controls.Insert(index, drag);
						if (commandbarDesigner != null)
						{
							commandbarDesigner.ToolBar.BeginUpdate(parentString);
							commandbarDesigner.ToolBar.SetParent(parentString, (drag as ADXCommandBarControl).ControlTag, index);
							commandbarDesigner.ToolBar.EndUpdate(parentString);
						}
					}
					// A container other than the edited component is written back as a copy
					// through its Controls property, and the old collection is cleared and
					// disposed.
					if (!parent.Equals(Context.Instance))
					{
						TypeDescriptor.GetProperties(parent)[("Controls")].SetValue(parent, controls.GetType().InvokeMember("Copy", 
							System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod, null, controls, null));
						controls.Clear();
						controls.GetType().InvokeMember("Dispose", 
							System.Reflection.BindingFlags.InvokeMethod, null, controls, null);
					}
					return;
				}
				else
				{
					ADXCommandBarPopupControlCollection controls = (drop as ADXCommandBarPopup).Controls;

					dropNode.Nodes.Add(dragNode);
					(controls as ADXBaseControlCollection).Add(drag as ADXCommandBarControl);
					if (commandbarDesigner != null)
					{
						commandbarDesigner.ToolBar.BeginUpdate(((ADXCommandBarControl)(drop as ADXCommandBarPopup)).ControlTag);
						commandbarDesigner.ToolBar.SetParent(((ADXCommandBarControl)(drop as ADXCommandBarPopup)).ControlTag, (drag as ADXCommandBarControl).ControlTag,
							(controls as ADXBaseControlCollection).IndexOf(drag as ADXCommandBarControl));
						commandbarDesigner.ToolBar.EndUpdate(((ADXCommandBarControl)(drop as ADXCommandBarPopup)).ControlTag);
					}
					// The popup that received the control always gets its Controls property
					// reassigned with a copy.
					TypeDescriptor.GetProperties(drop)["Controls"].SetValue(drop, (controls as ADXCommandBarPopupControlCollection).Copy());
					((IList)controls).Clear();
					(controls as ADXCommandBarPopupControlCollection).Dispose();
					return;
				}
			}
			else
			{
				TreeNode up = dropNode.Parent;
				object parent = ((ListItem)up.Tag).Value;
				int index = -1;
				string parentString = String.Empty;
				IList controls = null;
				if (parent is ADXCommandBar)
				{
					parentString = (parent as ADXCommandBar).CommandBarTag;
					controls = (parent as ADXCommandBar).Controls;
					index = ((parent as ADXCommandBar).Controls as ADXCommandBarControlCollection).IndexOf(drop as ADXCommandBarControl);
				}
				else if (parent is ADXCommandBarPopup)
				{
					parentString = ((ADXCommandBarControl)(parent as ADXCommandBarPopup)).ControlTag;
					controls = (parent as ADXCommandBarPopup).Controls;
					index = ((parent as ADXCommandBarPopup).Controls as ADXCommandBarPopupControlCollection).IndexOf(drop as ADXCommandBarControl);
				}
				// If the drop target is not found in its parent's collection, index stays -1 and
				// the dragged control is not reinserted anywhere.
				if (index > -1)
				{
					up.Nodes.Insert(dropNode.Index, dragNode);
					controls.Insert(index, drag);
					if (commandbarDesigner != null)
					{
						commandbarDesigner.ToolBar.BeginUpdate(parentString);
						commandbarDesigner.ToolBar.SetParent(parentString, (drag as ADXCommandBarControl).ControlTag, index);
						commandbarDesigner.ToolBar.EndUpdate(parentString);
					}
					if (!parent.Equals(Context.Instance))
					{
						TypeDescriptor.GetProperties(parent)[("Controls")].SetValue(parent, controls.GetType().InvokeMember("Copy", 
							System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod, null, controls, null));
						controls.Clear();
						controls.GetType().InvokeMember("Dispose", 
							System.Reflection.BindingFlags.InvokeMethod, null, controls, null);
					}
				}
			}
		}
		#endregion

		#region ToolBar Buttons

		/// <summary>
		/// Handles toolbar clicks by button Tag: "remove" deletes, "style" moves to the next style,
		/// and a Type creates a control of that type. Other string tags do nothing here.
		/// </summary>
		private void topToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button.Tag is string)
			{
				if (Globals.CompareADXStrings(e.Button.Tag as string, "remove"))
				{
					RemoveButtonClick(e.Button, System.EventArgs.Empty);
					return;
				}
				else if (Globals.CompareADXStrings(e.Button.Tag as string, "style"))
				{
					// currentStyle cycles 1, 2, 3, then back to 1; for example, from 3 it becomes
					// 4, wraps to 1, and menu item 0 is applied.
					currentStyle++;
					if (currentStyle > 3)
					{
						currentStyle = 1;
					}

					styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], EventArgs.Empty);

					return;
				}
			}
			else if (e.Button.Tag is Type)
			{
				CreateAndAddInstance(e.Button.Tag as Type);
			}
		}

		/// <summary>
		/// Stops the timer on its first tick, so each time it is enabled it fires a single tick
		/// after 300 ms.
		/// </summary>
		private void timerSize_Tick(object sender, System.EventArgs e)
		{
			timerSize.Enabled = false;
		}

		/// <summary>
		/// Checks the chosen style item alone and, if a preview is running, sends a style number
		/// for the whole bar (empty tag): item 0 sends 4, item 1 sends 2 and item 2 sends 1.
		/// currentStyle is then set to the item position plus one, whether or not a preview exists.
		/// </summary>
		private void styleMenu_Click(object sender, System.EventArgs e)
		{
			int i;
			for (i = 0; i < styleContextMenu.MenuItems.Count; i++)
			{
				styleContextMenu.MenuItems[i].Checked = false;
			}

			MenuItem selected = sender as MenuItem;
			selected.Checked = true;

			if (commandbarDesigner != null)
			{
				switch (selected.Index)
				{
					case 0:
					{
						commandbarDesigner.ToolBar.UpdateProp(String.Empty, ADXControlPropertyType.ADXMsoCBPropTypeInteger_Style, 4);
						break;
					}
					case 1:
					{
						commandbarDesigner.ToolBar.UpdateProp(String.Empty, ADXControlPropertyType.ADXMsoCBPropTypeInteger_Style, 2);
						break;
					}
					case 2:
					{
						commandbarDesigner.ToolBar.UpdateProp(String.Empty, ADXControlPropertyType.ADXMsoCBPropTypeInteger_Style, 1);
						break;
					}
					default:
					{
						break;
					}
				}
			}
			currentStyle = selected.Index + 1;
		}
		#endregion
	}
}
