using System;
using System.IO;
using System.Security;
using System.Text;
using System.Net;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using System.Drawing;
namespace ObroVik.OL {
	/// <summary>
	/// AVAPI exception manager class for logical error handling
	/// </summary>
	internal class OBDELIXExceptionManager
	{
        private static Assembly _objParentAssembly = null;

        #region public enums
        /// <summary>
        /// Constants to determine which button should have the focus by default on the UserError form
        /// </summary>
        public enum UserErrorDefaultButton
		{
			/// <summary>
			/// No preference
			/// </summary>
			Default = 0,
			/// <summary>
			/// Button1
			/// </summary>
			Button1 = 1,
			/// <summary>
			/// Button2
			/// </summary>
			Button2 = 2,
			/// <summary>
			/// Button3
			/// </summary>
			Button3 = 3
		}
        #endregion

        #region constants
        // Default value for the details section
		private const string _strDefaultMore = "No further information is available. If the problem persists, contact support of Example Software Co. via the following email: support@vendor.example";
        #endregion

        #region private vars
        private static string _strExceptionType = null;
		#endregion

		#region public interface
		/// <summary>
		/// Process an exception: log it and show the error dialog. The exception is rethrown if the user cancels the dialog.
		/// </summary>
		/// <param name="e">The exception that occurred.</param>
		/// <param name="sender">The object that raised the exception, or null.</param>
		/// <param name="whereHappened">Where did the exception occur.</param>
		internal static void DoError( Exception e, object sender, string whereHappened )
		{ 			
			// The message is built once and used both as the trace category and as the dialog's
			// scope text, so both show the same wording.
			string strWhereHappened = "Error occured in " + whereHappened + " . See 'Details' section to get more detailed information about the error.";
			Trace.WriteLine( e.Message, strWhereHappened );
			if (sender != null)
			{
				// Both branches show an OK/Cancel dialog with the third button as default; only
				// the title prefix differs, taking the sender's full type name when a sender is
				// given.
				if (ShowDialog(string.Format("{0} error: ", sender.GetType().FullName), strWhereHappened, e,
					MessageBoxButtons.OKCancel, MessageBoxIcon.Error, UserErrorDefaultButton.Button3) == DialogResult.Cancel)
				{
					// Cancel rethrows the original exception to the caller; Continue (or any other
					// result, including Abort from a failed dialog) swallows it and execution
					// carries on after the catch that called this method.
					throw e;
				}
			}
			else
			{
				if (ShowDialog("Error: ", strWhereHappened, e,
					MessageBoxButtons.OKCancel, MessageBoxIcon.Error, UserErrorDefaultButton.Button3) == DialogResult.Cancel)
				{
					throw e;
				}
			}
		}
		#endregion

		#region private methods & properties

		#region OBDELIX_SysInfo
		#region GetCurrentIP
		/// <summary>
		/// Get the IP Address for this machine
		/// </summary>
		/// <returns></returns>
		private static string GetCurrentIP() 
		{
			try
			{
				// Only the first address the host resolves to is reported, which may be IPv6 or a
				// non-primary adapter on multi-homed machines.
				string strIPAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
				return strIPAddress;
			}
			catch 
			{ 
				// Any lookup failure reports the loopback address instead of an error, so the
				// report always has a value in this field.
				return "127.0.0.1"; 
			}		
		} 
		#endregion

		#region CurrentWindowsIdentity
		/// <summary>
		/// Return the WindowsIdentity value for the current window user
		/// Will return string.Empty if not supported.
		/// </summary>
		/// <returns></returns>
		private static string CurrentWindowsIdentity()
		{
			try
			{
				return WindowsIdentity.GetCurrent().Name;
			}
			catch 
			{
				return string.Empty;
			}
		} 
		#endregion

		#region CurrentEnvironmentIdentity
		/// <summary>
		/// Gets the current Environment user id formatted as domain\username.
		/// Will return string.Empty if not supported.
		/// </summary>
		/// <returns></returns>        
		private static string CurrentEnvironmentIdentity()
		{
			try
			{
				return System.Environment.UserDomainName + "\\" + System.Environment.UserName;
			}
			catch 
			{
				return string.Empty;
			}
		} 
		#endregion

