using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// OBDELIXMainMenuEditor, drop down list with possible values of OBDELIXCommandBarControl.BarName.
	/// </summary>
	/// <remarks>
	/// Required designer privilege: <b>full</b>.
	/// </remarks>
	[ComVisible(false)]
	public class OBDELIXMainMenuEditor: UITypeEditor 
	{
		/// <summary>
		/// Set on each EditValue call and used by listBox_MouseUp to close the drop-down, so it
		/// must be assigned before the list is shown.
		/// </summary>
		private IWindowsFormsEditorService edSvc = null;

		/// <summary>
		/// Created once and reused across edits; the items are rebuilt on every call to match the
		/// current root component.
		/// </summary>
		private ListBox listBox = null;

		#region Constructor

		/// <summary>
		/// OBDELIXMainMenuEditor constructor
		/// </summary>
		public OBDELIXMainMenuEditor() : base()
		{
		}

		#endregion

		#region ** UITypeEditor members

		/// <summary>
		/// The EditValue method is where the actual editing occurs. 
		/// This method is passed an instance of the object to edit and a service provider. 
		/// If the editor is modal and wants to display some kind of user interface, 
		/// it can call the ShowDialog of the IWindowsFormsEditorService passed from the service provider. 
		/// It is up to the caller (typically the PropertyGrid) to display the modal dialog. 
		/// The type editor can also call methods from the service object that allow it to modify the design environment, such as adding or deleting components.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that can be used to retrieve object context.</param>
		/// <param name="provider">An IServiceProvider that this editor can use to obtain services.</param>
		/// <param name="value">The object to edit.</param>
		/// <returns>The new value of the object.</returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
		{
			// Without both a context and a provider no UI is shown and the incoming value is
			// returned unchanged.
			if (context != null && provider != null) 
			{
				try 
				{
					IDesignerHost host = provider.GetService(typeof( IDesignerHost ) ) as IDesignerHost;
					if (host != null) 
					{
						// The MouseUp handler is attached only when the list is created, so
						// reusing the list never adds a second handler.
						if(listBox == null) 
						{
							listBox = new ListBox();
							listBox.MouseUp += new MouseEventHandler(listBox_MouseUp);
							listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
						}

						if(listBox != null) 
						{
							listBox.BeginUpdate();
							listBox.Items.Clear();

							// The root component picks the bar names; a root matching none of
							// these types leaves the list empty.
							if(host.RootComponent is OBDELIXExcelModule) 
							{
								listBox.Items.Add("Worksheet Menu Bar");
								listBox.Items.Add("Chart Menu Bar");
								// Height is set by hand for each host to roughly fit its item
								// count, since the drop-down does not size the list to its
								// contents.
								listBox.Height = 40;
							}
							else if(host.RootComponent is OBDELIXInfoPathAddin || host.RootComponent is OBDELIXOutlookModule || host.RootComponent is OBDELIXWordModule) //Word,Outlook
							{
								listBox.Items.Add("Menu Bar");
								listBox.Height = 30;
							}
							else if(host.RootComponent is OBDELIXPowerPointAddin) 
							{
								listBox.Items.Add("Menu Bar");
								listBox.Items.Add("Menu Bar (Slide Show)");
								listBox.Height = 40;
							}
							else if(host.RootComponent is OBDELIXVisioAddin) 
							{
								listBox.Items.Add("Menu Bar");
								listBox.Items.Add("Stencil Menu Bar");
								listBox.Items.Add("ShapeSheet Menu Bar");
								listBox.Items.Add("Icon Editor Menu Bar");
								listBox.Items.Add("Print Preview Menu Bar");
								listBox.Height = 80;
							}
							
							listBox.EndUpdate();
						}
					}

					// If no designer host was found the list may still be null here, and the
					// FindString call below throws; the catch then shows the error.
					edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
					if(edSvc != null) 
					{
						string str = (string)value;
						if( str != string.Empty && str != null) 
						{
							// FindString is a case-insensitive prefix match, so a stored value
							// preselects the first bar name that starts with it.
							int i = listBox.FindString(str.Trim());
							if(i > -1) 
							{
								listBox.SelectedIndex = i;
							}
						}
					
						edSvc.DropDownControl(this.listBox);
						// Any earlier selection stays on the reused list, so closing without a
						// click can still return the previously selected bar name.
						if(listBox.SelectedIndex != -1) 
						{
							value = (string)listBox.SelectedItem;
						}
					}
				}
				catch(Exception e)
				{
					// Errors are shown in a message box rather than thrown, and the original value
					// is kept.
					MessageBox.Show( e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
			}
			return value;
		}
		#endregion

		private void listBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A click on any item ends the drop-down, which makes DropDownControl return in
			// EditValue.
			edSvc.CloseDropDown();
		}

		/// <summary>
		/// Gets the editor style used by the EditValue method. Returns UITypeEditorEditStyle.DropDown when a context with an instance is given.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that can be used to retrieve object context.</param>
		/// <returns>A UITypeEditorEditStyle value that indicates the style of editor used by the EditValue method.</returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			
			// With no instance behind the property, the base style is used instead of a drop-down.
			if (context != null && context.Instance != null) 
			{
				return UITypeEditorEditStyle.DropDown;
			}
			return base.GetEditStyle(context);
		}
	}
}
