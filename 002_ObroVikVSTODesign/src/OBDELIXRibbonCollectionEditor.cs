using System;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// OBDELIXRibbonCollectionEditor, CollectionEditor for OBDELIXRibbonTab.
	/// </summary>
	/// <remarks>
	/// Required designer privilege: <b>full</b>.
	/// </remarks>
	public class OBDELIXRibbonCollectionEditor: OBDELIXCustomTreeViewCollectionEditor 
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type">The type of editor.</param>
		public OBDELIXRibbonCollectionEditor( Type type) : base(type)
		{
			// Ribbon collections hold OBDELIXRibbonTab items rather than command bar controls, so
			// this list differs from the other tree view editors.
			this.types = new Type[] { typeof(OBDELIXRibbonTab)};
		} 
		/// <summary>
		/// Instance the OBDELIXCustomCollectionForm class
		/// </summary>
		/// <returns>return the reference to an instance of the inherits from System.Windows.Forms.Form</returns>
		protected override OBDELIXCustomCollectionForm CreateCollectionForm()
		{
			// The form created here drives all ribbon tab editing; the base class calls it when
			// the editor opens.
			return new OBDELIXRibbonEditorForm(this);
		}
	}
}