		#region UserIdentity
		/// <summary>
		/// Attempts to retreive a WindowsIdentity name if available.  If not found then
		/// fails over to a standard Environment identity
		/// </summary>
		/// <returns></returns>
		private static string UserIdentity()
		{
			string strReturn = CurrentWindowsIdentity();
			// Empty is the failure signal from CurrentWindowsIdentity; an identity that is really
			// empty also falls through to the environment name.
			if (strReturn == string.Empty) strReturn = CurrentEnvironmentIdentity();
			return strReturn;
		} 
		#endregion

		#region ParentAssembly
		/// <summary>
		/// parent assembly this file being used in
		/// </summary>
		/// <returns></returns>		
		private static Assembly ParentAssembly()
		{
			// The result is cached for the life of the process, so the first caller decides which
			// assembly is reported from then on.
			if (_objParentAssembly == null)
			{
				// GetEntryAssembly is null when hosted by unmanaged code, as when loaded by an
				// installer or a COM client; the calling assembly is then used instead.
				if (Assembly.GetEntryAssembly() == null)
					_objParentAssembly = Assembly.GetCallingAssembly();
				else
					_objParentAssembly = Assembly.GetEntryAssembly();
			}
			return _objParentAssembly;			
		} 
		#endregion

		#region AssemblyFileTime
		/// <summary>
		/// Returns the file date/time (which is the compilation data/time unless you
		/// changed the modification dates during the application build process)
		/// There are many ways of getting the compilation data/time, this is just the simpilest
		/// </summary>
		/// <param name="objAssembly"></param>
		/// <returns></returns>        
		private static DateTime AssemblyFileTime(Assembly objAssembly)
		{
			try
			{
				return System.IO.File.GetLastWriteTime(objAssembly.Location);
			}
			catch 
			{
				// MaxValue marks an unknown file time and also makes the build-date check in
				// AssemblyBuildDate never prefer a future date over it.
				return DateTime.MaxValue;
			}
		} 
		#endregion

		#region AssemblyBuildDate
		/// <summary>
		/// Gets the build date.  Includes a % edge case checks and will also force to use the AssemblyFileTime
		/// if necessary.
		/// </summary>
		/// <param name="objAssembly"></param>
		/// <param name="blnForceFileDate">Forces to use the AssemblyFileTime</param>
		/// <returns></returns>
		private static DateTime AssemblyBuildDate(Assembly objAssembly, bool blnForceFileDate)
		{
			Version objVersion = objAssembly.GetName().Version;
			DateTime dtmReturn;

			if (blnForceFileDate)
			{
				dtmReturn = AssemblyFileTime(objAssembly);
			}
			else
			{
				DateTime dtmBuild = DateTime.Parse("01/01/2000");
				dtmBuild = dtmBuild.AddDays(objVersion.Build);
				dtmReturn = dtmBuild.AddSeconds(objVersion.Revision * 2);

				// An hour is added when the current moment, not the build moment, falls in
				// daylight saving time.
				if (TimeZone.IsDaylightSavingTime(System.DateTime.Now, TimeZone.CurrentTimeZone.GetDaylightChanges(System.DateTime.Now.Year)))
					dtmReturn = dtmReturn.AddHours(1);

				if (dtmReturn > DateTime.Now || objVersion.Build < 730 || objVersion.Revision == 0)
					dtmReturn = AssemblyFileTime(objAssembly);
			}
			return dtmReturn;
		} 
		#endregion
        #region StackFrameToString

