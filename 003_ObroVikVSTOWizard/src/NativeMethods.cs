using System;
using System.Windows.Forms;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    /// The wizard's helpers: the string helpers are the design library's (Globals), with the
    /// last-index search only the wizard uses; the error report; the COM constants of the service
    /// provider.
    /// </summary>
    internal class NativeMethods : ObroVik.VSTO.Design.Globals
    {
        public static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        public static readonly Guid IID_IServiceProvider = new Guid("6D5140C1-7436-11CE-8034-00AA006009FA");
        public static readonly Guid IID_IObjectWithSite = new Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352");
        public const int E_NOINTERFACE = unchecked((int)0x80004002);

        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        public static bool Failed(int hr)
        {
            return hr < 0;
        }

        public static int LastIndexOfADXString(string source, string str)
        {
            return ADXCultureInfo.CompareInfo.LastIndexOf(source, str, System.Globalization.CompareOptions.IgnoreCase);
        }

        /// <summary>
        /// Shows the product's error dialog for an exception of the wizard (or of the package).
        /// </summary>
        public static void DoError(object sender, Exception e)
        {
            string message;
            if (sender is ADXVSTOWizard)
                message = "Error occured in the code of ObroVik 2009 for VSTO Wizard library. See 'Details' section to get more detailed information about the error.";
            else
                message = "Error occured in the code of ObroVik 2009 for VSTO Package library. See 'Details' section to get more detailed information about the error.";
            ADXExceptionManager.ShowDialog(string.Format("{0} error: the wizard has fired an exception. ", sender.GetType().FullName), message, e, MessageBoxButtons.OK, MessageBoxIcon.Error, ADXExceptionManager.UserErrorDefaultButton.Default);
        }

        /// <summary>
        /// The HKCU key under which Office loads the VSTO add-ins of the host (the host's key of
        /// add-ins for an empty progId).
        /// </summary>
        public static string GetVSTORegKey(ADXOfficeHostApp app, string progId)
        {
            string host;
            switch (app)
            {
                case ADXOfficeHostApp.ohaExcel: host = @"Office\Excel"; break;
                case ADXOfficeHostApp.ohaWord: host = @"Office\Word"; break;
                case ADXOfficeHostApp.ohaOutlook: host = @"Office\Outlook"; break;
                case ADXOfficeHostApp.ohaPowerPoint: host = @"Office\PowerPoint"; break;
                case ADXOfficeHostApp.ohaProject: host = @"Office\MS Project"; break;
                case ADXOfficeHostApp.ohaInfoPath: host = @"Office\InfoPath"; break;
                case ADXOfficeHostApp.ohaVisio: host = "Visio"; break;
                default: throw new ArgumentException("No VSTO add-ins for " + app + ".");
            }
            return @"Software\Microsoft\" + host + @"\Addins\" + progId;
        }
    }
}
