/*
 * Runs the ADXPrimaryOutput worker in a new, uniquely named application domain, so the add-in
 * assembly it loads is released when that domain is unloaded. Each call creates a fresh worker
 * through a proxy and hooks AssemblyResolve on the current domain for the duration. It forwards
 * the call and rethrows any Exception the worker returned. The finally block always unhooks the
 * handler and unloads the domain.
 */
namespace ObroVik.VSTO.Wizard
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Security.Policy;

    internal class RegistrationRunner
    {
        public static void Execute(string assemblyfile, int handle, ADXMode opMode, bool useCasPol)
        {
            Evidence evidence = null;
            AppDomain domain = null;
            // A new GUID makes each domain name unique.
            string domainName = "ADXVSTOReg: " + Guid.NewGuid().ToString();
            string fileName = Path.GetFullPath(assemblyfile);
            ADXPrimaryOutput worker = null;
            AppDomain currentDomain = null;

            try
            {
                currentDomain = AppDomain.CurrentDomain;
                currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
                // Null evidence makes the new domain use the current domain's evidence.
                domain = AppDomain.CreateDomain(domainName, evidence);
                if (domain == null) throw new ApplicationException("Unable to create an instance of the AppDomain class.");
                // ADXPrimaryOutput derives from MarshalByRefObject, so this returns a proxy and
                // the worker's methods run inside the new domain.
                worker = domain.CreateInstanceFromAndUnwrap(typeof(ADXPrimaryOutput).Assembly.Location, typeof(ADXPrimaryOutput).FullName) as ADXPrimaryOutput;
                if (worker != null)
                {
                    worker.SetHandle(handle);
                    // opMode is passed as its int value; the worker writes registration data only
                    // for 1.
                    Exception e = worker.RegisterPrimaryOutput(fileName, (int)opMode, useCasPol);
                    if (e != null) throw e;
                }
                else throw new ApplicationException("Unable to create proxy for the ADXPrimaryOutput class.");
            }
            finally
            {
                // A new delegate for the same static method compares equal, so this removes the
                // handler added above.
                if (currentDomain != null) currentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
                // Unloading drops every assembly loaded in the worker domain, including the
                // add-in.
                if (domain != null) AppDomain.Unload(domain);
            }
        }

        public static void Examine(bool scanDependencies, string assemblyfile, int handle, ref string processor, ref string version, ref string publicToken, ref string culture, ref string dependencies, ref string appName, ref string publisher, ref int apps)
        {
            Evidence evidence = null;
            AppDomain domain = null;
            string domainName = "ADXPublish: " + Guid.NewGuid().ToString();
            string fileName = Path.GetFullPath(assemblyfile);
            ADXPrimaryOutput worker = null;
            AppDomain currentDomain = null;

            try
            {
                // Shadow copying is off and the application base is the add-in's folder, so
                // references made by the add-in are resolved next to it.
                AppDomainSetup setup = new AppDomainSetup(); setup.ShadowCopyFiles = "false";
                setup.ApplicationBase = Path.GetDirectoryName(assemblyfile);
                currentDomain = AppDomain.CurrentDomain;
                currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
                domain = AppDomain.CreateDomain(domainName, evidence, setup);
                if (domain == null) throw new ApplicationException("Unable to create an instance of the AppDomain class.");
                worker = domain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(ADXPrimaryOutput)).Location, typeof(ADXPrimaryOutput).FullName) as ADXPrimaryOutput;
                if (worker != null)
                {
                    worker.SetHandle(handle);
                    Exception e = worker.ExaminePrimaryOutput(scanDependencies, fileName, ref processor, ref version, ref publicToken, ref culture, ref dependencies, ref appName, ref publisher, ref apps);
                    if (e != null) throw e;
                }
                else throw new ApplicationException("Unable to create proxy for the ADXPrimaryOutput class.");
            }
            finally
            {
                if (currentDomain != null) currentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
                if (domain != null) AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Answers every resolution the current domain cannot complete with this wizard assembly,
        /// whatever name was requested.
        /// </summary>
        public static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            return typeof(RegistrationRunner).Assembly;
        }
    }
}