		/// <summary>
		/// Formats one frame as namespace.type.method(params) on one line and a location line below
		/// it. Throws when the frame has no method or the method has no declaring type.
		/// </summary>
		private static string StackFrameToString(StackFrame sf)
		{
			System.Text.StringBuilder objStringBuilder = new System.Text.StringBuilder();
			int intParam;
			System.Reflection.MemberInfo objMethodBase = sf.GetMethod();
			objStringBuilder.Append("   ");
			objStringBuilder.Append(objMethodBase.DeclaringType.Namespace);
			objStringBuilder.Append(".");
			objStringBuilder.Append(objMethodBase.DeclaringType.Name);
			objStringBuilder.Append(".");
			objStringBuilder.Append(objMethodBase.Name);

			//------------------ THIS GIVES THE PARAMETERS OF THE METHOD
			System.Reflection.ParameterInfo[] objParameters = sf.GetMethod().GetParameters();
			objStringBuilder.Append("(");
			intParam = 0;
			foreach (System.Reflection.ParameterInfo objParameter in objParameters)
			{
				intParam += 1;
				if (intParam > 1) objStringBuilder.Append(", ");
				objStringBuilder.Append(objParameter.Name);
				objStringBuilder.Append(" As ");
				objStringBuilder.Append(objParameter.ParameterType.Name);
			}
			objStringBuilder.Append(")");
			objStringBuilder.Append(Environment.NewLine);

			//------------------ THIS GIVES WHICH LINE OF CODE THIS IS, IN THE FILE.
			//       (Notice the use of N to represent native code )
			objStringBuilder.Append("       ");
			// Without symbols the file name is missing, so the assembly file name and an IL or
			// native offset are shown in place of the line and column.
			if (sf.GetFileName() == null || sf.GetFileName().Length == 0)
			{
				objStringBuilder.Append(System.IO.Path.GetFileName(ParentAssembly().CodeBase));
				objStringBuilder.Append(": N ");
				if (sf.GetILOffset() != System.Diagnostics.StackFrame.OFFSET_UNKNOWN)
				{
					// The hex part is a custom format string, not a standard X specifier; treat
					// the output only as an offset aid, not as a guaranteed hex value.
					objStringBuilder.Append(string.Format("{0:#0000} (0x{0:X0000})", sf.GetILOffset()));
					objStringBuilder.Append(" IL ");
				}
				else
				{
					objStringBuilder.Append(string.Format("{0:#00000} (0x{0:X0000})", sf.GetNativeOffset()));
					objStringBuilder.Append(" JIT ");
				}
			}
			else
			{
				objStringBuilder.Append(System.IO.Path.GetFileName(sf.GetFileName()));
				objStringBuilder.Append(": line ");
				objStringBuilder.Append(string.Format("{0:#0000}", sf.GetFileLineNumber()));

				objStringBuilder.Append(", col ");
				objStringBuilder.Append(string.Format("{0:#00}", sf.GetFileColumnNumber()));

				if (sf.GetILOffset() != System.Diagnostics.StackFrame.OFFSET_UNKNOWN)
				{
					objStringBuilder.Append(", IL ");
					objStringBuilder.Append(string.Format("{0:#0000} (0x{0:X0000})", sf.GetILOffset()));
				}
			}
			objStringBuilder.Append(Environment.NewLine);

			return objStringBuilder.ToString();
		} 
        #endregion
        #region EnhancedStackTrace

        /// <summary>
        /// Frames whose declaring type name contains strSkipClassName are left out; an empty name
        /// skips nothing. The match is a case-sensitive substring search.
        /// </summary>
        private static string EnhancedStackTrace(StackTrace objStackTrace, string strSkipClassName)
		{
			int intStack;
			System.Text.StringBuilder objStringBuilder = new System.Text.StringBuilder();


			objStringBuilder.Append(Environment.NewLine);
			objStringBuilder.Append("---- Stack Trace ----");
			objStringBuilder.Append(Environment.NewLine);

			for (intStack = 0; intStack < objStackTrace.FrameCount; intStack++)
			{
				System.Diagnostics.StackFrame sf = objStackTrace.GetFrame(intStack);
				System.Reflection.MemberInfo objMethodBase = sf.GetMethod();
				if (strSkipClassName != string.Empty && objMethodBase.DeclaringType.Name.IndexOf(strSkipClassName) > -1)
				{
					//skip logger error
				}
				else
				{
					objStringBuilder.Append(StackFrameToString(sf));
				}
			}
			objStringBuilder.Append(Environment.NewLine);

			return objStringBuilder.ToString();

		} 
        #endregion
        #region EnhancedStackTrace

        private static string EnhancedStackTrace(Exception objException)
		{
			// True asks for file and line info, which is only there when .pdb files are deployed
			// with the assemblies.
			StackTrace objStackTrace = new StackTrace(objException, true);
			return EnhancedStackTrace(objStackTrace, string.Empty);
		}
		#endregion

