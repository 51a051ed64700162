using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ObroVik.VSTO.Design
{
	// The type library of the native preview controls (ADXVSTODesign.AdxCommandBar,
	// AdxVSTODesign.AdxContextMenu, ADXVSTODesign.AdxRibbon), which draw the edited bar, menu
	// or ribbon inside a panel of the editor forms, declared from the forms' calls. Each form
	// names the enum members its own way; the names of one member share its value.

	public enum ADXDockingStyle
	{
		dsNone = 0,
		ADXMainMenu = 1
	}

	public enum ADXControlType
	{
		adxNone = 0,
		adxCommandBar = 1,
		adxCommandBarButton = 2,
		adxCommandBarComboBox = 3,
		adxCommandBarDropDownList = 4,
		adxCommandBarEdit = 5,
		adxCommandBarPopup = 6,
		adxCommandBarAdvancedControl = 7,

		ctNone = adxNone,
		ctMenubar = adxCommandBar,
		ctButton = adxCommandBarButton,
		ctComboBox = adxCommandBarComboBox,
		ctDropDownList = adxCommandBarDropDownList,
		ctEditBox = adxCommandBarEdit,
		ctPopup = adxCommandBarPopup,
		ctAddInControl = adxCommandBarAdvancedControl,

		ADXMainMenu = adxCommandBar,
		ADXMsoControlButton = adxCommandBarButton,
		ADXMsoControlComboBox = adxCommandBarComboBox,
		ADXMsoControlDropdown = adxCommandBarDropDownList,
		ADXMsoControlEdit = adxCommandBarEdit,
		ADXMsoControlPopup = adxCommandBarPopup,
		ADXMsoControlOCX = adxCommandBarAdvancedControl,

		ctTab = 8,
		ctRibbonGroup = 9,
		ctRibbonButton = 10,
		ctRibbonCheckBox = 11,
		ctRibbonLabel = 12,
		ctRibbonSeparator = 13,
		ctRibbonEditBox = 14,
		ctRibbonItem = 15,
		ctRibbonComboBox = 16,
		ctRibbonDropDown = 17,
		ctRibbonGallery = 18,
		ctRibbonDialogLauncher = 19,
		ctRibbonMenu = 20,
		ctRibbonMenuSeparator = 21,
		ctRibbonSplitButton = 22,
		ctRibbonButtonGroup = 23,
		ctRibbonBox = 24,
		ctRibbonMenuItems = 25
	}

	public enum ADXControlPropertyType
	{
		adxCTPropBeginGroup = 1,
		adxCTPropCaption = 2,
		adxCTPropEnabled = 3,
		adxCTPropHeight = 4,
		adxCTPropWidth = 5,
		adxCTPropTooltipText = 6,
		adxCTPropVisible = 7,
		adxCTPropStyle = 8,
		adxCTPropState = 9,
		adxCTPropPicture = 10,
		adxCTPropText = 11,
		adxCTPropListIndex = 12,
		adxCTPropStringList = 13,
		adxCTPropDropDownLines = 14,
		adxCTPropDropDownWidth = 15,

		cptBeginGroup = adxCTPropBeginGroup,
		cptCaption = adxCTPropCaption,
		cptEnabled = adxCTPropEnabled,
		cptHeight = adxCTPropHeight,
		cptWidth = adxCTPropWidth,
		cptTooltipText = adxCTPropTooltipText,
		cptVisible = adxCTPropVisible,
		cptButtonStyle = adxCTPropStyle,
		cptState = adxCTPropState,
		cptImage = adxCTPropPicture,
		cptText = adxCTPropText,
		cptSelectedItemIndex = adxCTPropListIndex,
		cptItems = adxCTPropStringList,
		cptDropDownLines = adxCTPropDropDownLines,
		cptDropDownWidth = adxCTPropDropDownWidth,

		ADXMsoCBPropTypeBool_BeginGroup = adxCTPropBeginGroup,
		ADXMsoCBPropTypeString_Caption = adxCTPropCaption,
		ADXMsoCBPropTypeBool_Enabled = adxCTPropEnabled,
		ADXMsoCBPropTypeNumber_Height = adxCTPropHeight,
		ADXMsoCBPropTypeNumber_Width = adxCTPropWidth,
		ADXMsoCBPropTypeString_Tooltip = adxCTPropTooltipText,
		ADXMsoCBPropTypeBool_Visible = adxCTPropVisible,
		ADXMsoCBPropTypeInteger_Style = adxCTPropStyle,
		ADXMsoCBPropTypeButtonState = adxCTPropState,
		ADXMsoCBPropTypePicture_FaceId = adxCTPropPicture,
		ADXMsoCBPropTypeString_Text = adxCTPropText,
		ADXMsoCBPropTypeNumber_ListIndex = adxCTPropListIndex,
		ADXMsoCBPropTypeString_List = adxCTPropStringList,
		ADXMsoCBPropTypeNumber_DropdownLines = adxCTPropDropDownLines,
		ADXMsoCBPropTypeNumber_DropdownWidth = adxCTPropDropDownWidth,

		ctCaption = adxCTPropCaption,
		ctEnabled = adxCTPropEnabled,
		ctVisible = adxCTPropVisible,
		ctStyle = adxCTPropStyle,
		ctImage = adxCTPropPicture,
		ctText = adxCTPropText,
		ctId = 16,
		ctDescription = 17,
		ctToggle = 18,
		ctPressed = 19,
		ctScreenTip = 20,
		ctSuperTip = 21,
		ctKeyTip = 22,
		ctShowCaption = 23,
		ctSize = 24,
		ctSizeString = 25,
		ctMaxLength = 26,
		ctTitle = 27,
		ctRows = 28,
		ctColumns = 29,
		ctSelectedItemId = 30,
		ctSelectedItemIndex = 31,
		ctItemHeight = 32,
		ctItemWidth = 33,
		ctShowItemCaption = 34,
		ctBoxStyle = 35
	}

	/// <summary>
	/// The controls of a preview, addressed by their tags (Ids for the ribbon).
	/// </summary>
	[ComImport, Guid("8D0B9C55-3E0F-4C9A-9E45-6F1C2A7B3D01"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IADXControls
	{
		void AddControl(ADXControlType controlType, string parentTag, string tag, string caption);
		void BeginUpdate(string tag);
		void EndUpdate(string tag);
		void UpdateProp(string tag, ADXControlPropertyType propType, object value);
		void UpdatePicture(string tag, ADXControlPropertyType propType, stdole.IPicture picture);
		void SetParent(string parentTag, string tag, int index);
		void DeleteControl(string tag);
		void SelectControl(string tag);
	}

	[ComImport, Guid("8D0B9C55-3E0F-4C9A-9E45-6F1C2A7B3D02"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IADXCommandBar
	{
		void CreateCommandBar(long hwnd, ADXDockingStyle dockingStyle);
		void DestroyCommandBar();
		IADXControls ToolBar { get; }
	}

	[ComImport, Guid("8D0B9C55-3E0F-4C9A-9E45-6F1C2A7B3D03"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IADXContextMenu
	{
		void CreateMenu(int hwnd);
		void DestroyMenu();
		IADXControls Items { get; }
	}

	[ComImport, Guid("8D0B9C55-3E0F-4C9A-9E45-6F1C2A7B3D04"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IADXRibbon
	{
		void CreateRibbon(int hwnd);
		void DestroyRibbon();
		IADXControls Tabs { get; }
	}

	/// <summary>
	/// The events a preview raises: its size changed, or the user selected one of its controls.
	/// </summary>
	[ComImport, Guid("8D0B9C55-3E0F-4C9A-9E45-6F1C2A7B3D05"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface DesignerEvents
	{
		void BarResize(int width, int height);
		void ControlSelect(string controlID);
	}

	/// <summary>
	/// Receives a preview's events through its connection point and hands them to the form.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class DesignerEvents_SinkHelper : DesignerEvents, IDisposable
	{
		private ADXCustomTreeViewCollectionEditor.ADXCustomCollectionForm form;
		private IConnectionPoint connectionPoint = null;
		private int cookie = 0;

		public DesignerEvents_SinkHelper(ADXCustomTreeViewCollectionEditor.ADXCustomCollectionForm form)
		{
			this.form = form;
		}

		public void ConnectTo(object source)
		{
			Guid iid = typeof(DesignerEvents).GUID;
			((IConnectionPointContainer)source).FindConnectionPoint(ref iid, out connectionPoint);
			connectionPoint.Advise(this, out cookie);
		}

		public void BarResize(int width, int height)
		{
			form.DoBarResize(width, height);
		}

		public void ControlSelect(string controlID)
		{
			form.DoControlSelect(controlID);
		}

		public void Dispose()
		{
			if (connectionPoint != null)
			{
				connectionPoint.Unadvise(cookie);
				connectionPoint = null;
			}
		}
	}
}
