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
	/// <para>This class is used to manage the <see cref="ADXCommandBarPopup"/> object at Visual Studio .NET design-time.</para>
	/// </summary>
	[ComVisible(false)]
	public class ADXCommandBarPopupDesigner : ComponentDesigner
	{
		/// <summary>
		/// Set in Initialize; null when the component is not an ADXCommandBarPopup.
		/// </summary>
		private ADXCommandBarPopup commandBarPopup;
		private IComponentChangeService iComponentChangeService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ADXCommandBarPopupDesigner"/> class
		/// </summary>
		public ADXCommandBarPopupDesigner()
		{
		}

		/// <summary>
		/// Walks nested popups depth-first and appends every control to components, so the whole
		/// subtree is associated with the popup.
		/// </summary>
		private void AddControls(ADXCommandBarPopupControlCollection controls, ArrayList components)
		{
			foreach (ADXCommandBarControl control in controls)
			{
				components.Add(control);
				// Recursion happens only into popups that have children; other controls are
				// leaves.
				if (control is ADXCommandBarPopup && (control as ADXCommandBarPopup).Controls.Count > 0)
					AddControls((control as ADXCommandBarPopup).Controls, components);
			}
		}

		/// <summary> 
		/// Gets the components that are associated with the component managed by the designer
		/// </summary>
		public override ICollection AssociatedComponents
		{
			get
			{
				// The capacity covers only direct children; the list grows as nested controls are
				// added.
				ArrayList ar = new ArrayList(commandBarPopup.Controls.Count);
				foreach (ADXCommandBarControl control in commandBarPopup.Controls)
				
				{
					ar.Add(control);
					// Unlike the command bar designer, nested popup contents are included here as
					// well.
					if (control is ADXCommandBarPopup && (control as ADXCommandBarPopup).Controls.Count > 0)
						AddControls((control as ADXCommandBarPopup).Controls, ar);
				}
				return ar;
			}
		}

		/// <summary> 
		/// Initializes the designer with the specified component
		/// </summary>
		/// <param name="component">The IComponent to initialize the designer with</param>
		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			IDesignerHost design = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			commandBarPopup = component as ADXCommandBarPopup;
			// Popups may only be placed on an add-in module; any other root throws.
			if (!(design.RootComponent is ADXAddinModule))
				throw (new Exception("It isn't possible to place the ADXCommandBarPopup component here!"));

			// Register the event to respond to ComponentChanged.
			iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			// Without the change service, edits are not counted but the designer still works.
			if (iComponentChangeService != null) 
			{
				iComponentChangeService.ComponentChanged += 
					new ComponentChangedEventHandler(this.ComponentPropertyChanged);
			}
		}

		/// <summary>
		/// Occurs when a component is changed
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="e">A <see cref="ComponentChangedEventArgs"/> that contains the event data</param>
		public void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
		{
			// Edits to the Controls collection itself are ignored; only changes to the popup's own
			// properties increment UpdateCounter.
			if (commandBarPopup == e.Component && (e.Member == null || !Globals.CompareADXStrings(e.Member.Name, "Controls")))
                commandBarPopup.UpdateCounter++; 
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
				// Matches the single subscription made in Initialize.
				iComponentChangeService.ComponentChanged -= 
					new ComponentChangedEventHandler(this.ComponentPropertyChanged);
			}
			// call base object's Dispose method
			base.Dispose(disposing);
		}

		/// <summary>
		///  Completes the initialization of the <see cref="ADXCommandBarPopup"/> designer
		/// </summary>
		/// <param name="defaultValues"></param>
		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// A new popup takes its site name as its initial caption, for example
			// "adxCommandBarPopup1".
			commandBarPopup.Caption = commandBarPopup.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}
	}
}