		#region EnhancedStackTrace
		private static string EnhancedStackTrace()
		{
			StackTrace objStackTrace = new StackTrace(true);
			// Called from inside this class, so frames of this class are dropped from the trace to
			// show only the code that led here.
			return EnhancedStackTrace(objStackTrace, "ExceptionManager");
        } 
        #endregion
        #region SysInfoToString

        /// <summary>
		/// Returns a string of developer friendly tech info for reporting
		/// </summary>
		/// <returns></returns>
		public static string SysInfoToString( bool blnIncludeStackTrace )
		{
			StringBuilder objStringBuilder = new StringBuilder();
			objStringBuilder.Append("Date and Time:         ");
			objStringBuilder.Append(DateTime.Now);
			objStringBuilder.Append(Environment.NewLine);
			objStringBuilder.Append("Machine Name:          ");

			try
			{
				objStringBuilder.Append(Environment.MachineName);
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}
			objStringBuilder.Append(Environment.NewLine);

			objStringBuilder.Append("IP Address:            ");
			objStringBuilder.Append(GetCurrentIP());
			objStringBuilder.Append(Environment.NewLine);

			objStringBuilder.Append("Current User:          ");
			objStringBuilder.Append(UserIdentity());
			objStringBuilder.Append(Environment.NewLine);
			objStringBuilder.Append(Environment.NewLine);

			objStringBuilder.Append("Application Domain:    ");
			try
			{
				objStringBuilder.Append(AppDomain.CurrentDomain.FriendlyName);
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}
			objStringBuilder.Append(Environment.NewLine);

			objStringBuilder.Append("Assembly Codebase:     ");
			try
			{
				objStringBuilder.Append(ParentAssembly().CodeBase);
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}
			objStringBuilder.Append(Environment.NewLine);

			objStringBuilder.Append("Assembly Full Name:    ");
			try
			{
				objStringBuilder.Append(ParentAssembly().FullName);
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}
			objStringBuilder.Append(Environment.NewLine);

			objStringBuilder.Append("Assembly Version:      ");
			try
			{
				objStringBuilder.Append(ParentAssembly().GetName().Version.ToString());
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}
			objStringBuilder.Append(Environment.NewLine);

			objStringBuilder.Append("Assembly Build Date:   ");
			try
			{
				objStringBuilder.Append(AssemblyBuildDate(ParentAssembly(), false).ToString());
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}			
			objStringBuilder.Append(Environment.NewLine);
			objStringBuilder.Append(Environment.NewLine);

			//stack trace
			if (blnIncludeStackTrace)
				objStringBuilder.Append(EnhancedStackTrace());

			return objStringBuilder.ToString();
		}
		#endregion
		#endregion

		#region GetDefaultMore
		/// <summary>
		/// Get Details from system info plus default more value
		/// </summary>
		/// <param name="strMoreDetails"></param>
		/// <returns></returns>
		private static string GetDefaultMore(string strMoreDetails)
		{
			// Only an exactly empty string gets the default text; null is passed through as is.
			if (strMoreDetails == string.Empty)
			{
				StringBuilder objStringBuilder = new StringBuilder();
				objStringBuilder.Append(_strDefaultMore);
				objStringBuilder.Append(Environment.NewLine);
				objStringBuilder.Append(Environment.NewLine);
				objStringBuilder.Append("Basic technical information follows: " + Environment.NewLine);
				objStringBuilder.Append("---" + Environment.NewLine);
				objStringBuilder.Append(SysInfoToString(true));
				return objStringBuilder.ToString();
			}
			else
				return strMoreDetails;
		}
		#endregion


