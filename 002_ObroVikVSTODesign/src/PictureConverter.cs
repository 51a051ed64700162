using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// Turns an image into the OLE picture the native previews take.
	/// </summary>
	[ComVisible(false)]
	internal class PictureConverter : AxHost
	{
		private PictureConverter() : base(string.Empty)
		{
		}

		public static IPicture ImageToIPicture(Image image)
		{
			return (IPicture)GetIPictureFromPicture(image);
		}
	}
}
