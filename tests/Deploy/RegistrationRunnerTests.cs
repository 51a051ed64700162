using System;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using Microsoft.Win32;
using ObroVik.VSTO.Wizard;
using Xunit;

namespace ObroVik.Tests.Deploy
{
    /// <summary>The add-in registration of 003, as the publish dialog's host runs it on a built add-in.</summary>
    public class RegistrationRunnerTests
    {
        private const string Addins = @"Software\Microsoft\Office\Outlook\Addins\";

        /// <summary>An Outlook add-in built against ObroVik.VSTO, with its name, description and load behavior set.</summary>
        internal static string BuildAddin(string dir, string name, string version)
        {
            string source = @"
[assembly: System.Reflection.AssemblyVersion(""" + version + @""")]
[assembly: System.Reflection.AssemblyProduct(""My Add-in"")]
[assembly: System.Reflection.AssemblyCompany(""My Company"")]
namespace " + name + @"
{
    [System.Runtime.InteropServices.ProgId(""" + name + @".AddinModule"")]
    public class AddinModule : ObroVik.VSTO.OBDELIXOutlookAddin
    {
        public AddinModule() { AddinName = ""My Add-in""; Description = ""Shows my bar""; LoadBehavior = ObroVik.VSTO.OBDELIXLoadBehavior._Connected; }
    }
}";
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name + ".dll");
            CompilerParameters options = new CompilerParameters(new[] { "System.dll", typeof(ObroVik.VSTO.OBDELIXAddinModule).Assembly.Location }, file);
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            Assert.Empty(built.Errors);
            File.Copy(typeof(ObroVik.VSTO.OBDELIXAddinModule).Assembly.Location, Path.Combine(dir, "ObroVik.VSTO.dll"), true);
            return file;
        }

        /// <summary>
        /// Reads the registry in a domain of its own: Mono keeps a domain's registry keys in memory,
        /// so this one does not see what the worker domain wrote, and each key written here is
        /// flushed for the worker to see.
        /// </summary>
        private class Reader : MarshalByRefObject
        {
            public string Read(string key, string name)
            {
                RegistryKey found = Registry.CurrentUser.OpenSubKey(key);
                return found == null ? "(none)" : Convert.ToString(found.GetValue(name));
            }
        }

        private static void AddinKey(string progId, string manifest)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(Addins + progId);
            key.SetValue("Manifest", manifest);
            key.Flush();
        }

        [Fact]
        public void Register_writes_the_addin_key_and_removes_stale_keys_of_the_same_folder()
        {
            string dir = Host.NewDir("registered");
            string addin = BuildAddin(dir, "RegAddin", "1.0.0.0");
            AddinKey("RegAddin.AddinModule", Path.Combine(dir, "RegAddin.dll.manifest") + "|vstolocal");
            AddinKey("OldAddin.AddinModule", Path.Combine(dir, "OldAddin.dll.manifest") + "|vstolocal");
            AddinKey("Other.AddinModule", Path.Combine(Host.Root, "Other.dll.manifest"));

            RegistrationRunner.Execute(addin, 0, ADXMode.Register, false);

            AppDomain domain = AppDomain.CreateDomain("reader");
            try
            {
                Reader reader = (Reader)domain.CreateInstanceAndUnwrap(typeof(Reader).Assembly.FullName, typeof(Reader).FullName);
                Assert.Equal("My Add-in", reader.Read(Addins + "RegAddin.AddinModule", "FriendlyName"));
                Assert.Equal("Shows my bar", reader.Read(Addins + "RegAddin.AddinModule", "Description"));
                Assert.Equal("1", reader.Read(Addins + "RegAddin.AddinModule", "LoadBehavior"));
                Assert.Equal("(none)", reader.Read(Addins + "OldAddin.AddinModule", "Manifest"));
                Assert.Equal(Path.Combine(Host.Root, "Other.dll.manifest"), reader.Read(Addins + "Other.AddinModule", "Manifest"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