		#region ExceptionToString
		/// <summary>
		/// Inner exceptions are written first, recursively, so the innermost error appears at the
		/// top of the report. System info is repeated once for each level of nesting.
		/// </summary>
		private static string ExceptionToString(Exception objException)
		{
			StringBuilder objStringBuilder = new StringBuilder();
			if (objException.InnerException != null)
			{
				//get inner exceptions
				objStringBuilder.Append("(Inner Exception)");
				objStringBuilder.Append(Environment.NewLine);
				objStringBuilder.Append(ExceptionToString(objException.InnerException));
				objStringBuilder.Append(Environment.NewLine);
				objStringBuilder.Append("(Outer Exception)");
				objStringBuilder.Append(Environment.NewLine);
			}

			//internal info
			objStringBuilder.Append(SysInfoToString(false));

			//exception
			objStringBuilder.Append("Exception Source:      ");
			try
			{
				objStringBuilder.Append(objException.Source);
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}
			objStringBuilder.Append(Environment.NewLine);

			objStringBuilder.Append("Exception Type:        ");
			try
			{
				objStringBuilder.Append(objException.GetType().FullName);
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}
			objStringBuilder.Append(Environment.NewLine);

			objStringBuilder.Append("Exception Message:     ");
			try
			{
				objStringBuilder.Append(objException.Message);
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}
			objStringBuilder.Append(Environment.NewLine);

			objStringBuilder.Append("Exception Target Site: ");
			try
			{
				// TargetSite is null for exceptions that were never thrown; the resulting
				// NullReferenceException message is written in place of the name.
				objStringBuilder.Append(objException.TargetSite.Name);
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}
			objStringBuilder.Append(Environment.NewLine);

			//stack trace
			try
			{
				string strStackTrace = EnhancedStackTrace(objException);
				objStringBuilder.Append(strStackTrace);
			}
			catch (Exception e)
			{
				objStringBuilder.Append(e.Message);
			}
			objStringBuilder.Append(Environment.NewLine);
			return objStringBuilder.ToString();
		}
		#endregion

		#region ExceptionToMore
		private static string ExceptionToMore(Exception objException)
		{
			StringBuilder objStringBuilder = new StringBuilder();

			//building additionle details
			objStringBuilder.Append("Detailed technical information follows: " + Environment.NewLine);
			objStringBuilder.Append("---" + Environment.NewLine);
			string strMoreDetails = ExceptionToString(objException);
			objStringBuilder.Append(strMoreDetails);
			return objStringBuilder.ToString();
		}
		#endregion

		#region ProcessStrings
		/// <summary>
		/// Has no body, so all three strings reach the form as passed in.
		/// </summary>
		private static void ProcessStrings(ref string strWhatHappened, ref string strHowUserAffected, ref string strMoreDetails)
		{
		}
		#endregion

