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
	/// <para>This class is used to manage the <see cref="ADXCommandBar"/> object at Visual Studio .NET design-time.</para>
	/// </summary>
	[ComVisible(false)]
	public class ADXCommandBarDesigner : ComponentDesigner
	{
		/// <summary>
		/// Set in Initialize; null if the designer is attached to a component that is not an
		/// ADXCommandBar.
		/// </summary>
		private ADXCommandBar commandBar;
		private IComponentChangeService iComponentChangeService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ADXCommandBarDesigner"/> class
		/// </summary>
		public ADXCommandBarDesigner()
		{
		}

		/// <summary> 
		/// Gets the components that are associated with the component managed by the designer
		/// </summary>
		public override ICollection AssociatedComponents
		{
			get
			{
				// Only the direct children of the command bar are returned; nested popup contents
				// are not walked here.
				ArrayList ar = new ArrayList(commandBar.Controls.Count);
				foreach (ADXCommandBarControl control in commandBar.Controls)
					ar.Add(control);
				return ar;
			}
		}

		/// <summary> 
		/// Initializes the designer with the specified component
		/// </summary>
		/// <param name="component">The IComponent to initialize the designer with</param>
		public override void Initialize(IComponent component)
		{
			// The base call must come first, because GetService relies on the site that
			// base.Initialize records.
			base.Initialize(component);
			IDesignerHost design = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			commandBar = component as ADXCommandBar;
			// Placing the component on any root other than an add-in module aborts designer setup
			// with an exception, so the component cannot be dropped there.
			if (!(design.RootComponent is ADXAddinModule))
				throw (new Exception("It isn't possible to place the ADXCommandBar component here!"));

			// Register the event to respond to ComponentChanged.
			iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			// Without the change service no edits are counted, but the designer still loads.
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
			// Changes to the Controls collection are excluded, so only edits to the bar's own
			// properties bump UpdateCounter.
			if (commandBar == e.Component && (e.Member == null || !Globals.CompareADXStrings(e.Member.Name, "Controls")))
				commandBar.UpdateCounter++; 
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
	}
}
