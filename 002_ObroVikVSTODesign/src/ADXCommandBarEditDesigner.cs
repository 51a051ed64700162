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
	/// <para>This class is used to manage the <see cref="ADXCommandBarEdit"/> object at Visual Studio .NET design-time.</para>
	/// </summary>
	[ComVisible(false)]
	public class ADXCommandBarEditDesigner : ComponentDesigner
	{
		/// <summary>
		/// Set in Initialize; null when the component is not an ADXCommandBarEdit.
		/// </summary>
		private ADXCommandBarEdit commandBarEdit;
		private IComponentChangeService iComponentChangeService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ADXCommandBarEditDesigner"/> class
		/// </summary>
		public ADXCommandBarEditDesigner()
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
			commandBarEdit = component as ADXCommandBarEdit;
			// Edits may only be placed on an add-in module; any other root throws.
			if (!(design.RootComponent is ADXAddinModule))
				throw (new Exception("It isn't possible to place the ADXCommandBarEdit component here!"));

			// Register the event to respond to ComponentChanged.
			iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			// Without the change service, edits are not counted but the designer still loads.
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
			// The event fires for every component on the root; only this edit's changes increment
			// its counter.
			if (commandBarEdit == e.Component)
                commandBarEdit.UpdateCounter++; 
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
		///  Completes the initialization of the <see cref="ADXCommandBarEdit"/> designer
		/// </summary>
		/// <param name="defaultValues"></param>
		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// A new edit box takes its site name as its initial caption, for example
			// "adxCommandBarEdit1".
			commandBarEdit.Caption = commandBarEdit.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}
	}
}
