/*
 * Builds and publishes a ClickOnce deployment of an add-in project from a Windows Forms dialog.
 * The host fills the public properties and then calls LoadData, which reads the options saved for
 * the current version from the project's ".publish" XML file and lists the files of any existing
 * application manifest. Populate copies the build output and helper files into Publish\<version>.
 * Publish then rewrites the launcher config, can generate a bootstrapper, and creates or updates
 * the application and deployment manifests, signing each with the chosen certificate. The handlers
 * share an updating flag, which mutes change tracking while code fills controls, and three change
 * flags, which decide when the options file is rewritten on a version switch or on close.
 */
namespace ObroVik.VSTO.Wizard {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.IO;
    using System.Windows.Forms;
    using EnvDTE;
    using Microsoft.Win32.SafeHandles;
    using System.Xml;
    using MMU = Microsoft.Build.Tasks.Deployment.ManifestUtilities;

    /// <summary>
    /// Keeps the publish state in fields and in the read-only text boxes behind several public
    /// properties. The host must set Version, ApplicationManifest, DeploymentManifest and the other
    /// identity properties before LoadData, because LoadData builds folder names, the default
    /// provider URL and the version list from them.
    /// </summary>
    public class DeployForm : Form, IWin32Window {
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TextBox tbAppManifest;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TextBox tbDeplManifest;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.TextBox tbPublicToken;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbCulture;
        private System.Windows.Forms.TextBox tbProcessor;
        private System.Windows.Forms.Button btnPrepare;
        private System.Windows.Forms.ComboBox cmbPermissions;
        private System.Windows.Forms.DataGridView dataGrid;
        private System.Data.DataSet dsFiles;
        private System.Data.DataTable tblFiles;
        private System.Data.DataColumn dataColumn1;
        private System.Data.DataColumn dataColumn2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripProgressBar progressBar;
        private System.Windows.Forms.ToolStripStatusLabel slPublishDir;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox tbCertificate;
        private System.Windows.Forms.Button btnOpenPfx;
        private System.Windows.Forms.Button btnNewPfx;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox tbProviderURL;
        private System.Windows.Forms.Button btnPublish;
        private string dependencies;
        private Label label1;
        private Label label2;
        private Label label10;
        private Label label9;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem deleteFileToolStripMenuItem;
        private DataColumn dataColumn3;
        private OpenFileDialog openPfxDialog;
        private MaskedTextBox tbPassword;
        private SaveFileDialog savePfxDialog;
        private Label label14;
        private TextBox tbPublisher;
        private Button btnPreferences;
        private Button btnDeleteFile;
        private Panel panel5;
        private Panel panel7;
        private Label label8;
        private ComboBox CmbVersions;
        private Button btnPrerequisites;
        private TextBox tbMinVersion;
        private Label label15;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Used as the owner window of both certificate file dialogs, and its Handle is passed to
        /// RegistrationRunner.Examine during Populate, so it must be set before either button is
        /// used.
        /// </summary>
        private ADXVSTOPackage   package     = null;
        private Project           project     = null;
        /// <summary>
        /// Path of the built add-in assembly. Populate treats its folder as the source tree to
        /// copy, and LoadData uses its file name without extension in the dialog title.
        /// </summary>
        private string           primaryOutput       = string.Empty;
        /// <summary>
        /// Folder that holds the project file. Both the "&lt;project&gt;.publish" options file and
        /// the Publish folder live here.
        /// </summary>
        private string            projectLocation     = string.Empty;
        private string            applicationName     = string.Empty;
        /// <summary>
        /// Root of all publish output: it holds the deployment manifest, the optional setup.exe and
        /// one subfolder per version, named after Version.
        /// </summary>
        private string            publishDir          = string.Empty;
        /// <summary>
        /// Publish uses its last three characters to choose where the bootstrapper packages are
        /// found, and it is handed on to the prerequisites dialog.
        /// </summary>
        private string            dteVersion          = string.Empty;
        private DataGridViewTextBoxColumn fileNameDataGridViewTextBoxColumn;
        private DataGridViewComboBoxColumn typeDataGridViewTextBoxColumn;
        /// <summary>
        /// True while code, not the user, fills controls or rebuilds the file table. The
        /// TextChanged handlers then do not mark options as changed, and RowsRemoved does not
        /// refresh the buttons for each removed row.
        /// </summary>
        private bool              updating            = false;
        /// <summary>
        /// Set when the certificate path or password is edited by the user; any of the three change
        /// flags makes closing the form or switching versions write the options file.
        /// </summary>
        private bool              certDataChanged     = false;
        private bool              preferencesChanged  = false;
        private bool              prerequisitesChanged = false;
        /// <summary>
        /// Created in LoadData. It supplies the "HashedKey" resource string used to encrypt and
        /// decrypt the certificate password, so options can only be loaded or saved after LoadData
        /// has run.
        /// </summary>
        private ResourceManager   resources           = null;
        /// <summary>
        /// Launcher preferences for the selected version. They are read from and written to the
        /// options file, edited through the preferences dialog, and reset to these defaults before
        /// another version's options are loaded.
        /// </summary>
        private bool              showGUI             = true;
        private bool              showErrors          = true;
        /// <summary>
        /// Backing store of the Version property: a plain string, not a control, despite its
        /// prefix.
        /// </summary>
        private string            tbVersion           = string.Empty;
        /// <summary>
        /// Version set by the host when LoadData ran; the Populate button is enabled only while the
        /// selected version equals it.
        /// </summary>
        private string            initialVersion      = string.Empty;
        private string            supportUrl          = string.Empty;
        private bool              runAfterInstalling  = false;
        private bool              generateLogFile     = false;
        /// <summary>
        /// Written as a decimal number into the supportedApps element of the launcher config.
        /// </summary>
        private int               supportedApps       = 0;
        /// <summary>
        /// Whether Publish generates a bootstrapper; it also needs at least one prerequisite in
        /// prerequisitesList.
        /// </summary>
        private bool              createPrerequisites = true; 
        private bool              installFromVendor   = false;
        /// <summary>
        /// Prerequisite product code mapped to its display name. Being a SortedList, it writes and
        /// passes the products in code order.
        /// </summary>
        private SortedList prerequisitesList = new SortedList();
        /// <summary>
        /// Position of the last mouse-down in the grid. The right-click handler shows the context
        /// menu there, because MouseDown is raised before CellMouseClick.
        /// </summary>
        private int x_click   = 0;
        private int y_click   = 0;

        public DeployForm() {
            InitializeComponent();
        }

