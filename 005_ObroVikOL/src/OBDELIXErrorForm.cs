using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.OL
{
	/// <summary>
	/// The error dialog that OBDELIXExceptionManager fills and shows: what happened, where it
	/// happened, the details, an icon and up to three buttons. The exception manager sets the
	/// captions; the results of the buttons are fixed here.
	/// </summary>
	internal class OBDELIXErrorForm : Form
	{
		internal TextBox ErrorBox = new TextBox();
		internal TextBox ScopeBox = new TextBox();
		internal TextBox txtMore = new TextBox();
		internal Button btn1 = new Button();
		internal Button btn2 = new Button();
		internal Button btn3 = new Button();
		internal PictureBox PictureBox1 = new PictureBox();

		public OBDELIXErrorForm()
		{
			ClientSize = new Size(480, 320);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = false;
			MaximizeBox = false;

			PictureBox1.SetBounds(12, 12, 32, 32);
			PictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
			ErrorBox.SetBounds(56, 12, 412, 40);
			ScopeBox.SetBounds(56, 58, 412, 40);
			txtMore.SetBounds(12, 110, 456, 160);
			txtMore.ScrollBars = ScrollBars.Both;
			foreach (TextBox box in new TextBox[] { ErrorBox, ScopeBox, txtMore })
			{
				box.Multiline = true;
				box.ReadOnly = true;
			}

			btn1.SetBounds(222, 284, 75, 24);
			btn2.SetBounds(307, 284, 75, 24);
			btn3.SetBounds(392, 284, 75, 24);
			btn1.DialogResult = DialogResult.Yes;
			btn2.DialogResult = DialogResult.OK;
			btn3.DialogResult = DialogResult.Cancel;

			Controls.AddRange(new Control[] { PictureBox1, ErrorBox, ScopeBox, txtMore, btn1, btn2, btn3 });
		}
	}
}
