using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// Picks the page type of an Outlook folder page from the property pages of the active
	/// project. The choice waits in NewValue until the module designer has checked that no
	/// other page has it.
	/// </summary>
	[ComVisible(false)]
	public class OBDELIXProgIdEditor : UITypeEditor
	{
		private IWindowsFormsEditorService edSvc = null;
		private ListBox listBox = null;
		private string newValue = string.Empty;

		public string NewValue
		{
			get { return newValue; }
			set { newValue = value; }
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context != null && provider != null)
			{
				try
				{
					IDesignerHost host = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;
					edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
					if (host != null && edSvc != null)
					{
						if (listBox == null)
						{
							listBox = new ListBox();
							listBox.BorderStyle = BorderStyle.None;
							listBox.MouseUp += new MouseEventHandler(listBox_MouseUp);
						}
						listBox.Items.Clear();
						AddinModuleDesigner designer = host.GetDesigner(host.RootComponent) as AddinModuleDesigner;
						if (designer != null)
							designer.ScanOlPropertyPages(listBox);
						string str = value as string;
						if (str != null && str != string.Empty)
							listBox.SelectedIndex = listBox.FindStringExact(str.Trim());
						edSvc.DropDownControl(listBox);
						if (listBox.SelectedIndex != -1)
						{
							newValue = (string)listBox.SelectedItem;
							value = newValue;
						}
					}
				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			return value;
		}

		private void listBox_MouseUp(object sender, MouseEventArgs e)
		{
			edSvc.CloseDropDown();
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (context != null && context.Instance != null)
				return UITypeEditorEditStyle.DropDown;
			return base.GetEditStyle(context);
		}
	}
}
