using System;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// OBDELIXMainMenuCollectionEditor , CollectionEditor for OBDELIXCommandBars, OBDELIXBarMenu, OBDELIXMenu, OBDELIXToolbar.
	/// </summary>
	/// <remarks>
	/// Required designer privilege: <b>full</b>.
	/// </remarks>
	[ComVisible(false)]
	public class OBDELIXMainMenuCollectionEditor: OBDELIXCustomTreeViewCollectionEditor 
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type">The type of editor.</param>
		public OBDELIXMainMenuCollectionEditor( Type type) : base(type)
		{
			// Same item type as the command bar and context menu editors, so only the form
			// returned below sets this editor apart.
			this.types = new Type[] { typeof(OBDELIXCommandBarControl)};
		} 
		/// <summary>
		/// Instance the OBDELIXCustomCollectionForm class
		/// </summary>
		/// <returns>return the reference to an instance of the inherits from System.Windows.Forms.Form</returns>
		protected override OBDELIXCustomCollectionForm CreateCollectionForm()
		{
			// Returning a different form class is what separates main menu editing from command
			// bar and context menu editing.
			return new OBDELIXMainMenuEditorForm(this);
		}
	}
}
