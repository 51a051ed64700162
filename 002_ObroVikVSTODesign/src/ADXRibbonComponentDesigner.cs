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
	/// <para>This class is used to manage any of the <see cref="ADXRibbonCustomControl"/> objects at Visual Studio .NET design-time.</para>
	/// </summary>
	[ComVisible(false)]
	public class ADXRibbonComponentDesigner : ComponentDesigner
	{
		/// <summary>
		/// Set only after the placement check passes, so it is never a non-module root.
		/// </summary>
		private ADXAddinModule module;
		/// <summary>
		/// Null when the component is not an ADXRibbonCustomControl.
		/// </summary>
		private ADXRibbonCustomControl instance;

		/// <summary>
		/// Initializes a new instance of the <see cref="ADXRibbonComponentDesigner"/> class
		/// </summary>
		public ADXRibbonComponentDesigner()
		{
		}

		/// <summary> 
		/// Gets the components that are associated with the component managed by the designer
		/// </summary>
		public override ICollection AssociatedComponents
		{
			get
			{
				// When there is no child collection, this falls back to the base result instead of
				// an empty list.
				if (instance.AsRibbon.Controls != null)
				{
					ArrayList ar = new ArrayList(instance.AsRibbon.Controls.Count);
					// Only direct children are copied; deeper ribbon levels are not walked.
					for (int i = 0; i < instance.AsRibbon.Controls.Count; i++)
						ar.Add(instance.AsRibbon.Controls[i]);
					return ar;
				}
				return base.AssociatedComponents;
			}
		}

		/// <summary> 
		/// Initializes the designer with the specified component
		/// </summary>
		/// <param name="component">The IComponent to initialize the designer with</param>
		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			// Assigned before the placement check, so it is already set even when the check
			// throws.
			instance = component as ADXRibbonCustomControl;
			IDesignerHost design = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			// Ribbon components may only be placed on an add-in module; any other root throws,
			// naming the component type.
			if (!(design.RootComponent is ADXAddinModule))
				throw (new Exception("It isn't possible to place the " + component.GetType().Name + " component here!"));

			module = design.RootComponent as ADXAddinModule;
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

		/// <summary>
		///  Completes the initialization of the component designer
		/// </summary>
		/// <param name="defaultValues"></param>
		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// A new ribbon control takes its site name as its initial caption, for example
			// "adxRibbonTab1".
			instance.AsRibbon.Caption = instance.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}
	}
}
