using System;

namespace ObroVik.VSTO
{
	/// <summary>
	/// The LoadBehavior bits Office reads from the add-in's registry key.
	/// </summary>
	[Flags]
	public enum OBDELIXLoadBehavior
	{
		_Connected = 1,
		_LoadAtStartup = 2,
		_LoadOnDemand = 8,
		_ConnectFirstTime = 16
	}

	/// <summary>
	/// Values are powers of two so several hosts can be combined in one value.
	/// </summary>
	[Flags]
	public enum OBDELIXOfficeHostApp
	{
		ohaUnknown = 0,
		ohaExcel = 1,
		ohaWord = 2,
		ohaOutlook = 4,
		ohaPowerPoint = 8,
		ohaAccess = 16,
		ohaProject = 32,
		ohaFrontPage = 64,
		ohaMapPoint = 128,
		ohaVisio = 256,
		ohaPublisher = 512,
		ohaInfoPath = 1024
	}

	/// <summary>
	/// The ribbons a ribbon control shows in. The plain, From… and OBDELIXRibbon… names are
	/// three spellings of the same bits; OutlookInspector stands for every Outlook item ribbon.
	/// </summary>
	[Flags]
	public enum OBDELIXRibbons
	{
		ExcelWorkbook = 0x1,
		WordDocument = 0x2,
		PowerPointPresentation = 0x4,
		OutlookMailRead = 0x8,
		OutlookMailCompose = 0x10,
		OutlookMeetingRequestRead = 0x20,
		OutlookMeetingRequestSend = 0x40,
		OutlookAppointment = 0x80,
		OutlookContact = 0x100,
		OutlookJournal = 0x200,
		OutlookTask = 0x400,
		OutlookDistributionList = 0x800,
		OutlookReport = 0x1000,
		OutlookResend = 0x2000,
		OutlookResponseRead = 0x4000,
		OutlookResponseCompose = 0x8000,
		OutlookResponseCounterPropose = 0x10000,
		OutlookRSS = 0x20000,
		OutlookPostRead = 0x40000,
		OutlookPostCompose = 0x80000,
		OutlookSharingRead = 0x100000,
		OutlookSharingCompose = 0x200000,
		OutlookExplorer = 0x400000,

		FromExcelWorkbook = ExcelWorkbook,
		FromWordDocument = WordDocument,
		FromPowerPointPresentation = PowerPointPresentation,
		FromOlMailRead = OutlookMailRead,
		FromOlMailCompose = OutlookMailCompose,
		FromOlMeetingRequestRead = OutlookMeetingRequestRead,
		FromOlMeetingRequestSend = OutlookMeetingRequestSend,
		FromOlAppointment = OutlookAppointment,
		FromOlContact = OutlookContact,
		FromOlJournal = OutlookJournal,
		FromOlTask = OutlookTask,
		FromOlDistributionList = OutlookDistributionList,
		FromOlReport = OutlookReport,
		FromOlResend = OutlookResend,
		FromOlResponseRead = OutlookResponseRead,
		FromOlResponseCompose = OutlookResponseCompose,
		FromOlResponseCounterPropose = OutlookResponseCounterPropose,
		FromOlRSS = OutlookRSS,
		FromOlPostRead = OutlookPostRead,
		FromOlPostCompose = OutlookPostCompose,
		FromOlSharingRead = OutlookSharingRead,
		FromOlSharingCompose = OutlookSharingCompose,

		OBDELIXRibbonExcelWorkbook = ExcelWorkbook,
		OBDELIXRibbonWordDocument = WordDocument,
		OBDELIXRibbonPresentation = PowerPointPresentation,
		OBDELIXRibbonOutlookExplorer = OutlookExplorer,
		OBDELIXRibbonOutlookInspector = 0x3FFFF8
	}

	/// <summary>
	/// The Office MsoButtonStyle values, under their Office names and under the ADX ones.
	/// </summary>
	public enum OBDELIXMsoButtonStyle
	{
		msoButtonAutomatic = 0,
		msoButtonIcon = 1,
		msoButtonCaption = 2,
		msoButtonIconAndCaption = 3,
		msoButtonIconAndWrapCaption = 7,
		msoButtonIconAndCaptionBelow = 11,
		msoButtonWrapCaption = 14,
		msoButtonIconAndWrapCaptionBelow = 15,

		ADXMsoButtonAutomatic = msoButtonAutomatic,
		ADXMsoButtonIcon = msoButtonIcon,
		ADXMsoButtonCaption = msoButtonCaption,
		ADXMsoButtonIconAndCaption = msoButtonIconAndCaption,
		ADXMsoButtonIconAndWrapCaption = msoButtonIconAndWrapCaption,
		ADXMsoButtonIconAndCaptionBelow = msoButtonIconAndCaptionBelow,
		ADXMsoButtonWrapCaption = msoButtonWrapCaption,
		ADXMsoButtonIconAndWrapCaptionBelow = msoButtonIconAndWrapCaptionBelow
	}

	/// <summary>
	/// The Office MsoButtonState values.
	/// </summary>
	public enum OBDELIXMsoButtonState
	{
		msoButtonUp = 0,
		msoButtonDown = -1,
		msoButtonMixed = 2
	}

	/// <summary>
	/// The Office MsoComboStyle values of combo boxes, drop-down lists and edits.
	/// </summary>
	public enum OBDELIXMsoComboStyle
	{
		msoComboNormal = 0,
		msoComboLabel = 1
	}

	/// <summary>
	/// The Outlook windows a custom task pane is shown in.
	/// </summary>
	[Flags]
	public enum OBDELIXCTPOutlookWindow
	{
		FromExplorers = 1,
		FromInspectors = 2
	}

	/// <summary>
	/// The item types of the folders an Outlook explorer bar is shown for.
	/// </summary>
	[Flags]
	public enum OBDELIXOlExplorerItemTypes
	{
		Mail = 0x1,
		Appointment = 0x2,
		Contact = 0x4,
		Task = 0x8,
		Journal = 0x10,
		Note = 0x20,
		Post = 0x40,
		DistributionList = 0x80
	}

	/// <summary>
	/// The item types an Outlook inspector bar is shown for.
	/// </summary>
	[Flags]
	public enum OBDELIXOlInspectorItemTypes
	{
		Mail = 0x1,
		Appointment = 0x2,
		Contact = 0x4,
		Task = 0x8,
		Journal = 0x10,
		Post = 0x20,
		DistributionList = 0x40,
		MeetingRequest = 0x80,
		MeetingCancellation = 0x100,
		MeetingResponseNegative = 0x200,
		MeetingResponsePositive = 0x400,
		MeetingResponseTentative = 0x800,
		Recipient = 0x1000,
		TaskRequest = 0x2000,
		TaskRequestAccept = 0x4000,
		TaskRequestDecline = 0x8000,
		TaskRequestUpdate = 0x10000
	}

	/// <summary>
	/// The size of a ribbon control.
	/// </summary>
	public enum OBDELIXRibbonXControlSize
	{
		Regular = 0,
		Large = 1
	}

	/// <summary>
	/// How a ribbon box lays out its controls.
	/// </summary>
	public enum OBDELIXRibbonXBoxStyle
	{
		Horizontal = 0,
		Vertical = 1
	}
}
