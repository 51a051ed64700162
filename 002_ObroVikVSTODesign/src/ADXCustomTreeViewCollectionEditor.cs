using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// A modal collection editor that shows the edited component and its controls as a tree,
	/// with a property grid for the selected node. The editor forms derive from its
	/// ADXCustomCollectionForm and fill the tree, the preview and the toolbars themselves.
	/// </summary>
	[ComVisible(false)]
	public class ADXCustomTreeViewCollectionEditor : UITypeEditor
	{
		private static ADXCustomTreeViewCollectionEditor activeInstance = null;
		private Type collectionType;
		/// <summary>
		/// The types of the items the collection holds, set by the derived editors.
		/// </summary>
		protected Type[] types = null;

		public ADXCustomTreeViewCollectionEditor(Type type)
		{
			collectionType = type;
		}

		/// <summary>
		/// The editor whose form is open, or null.
		/// </summary>
		public static ADXCustomTreeViewCollectionEditor ActiveInstance
		{
			get { return activeInstance; }
		}

		public Type CollectionType
		{
			get { return collectionType; }
		}

		protected virtual ADXCustomCollectionForm CreateCollectionForm()
		{
			return new ADXCustomCollectionForm(this);
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// Shows the form in one designer transaction. OK keeps the changes and reports the
		/// component changed; Cancel undoes what the form did.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context == null || provider == null || activeInstance != null)
				return value;
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (edSvc == null)
				return value;
			IDesignerHost host = (IDesignerHost)provider.GetService(typeof(IDesignerHost));
			DesignerTransaction transaction = null;
			ADXCustomCollectionForm form = null;
			bool commit = false;
			activeInstance = this;
			try
			{
				if (host != null)
					transaction = host.CreateTransaction("Editing " + (context.PropertyDescriptor != null ? context.PropertyDescriptor.Name : "collection"));
				form = CreateCollectionForm();
				form.SetContext(context, provider);
				form.EditValue = value;
				context.OnComponentChanging();
				if (edSvc.ShowDialog(form) == DialogResult.OK)
				{
					commit = true;
					if (form.IsDirty)
						context.OnComponentChanged();
				}
				else
					form.Revert();
			}
			finally
			{
				activeInstance = null;
				if (form != null)
					form.Dispose();
				if (transaction != null)
				{
					if (commit)
						transaction.Commit();
					else
						transaction.Cancel();
				}
			}
			return value;
		}

		/// <summary>
		/// The form of the editor. The tree (listBox) holds ListItem tags; the derived forms
		/// override the virtuals to fill it, to keep their preview in step and to move items.
		/// </summary>
		[ComVisible(false)]
		public class ADXCustomCollectionForm : Form
		{
			/// <summary>
			/// A tree node's tag: the item the node stands for.
			/// </summary>
			public class ListItem
			{
				private object value;

				public ListItem(object value)
				{
					this.value = value;
				}

				public object Value
				{
					get { return value; }
					set { this.value = value; }
				}

				public override string ToString()
				{
					IComponent component = value as IComponent;
					if (component != null && component.Site != null)
						return component.Site.Name;
					return value == null ? string.Empty : value.ToString();
				}
			}

			private ADXCustomTreeViewCollectionEditor editor = null;
			private ITypeDescriptorContext context = null;
			private IServiceProvider provider = null;
			private IComponentChangeService changeService = null;
			private object editValue = null;
			private object[] startItems = null;

			protected TreeView listBox;
			protected PropertyGrid propertyBrowser;
			protected Panel topPanel;
			protected Panel leftPanel;
			protected GroupBox groupBox1;
			protected TableLayoutPanel overArchingTableLayoutPanel;
			protected Button addButton;
			protected Button addDownButton;
			protected Button okButton;
			protected Button cancelButton;
			protected Button helpButton;
			protected Button removeButton;
			protected Button upButton;
			protected Button downButton;
			protected Label membersLabel;
			protected Label propertiesLabel;
			/// <summary>
			/// The space between the top panel and the table, between the left panel and the
			/// table, and the table's first width; the forms keep them when they move the table.
			/// </summary>
			protected int originalTableShift;
			protected int originalTableShift2;
			protected int originalTableWidth;
			/// <summary>
			/// Items made while the form is open, and every item it loaded.
			/// </summary>
			protected ArrayList createdItems = null;
			protected ArrayList originalItems = null;
			protected bool dirty = false;
			protected bool collectionUpdated = false;
			protected TreeNode dragNode = null;

			public ADXCustomCollectionForm()
			{
				InitializeLayout();
			}

			public ADXCustomCollectionForm(ADXCustomTreeViewCollectionEditor editor) : this()
			{
				this.editor = editor;
			}

			private void InitializeLayout()
			{
				listBox = new TreeView();
				propertyBrowser = new PropertyGrid();
				topPanel = new Panel();
				leftPanel = new Panel();
				groupBox1 = new GroupBox();
				overArchingTableLayoutPanel = new TableLayoutPanel();
				addButton = new Button();
				addDownButton = new Button();
				okButton = new Button();
				cancelButton = new Button();
				helpButton = new Button();
				removeButton = new Button();
				upButton = new Button();
				downButton = new Button();
				membersLabel = new Label();
				propertiesLabel = new Label();
				FlowLayoutPanel sideButtons = new FlowLayoutPanel();
				FlowLayoutPanel okCancel = new FlowLayoutPanel();
				SuspendLayout();

				ClientSize = new Size(665, 460);
				MinimumSize = new Size(480, 360);
				StartPosition = FormStartPosition.CenterParent;
				ShowInTaskbar = false;
				MinimizeBox = false;
				HelpButton = false;
				KeyPreview = true;
				Text = "Collection Editor";

				topPanel.Dock = DockStyle.Top;
				topPanel.Height = 28;
				leftPanel.Dock = DockStyle.Left;
				leftPanel.Width = 200;
				leftPanel.Visible = false;

				membersLabel.Text = "&Members:";
				membersLabel.AutoSize = true;
				propertiesLabel.Text = "&Properties:";
				propertiesLabel.AutoSize = true;

				listBox.Dock = DockStyle.Fill;
				listBox.HideSelection = false;
				listBox.AllowDrop = true;
				listBox.AfterSelect += new TreeViewEventHandler(listBox_AfterSelect);
				listBox.ItemDrag += new ItemDragEventHandler(listBox_ItemDrag);
				listBox.DragOver += new DragEventHandler(listBox_DragOver);
				listBox.DragDrop += new DragEventHandler(listBox_DragDrop);
				propertyBrowser.Dock = DockStyle.Fill;
				propertyBrowser.PropertyValueChanged += new PropertyValueChangedEventHandler(propertyBrowser_PropertyValueChanged);

				upButton.Text = "Up";
				downButton.Text = "Down";
				removeButton.Text = "&Remove";
				addButton.Text = "&Add";
				addDownButton.Text = "...";
				upButton.Size = downButton.Size = removeButton.Size = new Size(60, 24);
				addButton.Visible = false;
				addDownButton.Visible = false;
				upButton.Click += new EventHandler(upButton_Click);
				downButton.Click += new EventHandler(downButton_Click);
				removeButton.Click += new EventHandler(removeButton_Click);
				sideButtons.FlowDirection = FlowDirection.TopDown;
				sideButtons.AutoSize = true;
				sideButtons.Controls.AddRange(new Control[] { upButton, downButton, removeButton, addButton, addDownButton });

				okButton.Text = "OK";
				okButton.DialogResult = DialogResult.OK;
				cancelButton.Text = "Cancel";
				cancelButton.DialogResult = DialogResult.Cancel;
				helpButton.Text = "&Help";
				helpButton.Visible = false;
				okCancel.FlowDirection = FlowDirection.RightToLeft;
				okCancel.Dock = DockStyle.Fill;
				okCancel.AutoSize = true;
				okCancel.Controls.AddRange(new Control[] { helpButton, cancelButton, okButton });
				AcceptButton = okButton;
				CancelButton = cancelButton;

				groupBox1.Height = 2;
				groupBox1.Dock = DockStyle.Fill;

				TableLayoutPanel table = overArchingTableLayoutPanel;
				table.ColumnCount = 3;
				table.RowCount = 4;
				table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
				table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
				table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55F));
				table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				table.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
				table.RowStyles.Add(new RowStyle(SizeType.Absolute, 8F));
				table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				table.Controls.Add(membersLabel, 0, 0);
				table.Controls.Add(propertiesLabel, 2, 0);
				table.Controls.Add(listBox, 0, 1);
				table.Controls.Add(sideButtons, 1, 1);
				table.Controls.Add(propertyBrowser, 2, 1);
				table.Controls.Add(groupBox1, 0, 2);
				table.SetColumnSpan(groupBox1, 3);
				table.Controls.Add(okCancel, 0, 3);
				table.SetColumnSpan(okCancel, 3);

				originalTableShift = 4;
				originalTableShift2 = 4;
				table.Location = new Point(originalTableShift2, topPanel.Height + originalTableShift);
				table.Size = new Size(ClientSize.Width - 2 * originalTableShift2, ClientSize.Height - topPanel.Height - 2 * originalTableShift);
				table.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				originalTableWidth = table.Width;

				// The table is placed by hand; the docked panels go in last so that the top
				// panel spans the form and the left panel sits below it.
				Controls.Add(table);
				Controls.Add(leftPanel);
				Controls.Add(topPanel);
				ResumeLayout(false);
			}

			internal void SetContext(ITypeDescriptorContext context, IServiceProvider provider)
			{
				this.context = context;
				this.provider = provider;
			}

			/// <summary>
			/// The context of the edited property: its Instance is the tree's root.
			/// </summary>
			public ITypeDescriptorContext Context
			{
				get { return context; }
			}

			public ADXCustomTreeViewCollectionEditor Editor
			{
				get { return editor; }
			}

			/// <summary>
			/// The edited collection. Setting it makes the preview and fills the form.
			/// </summary>
			public object EditValue
			{
				get { return editValue; }
				set
				{
					editValue = value;
					startItems = Items;
					dirty = false;
					CreateDesigner();
					OnEditValueChanged();
				}
			}

			/// <summary>
			/// The collection's items, the root's direct children. Setting them rewrites the
			/// collection in the given order.
			/// </summary>
			public object[] Items
			{
				get
				{
					IList list = editValue as IList;
					if (list == null)
						return new object[0];
					object[] items = new object[list.Count];
					list.CopyTo(items, 0);
					return items;
				}
				set
				{
					IList list = editValue as IList;
					if (list == null)
						return;
					list.Clear();
					foreach (object item in value)
						list.Add(item);
					collectionUpdated = true;
				}
			}

			/// <summary>
			/// False when the edited component is inherited read-only.
			/// </summary>
			public bool CollectionEditable
			{
				get
				{
					if (context == null || context.Instance == null)
						return true;
					InheritanceAttribute inheritance = (InheritanceAttribute)TypeDescriptor.GetAttributes(context.Instance)[typeof(InheritanceAttribute)];
					return inheritance == null || inheritance.InheritanceLevel != InheritanceLevel.InheritedReadOnly;
				}
			}

			internal bool IsDirty
			{
				get { return dirty || collectionUpdated; }
			}

			private IDesignerHost Host
			{
				get { return provider == null ? null : (IDesignerHost)provider.GetService(typeof(IDesignerHost)); }
			}

			/// <summary>
			/// Makes a new item: a component of the designer (initialized by its designer as if
			/// dropped from the toolbox), or a plain object without a designer.
			/// </summary>
			protected object CreateInstance(Type itemType)
			{
				IDesignerHost host = Host;
				if (host != null && typeof(IComponent).IsAssignableFrom(itemType))
				{
					IComponent component = host.CreateComponent(itemType);
					IComponentInitializer initializer = host.GetDesigner(component) as IComponentInitializer;
					if (initializer != null)
						initializer.InitializeNewComponent(null);
					return component;
				}
				return Activator.CreateInstance(itemType);
			}

			protected void DestroyInstance(object instance)
			{
				IDesignerHost host = Host;
				IComponent component = instance as IComponent;
				if (host != null && component != null)
					host.DestroyComponent(component);
				else if (instance is IDisposable)
					((IDisposable)instance).Dispose();
			}

			/// <summary>
			/// Inherited components cannot be removed here.
			/// </summary>
			protected bool CanRemoveInstance(object value)
			{
				IComponent component = value as IComponent;
				if (component != null)
				{
					InheritanceAttribute inheritance = (InheritanceAttribute)TypeDescriptor.GetAttributes(component)[typeof(InheritanceAttribute)];
					if (inheritance != null && inheritance.InheritanceLevel != InheritanceLevel.NotInherited)
						return false;
				}
				return true;
			}

			/// <summary>
			/// The item's name and type, e.g. "adxCommandBarButton1 (ObroVik.VSTO.OBDELIXCommandBarButton)".
			/// </summary>
			protected string GetDisplayText(ListItem item)
			{
				if (item.Value == null)
					return string.Empty;
				return GetDisplayShortText(item) + " (" + item.Value.GetType().FullName + ")";
			}

			protected string GetDisplayShortText(ListItem item)
			{
				return item.ToString();
			}

			protected void DisplayError(Exception e)
			{
				IUIService uiService = provider == null ? null : (IUIService)provider.GetService(typeof(IUIService));
				if (uiService != null)
					uiService.ShowError(e);
				else
					MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}

			/// <summary>
			/// Makes the tree's rows tall enough for the text and the node images.
			/// </summary>
			protected void AdjustListBoxItemHeight()
			{
				ImageList images = GetImages();
				int height = Font.Height + 2;
				if (images != null && images.ImageSize.Height + 2 > height)
					height = images.ImageSize.Height + 2;
				listBox.ItemHeight = height;
			}

			internal virtual string DesignerID()
			{
				return GetType().Name;
			}

			internal virtual void CreateDesigner()
			{
			}

			internal virtual void DestroyDesigner()
			{
			}

			internal virtual void DoBarResize(int width, int height)
			{
			}

			internal virtual void DoControlSelect(string controlID)
			{
			}

			protected virtual ImageList GetImages()
			{
				return null;
			}

			protected virtual bool IsRemoveItemAllowed()
			{
				return true;
			}

			/// <summary>
			/// Receives the stored settings: width, height, left, top and what OnSaveSetting
			/// added. The form may rewrite them; false keeps the form as it is.
			/// </summary>
			protected virtual bool OnLoadSetting(string[] settings)
			{
				return true;
			}

			/// <summary>
			/// What the form stores after its size and position.
			/// </summary>
			protected virtual string OnSaveSetting()
			{
				return string.Empty;
			}

			protected virtual void ComponentChanged(ComponentChangedEventArgs e)
			{
			}

			protected virtual void OnEditValueChanged()
			{
			}

			protected virtual void UpButtonClick(object sender, EventArgs e)
			{
				UpdateEnabled();
			}

			protected virtual void DownButtonClick(object sender, EventArgs e)
			{
				UpdateEnabled();
			}

			protected virtual void RemoveButtonClick(object sender, EventArgs e)
			{
				UpdateEnabled();
			}

			/// <summary>
			/// Sets e.Effect to allow dropping the dragged node (dragNode) on dropNode.
			/// </summary>
			protected virtual void DragOverCondition(TreeNode dropNode, DragEventArgs e)
			{
			}

			/// <summary>
			/// Moves the dragged node (dragNode) and its item to dropNode.
			/// </summary>
			protected virtual void DragDropCondition(TreeNode dropNode, DragEventArgs e)
			{
			}

			protected virtual void RestoreSettings()
			{
				RestoreSize();
			}

			protected virtual void UpdateEnabled()
			{
				removeButton.Enabled = listBox.SelectedNode != null && CollectionEditable && IsRemoveItemAllowed();
				propertyBrowser.Enabled = listBox.SelectedNode != null;
			}

			private string SettingsFile
			{
				get
				{
					return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
						Path.Combine("ObroVik", "ObroVik 2009 for VSTO")), DesignerID() + ".settings");
				}
			}

			/// <summary>
			/// Applies the size and position stored for this kind of form, if any.
			/// </summary>
			protected void RestoreSize()
			{
				string[] settings;
				try
				{
					if (!File.Exists(SettingsFile))
						return;
					settings = File.ReadAllText(SettingsFile).Split(';');
				}
				catch (IOException)
				{
					return;
				}
				if (!OnLoadSetting(settings))
					return;
				if (settings.Length >= 2)
					Size = new Size(Convert.ToInt32(settings[0].Trim()), Convert.ToInt32(settings[1].Trim()));
				if (settings.Length >= 4)
				{
					StartPosition = FormStartPosition.Manual;
					Location = new Point(Convert.ToInt32(settings[2].Trim()), Convert.ToInt32(settings[3].Trim()));
				}
			}

			private void SaveSettings()
			{
				string settings = Width.ToString() + ";" + Height.ToString() + ";" + Left.ToString() + ";" + Top.ToString();
				string more = OnSaveSetting();
				if (more != null && more != string.Empty)
					settings += ";" + more;
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
					File.WriteAllText(SettingsFile, settings);
				}
				catch (IOException)
				{
				}
			}

			/// <summary>
			/// Cancel: the items made here are destroyed and the collection gets its first items.
			/// </summary>
			internal void Revert()
			{
				if (!dirty)
					return;
				if (createdItems != null)
				{
					foreach (object item in createdItems)
						DestroyInstance(item);
					createdItems.Clear();
				}
				if (startItems != null)
					Items = startItems;
			}

			protected override void OnLoad(EventArgs e)
			{
				RestoreSettings();
				if (context != null)
				{
					changeService = (IComponentChangeService)context.GetService(typeof(IComponentChangeService));
					if (changeService != null)
						changeService.ComponentChanged += new ComponentChangedEventHandler(changeService_ComponentChanged);
				}
				UpdateEnabled();
				base.OnLoad(e);
			}

			protected override void OnFormClosed(FormClosedEventArgs e)
			{
				if (changeService != null)
				{
					changeService.ComponentChanged -= new ComponentChangedEventHandler(changeService_ComponentChanged);
					changeService = null;
				}
				SaveSettings();
				DestroyDesigner();
				base.OnFormClosed(e);
			}

			private void changeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
			{
				if (e.Member != null)
					ComponentChanged(e);
			}

			private void propertyBrowser_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
			{
				dirty = true;
			}

			private void listBox_AfterSelect(object sender, TreeViewEventArgs e)
			{
				propertyBrowser.SelectedObject = e.Node == null ? null : ((ListItem)e.Node.Tag).Value;
				UpdateEnabled();
			}

			private void upButton_Click(object sender, EventArgs e)
			{
				UpButtonClick(sender, e);
			}

			private void downButton_Click(object sender, EventArgs e)
			{
				DownButtonClick(sender, e);
			}

			private void removeButton_Click(object sender, EventArgs e)
			{
				RemoveButtonClick(sender, e);
			}

			private void listBox_ItemDrag(object sender, ItemDragEventArgs e)
			{
				if (!CollectionEditable)
					return;
				dragNode = e.Item as TreeNode;
				if (dragNode != null)
					listBox.DoDragDrop(dragNode, DragDropEffects.Move);
				dragNode = null;
			}

			/// <summary>
			/// The node under the mouse, if it is neither the dragged node nor inside it.
			/// </summary>
			private TreeNode DropTarget(DragEventArgs e)
			{
				if (dragNode == null)
					return null;
				TreeNode node = listBox.GetNodeAt(listBox.PointToClient(new Point(e.X, e.Y)));
				for (TreeNode parent = node; parent != null; parent = parent.Parent)
					if (parent == dragNode)
						return null;
				return node;
			}

			private void listBox_DragOver(object sender, DragEventArgs e)
			{
				e.Effect = DragDropEffects.None;
				TreeNode dropNode = DropTarget(e);
				if (dropNode != null)
					DragOverCondition(dropNode, e);
			}

			private void listBox_DragDrop(object sender, DragEventArgs e)
			{
				TreeNode dropNode = DropTarget(e);
				if (dropNode == null || e.Effect != DragDropEffects.Move)
					return;
				try
				{
					listBox.BeginUpdate();
					DragDropCondition(dropNode, e);
				}
				catch (Exception ex)
				{
					DisplayError(ex);
				}
				finally
				{
					listBox.EndUpdate();
				}
				listBox.SelectedNode = dragNode;
				UpdateEnabled();
			}
		}
	}
}
