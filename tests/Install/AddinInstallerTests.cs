using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using ObroVik.Stubs;
using Xunit;

namespace ObroVik.Tests.Install
{
    /// <summary>The add-in installer action (006), run by the installer stand-in as Windows setup runs it.</summary>
    public class AddinInstallerTests
    {
        private static readonly string Action = typeof(ObroVik.VSTO.Install.ADXAddinInstaller).Assembly.Location;

        /// <summary>An add-in built against ObroVik.VSTO, with its manifest beside it; named for its base, as one process loads each name once.</summary>
        private static string BuildAddin(string addinBase)
        {
            string dir = Host.NewDir("addin");
            string source = @"
namespace MyAddin
{
    public class ThisAddIn : Microsoft.Office.Tools.AddIn { }
    public class AddinModule : ObroVik.VSTO." + addinBase + @"
    {
        private ObroVik.VSTO.OBDELIXCommandBar myBar = new ObroVik.VSTO.OBDELIXCommandBar();
        private ObroVik.VSTO.OBDELIXCommandBar tempBar = new ObroVik.VSTO.OBDELIXCommandBar();
        public AddinModule() { myBar.CommandBarName = ""My Bar""; tempBar.CommandBarName = ""Temp Bar""; tempBar.Temporary = true; }
    }
}";
            CompilerParameters options = new CompilerParameters(new[] {
                "System.dll", typeof(ObroVik.VSTO.OBDELIXAddinModule).Assembly.Location, typeof(Microsoft.Office.Tools.AddIn).Assembly.Location },
                Path.Combine(dir, addinBase + ".dll"));
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            Assert.Empty(built.Errors);
            string manifest = Path.Combine(dir, "MyAddin.dll.manifest");
            File.WriteAllText(manifest, @"<?xml version=""1.0"" encoding=""utf-8""?>
<assembly xmlns=""urn:schemas-microsoft-com:asm.v1"" xmlns:asmv2=""urn:schemas-microsoft-com:asm.v2"">
  <assemblyIdentity name=""MyAddin.dll.manifest"" version=""1.0.0.0"" />
  <asmv2:dependency><asmv2:dependentAssembly><assemblyIdentity name=""" + addinBase + @".dll"" version=""1.0.0.0"" /></asmv2:dependentAssembly></asmv2:dependency>
  <asmv2:entryPoint><asmv2:clrClassInvocation class=""MyAddin.ThisAddIn"" /></asmv2:entryPoint>
</assembly>");
            return manifest;
        }

        private static int Setup(System.Collections.Generic.List<string> dialogs, params string[] args)
        {
            return Host.Run(() => InstallUtil.Main(args), "Continue", dialogs);
        }

        [Fact]
        public void Uninstall_removes_the_permanent_bars_of_the_addin_from_its_host()
        {
            string manifest = BuildAddin("OBDELIXOutlookAddin");
            OfficeApplication.Deleted.Clear();

            Assert.Equal(0, Setup(null, "/Manifest=" + manifest, Action));
            Assert.Empty(OfficeApplication.Deleted);
            Assert.Equal(0, Setup(null, "/u", "/Manifest=" + manifest, Action));
            Assert.Equal(new[] { "Outlook: My Bar" }, OfficeApplication.Deleted);
        }

        [Fact]
        public void Uninstall_without_a_manifest_does_nothing_and_a_host_that_cannot_start_ends_in_the_error_dialog()
        {
            OfficeApplication.Deleted.Clear();
            var dialogs = new System.Collections.Generic.List<string>();
            Assert.Equal(0, Setup(dialogs, "/u", "/Manifest=" + Path.Combine(Host.Root, "none.manifest"), Action));
            Assert.Empty(dialogs);

            string manifest = BuildAddin("OBDELIXVisioAddin");
            Assert.Equal(0, Setup(dialogs, "/u", "/Manifest=" + manifest, Action));
            Assert.Contains("ObroVik Installer Library", Assert.Single(dialogs));
            Assert.Empty(OfficeApplication.Deleted);
        }
    }
}
