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
	/// <para>This class is used to manage the <see cref="ADXCommandBarControl"/> object at Visual Studio .NET design-time.</para>
	/// </summary>
	[ComVisible(false)]
	public class ADXCommandBarControlDesigner : ComponentDesigner
	{
		/// <summary>
		/// Set in Initialize; null when the component is not an ADXCommandBarControl.
		/// </summary>
		private ADXCommandBarControl commandBarControl;
		private IComponentChangeService iComponentChangeService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ADXCommandBarControlDesigner"/> class
		/// </summary>
		public ADXCommandBarControlDesigner()
		{
		}

		/// <summary> 
		/// Initializes the designer with the specified component
		/// </summary>
		/// <param name="component">The IComponent to initialize the designer with</param>
		public override void Initialize(IComponent component)
		{
			// Must run before GetService, which needs the site set by the base initialization.
			base.Initialize(component);
			IDesignerHost design = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			commandBarControl = component as ADXCommandBarControl;
			// Restricts placement to an add-in module root; any other root gets an exception.
			if (!(design.RootComponent is ADXAddinModule))
				throw (new Exception("It isn't possible to place the ADXCommandBarControl component here!"));

			// Register the events to respond to ComponentChanged and ComponentRemoved.
			iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (iComponentChangeService != null) 
			{
				// Both handlers are removed again in Dispose, so the subscriptions last only for
				// the designer's lifetime.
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
			// The change service raises this for every component on the root, so only changes to
			// this control are counted.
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
				// Each removal has to match its subscription in Initialize, or the service keeps
				// the designer alive after it is disposed.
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
