/*
 * Edits the controls collection of a command bar at design time. The bar is the root of a tree
 * view, its controls sit below it, and popup controls nest their own children. A toolbar and a
 * matching owner-drawn context menu add, delete and reorder controls, and drag and drop moves
 * them. When a COM preview object can be created, it is placed in the top panel and kept in step
 * with the tree. Every structural change and property change is sent to it, keyed by the bar's
 * CommandBarTag or a control's ControlTag. Each preview call first checks that
 * `_commandbarDesigner` is not null, and `dirty`, `createdItems` and `originalItems` carry state
 * to the base editor.
 */
namespace ObroVik.VSTO.Design {
	using System;
	using System.Resources;
	using System.Reflection;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Collections;
	using System.Runtime.InteropServices;

	/// <summary>
	/// ADXCommandBarEditorForm Class
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXCommandBarEditorForm : ADXCustomTreeViewCollectionEditor.ADXCustomCollectionForm {
		/// <summary>
		/// Button styles as sent to the preview by TranslateButtonStyle. The members take the
		/// values 0 to 7 in declaration order, so reordering them changes what the preview
		/// receives.
		/// </summary>
		private enum InternalButtonStyle {
			baButtonAutomatic,
			baButtonIcon,
			baButtonCaption,
			baButtonIconAndCaption,
			baButtonIconAndWrapCaption,
			baButtonIconAndCaptionBellow,
			baButtonWrapCaption,
			baButtonIconAndWrapCaptionBellow
		}

		/// <summary>
		/// 16x16 icon strip shared by the toolbar, the tree nodes (through SetImage) and the
		/// owner-drawn context menu. Index 10 is the root bar icon and index 11 the style button
		/// icon.
		/// </summary>
		private ImageList _ilImages;
		/// <summary>
		/// Context menu for the tree. Each item's Index equals the index of the toolbar button at
		/// the same position (Delete 8, Move Up 10, Move Down 11), and menuItem_Click and
		/// menuItem_DrawItem depend on that match.
		/// </summary>
		private ContextMenu contextMenu;
		private MenuItem buttonMenuItem;
		private MenuItem comboMenuItem;
		private MenuItem deleteMenuItem;
		private MenuItem upMenuItem;
		private MenuItem downMenuItem;
		private MenuItem _miS2;
		private MenuItem _miS1;
		/// <summary>
		/// Toolbar whose buttons carry either a control Type to create or a command string in Tag,
		/// assigned in the Load handler.
		/// </summary>
		private ToolBar _tbCommandBarTab;
		private ToolBarButton _tbbButton;
		private ToolBarButton _tbbComboBox;
		private ToolBarButton _tbbDropDownList;
		private ToolBarButton _tbbEdit;
		private ToolBarButton _tbbPopup;
		private ToolBarButton _tbbControl;
		private ToolBarButton _tbbAdvancedControl;
		private ToolBarButton _tbbS2;
		private ToolBarButton _tbbDelete;
		private MenuItem dropdownMenuItem;
		private MenuItem textMenuItem;
		private MenuItem popupMenuItem;
		private MenuItem controlMenuItem;
		private MenuItem advMenuItem;
		private ToolBarButton _tbbS1;
		private ToolBarButton _tbbMoveUp;
		private ToolBarButton _tbbMoveDown;
		/// <summary>
		/// Its Tick handler only switches the timer off again.
		/// </summary>
		private Timer _tmrResize;
		private ToolBarButton _tbbS3;
		private ToolBarButton _tbbStyle;
		/// <summary>
		/// Drop-down menu of the style button. Item index 0, 1 and 2 correspond to `_currentStyle`
		/// 1, 2 and 3.
		/// </summary>
		private ContextMenu contextMenu1;
		private MenuItem _miOffice2003;
		private MenuItem _miOfficeXP;
		private MenuItem _miOffice2000;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// COM preview of the bar being edited. It is null until CreateDesigner succeeds and again
		/// after DestroyDesigner, and every preview call checks it first.
		/// </summary>
		private IADXCommandBar _commandbarDesigner;
		/// <summary>
		/// Panel height computed by DoBarResize and reapplied by RestoreSettings. It stays 0 if
		/// DoBarResize has not run.
		/// </summary>
		private int _topPanelHeight = 0;
		/// <summary>
		/// Event sink bound to the preview. It is created and connected together with the preview
		/// and disposed before the preview is destroyed.
		/// </summary>
		DesignerEvents_SinkHelper _designerEvents;
		/// <summary>
		/// Selected bar style, 1-based: 1 is the first item of the style menu.
		/// </summary>
		int _currentStyle = 1;
		/// <summary>
		/// Cleared while DoControlSelect selects a node, so that UpdateEnabled does not send
		/// SelectControl back to the preview.
		/// </summary>
		bool _alowSelection = true;

		/// <summary>
		/// ADXCommandBarEditorForm Constructor
		/// </summary>
		public ADXCommandBarEditorForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// ADXCommandBarEditorForm Constructor
		/// </summary>
		/// <param name="editor">The collection editor for the ADXCommandBarControls collection</param>
		public ADXCommandBarEditorForm(ADXCustomTreeViewCollectionEditor editor) : base(editor) {
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Only the designer container is disposed here. The preview COM object is released in
			// DestroyDesigner, not in this method.
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ADXCommandBarEditorForm));
			this._ilImages = new ImageList(this.components);
			this.contextMenu = new ContextMenu();
			this.buttonMenuItem = new MenuItem();
			this.comboMenuItem = new MenuItem();
			this.dropdownMenuItem = new MenuItem();
			this.textMenuItem = new MenuItem();
			this.popupMenuItem = new MenuItem();
			this.controlMenuItem = new MenuItem();
			this.advMenuItem = new MenuItem();
			this._miS1 = new MenuItem();
			this.deleteMenuItem = new MenuItem();
			this._miS2 = new MenuItem();
			this.upMenuItem = new MenuItem();
			this.downMenuItem = new MenuItem();
			this._tbCommandBarTab = new ToolBar();
			this._tbbButton = new ToolBarButton();
			this._tbbComboBox = new ToolBarButton();
			this._tbbDropDownList = new ToolBarButton();
			this._tbbEdit = new ToolBarButton();
			this._tbbPopup = new ToolBarButton();
			this._tbbControl = new ToolBarButton();
			this._tbbAdvancedControl = new ToolBarButton();
			this._tbbS2 = new ToolBarButton();
			this._tbbDelete = new ToolBarButton();
			this._tbbS1 = new ToolBarButton();
			this._tbbMoveUp = new ToolBarButton();
			this._tbbMoveDown = new ToolBarButton();
			this._tbbS3 = new ToolBarButton();
			this._tbbStyle = new ToolBarButton();
			this.contextMenu1 = new ContextMenu();
			this._miOffice2003 = new MenuItem();
			this._miOfficeXP = new MenuItem();
			this._miOffice2000 = new MenuItem();
			this._tmrResize = new Timer(this.components);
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
			this.topPanel.BackColor = System.Drawing.SystemColors.Control;
			this.topPanel.Controls.Add(this._tbCommandBarTab);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(665, 28);
			this._ilImages.ImageSize = new System.Drawing.Size(16, 16);
			this._ilImages.Images.AddStrip(System.Drawing.Image.FromStream(resources.GetStream("imageList1.ImageStrip")));
			this._ilImages.TransparentColor = System.Drawing.Color.Fuchsia;
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.buttonMenuItem,
																						this.comboMenuItem,
																						this.dropdownMenuItem,
																						this.textMenuItem,
																						this.popupMenuItem,
																						this.controlMenuItem,
																						this.advMenuItem,
																						this._miS1,
																						this.deleteMenuItem,
																						this._miS2,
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
			this.dropdownMenuItem.Enabled = false;
			this.dropdownMenuItem.Index = 2;
			this.dropdownMenuItem.OwnerDraw = true;
			this.dropdownMenuItem.Text = "DropDown";
			this.dropdownMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.dropdownMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.dropdownMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			this.textMenuItem.Enabled = false;
			this.textMenuItem.Index = 3;
			this.textMenuItem.OwnerDraw = true;
			this.textMenuItem.Text = "Edit";
			this.textMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.textMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.textMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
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
			this._miS1.Index = 7;
			this._miS1.Text = "-";
			this.deleteMenuItem.Enabled = false;
			this.deleteMenuItem.Index = 8;
			this.deleteMenuItem.OwnerDraw = true;
			this.deleteMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.deleteMenuItem.Text = "Delete";
			this.deleteMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.deleteMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.deleteMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			this._miS2.Index = 9;
			this._miS2.Text = "-";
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
			this._tbCommandBarTab.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this._tbCommandBarTab.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																								this._tbbButton,
																								this._tbbComboBox,
																								this._tbbDropDownList,
																								this._tbbEdit,
																								this._tbbPopup,
																								this._tbbControl,
																								this._tbbAdvancedControl,
																								this._tbbS2,
																								this._tbbDelete,
																								this._tbbS1,
																								this._tbbMoveUp,
																								this._tbbMoveDown,
																								this._tbbS3,
																								this._tbbStyle});
			this._tbCommandBarTab.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._tbCommandBarTab.DropDownArrows = true;
			this._tbCommandBarTab.ImageList = this._ilImages;
			this._tbCommandBarTab.Location = new System.Drawing.Point(0, 0);
			this._tbCommandBarTab.Name = "topToolBar";
			this._tbCommandBarTab.ShowToolTips = true;
			this._tbCommandBarTab.Size = new System.Drawing.Size(665, 28);
			this._tbCommandBarTab.TabIndex = 0;
			this._tbCommandBarTab.Wrappable = false;
			this._tbCommandBarTab.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.topToolBar_ButtonClick);
			this._tbbButton.ImageIndex = 0;
			this._tbbButton.ToolTipText = "ADXCommandBarButton";
			this._tbbComboBox.ImageIndex = 1;
			this._tbbComboBox.ToolTipText = "ADXCommandBarComboBox";
			this._tbbDropDownList.ImageIndex = 2;
			this._tbbDropDownList.ToolTipText = "ADXCommandBarDropDownList";
			this._tbbEdit.ImageIndex = 3;
			this._tbbEdit.ToolTipText = "ADXCommandBarEdit";
			this._tbbPopup.ImageIndex = 4;
			this._tbbPopup.ToolTipText = "ADXCommandBarPopup";
			this._tbbControl.ImageIndex = 5;
			this._tbbControl.ToolTipText = "ADXCommandBarControl";
			this._tbbAdvancedControl.ImageIndex = 6;
			this._tbbAdvancedControl.ToolTipText = "ADXCommandBarAdvancedControl";
			this._tbbS2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this._tbbDelete.ImageIndex = 7;
			this._tbbDelete.ToolTipText = "Delete";
			this._tbbS1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this._tbbS1.Visible = false;
			this._tbbMoveUp.ImageIndex = 8;
			this._tbbMoveUp.ToolTipText = "Move Up";
			this._tbbMoveUp.Visible = false;
			this._tbbMoveDown.ImageIndex = 9;
			this._tbbMoveDown.ToolTipText = "Move Down";
			this._tbbMoveDown.Visible = false;
			this._tbbS3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this._tbbStyle.DropDownMenu = this.contextMenu1;
			this._tbbStyle.ImageIndex = 11;
			this._tbbStyle.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this._tbbStyle.ToolTipText = "Style";
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this._miOffice2003,
																						  this._miOfficeXP,
																						  this._miOffice2000});
			this._miOffice2003.Index = 0;
			this._miOffice2003.Text = "Office 2003";
			this._miOffice2003.Click += new System.EventHandler(this.styleMenu_Click);
			this._miOfficeXP.Index = 1;
			this._miOfficeXP.Text = "Office XP";
			this._miOfficeXP.Click += new System.EventHandler(this.styleMenu_Click);
			this._miOffice2000.Index = 2;
			this._miOffice2000.Text = "Office 2000";
			this._miOffice2000.Click += new System.EventHandler(this.styleMenu_Click);
			this._tmrResize.Interval = 300;
			this._tmrResize.Tick += new System.EventHandler(this.timerSize_Tick);
			// 
			// ADXCommandBarEditorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Icon = new System.Drawing.Icon(resources.GetStream("$this.Icon"));
			this.Name = "ADXCommandBarEditorForm";
			this.Load += new System.EventHandler(this.ADXTreeViewEditorForm_Load);
			this.topPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Restores the size, position, and state of this form from the user scope of the user local application data store
		/// </summary>
		protected override void RestoreSettings() {
			// Reapplies the stored panel height and moves the table layout so that it starts just
			// below the panel, changing its height by the same amount so its bottom edge stays
			// put. For example, with Top 100, panel height 56 and a shift of 4, offset = 100 - 60
			// = 40, so Top becomes 60 and Height grows by 40.
			this.topPanel.Height = this._topPanelHeight;
			int offset = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);
			this.overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
			this.overArchingTableLayoutPanel.Height += offset;
			base.RestoreSize();
		}

		/// <summary>
		/// Adjusts the bar's size
		/// </summary>
		internal override void DoBarResize(int width, int height) {
			// The panel must hold the preview bar's height plus one toolbar button row plus 6
			// pixels. For example, a 30 px bar with 22 px buttons gives 58. The table layout is
			// then shifted exactly as in RestoreSettings.
			this._topPanelHeight = height + this._tbCommandBarTab.Buttons[0].Rectangle.Height + 6;
			this.topPanel.Height = this._topPanelHeight;
			int offset = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);
			this.overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
			this.overArchingTableLayoutPanel.Height += offset;
		}

		/// <summary>
		/// Finds the node by the control's ID
		/// </summary>
		protected TreeNode FindNode(string controlID, TreeNodeCollection collection) {
			// Looks for the tree node whose item's tag equals controlID. The root bar is matched
			// on CommandBarTag and controls on ControlTag, compared with
			// Globals.CompareADXStrings. All nodes of one level are checked before any child level
			// is searched recursively in node order, so a match nearer the top wins. Returns null
			// when nothing matches.
			TreeNode result = null;
			for (int i = 0; i < collection.Count; i++) {
				if (collection[i] != null) {
					string strID = string.Empty;
					object component = ((ListItem) collection[i].Tag).Value;
					if (component is ADXCommandBar) {
						strID = (component as ADXCommandBar).CommandBarTag;
					}
					else {
						strID = (component as ADXCommandBarControl).ControlTag;
					}
					if (Globals.CompareADXStrings(controlID, strID)) {
						result = collection[i];
						break;
					}
				}
			}
			if (result == null) {
				for (int i = 0; i < collection.Count; i++) {
					if (collection[i] != null && collection[i].Nodes != null && collection[i].Nodes.Count > 0) {
						result = FindNode(controlID, collection[i].Nodes);
						if (result != null) {
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Selects the 'listBox' item by the control's ID(controlID)
		/// </summary>
		internal override void DoControlSelect(string controlID) {
			// Selects the node that matches a control ID coming from the preview. Selection echo
			// is suppressed for the duration, and the finally block restores the flag even if the
			// lookup throws.
			this._alowSelection = false;
			try {
				TreeNode node = this.FindNode(controlID, this.listBox.Nodes);
				if (node != null) {
					this.listBox.SelectedNode = node;
					// Expands the parent so the selected node is visible inside a collapsed popup.
					if (node.Parent != null) {
						node.Parent.Expand();
					}
					this.UpdateEnabled();
				}
			}
			finally {
				this._alowSelection = true;
			}
		}

		/// <summary>
		/// Creates the designer to visually edits this control in the form
		/// </summary>
		internal override void CreateDesigner() {
			// Builds the preview only once; later calls do nothing while `_commandbarDesigner` is
			// set.
			if(this._commandbarDesigner == null) {
				try {
					// CreateObject throws for an unregistered ProgID; the catch below shows why and
					// the editor goes on without a preview.
					object type = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTODesign.AdxCommandBar");
					// On success, the preview is created inside the top panel through the panel's
					// window handle, its events are wired to this form, the panel is given a fixed
					// height of 56 and the table layout is shifted below it.
					if(type != null) {
						this._commandbarDesigner = type as IADXCommandBar;
						this._commandbarDesigner.CreateCommandBar(this.topPanel.Handle.ToInt32(), ADXDockingStyle.dsNone);
						this._designerEvents = new DesignerEvents_SinkHelper(this);
						this._designerEvents.ConnectTo(this._commandbarDesigner);
						this.topPanel.Height = 56;
						int offset = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);
						this.overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
						this.overArchingTableLayoutPanel.Height += offset;
						this.topPanel.Visible = true;
					}
				}
				catch(System.Exception e) {
					// On failure, the panel is hidden and any half-created COM object is released
					// and cleared, so the rest of the form sees no preview and skips all preview
					// calls.
					MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					this.topPanel.Visible = false;
					if(this._commandbarDesigner != null) {
						if (Marshal.IsComObject(this._commandbarDesigner)) Marshal.ReleaseComObject(this._commandbarDesigner);
						this._commandbarDesigner = null;
					}
				}
			}
		}

		/// <summary>
		/// Destroys the designer to visually edits this control in the form
		/// </summary>
		internal override void DestroyDesigner() {
			// The event sink is disposed first, then the bar is destroyed, then the runtime
			// wrapper is released and the field cleared, so a later CreateDesigner can build a
			// fresh preview.
			if (this._commandbarDesigner != null) {
				this._designerEvents.Dispose();
				this._commandbarDesigner.DestroyCommandBar();
				if (Marshal.IsComObject(this._commandbarDesigner)) Marshal.ReleaseComObject(this._commandbarDesigner);
				this._commandbarDesigner = null;
			}
		}

		/// <summary>
		/// Fixed identifier that the base editor receives for this form.
		/// </summary>
		internal override string DesignerID() {
			return "CommandBarControlsDesigner";
		}

		/// <summary>
		/// Depth-first walk of a popup's controls. Each control gets a tree node labelled with its
		/// Caption, or its site name when the caption is empty, and is recorded in `originalItems`.
		/// When the preview exists, the control is added under its owning popup's tag and its
		/// properties are pushed. A parent is always added before its children.
		/// </summary>
		private void ProcessSubNodes(TreeNode parent, ADXCommandBarPopupControlCollection controls) {
			TreeNode node;
			ListItem item;
			ADXCommandBarControl item2;
			for (int i = 0; i < controls.Count; i++) {
				item2 = controls[i];
				node = new TreeNode();
				item = new ListItem(item2);
				node.Tag = item;
				node.ImageIndex = this.SetImage(item2);
				node.SelectedImageIndex = node.ImageIndex;
				if (item2.Caption != String.Empty) {
					node.Text = item2.Caption;
				}
				else {
					node.Text = item2.Site.Name;
				}
				parent.Nodes.Add(node);
				this.originalItems.Add(item2);
				
				if(this._commandbarDesigner != null) {
					// The parent tag comes from the popup that owns the control's collection, not
					// from the tree node.
					this._commandbarDesigner.ToolBar.AddControl(this.GetControlType(item2), ((item2.Collection.Owner) as ADXCommandBarPopup).ControlTag, item2.ControlTag, item2.Caption);
					this.SynchronizeProps(item2);
				}
				
				if (item2 is ADXCommandBarPopup) {
					ProcessSubNodes(node, (item2 as ADXCommandBarPopup).Controls);
				}
			}
		}

		/// <summary>
		/// Fills form controls by selected value
		/// </summary>
		protected override void OnEditValueChanged() {
			// Rebuilds the tree and the preview from scratch from the edited bar and its Items.
			// Tracking of the original controls and the tree are reset first, so repeated calls do
			// not duplicate nodes.
			collectionUpdated = false;

			if(this.originalItems == null) {
				this.originalItems = new ArrayList();
			}
			this.originalItems.Clear();
			this.listBox.Nodes.Clear();

			if(this.EditValue != null) {
				TreeNode newNode;
				TreeNode rootNode;
				ADXCommandBar item = null;
				ADXCommandBarControl childItem = null;
				ListItem listItem;
				try {
					// Both the tree and the preview are put into batch update here and closed in
					// the finally block, even if building fails part way.
					this.listBox.BeginUpdate();
					if(this._commandbarDesigner != null) 
						this._commandbarDesigner.ToolBar.BeginUpdate(string.Empty);

					// The window title depends on the type of the editor's instance, with a
					// generic title as the fallback.
					if (this.Context.Instance is ADXOlExplorerCommandBar)  {
						this.Text = "ADXOlExplorerCommandBar Controls Collection";
					}
					else if (this.Context.Instance is ADXOlInspectorCommandBar) {
						this.Text = "ADXOlInspectorCommandBar Controls Collection";
					}
					else {
						this.Text = "ADXCommandBar Controls Collection";
					}

					this.propertyBrowser.Site = new PropertyGridSite(this.Context, this.propertyBrowser);

					// The root node wraps the command bar itself. It gets icon 10 and its
					// CommandBarName, or its site name when the name is empty. The bar is not
					// added to `originalItems`, only its controls are.
					rootNode = new TreeNode();
					item = this.Context.Instance as ADXCommandBar;
					listItem = new ListItem(item);
					rootNode.Tag = listItem;
					rootNode.ImageIndex = this.SetImage(item);
					rootNode.SelectedImageIndex = rootNode.ImageIndex;
					if (item.CommandBarName != String.Empty) {
						rootNode.Text = item.CommandBarName;
					}
					else {
						rootNode.Text = item.Site.Name;
					}
					this.listBox.Nodes.Add(rootNode);

					// The bar is added to the preview with an empty parent tag, and top-level
					// controls are then attached to it through its CommandBarTag.
					if(this._commandbarDesigner != null) 
						this._commandbarDesigner.ToolBar.AddControl(ADXControlType.adxCommandBar, string.Empty, item.CommandBarTag, string.Empty);

					// Items holds only the top-level controls. Nested popup contents are reached
					// through ProcessSubNodes.
					foreach(object obj in this.Items) {
						childItem = obj as ADXCommandBarControl;
						newNode = new TreeNode();
						listItem = new ListItem(childItem);
						newNode.Tag = listItem;
						newNode.ImageIndex = this.SetImage(childItem);
						newNode.SelectedImageIndex = newNode.ImageIndex;
						if (childItem.Caption != String.Empty) {
							newNode.Text = childItem.Caption;
						}
						else {
							newNode.Text = childItem.Site.Name;
						}
						rootNode.Nodes.Add(newNode);
						this.originalItems.Add(childItem);
						
						if(this._commandbarDesigner != null) {
							this._commandbarDesigner.ToolBar.AddControl(this.GetControlType(childItem), item.CommandBarTag, childItem.ControlTag, childItem.Caption);
							this.SynchronizeProps(childItem);
						}
						
						if (childItem is ADXCommandBarPopup) {
							ProcessSubNodes(newNode, (childItem as ADXCommandBarPopup).Controls);
						}
					}
				}
				finally {
					this.listBox.EndUpdate();
					
					if(this._commandbarDesigner != null) 
						this._commandbarDesigner.ToolBar.EndUpdate(string.Empty);
				}
				// After building, the root is selected and everything expanded, so the whole
				// hierarchy is visible and the commands match the root's rules.
				this.listBox.SelectedNode = rootNode;
				this.listBox.ExpandAll();
				this.UpdateEnabled();
			}

			// Runs even when EditValue is null and the tree was only cleared.
			AdjustListBoxItemHeight();
		}

		/// <summary>
		/// Maps a control to the type code used by the preview. The checks run in order and the
		/// first match wins. Any other non-null control, a plain ADXCommandBarControl included, is
		/// sent as an advanced control, and only null gives adxNone.
		/// </summary>
		private ADXControlType GetControlType(ADXCommandBarControl control) {
			if (control is ADXCommandBarButton)
				return ADXControlType.adxCommandBarButton;
			if (control is ADXCommandBarComboBox)
				return ADXControlType.adxCommandBarComboBox;
			if (control is ADXCommandBarEdit)
				return ADXControlType.adxCommandBarEdit;
			if (control is ADXCommandBarDropDownList)
				return ADXControlType.adxCommandBarDropDownList;
			if (control is ADXCommandBarPopup)
				return ADXControlType.adxCommandBarPopup;
			if (control is ADXCommandBarAdvancedControl)
				return ADXControlType.adxCommandBarAdvancedControl;
			if (control != null)
				return ADXControlType.adxCommandBarAdvancedControl;
			return ADXControlType.adxNone;
		}

		/// <summary>
		/// Forwards one changed designer property to the preview. The property name is matched case
		/// by case with Globals.CompareADXStrings and mapped to a preview property type, inside
		/// BeginUpdate/EndUpdate for that control's tag. Names not listed cause only the begin/end
		/// pair. Any exception is shown in a message box rather than passed to the caller.
		/// </summary>
		private void UpdateProps(ADXCommandBarControl control, string propName, object oldValue, object newValue) {
			try {
				if(this._commandbarDesigner != null) {
					try {
						this._commandbarDesigner.ToolBar.BeginUpdate(control.ControlTag);

						if (Globals.CompareADXStrings(propName, "BeginGroup")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropBeginGroup, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Caption")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropCaption, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Enabled")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropEnabled, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Height")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropHeight, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Width")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropWidth, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "TooltipText")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropTooltipText, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Visible")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropVisible, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Style")) {
							// Only buttons need their style translated into the internal enum.
							// Other control styles are sent as they are.
							if (control is ADXCommandBarButton) {
								this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropStyle, this.TranslateButtonStyle((ADXMsoButtonStyle) newValue));
							}
							else {
								this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropStyle, newValue);
							}
						}
						else if (Globals.CompareADXStrings(propName, "State")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropState, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Image") || Globals.CompareADXStrings(propName, "ImageTransparentColor")) {
							// Rebuilds the picture when the image index or transparent color
							// changes. The images come from the button's own ImageList, or, if it
							// has none, from an `Images` property on the designer's root
							// component. When the index is -1, out of range, or no list is found,
							// a null picture is sent.
							IPicture pic = null;
							try {
								if (control.AsButton.Image > -1) {
									ImageList images = null;
									if (control.AsButton.ImageList == null) {
										IDesignerHost idHost = (Context.GetService(typeof(IDesignerHost)) as IDesignerHost);
										if(idHost != null) {
											PropertyDescriptorCollection coll = TypeDescriptor.GetProperties(idHost.RootComponent);
											PropertyDescriptor prop = coll.Find("Images", false);
											if(prop != null) {
												images = (System.Windows.Forms.ImageList) prop.GetValue(idHost.RootComponent);
											}
										}
									}
									else {
										images = control.AsButton.ImageList;
									}

									if (images != null && images.Images.Count > 0 && control.AsButton.Image < images.Images.Count) {
										Bitmap bitmap = null;
										try {
											// Works on a copy, so MakeTransparent does not alter
											// the image held in the list. The copy is disposed in
											// the finally block once converted.
											bitmap = images.Images[control.AsButton.Image].Clone() as Bitmap;
											if (bitmap != null) {
												if (control.AsButton.ImageTransparentColor != Color.Transparent) {
													bitmap.MakeTransparent(control.AsButton.ImageTransparentColor);
												}
												pic = PictureConverter.ImageToIPicture(bitmap);
											}
										}
										finally {
											if (bitmap != null) {
												bitmap.Dispose();
											}
										}
									}
								}
								this._commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, ADXControlPropertyType.adxCTPropPicture, pic);
							}
							finally {
								// The IPicture is a COM object, so it is released after the
								// preview has taken it.
								if (pic != null)
									Marshal.ReleaseComObject(pic);
							}
						}
						else if (Globals.CompareADXStrings(propName, "ImageList")) {
							// A new ImageList uses only the button's own list. If the list has too
							// few images for the current index, the index is reset. For example,
							// Image = 5 with a 3-image list sets Image to -1 and sends a null
							// picture. A null new list also sends a null picture.
							IPicture pic = null;
							try  {
								if (newValue != null && control.AsButton.Image > -1) {
									ImageList images = control.AsButton.ImageList;
									if (images.Images.Count > 0 && control.AsButton.Image < images.Images.Count) {
										Bitmap bitmap = null;
										try {
											bitmap = images.Images[control.AsButton.Image].Clone() as Bitmap;
											if (bitmap != null) {
												if (control.AsButton.ImageTransparentColor != Color.Transparent) {
													bitmap.MakeTransparent(control.AsButton.ImageTransparentColor);
												}
												pic = PictureConverter.ImageToIPicture(bitmap);
											}
										}
										finally {
											if (bitmap != null) {
												bitmap.Dispose();
											}
										}
									}
									else {
										control.AsButton.Image = -1;
									}
								}
								this._commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, ADXControlPropertyType.adxCTPropPicture, pic);
							}
							finally {
								if (pic != null)
									Marshal.ReleaseComObject(pic);
							}
						}
						else if (Globals.CompareADXStrings(propName, "Text")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropText, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "SelectedItemIndex")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropListIndex, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "Items")) {
							if (control is ADXCommandBarComboBox) {// the Items property have changed for ComboBox control
								// List contents are sent as the string form of the Items
								// collection.
								this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropStringList, control.AsComboBox.Items.ToString());
							}
							else if (control is ADXCommandBarDropDownList) {// the Items property have changed for DropDownList control
								this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropStringList, control.AsDropDownList.Items.ToString());
							}
						}
						else if (Globals.CompareADXStrings(propName, "ListIndex")) {
							// ListIndex is unboxed to int before sending, unlike the other values,
							// which pass as they are.
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropListIndex, (int) newValue);
						}
						else if (Globals.CompareADXStrings(propName, "DropDownLines")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropDropDownLines, newValue);
						}
						else if (Globals.CompareADXStrings(propName, "DropDownWidth")) {
							this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropDropDownWidth, newValue);
						}
					}
					finally {
						this._commandbarDesigner.ToolBar.EndUpdate(control.ControlTag);
					}
				}
			}
			catch (System.Exception e) {
				MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Converts the Office button style to the internal enum by name, since the two enums are
		/// declared in a different order. Any unlisted value falls back to automatic.
		/// </summary>
		private InternalButtonStyle TranslateButtonStyle(ADXMsoButtonStyle style) {
			switch (style) {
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
				default:
					return InternalButtonStyle.baButtonAutomatic;
			}
		}

		/// <summary>
		/// Pushes all relevant properties of one control to the preview, used right after it is
		/// added. Common properties are sent first; buttons then add state, style and picture;
		/// combo boxes, drop-down lists and edits add their list and text values. Exceptions are
		/// reported in a message box.
		/// </summary>
		private void SynchronizeProps(ADXCommandBarControl control) {
			try {
				if (this._commandbarDesigner != null) {
					this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropBeginGroup, control.BeginGroup);
					this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropCaption, control.Caption);
					this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropEnabled, control.Enabled);
					// Height is not pushed for combo boxes.
					if (!(control is ADXCommandBarComboBox)) {
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropHeight, control.Height);
					}
					this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropTooltipText, control.TooltipText);
					this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropVisible, control.Visible);
					this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropWidth, control.Width);
					if (control is ADXCommandBarButton) {
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropState, control.AsButton.State);
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropStyle, this.TranslateButtonStyle(control.AsButton.Style));
						// Same image-list lookup and transparency handling as the Image branch of
						// UpdateProps.
						IPicture pic = null;
						try {
							if (control.AsButton.Image > -1) {
								ImageList images = null;
								if (control.AsButton.ImageList == null) {
									IDesignerHost idHost = (Context.GetService(typeof(IDesignerHost)) as IDesignerHost);
									if(idHost != null) {
										PropertyDescriptorCollection coll = TypeDescriptor.GetProperties(idHost.RootComponent);
										PropertyDescriptor prop = coll.Find("Images", false);
										if(prop != null) {
											images = (System.Windows.Forms.ImageList) prop.GetValue(idHost.RootComponent);
										}
									}
								}
								else {
									images = control.AsButton.ImageList;
								}

								if (images != null && images.Images.Count > 0 && control.AsButton.Image < images.Images.Count) {
									Bitmap bitmap = null;
									try {
										bitmap = images.Images[control.AsButton.Image].Clone() as Bitmap;
										if (bitmap != null) {
											if (control.AsButton.ImageTransparentColor != Color.Transparent) {
												bitmap.MakeTransparent(control.AsButton.ImageTransparentColor);
											}
											pic = PictureConverter.ImageToIPicture(bitmap);
										}
									}
									finally {
										if (bitmap != null) {
											bitmap.Dispose();
										}
									}
								}
							}
							this._commandbarDesigner.ToolBar.UpdatePicture(control.ControlTag, ADXControlPropertyType.adxCTPropPicture, pic);
						}
						finally {
							if (pic != null)
								Marshal.ReleaseComObject(pic);
						}
					}
					// Combo boxes, drop-down lists and edits are cast to
					// ADXCustomCommandBarComboBox to read Style.
					if(control is ADXCommandBarComboBox)	{
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropStringList, control.AsComboBox.Items.ToString());
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropText, control.AsComboBox.Text);
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropListIndex, control.AsComboBox.ListIndex);
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropDropDownLines, control.AsComboBox.DropDownLines);
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropDropDownWidth, control.AsComboBox.DropDownWidth);
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropStyle, ((ADXCustomCommandBarComboBox) control.AsComboBox).Style);
					}
					else if(control is ADXCommandBarDropDownList) {
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropStringList, control.AsDropDownList.Items.ToString());
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropText, control.AsDropDownList.Text);
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropListIndex, control.AsDropDownList.ListIndex);
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropDropDownLines, control.AsDropDownList.DropDownLines);
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropDropDownWidth, control.AsDropDownList.DropDownWidth);
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropStyle, ((ADXCustomCommandBarComboBox) control.AsDropDownList).Style);
					}
					else if(control is ADXCommandBarEdit) {
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropStyle, ((ADXCustomCommandBarComboBox) control.AsEdit).Style);
						this._commandbarDesigner.ToolBar.UpdateProp(control.ControlTag, ADXControlPropertyType.adxCTPropText, control.AsEdit.Text);
					}
				}
			}
			catch (System.Exception e) {
				MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Returns the icon index for a tree node. The checks run in order and the first match
		/// wins, so a control matching none of the specific types gets 5, the root bar gets 10, and
		/// anything else gets -1.
		/// </summary>
		private int SetImage(object component) {
			if (component is ADXCommandBar)
				return 10;
			if (component is ADXCommandBarButton)
				return 0;
			if (component is ADXCommandBarComboBox)
				return 1;
			if (component is ADXCommandBarDropDownList)
				return 2;
			if (component is ADXCommandBarEdit)
				return 3;
			if (component is ADXCommandBarPopup)
				return 4;
			if (component is ADXCommandBarAdvancedControl)
				return 6;
			if (component is ADXCommandBarControl)
				return 5;
			return -1;
		}
		
		/// <summary>
		/// Returns True if removing is allowed, otherwise - False
		/// </summary>
		protected override bool IsRemoveItemAllowed() {
			// Removal is allowed exactly when UpdateEnabled has enabled the delete button for the
			// current selection.
			return this._tbbDelete.Enabled;
		}

		/// <summary>
		/// Enables/disables controls on the form 
		/// </summary>
		protected override void UpdateEnabled() {
			// Recomputes the commands from scratch: everything is disabled, then re-enabled by the
			// type of the selected item and by CollectionEditable. The style button stays enabled
			// regardless. When no node is selected or the collection is not editable, only the
			// style button remains enabled.
			bool bEnabled = ((this.listBox.SelectedNode != null) && this.CollectionEditable);
			this.propertyBrowser.Enabled = bEnabled ;

			for (int i = 0; i < this._tbCommandBarTab.Buttons.Count; i++) {
				this._tbCommandBarTab.Buttons[i].Enabled = false;
			}

			this._tbbStyle.Enabled = true;

			for (int i = 0; i < this.contextMenu.MenuItems.Count; i++) {
				this.contextMenu.MenuItems[i].Enabled = false;
			}

			this.upButton.Enabled = false;
			this.downButton.Enabled = false;

			if (bEnabled) {
				// Up and down depend on tree siblings. For example, the first child of a popup can
				// move down but not up.
				if (this.listBox.SelectedNode.PrevNode != null) {
					this.upButton.Enabled = true;
					this.upMenuItem.Enabled = true;
				}
				if (this.listBox.SelectedNode.NextNode != null) {
					this.downButton.Enabled = true;
					this.downMenuItem.Enabled = true;
				}

				object item = ((ListItem) this.listBox.SelectedNode.Tag).Value;
				// The root bar can receive new controls, including advanced controls, but cannot
				// be deleted.
				if (item is ADXCommandBar) {
					this._tbbButton.Enabled = this.CollectionEditable;
					this._tbbComboBox.Enabled = this.CollectionEditable;
					this._tbbDropDownList.Enabled = this.CollectionEditable;
					this._tbbEdit.Enabled = this.CollectionEditable;
					this._tbbPopup.Enabled = this.CollectionEditable;
					this._tbbControl.Enabled = this.CollectionEditable;
					this._tbbAdvancedControl.Enabled = this.CollectionEditable;
					this.buttonMenuItem.Enabled = this.CollectionEditable;
					this.comboMenuItem.Enabled = this.CollectionEditable;
					this.dropdownMenuItem.Enabled = this.CollectionEditable;
					this.textMenuItem.Enabled = this.CollectionEditable;
					this.popupMenuItem.Enabled = this.CollectionEditable;
					this.controlMenuItem.Enabled = this.CollectionEditable;
					this.advMenuItem.Enabled = this.CollectionEditable;
					// The preview selection follows the tree unless the change came from the
					// preview itself.
					if(this._alowSelection && this._commandbarDesigner != null) 
						this._commandbarDesigner.ToolBar.SelectControl((item as ADXCommandBar).CommandBarTag);
				}
				else if (item is ADXCommandBarPopup) {
					this._tbbButton.Enabled = this.CollectionEditable;
					this._tbbComboBox.Enabled = this.CollectionEditable;
					this._tbbDropDownList.Enabled = this.CollectionEditable;
					this._tbbEdit.Enabled = this.CollectionEditable;
					this._tbbPopup.Enabled = this.CollectionEditable;
					this._tbbControl.Enabled = this.CollectionEditable;
					this._tbbDelete.Enabled = this.CollectionEditable;
					this.buttonMenuItem.Enabled = this.CollectionEditable;
					this.comboMenuItem.Enabled = this.CollectionEditable;
					this.dropdownMenuItem.Enabled = this.CollectionEditable;
					this.textMenuItem.Enabled = this.CollectionEditable;
					this.popupMenuItem.Enabled = this.CollectionEditable;
					this.controlMenuItem.Enabled = this.CollectionEditable;
					if(this._alowSelection && this._commandbarDesigner != null) 
						this._commandbarDesigner.ToolBar.SelectControl((item as ADXCommandBarPopup).ControlTag);
				}
				else {
					this._tbbDelete.Enabled = this.CollectionEditable;
					this.deleteMenuItem.Enabled = this.CollectionEditable;
					if(this._alowSelection && this._commandbarDesigner != null) 
						this._commandbarDesigner.ToolBar.SelectControl((item as ADXCommandBarControl).ControlTag);
				}
			}
			base.UpdateEnabled();
		}

		/// <summary>
		/// Binds the image list and context menu to the tree and tags the toolbar buttons. Types
		/// mark the add buttons and strings mark the commands, which is what both click handlers
		/// dispatch on. The current style is applied last.
		/// </summary>
		private void ADXTreeViewEditorForm_Load(object sender, System.EventArgs e) {
			this.listBox.ImageList = this._ilImages;
			this.listBox.ContextMenu = this.contextMenu;
			this._tbbButton.Tag = typeof(ADXCommandBarButton);
			this._tbbComboBox.Tag =  typeof(ADXCommandBarComboBox);
			this._tbbDropDownList.Tag = typeof(ADXCommandBarDropDownList);
			this._tbbEdit.Tag = typeof(ADXCommandBarEdit);
			this._tbbPopup.Tag = typeof(ADXCommandBarPopup);
			this._tbbControl.Tag = typeof(ADXCommandBarControl);
			this._tbbAdvancedControl.Tag = typeof(ADXCommandBarAdvancedControl);
			this._tbbDelete.Tag = "remove";
			this._tbbMoveUp.Tag = "up";
			this._tbbMoveDown.Tag = "down";
			this._tbbStyle.Tag = "style";
			// With `_currentStyle` at its initial 1, this applies the first style menu item.
			this.styleMenu_Click(this.contextMenu1.MenuItems[this._currentStyle - 1], EventArgs.Empty);
		}

		/// <summary>
		/// Uses the menu item's Index to pick the toolbar button at the same position and
		/// dispatches on that button's Tag. For example, "Move Up" has index 10, which is
		/// `_tbbMoveUp` tagged "up", so it calls UpButtonClick. An add item reaches a button tagged
		/// with a Type and creates that control.
		/// </summary>
		private void menuItem_Click(object sender, System.EventArgs e) {
			MenuItem menuItem = (MenuItem) sender;

			ToolBarButton tbButton = this._tbCommandBarTab.Buttons[menuItem.Index];

			if (tbButton.Tag is string) {
				if (Globals.CompareADXStrings((string) tbButton.Tag, "remove")) {
					this.RemoveButtonClick(tbButton, EventArgs.Empty);
				}
				else {
					if (Globals.CompareADXStrings((string) tbButton.Tag, "up")) {
						this.UpButtonClick(this.upButton, EventArgs.Empty);
					}
					else {
						if (Globals.CompareADXStrings((string) tbButton.Tag, "down")) {
							this.DownButtonClick(this.downButton, EventArgs.Empty);
						}
					}
				}
			}
			else {
				if (tbButton.Tag is Type) {
					CreateAndAddInstance(tbButton.Tag as Type);
				}
			}
		}

		/// <summary>
		/// Owner-draws a context menu item. The icon is taken from the toolbar button at the same
		/// index; for example, Delete (index 8) shows `_tbbDelete`'s image 7. Items past the
		/// toolbar's button count draw with no icon.
		/// </summary>
		private void menuItem_DrawItem(object sender, DrawItemEventArgs e) {
			MenuItem mnuItem = (MenuItem)sender;
			MenuHelper hp = new MenuHelper(mnuItem, e.Graphics, this._ilImages);
			bool selected = (e.State & DrawItemState.Selected) > 0;
			hp.DrawBackground(e.Bounds, selected);
			if (hp.IsSeperator()) {
				hp.DrawSeperator(e.Bounds);
			}
			else {
				int imgeIndex = -1;
				if (mnuItem.Index < this._tbCommandBarTab.Buttons.Count) {
					ToolBarButton toolBtn = this._tbCommandBarTab.Buttons[mnuItem.Index];
					imgeIndex = toolBtn.ImageIndex;
				}
				hp.DrawMenu(e.Bounds, selected, imgeIndex);
			}
		}

		/// <summary>
		/// Size comes from the same MenuHelper used for drawing, so measuring and drawing agree.
		/// </summary>
		private void menuItem_MeasureItem(object sender, MeasureItemEventArgs e) {
			MenuItem mnuItem = (MenuItem)sender;
			MenuHelper hp = new MenuHelper(mnuItem, e.Graphics, this._ilImages);
			e.ItemHeight = hp.CalcHeight();
			e.ItemWidth = hp.CalcWidth();
		}

		/// <summary> 
		/// Contains logic to remove items in the collection 
		/// </summary>
		/// <param name="sender">The object which sends the event as an Object.</param>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void RemoveButtonClick(object sender, EventArgs e) {
			// Deletes the selected control after a Yes/No confirmation. The previous sibling, the
			// parent and the next visible node are remembered first, and afterwards the first of
			// these that exists is selected.
			TreeNode parentNode = null;
			TreeNode newNode = null;
			TreeNode prevNode = null;
			if (this.listBox.SelectedNode != null) {
				ListItem listItem;
				object parentItem = null;
				listItem = (ListItem) this.listBox.SelectedNode.Tag;
				if (MessageBox.Show("Would you like to delete the '" + this.GetDisplayShortText(listItem) + "' control?", "Office Toolkit .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return;
				// The editor is marked dirty only after the user has confirmed; answering No
				// returns with nothing changed.
				this.dirty = true;
				parentNode = this.listBox.SelectedNode.Parent;
				if(parentNode != null) {
					parentItem = ((ListItem) parentNode.Tag).Value;
				}
				prevNode = this.listBox.SelectedNode.PrevNode;
				newNode = this.listBox.SelectedNode.NextVisibleNode;
				
				try {
					this.listBox.BeginUpdate();

					// Controls created in this session are destroyed, untracked and dropped from Items. Existing
					// ones must pass CanRemoveInstance, and a failure is reported through
					// DisplayError.
					if (this.createdItems != null && this.createdItems.Contains(listItem.Value)) {
						this.DestroyInstance(listItem.Value);
						this.createdItems.Remove(listItem.Value);
						this.listBox.SelectedNode.Remove();
						this.listBox.SelectedNode = null;

						// Items is rebuilt only from the root's direct children, so it lists
						// top-level controls only.
						object[] newItems = new object[this.listBox.Nodes[0].Nodes.Count];
						for(int j = 0; j < newItems.Length; j++) {
							newItems[j] = ((ListItem) this.listBox.Nodes[0].Nodes[j].Tag).Value;
						}
						this.Items = newItems;
					}
					else {
						try {
							if (!this.CanRemoveInstance(listItem.Value)) {
								throw new Exception("The collection editor can't remove the '" + this.GetDisplayText(listItem) + "' item.");
							}
							this.DestroyInstance(listItem.Value);
							// When the deleted control sat in a popup, the popup's Controls
							// property is reassigned with a copy through its property descriptor,
							// which lets the designer see the change. The old collection is then
							// cleared and disposed.
							if (parentItem is ADXCommandBarPopup) {
								ADXCommandBarPopupControlCollection col = (parentItem as ADXCommandBarPopup).Controls;
								System.ComponentModel.TypeDescriptor.GetProperties(parentItem)["Controls"].SetValue(parentItem, col.Copy());
								col.Clear();
								col.Dispose();
							}
							this.listBox.SelectedNode.Remove();
							this.listBox.SelectedNode = null;

							object[] newItems = new object[this.listBox.Nodes[0].Nodes.Count];
							for(int j = 0; j < newItems.Length; j++) {
								newItems[j] = ((ListItem) this.listBox.Nodes[0].Nodes[j].Tag).Value;
							}
							this.Items = newItems;
						}
						catch (Exception ex) {
							DisplayError(ex);
						}
					}
					// The control is removed from the preview by its ControlTag inside its own
					// batch update.
					if(this._commandbarDesigner != null) {
						this._commandbarDesigner.ToolBar.BeginUpdate(string.Empty);
						ADXCommandBarControl ctr = listItem.Value as ADXCommandBarControl;
						this._commandbarDesigner.ToolBar.DeleteControl(ctr.ControlTag);
						this._commandbarDesigner.ToolBar.EndUpdate(string.Empty);
					}
				}
				finally {
					this.listBox.EndUpdate();
				}
			}
			if (prevNode != null) {
				this.listBox.SelectedNode = prevNode;
			}
			else if (parentNode != null) {
				this.listBox.SelectedNode = parentNode;
			}
			else if (newNode != null) {
				this.listBox.SelectedNode = newNode;
			}
			base.RemoveButtonClick(sender, e);
		}

		/// <summary> 
		/// Contains logic to up items in the collection 
		/// </summary>
		/// <param name="sender">The object which sends the event as an Object.</param>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void UpButtonClick(object sender, EventArgs e) {
			// Moves the selected node one place up among its siblings in both the tree and the
			// parent's collection. The selected node is cloned, removed and re-inserted at the
			// previous node's position, and the item is re-inserted at the previous item's index.
			// For example, with [A, B, C] and C selected, i is 1; removing C leaves [A, B], and
			// inserting at 1 gives [A, C, B].
			TreeNode parentNode = this.listBox.SelectedNode.Parent;
			ListItem parentItem = (ListItem)parentNode.Tag;
			IList items1 = null;
			if(parentItem.Value is ADXCommandBar) {
				items1 = (parentItem.Value as ADXCommandBar).Controls;
			}
			else if (parentItem.Value is ADXCommandBarPopup) {
				items1 = (parentItem.Value as ADXCommandBarPopup).Controls;
			}
			if (items1 != null && this.listBox.SelectedNode.PrevNode != null) {
				TreeNode prevNode = this.listBox.SelectedNode.PrevNode;
				ListItem prevItem = (ListItem)prevNode.Tag;
				int i = items1.IndexOf(prevItem.Value);
				if (i > -1) {
					object itemToMove = null;
					this.dirty = true;
					bool expanded = this.listBox.SelectedNode.IsExpanded;
					TreeNode tNode = this.listBox.SelectedNode.Clone() as TreeNode;
					ListItem lItem = (ListItem) tNode.Tag;
					itemToMove = lItem.Value;

					this.listBox.SelectedNode.Remove();
					this.listBox.SelectedNode = null;
					
					// Remove is invoked by name on the runtime type of the collection.
					items1.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, items1, new Object[]{itemToMove});
					parentNode.Nodes.Insert(prevNode.Index, tNode);
					items1.Insert(i, itemToMove);
					
					// The preview is told the control's new index under the owner of the
					// collection it now sits in.
					if(this._commandbarDesigner != null) {
						ADXCommandBarControl ctr = itemToMove as ADXCommandBarControl;
						if (ctr.Collection.Owner is ADXCommandBar) {
							ADXCommandBar cmdBar = ctr.Collection.Owner as ADXCommandBar;
							this._commandbarDesigner.ToolBar.BeginUpdate(cmdBar.CommandBarTag);
							this._commandbarDesigner.ToolBar.SetParent(cmdBar.CommandBarTag, ctr.ControlTag, i);
							this._commandbarDesigner.ToolBar.EndUpdate(cmdBar.CommandBarTag);
						}
						else if (ctr.Collection.Owner is ADXCommandBarPopup) {
							ADXCommandBarPopup cpp = ctr.Collection.Owner as ADXCommandBarPopup;
							this._commandbarDesigner.ToolBar.BeginUpdate(cpp.ControlTag);
							this._commandbarDesigner.ToolBar.SetParent(cpp.ControlTag, ctr.ControlTag, i);
							this._commandbarDesigner.ToolBar.EndUpdate(cpp.ControlTag);
						}
					}
					
					// When the parent is not the edited bar itself, its Controls property is
					// reassigned with a copy through the property descriptor so the designer
					// records the change, and the old collection is cleared and disposed.
					if (!this.Context.Instance.Equals(parentItem.Value)) {
						if (parentItem.Value is ADXCommandBar) {
							System.ComponentModel.TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value, (items1 as ADXCommandBarControlCollection).Copy());
							items1.Clear();
							(items1 as ADXCommandBarControlCollection).Dispose();
						}
						else if (parentItem.Value is ADXCommandBarPopup) {
							System.ComponentModel.TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value, (items1 as ADXCommandBarPopupControlCollection).Copy());
							items1.Clear();
							(items1 as ADXCommandBarPopupControlCollection).Dispose();
						}
					}
					// The clone replaces the original node, so it is reselected and re-expanded if
					// the original was expanded.
					this.listBox.SelectedNode = tNode;
					if (expanded) {
						this.listBox.SelectedNode.ExpandAll();
					}
				}
			}
			base.UpButtonClick(sender, e);
		}

		/// <summary> 
		/// Contains logic to down items in the collection 
		/// </summary>
		/// <param name="sender">The object which sends the event as an Object.</param>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void DownButtonClick(object sender, EventArgs e) {
			// Moves the selected node down by moving its next sibling above it, using the same
			// steps as UpButtonClick. For example, with [A, B, C] and A selected, i is 0; B is
			// removed, leaving [A, C], and re-inserted at 0, giving [B, A, C]. The selection stays
			// on A, now at index 1.
			TreeNode parentNode = this.listBox.SelectedNode.Parent;
			ListItem parentItem = (ListItem)parentNode.Tag;
			IList items1 = null;
			if(parentItem.Value is ADXCommandBar) {
				items1 = (parentItem.Value as ADXCommandBar).Controls;
			}
			else if (parentItem.Value is ADXCommandBarPopup) {
				items1 = (parentItem.Value as ADXCommandBarPopup).Controls;
			}
			if (items1 != null && this.listBox.SelectedNode.NextNode != null) {
				TreeNode currNode = this.listBox.SelectedNode;
				ListItem currItem = (ListItem)currNode.Tag;
				int i = items1.IndexOf(currItem.Value);
				if (i > -1) {
					object itemToMove = null;
					this.dirty = true;
					// The expanded state is saved from the sibling being moved, since that node is
					// the one replaced by a clone.
					bool expanded = this.listBox.SelectedNode.NextNode.IsExpanded;
					TreeNode tNode = this.listBox.SelectedNode.NextNode.Clone() as TreeNode;
					ListItem lItem = (ListItem) tNode.Tag;
					itemToMove = lItem.Value;

					this.listBox.SelectedNode.NextNode.Remove();
					this.listBox.SelectedNode = null;

					items1.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, items1, new Object[]{itemToMove});
					parentNode.Nodes.Insert(currNode.Index, tNode);
					items1.Insert(i, itemToMove);
					
					if(this._commandbarDesigner != null) {
						ADXCommandBarControl ctr = itemToMove as ADXCommandBarControl;
						if (ctr.Collection.Owner is ADXCommandBar) {
							ADXCommandBar cmdBar = ctr.Collection.Owner as ADXCommandBar;
							this._commandbarDesigner.ToolBar.BeginUpdate(cmdBar.CommandBarTag);
							this._commandbarDesigner.ToolBar.SetParent(cmdBar.CommandBarTag, ctr.ControlTag, i);
							this._commandbarDesigner.ToolBar.EndUpdate(cmdBar.CommandBarTag);
						}
						else if (ctr.Collection.Owner is ADXCommandBarPopup) {
							ADXCommandBarPopup cpp = ctr.Collection.Owner as ADXCommandBarPopup;
							this._commandbarDesigner.ToolBar.BeginUpdate(cpp.ControlTag);
							this._commandbarDesigner.ToolBar.SetParent(cpp.ControlTag, ctr.ControlTag, i);
							this._commandbarDesigner.ToolBar.EndUpdate(cpp.ControlTag);
						}
					}
					if (!this.Context.Instance.Equals(parentItem.Value)) {
						if (parentItem.Value is ADXCommandBar) {
							System.ComponentModel.TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value, (items1 as ADXCommandBarControlCollection).Copy());
							items1.Clear();
							(items1 as ADXCommandBarControlCollection).Dispose();
						}
						else if (parentItem.Value is ADXCommandBarPopup) {
							System.ComponentModel.TypeDescriptor.GetProperties(parentItem.Value)["Controls"].SetValue(parentItem.Value, (items1 as ADXCommandBarPopupControlCollection).Copy());
							items1.Clear();
							(items1 as ADXCommandBarPopupControlCollection).Dispose();
						}
					}
					this.listBox.SelectedNode = currNode;
					if (expanded) {
						tNode.ExpandAll();
					}
				}
			}
			base.DownButtonClick(sender, e);
		}

		/// <summary> 
		/// Allows the form to respond to events generated by the collection editor. 
		/// </summary>
		/// <param name="e">A ComponentChangedEventArgs that contains information about the change.</param>
		protected override void ComponentChanged(System.ComponentModel.Design.ComponentChangedEventArgs e) {
			// Marks the editor dirty when a control present at load time changes, then reacts to
			// the member that changed. For the bar, a change to CommandBarName or Name relabels
			// the selected node only, and nothing is sent to the preview. For a control, a Caption
			// or Name change relabels the selected node, and every member change is forwarded to
			// UpdateProps.
			if (!this.dirty) {
				foreach (object item in this.originalItems) {
					if (item == e.Component) {
						this.dirty = true;
						break;
					}
				}
			}
			if (e.Member != null && e.Component is ADXCommandBar) {
				if (Globals.CompareADXStrings(e.Member.Name, "CommandBarName")
                    || Globals.CompareADXStrings(e.Member.Name, "Name")) {
					if (this.listBox.SelectedNode != null) {
						ADXCommandBar cBar = ((ListItem)this.listBox.SelectedNode.Tag).Value as ADXCommandBar;
						if (cBar.CommandBarName != String.Empty) {
							this.listBox.SelectedNode.Text = cBar.CommandBarName;
						}
						else {
							this.listBox.SelectedNode.Text = cBar.Site.Name;
						}
					}
				}
			}
			else if (e.Member != null && e.Component is ADXCommandBarControl) {
				if (Globals.CompareADXStrings(e.Member.Name, "Caption") || Globals.CompareADXStrings(e.Member.Name, "Name")) {
					if (this.listBox.SelectedNode != null) {
						ADXCommandBarControl ctr = ((ListItem)this.listBox.SelectedNode.Tag).Value as ADXCommandBarControl;
						if (ctr.Caption != String.Empty) {
							this.listBox.SelectedNode.Text = ctr.Caption;
						}
						else {
							this.listBox.SelectedNode.Text = ctr.Site.Name;
						}
					}
					this.UpdateProps(e.Component as ADXCommandBarControl, e.Member.Name, e.OldValue, e.NewValue);
				}
				else {
					this.UpdateProps(e.Component as ADXCommandBarControl, e.Member.Name, e.OldValue, e.NewValue);
				}
			}
		}

		/// <summary>
		/// Creates the tree node for a new control under `nodes`, labelled by Caption or site name,
		/// and mirrors it into the preview under `parentTag` with all its properties. Returns the
		/// new node.
		/// </summary>
		private TreeNode AddInstance(TreeNodeCollection nodes, ADXCommandBarControl control, string parentTag) {
			ListItem listItem = new ListItem(control);
			TreeNode newNode = new TreeNode();
			newNode.Tag = listItem;
			newNode.ImageIndex = this.SetImage(control);
			newNode.SelectedImageIndex = newNode.ImageIndex;
			string caption = control.Caption;
			if (caption != String.Empty) {
				newNode.Text = caption;
			}
			else {
				newNode.Text = control.Site.Name;
			}
			nodes.Add(newNode);
			if(this._commandbarDesigner != null) {
				this._commandbarDesigner.ToolBar.AddControl(this.GetControlType(control), parentTag, control.ControlTag, control.Caption);
				this.SynchronizeProps(control);
			}
			return newNode;
		}

		/// <summary>
		/// Creates a control of the given type inside the selected bar or popup. The selected node
		/// is the container; UpdateEnabled enables the add commands only for those two. Errors from
		/// creation or insertion go to DisplayError.
		/// </summary>
		private void CreateAndAddInstance(Type type) {
			IList items1 = null;
			object parentItem = null;
			object selectedItem = null;
			ADXCommandBarControl newInstance = null;
			TreeNode parentNode = null;
			TreeNode newNode = null;
			try {
				if (this.listBox.SelectedNode != null) {
					parentNode = this.listBox.SelectedNode.Parent;
					if (parentNode != null) {
						parentItem = ((ListItem)parentNode.Tag).Value;
					}
					selectedItem = ((ListItem)this.listBox.SelectedNode.Tag).Value;
				}
				// With no selection, nothing is created.
				if (selectedItem != null) {
					newInstance = (this.CreateInstance(type) as ADXCommandBarControl);
					if (newInstance != null) {
						this.dirty = true;
						if (this.createdItems == null) {
							this.createdItems = new ArrayList();
						}
						string strTag = string.Empty;
						if (selectedItem is ADXCommandBar) {
							items1 = (selectedItem as ADXCommandBar).Controls;
							strTag = (selectedItem as ADXCommandBar).CommandBarTag;
						}
						else if (selectedItem is ADXCommandBarPopup) {
							items1 = (selectedItem as ADXCommandBarPopup).Controls;
							strTag = (selectedItem as ADXCommandBarPopup).ControlTag;
						}

						if (items1 != null) {
							// Add is invoked by name on the runtime type of the collection.
							items1.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, items1, new Object[]{newInstance});
							// A selected item with a parent node is a popup. Its Controls property
							// is reassigned with a copy, found by reflection even when Copy is
							// non-public, so the designer records the change.
							if (parentItem != null) {
								System.ComponentModel.TypeDescriptor.GetProperties(selectedItem)["Controls"].SetValue(selectedItem, items1.GetType().InvokeMember("Copy", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance, null, items1, null));
								items1.Clear();
								items1.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, items1, null);
							}
							try {
								this.listBox.BeginUpdate();
								if(this._commandbarDesigner != null) 
									this._commandbarDesigner.ToolBar.BeginUpdate(strTag);
								newNode = this.AddInstance(this.listBox.SelectedNode.Nodes, newInstance, strTag);
								// Only controls added directly to the edited bar are recorded as
								// created. RemoveButtonClick destroys these without the
								// CanRemoveInstance check.
								if (this.Context.Instance.Equals(selectedItem)) {
									this.createdItems.Add(newInstance);
								}
							}
							finally {
								this.listBox.EndUpdate();
								if(this._commandbarDesigner != null) 
									this._commandbarDesigner.ToolBar.EndUpdate(strTag);
							}
						}
						newNode.Parent.Expand();
						// The container stays selected, now expanded, so several controls can be
						// added to it in a row.
						this.listBox.SelectedNode = newNode.Parent;
						this.listBox.Invalidate();

						// Items is rebuilt from the root's direct children, as in
						// RemoveButtonClick.
						object[] items = new object[this.listBox.Nodes[0].Nodes.Count];
						for(int j = 0; j < items.Length; j++) {
							items[j] = ((ListItem) this.listBox.Nodes[0].Nodes[j].Tag).Value;
						}
						this.Items = items;

						this.UpdateEnabled();
					}
				}
			}
			catch (Exception e) {
				DisplayError(e);
			}
		}

		/// <summary>
		/// Hands the shared icon strip to the base editor.
		/// </summary>
		protected override ImageList GetImages() {
			return this._ilImages;
		}

		/// <summary>
		/// Decides whether the dragged node may be dropped on dropNode. The root bar can never be
		/// dragged. An advanced control may drop on the root bar or on a control whose owner is not
		/// a popup, but never on a popup. Every other control may drop anywhere. When no rule
		/// allows the drop, e.Effect is left unchanged.
		/// </summary>
		protected override void DragOverCondition(TreeNode dropNode, DragEventArgs e) {
			ListItem dragListItem = (ListItem)this.dragNode.Tag;
			object dragItem = dragListItem.Value;
			if (!(dragItem is ADXCommandBar)) {
				object dropItem = ((ListItem)dropNode.Tag).Value;
				if (dragItem is ADXCommandBarAdvancedControl) {
					if (!(dropItem is ADXCommandBarPopup)) {
						if (dropItem is ADXCommandBar) {
							e.Effect = DragDropEffects.Move;
						}
						else {
							if (!((dropItem as ADXCommandBarControl).Collection.Owner is ADXCommandBarPopup)) {
								e.Effect = DragDropEffects.Move;
							}
						}
					}
				}
				else {
					e.Effect = DragDropEffects.Move;
				}
			}
		}

		/// <summary>
		/// Performs the drop. The dragged node and item are first taken out of their old parent, so
		/// indexes found afterwards ignore them. Dropping on the bar appends to its controls.
		/// Dropping a popup on a popup inserts it before that popup, in the same parent. Dropping
		/// any other control on a popup appends it inside. Dropping on any other control inserts
		/// before it. For example, [A, B, C] with A dropped on C: removing A leaves [B, C], C is at
		/// index 1, and the result is [B, A, C].
		/// </summary>
		protected override void DragDropCondition(TreeNode dropNode, DragEventArgs e) {
			this.dirty = true;
			ListItem dragListItem = (ListItem)this.dragNode.Tag;
			object dragItem = dragListItem.Value;
			TreeNode dragParentNode = this.dragNode.Parent;
			ListItem dragParentListItem = (ListItem)dragParentNode.Tag;
			object dragParentItem = dragParentListItem.Value;
			IList pItems = null;
			if (dragParentItem is ADXCommandBar) {
				pItems = (dragParentItem as ADXCommandBar).Controls;
			}
			else if (dragParentItem is ADXCommandBarPopup) {
				pItems = (dragParentItem as ADXCommandBarPopup).Controls;
			}
			dragParentNode.Nodes.Remove(this.dragNode);
			// Remove is invoked by name on the runtime type of the old parent's collection.
			pItems.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod, null, pItems, new Object[]{dragItem});
			ListItem dropNodeItem = (ListItem)dropNode.Tag;
			if (dropNodeItem.Value is ADXCommandBar) {
				ADXCommandBarControlCollection items = (dropNodeItem.Value as ADXCommandBar).Controls;
				dropNode.Nodes.Add(this.dragNode);
				items.Add(dragItem as ADXCommandBarControl);
				if(this._commandbarDesigner != null) {
					this._commandbarDesigner.ToolBar.BeginUpdate((dropNodeItem.Value as ADXCommandBar).CommandBarTag);
					this._commandbarDesigner.ToolBar.SetParent((dropNodeItem.Value as ADXCommandBar).CommandBarTag, (dragItem as ADXCommandBarControl).ControlTag, items.IndexOf(dragItem as ADXCommandBarControl));
					this._commandbarDesigner.ToolBar.EndUpdate((dropNodeItem.Value as ADXCommandBar).CommandBarTag);
				}
			}
			else if (dropNodeItem.Value is ADXCommandBarPopup) {
				// Popups are placed beside a target popup, never inside it.
				if (dragItem is ADXCommandBarPopup) {
					TreeNode parentNode = dropNode.Parent;
					ListItem parentListItem = (ListItem)parentNode.Tag;
					int index = -1;
					string tag = string.Empty;
					IList items = null;
					if (parentListItem.Value is ADXCommandBar) {
						tag = (parentListItem.Value as ADXCommandBar).CommandBarTag;
						items = (parentListItem.Value as ADXCommandBar).Controls;
						index = (items as ADXCommandBarControlCollection).IndexOf(dropNodeItem.Value as ADXCommandBarControl);
					}
					else if (parentListItem.Value is ADXCommandBarPopup) {
						tag = (parentListItem.Value as ADXCommandBarPopup).ControlTag;
						items = (parentListItem.Value as ADXCommandBarPopup).Controls;
						index = (items as ADXCommandBarPopupControlCollection).IndexOf(dropNodeItem.Value as ADXCommandBarControl);
					}
					if (index > -1) {
						parentNode.Nodes.Insert(dropNode.Index, this.dragNode);
						items.Insert(index, dragItem);
						if(this._commandbarDesigner != null) {
							this._commandbarDesigner.ToolBar.BeginUpdate(tag);
							this._commandbarDesigner.ToolBar.SetParent(tag, (dragItem as ADXCommandBarControl).ControlTag, index);
							this._commandbarDesigner.ToolBar.EndUpdate(tag);
						}
					}
					// Parents other than the edited bar get their Controls reassigned with a copy
					// through the property descriptor so the designer records the change.
					if (!parentListItem.Value.Equals(this.Context.Instance)) {
						System.ComponentModel.TypeDescriptor.GetProperties(parentListItem.Value)["Controls"].SetValue(parentListItem.Value, items.GetType().InvokeMember("Copy", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance, null, items, null));
						items.Clear();
						items.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, items, null);
					}
				}
				else {
					ADXCommandBarPopupControlCollection items = (dropNodeItem.Value as ADXCommandBarPopup).Controls;
					dropNode.Nodes.Add(this.dragNode);
					items.Add(dragItem as ADXCommandBarControl);
					if(this._commandbarDesigner != null) {
						this._commandbarDesigner.ToolBar.BeginUpdate((dropNodeItem.Value as ADXCommandBarPopup).ControlTag);
						this._commandbarDesigner.ToolBar.SetParent((dropNodeItem.Value as ADXCommandBarPopup).ControlTag, (dragItem as ADXCommandBarControl).ControlTag, items.IndexOf(dragItem as ADXCommandBarControl));
						this._commandbarDesigner.ToolBar.EndUpdate((dropNodeItem.Value as ADXCommandBarPopup).ControlTag);
					}
					// The popup's Controls property is always reassigned with a copy here, then
					// the old collection is cleared and disposed.
					System.ComponentModel.TypeDescriptor.GetProperties(dropNodeItem.Value)["Controls"].SetValue(dropNodeItem.Value, items.Copy());
					items.Clear();
					items.Dispose();
				}
			}
			else {
				TreeNode parentNode = dropNode.Parent;
				ListItem parentListItem = (ListItem)parentNode.Tag;
				int index = -1;
				string tag = string.Empty;
				IList items = null;
				if (parentListItem.Value is ADXCommandBar) {
					tag = (parentListItem.Value as ADXCommandBar).CommandBarTag;
					items = (parentListItem.Value as ADXCommandBar).Controls;
					index = (items as ADXCommandBarControlCollection).IndexOf(dropNodeItem.Value as ADXCommandBarControl);
				}
				else if (parentListItem.Value is ADXCommandBarPopup) {
					tag = (parentListItem.Value as ADXCommandBarPopup).ControlTag;
					items = (parentListItem.Value as ADXCommandBarPopup).Controls;
					index = (items as ADXCommandBarPopupControlCollection).IndexOf(dropNodeItem.Value as ADXCommandBarControl);
				}
				if (index > -1) {
					parentNode.Nodes.Insert(dropNode.Index, this.dragNode);
					items.Insert(index, dragItem);
					if(this._commandbarDesigner != null) {
						this._commandbarDesigner.ToolBar.BeginUpdate(tag);
						this._commandbarDesigner.ToolBar.SetParent(tag, (dragItem as ADXCommandBarControl).ControlTag, index);
						this._commandbarDesigner.ToolBar.EndUpdate(tag);
					}
					if (!parentListItem.Value.Equals(this.Context.Instance)) {
						System.ComponentModel.TypeDescriptor.GetProperties(parentListItem.Value)["Controls"].SetValue(parentListItem.Value, items.GetType().InvokeMember("Copy", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance, null, items, null));
						items.Clear();
						items.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, items, null);
					}
				}
			}
		}

		/// <summary>
		/// Buttons handler for the top toolbar
		/// </summary>
		private void topToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {
			// Dispatches on the button's Tag. A Type creates that control and "remove" deletes;
			// "style" moves to the next style, wrapping from 3 back to 1. For example, at style 3
			// the value becomes 4, wraps to 1, and applies the first style menu item. No other
			// string tag is acted on here.
			if (e.Button.Tag is string) {
				if (Globals.CompareADXStrings((string) e.Button.Tag, "remove")) {
					this.RemoveButtonClick(e.Button, EventArgs.Empty);
				}
				else {
					if (Globals.CompareADXStrings((string) e.Button.Tag, "style")) {
						this._currentStyle++;
						if (this._currentStyle > 3) {
							this._currentStyle = 1;
						}
						this.styleMenu_Click(this.contextMenu1.MenuItems[this._currentStyle - 1], EventArgs.Empty);
					}
				}
			}
			else {
				if (e.Button.Tag is Type) {
					CreateAndAddInstance(e.Button.Tag as Type);
				}
			}
		}

		/// <summary>
		/// Only stops the timer; nothing else happens on a tick.
		/// </summary>
		private void timerSize_Tick(object sender, EventArgs e) {
			this._tmrResize.Enabled = false;
		}

		/// <summary>
		/// Checks only the chosen style item and, when the preview exists, sends the fixed style
		/// value tied to that item's index with an empty tag. `_currentStyle` is stored 1-based so
		/// that the toolbar's cycling continues from the chosen item. The Load handler calls this
		/// too, so a style is applied at start-up.
		/// </summary>
		private void styleMenu_Click(object sender, EventArgs e) {
			for (int i = 0; i < this.contextMenu1.MenuItems.Count; i++) {
				this.contextMenu1.MenuItems[i].Checked = false;
			}
			MenuItem menuItem = sender as MenuItem;
			menuItem.Checked = true;
			if (this._commandbarDesigner != null) {
				switch (menuItem.Index) {
					case 0:
						this._commandbarDesigner.ToolBar.UpdateProp(string.Empty, ADXControlPropertyType.adxCTPropStyle, 4);
						break;
					case 1:
						this._commandbarDesigner.ToolBar.UpdateProp(string.Empty, ADXControlPropertyType.adxCTPropStyle, 2);
						break;
					case 2:
						this._commandbarDesigner.ToolBar.UpdateProp(string.Empty, ADXControlPropertyType.adxCTPropStyle, 1);
						break;
				}
			}
			this._currentStyle = menuItem.Index + 1;
		}
	}
}
