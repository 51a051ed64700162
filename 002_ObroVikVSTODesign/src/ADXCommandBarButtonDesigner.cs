using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ObroVik.VSTO;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// <para>This class is used to manage the <see cref="ADXCommandBarButton"/> object at Visual Studio .NET design-time.</para>
	/// </summary>
	[ComVisible(false)]
	public class ADXCommandBarButtonDesigner : ComponentDesigner
	{
		/// <summary>
		/// Set in Initialize; null when the component is not an ADXCommandBarButton.
		/// </summary>
		private ADXCommandBarButton commandBarButton;
		private IComponentChangeService iComponentChangeService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ADXCommandBarButtonDesigner"/> class
		/// </summary>
		public ADXCommandBarButtonDesigner()
		{
		}

		/// <summary> 
		/// Initializes the designer with the specified component
		/// </summary>
		/// <param name="component">The IComponent to initialize the designer with</param>
		public override void Initialize(IComponent component)
		{
			// Runs first so that GetService below has a site to query.
			base.Initialize(component);
			IDesignerHost design = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			commandBarButton = component as ADXCommandBarButton;
			// Buttons may only be placed on an add-in module; any other root throws.
			if (!(design.RootComponent is ADXAddinModule))
				throw (new Exception("It isn't possible to place the ADXCommandBarButton component here!"));

			// Register the events to respond to ComponentChanged and ComponentRemoved.
			iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (iComponentChangeService != null) 
			{
				// Handlers added here are removed in Dispose; the two lists have to stay paired.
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
			// The event fires for every component on the root; only this button's changes bump its
			// UpdateCounter.
			if (commandBarButton == e.Component)
                commandBarButton.UpdateCounter++; 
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
				// Unhooking mirrors Initialize so the shared change service holds no reference to
				// a disposed designer.
				iComponentChangeService.ComponentChanged -= 
					new ComponentChangedEventHandler(this.ComponentPropertyChanged);
				iComponentChangeService.ComponentRemoved -= 
					new ComponentEventHandler(this.ComponentRemoved);
			}
			// call base object's Dispose method
			base.Dispose(disposing);
		}

		/// <summary>
		///  Completes the initialization of the <see cref="ADXCommandBarButton"/> designer
		/// </summary>
		/// <param name="defaultValues"></param>
		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// A newly dropped button starts with its site name as caption, for example
			// "adxCommandBarButton1". The caption is set before the base call runs.
			commandBarButton.Caption = commandBarButton.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}
	}
}