		#region ShowDialogInternal
		/// <summary>
		/// Process all conditions and design for the dialog.  Show the form and return dialog result.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="strWhatHappened"></param>
		/// <param name="strWhereHappened"></param>
		/// <param name="strMoreDetails"></param>
		/// <param name="buttons"></param>
		/// <param name="icon"></param>
		/// <param name="defaultButton"></param>
		/// <returns></returns>
		private static DialogResult ShowDialogInternal(string source, string strWhatHappened, string strWhereHappened, string strMoreDetails,
													   MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{
			ProcessStrings(ref strWhatHappened, ref strWhereHappened, ref strMoreDetails);
			OBDELIXErrorForm frm = new OBDELIXErrorForm();

			if (source == string.Empty)
				frm.Text = "Error";
			else
				frm.Text = "Error: " + source;

			frm.ErrorBox.Text = strWhatHappened;
			frm.ScopeBox.Text = strWhereHappened;
			frm.txtMore.Text = strMoreDetails;

			switch (buttons)
			{
				case MessageBoxButtons.AbortRetryIgnore:
					frm.btn1.Text = "&Abort";
					frm.btn2.Text = "&Retry";
					frm.btn3.Text = "&Ignore";
					// The Accept and Cancel buttons set here may be replaced below by the
					// defaultButton switch, which runs afterwards and overrides AcceptButton.
					frm.AcceptButton = frm.btn2;
					frm.CancelButton = frm.btn3;
					break;
				case MessageBoxButtons.OK:
					frm.btn3.Text = "OK";
					frm.btn2.Visible = false;
					frm.btn1.Visible = false;
					frm.AcceptButton = frm.btn3;
					break;
				case MessageBoxButtons.OKCancel:
					// For OKCancel the third button reads Cancel; DoError passes Button3 as
					// default, so pressing Enter chooses Cancel and rethrows.
					frm.btn3.Text = "Cancel";
					frm.btn2.Text = "Continue";
					frm.btn1.Visible = false;
					frm.AcceptButton = frm.btn2;
					frm.CancelButton = frm.btn3;
					break;
				case MessageBoxButtons.RetryCancel:
					frm.btn3.Text = "Cancel";
					frm.btn2.Text = "&Retry";
					frm.btn1.Visible = false;
					frm.AcceptButton = frm.btn2;
					frm.CancelButton = frm.btn3;
					break;
				case MessageBoxButtons.YesNo:
					frm.btn3.Text = "&No";
					frm.btn2.Text = "&Yes";
					frm.btn1.Visible = false;
					break;
				case MessageBoxButtons.YesNoCancel:
					frm.btn3.Text = "Cancel";
					frm.btn2.Text = "&No";
					frm.btn1.Text = "&Yes";
					frm.CancelButton = frm.btn3;
					break;
			}

			switch (icon)
			{
				case MessageBoxIcon.Error:
					frm.PictureBox1.Image = SystemIcons.Error.ToBitmap();
					break;
				case MessageBoxIcon.Warning:
					frm.PictureBox1.Image = SystemIcons.Exclamation.ToBitmap();
					break;
				case MessageBoxIcon.Information:
					frm.PictureBox1.Image = SystemIcons.Information.ToBitmap();
					break;
				case MessageBoxIcon.Question:
					frm.PictureBox1.Image = SystemIcons.Question.ToBitmap();
					break;
				default:
					frm.PictureBox1.Image = SystemIcons.Error.ToBitmap();
					break;
			}

			switch (defaultButton)
			{
				case UserErrorDefaultButton.Button1:
					frm.AcceptButton = frm.btn1;
					frm.btn1.TabIndex = 0;
					break;
				case UserErrorDefaultButton.Button2:
					frm.AcceptButton = frm.btn2;
					frm.btn2.TabIndex = 0;
					break;
				case UserErrorDefaultButton.Button3:
					frm.AcceptButton = frm.btn3;
					frm.btn3.TabIndex = 0;
					break;
			}

			// The returned DialogResult depends on the DialogResult set on each button in the form
			// itself, not on the captions set here.
			return frm.ShowDialog();
		}
		#endregion
		#endregion
		#region ShowDialog
		/// <summary>
		/// Show the user error dialog with a warning icon and an OK button.
		/// </summary>
		/// <param name="strWhatHappened"></param>
		/// <param name="strWhereHappened"></param>
		/// <returns></returns>
		public static DialogResult ShowDialog(string strWhatHappened, string strWhereHappened)
		{
			try
			{
				return ShowDialogInternal(string.Empty, strWhatHappened, strWhereHappened, "", 
					MessageBoxButtons.OK, MessageBoxIcon.Warning, UserErrorDefaultButton.Default);
			}
			catch
			{
				// Abort is returned when the form itself cannot be shown, so callers get a result
				// that is neither OK nor Cancel.
				return DialogResult.Abort;
			}
		}
		/// <summary>
		/// Show the user error dialog with the details of the exception.
		/// </summary>
		/// <param name="strWhatHappened"></param>
		/// <param name="strWhereHappened"></param>
		/// <param name="objException"></param>
		/// <param name="buttons"></param>
		/// <param name="icon"></param>
		/// <param name="defaultButton"></param>
		/// <returns></returns>
		public static DialogResult ShowDialog(string strWhatHappened, string strWhereHappened,
			Exception objException, MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{

			try
			{
				_strExceptionType = objException.GetType().FullName;

				string source = string.Empty;
				// The inner exception's Source is used for the title only when the outer one has
				// none; otherwise the title shows no source at all.
				if (objException.Source == string.Empty || objException.Source == null)
				{
					if (objException.InnerException != null)
						source = objException.InnerException.Source;
				}
				return ShowDialogInternal(source, strWhatHappened, strWhereHappened, ExceptionToMore(objException), buttons, icon, defaultButton);
			}
			catch
			{
				return DialogResult.Abort;
			}
		}
		/// <summary>
		/// Show the user error dialog with the additional technical details.
		/// </summary>
		public static DialogResult ShowDialog(string strWhatHappened, string strWhereHappened, string strMoreDetails,
			MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{
			try
			{
				return ShowDialogInternal(string.Empty, strWhatHappened, strWhereHappened, strMoreDetails, buttons, icon, defaultButton);
			}
			catch
			{
				return DialogResult.Abort;
			}
		}
		#endregion
		#region private utility methods

		#endregion
	}
}
