using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using ObroVik.Stubs.VisualStudio;
using Xunit;

namespace ObroVik.Tests.Wizard
{
    /// <summary>
    /// The add-in project and item wizard (003, ProgID ADXNET.ADXVSTOWizard) run by the stand-in
    /// Visual Studio 2008 on a machine with VSTO, Office and the Windows SDK's sn.exe (Mono's).
    /// </summary>
    public class ProjectWizardTests
    {
        private const string ProgId = "ADXNET.ADXVSTOWizard";

        [Fact]
        public void New_project_is_made_in_each_language_host_and_office_version()
        {
            foreach (string[] answers in new[] { new[] { "Visual C#", "Outlook", "2003" }, new[] { "Visual Basic", "Excel", "2007" } })
            {
                string folder = Host.NewDir("NewProject");
                List<string> dialogs = new List<string>();

                Assert.Equal(0, Product.Run(dialogs, new[] { answers[0], "&Next >", answers[1], answers[2], "&Next >", "&Finish" },
                    "newproject", folder, "MyAddin", ProgId, "WIZARD_NAME = ADXVSTOWIZ", "PROJECT_TYPE = ADDIN", "WIZARD_UI = TRUE", "WIZARD_INSTALL_PATH = " + folder));

                bool vb = answers[0] == "Visual Basic";
                string project = Path.Combine(folder, "MyAddin", "MyAddin" + (vb ? ".vbproj" : ".csproj"));
                XElement xml = XElement.Load(project);
                Assert.Equal(answers[1], xml.Descendants().First(e => e.Name.LocalName == "ProjectProperties").Attribute("HostName").Value);
                Assert.Equal(answers[2] == "2003" ? "11.0" : "12.0", xml.Descendants().First(e => e.Name.LocalName == "ProjectProperties").Attribute("OfficeVersion").Value);
                Assert.Contains(xml.Descendants().Where(e => e.Name.LocalName == "Reference"), r => (string)r.Attribute("Include") == "ObroVik.VSTO");
                Assert.Equal("MyAddin.snk", xml.Descendants().First(e => e.Name.LocalName == "AssemblyOriginatorKeyFile").Value);
                // the framework version Visual Studio 2008 passes, and the references that come with it
                Assert.Equal("v3.5", xml.Descendants().First(e => e.Name.LocalName == "TargetFrameworkVersion").Value);
                Assert.Contains(xml.Descendants().Where(e => e.Name.LocalName == "Reference"), r => (string)r.Attribute("Include") == "System.Core");
                string[] files = vb ? new[] { "ThisAddIn.vb", "OBDELIXModule.vb", "ThisAddin.Designer.xml", @"My Project/AssemblyInfo.vb", "MyAddin.snk" }
                    : new[] { "ThisAddIn.cs", "OBDELIXModule.cs", "ThisAddin.Designer.xml", @"Properties/AssemblyInfo.cs", "MyAddin.snk" };
                foreach (string file in files)
                    Assert.True(File.Exists(Path.Combine(folder, "MyAddin", file)), file);
                byte[] xmlBytes = File.ReadAllBytes(Path.Combine(folder, "MyAddin", "ThisAddin.Designer.xml"));
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'<' }, xmlBytes.Take(4).ToArray());
                string module = File.ReadAllText(Path.Combine(folder, "MyAddin", vb ? "OBDELIXModule.vb" : "OBDELIXModule.cs"));
                Assert.Contains(vb ? "Inherits OBDELIXExcelAddin" : "public class OBDELIXModule : OBDELIXOutlookAddin", module);
                if (!vb) Assert.Contains("using Office = Microsoft.Office.Core;", module);
                Assert.Single(module.ToLowerInvariant().Split(new[] { "class thisaddin" }, StringSplitOptions.None).Skip(1));
                Assert.DoesNotContain("'", module);
                Assert.Contains("\"MyAddin\\MyAddin" + (vb ? ".vbproj" : ".csproj") + "\"", File.ReadAllText(Path.Combine(folder, "MyAddin.sln")));
                // Office 2007 signs its manifests with a certificate that CryptoAPI makes: its message ends that step
                Assert.Equal(answers[2] == "2007" ? 1 : 0, dialogs.Count);
                Assert.False(File.Exists(Path.Combine(folder, "MyAddin", "MyAddin.pfx")));
            }
        }

        [Fact]
        public void Add_item_adds_each_kind_to_an_addin_project_with_the_product_reference()
        {
            foreach (string language in new[] { "cs", "vb" })
            {
                string folder = AddinProject(language);
                string[] kinds = { "ADXMODULEWIZ", "OUTLOOKOPTIONSPAGEWIZ", "OUTLOOKITEMSEVENTSWIZ", "OUTLOOKFOLDERSEVENTSWIZ", "OUTLOOKITEMEVENTSWIZ", "ADXCLICKONCEMODULEWIZ" };
                foreach (string kind in kinds)
                    Assert.Equal(0, Product.Run(new List<string>(), new string[0], "additem", folder, kind + "1." + language, ProgId, "WIZARD_NAME = " + kind, "PROJECT_TYPE = ADDIN"));

                XElement project = XElement.Load(Path.Combine(folder, "Addin." + language + "proj"));
                foreach (string kind in kinds)
                {
                    Assert.Contains(project.Descendants().Where(e => e.Name.LocalName == "Compile"), c => (string)c.Attribute("Include") == kind + "1." + language);
                    Assert.Contains("class " + kind.ToLowerInvariant() + "1", File.ReadAllText(Path.Combine(folder, kind + "1." + language)).ToLowerInvariant());
                }
                XElement reference = project.Descendants().Single(e => e.Name.LocalName == "Reference" && (string)e.Attribute("Include") == "ObroVik.VSTO");
                Assert.Equal(new[] { "False", "False" }, reference.Elements().Where(e => e.Name.LocalName == "Private" || e.Name.LocalName == "SpecificVersion").Select(e => e.Value));
                string host = File.ReadAllText(Path.Combine(folder, "ThisAddIn." + language));
                Assert.Single(host.Split(new[] { "ADXMODULEWIZ1.Initialize(" }, StringSplitOptions.None).Skip(1));
                Assert.Single(host.Split(new[] { "ADXMODULEWIZ1.Finalize(" }, StringSplitOptions.None).Skip(1));
                string module = File.ReadAllText(Path.Combine(folder, "ADXMODULEWIZ1." + language));
                Assert.Single(module.Split(new[] { "ADXMODULEWIZ1.CurrentInstance" }, StringSplitOptions.None).Skip(1));
            }
        }

        [Fact]
        public void Add_item_refuses_a_second_module_also_in_a_folder_or_a_new_Project_addin_a_project_not_for_an_addin_and_a_name_not_of_letters_and_digits()
        {
            string withModule = AddinProject("cs", "AddinModule.cs"), inFolder = AddinProject("cs", @"Modules\AddinModule.cs"), plain = Host.NewDir("Library"), named = AddinProject("cs");
            File.WriteAllText(Path.Combine(plain, "Library.csproj"), "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n  <PropertyGroup>\n    <RootNamespace>Library</RootNamespace>\n  </PropertyGroup>\n</Project>\n");
            string project = Host.NewDir("NewProject");
            Assert.Equal(0, Product.Run(new List<string>(), new[] { "Visual C#", "&Next >", "Project", "2007", "&Next >", "&Finish" },
                "newproject", project, "MyAddin", ProgId, "WIZARD_NAME = ADXVSTOWIZ", "PROJECT_TYPE = ADDIN", "WIZARD_UI = TRUE", "WIZARD_INSTALL_PATH = " + project));
            foreach (string[] refused in new[] { new[] { withModule, "Module2.cs", "ObroVik 2009 for VSTO" }, new[] { inFolder, "Module2.cs", "ObroVik 2009 for VSTO" }, new[] { plain, "Module2.cs", "ObroVik for VSTO" }, new[] { named, "My Module.cs", "ObroVik 2009 for VSTO" },
                new[] { Path.Combine(project, "MyAddin"), "Module2.cs", "ObroVik 2009 for VSTO" } })
            {
                string before = string.Join("|", Directory.GetFiles(refused[0]).Select(File.ReadAllText));
                List<string> dialogs = new List<string>();

                Assert.Equal(1, Product.Run(dialogs, new string[0], "additem", refused[0], refused[1], ProgId, "WIZARD_NAME = ADXMODULEWIZ", "PROJECT_TYPE = ADDIN"));

                Assert.Equal(refused[2] + ": ", Assert.Single(dialogs));
                Assert.Equal(before, string.Join("|", Directory.GetFiles(refused[0]).Select(File.ReadAllText)));
            }
        }

        /// <summary>A VSTO 3 add-in project for Outlook 2007 (namespace Contoso.Mail), with or without a module (its path in the project).</summary>
        private static string AddinProject(string language, string module = null)
        {
            string folder = Host.NewDir("Addin");
            bool vb = language == "vb";
            File.WriteAllText(Path.Combine(folder, "ThisAddIn." + language), vb
                ? "Public Class ThisAddIn\n\n    Private Sub ThisAddIn_Startup(ByVal sender As Object, ByVal e As System.EventArgs) Handles Me.Startup\n    End Sub\n\n    Private Sub ThisAddIn_Shutdown(ByVal sender As Object, ByVal e As System.EventArgs) Handles Me.Shutdown\n    End Sub\n\nEnd Class\n"
                : "namespace Contoso.Mail\n{\n    public partial class ThisAddIn\n    {\n        private void ThisAddIn_Startup(object sender, System.EventArgs e)\n        {\n        }\n\n        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)\n        {\n        }\n    }\n}\n");
            if (module != null)
            {
                string file = Path.Combine(folder, module.Replace('\\', '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "namespace Contoso.Mail\n{\n    public class AddinModule : ObroVik.VSTO.OBDELIXOutlookAddin\n    {\n    }\n}\n");
            }
            File.WriteAllText(Path.Combine(folder, "Addin." + language + "proj"),
                "<Project ToolsVersion=\"3.5\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                "  <PropertyGroup>\n    <RootNamespace>Contoso.Mail</RootNamespace>\n  </PropertyGroup>\n" +
                "  <ItemGroup>\n    <Compile Include=\"ThisAddIn." + language + "\" />\n" + (module != null ? "    <Compile Include=\"" + module + "\" />\n" : "") + "  </ItemGroup>\n" +
                "  <Import Project=\"$(MSBuildExtensionsPath)\\Microsoft\\VisualStudio\\v9.0\\OfficeTools\\Microsoft.VisualStudio.Tools.Office.Office2007.targets\" />\n" +
                "  <ProjectExtensions>\n    <VisualStudio>\n      <FlavorProperties GUID=\"{BAA0C2D2-18E2-41B9-852F-F413020CAA33}\">\n" +
                "        <ProjectProperties HostName=\"Outlook\" HostPackage=\"{D2B20FF5-A6E5-47E1-90E8-463C6860CB05}\" OfficeVersion=\"12.0\" ApplicationType=\"Outlook\" />\n" +
                "        <Host Name=\"Outlook\">\n          <HostItem Name=\"ThisAddIn\" Code=\"ThisAddIn." + language + "\" CanonicalName=\"AddIn\" />\n" +
                "          <VSTO_CompatibleProducts>\n            <Product Code=\"{XX12XXXX-XXXX-XXXX-X000-X000000FF1CE}\" />\n          </VSTO_CompatibleProducts>\n        </Host>\n" +
                "      </FlavorProperties>\n    </VisualStudio>\n  </ProjectExtensions>\n</Project>\n");
            return folder;
        }
    }

    /// <summary>
    /// The product as installed: the stand-in Visual Studio with the wizard in Bin\Wizard and
    /// ObroVik.VSTO.dll two folders above it, where the wizard looks for it. Runs run there, in an
    /// application domain of their own, and a user answers the dialogs.
    /// </summary>
    internal class Product : MarshalByRefObject
    {
        private static readonly Lazy<AppDomain> domain = new Lazy<AppDomain>(Install);

        private static AppDomain Install()
        {
            string root = Host.NewDir("Product");
            string bin = Path.Combine(root, "Bin", "Wizard");
            string from = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(bin, file.Substring(from.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            File.Copy(Path.Combine(from, "ObroVik.VSTO.dll"), Path.Combine(root, "ObroVik.VSTO.dll"));
            // Visual Studio 2008 with VSTO 3, C# and VB; Outlook and Excel 2007; the SDK's sn.exe
            string vs = @"Software\Microsoft\VisualStudio\9.0\";
            string sdk = Path.Combine(root, "SDK");
            Directory.CreateDirectory(Path.Combine(sdk, "Bin"));
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "sn.exe"), Path.Combine(sdk, "Bin", "sn.exe"));
            SetValue(Registry.LocalMachine, vs + @"Packages\{D26B5834-CA88-4677-912A-EF20D6C4D589}", "InprocServer32", "VSTO");
            SetValue(Registry.LocalMachine, vs + @"Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", "ProjectTemplatesDir", root);
            SetValue(Registry.LocalMachine, vs + @"Projects\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", "ProjectTemplatesDir", root);
            SetValue(Registry.ClassesRoot, @"Outlook.Application\CurVer", "", "Outlook.Application.12");
            SetValue(Registry.ClassesRoot, @"Excel.Application\CurVer", "", "Excel.Application.12");
            SetValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Microsoft SDKs\Windows", "CurrentInstallFolder", sdk);
            AppDomain product = AppDomain.CreateDomain("Visual Studio", null, new AppDomainSetup { ApplicationBase = bin });
            product.SetData("ObroVik.Tests.Root", Host.Root);
            return product;
        }

        private static void SetValue(RegistryKey root, string key, string name, string value)
        {
            using (RegistryKey k = root.CreateSubKey(key))
                k.SetValue(name, value);
        }
        /// <summary>
        /// Runs the stand-in's Main there; the wizard form is answered by clicking the controls
        /// named in turn, every other dialog by its OK button (recorded in dialogs).
        /// </summary>
        internal static int Run(List<string> dialogs, string[] clicks, params string[] args)
        {
            Product product = (Product)domain.Value.CreateInstanceAndUnwrap(typeof(Product).Assembly.FullName, typeof(Product).FullName);
            string[] seen;
            int result = product.RunHere(clicks, args, out seen);
            dialogs.AddRange(seen);
            return result;
        }

        public int RunHere(string[] clicks, string[] args, out string[] seen)
        {
            List<string> dialogs = new List<string>();
            Queue<string> todo = new Queue<string>(clicks);
            int result = Host.Run(() => Program.Main(args), "OK", dialogs, form =>
            {
                if (!(form is ObroVik.VSTO.Wizard.OBDELIXWizUI)) return false;
                string next = todo.Dequeue();
                Control choice = Host.All(form).FirstOrDefault(c => c.Visible && c.Text == next && c is ButtonBase);
                if (choice is Button) ((Button)choice).PerformClick();
                else if (choice is RadioButton) ((RadioButton)choice).PerformClick();
                else Host.All(form).OfType<ComboBox>().First(c => c.Items.Contains(next)).SelectedItem = next;
                return true;
            });
            seen = dialogs.ToArray();
            return result;
        }
    }
}
