using System;
using System.Runtime.InteropServices;
namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// OBDELIXCommandBarCollectionEditor , CollectionEditor for OBDELIXCommandBars, OBDELIXBarMenu, OBDELIXMenu, OBDELIXToolbar.
	/// </summary>
	/// <remarks>
	/// Required designer privilege: <b>full</b>.
	/// </remarks>
	[ComVisible(false)]
	public class OBDELIXCommandBarCollectionEditor: OBDELIXCustomTreeViewCollectionEditor 
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type">The type of editor.</param>
		public OBDELIXCommandBarCollectionEditor( Type type) : base(type)
		{
			// Only OBDELIXCommandBarControl items can be created from this editor; the base class
			// reads this list when the user adds a new entry.
			this.types = new Type[] { typeof(OBDELIXCommandBarControl)};
		} 
		/// <summary>
		/// Instance the OBDELIXCustomCollectionForm class
		/// </summary>
		/// <returns>return the reference to an instance of the inherits from System.Windows.Forms.Form</returns>
		protected override OBDELIXCustomCollectionForm CreateCollectionForm()
		{
			// Command bars get their own editor form; this is the only difference from the main
			// menu and context menu editors, which share the same item type.
			return new OBDELIXCommandBarEditorForm(this);
		}
	}
}
