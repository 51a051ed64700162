// Stand-in for the Windows setup host of installer actions (InstallUtil, or msiexec running a
// custom action): loads the assembly, creates each [RunInstaller(true)] installer, fills its
// Context from the /Name=value arguments and runs the install transaction: Install, then Commit,
// or Rollback when Install fails; or Uninstall. Mono's System.Configuration.Install neither parses
// the arguments nor raises the installer events, so this host does both, as the framework does
// on Windows: OnBeforeX, X, OnAfterX.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace ObroVik.Stubs
{
    public static class InstallUtil
    {
        /// <summary>InstallUtil.exe [/u] [/Name=value …] assembly: 0 when the step ran to its end.</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // The assembly comes last, after the options (a path on Linux starts with '/' too).
            string path = args[args.Length - 1];
            string[] options = args.Take(args.Length - 1).ToArray();
            bool uninstall = options.Any(a => a == "/u" || a == "/uninstall");
            Assembly assembly = Assembly.LoadFrom(path);
            foreach (Type type in assembly.GetTypes().Where(IsInstaller))
            {
                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = new InstallContext(null, new string[0]);
                installer.Context.Parameters["assemblypath"] = assembly.Location;
                foreach (string arg in options.Where(a => a.StartsWith("/") && a.Contains("=")))
                {
                    int eq = arg.IndexOf('=');
                    installer.Context.Parameters[arg.Substring(1, eq - 1)] = arg.Substring(eq + 1);
                }
                IDictionary state = new Hashtable();
                try
                {
                    if (uninstall)
                        Step(installer, "Uninstall", state);
                    else if (!Install(installer, state))
                        return 1;
                }
                catch (Exception e)
                {
                    Console.WriteLine("{0}: {1}", type.FullName, Inner(e).Message);
                    return 1;
                }
                Console.WriteLine("{0}: {1} done", type.FullName, uninstall ? "Uninstall" : "Install");
            }
            return 0;
        }

        /// <summary>Install and Commit, or Rollback when Install fails.</summary>
        private static bool Install(Installer installer, IDictionary state)
        {
            try
            {
                Step(installer, "Install", state);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}: install failed, rolling back: {1}", installer.GetType().FullName, Inner(e).Message);
                Step(installer, "Rollback", state);
                return false;
            }
            Step(installer, "Commit", state);
            return true;
        }

        private static bool IsInstaller(Type type)
        {
            RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            return run != null && run.RunInstaller && typeof(Installer).IsAssignableFrom(type) && !type.IsAbstract;
        }

        /// <summary>Raises OnBefore{step}, runs the step, raises OnAfter{step} (Commit: OnCommitting/OnCommitted).</summary>
        private static void Step(Installer installer, string step, IDictionary state)
        {
            string before = step == "Commit" ? "OnCommitting" : "OnBefore" + step;
            string after = step == "Commit" ? "OnCommitted" : "OnAfter" + step;
            Call(installer, before, state);
            typeof(Installer).GetMethod(step).Invoke(installer, new object[] { state });
            Call(installer, after, state);
        }

        private static void Call(Installer installer, string method, IDictionary state)
        {
            typeof(Installer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(installer, new object[] { state });
        }

        private static Exception Inner(Exception e)
        {
            return e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
        }
    }
}
