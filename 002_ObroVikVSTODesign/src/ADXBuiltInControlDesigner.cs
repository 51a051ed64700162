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
	/// <para>This class is used to manage the <see cref="ADXBuiltInControl"/> object at Visual Studio .NET design-time.</para>
	/// </summary>
	[ComVisible(false)]
	public class ADXBuiltInControlDesigner : ComponentDesigner
	{
		/// <summary>
		/// The built-in control this designer manages; it is null if the component has another
		/// type.
		/// </summary>
		private ADXBuiltInControl control;
		private IComponentChangeService iComponentChangeService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ADXBuiltInControlDesigner"/> class
		/// </summary>
		public ADXBuiltInControlDesigner()
		{
		}

		/// <summary> 
		/// Initializes the designer with the specified component
		/// </summary>
		/// <param name="component">The IComponent to initialize the designer with</param>
		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			IDesignerHost design = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			control = component as ADXBuiltInControl;
			// Built-in controls may only be placed on an add-in module; any other root throws.
			if (!(design.RootComponent is ADXAddinModule))
				throw (new Exception("It isn't possible to place the ADXBuiltInControl component here!"));

			// Register the event to respond to ComponentRemoved.
			iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			// Only removals are tracked here, which lets a dangling CommandBar reference be
			// cleared.
			if (iComponentChangeService != null) 
				iComponentChangeService.ComponentRemoved += 
					new ComponentEventHandler(this.ComponentRemoved);
		}

		/// <summary>
		/// Occurs when a component is removed
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="e">A <see cref="ComponentEventArgs"/> that contains the event data</param>
		public void ComponentRemoved(object sender, ComponentEventArgs e)
		{
			// When the command bar this control points to is deleted from the designer, the link
			// is cleared so the control does not keep a reference to a removed component.
			if (e.Component is ADXCommandBar && control.CommandBar == e.Component)
				control.CommandBar = null;
		}

		/// <summary> 
		/// Releases the resources that are used by the designer
		/// </summary>
		/// <param name="disposing">whether to dispose managed resources or not</param>
		protected override void Dispose(bool disposing)
		{
			// un-hook events added in Initialize
			if (iComponentChangeService != null) 
				iComponentChangeService.ComponentRemoved -= 
					new ComponentEventHandler(this.ComponentRemoved);
			// call base object's Dispose method
			base.Dispose(disposing);
		}

	}
}
