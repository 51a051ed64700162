// The members of the stand-in Visual Studio that the wizards' package (003) calls: the program's
// publish command loads the packages beside it (each class that implements IVsPackage), sites them
// with a service provider that answers the DTE, and sends the Publish item's command to them as a
// click on the item does; a project's output path and file name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace ObroVik.Stubs.VisualStudio
{
    public static class Packages
    {
        /// <summary>The Publish item that the package's command table puts on the Project menu: its command set and id.</summary>
        private static readonly Guid PublishCommandSet = new Guid("c9dc8832-5e7b-4906-afac-8db52c2adfb8");
        private const uint PublishCommand = 0x0100;

        /// <summary>Opens the add-in project in the folder, selects it and clicks the Publish item.</summary>
        public static int Publish(string folder)
        {
            Project project = Project.Open(folder);
            Dte dte = new Dte(project);
            dte.SelectedItems.Items.Add(new SelectedItem(project, null));
            ServiceProvider site = new ServiceProvider(dte);
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                foreach (Type type in PackagesIn(dll))
                {
                    object package = Activator.CreateInstance(type);
                    ((IVsPackage)package).SetSite(site);
                    Guid commandSet = PublishCommandSet;
                    IOleCommandTarget target = package as IOleCommandTarget;
                    if (target != null && target.Exec(ref commandSet, PublishCommand, 0, IntPtr.Zero, IntPtr.Zero) == 0)
                        return 0;
                }
            Console.WriteLine("No package carries out the Publish command.");
            return 1;
        }

        private static IEnumerable<Type> PackagesIn(string dll)
        {
            try
            {
                return Assembly.LoadFrom(dll).GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IVsPackage).IsAssignableFrom(t)).ToArray();
            }
            catch (Exception)
            {
                // a library that cannot be read here holds no package
                return new Type[0];
            }
        }
    }

    /// <summary>The IDE's services as a package asks for them, by the service's GUID: the DTE.</summary>
    public class ServiceProvider : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
    {
        private readonly Dte dte;

        public ServiceProvider(Dte dte)
        {
            this.dte = dte;
        }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            if (guidService != typeof(EnvDTE.DTE).GUID)
            {
                ppvObject = IntPtr.Zero;
                return unchecked((int)0x80004002);
            }
            ppvObject = Marshal.GetIUnknownForObject(dte.Com);
            return 0;
        }
    }

    public partial class Project
    {
        /// <summary>
        /// The project's configurations; the active one is Debug, building to OutputPath (bin\Debug\
        /// when unset), a path of this machine's form.
        /// </summary>
        public ConfigurationManager ConfigurationManager
        {
            get
            {
                string outputPath = (string)Xml.Root.Descendants(Ns + "OutputPath").FirstOrDefault() ?? @"bin\Debug\";
                return new ConfigurationManager(new Configuration(outputPath.Replace('\\', Path.DirectorySeparatorChar)));
            }
        }

        /// <summary>The file the project builds: its assembly name with .dll.</summary>
        private void AddOutputFileName()
        {
            Properties.Items.Add(new Property("OutputFileName", ((string)Xml.Root.Descendants(Ns + "AssemblyName").FirstOrDefault() ?? Name) + ".dll"));
        }
    }

    public class ConfigurationManager : ComPart
    {
        public ConfigurationManager(Configuration active) : base(typeof(EnvDTE.ConfigurationManager))
        {
            ActiveConfiguration = active;
        }

        public Configuration ActiveConfiguration { get; private set; }
    }

    public class Configuration : ComPart
    {
        public Configuration(string outputPath) : base(typeof(EnvDTE.Configuration))
        {
            Properties = new Collection<Property>(typeof(EnvDTE.Properties), p => p.Name);
            Properties.Items.Add(new Property("OutputPath", outputPath));
        }

        public Collection<Property> Properties { get; private set; }
    }
}
