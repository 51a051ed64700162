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
	/// <para>This class is used to manage the <see cref="ADXCommandBarAdvancedControl"/> object at Visual Studio .NET design-time.</para>
	/// </summary>
	[ComVisible(false)]
	public class ADXCommandBarAdvancedControlDesigner : ComponentDesigner
	{
		/// <summary>
		/// Set in Initialize; null when the component is not an ADXCommandBarAdvancedControl.
		/// </summary>
		private ADXCommandBarAdvancedControl commandBarControl;
		private IComponentChangeService iComponentChangeService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ADXCommandBarAdvancedControlDesigner"/> class
		/// </summary>
		public ADXCommandBarAdvancedControlDesigner()
		{
		}

		/// <summary> 
		/// Initializes the designer with the specified component
		/// </summary>
		/// <param name="component">The IComponent to initialize the designer with</param>
		public override void Initialize(IComponent component)
		{
			// Runs first so that the GetService calls below can reach the site.
			base.Initialize(component);
			IDesignerHost design = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			commandBarControl = component as ADXCommandBarAdvancedControl;
			// Advanced controls may only be placed on an add-in module; any other root throws.
			if (!(design.RootComponent is ADXAddinModule))
				throw (new Exception("It isn't possible to place the ADXCommandBarAdvancedControl component here!"));

			// Register the events to respond to ComponentChanged and ComponentRemoved.
			iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (iComponentChangeService != null) 
			{
				// Both subscriptions are undone in Dispose and have to stay paired with it.
				iComponentChangeService.ComponentChanged += 
					new ComponentChangedEventHandler(this.ComponentPropertyChanged);
				iComponentChangeService.ComponentRemoved += 
					new ComponentEventHandler(this.ComponentRemoved);
			}
		}

		/// <summary>
		/// Occurs when a component is removed
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="e">A <see cref="ComponentEventArgs"/> that contains the event data</param>
		public void ComponentRemoved(object sender, ComponentEventArgs e)
		{
		}

		/// <summary>
		/// Occurs when a component is changed
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="e">A <see cref="ComponentChangedEventArgs"/> that contains the event data</param>
		public void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
		{
			// Counts only changes to this control, not to other components on the same root.
			if (commandBarControl == e.Component)
				commandBarControl.UpdateCounter++; 
		}

		/// <summary> 
		/// Releases the resources that are used by the designer
		/// </summary>
		/// <param name="disposing">whether to dispose managed resources or not</param>
		protected override void Dispose(bool disposing)
		{
			// un-hook events added in Initialize
			if (iComponentChangeService != null) 
			{
				// Removal mirrors Initialize so the change service holds no reference to a
				// disposed designer.
				iComponentChangeService.ComponentChanged -= 
					new ComponentChangedEventHandler(this.ComponentPropertyChanged);
				iComponentChangeService.ComponentRemoved -= 
					new ComponentEventHandler(this.ComponentRemoved);
			}
			// call base object's Dispose method
			base.Dispose(disposing);
		}
	}
}
