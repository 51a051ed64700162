using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    /// The publish dialog's preferences for the add-in's launcher: its user interface, errors,
    /// log file, starting the host after install, and the support URL of the deployment.
    /// </summary>
    internal class PreferencesForm : Form
    {
        public RadioButton RBtnDefaultUI = new RadioButton();
        public RadioButton RBtnCustomUI = new RadioButton();
        public CheckBox ChkErrors = new CheckBox();
        public CheckBox ChkRunAfterInstalling = new CheckBox();
        public CheckBox ChkLogFile = new CheckBox();
        public TextBox SupportURL = new TextBox();
        private Label lblSupportURL = new Label();
        private Button btnOK = new Button();
        private Button btnCancel = new Button();

        public PreferencesForm()
        {
            Place(RBtnDefaultUI, "Show the launcher's progress window", 12);
            Place(RBtnCustomUI, "Install without a window", 36);
            Place(ChkErrors, "Show errors", 66);
            Place(ChkRunAfterInstalling, "Start the host application after installing", 90);
            Place(ChkLogFile, "Write a log file", 114);
            Place(lblSupportURL, "Support URL", 146);
            lblSupportURL.Width = 80;
            SupportURL.SetBounds(96, 143, 270, 21);
            Controls.Add(SupportURL);
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.SetBounds(210, 180, 75, 23);
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(291, 180, 75, 23);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Text = "Preferences";
            ClientSize = new Size(378, 215);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        private void Place(Control control, string text, int top)
        {
            control.Text = text;
            control.SetBounds(12, top, 354, 20);
            Controls.Add(control);
        }
    }
}
