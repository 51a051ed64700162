using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    /// The Visual Studio package of the wizards: it loads when a solution is open and carries out
    /// the Publish command of its command set, which opens the publish dialog (DeployForm) for the
    /// add-in project selected in Solution Explorer. Dialogs it opens belong to the IDE's main window.
    /// </summary>
    [Guid(GuidList.guidVSTOPackagePkgString)]
    [ComVisible(true)]
    [ADXRegisterAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    public sealed class ADXVSTOPackage : IVsPackage, IOleCommandTarget, IWin32Window
    {
        /// <summary>The Publish command in the package's command set.</summary>
        public const int cmdidPublish = 0x0100;
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int OLECMDERR_E_NOTSUPPORTED = unchecked((int)0x80040100);

        private ServiceProvider serviceProvider = null;

        public ADXVSTOPackage()
        {
        }

        public IntPtr Handle
        {
            get { return DTE.MainWindow.HWnd; }
        }

        private DTE DTE
        {
            get { return (DTE)serviceProvider.GetService(typeof(DTE)); }
        }

        /// <summary>Visual Studio hands the package its service provider once, after creating it.</summary>
        public int SetSite(IOleServiceProvider psp)
        {
            serviceProvider = new ServiceProvider(psp);
            return 0;
        }

        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (pguidCmdGroup != GuidList.guidVSTOPackageCmdSet)
                return OLECMDERR_E_NOTSUPPORTED;
            for (int i = 0; i < cCmds; i++)
                if (prgCmds[i].cmdID == cmdidPublish)
                    prgCmds[i].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);
            return 0;
        }

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (pguidCmdGroup != GuidList.guidVSTOPackageCmdSet || nCmdID != cmdidPublish)
                return OLECMDERR_E_NOTSUPPORTED;
            PublishCommand(this, EventArgs.Empty);
            return 0;
        }

        /// <summary>
        /// Sets what the publish dialog shows from the add-in's primary output (examined in a
        /// domain of its own), then lets the dialog load the project's publish settings.
        /// </summary>
        private void PublishCommand(object sender, EventArgs e)
        {
            try
            {
                DTE dte = DTE;
                Project project = dte.SelectedItems.Item(1).Project;
                if (project == null)
                    throw new ApplicationException("Please select an add-in project in the Solution Explorer.");
                string outputPath = Convert.ToString(project.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value);
                string primaryOutput = Path.Combine(Path.Combine(Path.GetDirectoryName(project.FullName), outputPath), Convert.ToString(project.Properties.Item("OutputFileName").Value));
                string processor = string.Empty, version = string.Empty, publicToken = string.Empty, culture = string.Empty,
                    dependencies = string.Empty, appName = string.Empty, publisher = string.Empty;
                int apps = 0;
                RegistrationRunner.Examine(false, primaryOutput, (int)Handle, ref processor, ref version, ref publicToken, ref culture, ref dependencies, ref appName, ref publisher, ref apps);
                using (DeployForm form = new DeployForm())
                {
                    form.Package = this;
                    form.Processor = processor;
                    form.Version = version;
                    form.PublicToken = publicToken;
                    form.Culture = culture;
                    form.Dependencies = dependencies;
                    form.ApplicationName = appName;
                    form.Publisher = publisher;
                    form.SupportedApps = apps;
                    form.ApplicationManifest = Path.GetFileNameWithoutExtension(primaryOutput);
                    form.DeploymentManifest = project.Name;
                    form.DTEVersion = dte.RegistryRoot;
                    form.LoadData(project, primaryOutput);
                    form.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                NativeMethods.DoError(this, ex);
            }
        }

        public int QueryClose(out int pfCanClose)
        {
            pfCanClose = 1;
            return 0;
        }

        public int Close()
        {
            if (serviceProvider != null)
                serviceProvider.Dispose();
            return 0;
        }

        public int GetAutomationObject(string pszPropName, out object ppDisp)
        {
            ppDisp = null;
            return E_NOTIMPL;
        }

        public int CreateTool(ref Guid rguidPersistenceSlot)
        {
            return E_NOTIMPL;
        }

        public int ResetDefaults(uint grfFlags)
        {
            return 0;
        }

        public int GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage)
        {
            return E_NOTIMPL;
        }
    }
}