        #region Dispose
        /// <summary>
        /// Disposes the designer container, which owns the context menu created with it, and then
        /// the form itself.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. The grid is bound to table "Table1" of dsFiles, which has three
        /// non-null columns: File Name (read-only), Type, and a hidden Full Path column that
        /// DeleteFile reads. The Type column offers EntryPoint, File, AppIcon and COMLibrary. The
        /// Delete button and the context menu item share one Click handler. The progress bar starts
        /// hidden, and each long operation sets its maximum.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager formResources = new System.ComponentModel.ComponentResourceManager(typeof(DeployForm));
            this.btnClose = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.CmbVersions = new System.Windows.Forms.ComboBox();
            this.tbPublisher = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tbCulture = new System.Windows.Forms.TextBox();
            this.tbProcessor = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tbPublicToken = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.tbDeplManifest = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbAppManifest = new System.Windows.Forms.TextBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.btnPrepare = new System.Windows.Forms.Button();
            this.cmbPermissions = new System.Windows.Forms.ComboBox();
            this.dataGrid = new System.Windows.Forms.DataGridView();
            this.fileNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.typeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dsFiles = new System.Data.DataSet();
            this.tblFiles = new System.Data.DataTable();
            this.dataColumn1 = new System.Data.DataColumn();
            this.dataColumn2 = new System.Data.DataColumn();
            this.dataColumn3 = new System.Data.DataColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.slPublishDir = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.label11 = new System.Windows.Forms.Label();
            this.tbCertificate = new System.Windows.Forms.TextBox();
            this.btnOpenPfx = new System.Windows.Forms.Button();
            this.btnNewPfx = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.tbProviderURL = new System.Windows.Forms.TextBox();
            this.btnPublish = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openPfxDialog = new System.Windows.Forms.OpenFileDialog();
            this.tbPassword = new System.Windows.Forms.MaskedTextBox();
            this.savePfxDialog = new System.Windows.Forms.SaveFileDialog();
            this.btnPreferences = new System.Windows.Forms.Button();
            this.btnDeleteFile = new System.Windows.Forms.Button();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.label8 = new System.Windows.Forms.Label();
            this.btnPrerequisites = new System.Windows.Forms.Button();
            this.tbMinVersion = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsFiles)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tblFiles)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(448, 540);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 18;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.CmbVersions);
            this.panel2.Controls.Add(this.tbPublisher);
            this.panel2.Controls.Add(this.label14);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.tbCulture);
            this.panel2.Controls.Add(this.tbProcessor);
            this.panel2.Controls.Add(this.label7);
            this.panel2.Controls.Add(this.label6);
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.tbPublicToken);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Controls.Add(this.tbDeplManifest);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.tbAppManifest);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(534, 140);
            this.panel2.TabIndex = 0;
            // 
            // CmbVersions
            // 
            this.CmbVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CmbVersions.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.CmbVersions.FormattingEnabled = true;
            this.CmbVersions.Location = new System.Drawing.Point(418, 111);
            this.CmbVersions.Name = "CmbVersions";
            this.CmbVersions.Size = new System.Drawing.Size(103, 21);
            this.CmbVersions.Sorted = true;
            this.CmbVersions.TabIndex = 15;
            this.CmbVersions.SelectedIndexChanged += new System.EventHandler(this.CmbVersions_SelectedIndexChanged);
            // 
            // tbPublisher
            // 
            this.tbPublisher.Location = new System.Drawing.Point(141, 28);
            this.tbPublisher.Name = "tbPublisher";
            this.tbPublisher.ReadOnly = true;
            this.tbPublisher.Size = new System.Drawing.Size(380, 21);
            this.tbPublisher.TabIndex = 3;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(13, 33);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(50, 13);
            this.label14.TabIndex = 2;
            this.label14.Text = "Publisher";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.792453F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(51, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "General";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 57);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(103, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Application manifest";
            // 
            // tbCulture
            // 
            this.tbCulture.Location = new System.Drawing.Point(418, 84);
            this.tbCulture.Name = "tbCulture";
            this.tbCulture.ReadOnly = true;
            this.tbCulture.Size = new System.Drawing.Size(103, 21);
            this.tbCulture.TabIndex = 13;
            // 
            // tbProcessor
            // 
            this.tbProcessor.Location = new System.Drawing.Point(418, 57);
            this.tbProcessor.Name = "tbProcessor";
            this.tbProcessor.ReadOnly = true;
            this.tbProcessor.Size = new System.Drawing.Size(103, 21);
            this.tbProcessor.TabIndex = 11;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 110);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(84, 13);
            this.label7.TabIndex = 8;
            this.label7.Text = "Public key token";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(350, 83);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(42, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "Culture";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(350, 57);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(54, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Processor";
            // 
            // tbPublicToken
            // 
            this.tbPublicToken.Location = new System.Drawing.Point(141, 111);
            this.tbPublicToken.Name = "tbPublicToken";
            this.tbPublicToken.ReadOnly = true;
            this.tbPublicToken.Size = new System.Drawing.Size(179, 21);
            this.tbPublicToken.TabIndex = 9;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(350, 110);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(42, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "Version";
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel3.Location = new System.Drawing.Point(67, 18);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(457, 1);
            this.panel3.TabIndex = 1;
            // 
            // tbDeplManifest
            // 
            this.tbDeplManifest.Location = new System.Drawing.Point(141, 84);
            this.tbDeplManifest.Name = "tbDeplManifest";
            this.tbDeplManifest.ReadOnly = true;
            this.tbDeplManifest.Size = new System.Drawing.Size(179, 21);
            this.tbDeplManifest.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 84);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(108, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Deployment manifest";
            // 
            // tbAppManifest
            // 
            this.tbAppManifest.Location = new System.Drawing.Point(141, 57);
            this.tbAppManifest.Name = "tbAppManifest";
            this.tbAppManifest.ReadOnly = true;
            this.tbAppManifest.Size = new System.Drawing.Size(179, 21);
            this.tbAppManifest.TabIndex = 5;
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel4.Location = new System.Drawing.Point(108, 160);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(419, 1);
            this.panel4.TabIndex = 2;
            // 
            // btnPrepare
            // 
            this.btnPrepare.Location = new System.Drawing.Point(405, 174);
            this.btnPrepare.Name = "btnPrepare";
            this.btnPrepare.Size = new System.Drawing.Size(120, 23);
            this.btnPrepare.TabIndex = 16;
            this.btnPrepare.Text = "Populate";
            this.btnPrepare.UseVisualStyleBackColor = true;
            this.btnPrepare.Click += new System.EventHandler(this.btnPrepare_Click);
            // 
            // cmbPermissions
            // 
            this.cmbPermissions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPermissions.FormattingEnabled = true;
            this.cmbPermissions.Items.AddRange(new object[] {
            "FullTrust",
            "LocalIntranet",
            "Internet"});
            this.cmbPermissions.Location = new System.Drawing.Point(464, 245);
            this.cmbPermissions.Name = "cmbPermissions";
            this.cmbPermissions.Size = new System.Drawing.Size(60, 21);
            this.cmbPermissions.TabIndex = 5;
            this.cmbPermissions.Visible = false;
            this.cmbPermissions.SelectedIndexChanged += new System.EventHandler(this.cmbPermissions_SelectedIndexChanged);
            // 
            // dataGrid
            // 
            this.dataGrid.AllowUserToAddRows = false;
            this.dataGrid.AllowUserToResizeRows = false;
            this.dataGrid.AutoGenerateColumns = false;
            this.dataGrid.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 8.150944F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.fileNameDataGridViewTextBoxColumn,
            this.typeDataGridViewTextBoxColumn});
            this.dataGrid.DataMember = "Table1";
            this.dataGrid.DataSource = this.dsFiles;
            this.dataGrid.Location = new System.Drawing.Point(16, 177);
            this.dataGrid.MultiSelect = false;
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.RowHeadersVisible = false;
            this.dataGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGrid.Size = new System.Drawing.Size(373, 164);
            this.dataGrid.TabIndex = 3;
            this.dataGrid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGrid_MouseDown);
            this.dataGrid.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGrid_UserDeletingRow);
            this.dataGrid.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGrid_CellMouseClick);
            this.dataGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGrid_CellClick);
            this.dataGrid.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dataGrid_RowsRemoved);
            // 
            // fileNameDataGridViewTextBoxColumn
            // 
            this.fileNameDataGridViewTextBoxColumn.DataPropertyName = "File Name";
            this.fileNameDataGridViewTextBoxColumn.HeaderText = "File Name";
            this.fileNameDataGridViewTextBoxColumn.Name = "fileNameDataGridViewTextBoxColumn";
            this.fileNameDataGridViewTextBoxColumn.ReadOnly = true;
            this.fileNameDataGridViewTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.fileNameDataGridViewTextBoxColumn.Width = 245;
            // 
            // typeDataGridViewTextBoxColumn
            // 
            this.typeDataGridViewTextBoxColumn.DataPropertyName = "Type";
            this.typeDataGridViewTextBoxColumn.HeaderText = "Type";
            this.typeDataGridViewTextBoxColumn.Items.AddRange(new object[] {
            "EntryPoint",
            "File",
            "AppIcon",
            "COMLibrary"});
            this.typeDataGridViewTextBoxColumn.Name = "typeDataGridViewTextBoxColumn";
            this.typeDataGridViewTextBoxColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.typeDataGridViewTextBoxColumn.Width = 105;
            // 
            // dsFiles
            // 
            this.dsFiles.DataSetName = "NewDataSet";
            this.dsFiles.Tables.AddRange(new System.Data.DataTable[] {
            this.tblFiles});
            // 
            // tblFiles
            // 
            this.tblFiles.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumn1,
            this.dataColumn2,
            this.dataColumn3});
            this.tblFiles.Locale = new System.Globalization.CultureInfo("");
            this.tblFiles.TableName = "Table1";
            // 
            // dataColumn1
            // 
            this.dataColumn1.AllowDBNull = false;
            this.dataColumn1.ColumnName = "File Name";
            this.dataColumn1.DefaultValue = "";
            this.dataColumn1.ReadOnly = true;
            // 
            // dataColumn2
            // 
            this.dataColumn2.AllowDBNull = false;
            this.dataColumn2.ColumnName = "Type";
            this.dataColumn2.DefaultValue = "";
            // 
            // dataColumn3
            // 
            this.dataColumn3.AllowDBNull = false;
            this.dataColumn3.ColumnMapping = System.Data.MappingType.Hidden;
            this.dataColumn3.ColumnName = "Full Path";
            this.dataColumn3.DefaultValue = "";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel1.Location = new System.Drawing.Point(109, 447);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(415, 1);
            this.panel1.TabIndex = 9;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.slPublishDir,
            this.progressBar});
            this.statusStrip1.Location = new System.Drawing.Point(0, 577);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(534, 25);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.Stretch = false;
            this.statusStrip1.TabIndex = 19;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // slPublishDir
            // 
            this.slPublishDir.AutoSize = false;
            this.slPublishDir.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.slPublishDir.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.slPublishDir.Name = "slPublishDir";
            this.slPublishDir.Size = new System.Drawing.Size(350, 20);
            this.slPublishDir.Text = "Publish directory: ";
            this.slPublishDir.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressBar
            // 
            this.progressBar.Maximum = 10;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(100, 19);
            this.progressBar.Step = 1;
            this.progressBar.Visible = false;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(13, 466);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(118, 13);
            this.label11.TabIndex = 10;
            this.label11.Text = "Sign with certificate file";
            // 
            // tbCertificate
            // 
            this.tbCertificate.Location = new System.Drawing.Point(152, 466);
            this.tbCertificate.Name = "tbCertificate";
            this.tbCertificate.Size = new System.Drawing.Size(256, 21);
            this.tbCertificate.TabIndex = 11;
            this.tbCertificate.TextChanged += new System.EventHandler(this.tbCertificate_TextChanged);
            // 
            // btnOpenPfx
            // 
            this.btnOpenPfx.Location = new System.Drawing.Point(414, 464);
            this.btnOpenPfx.Name = "btnOpenPfx";
            this.btnOpenPfx.Size = new System.Drawing.Size(27, 23);
            this.btnOpenPfx.TabIndex = 12;
            this.btnOpenPfx.Text = "...";
            this.btnOpenPfx.UseVisualStyleBackColor = true;
            this.btnOpenPfx.Click += new System.EventHandler(this.btnOpenPfx_Click);
            // 
            // btnNewPfx
            // 
            this.btnNewPfx.Location = new System.Drawing.Point(447, 464);
            this.btnNewPfx.Name = "btnNewPfx";
            this.btnNewPfx.Size = new System.Drawing.Size(75, 23);
            this.btnNewPfx.TabIndex = 13;
            this.btnNewPfx.Text = "New";
            this.btnNewPfx.UseVisualStyleBackColor = true;
            this.btnNewPfx.Click += new System.EventHandler(this.btnNewPfx_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(13, 491);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(53, 13);
            this.label12.TabIndex = 14;
            this.label12.Text = "Password";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(13, 388);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(69, 13);
            this.label13.TabIndex = 6;
            this.label13.Text = "Provider URL";
            // 
            // tbProviderURL
            // 
            this.tbProviderURL.Location = new System.Drawing.Point(155, 385);
            this.tbProviderURL.Name = "tbProviderURL";
            this.tbProviderURL.Size = new System.Drawing.Size(369, 21);
            this.tbProviderURL.TabIndex = 7;
            this.tbProviderURL.TextChanged += new System.EventHandler(this.tbProviderURL_TextChanged);
            // 
            // btnPublish
            // 
            this.btnPublish.Location = new System.Drawing.Point(367, 540);
            this.btnPublish.Name = "btnPublish";
            this.btnPublish.Size = new System.Drawing.Size(75, 23);
            this.btnPublish.TabIndex = 17;
            this.btnPublish.Text = "Publish";
            this.btnPublish.UseVisualStyleBackColor = true;
            this.btnPublish.Click += new System.EventHandler(this.btnPublish_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.792453F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label10.Location = new System.Drawing.Point(13, 152);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(90, 13);
            this.label10.TabIndex = 1;
            this.label10.Text = "File population";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.792453F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label9.Location = new System.Drawing.Point(13, 439);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(94, 13);
            this.label9.TabIndex = 8;
            this.label9.Text = "Signing options";
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteFileToolStripMenuItem});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(158, 26);
            this.contextMenu.Text = "Delete File";
            // 
            // deleteFileToolStripMenuItem
            // 
            this.deleteFileToolStripMenuItem.Name = "deleteFileToolStripMenuItem";
            this.deleteFileToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.deleteFileToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.deleteFileToolStripMenuItem.Text = "Delete File";
            this.deleteFileToolStripMenuItem.Click += new System.EventHandler(this.deleteFileToolStripMenuItem_Click);
            // 
            // openPfxDialog
            // 
            this.openPfxDialog.Filter = "Cert Files (*.pfx,*.p12)|*.pfx;*.p12";
            this.openPfxDialog.RestoreDirectory = true;
            this.openPfxDialog.Title = "Open";
            // 
            // tbPassword
            // 
            this.tbPassword.Culture = new System.Globalization.CultureInfo("");
            this.tbPassword.CutCopyMaskFormat = System.Windows.Forms.MaskFormat.ExcludePromptAndLiterals;
            this.tbPassword.Location = new System.Drawing.Point(152, 491);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(169, 21);
            this.tbPassword.TabIndex = 15;
            this.tbPassword.UseSystemPasswordChar = true;
            this.tbPassword.TextChanged += new System.EventHandler(this.tbPassword_TextChanged);
            // 
            // savePfxDialog
            // 
            this.savePfxDialog.Filter = "Key File (*.pfx)|*.pfx";
            this.savePfxDialog.RestoreDirectory = true;
            this.savePfxDialog.Title = "Save As";
            // 
            // btnPreferences
            // 
            this.btnPreferences.Location = new System.Drawing.Point(13, 540);
            this.btnPreferences.Name = "btnPreferences";
            this.btnPreferences.Size = new System.Drawing.Size(102, 23);
            this.btnPreferences.TabIndex = 20;
            this.btnPreferences.Text = "Preferences";
            this.btnPreferences.UseVisualStyleBackColor = true;
            this.btnPreferences.Click += new System.EventHandler(this.btnPreferences_Click);
            // 
            // btnDeleteFile
            // 
            this.btnDeleteFile.Enabled = false;
            this.btnDeleteFile.Location = new System.Drawing.Point(405, 203);
            this.btnDeleteFile.Name = "btnDeleteFile";
            this.btnDeleteFile.Size = new System.Drawing.Size(120, 23);
            this.btnDeleteFile.TabIndex = 21;
            this.btnDeleteFile.Text = "Delete";
            this.btnDeleteFile.UseVisualStyleBackColor = true;
            this.btnDeleteFile.Click += new System.EventHandler(this.deleteFileToolStripMenuItem_Click);
            // 
            // panel5
            // 
            this.panel5.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel5.Location = new System.Drawing.Point(10, 525);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(513, 1);
            this.panel5.TabIndex = 22;
            // 
            // panel7
            // 
            this.panel7.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel7.Location = new System.Drawing.Point(134, 370);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(388, 1);
            this.panel7.TabIndex = 24;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.792453F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label8.Location = new System.Drawing.Point(12, 363);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(118, 13);
            this.label8.TabIndex = 25;
            this.label8.Text = "Deployment options";
            // 
            // btnPrerequisites
            // 
            this.btnPrerequisites.Location = new System.Drawing.Point(121, 540);
            this.btnPrerequisites.Name = "btnPrerequisites";
            this.btnPrerequisites.Size = new System.Drawing.Size(102, 23);
            this.btnPrerequisites.TabIndex = 26;
            this.btnPrerequisites.Text = "Prerequisites";
            this.btnPrerequisites.UseVisualStyleBackColor = true;
            this.btnPrerequisites.Click += new System.EventHandler(this.btnPrerequisites_Click);
            // 
            // tbMinVersion
            // 
            this.tbMinVersion.Location = new System.Drawing.Point(155, 412);
            this.tbMinVersion.Name = "tbMinVersion";
            this.tbMinVersion.Size = new System.Drawing.Size(110, 21);
            this.tbMinVersion.TabIndex = 27;
            this.tbMinVersion.TextChanged += new System.EventHandler(this.tbMinVersion_TextChanged);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(13, 415);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(128, 13);
            this.label15.TabIndex = 28;
            this.label15.Text = "Minimum required version";
            // 
            // DeployForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(534, 602);
            this.Controls.Add(this.tbMinVersion);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.btnPrerequisites);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.panel7);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.btnDeleteFile);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.btnPreferences);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.tbProviderURL);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.btnNewPfx);
            this.Controls.Add(this.btnPublish);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.tbCertificate);
            this.Controls.Add(this.btnOpenPfx);
            this.Controls.Add(this.dataGrid);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnPrepare);
            this.Controls.Add(this.cmbPermissions);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.panel4);
            this.Font = new System.Drawing.Font("Tahoma", 8.150944F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = new System.Drawing.Icon(formResources.GetStream("$this.Icon"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeployForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Publish";
            this.Shown += new System.EventHandler(this.DeployForm_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DeployForm_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DeployForm_FormClosing);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsFiles)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tblFiles)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region IWin32Window
        /// <summary>
        /// Explicit implementation that returns the form's own window handle.
        /// </summary>
        IntPtr IWin32Window.Handle {
            get { 
                return this.Handle; 
            }
        }
        #endregion

        #region X_Package
        /// <summary>
        /// Owner window and handle source for the calls that need one; see the package field.
        /// </summary>
        public ADXVSTOPackage Package {
            get {
                return package;
            }
            set {
                package = value;
            }
        }
        #endregion

        #region X_Culture
        /// <summary>
        /// Stored in a read-only text box, so the value is visible to the user.
        /// UpdateLauncherConfig writes it as the culture attribute.
        /// </summary>
        public string Culture {
            get {
                return tbCulture.Text;
            }
            set {
                tbCulture.Text = value;
            }
        }
        #endregion

        #region X_Processor
        /// <summary>
        /// Stored in a read-only text box. It is passed as "-p" to every manifest generator call
        /// and written as processorArchitecture in the launcher config.
        /// </summary>
        public string Processor {
            get {
                return tbProcessor.Text;
            }
            set {
                tbProcessor.Text = value;
            }
        }
        #endregion

        #region X_Version
        /// <summary>
        /// Version being published. It names the subfolder of publishDir and is compared with
        /// manifest and options-file versions. LoadPublishOptions reassigns it when another version
        /// is chosen in CmbVersions.
        /// </summary>
        public string Version {
            get {
                return tbVersion;
            }
            set {
                tbVersion = value;
            }
        }
        #endregion

        #region X_SupportedApps
        public int SupportedApps {
            get {
                return supportedApps;
            }
            set {
                supportedApps = value;
            }
        }
        #endregion

        #region X_PublicToken
        /// <summary>
        /// Shown in a read-only box. ReloadApplicationManifest overwrites it with the public key
        /// token of the loaded manifest's assembly identity.
        /// </summary>
        public string PublicToken {
            get {
                return tbPublicToken.Text;
            }
            set {
                tbPublicToken.Text = value;
            }
        }
        #endregion

        #region X_ApplicationManifest
        /// <summary>
        /// Base name of the application manifest: the file is "&lt;name&gt;.exe.manifest" in the
        /// version folder. It is also the launcher's assemblyIdentity, and it is the display name
        /// when ApplicationName is empty.
        /// </summary>
        public string ApplicationManifest {
            get {
                return tbAppManifest.Text;
            }
            set {
                tbAppManifest.Text = value;
            }
        }
        #endregion

        #region X_DeploymentManifest
        /// <summary>
        /// Base name of the deployment manifest "&lt;name&gt;.application" in publishDir. It also
        /// forms the default provider URL and the bootstrapper's application file.
        /// </summary>
        public string DeploymentManifest {
            get {
                return tbDeplManifest.Text;
            }
            set {
                tbDeplManifest.Text = value;
            }
        }
        #endregion

        #region X_Dependencies
        public string Dependencies {
            get {
                return dependencies;
            }
            set {
                dependencies = value;
            }
        }
        #endregion

        #region X_ApplicationName
        /// <summary>
        /// Product name. Publish refuses to run while it is empty, though the manifest helpers
        /// still fall back to ApplicationManifest or DeploymentManifest in that case.
        /// </summary>
        public string ApplicationName {
            get {
                return applicationName;
            }
            set {
                applicationName = value;
            }
        }
        #endregion

        #region X_Publisher
        /// <summary>
        /// Stored in a read-only box. Publish stops with a warning while it is empty, and it is
        /// written as the publisher in the launcher config and the deployment manifest.
        /// </summary>
        public string Publisher {
            get {
                return tbPublisher.Text;
            }
            set {
                tbPublisher.Text = value;
            }
        }
        #endregion

        #region X_DTEVersion
        public string DTEVersion {
            get {
                return dteVersion;
            }
            set {
                dteVersion = value;
            }
        }
        #endregion

        #region LoadData
        /// <summary>
        /// Must be called once, after the properties are set and before the form is used. It loads
        /// the saved options and the existing manifest for the current version. updating stays true
        /// for the whole call, so the filled controls do not count as user edits, and the finally
        /// block resets the progress bar and refreshes the buttons even when a step throws.
        /// </summary>
        public void LoadData(Project project, string primaryOutput) {
            try {
                updating        = true;
                resources       = new ResourceManager(typeof(ADXVSTOWizard));

                this.project        = project;
                // Captured before LoadPublishOptions runs, because switching versions later
                // changes Version, while Populate must stay tied to the version the host passed
                // in.
                initialVersion      = Version;
                this.primaryOutput      = primaryOutput;
                projectLocation     = Path.GetDirectoryName(project.FileName);
                publishDir          = Path.Combine(projectLocation, "Publish");
                // For example, a primaryOutput ending in "MyAddin.dll" turns the title "Publish"
                // into "Publish (MyAddin)".
                this.Text           = this.Text + " (" + Path.GetFileNameWithoutExtension(primaryOutput) + ")";
                // The combo is created hidden and no code here changes its selection afterwards,
                // so index 0, "FullTrust", is the trust level that Publish passes as -TrustLevel.
                cmbPermissions.SelectedIndex = 0;

                slPublishDir.Text += @".\Publish\" + Version;

                // Default provider URL: a localhost address ending in
                // "<DeploymentManifest>/<DeploymentManifest>.application". A providerURL saved in
                // the options file replaces it in the next step.
                tbProviderURL.Text = @"http://localhost/" + DeploymentManifest + @"/" + DeploymentManifest + ".application";
                // The current version is listed first. The combo is sorted, and LoadPublishOptions
                // adds the other saved versions and then selects this one.
                this.CmbVersions.Items.Add(Version);
                // A broken options file is reported but does not stop the folders and manifest
                // from loading.
                try {
                    LoadPublishOptions(Path.Combine(projectLocation, project.Name + ".publish"), Version, false);
                } catch(Exception ex) {
                    MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Creates the publish root and the version folder on first use, so Populate and
                // Publish can assume both exist.
                if (!Directory.Exists(publishDir)) Directory.CreateDirectory(publishDir);
                if (Directory.Exists(publishDir)) {
                    string versDir = Path.Combine(publishDir, Version);
                    if (!Directory.Exists(versDir)) Directory.CreateDirectory(versDir);
                    string appManifestPath = Path.Combine(versDir, ApplicationManifest + ".exe.manifest");
                    if (File.Exists(appManifestPath)) {
                        this.ReloadApplicationManifest(appManifestPath);
                    }
                }
            } finally {
                updating = false;
                progressBar.Value = 0;
                UpdatePublishButton();
                UpdateDeleteButton();
                this.btnPrepare.Select();
            }
        }
        #endregion

		#region btnPrepare_Click
		/// <summary>
		/// Fills the version folder from the current build and rebuilds the file table from what
		/// the folder then holds. It requires that the primary output reports the same version as
		/// Version, otherwise nothing is copied. Any exception, including a missing secman.dll, is
		/// shown in a message box, and the files copied up to that point stay in place.
		/// </summary>
		private void btnPrepare_Click(object sender, System.EventArgs e) {
            string versionINFO      = string.Empty;
            string primVersionINFO  = string.Empty;
			string prodInstallerINFO= string.Empty;
			string satInstallerINFO = string.Empty;
			string satURL           = string.Empty;
			string comlibListINFO   = string.Empty;
            string casPolicyDLL     = string.Empty;
            
            try {
                updating            = true;
                progressBar.Value   = 0;
                // Four steps follow, each adding one to the progress bar.
                progressBar.Maximum = 4;
                progressBar.Visible = true;
                
                int comDllCount = 0;
                string versDir = Path.Combine(publishDir, Version);
			    // Examine fills the ref strings from the primary output. This method reads only
			    // primVersionINFO, compared with Version below, and comlibListINFO, a
			    // semicolon-separated list of COM library paths.
			    RegistrationRunner.Examine(true, primaryOutput, (int)package.Handle, ref versionINFO, ref primVersionINFO, ref satInstallerINFO, ref satURL, ref comlibListINFO, ref prodInstallerINFO, ref casPolicyDLL, ref comDllCount);
                
                if (NativeMethods.CompareADXStrings(primVersionINFO, Version)) {
                    bool winIEpolicy = false;
                    SortedList copiedFiles = new SortedList();
                    progressBar.Value += 1;
                    string sourceDir = Path.GetDirectoryName(primaryOutput);
                    string[] srcFilesArr = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);
                    string[] dstFilesArr = Directory.GetFiles(versDir, "*", SearchOption.AllDirectories);
                    // Restores files left with a ".deploy" extension, for example
                    // versDir\MyAddin.dll.deploy becomes versDir\MyAddin.dll. Copy errors are
                    // ignored, and the finally block deletes the .deploy file even when the copy
                    // failed.
                    for (int i = 0; i < dstFilesArr.Length; i++) {
                        string ext = Path.GetExtension(dstFilesArr[i]);
                        if (NativeMethods.CompareADXStrings(ext, ".deploy")) {
                            try {
                                File.Copy(dstFilesArr[i], Path.Combine(Path.GetDirectoryName(dstFilesArr[i]), Path.GetFileNameWithoutExtension(dstFilesArr[i])), true);
                            } catch {
                            } finally {
                                try {
                                    File.Delete(dstFilesArr[i]);
                                } catch {
                                }
                            }
                        }
                    }
                    // Copies every file under the build folder and keeps its relative subfolder. A
                    // file directly in sourceDir goes to versDir itself.
                    for (int i = 0; i < srcFilesArr.Length; i++) {
                        string tgtPath = versDir, newPath = string.Empty;
                        if (!NativeMethods.CompareADXStrings(Path.GetDirectoryName(srcFilesArr[i]), sourceDir)) {
                            tgtPath = Path.GetDirectoryName(srcFilesArr[i]);
                            // Strips sourceDir and its separator. For sourceDir "C:\b" (length 4)
                            // and a file folder "C:\b\de", Substring(5, 2) gives "de", so the file
                            // lands in versDir\de.
                            tgtPath = tgtPath.Substring(sourceDir.Length + 1, tgtPath.Length - sourceDir.Length - 1);
                            tgtPath = Path.Combine(versDir, tgtPath);
                            if (!Directory.Exists(tgtPath)) Directory.CreateDirectory(tgtPath);
                        }
                        newPath = Path.Combine(tgtPath, Path.GetFileName(srcFilesArr[i]));
                        try {
                            File.Copy(srcFilesArr[i], newPath, true);
                            // Keyed by lower-cased path, so the same file reached twice, or with
                            // different casing, yields one entry, and the table below follows the
                            // sorted key order.
                            copiedFiles[newPath.ToLower()] = newPath;
                        } catch {
                        }
                    }
                    progressBar.Value += 1;
                    // Empty entries from the split, such as after a trailing ";", are skipped.
                    // Each library is copied flat into versDir under its file name.
                    string[] comlibListArray = comlibListINFO.Split(';');
                    if (comlibListArray.Length > 0) {
                        for (int i = 0; i < comlibListArray.Length; ++i) {
                            if (!String.IsNullOrEmpty(comlibListArray[i])) {
                                string newPath = Path.Combine(versDir, Path.GetFileName(comlibListArray[i]));
                                try {
                                    File.Copy(comlibListArray[i], newPath, true);
                                    copiedFiles[newPath.ToLower()] = newPath;
                                } catch {
                                }
                                // Any COM library whose path contains "SecurityManager." means
                                // secman.dll from a fixed folder under Common Program Files must
                                // ship too. If that file is absent, Populate aborts with an error.
                                if (NativeMethods.IndexOfADXString(comlibListArray[i], "SecurityManager.") != -1) {
                                    winIEpolicy = true;
                                }
                            }
                        }
                    }
                    if (winIEpolicy) {
                        string secmanPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                        secmanPath = Path.Combine(secmanPath, @"Outlook Security Manager\secman.dll");
                        if (File.Exists(secmanPath)) {
                            string newPath = Path.Combine(versDir, "secman.dll");
                            try {
                                File.Copy(secmanPath, newPath, true);
                                copiedFiles[newPath.ToLower()] = newPath;
                            } catch {
                            }
                        } else {
                            throw new ApplicationException("Can't find the 'secman.dll' file.");
                        }
                    }
                    string obrovikDir = string.Empty;
                    // The default value of a fixed AssemblyFolders key gives an install folder. If
                    // the key or value is missing, obrovikDir stays empty and no launcher or
                    // registration helper is copied.
                    using (ADXRegistry adxKey = ADXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders\ObroVik 2009 for VSTO", false)) {
                        if (adxKey.CurrentKey != null) {
                            obrovikDir = (string)adxKey.CurrentKey.GetValue(string.Empty, string.Empty);
                        }
                    }
                    if (obrovikDir != string.Empty) {
                        // GetFullPath resolves the "..", so the launcher is looked up in the
                        // Redistributables folder beside the registered folder.
                        string exePath = Path.GetFullPath(Path.Combine(obrovikDir, @"..\Redistributables\adxlauncher.exe"));
                        if (File.Exists(exePath)) {
                            string newPath = Path.Combine(versDir, "adxlauncher.exe");
                            try {
                                File.Copy(exePath, newPath, true);
                                copiedFiles[newPath.ToLower()] = newPath;
                            } catch {
                            }
                            // appconfig.xml is regenerated from scratch whenever the launcher is
                            // copied. It is not added to copiedFiles here, but the rescan of
                            // versDir below picks it up.
                            newPath = Path.Combine(versDir, "appconfig.xml");
                            CreateLauncherOptions(newPath);
                        }
                        exePath = Path.GetFullPath(Path.Combine(obrovikDir, @"..\Redistributables\adxregaddin.exe"));
                        if (File.Exists(exePath)) {
                            string newPath = Path.Combine(versDir, "adxregaddin.exe");
                            try {
                                File.Copy(exePath, newPath, true);
                                copiedFiles[newPath.ToLower()] = newPath;
                            } catch {
                            }
                        }
                    }
                    progressBar.Value += 1;
                    // Rescans versDir so the table also lists files that were already there, for
                    // example from an earlier Populate or added by hand. Entries from the copy
                    // steps are kept, so their original path casing is used.
                    dstFilesArr = Directory.GetFiles(versDir, "*", SearchOption.AllDirectories);
                    for (int i = 0; i < dstFilesArr.Length; i++) {
                        if (!copiedFiles.ContainsKey(dstFilesArr[i].ToLower())) copiedFiles[dstFilesArr[i].ToLower()] = dstFilesArr[i];
                    }
                    progressBar.Value += 1;
                    // The table is rebuilt from scratch; updating is true, so the removed rows do
                    // not trigger button refreshes one by one.
                    dsFiles.Tables[0].Rows.Clear();
                    if (copiedFiles.Count > 0) {
                        object[] row = new object[3];
                        for (int k = 0; k < copiedFiles.Count; ++k) {
                            // The hidden Full Path column gets the lower-cased key; DeleteFile
                            // later looks the file up by this value.
                            row[2] = (string)copiedFiles.GetKeyList()[k];
                            string retPath = Path.GetDirectoryName((string)copiedFiles[row[2]]);
                            if (!NativeMethods.CompareADXStrings(retPath, versDir)) {
                                // Files in subfolders are shown relative to the version folder:
                                // versDir\de\x.dll is displayed as ".\de\x.dll", and a file in
                                // versDir itself shows only its name.
                                retPath = retPath.Substring(versDir.Length + 1, retPath.Length - versDir.Length - 1);
                                row[0] = @".\" + Path.Combine(retPath, Path.GetFileName((string)copiedFiles.GetValueList()[k])); 
                            } else {
                                row[0] = Path.GetFileName((string)copiedFiles.GetValueList()[k]);
                            }
                            // The launcher becomes the EntryPoint and is moved to the top; every
                            // other file starts as "File" and can be retyped in the grid.
                            if (NativeMethods.CompareADXStrings((string)row[0], "adxlauncher.exe")) {
                                row[1] = "EntryPoint";
                                DataRow nRow = dsFiles.Tables[0].NewRow();
                                nRow.ItemArray = row;
                                dsFiles.Tables[0].Rows.InsertAt(nRow, 0);
                            } else {
                                row[1] = "File";
                                dsFiles.Tables[0].Rows.Add(row);
                            }
                        }
                        MessageBox.Show("The publish directory has just been updated. Please review the files.", "ObroVik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                } else {
                    throw new ApplicationException("The current version of the add-in doesn't match the application manifest.");
                }
			} catch(Exception ex) {
                MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
                updating = false;
                progressBar.Value = 0;
                progressBar.Visible = false;
                UpdatePublishButton();
                UpdateDeleteButton();
                if (dataGrid.Rows.Count > 0) {
                    dataGrid.Rows[0].Selected = true;
                    dataGrid.CurrentCell = dataGrid.Rows[0].Cells[0];
                }
            }
        }
		#endregion
        
        #region deleteFileToolStripMenuItem_Click
        /// <summary>
        /// Shared by the context menu item and the Delete button. The file is deleted from disk at
        /// once, while the manifest keeps its entry until the next Publish.
        /// </summary>
        private void deleteFileToolStripMenuItem_Click(object sender, EventArgs e) {
            if (MessageBox.Show(this, "The application manifest will not be changed until you press the 'Publish' button.\r\nWould you like to delete the item?"
                , "ObroVik", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                if (dataGrid.SelectedRows.Count > 0) {
                    // The grid row index is used as a table row index. This holds because both
                    // columns are not sortable and rows cannot be added in the grid.
                    int index = dataGrid.SelectedRows[0].Index;
                    DeleteFile(index);
                    // Removing the bound row also removes its DataRow. RowsRemoved then refreshes
                    // the buttons; UserDeletingRow is not raised for this removal, so no second
                    // prompt appears.
                    dataGrid.Rows.RemoveAt(index);
                    // The selection moves to the row above the deleted one, or to the new first
                    // row when the first row was deleted.
                    if (index > 0) {
                        dataGrid.Rows[index - 1].Selected = true;
                        dataGrid.CurrentCell = dataGrid.Rows[index - 1].Cells[0];
                    } else if (dataGrid.Rows.Count > 0) {
                        dataGrid.Rows[0].Selected = true;
                        dataGrid.CurrentCell = dataGrid.Rows[0].Cells[0];
                    }
                }
            }
        }
        #endregion

        #region dataGrid_CellMouseClick
        /// <summary>
        /// A right-click on a data row (not the header, index -1) selects only that row and opens
        /// the context menu at the point saved by dataGrid_MouseDown.
        /// </summary>
        private void dataGrid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0) {
                dataGrid.ClearSelection();
                dataGrid.Rows[e.RowIndex].Selected = true;
                contextMenu.Show(dataGrid, x_click, y_click);
            }
        }
        #endregion

        #region dataGrid_CellClick
        private void dataGrid_CellClick(object sender, DataGridViewCellEventArgs e) {
        }
        #endregion

        #region dataGrid_MouseDown
        private void dataGrid_MouseDown(object sender, MouseEventArgs e) {
            x_click = e.X; 
            y_click = e.Y;
        }
        #endregion

        #region dataGrid_RowsRemoved
        /// <summary>
        /// Skipped while updating, because bulk rebuilds refresh the buttons themselves once they
        /// finish.
        /// </summary>
        private void dataGrid_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e) {
            if (!updating) {
                UpdatePublishButton();
                UpdateDeleteButton();
            }
        }
        #endregion

        #region DeleteFile
        /// <summary>
        /// Deletes the file behind a table row. The hidden path is tried as stored, then with
        /// ".deploy" appended. If the folder that held it has no files left in it or below it, that
        /// folder is removed too; for example, deleting the only file of versDir\de removes
        /// versDir\de. Any IO error is ignored.
        /// </summary>
        private void DeleteFile(int index) {
            string location = (string)dsFiles.Tables[0].Rows[index][2];
            if (!File.Exists(location)) location += ".deploy";
            if (File.Exists(location)) {
                try {
                    File.Delete(location);
                    string parentDir = Path.GetDirectoryName(location);
                    string[] filesArr = Directory.GetFiles(parentDir, "*", SearchOption.AllDirectories);
                    if (filesArr.Length == 0) Directory.Delete(parentDir, true);
                } catch {
                }
            }
        }
        #endregion

        #region UpdatePublishButton
        /// <summary>
        /// Publish needs at least one listed file, a trust level, a provider URL and a certificate
        /// path. A password is optional, because SignManifest omits it when blank.
        /// </summary>
        private void UpdatePublishButton() {
            bool enable = dataGrid.Rows.Count > 0 && cmbPermissions.SelectedIndex >= 0 && tbProviderURL.Text != string.Empty && tbCertificate.Text != string.Empty;
            if (btnPublish.Enabled != enable) btnPublish.Enabled = enable;
        }
        #endregion

        #region UpdateDeleteButton
        private void UpdateDeleteButton() {
            bool enable = dataGrid.Rows.Count > 0;
            if (btnDeleteFile.Enabled != enable) btnDeleteFile.Enabled = enable;
        }
        #endregion

        #region dataGrid_UserDeletingRow
        /// <summary>
        /// Raised when the user presses Delete in the grid. On "Yes" the file is removed from disk
        /// unless updating, and the grid then removes the row. On "No" the deletion is cancelled.
        /// </summary>
        private void dataGrid_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e) {
            if (MessageBox.Show(this, "The application manifest will not be changed until you press the 'Publish' button.\r\nWould you like to delete the item?"
                , "ObroVik", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                if (!this.updating) {
                    DeleteFile(e.Row.Index);
                }
            } else {
                e.Cancel = true;
            }
        }
        #endregion

        #region cmbPermissions_SelectedIndexChanged
        private void cmbPermissions_SelectedIndexChanged(object sender, EventArgs e) {
            UpdatePublishButton();
        }
        #endregion

        #region tbProviderURL_TextChanged
        /// <summary>
        /// Changes made by code while updating are not counted, so only user edits cause the
        /// options to be saved.
        /// </summary>
        private void tbProviderURL_TextChanged(object sender, EventArgs e) {
            if (!updating) preferencesChanged = true;
            UpdatePublishButton();
        }
        #endregion

        #region tbCertificate_TextChanged
        /// <summary>
        /// A new certificate path clears the password, since the old password belongs to the old
        /// file. The same clearing happens when code sets the path while updating is false, which
        /// is why the path must be set before the password.
        /// </summary>
        private void tbCertificate_TextChanged(object sender, EventArgs e) {
            if (!updating) {
                certDataChanged = true;
                tbPassword.Text = string.Empty;
            }
            UpdatePublishButton();
        }
        #endregion

        #region btnOpenPfx_Click
        /// <summary>
        /// Only a confirmed dialog changes the path; its TextChanged handler then clears the
        /// password and marks the certificate data as changed.
        /// </summary>
        private void btnOpenPfx_Click(object sender, EventArgs e) {
            if (openPfxDialog.ShowDialog(package) == DialogResult.OK) {
                tbCertificate.Text = openPfxDialog.FileName;
            }
        }
        #endregion
		
        #region DeployForm_FormClosing
        /// <summary>
        /// Saves the options of the currently selected version if anything changed. A save error is
        /// shown but does not cancel the closing.
        /// </summary>
        private void DeployForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (certDataChanged || preferencesChanged || prerequisitesChanged) {
                try {
                    CreatePublishOptions(Path.Combine(projectLocation, project.Name + ".publish"));
                } catch(Exception ex) {
                    MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        #endregion

        #region tbPassword_TextChanged
        private void tbPassword_TextChanged(object sender, EventArgs e) {
            if (!updating) certDataChanged = true;
        }
        #endregion

        #region AddPublishOptions
        /// <summary>
        /// Appends the signingOptions, deploymentOptions, preferences and prerequisites sections to
        /// an application element, in the same layout as the new-file branch of
        /// CreatePublishOptions and as read by LoadPublishOptions. Text elements are skipped when
        /// empty, and flags are written as "true" or "false", which the loader compares exactly.
        /// </summary>
        private void AddPublishOptions(System.Xml.XmlDocument doc, System.Xml.XmlElement parent) {
            System.Xml.XmlElement tElem;
            System.Xml.XmlElement signingOptions = doc.CreateElement("signingOptions");
            parent.AppendChild(signingOptions);

            // The certificate path comes first so that, when loading with updating off, setting
            // the path (which clears the password box) happens before the password is restored.
            if (!string.IsNullOrEmpty(tbCertificate.Text.Trim())) {
                tElem = doc.CreateElement("certificatePath");
                tElem.AppendChild(doc.CreateTextNode(tbCertificate.Text.Trim()));
                signingOptions.AppendChild(tElem);
            }
            if (!string.IsNullOrEmpty(tbPassword.Text.Trim())) {
                 tElem = doc.CreateElement("certificatePassword");
                Crypto crypt = new Crypto(SymmProvEnum.Rijndael);
                // The password is stored encrypted with Crypto, using the HashedKey resource;
                // LoadPublishOptions decrypts it with the same key.
                tElem.AppendChild(doc.CreateTextNode(crypt.Encrypting(tbPassword.Text.Trim(), resources.GetString("HashedKey"))));
                signingOptions.AppendChild(tElem);
            }

            System.Xml.XmlElement deploymentOptions = doc.CreateElement("deploymentOptions");
            parent.AppendChild(deploymentOptions);

            if (!string.IsNullOrEmpty(tbProviderURL.Text.Trim())) {
                tElem = doc.CreateElement("providerURL");
                tElem.AppendChild(doc.CreateTextNode(tbProviderURL.Text.Trim()));
                deploymentOptions.AppendChild(tElem);
            }
            if (!string.IsNullOrEmpty(tbMinVersion.Text.Trim())) {
                tElem = doc.CreateElement("minimumVersion");
                tElem.AppendChild(doc.CreateTextNode(tbMinVersion.Text.Trim()));
                deploymentOptions.AppendChild(tElem);
            }

            tElem = doc.CreateElement("runAfterInstalling");
            tElem.AppendChild(doc.CreateTextNode((runAfterInstalling) ? "true" : "false"));
            deploymentOptions.AppendChild(tElem);

            if (!string.IsNullOrEmpty(supportUrl.Trim())) {
                tElem = doc.CreateElement("supportUrl");
                tElem.AppendChild(doc.CreateTextNode(supportUrl));
                deploymentOptions.AppendChild(tElem);
            }

            System.Xml.XmlElement preferences = doc.CreateElement("preferences");
            parent.AppendChild(preferences);

            tElem = doc.CreateElement("showErrors");
            tElem.AppendChild(doc.CreateTextNode((showErrors) ? "true" : "false"));
            preferences.AppendChild(tElem);

            tElem = doc.CreateElement("showGUI");
            tElem.AppendChild(doc.CreateTextNode((showGUI) ? "true" : "false"));
            preferences.AppendChild(tElem);

            tElem = doc.CreateElement("generateLogFile");
            tElem.AppendChild(doc.CreateTextNode((generateLogFile) ? "true" : "false"));
            preferences.AppendChild(tElem);

            System.Xml.XmlElement prerequisites = doc.CreateElement("prerequisites");
            parent.AppendChild(prerequisites);

            // Both flags are attributes of the prerequisites element; each selected product
            // becomes a child element with code and displayName attributes.
            System.Xml.XmlAttribute att = doc.CreateAttribute("createSetupProgram");
            att.Value = (createPrerequisites) ? "true" : "false";
            prerequisites.Attributes.Append(att);

            att = doc.CreateAttribute("installFromVendor");
            att.Value = (installFromVendor) ? "true" : "false";
            prerequisites.Attributes.Append(att);

            System.Xml.XmlElement product;
            for (int i = 0; i < prerequisitesList.Count; ++i) {
                product = doc.CreateElement("product");
                prerequisites.AppendChild(product);

                att = doc.CreateAttribute("code");
                att.Value = (string)prerequisitesList.GetKeyList()[i];
                product.Attributes.Append(att);

                att = doc.CreateAttribute("displayName");
                att.Value = (string)prerequisitesList.GetValueList()[i];
                product.Attributes.Append(att);
            }
        }
		#endregion

        #region CreatePublishOptions
        /// <summary>
        /// Saves the current options under the application element whose version attribute equals
        /// Version. An existing file is loaded and edited in place, and other versions' entries are
        /// kept. A missing file is written fresh with root publishConfiguration, format version
        /// 1.2. Exceptions reach the caller, which shows them.
        /// </summary>
        private void CreatePublishOptions(string fileName) {
            System.Xml.XmlTextWriter writer = null;
            
            try {
                if (File.Exists(fileName)) {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    System.Xml.XmlTextReader reader = null;
                    try {
                        reader = new System.Xml.XmlTextReader(fileName);
                        // With no resolver, external DTDs and entities referenced by the file are
                        // not fetched while loading.
                        reader.XmlResolver = null;
                        doc.Load(reader);
                    } finally {
                        if (reader != null) reader.Close();
                    }
                    
                    System.Xml.XmlElement rootElem = doc.DocumentElement;
                    if (rootElem.HasChildNodes) {
                        System.Xml.XmlNode node = null;
                        System.Xml.XmlNode appElem = null;
                        System.Xml.XmlAttribute att;
                        // Takes the first child named "application" with a matching version
                        // attribute; children without the attribute are skipped.
                        for (int j = 0; j < rootElem.ChildNodes.Count; ++j) {
                            node = rootElem.ChildNodes[j];
                            if (NativeMethods.CompareADXStrings(node.Name, "application")) {
                                att = node.Attributes["version"];
                                if (att != null) {
                                    if (NativeMethods.CompareADXStrings(att.Value, Version)) {
                                        appElem = node;
                                        break;
                                    }
                                }
                            }
                        }
                        if (appElem != null) {
                            if (appElem.HasChildNodes) {
                                // RemoveAll clears attributes as well as children, so the version
                                // attribute has to be added back before the fresh sections are
                                // appended.
                                appElem.RemoveAll();
                                att = doc.CreateAttribute("version");
                                att.Value = Version;
                                appElem.Attributes.Append(att);
                            }
                            AddPublishOptions(doc, (System.Xml.XmlElement)appElem);
                        } else {
                            System.Xml.XmlElement applElem = doc.CreateElement("application");
                            att = doc.CreateAttribute("version");
                            att.Value = Version;
                            applElem.Attributes.Append(att);
                            rootElem.AppendChild(applElem);
                            AddPublishOptions(doc, applElem);
                        }
                    } else {
                        System.Xml.XmlElement applElem = doc.CreateElement("application");
                        System.Xml.XmlAttribute att = doc.CreateAttribute("version");
                        att.Value = Version;
                        applElem.Attributes.Append(att);
                        rootElem.AppendChild(applElem);
                        AddPublishOptions(doc, applElem);
                    }
                    try {
                        writer = new System.Xml.XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                        writer.Formatting = System.Xml.Formatting.Indented;
                        doc.WriteTo(writer);
                        writer.Flush();
                    } finally {
                        if (writer != null) writer.Close();
                    }
                } else {
                    writer = new System.Xml.XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                    writer.Formatting = System.Xml.Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("publishConfiguration");
                    // Files marked "1.1" are converted by TransformPublishFormat, and a root
                    // without attributes is read as the oldest layout; this branch always writes
                    // "1.2".
                    writer.WriteAttributeString("version", "1.2");
                    writer.WriteStartElement("application");
                    writer.WriteAttributeString("version", Version);

                    writer.WriteStartElement("signingOptions");
                    if (!string.IsNullOrEmpty(tbCertificate.Text.Trim())) {
                        writer.WriteStartElement("certificatePath");
                        writer.WriteValue(tbCertificate.Text);
                        writer.WriteEndElement();
                    }
                    if (!string.IsNullOrEmpty(tbPassword.Text.Trim())) {
                        writer.WriteStartElement("certificatePassword");
                        Crypto crypt = new Crypto(SymmProvEnum.Rijndael);
                        writer.WriteValue(crypt.Encrypting(tbPassword.Text.Trim(), resources.GetString("HashedKey")));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement("deploymentOptions");
                    if (!string.IsNullOrEmpty(tbProviderURL.Text.Trim())) {
                        writer.WriteStartElement("providerURL");
                        writer.WriteValue(tbProviderURL.Text.Trim());
                        writer.WriteEndElement();
                    }
                    if (!string.IsNullOrEmpty(tbMinVersion.Text.Trim())) {
                        writer.WriteStartElement("minimumVersion");
                        writer.WriteValue(tbMinVersion.Text.Trim());
                        writer.WriteEndElement();
                    }
                    writer.WriteStartElement("runAfterInstalling");
                    writer.WriteValue((runAfterInstalling) ? "true" : "false");
                    writer.WriteEndElement();
                    if (!string.IsNullOrEmpty(supportUrl.Trim())) {
                        writer.WriteStartElement("supportUrl");
                        writer.WriteValue(supportUrl);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement("preferences");
                    writer.WriteStartElement("showErrors");
                    writer.WriteValue((showErrors) ? "true" : "false");
                    writer.WriteEndElement();
                    writer.WriteStartElement("showGUI");
                    writer.WriteValue((showGUI) ? "true" : "false");
                    writer.WriteEndElement();
                    writer.WriteStartElement("generateLogFile");
                    writer.WriteValue((generateLogFile) ? "true" : "false");
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("prerequisites");
                    writer.WriteAttributeString("createSetupProgram", (createPrerequisites) ? "true" : "false");
                    writer.WriteAttributeString("installFromVendor", (installFromVendor) ? "true" : "false");
                    for (int i = 0; i < prerequisitesList.Count; ++i) {
                        writer.WriteStartElement("product");
                        writer.WriteAttributeString("code", (string)prerequisitesList.GetKeyList()[i]);
                        writer.WriteAttributeString("displayName", (string)prerequisitesList.GetValueList()[i]);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.Flush();
                }
            } finally {
                if (writer != null) writer.Close();
            }
        }
        #endregion

        #region CreateLauncherOptions
        /// <summary>
        /// Creates the launcher configuration in the version folder, replacing any existing file.
        /// It holds the application identity and the preferences; UpdateLauncherConfig later adds
        /// the provider URL, token, supported applications and COM libraries.
        /// </summary>
        private void CreateLauncherOptions(string fileName) {
            System.Xml.XmlTextWriter writer = null;
            
            try {
                if (File.Exists(fileName)) File.Delete(fileName);
                writer = new System.Xml.XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("configuration");

                writer.WriteStartElement("application");
                // Falls back to ApplicationManifest when no product name is set, matching the
                // fallback in UpdateLauncherConfig.
                writer.WriteAttributeString("name", (ApplicationName == string.Empty) ? ApplicationManifest : ApplicationName);
                writer.WriteAttributeString("assemblyIdentity", ApplicationManifest);
                writer.WriteAttributeString("publisher", Publisher);
                writer.WriteAttributeString("version", Version);
                writer.WriteEndElement();

                writer.WriteStartElement("preferences");
                writer.WriteStartElement("showErrors");
                writer.WriteValue((showErrors) ? "true" : "false");
                writer.WriteEndElement();
                writer.WriteStartElement("showGUI");
                writer.WriteValue((showGUI) ? "true" : "false");
                writer.WriteEndElement();
                writer.WriteStartElement("generateLogFile");
                writer.WriteValue((generateLogFile) ? "true" : "false");
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.Flush();
            } finally {
                if (writer != null) writer.Close();
            }
        }
        #endregion

        #region TransformPublishFormat
        /// <summary>
        /// Converts a format 1.1 options file, where each version is an element named after it,
        /// into format 1.2 with "application" elements carrying a version attribute. The result is
        /// written back to fileName at once, so later loads see the new layout.
        /// </summary>
        private void TransformPublishFormat(string fileName, System.Xml.XmlDocument doc, System.Xml.XmlElement rootElem) {
            System.Xml.XmlNode pv = null;
            System.Xml.XmlElement elem = null;
            System.Xml.XmlAttribute attr = null;
            List<System.Xml.XmlElement> elemList = new List<System.Xml.XmlElement>();

            System.Xml.XmlNodeList elList = rootElem.ChildNodes;
            for ( int i = 0; i < elList.Count; ++i ) {
                pv = elList[i];
                elem = doc.CreateElement("application");
                attr = doc.CreateAttribute("version");
                attr.Value = pv.Name.ToLower().Replace("v", string.Empty);
                elem.Attributes.Append(attr);
                if (pv.HasChildNodes) {
                    foreach (System.Xml.XmlNode curr in pv.ChildNodes) {
                        elem.AppendChild(curr.CloneNode(true));
                    }
                }
                elemList.Add(elem);
            }
            // RemoveAll drops the root's old attributes too, so the version attribute is recreated
            // with "1.2" before the converted entries are appended.
            rootElem.RemoveAll();
            System.Xml.XmlAttribute ver = doc.CreateAttribute("version");
            ver.Value = "1.2";
            rootElem.Attributes.Append(ver);
            if (elemList.Count > 0) {
                foreach (System.Xml.XmlElement curr in elemList) {
                    rootElem.AppendChild(curr);
                }
            }
            System.Xml.XmlTextWriter writer = null;
            try {
                writer = new System.Xml.XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                doc.WriteTo(writer);
                writer.Flush();
            } finally {
                if (writer != null) writer.Close();
            }
        }
        #endregion

        #region LoadPublishOptions
        /// <summary>
        /// Loads the options saved for version ver into the controls and fields and makes ver the
        /// current Version. reload is false on the first call from LoadData, which also lists the
        /// other saved versions in CmbVersions. A root with attributes is the versioned layout, and
        /// a root without attributes is the oldest layout, which is read and then deleted. The
        /// finally block always selects Version in the combo.
        /// </summary>
        private void LoadPublishOptions(string fileName, string ver, bool reload) {
            try {
                if (File.Exists(fileName)) {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    System.Xml.XmlTextReader reader = null;
                    try {
                        reader = new System.Xml.XmlTextReader(fileName);
                        reader.XmlResolver = null;
                        doc.Load(reader);
                    } finally {
                        if (reader != null) reader.Close();
                    }
                    System.Xml.XmlElement rootElem = doc.DocumentElement;
                    if (rootElem.HasAttributes) {
                        System.Xml.XmlNode node = null;
                        System.Xml.XmlNode appElem = null;
                        // Version changes before anything else, so the version switch handler,
                        // which called with the combo text, works on the new version from here on.
                        Version = ver;
                        System.Xml.XmlAttribute vAttr = rootElem.Attributes["version"];
                        if (vAttr != null) {
                            // An old 1.1 file is rewritten on disk before reading, and rootElem is
                            // fetched again from the converted document.
                            if (NativeMethods.CompareADXStrings(vAttr.Value, "1.1")) {
                                TransformPublishFormat(fileName, doc, rootElem);
                                rootElem = doc.DocumentElement;
                            }
                        }
                        System.Xml.XmlNodeList prevList = rootElem.ChildNodes;
                        for (int j = 0; j < prevList.Count; ++j) {
                            node = prevList[j];
                            if (NativeMethods.CompareADXStrings(node.Name, "application")) {
                                vAttr = node.Attributes["version"];
                                if (vAttr != null) {
                                    if (NativeMethods.CompareADXStrings(vAttr.Value, ver)) {
                                        appElem = node;
                                    } else {
                                        // Only the first load adds the other versions, so
                                        // switching versions does not add duplicates to the combo.
                                        if (!reload) this.CmbVersions.Items.Add(vAttr.Value);
                                    }
                                }
                            }
                        }
                        if (appElem != null) {
                            System.Xml.XmlElement signingOptions = (System.Xml.XmlElement)appElem["signingOptions"];
                            if (signingOptions.HasChildNodes) {
                                prevList = signingOptions.ChildNodes;
                                for (int j = 0; j < prevList.Count; ++j) {
                                    node = prevList[j];
                                    if (node.HasChildNodes) {
                                        // On a reload updating is false, so setting
                                        // tbCertificate.Text clears tbPassword. Because the path
                                        // element is written before the password element, the
                                        // decrypted password is set afterwards and survives.
                                        if (NativeMethods.CompareADXStrings(node.Name, "certificatePath")) {
                                            tbCertificate.Text = node.FirstChild.Value.Trim();
                                        } else if (NativeMethods.CompareADXStrings(node.Name, "certificatePassword")) {
                                            Crypto crypt = new Crypto(SymmProvEnum.Rijndael);
                                            tbPassword.Text = crypt.Decrypting(node.FirstChild.Value.Trim(), resources.GetString("HashedKey"));
                                        }
                                    }
                                }
                            }
                            System.Xml.XmlElement deploymentOptions = (System.Xml.XmlElement)appElem["deploymentOptions"];
                            if (deploymentOptions.HasChildNodes) {
                                prevList = deploymentOptions.ChildNodes;
                                for (int j = 0; j < prevList.Count; ++j) {
                                    node = prevList[j];
                                    if (node.HasChildNodes) {
                                        if (NativeMethods.CompareADXStrings(node.Name, "providerURL")) {
                                            tbProviderURL.Text = node.FirstChild.Value.Trim();
                                        } else if (NativeMethods.CompareADXStrings(node.Name, "minimumVersion")) {
                                            tbMinVersion.Text = node.FirstChild.Value.Trim();
                                        } else if (NativeMethods.CompareADXStrings(node.Name, "supportURL")) {
                                            supportUrl = node.FirstChild.Value.Trim();
                                        } else if (NativeMethods.CompareADXStrings(node.Name, "runAfterInstalling")) {
                                            // Any value other than exactly "true" after trimming
                                            // reads as false.
                                            runAfterInstalling = (node.FirstChild.Value.Trim() == "true") ? true : false;
                                        }
                                    }
                                }
                            }
                            System.Xml.XmlElement preferences = (System.Xml.XmlElement)appElem["preferences"];
                            if (preferences.HasChildNodes) {
                                prevList = preferences.ChildNodes;
                                for (int j = 0; j < prevList.Count; ++j) {
                                    node = prevList[j];
                                    if (node.HasChildNodes) {
                                        if (NativeMethods.CompareADXStrings(node.Name, "showErrors")) {
                                            showErrors = (node.FirstChild.Value.Trim() == "true") ? true : false;
                                        } else if (NativeMethods.CompareADXStrings(node.Name, "showGUI")) {
                                            showGUI = (node.FirstChild.Value.Trim() == "true") ? true : false;
                                        } else if (NativeMethods.CompareADXStrings(node.Name, "generateLogFile")) {
                                            generateLogFile = (node.FirstChild.Value.Trim() == "true") ? true : false;
                                        }
                                    }
                                }
                            }
                            System.Xml.XmlElement prerequisites = (System.Xml.XmlElement)appElem["prerequisites"];
                            if (prerequisites != null) {
                                if (prerequisites.HasAttributes) {
                                    System.Xml.XmlAttribute att = prerequisites.Attributes["createSetupProgram"];
                                    if (att != null) {
                                        // createPrerequisites and installFromVendor keep their
                                        // current values when the attributes are missing.
                                        createPrerequisites = NativeMethods.CompareADXStrings(att.Value, "true");
                                    }
                                    att = prerequisites.Attributes["installFromVendor"];
                                    if (att != null) {
                                        installFromVendor = NativeMethods.CompareADXStrings(att.Value, "true");
                                    }
                                }
                                if (prerequisites.HasChildNodes) {
                                    prevList = prerequisites.ChildNodes;
                                    for (int j = 0; j < prevList.Count; ++j) {
                                        node = prevList[j];
                                        if (NativeMethods.CompareADXStrings(node.Name, "product")) {
                                            System.Xml.XmlAttribute att = node.Attributes["code"];
                                            if (att != null) {
                                                string code = att.Value.Trim();

                                                att = node.Attributes["displayName"];
                                                if (att != null) {
                                                    string val = att.Value.Trim();
                                                    // Products with an empty code or name are skipped; a
                                                    // repeated code keeps the last display name.
                                                    if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(val)) {
                                                        prerequisitesList[code] = val;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        } else {
                            // No entry exists for this version, so the entry is marked for saving
                            // and the current values are written on the next version switch or
                            // close.
                            preferencesChanged = true;
                            prerequisitesChanged = true;
                        }
                    } else {
                        // Oldest layout with no version entries: the first signingOptions,
                        // deploymentOptions and preferences elements anywhere in the file are
                        // read. The finally block deletes the file even if reading fails, and
                        // preferencesChanged makes sure it is rewritten in the versioned layout
                        // when saved.
                        try {
                            preferencesChanged = true;
                            System.Xml.XmlNode tElem;
                            System.Xml.XmlNodeList tPrev = doc.GetElementsByTagName("signingOptions");
                            if (tPrev.Count > 0) {
                                tElem = tPrev[0];
                                if (tElem.HasChildNodes) {
                                    System.Xml.XmlNode node = null;
                                    System.Xml.XmlNodeList prevList = tElem.ChildNodes;
                                    for (int j = 0; j < prevList.Count; ++j) {
                                        node = prevList[j];
                                        if (node.HasChildNodes) {
                                            if (NativeMethods.CompareADXStrings(node.Name, "certificatePath")) {
                                                tbCertificate.Text = node.FirstChild.Value.Trim();
                                            } else if (NativeMethods.CompareADXStrings(node.Name, "certificatePassword")) {
                                                Crypto crypt = new Crypto(SymmProvEnum.Rijndael);
                                                tbPassword.Text = crypt.Decrypting(node.FirstChild.Value.Trim(), resources.GetString("HashedKey"));
                                            }
                                        }
                                    }
                                }
                            }
                            tPrev = doc.GetElementsByTagName("deploymentOptions");
                            if (tPrev.Count > 0) {
                                tElem = tPrev[0];
                                if (tElem.HasChildNodes) {
                                    System.Xml.XmlNode node = null;
                                    System.Xml.XmlNodeList prevList = tElem.ChildNodes;
                                    for (int j = 0; j < prevList.Count; ++j) {
                                        node = prevList[j];
                                        if (node.HasChildNodes) {
                                            if (NativeMethods.CompareADXStrings(node.Name, "providerURL")) {
                                                tbProviderURL.Text = node.FirstChild.Value.Trim();
                                            } else if (NativeMethods.CompareADXStrings(node.Name, "minimumVersion")) {
                                                tbMinVersion.Text = node.FirstChild.Value.Trim();
                                            } else if (NativeMethods.CompareADXStrings(node.Name, "supportURL")) {
                                                supportUrl = node.FirstChild.Value.Trim();
                                            } else if (NativeMethods.CompareADXStrings(node.Name, "runAfterInstalling")) {
                                                runAfterInstalling = (node.FirstChild.Value.Trim() == "true") ? true : false;
                                            }
                                        }
                                    }
                                }
                            }
                            tPrev = doc.GetElementsByTagName("preferences");
                            if (tPrev.Count > 0) {
                                tElem = tPrev[0];
                                if (tElem.HasChildNodes) {
                                    System.Xml.XmlNode node = null;
                                    System.Xml.XmlNodeList prevList = tElem.ChildNodes;
                                    for (int j = 0; j < prevList.Count; ++j) {
                                        node = prevList[j];
                                        if (node.HasChildNodes) {
                                            if (NativeMethods.CompareADXStrings(node.Name, "showErrors")) {
                                                showErrors = (node.FirstChild.Value.Trim() == "true") ? true : false;
                                            } else if (NativeMethods.CompareADXStrings(node.Name, "showGUI")) {
                                                showGUI = (node.FirstChild.Value.Trim() == "true") ? true : false;
                                            } else if (NativeMethods.CompareADXStrings(node.Name, "generateLogFile")) {
                                                generateLogFile = (node.FirstChild.Value.Trim() == "true") ? true : false;
                                            }
                                        }
                                    }
                                }
                            }
                        } finally {
                            File.Delete(fileName);
                        }
                    }
                }
            } finally {
                // If Version is not among the items, IndexOf returns -1 and the combo shows no
                // selection.
                this.CmbVersions.SelectedIndex = this.CmbVersions.Items.IndexOf(Version);
            }
        }
		#endregion

        #region btnNewPfx_Click
        /// <summary>
        /// Creates a self-signed certificate and saves it as a PFX at the chosen path, overwriting
        /// any file there. The key container is named after the current Windows account, which
        /// CreateCertificate also uses as the certificate subject. On success the path goes into
        /// tbCertificate, which clears the password box.
        /// </summary>
        private void btnNewPfx_Click(object sender, EventArgs e) {
            if (savePfxDialog.ShowDialog(package) == DialogResult.OK) {
                FileStream fs = null;
                try {
                    CspParameters csp = new CspParameters();
                    csp.KeyNumber      = (int)KeyNumber.Signature;
                    csp.KeyContainerName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                    csp.ProviderType    = (int)CAPIBase.PROV_RSA_FULL;
                    byte[] bPfx = CreateCertificate(csp);
                    fs = new FileStream(savePfxDialog.FileName, FileMode.Create);
                    fs.Write(bPfx, 0, bPfx.Length);
                    tbCertificate.Text = savePfxDialog.FileName;
                } catch(Exception ex) {
                    MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                } finally {
                    if (fs != null) fs.Close();
                }
            }
        }

        /// <summary>
        /// Builds a self-signed certificate through CryptoAPI and returns it as PFX bytes. It opens
        /// or creates the key container, generates an exportable signature key, creates the
        /// certificate with one enhanced key usage extension, exports it, and finally deletes the
        /// container. A failing native step throws CryptographicException with the last Win32
        /// error.
        /// </summary>
        private byte[] CreateCertificate(CspParameters parameters) {
            SafeCertContextHandle context = SafeCertContextHandle.InvalidHandle;

            // Step 1.
            SafeCryptProvHandle hProvider = SafeCryptProvHandle.InvalidHandle;

            // Step 1 flags.
            uint provFlags = 0;

            // The machine key set flag is used only if the caller asked for the machine store;
            // btnNewPfx_Click does not, so the user store is used there.
            if ((parameters.Flags & CspProviderFlags.UseMachineKeyStore) != 0) {
                provFlags |= CAPIBase.CRYPT_MACHINE_KEYSET;
            }

            uint pcbData = 0;

            // Get the name of the default provider
            bool result = CAPISafe.CryptGetDefaultProvider(
                CAPIBase.PROV_RSA_FULL,
                IntPtr.Zero,
                0x00000001 /* CRYPT_MACHINE_DEFAULT */,
                null,
                ref pcbData);

            if (result) {
                StringBuilder sb = new StringBuilder();
                // One extra character of room for the terminating null.
                sb.Capacity = (int) pcbData + 1;
                result = CAPISafe.CryptGetDefaultProvider(CAPIBase.PROV_RSA_FULL, IntPtr.Zero, 0x00000001 /* CRYPT_MACHINE_DEFAULT */, sb, ref pcbData);

                // With the default CSP name, attempt to acquire a handle.
                parameters.ProviderName = sb.ToString();
            }

            if (result) {
                // Opens the existing container first. If that fails, or the provider name could
                // not be read, the next call creates a new key set.
                result = CAPI.CryptAcquireContext(ref hProvider, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, provFlags);
            }

            if (!result) {
                result = CAPI.CryptAcquireContext(ref hProvider, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, provFlags | CAPIBase.CRYPT_NEWKEYSET);
            }

            if (!result) {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }

            // Step 2.
            SafeCryptProvHandle hContext = SafeCryptProvHandle.InvalidHandle;

            // The key handle is destroyed right away; the generated key stays in the container,
            // where the certificate's key provider info points to it.
            if (!CAPISafe.CryptGenKey(hProvider, (uint)parameters.KeyNumber, 0x00000001 /* CRYPT_EXPORTABLE */, ref hContext)) {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }

            // Cleanup the key.
            CAPISafe.CryptDestroyKey(hContext);

            // Setup the CRYPT_KEY_PROV_INFO struct with all the CSP parameters.
            CAPIBase.CRYPT_KEY_PROV_INFO info = new CAPIBase.CRYPT_KEY_PROV_INFO();

            // Links the new certificate to its private key by provider name, container, provider
            // type and key spec.
            info.pwszProvName = parameters.ProviderName;
            info.pwszContainerName = parameters.KeyContainerName;
            info.dwProvType = (uint)parameters.ProviderType;
            info.dwKeySpec = (uint)parameters.KeyNumber;
            info.dwFlags = ((parameters.Flags & CspProviderFlags.UseMachineKeyStore) == CspProviderFlags.UseMachineKeyStore) ? CAPIBase.CRYPT_MACHINE_KEYSET : (uint)0;

            // Marshal contents of struct, then delete.
            SafeLocalAllocHandle pInfo = CAPI.LocalAlloc(CAPIBase.LPTR, (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_KEY_PROV_INFO)));
            Marshal.StructureToPtr(info, pInfo.DangerousGetHandle(), false);

            // Setup the CRYPT_ALGORITHM_IDENTIFIER struct with the correct algorithm.
            CAPIBase.CRYPT_ALGORITHM_IDENTIFIER algoId = new CAPIBase.CRYPT_ALGORITHM_IDENTIFIER();

            // Object identifier of the signature algorithm, passed to the self-sign call through
            // pAlgoId.
            algoId.pszObjId = "1.3.14.3.2.29";

            // Marshal, then delete.
            SafeLocalAllocHandle pAlgoId = CAPI.LocalAlloc(CAPIBase.LPTR, (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER)));
            Marshal.StructureToPtr(algoId, pAlgoId.DangerousGetHandle(), false);

            // Step 3.

            Oid capiOid = new Oid("1.3.6.1.5.5.7.3.3");
            OidCollection oids = new OidCollection();
            oids.Add(capiOid);

            // A single non-critical enhanced key usage extension holding the one OID above; its
            // encoded bytes are copied into unmanaged memory.
            X509EnhancedKeyUsageExtension eku = new X509EnhancedKeyUsageExtension(oids, false);

            CAPIBase.CERT_EXTENSION ext = new CAPIBase.CERT_EXTENSION();
            ext.fCritical = eku.Critical;
            ext.pszObjId = CAPIBase.szOID_ENHANCED_KEY_USAGE;

            ext.Value.cbData = (uint)eku.RawData.Length;
            ext.Value.pbData = Marshal.AllocHGlobal(eku.RawData.Length);
            Marshal.Copy(eku.RawData, 0, ext.Value.pbData, eku.RawData.Length);

            CAPIBase.CERT_EXTENSIONS exts = new CAPIBase.CERT_EXTENSIONS();
            exts.cExtensions = 1;

            // The extensions list holds exactly one entry, marshalled into its own block and
            // referenced by rgExtension.
            IntPtr pNext = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSION)));
            Marshal.StructureToPtr(ext, pNext, false);

            exts.rgExtension = pNext;

            IntPtr pExts = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSIONS)));
            Marshal.StructureToPtr(exts, pExts, false);

            // Fixed expiry; the time-of-day and day-of-week fields keep their default of zero.
            CAPIBase.SYSTEMTIME pEndTime = new CAPIBase.SYSTEMTIME();
            pEndTime.wYear = 2039;
            pEndTime.wMonth = 1;
            pEndTime.wDay = 2;

            IntPtr pEEndTime = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.SYSTEMTIME)));
            Marshal.StructureToPtr(pEndTime, pEEndTime, false);

            // Subject is "cn=" plus the container name, that is, the account name set by
            // btnNewPfx_Click.
            X500DistinguishedName x500 = new X500DistinguishedName("cn=" + parameters.KeyContainerName);

            unsafe {
                // fixed pins the encoded name so the pointer in subject stays valid during the
                // native call.
                fixed (byte* pb = x500.RawData) {
                    CAPIBase.CRYPTOAPI_BLOB subject = new CAPIBase.CRYPTOAPI_BLOB();
                    subject.cbData = (uint)x500.RawData.Length;
                    subject.pbData = new IntPtr(pb);

                    context = CAPIUnsafe.CertCreateSelfSignCertificate(hProvider, new IntPtr(&subject), 0, pInfo.DangerousGetHandle(), pAlgoId.DangerousGetHandle(), IntPtr.Zero, pEEndTime, pExts);
                }
            }

            // The unmanaged blocks are freed before the result is checked, so a failed self-sign
            // call does not leave them allocated.
            Marshal.FreeHGlobal(pEEndTime);
            Marshal.FreeHGlobal(pExts);
            Marshal.FreeHGlobal(pNext);
            Marshal.FreeHGlobal(ext.Value.pbData);
            Marshal.DestroyStructure(pInfo.DangerousGetHandle(), typeof(CAPIBase.CRYPT_KEY_PROV_INFO));
            pInfo.Dispose();
            Marshal.DestroyStructure(pAlgoId.DangerousGetHandle(), typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER));
            pAlgoId.Dispose();

            if (context == null || context.IsInvalid) {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }

            // Step 4.
            X509Certificate2 cert = new X509Certificate2(context.DangerousGetHandle());
            byte[] bPfx;
            // Exported without a password; the certificate context still refers to the container's
            // private key at this point.
            bPfx = new X509Certificate2Collection(cert).Export(X509ContentType.Pfx);
            context.Dispose();
            // Deletes the key container after export, leaving the key only in the returned PFX
            // bytes.
            if (!CAPI.CryptAcquireContext(ref hProvider, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, provFlags | CAPIBase.CRYPT_DELETEKEYSET)) {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }

            return bPfx;
        }
        #endregion

        #region ReloadApplicationManifest
        /// <summary>
        /// Rebuilds the file table from an application manifest on disk. Entries come from the
        /// manifest's file and assembly references, merged by lower-cased target path. The launcher
        /// is placed first as EntryPoint, the icon file is tagged AppIcon, and libraries named in
        /// appconfig.xml are tagged COMLibrary. Errors are shown, not thrown.
        /// </summary>
        private void ReloadApplicationManifest(string path) {
            try {
                // Cleared before any check, so a missing or unreadable manifest leaves an empty
                // list.
                dsFiles.Tables[0].Rows.Clear();
                if (!File.Exists(path)) return;
                MMU.Manifest mfst = MMU.ManifestReader.ReadManifest(path, true);
                if (mfst == null) return;
                if (mfst is MMU.ApplicationManifest) {
                    SortedList curList = new SortedList();
                    tbPublicToken.Text = mfst.AssemblyIdentity.PublicKeyToken;
                    MMU.FileReference fRef;
                    MMU.AssemblyReference aRef;
                    string newPath, retPath;
                    string verDir = Path.Combine(publishDir, Version);
                    string iconFile = ((MMU.ApplicationManifest)mfst).IconFile;
                    // References without a target path are skipped; a path present as both a file
                    // and an assembly reference appears once.
                    for (int i = 0; i < mfst.FileReferences.Count; ++i) {
                        fRef = mfst.FileReferences[i];
                        if (!string.IsNullOrEmpty(fRef.TargetPath)) {
                            newPath = Path.Combine(verDir, fRef.TargetPath);
                            curList[newPath.ToLower()] = newPath;
                        }
                    }
                    for (int i = 0; i < mfst.AssemblyReferences.Count; ++i) {
                        aRef = mfst.AssemblyReferences[i];
                        if (!string.IsNullOrEmpty(aRef.TargetPath)) {
                            retPath = Path.Combine(verDir, aRef.TargetPath);
                            curList[retPath.ToLower()] = retPath;
                        }
                    }
                    if (curList.Count > 0) {
                        object[] row = new object[3];
                        for (int k = 0; k < curList.Count; ++k) {
                            row[2] = curList.GetKeyList()[k];
                            retPath = Path.GetDirectoryName((string)curList[row[2]]);
                            // Same display rule as in Populate: ".\sub\name" for files in
                            // subfolders, only the name for files directly in the version folder.
                            if (!NativeMethods.CompareADXStrings(retPath, verDir)) {
                                retPath = retPath.Substring(verDir.Length + 1, retPath.Length - verDir.Length - 1);
                                row[0] = @".\" + Path.Combine(retPath, Path.GetFileName((string)curList.GetValueList()[k])); 
                            } else {
                                row[0] = Path.GetFileName((string)curList.GetValueList()[k]);
                            }
                            if (NativeMethods.CompareADXStrings((string)row[0], "adxlauncher.exe")) {
                                row[1] = "EntryPoint";
                                DataRow nRow = dsFiles.Tables[0].NewRow();
                                nRow.ItemArray = row;
                                dsFiles.Tables[0].Rows.InsertAt(nRow, 0);
                            } else {
                                // A row is tagged AppIcon when its display name contains the
                                // manifest's icon file name anywhere, not only when equal.
                                if (iconFile != string.Empty && NativeMethods.IndexOfADXString((string)row[0], iconFile) != -1)
                                    row[1] = "AppIcon";
                                else
                                    row[1] = "File";
                                dsFiles.Tables[0].Rows.Add(row);
                            }
                        }
                        // Entries under registerForComInterop in the launcher config are display
                        // names as written by UpdateLauncherConfig, such as ".\de\x.dll", so they
                        // compare directly with the File Name column.
                        ArrayList comlibList = GetCOMLibraries(Path.GetDirectoryName(path));
                        if (comlibList.Count > 0) {
                            string curPath;
                            for (int k = 0; k < dsFiles.Tables[0].Rows.Count; ++k) {
                                curPath = (string)dsFiles.Tables[0].Rows[k][0];
                                for (int i = 0; i < comlibList.Count; ++i) {
                                    if (NativeMethods.CompareADXStrings(curPath, (string)comlibList[i])) {
                                        dsFiles.Tables[0].Rows[k][1] = "COMLibrary";
                                    }
                                }
                            }
                        }
                    }
                }
            } catch(Exception ex) {
                MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region SignManifest
        /// <summary>
        /// Runs the generator's -Sign command on the given manifest with the certificate file; the
        /// password is passed only when the box is not blank. Every caller treats 0 as success.
        /// </summary>
        private int SignManifest(string manifestPath) {
            int retVal = 0;
            if (string.IsNullOrEmpty(tbPassword.Text.Trim())) {
                retVal = ADXClickOnceGenerator.Run(new string[] {
                    "-Sign", manifestPath,
                    "-CertFile", tbCertificate.Text
                    });
            } else {
                retVal = ADXClickOnceGenerator.Run(new string[] {
                    "-Sign", manifestPath,
                    "-CertFile", tbCertificate.Text,
                    "-Password", tbPassword.Text.Trim()
                    });
            }
            return retVal;
        }
        #endregion

        #region UpdateDeploymentManifest
        /// <summary>
        /// Creates or updates publishDir\&lt;DeploymentManifest&gt;.application so it points at the
        /// version's application manifest, then signs it. It returns true only when both the
        /// generator and the signing return 0, and then adds two steps to the progress bar.
        /// </summary>
        private bool UpdateDeploymentManifest(string appManifest) {
            string depPath = Path.Combine(publishDir, DeploymentManifest + ".application");
            int retVal = 0;
            if (File.Exists(depPath)) {
                retVal = ADXClickOnceGenerator.Run(new string[] {
                    "-Update", depPath,
                    "-AppManifest", appManifest,
                    "-AppCodeBase", Version + @"\" + ApplicationManifest + ".exe.manifest",
                    "-ProviderUrl", tbProviderURL.Text.Trim(),
                    "-Name", (ApplicationName == string.Empty) ? DeploymentManifest : ApplicationName,
                    "-p", tbProcessor.Text,
                    "-Install", "true",
                    "-Version", Version,
                    "-MinVersion", (tbMinVersion.Text.Trim() == string.Empty) ? "none" : tbMinVersion.Text.Trim(),
                    "-Publisher", Publisher,
                    "-SupportUrl", (supportUrl == string.Empty) ? "<empty>" : supportUrl,
                    "-RunAfterInstalling", "yes"
                    });
                if (retVal == 0) {
                    progressBar.Value += 1;
                    if (SignManifest(depPath) == 0) {
                        updating = true;
                        try {
                            progressBar.Value += 1;
                        } finally {
                            updating = false;
                            UpdatePublishButton();
                        }
                        return true;
                    }
                }
            } else {
                // No deployment manifest yet, so one is created with -New Deployment and -ToFile,
                // using the same settings as the update branch.
                retVal = ADXClickOnceGenerator.Run(new string[] {
                    "-New", "Deployment",
                    "-AppManifest", appManifest,
                    "-AppCodeBase", Version + @"\" + ApplicationManifest + ".exe.manifest",
                    "-ProviderUrl", tbProviderURL.Text.Trim(),
                    "-ToFile", depPath,
                    "-Name", (ApplicationName == string.Empty) ? DeploymentManifest : ApplicationName,
                    "-p", tbProcessor.Text,
                    "-Install", "true",
                    "-Version", Version,
                    "-MinVersion", (tbMinVersion.Text.Trim() == string.Empty) ? "none" : tbMinVersion.Text.Trim(),
                    "-Publisher", Publisher,
                    "-SupportUrl", (supportUrl == string.Empty) ? "<empty>" : supportUrl,
                    "-RunAfterInstalling", "yes"
                    });
                if (retVal == 0) {
                    progressBar.Value += 1;
                    if (SignManifest(depPath) == 0) {
                        updating = true;
                        try {
                            progressBar.Value += 1;
                        } finally {
                            updating = false;
                            UpdatePublishButton();
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region btnPublish_Click
        /// <summary>
        /// Publishes the selected version. It checks the publisher and product name, collects the
        /// icon and COM libraries from the table, and rewrites the launcher config; if that fails,
        /// it stops. It then clears stray folders and the old setup.exe, optionally builds a
        /// bootstrapper, creates or updates and signs the application manifest, reloads the table
        /// from it and finally updates the deployment manifest.
        /// </summary>
        private void btnPublish_Click(object sender, EventArgs e) {
            try {
                progressBar.Value   = 0;
                // Five steps on the update path: one here, one after the manifest update, one
                // after signing and two in UpdateDeploymentManifest.
                progressBar.Maximum = 5;
                progressBar.Visible = true;

                if (Publisher == string.Empty) {
                    MessageBox.Show("Please set the 'AssemblyCompany' attribute in the AssemblyInfo file of the project.", "ObroVik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (ApplicationName == string.Empty) {
                    MessageBox.Show("Please set the 'AssemblyProduct' attribute in the AssemblyInfo file of the project.", "ObroVik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                string verDir = Path.Combine(publishDir, Version);
                string appManifest = Path.Combine(verDir, ApplicationManifest + ".exe.manifest");
                progressBar.Value += 1;
                object[] row;
                string iconFile = string.Empty, comlibList = string.Empty;
                // Only the first AppIcon row is used, with a leading ".\" removed, so
                // ".\res\app.ico" becomes "res\app.ico". COM libraries are joined with ";" and
                // keep their display names.
                for (int i = 0; i < dsFiles.Tables[0].Rows.Count; ++i) {
                    row = dsFiles.Tables[0].Rows[i].ItemArray;
                    if (NativeMethods.CompareADXStrings((string)row[1], "AppIcon")) {
                        if (iconFile == string.Empty) {
                            iconFile = (string)row[0];
                            if (iconFile.IndexOf(@".\") == 0) iconFile = iconFile.Substring(2);
                        }
                    } else if (NativeMethods.CompareADXStrings((string)row[1], "COMLibrary")) {
                        if (comlibList != string.Empty) comlibList += ";";
                        comlibList += ((string)row[0]);
                    }
                }
                if (UpdateLauncherConfig(verDir, comlibList)) {
                    bool stop = false;
                    string[] verDirs = Directory.GetDirectories(publishDir, @"*.*.*", SearchOption.TopDirectoryOnly);
                    string[] dirs = Directory.GetDirectories(publishDir, @"*", SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < dirs.Length; ++i) {
                        try {
                            for (int j = 0; j < verDirs.Length; ++j) {
                                if (NativeMethods.CompareADXStrings(verDirs[j], dirs[i])) {
                                    stop = true;
                                    break;
                                }
                            }
                            if (!stop) Directory.Delete(dirs[i], true);
                        } catch {
                        } finally {
                            stop = false;
                        }
                    }
                    // The old setup.exe is removed first, so the folder holds one only if a
                    // bootstrapper is generated again below.
                    if (File.Exists(Path.Combine(publishDir, "setup.exe"))) {
                        try {
                            File.Delete(Path.Combine(publishDir, "setup.exe"));
                        } catch {
                        }
                    }
                    if (createPrerequisites && prerequisitesList.Count > 0) {
                        try {
                            Microsoft.Build.Utilities.TaskItem[] prerequisitesItems = new Microsoft.Build.Utilities.TaskItem[prerequisitesList.Count];
                            Microsoft.Build.Tasks.GenerateBootstrapper bootstrap = new Microsoft.Build.Tasks.GenerateBootstrapper();
                            bootstrap.ApplicationName = ApplicationName;
                            bootstrap.ApplicationFile = DeploymentManifest + @".application";
                            // The bootstrapper URL is the provider URL with the ".application"
                            // file name removed, leaving its folder, for example
                            // ".../MyAddin/MyAddin.application" becomes ".../MyAddin/". It is also
                            // used as the components URL.
                            bootstrap.ApplicationUrl = tbProviderURL.Text.Trim().Replace(DeploymentManifest + ".application", string.Empty);

                            for (int i = 0; i < prerequisitesList.Count; ++i) {
                                prerequisitesItems[i] = new Microsoft.Build.Utilities.TaskItem((string)prerequisitesList.GetKeyList()[i]);
                            }
                            bootstrap.BootstrapperItems = prerequisitesItems;

                            // Keeps the last three characters of DTEVersion. "9.0" takes the
                            // package root from the Windows SDK install folder; any other value
                            // uses the .NET Framework SDK root.
                            string ver = DTEVersion.Remove(0, DTEVersion.Length - 3);
                            if (NativeMethods.CompareADXStrings(ver, "9.0")) {
                                using (ADXRegistry adxKey = ADXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows", false)) {
                                    if (adxKey.CurrentKey != null) {
                                        string instRoot = (string)adxKey.CurrentKey.GetValue(@"CurrentInstallFolder", string.Empty);
                                        bootstrap.Path = Path.Combine(instRoot, @"BootStrapper");
                                    }
                                }
                            } else {
                                using (ADXRegistry adxKey = ADXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false)) {
                                    if (adxKey.CurrentKey != null) {
                                        string instRoot = (string)adxKey.CurrentKey.GetValue(@"sdkInstallRootv2.0", string.Empty);
                                        bootstrap.Path = Path.Combine(instRoot, @"BootStrapper");
                                    }
                                }
                            }
                            // With installFromVendor, packages are fetched from their vendor sites
                            // and not copied; otherwise they are copied next to setup.exe and
                            // referenced relative to it.
                            if (installFromVendor) {
                                bootstrap.ComponentsLocation = Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.HomeSite.ToString();
                                bootstrap.CopyComponents = false;
                            } else {
                                bootstrap.ComponentsLocation = Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Relative.ToString();
                                bootstrap.CopyComponents = true;
                            }
                            bootstrap.ComponentsUrl = bootstrap.ApplicationUrl;
                            bootstrap.SupportUrl = supportUrl.Trim();
                            bootstrap.OutputPath = publishDir;
                            // A bootstrapper error is shown, but publishing the manifests
                            // continues.
                            bootstrap.Execute();
                        } catch(Exception ex) {
                            MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    if (File.Exists(appManifest)) {
                        // Existing manifest: it is regenerated from the files now in the version
                        // folder, then signed and reloaded into the table before the deployment
                        // manifest is updated.
                        if (ADXClickOnceGenerator.Run(new string[] {
                            "-Update", appManifest,
                            "-FromDirectory", verDir,
                            "-Name", (ApplicationName == string.Empty) ? ApplicationManifest : ApplicationName,
                            "-p", tbProcessor.Text,
                            "-TrustLevel", cmbPermissions.Text,
                            "-Version", Version,
                            "-IconFile", (iconFile == string.Empty) ? "<empty>" : iconFile
                            }) == 0) {
                            progressBar.Value += 1;
                            if (SignManifest(appManifest) == 0) {
                                updating = true;
                                try {
                                    progressBar.Value += 1;
                                    ReloadApplicationManifest(appManifest);
                                } finally {
                                    updating = false;
                                    UpdatePublishButton();
                                }
                                if (UpdateDeploymentManifest(appManifest)) {
                                    MessageBox.Show("The '" + ApplicationName + "' project has been published successfully.", "ObroVik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                        }
                    } else {
                        // No manifest yet: it is created from the version folder. This path adds
                        // no progress steps of its own before UpdateDeploymentManifest.
                        if (ADXClickOnceGenerator.Run(new string[] {
                            "-New", "Application",
                            "-FromDirectory", verDir,
                            "-ToFile", appManifest,
                            "-Name", (ApplicationName == string.Empty) ? ApplicationManifest : ApplicationName,
                            "-p", tbProcessor.Text,
                            "-TrustLevel", cmbPermissions.Text,
                            "-Version", Version,
                            "-IconFile", (iconFile == string.Empty) ? "<empty>" : iconFile
                            }) == 0) {
                           if (SignManifest(appManifest) == 0) {
                                updating = true;
                                try {
                                    ReloadApplicationManifest(appManifest);
                                } finally {
                                    updating = false;
                                    UpdatePublishButton();
                                }
                                if (UpdateDeploymentManifest(appManifest)) {
                                    MessageBox.Show("The '" + ApplicationName + "' project has been published successfully.", "ObroVik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                        }
                    }
                }
            } finally {
                // Always resets and hides the progress bar, including on the early returns for a
                // missing publisher or product name.
                progressBar.Value   = 0;
                progressBar.Visible = false;
            }
        }
        #endregion
        
        #region AddinDomainAdapter
        /// <summary>
        /// Derives from MarshalByRefObject so that an instance created in FileChecker's separate
        /// AppDomain is called through a proxy, and the files it loads stay in that domain.
        /// </summary>
        internal class AddinDomainAdapter : MarshalByRefObject {
            [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
            private static extern IntPtr LoadLibraryEx([MarshalAs(UnmanagedType.LPWStr)]string strFileName, IntPtr hFile, int ulFlags);

            [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
            public static extern bool FreeLibrary(IntPtr hModule);

            public AddinDomainAdapter() {
            }

            /// <summary>
            /// Returns 1 if the file loads as a reflection-only assembly, 2 if it loads only as a
            /// native module. Any other failure gives 0.
            /// </summary>
            public int GetFileType(string filePath) {
                int retVal = 0;
                try {
                    Assembly asm = Assembly.ReflectionOnlyLoadFrom(filePath);
                    if (asm != null) retVal = 1;
                } catch {
                    try {
                        // The module is freed at once; only whether it could be loaded matters for
                        // the result.
                        IntPtr hModule = LoadLibraryEx(filePath, IntPtr.Zero, 0x00000002 /* LOAD_LIBRARY_AS_DATAFILE */);
                        if (hModule != IntPtr.Zero) {
                            FreeLibrary(hModule);
                            retVal = 2;
                        }
                    } catch {
                    }
                }
                return retVal;
            }
        }
        #endregion

        #region FileChecker
        /// <summary>
        /// Classifies files inside a new AppDomain. Call Initialize with the folder, Run once per
        /// file, and Unload at the end; Unload detaches the resolve handler and discards the domain
        /// together with everything loaded into it.
        /// </summary>
        internal class FileChecker {
            AppDomain newDomain    = null;
            AddinDomainAdapter po = null;
            AppDomain currentDomain = null;

            public void Initialize(string dirPath) {
                // A fresh GUID keeps each domain's name unique.
                string name = "ADXLauncher: " + Guid.NewGuid().ToString();
                AppDomainSetup ads = new AppDomainSetup();
                ads.ShadowCopyFiles = "false";
                ads.ApplicationBase = dirPath;
                currentDomain = AppDomain.CurrentDomain;
                // While attached, every assembly lookup that the current domain cannot satisfy is
                // answered with the assembly that holds FileChecker.
                currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
                // The domain's base folder is the version folder, so lookups made in the new
                // domain start there.
                newDomain = AppDomain.CreateDomain(name, null, ads);
                if (newDomain == null) throw new ApplicationException("Unable to create an instance of the AppDomain class.");
                po = newDomain.CreateInstanceFromAndUnwrap(
                    Assembly.GetAssembly(typeof(AddinDomainAdapter)).Location,
                    typeof(AddinDomainAdapter).FullName) as AddinDomainAdapter;
                if (po == null) throw new ApplicationException("Unable to create proxy for the ADXPrimaryOutput class.");
            }

            public void Unload() {
                if (currentDomain != null) currentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
                if (newDomain != null) AppDomain.Unload(newDomain);
            }

            public int Run(string filePath) {
                // Gives 0, meaning no entry, when Initialize has not created the proxy.
                if (po != null) return po.GetFileType(filePath);
                return 0;
            }

            public static Assembly AssemblyResolveEventHandler (Object sender, ResolveEventArgs args) {
                return typeof(FileChecker).Assembly;
            }
        }
        #endregion
        
        #region DeployForm_Shown
        /// <summary>
        /// Sets the initial enabled state of both buttons once the form is first shown.
        /// </summary>
        private void DeployForm_Shown(object sender, EventArgs e) {
            UpdatePublishButton();
            UpdateDeleteButton();
        }
        #endregion
        
        #region GetCOMLibraries
        /// <summary>
        /// Reads the names under application/registerForComInterop from appconfig.xml in fileDir,
        /// or from appconfig.xml.deploy if the plain file is missing. Both "assembly" and "dll"
        /// entries go into the same list. Any read or parse failure returns whatever was collected
        /// so far, possibly an empty list.
        /// </summary>
        private ArrayList GetCOMLibraries(string fileDir) {
            ArrayList list = new ArrayList();
            string path = Path.Combine(fileDir, "appconfig.xml");
            if (!File.Exists(path)) path += ".deploy";
            if (File.Exists(path)) {
                try {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    System.Xml.XmlTextReader reader = null;
                    try {
                        reader = new System.Xml.XmlTextReader(path);
                        reader.XmlResolver = null;
                        doc.Load(reader);
                    } finally {
                        if (reader != null) reader.Close();
                    }
                    System.Xml.XmlElement rootElem = doc.DocumentElement;
                    if (rootElem != null) {
                        System.Xml.XmlElement appElem = (System.Xml.XmlElement)rootElem["application"];
                        if (appElem != null) {
                            if (appElem.HasChildNodes) {
                                System.Xml.XmlElement citemEl = (System.Xml.XmlElement)appElem["registerForComInterop"];
                                if (citemEl.HasChildNodes) {
                                    System.Xml.XmlElement elem;
                                    for (int i = 0; i < citemEl.ChildNodes.Count; ++i) {
                                        elem = (System.Xml.XmlElement)citemEl.ChildNodes[i];
                                        if (NativeMethods.CompareADXStrings(elem.Name, "assembly")) {
                                            list.Add(elem.FirstChild.Value.Trim());
                                        } else if (NativeMethods.CompareADXStrings(elem.Name, "dll")) {
                                            list.Add(elem.FirstChild.Value.Trim());
                                        }
                                    }
                                }
                            }
                        }
                    }
                } catch {
                }
            }
            return list;
        }
        #endregion

        #region UpdateLauncherConfig
        /// <summary>
        /// Rewrites the application and preferences sections of the launcher config in the version
        /// folder from the current state and the given COM libraries. It returns false only when
        /// reading or writing the file fails. Token and COM classification errors are shown but
        /// still let it save. If neither appconfig.xml nor its .deploy copy exists, it writes
        /// nothing and returns true.
        /// </summary>
        private bool UpdateLauncherConfig(string appDir, string comlibList) {
            try {
                string fileName = Path.Combine(appDir, "appconfig.xml");
                if (!File.Exists(fileName)) fileName += ".deploy";
                if (File.Exists(fileName)) {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    System.Xml.XmlTextReader reader = null;
                    try {
                        reader = new System.Xml.XmlTextReader(fileName);
                        reader.XmlResolver = null;
                        doc.Load(reader);
                    } finally {
                        if (reader != null) reader.Close();
                    }
                    
                    System.Xml.XmlElement appElem = null;
                    // Uses the first application element anywhere in the document, or appends one
                    // to the root if there is none.
                    System.Xml.XmlNodeList appsElem = doc.GetElementsByTagName("application");
                    if (appsElem.Count > 0) {
                        appElem = appsElem[0] as System.Xml.XmlElement;
                    } else {
                        System.Xml.XmlElement rootElem = doc.DocumentElement;
                        if (rootElem != null) {
                            appElem = doc.CreateElement("application");
                            rootElem.AppendChild(appElem);
                        }
                    }
                    
                    if (appElem != null) {
                        // RemoveAll drops the old attributes and children, including any previous
                        // supportedApps and registerForComInterop, so the section is rebuilt from
                        // scratch.
                        appElem.RemoveAll();
                        System.Xml.XmlAttribute att = doc.CreateAttribute("name");
                        att.Value = (ApplicationName == string.Empty) ? ApplicationManifest : ApplicationName;
                        appElem.Attributes.Append(att);
                        att = doc.CreateAttribute("assemblyIdentity");
                        att.Value = ApplicationManifest;
                        appElem.Attributes.Append(att);
                        att = doc.CreateAttribute("publisher");
                        att.Value = Publisher;
                        appElem.Attributes.Append(att);
                        att = doc.CreateAttribute("version");
                        att.Value = Version;
                        appElem.Attributes.Append(att);
                        att = doc.CreateAttribute("providerUrl");
                        att.Value = tbProviderURL.Text.Trim();
                        appElem.Attributes.Append(att);
                        att = doc.CreateAttribute("minimumVersion");
                        att.Value = tbMinVersion.Text.Trim();
                        appElem.Attributes.Append(att);
                        att = doc.CreateAttribute("culture");
                        att.Value = Culture;
                        appElem.Attributes.Append(att);
                        // Writes and signs a throwaway manifest with the same certificate only to
                        // read back the public key token it gets. The token is stored as
                        // publicKeyToken, and the temporary file is removed in every case.
                        string tempPath = Path.Combine(appDir, "temp.exe.manifest");
                        try {
                            MMU.Manifest m = new MMU.ApplicationManifest();
                            m.AssemblyIdentity = new MMU.AssemblyIdentity("Temp");
                            m.EntryPoint = new MMU.AssemblyReference(Path.Combine(appDir, "adxlauncher.exe"));
                            MMU.ManifestWriter.WriteManifest(m, tempPath);
                            if (SignManifest(tempPath) == 0) {
                                MMU.Manifest m2 = MMU.ManifestReader.ReadManifest(tempPath, true);
                                att = doc.CreateAttribute("publicKeyToken");
                                att.Value = m2.AssemblyIdentity.PublicKeyToken;
                                appElem.Attributes.Append(att);
                            } else
                                throw new ApplicationException("Can't sign the temporary application manifest. The application may work incorrectly.");
                        } catch (Exception ex) {
                            MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        } finally {
                            if (File.Exists(tempPath)) {
                                try {
                                    File.Delete(tempPath);
                                } catch {
                                }
                            }
                        }
                        att = doc.CreateAttribute("processorArchitecture");
                        att.Value = tbProcessor.Text.Trim();
                        appElem.Attributes.Append(att);
                        System.Xml.XmlElement sElem = doc.CreateElement("supportedApps");
                        sElem.AppendChild(doc.CreateTextNode(this.SupportedApps.ToString()));
                        appElem.AppendChild(sElem);
                        FileChecker fc = null;
                        try {
                            int fileType = 0;
                            System.Xml.XmlElement cElem = doc.CreateElement("registerForComInterop");
                            fc = new FileChecker();
                            fc.Initialize(appDir);
                            appElem.AppendChild(cElem);
                            // Each library path is resolved against the version folder, so
                            // ".\de\x.dll" becomes appDir\de\x.dll. The trimmed display name is
                            // stored as the entry text, which ReloadApplicationManifest later
                            // compares against.
                            string[] comlibs = comlibList.Split(';');
                            for (int i = 0; i < comlibs.Length; ++i) {
                                if (!string.IsNullOrEmpty(comlibs[i].Trim())) {
                                    string filePath = Path.GetFullPath(Path.Combine(appDir, comlibs[i].Trim()));
                                    fileType = fc.Run(filePath);
                                    // 1 means a managed assembly and 2 a native DLL. A 0 result
                                    // adds no entry.
                                    if (fileType == 1) {
                                        sElem = doc.CreateElement("assembly");
                                        sElem.AppendChild(doc.CreateTextNode(comlibs[i].Trim()));
                                        cElem.AppendChild(sElem);
                                    } else if (fileType == 2) {
                                        sElem = doc.CreateElement("dll");
                                        sElem.AppendChild(doc.CreateTextNode(comlibs[i].Trim()));
                                        cElem.AppendChild(sElem);
                                    }
                                }
                            }
                        } catch(Exception ex) {
                            MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        } finally {
                            if(fc != null) fc.Unload();
                        }
                    }
                    
                    // The preferences section is handled the same way: the first existing one is
                    // reused or a new one is appended, and then it is cleared. Unlike
                    // CreateLauncherOptions, it also records runAfterInstalling.
                    appElem = null;
                    appsElem = doc.GetElementsByTagName("preferences");
                    if (appsElem.Count > 0) {
                        appElem = appsElem[0] as System.Xml.XmlElement;
                    } else {
                        System.Xml.XmlElement rootElem = doc.DocumentElement;
                        if (rootElem != null) {
                            appElem = doc.CreateElement("preferences");
                            rootElem.AppendChild(appElem);
                        }
                    }
                    
                    if (appElem != null) {
                        appElem.RemoveAll();
                        System.Xml.XmlElement sElem = doc.CreateElement("showErrors");
                        sElem.AppendChild(doc.CreateTextNode((showErrors) ? "true" : "false"));
                        appElem.AppendChild(sElem);
                        sElem = doc.CreateElement("showGUI");
                        sElem.AppendChild(doc.CreateTextNode((showGUI) ? "true" : "false"));
                        appElem.AppendChild(sElem);
                        sElem = doc.CreateElement("runAfterInstalling");
                        sElem.AppendChild(doc.CreateTextNode((runAfterInstalling) ? "true" : "false"));
                        appElem.AppendChild(sElem);
                        sElem = doc.CreateElement("generateLogFile");
                        sElem.AppendChild(doc.CreateTextNode((generateLogFile) ? "true" : "false"));
                        appElem.AppendChild(sElem);
                    }
                    System.Xml.XmlTextWriter writer = null;
                    try {
                        writer = new System.Xml.XmlTextWriter(fileName, System.Text.Encoding.UTF8);
                        writer.Formatting = System.Xml.Formatting.Indented;
                        doc.WriteTo(writer);
                        writer.Flush();
                    } finally {
                        if (writer != null) writer.Close();
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        #endregion
        
        #region DeployForm_FormClosed
        private void DeployForm_FormClosed(object sender, FormClosedEventArgs e) {
        }
        #endregion

        #region btnPreferences_Click
        /// <summary>
        /// Edits the launcher preferences in a modal dialog. Values are copied back and marked for
        /// saving only when the dialog returns OK, and the dialog is disposed in every case.
        /// </summary>
        private void btnPreferences_Click(object sender, EventArgs e) {
            PreferencesForm prefForm = null;
            try {
                prefForm = new PreferencesForm();
                if (showGUI) prefForm.RBtnDefaultUI.Checked = true; else prefForm.RBtnCustomUI.Checked = true;
                prefForm.ChkErrors.Checked = showErrors;
                prefForm.SupportURL.Text = supportUrl;
                prefForm.ChkRunAfterInstalling.Checked = runAfterInstalling;
                prefForm.ChkLogFile.Checked = generateLogFile;
                if (prefForm.ShowDialog(this) == DialogResult.OK) {
                    preferencesChanged = true;
                    showGUI = prefForm.RBtnDefaultUI.Checked;
                    showErrors = prefForm.ChkErrors.Checked;
                    supportUrl = prefForm.SupportURL.Text.Trim();
                    runAfterInstalling = prefForm.ChkRunAfterInstalling.Checked;
                    generateLogFile = prefForm.ChkLogFile.Checked;
                }
            } finally {
                if (prefForm != null) prefForm.Dispose();
            }
        }
        #endregion

        #region CmbVersions_SelectedIndexChanged
        /// <summary>
        /// Switches the form to another saved version. Pending changes are saved first, while
        /// Version still names the old version. The fields are then reset to their defaults, the
        /// new version's options and manifest are loaded, and Populate is enabled only for the
        /// version LoadData started with.
        /// </summary>
        private void CmbVersions_SelectedIndexChanged(object sender, EventArgs e) {
            if (!updating) {
                try {
                    if (certDataChanged || preferencesChanged || prerequisitesChanged) {
                        CreatePublishOptions(Path.Combine(projectLocation, project.Name + ".publish"));
                    }
                    // These assignments and the following load run with updating off, so they set
                    // the change flags; the finally block clears the flags again so the freshly
                    // loaded values do not count as edits.
                    tbCertificate.Text = string.Empty;
                    tbPassword.Text = string.Empty;
                    tbProviderURL.Text = string.Empty;
                    tbMinVersion.Text = string.Empty;
                    supportUrl = string.Empty;
                    runAfterInstalling = false;
                    showErrors = true;
                    showGUI = true;
                    generateLogFile = false;
                    createPrerequisites = true;
                    installFromVendor = false;
                    prerequisitesList.Clear();
                    LoadPublishOptions(Path.Combine(projectLocation, project.Name + ".publish"), this.CmbVersions.Text, true);
                    string verDir = Path.Combine(publishDir, Version);
                    string appManifest = Path.Combine(verDir, ApplicationManifest + ".exe.manifest");
                    ReloadApplicationManifest(appManifest);
                    this.btnPrepare.Enabled = NativeMethods.CompareADXStrings(Version, initialVersion);
                    UpdatePublishButton();
                    UpdateDeleteButton();
				} catch(Exception ex) {
					MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
				} finally {
                    certDataChanged = false;
                    preferencesChanged = false;
                    prerequisitesChanged = false;
                }
            }
        }
        #endregion

        #region btnPrerequisites_Click
        /// <summary>
        /// Edits prerequisites in a modal dialog. On OK, the setup and vendor flags are taken over
        /// and the dialog updates prerequisitesList in place.
        /// </summary>
        private void btnPrerequisites_Click(object sender, EventArgs e) {
            PrerequisitesForm prerForm = null;
            try {
                prerForm = new PrerequisitesForm();
                prerForm.SetPrerequisitesList(prerequisitesList);
                prerForm.SetInstallFromVendorButton(installFromVendor);
                prerForm.SetCreateSetupCheckBox(createPrerequisites);
                prerForm.DTEVersion = dteVersion;
                if (prerForm.ShowDialog(this) == DialogResult.OK) {
                    prerequisitesChanged = true;
                    createPrerequisites = prerForm.GetCreateSetupCheckBox();
                    installFromVendor = prerForm.GetInstallFromVendorButton();
                    prerForm.UpdatePrerequisitesList(prerequisitesList);
                }
            } finally {
                if (prerForm != null) prerForm.Dispose();
            }
        }
        #endregion

        #region tbMinVersion_TextChanged
        /// <summary>
        /// Marks the options for saving on user edits only; a version change does not affect
        /// whether Publish is enabled.
        /// </summary>
        private void tbMinVersion_TextChanged(object sender, EventArgs e) {
            if (!updating) preferencesChanged = true;
        }
        #endregion

    }
}
