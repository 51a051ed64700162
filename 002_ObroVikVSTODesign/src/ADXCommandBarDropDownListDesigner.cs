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
	/// <para>This class is used to manage the <see cref="ADXCommandBarDropDownList"/> object at Visual Studio .NET design-time.</para>
	/// </summary>
	[ComVisible(false)]
	public class ADXCommandBarDropDownListDesigner : ComponentDesigner
	{
		/// <summary>
		/// Set in Initialize; null when the component is not an ADXCommandBarDropDownList.
		/// </summary>
		private ADXCommandBarDropDownList commandBarDropDownList;
		private IComponentChangeService iComponentChangeService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ADXCommandBarDropDownListDesigner"/> class
		/// </summary>
		public ADXCommandBarDropDownListDesigner()
		{
		}

		/// <summary> 
		/// Initializes the designer with the specified component
		/// </summary>
		/// <param name="component">The IComponent to initialize the designer with</param>
		public override void Initialize(IComponent component)
		{
			// Must precede GetService, which depends on the site set by the base.
			base.Initialize(component);
			IDesignerHost design = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			commandBarDropDownList = component as ADXCommandBarDropDownList;
			// Drop-down lists may only be placed on an add-in module; any other root throws.
			if (!(design.RootComponent is ADXAddinModule))
				throw (new Exception("It isn't possible to place the ADXCommandBarDropDownList component here!"));

			// Register the event to respond to ComponentChanged.
			iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			// When the change service is absent, changes simply go uncounted.
			if (iComponentChangeService != null) 
				iComponentChangeService.ComponentChanged += 
					new ComponentChangedEventHandler(this.ComponentPropertyChanged);
		}

		/// <summary>
		/// Occurs when a component is changed
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="e">A <see cref="ComponentChangedEventArgs"/> that contains the event data</param>
		public void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
		{
			// Filters the root-wide change event down to this drop-down list before bumping
			// UpdateCounter.
			if (commandBarDropDownList == e.Component)
                commandBarDropDownList.UpdateCounter++; 
		}

		/// <summary> 
		/// Releases the resources that are used by the designer
		/// </summary>
		/// <param name="disposing">whether to dispose managed resources or not</param>
		protected override void Dispose(bool disposing)
		{
			// un-hook events added in Initialize
			if (iComponentChangeService != null) 
				iComponentChangeService.ComponentChanged -= 
					new ComponentChangedEventHandler(this.ComponentPropertyChanged);
			// call base object's Dispose method
			base.Dispose(disposing);
		}

		/// <summary>
		///  Completes the initialization of the <see cref="ADXCommandBarDropDownList"/> designer
		/// </summary>
		/// <param name="defaultValues"></param>
		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// A new drop-down list takes its site name as its initial caption, for example
			// "adxCommandBarDropDownList1".
			commandBarDropDownList.Caption = commandBarDropDownList.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}
	}
}
