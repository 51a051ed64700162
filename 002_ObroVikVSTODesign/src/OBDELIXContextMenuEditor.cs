/*
 * A property-grid editor that lets the user pick a context menu name from a drop-down list. The
 * choices depend on the designer's root component: Excel, Word, PowerPoint, InfoPath, Visio and
 * Outlook module types each get their own fixed list. EditValue rebuilds one cached ListBox on
 * each call, preselects the entry that matches the current string, shows the list through the
 * editor service and returns the selected item. A mouse-up in the list closes the drop-down.
 * GetEditStyle offers the drop-down only when an instance is being edited.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// OBDELIXContextMenuEditor, drop down list with possible values of OBDELIXCommandBarControl.BarName.
	/// </summary>
	/// <remarks>
	/// Required designer privilege: <b>full</b>.
	/// </remarks>
	[ComVisible(false)]
	public class OBDELIXContextMenuEditor: UITypeEditor 
	{
		/// <summary>
		/// Stored in a field because listBox_MouseUp needs it to close the drop-down. It is fetched
		/// again on every EditValue call before the list is shown, so the handler always closes the
		/// current drop-down.
		/// </summary>
		private IWindowsFormsEditorService edSvc = null;

		/// <summary>
		/// Created on the first call that finds a designer host and reused by later calls of this
		/// editor instance, so the MouseUp handler is attached only once; only its items and height
		/// change between calls.
		/// </summary>
		private ListBox listBox = null;

		#region Constructor

		/// <summary>
		/// OBDELIXContextMenuEditor constructor
		/// </summary>
		public OBDELIXContextMenuEditor() : base()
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
			// Without both a context and a provider nothing is shown, and value is returned
			// exactly as passed in.
			if (context != null && provider != null) 
			{
				try 
				{
					// Only the type of the host's RootComponent decides which set of names fills
					// the list; the edited instance itself is not consulted.
					IDesignerHost host = provider.GetService(typeof( IDesignerHost ) ) as IDesignerHost;
					if (host != null) 
					{
						if(listBox == null) 
						{
							listBox = new ListBox();
							listBox.MouseUp += new MouseEventHandler(listBox_MouseUp);
							listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
						}

						if(listBox != null) 
						{
							// BeginUpdate and EndUpdate stop repainting while dozens of items are
							// added. Clear removes entries left from an earlier call, which may
							// have been made for a different root type, and also resets
							// SelectedIndex to -1.
							listBox.BeginUpdate();
							listBox.Items.Clear();

							// Each branch adds one host's names in display order and sets the list
							// height in pixels. The long lists get 180, so they scroll; InfoPath
							// gets 30 for its single entry and Outlook 100 for six. A root that
							// matches no branch leaves the list empty, with the height from the
							// previous call.
							if(host.RootComponent is OBDELIXExcelModule) 
							{
								listBox.Items.Add("ActiveX Control");
								listBox.Items.Add("Add Command");
								listBox.Items.Add("Auto Sum");
								listBox.Items.Add("AutoCalculate");
								listBox.Items.Add("AutoFill");
								listBox.Items.Add("Built-in Menus");
								listBox.Items.Add("Button");
								listBox.Items.Add("Canvas Popup");
								listBox.Items.Add("Cell");
								listBox.Items.Add("Chart");
								listBox.Items.Add("Column");
								listBox.Items.Add("Connector");
								listBox.Items.Add("Curve");
								listBox.Items.Add("Curve Segment");
								listBox.Items.Add("Desktop");
								listBox.Items.Add("Diagram");
								listBox.Items.Add("Dialog");
								listBox.Items.Add("Document");
								listBox.Items.Add("Excel Control");
								listBox.Items.Add("Find Format");
								listBox.Items.Add("Floor and Walls");
								listBox.Items.Add("Format Axis");
								listBox.Items.Add("Format Data Series");
								listBox.Items.Add("Format Legend Entry");
								listBox.Items.Add("Formula Bar");
								listBox.Items.Add("Inactive Chart");
								listBox.Items.Add("Layout");
								listBox.Items.Add("List Range Layout Popup");
								listBox.Items.Add("List Range Popup");
								listBox.Items.Add("Nondefault Drag and Drop");
								listBox.Items.Add("Object/Plot");
								listBox.Items.Add("OLE Object");
								listBox.Items.Add("Organization Chart Popup");
								listBox.Items.Add("Paste Special Dropdown");
								listBox.Items.Add("Phonetic Information");
								listBox.Items.Add("Pictures Context Menu");
								listBox.Items.Add("Pivot Chart Popup");
								listBox.Items.Add("PivotChart Menu");
								listBox.Items.Add("PivotTable Context Menu");
								listBox.Items.Add("Plot Area");
								listBox.Items.Add("Ply");
								listBox.Items.Add("Query");
								listBox.Items.Add("Query Layout");
								listBox.Items.Add("Replace Format");
								listBox.Items.Add("Rotate Mode");
								listBox.Items.Add("Row");
								listBox.Items.Add("Script Anchor Popup");
								listBox.Items.Add("Select");
								listBox.Items.Add("Series");
								listBox.Items.Add("Shapes");
								listBox.Items.Add("Title Bar (Charting)");
								listBox.Items.Add("Trendline");
								listBox.Items.Add("WordArt Context Menu");
								listBox.Items.Add("Workbook tabs");
								listBox.Items.Add("XLM Cell");
								listBox.Items.Add("XML Range Popup");
								listBox.Height = 180;
							}
							else if(host.RootComponent is OBDELIXWordModule) 
							{
								listBox.Items.Add("ActiveX Control");
								listBox.Items.Add("Address Block Popup");
								listBox.Items.Add("AutoSignature Popup");
								listBox.Items.Add("Background Proofing Status Bar");
								listBox.Items.Add("Canvas Popup");
								listBox.Items.Add("Chinese Translation");
								listBox.Items.Add("Comment");
								listBox.Items.Add("Connector");
								listBox.Items.Add("Curve");
								listBox.Items.Add("Curve Node");
								listBox.Items.Add("Curve Segment");
								listBox.Items.Add("Diagram");
								listBox.Items.Add("Display Fields");
								listBox.Items.Add("Document Map");
								listBox.Items.Add("Drop Caps");
								listBox.Items.Add("Endnotes");
								listBox.Items.Add("Field AutoText");
								listBox.Items.Add("Field Display List Numbers");
								listBox.Items.Add("Fields");
								listBox.Items.Add("Floating Picture");
								listBox.Items.Add("Font Paragraph");
								listBox.Items.Add("Font Popup");
								listBox.Items.Add("Footnotes");
								listBox.Items.Add("Form Fields");
								listBox.Items.Add("Format consistency");
								listBox.Items.Add("Format Inspector Popup in Compare Mode");
								listBox.Items.Add("Format Inspector Popup in Normal Mode");
								listBox.Items.Add("Frame Properties");
								listBox.Items.Add("Frames");
								listBox.Items.Add("Grammar");
								listBox.Items.Add("Grammar (2)");
								listBox.Items.Add("Greeting Line Popup");
								listBox.Items.Add("Headings");
								listBox.Items.Add("Horizontal Line Popup");
								listBox.Items.Add("Hyperlink Context Menu");
								listBox.Items.Add("Ink Comment");
								listBox.Items.Add("Inline ActiveX Control");
								listBox.Items.Add("Inline Canvas");
								listBox.Items.Add("Inline Picture");
								listBox.Items.Add("Linked Headings");
								listBox.Items.Add("Linked Table");
								listBox.Items.Add("Linked Text");
								listBox.Items.Add("Lists");
								listBox.Items.Add("OLE Object");
								listBox.Items.Add("Organization Chart Popup");
								listBox.Items.Add("Rotate Mode");
								listBox.Items.Add("Script Anchor Popup");
								listBox.Items.Add("Shapes");
								listBox.Items.Add("Spelling");
								listBox.Items.Add("System");
								listBox.Items.Add("Table Cells");
								listBox.Items.Add("Table Headings");
								listBox.Items.Add("Table Lists");
								listBox.Items.Add("Table Pictures");
								listBox.Items.Add("Table Text");
								listBox.Items.Add("Tables");
								listBox.Items.Add("Text");
								listBox.Items.Add("Track Changes");
								listBox.Items.Add("Track Changes Indicator");
								listBox.Items.Add("Whole Table");
								listBox.Items.Add("WordArt Context Menu");
								listBox.Items.Add("XML Error Options");
								listBox.Items.Add("XML Structure Node Popup");
								listBox.Height = 180;
							}
							else if(host.RootComponent is OBDELIXPowerPointAddin) 
							{
								listBox.Items.Add("ActiveX Control");
								listBox.Items.Add("Canvas Popup");
								listBox.Items.Add("Comment Popup");
								listBox.Items.Add("Connector");
								listBox.Items.Add("Curve");
								listBox.Items.Add("Curve Node");
								listBox.Items.Add("Curve Segment");
								listBox.Items.Add("Diagram");
								listBox.Items.Add("Frames");
								listBox.Items.Add("Hyperlinked Object");
								listBox.Items.Add("Nondefault Drag and Drop");
								listBox.Items.Add("Notes Pane");
								listBox.Items.Add("Notes View Slide");
								listBox.Items.Add("OLE Object");
								listBox.Items.Add("Organization Chart Popup");
								listBox.Items.Add("OrgChart Text Edit PopUp");
								listBox.Items.Add("Outliner");
								listBox.Items.Add("Pictures Context Menu");
								listBox.Items.Add("Revision Marker Popup");
								listBox.Items.Add("Rotate Mode");
								listBox.Items.Add("Script Anchor Popup");
								listBox.Items.Add("Shapes");
								listBox.Items.Add("Slide Gap");
								listBox.Items.Add("Slide Show");
								listBox.Items.Add("Slide Show Browse");
								listBox.Items.Add("Slide Show Short Popup");
								listBox.Items.Add("Slide View Ink Annotation Popup");
								listBox.Items.Add("Slider Sorter");
								listBox.Items.Add("Spelling");
								listBox.Items.Add("System");
								listBox.Items.Add("Table Cells");
								listBox.Items.Add("Tables");
								listBox.Items.Add("Thumbnails");
								listBox.Items.Add("WordArt Context Menu");
								listBox.Height = 180;

							}
							else if(host.RootComponent is OBDELIXInfoPathAddin) 
							{
								// A single entry; with a height of 30 the list shows it without
								// scrolling.
								listBox.Items.Add("System");
								listBox.Height = 30;
							}
							else if(host.RootComponent is OBDELIXVisioAddin) 
							{
								// The ampersands are part of the stored text, so choosing this
								// entry writes back "&Float Window" with the ampersand included.
								listBox.Items.Add("&Float Window");
								listBox.Items.Add("Add Command");
								listBox.Items.Add("Anchor Bar Base");
								listBox.Items.Add("Anchor Bar Custom Properties");
								listBox.Items.Add("Anchor Bar Shapes Window");
								listBox.Items.Add("Anchor Bar Size & Position");
								listBox.Items.Add("Auto&Hide");
								listBox.Items.Add("Comment");
								listBox.Items.Add("Connection Point");
								listBox.Items.Add("Connector Tool Palette");
								listBox.Items.Add("Debug");
								listBox.Items.Add("Drawing Explorer Document");
								listBox.Items.Add("Drawing Explorer Layer");
								listBox.Items.Add("Drawing Explorer Layers");
								listBox.Items.Add("Drawing Explorer Master");
								listBox.Items.Add("Drawing Explorer Masters");
								listBox.Items.Add("Drawing Explorer Page");
								listBox.Items.Add("Drawing Explorer Pages");
								listBox.Items.Add("Drawing Explorer Patterns");
								listBox.Items.Add("Drawing Explorer Shape");
								listBox.Items.Add("Drawing Explorer Shapes");
								listBox.Items.Add("Drawing Explorer Style");
								listBox.Items.Add("Drawing Explorer Styles");
								listBox.Items.Add("Drawing Object Selected");
								listBox.Items.Add("Edit Master");
								listBox.Items.Add("Edit Stencil");
								listBox.Items.Add("Full Screen");
								listBox.Items.Add("Hyperlink");
								listBox.Items.Add("Line Jump Code");
								listBox.Items.Add("Line Jump Style");
								listBox.Items.Add("Master Explorer Document");
								listBox.Items.Add("Master Explorer Masters");
								listBox.Items.Add("OLE Object Selected");
								listBox.Items.Add("Page Tab");
								listBox.Items.Add("ShapeSheet");
								listBox.Items.Add("System");
								listBox.Items.Add("Text Edit");
								listBox.Items.Add("Text Tool Palette");
								listBox.Items.Add("Toolbar Hosting In Place");
								listBox.Items.Add("Toolbar In Place");
								listBox.Items.Add("Toolbars");
								listBox.Height = 180;
							}
							else if(host.RootComponent is OBDELIXOutlookModule) 
							{
								// These entries are not in alphabetical order like the other
								// branches; Sorted is never set, so they appear in the order they
								// are added.
								listBox.Items.Add("Context Menu");
								listBox.Items.Add("Folder Context Menu");
								listBox.Items.Add("Attachment Context Menu");
								listBox.Items.Add("Store Context Menu");
								listBox.Items.Add("Shortcut Context Menu");
								listBox.Items.Add("View Context Menu");
								listBox.Height = 100;
							}

							listBox.EndUpdate();
						}
					}

					// Requested on every call, and the drop-down is shown only when the service
					// exists; otherwise value is returned unchanged after the list is filled.
					edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
					if(edSvc != null) 
					{
						// The cast expects the property to hold a string or null. Any other type
						// throws InvalidCastException, which is reported by the catch below.
						string str = (string)value;
						// For a null or empty value no entry is preselected, because Clear has
						// already reset the selection; closing the drop-down without a click then
						// leaves value as it was.
						if( str != string.Empty && str != null) 
						{
							// FindString returns the first item that starts with the trimmed text,
							// ignoring case, or -1. For example, "  ch" with the Excel list passes
							// "ch", skips "Canvas Popup" and "Cell", and selects "Chart". A value
							// that matches nothing leaves the selection at -1.
							int i = listBox.FindString(str.Trim());
							if(i > -1) 
							{
								listBox.SelectedIndex = i;
							}
						}
					
						// DropDownControl returns only when the drop-down closes, either through
						// the mouse-up handler or when the editor service closes it in some other
						// way.
						edSvc.DropDownControl(this.listBox);
						// The selection also remains if the user dismisses the list without
						// clicking, so a preselected match is written back as the full item text.
						// For example, "chart" comes back as "Chart".
						if(listBox.SelectedIndex != -1) 
						{
							value = (string)listBox.SelectedItem;
						}
					}
				}
				catch(Exception e)
				{
					// Any exception is shown in a message box instead of reaching the property
					// grid, and value is returned as it stood when the error occurred.
					MessageBox.Show( e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
			}
			return value;
		}
		#endregion

		/// <summary>
		/// Mouse-up arrives after the click has changed the selection. Closing the drop-down here
		/// ends DropDownControl, so EditValue can read SelectedItem.
		/// </summary>
		private void listBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			edSvc.CloseDropDown();
		}

		/// <summary>
		/// Gets the editor style used by the EditValue method. Returns UITypeEditorEditStyle.DropDown when a context with an instance is given.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that can be used to retrieve object context.</param>
		/// <returns>A UITypeEditorEditStyle value that indicates the style of editor used by the EditValue method.</returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{

			// The drop-down is offered only when there is an instance to edit; in every other case
			// the base UITypeEditor style applies.
			if (context != null && context.Instance != null) 
			{
				return UITypeEditorEditStyle.DropDown;
			}
			return base.GetEditStyle(context);
		}
	}
}
