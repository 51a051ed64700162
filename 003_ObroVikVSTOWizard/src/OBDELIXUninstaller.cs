using System;
using System.IO;
using System.Reflection;
using ObroVik.OL;

namespace ObroVik.VSTO.Wizard
{
	/// <summary>
	/// Undoes the installer's registrations, one assembly file a call; a missing file is passed over.
	/// </summary>
	public static class OBDELIXUninstaller
	{
		/// <summary>
		/// An assembly registered for COM, with its type library, and put in the GAC
		/// (AssemblyRegistration): the setup helper's component unregistration removes all three
		/// and its product key.
		/// </summary>
		public static void AssemblyUninstall(string assemblyFile)
		{
			AssemblyInstaller.UnRegisterComponent("2005", assemblyFile);
		}

		/// <summary>
		/// The wizard, registered for COM with its code base (WizardRegistration).
		/// </summary>
		public static void WizardUninstall(string assemblyFile)
		{
			AssemblyInstaller.UnRegisterAssembly("2005", assemblyFile);
		}

		/// <summary>
		/// The template wizard, put in the GAC only (VSTO3WizardRegistration): its reference, taken
		/// with the file's path, is removed.
		/// </summary>
		public static void VSTO3WizardUninstall(string assemblyFile)
		{
			if (!File.Exists(assemblyFile))
				return;
			AssemblyName name = AssemblyName.GetAssemblyName(assemblyFile);
			GACInstall.RemoveAssemblyFromCache(name.FullName + ", processorArchitecture=" + name.ProcessorArchitecture, assemblyFile);
		}
	}
}
