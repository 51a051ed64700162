using System;

namespace ObroVik.VSTO.Design
{
	internal class Consts
	{
		/// <summary>
		/// The version-independent ProgIDs of the Office hosts, in the order of the members of
		/// ADXOfficeHostApp (Globals.IndexOfApp); ohaUnknown has none.
		/// </summary>
		public static readonly string[] adxOfficeProgIDs = new string[] {
			string.Empty,
			"Excel.Application",
			"Word.Application",
			"Outlook.Application",
			"PowerPoint.Application",
			"Access.Application",
			"MSProject.Application",
			"FrontPage.Application",
			"MapPoint.Application",
			"Visio.Application",
			"Publisher.Application",
			"InfoPath.Application"
		};
	}
}
