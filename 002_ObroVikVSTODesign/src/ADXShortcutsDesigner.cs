using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ObroVik.VSTO;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// <para>This class is used to manage the <see cref="ADXShortcuts"/> object at Visual Studio .NET design-time.</para>
	/// </summary>
	[ComVisible(false)]
	public class ADXShortcutsDesigner : ComponentDesigner
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="ADXShortcutsDesigner"/> class
		/// </summary>
		public ADXShortcutsDesigner()
		{
		}

		/// <summary> 
		/// Initializes the designer with the specified component
		/// </summary>
		/// <param name="component">The IComponent to initialize the designer with</param>
		public override void Initialize(IComponent component)
		{
			// Must precede GetService, which needs the site set by the base.
			base.Initialize(component);
			IDesignerHost design = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			// The only job of this designer is to refuse any root other than an add-in module; the
			// message names the actual component type.
			if (!(design.RootComponent is ADXAddinModule))
				throw (new Exception("It isn't possible to place the " + component.GetType().Name + " component here!"));
		}

		/// <summary> 
		/// Releases the resources that are used by the designer
		/// </summary>
		/// <param name="disposing">whether to dispose managed resources or not</param>
		protected override void Dispose(bool disposing)
		{
			// call base object's Dispose method
			base.Dispose(disposing);
		}
	}
}
