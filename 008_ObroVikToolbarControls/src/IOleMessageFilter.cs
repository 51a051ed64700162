using System;
using System.Runtime.InteropServices;
namespace ObroVik.ToolbarControls {
	/// <summary>
	/// The COM message filter (ole32 IMessageFilter) that CoRegisterMessageFilter takes: it lets
	/// the caller retry calls that a busy out-of-process server rejects.
	/// </summary>
	[ComImport, Guid("00000016-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IOleMessageFilter {
		[PreserveSig]
		int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);
		[PreserveSig]
		int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);
		[PreserveSig]
		int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
	}
}
