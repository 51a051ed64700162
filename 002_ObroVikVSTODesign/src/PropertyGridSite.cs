using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Design
{
	/// <summary>
	/// Sites the editor forms' property grid in the designer, so that the editors and converters
	/// it opens find the designer's services.
	/// </summary>
	[ComVisible(false)]
	public class PropertyGridSite : ISite
	{
		private IServiceProvider serviceProvider;
		private IComponent component;
		private bool inGetService = false;

		public PropertyGridSite(IServiceProvider serviceProvider, IComponent component)
		{
			this.serviceProvider = serviceProvider;
			this.component = component;
		}

		public IComponent Component
		{
			get { return component; }
		}

		public IContainer Container
		{
			get { return null; }
		}

		public bool DesignMode
		{
			get { return false; }
		}

		public string Name
		{
			get { return null; }
			set { }
		}

		/// <summary>
		/// Asks the designer; a request that comes back while asking gets null.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (inGetService || serviceProvider == null)
				return null;
			try
			{
				inGetService = true;
				return serviceProvider.GetService(serviceType);
			}
			finally
			{
				inGetService = false;
			}
		}
	}
}
