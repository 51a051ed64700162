using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// The About box of the module designer: product, version and licence status.
	/// </summary>
	[ComVisible(false)]
	internal class About : Form
	{
		private Label productLabel;
		private Label versionLabel;
		private Label statusLabel;
		private Button okButton;

		public About()
		{
			productLabel = new Label();
			versionLabel = new Label();
			statusLabel = new Label();
			okButton = new Button();

			Text = "About ObroVik 2009 for VSTO";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 130);

			productLabel.Text = "ObroVik 2009 for VSTO";
			productLabel.Font = new Font(Font, FontStyle.Bold);
			productLabel.SetBounds(12, 12, 296, 20);
			versionLabel.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
			versionLabel.SetBounds(12, 36, 296, 20);
			statusLabel.SetBounds(12, 60, 296, 20);
			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.SetBounds(233, 95, 75, 23);
			AcceptButton = okButton;
			CancelButton = okButton;

			Controls.AddRange(new Control[] { productLabel, versionLabel, statusLabel, okButton });
		}

		/// <summary>
		/// The licence status shown in the box.
		/// </summary>
		public string Status
		{
			get { return statusLabel.Text; }
			set { statusLabel.Text = value; }
		}
	}
}
