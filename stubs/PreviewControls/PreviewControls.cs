// Stand-ins for the native preview controls (ADXVSTODesign.AdxCommandBar,
// AdxVSTODesign.AdxContextMenu, ADXVSTODesign.AdxRibbon) that draw the edited bar, menu or
// ribbon inside the editor forms of 002. They are renderers: these accept every call and
// draw nothing. Each takes one event sink through its connection point and tells it only its
// empty size.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ObroVik.VSTO.Design;

namespace ObroVik.Stubs
{
	/// <summary>
	/// The controls of a preview: calls are accepted and nothing is drawn.
	/// </summary>
	public class PreviewControlList : IADXControls
	{
		public void AddControl(ADXControlType controlType, string parentTag, string tag, string caption) { }
		public void BeginUpdate(string tag) { }
		public void EndUpdate(string tag) { }
		public void UpdateProp(string tag, ADXControlPropertyType propType, object value) { }
		public void UpdatePicture(string tag, ADXControlPropertyType propType, stdole.IPicture picture) { }
		public void SetParent(string parentTag, string tag, int index) { }
		public void DeleteControl(string tag) { }
		public void SelectControl(string tag) { }
	}

	/// <summary>
	/// A preview's one connection point, for its DesignerEvents.
	/// </summary>
	public abstract class PreviewControl : IConnectionPointContainer, IConnectionPoint
	{
		protected readonly PreviewControlList controls = new PreviewControlList();
		private object sink = null;

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			ppCP = this;
		}

		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
		{
			throw new NotSupportedException();
		}

		public void GetConnectionInterface(out Guid pIID)
		{
			pIID = typeof(DesignerEvents).GUID;
		}

		public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
		{
			ppCPC = this;
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			sink = pUnkSink;
			pdwCookie = 1;
			// the empty preview tells its size, as the native one does once drawn: no height
			DesignerEvents events = sink as DesignerEvents;
			if (events != null)
				events.BarResize(0, 0);
		}

		public void Unadvise(int dwCookie)
		{
			sink = null;
		}

		public void EnumConnections(out IEnumConnections ppEnum)
		{
			throw new NotSupportedException();
		}
	}

	[ProgId("ADXVSTODesign.AdxCommandBar")]
	public class CommandBarPreview : PreviewControl, IADXCommandBar
	{
		public void CreateCommandBar(long hwnd, ADXDockingStyle dockingStyle) { }
		public void DestroyCommandBar() { }
		public IADXControls ToolBar { get { return controls; } }
	}

	[ProgId("AdxVSTODesign.AdxContextMenu")]
	public class ContextMenuPreview : PreviewControl, IADXContextMenu
	{
		public void CreateMenu(int hwnd) { }
		public void DestroyMenu() { }
		public IADXControls Items { get { return controls; } }
	}

	[ProgId("ADXVSTODesign.AdxRibbon")]
	public class RibbonPreview : PreviewControl, IADXRibbon
	{
		public void CreateRibbon(int hwnd) { }
		public void DestroyRibbon() { }
		public IADXControls Tabs { get { return controls; } }
	}
}
