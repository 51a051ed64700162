using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    /// The new-project wizard's form, in three pages: the language, then the host application and
    /// the Office version, then the setup options. Finish closes it with OK, Cancel with Cancel,
    /// and Back on the first page with Retry (back to Visual Studio's New Project dialog).
    /// </summary>
    public class OBDELIXWizUI : Form
    {
        public Label LbNote;
        public RadioButton CSharp;
        public RadioButton VB;
        public RadioButton Chrome;
        public GroupBox ProjectApp;
        public ComboBox cmbVersion;
        public CheckBox ChkSetup;
        public CheckBox ChkUser;
        public CheckBox ChkUAC;
        public Button btnBack;
        public Button btnNext;
        public Button btnFinish;
        public Button btnCancel;
        private Panel[] pages;
        private int page;
        private OBDELIXNewProjectType projectType;

        public OBDELIXWizUI(string vsVersion)
        {
            Text = "ObroVik 2009 for Microsoft VSTO Wizard";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 300);

            Panel languagePage = NewPage();
            LbNote = new Label { Location = new Point(12, 12), Size = new Size(396, 32) };
            Label lbLanguage = new Label { Text = "Select a programming language:", Location = new Point(12, 52), AutoSize = true };
            CSharp = new RadioButton { Text = "Visual C#", Location = new Point(24, 76), AutoSize = true };
            VB = new RadioButton { Text = "Visual Basic", Location = new Point(24, 100), AutoSize = true };
            Chrome = new RadioButton { Text = "Oxygene", Location = new Point(24, 124), AutoSize = true };
            languagePage.Controls.AddRange(new Control[] { LbNote, lbLanguage, CSharp, VB, Chrome });

            Panel applicationPage = NewPage();
            ProjectApp = new GroupBox { Text = "Host application", Location = new Point(12, 12), Size = new Size(396, 150) };
            string[] apps = { "Excel", "Word", "Outlook", "PowerPoint", "Project", "Visio", "InfoPath" };
            TargetApplications[] values = { TargetApplications.ohaExcel, TargetApplications.ohaWord, TargetApplications.ohaOutlook,
                TargetApplications.ohaPowerPoint, TargetApplications.ohaProject, TargetApplications.ohaVisio, TargetApplications.ohaInfoPath };
            for (int i = 0; i < apps.Length; i++)
                ProjectApp.Controls.Add(new RadioButton { Text = apps[i], Tag = values[i], Checked = i == 0, AutoSize = true,
                    Location = new Point(16 + (i % 2) * 180, 22 + (i / 2) * 30) });
            Label lbVersion = new Label { Text = "Office version:", Location = new Point(12, 180), AutoSize = true };
            cmbVersion = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 176), Width = 100 };
            cmbVersion.Items.AddRange(new object[] { "2003", "2007" });
            cmbVersion.SelectedItem = vsVersion == "9.0" ? "2007" : "2003";
            applicationPage.Controls.AddRange(new Control[] { ProjectApp, lbVersion, cmbVersion });

            Panel optionsPage = NewPage();
            ChkSetup = new CheckBox { Text = "Create a setup project", Location = new Point(12, 16), AutoSize = true };
            ChkUser = new CheckBox { Text = "Install the add-in for the current user", Checked = true, Location = new Point(12, 44), AutoSize = true };
            ChkUAC = new CheckBox { Text = "Let the setup run under User Account Control", Checked = true, Location = new Point(12, 72), AutoSize = true };
            optionsPage.Controls.AddRange(new Control[] { ChkSetup, ChkUser, ChkUAC });
            pages = new Panel[] { languagePage, applicationPage, optionsPage };

            btnBack = NewButton("< &Back", 96);
            btnNext = NewButton("&Next >", 180);
            btnFinish = NewButton("&Finish", 264);
            btnCancel = NewButton("Cancel", 348);
            btnCancel.DialogResult = DialogResult.Cancel;
            CancelButton = btnCancel;
            btnBack.Click += delegate
            {
                if (page == 0) DialogResult = DialogResult.Retry;
                else ShowPage(page - 1);
            };
            btnNext.Click += delegate { ShowPage(page + 1); };
            btnFinish.Click += delegate { DialogResult = DialogResult.OK; };
            ShowPage(0);
        }

        public OBDELIXNewProjectType ProjectType
        {
            get { return projectType; }
            set { projectType = value; }
        }

        /// <summary>The host application chosen on the second page.</summary>
        public TargetApplications SupportedApps
        {
            get
            {
                foreach (RadioButton app in ProjectApp.Controls)
                    if (app.Checked) return (TargetApplications)app.Tag;
                return TargetApplications.ohaExcel;
            }
        }

        private Panel NewPage()
        {
            Panel panel = new Panel { Location = new Point(0, 0), Size = new Size(420, 250) };
            Controls.Add(panel);
            return panel;
        }

        private Button NewButton(string text, int left)
        {
            Button button = new Button { Text = text, Location = new Point(left, 262), Size = new Size(76, 26) };
            Controls.Add(button);
            return button;
        }

        private void ShowPage(int index)
        {
            page = index;
            for (int i = 0; i < pages.Length; i++)
                pages[i].Visible = i == index;
            btnNext.Visible = index < pages.Length - 1;
            btnFinish.Enabled = index == pages.Length - 1;
        }
    }
}
