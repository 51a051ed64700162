using System;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// OBDELIXContextMenuCollectionEditor, CollectionEditor for OBDELIXCommandBars, OBDELIXBarMenu, OBDELIXMenu, OBDELIXToolbar.
	/// </summary>
	/// <remarks>
	/// Required designer privilege: <b>full</b>.
	/// </remarks>
	[ComVisible(false)]
	public class OBDELIXContextMenuCollectionEditor: OBDELIXCustomTreeViewCollectionEditor 
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type">The type of editor.</param>
		public OBDELIXContextMenuCollectionEditor( Type type) : base(type)
		{
			// Context menu entries are OBDELIXCommandBarControl items too, so the collection
			// accepts the same type as the other bar editors.
			this.types = new Type[] { typeof(OBDELIXCommandBarControl)};
		} 
		/// <summary>
		/// Instance the OBDELIXCustomCollectionForm class
		/// </summary>
		/// <returns>return the reference to an instance of the inherits from System.Windows.Forms.Form</returns>
		protected override OBDELIXCustomCollectionForm CreateCollectionForm()
		{
			// The context menu form is the only thing that distinguishes this editor from the
			// command bar and main menu editors.
			return new OBDELIXContextMenuEditorForm(this);
		}
	}
}
