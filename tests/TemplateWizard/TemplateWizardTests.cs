using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ObroVik.Stubs.VisualStudio;
using Xunit;

namespace ObroVik.Tests.TemplateWizard
{
    /// <summary>
    /// The template item wizard (004) run by the stand-in Visual Studio as "Add New Item" with one of
    /// the product's item templates (a .vstemplate naming the wizard, whose name selects the item).
    /// </summary>
    public class TemplateWizardTests
    {
        private static readonly string[] Kinds = { "ADXModule", "OptionsPage", "OutlookItemsEventsClass", "OutlookFoldersEventsClass", "OutlookItemEventsClass", "ClickOnceModule" };

        /// <summary>An Outlook add-in project in C# or VB (namespace Contoso.Addin) with its ThisAddIn, AssemblyInfo (not ComVisible) and
        /// the reference to ObroVik.VSTO, or else that folder as its ReferencePath; the module's text is put at the path given.</summary>
        private static string AddinProject(string ext, bool addin = true, string module = null, string moduleFile = "OBDELIXModule.cs", bool reference = true)
        {
            string folder = Host.NewDir("VstoAddin");
            bool vb = ext == "vb";
            File.WriteAllText(Path.Combine(folder, "ThisAddIn." + ext), vb
                ? "Public Class ThisAddIn\n    Private Sub ThisAddIn_Startup(ByVal sender As Object, ByVal e As System.EventArgs) Handles Me.Startup\n    End Sub\n" +
                  "    Private Sub ThisAddIn_Shutdown(ByVal sender As Object, ByVal e As System.EventArgs) Handles Me.Shutdown\n    End Sub\nEnd Class\n"
                : "namespace Contoso.Addin\n{\n    public partial class ThisAddIn\n    {\n        private void ThisAddIn_Startup(object sender, System.EventArgs e)\n        {\n        }\n\n" +
                  "        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)\n        {\n        }\n    }\n}\n");
            string vsto = typeof(ObroVik.VSTO.OBDELIXAddinModule).Assembly.Location, moduleAt = Path.Combine(folder, moduleFile.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(moduleAt));
            if (module != null) File.WriteAllText(moduleAt, module);
            Directory.CreateDirectory(Path.Combine(folder, vb ? "My Project" : "Properties"));
            File.WriteAllText(Path.Combine(folder, vb ? "My Project" : "Properties", "AssemblyInfo." + ext), vb ? "<Assembly: ComVisible(False)>\n" : "[assembly: ComVisible(false)]\n");
            File.WriteAllText(Path.Combine(folder, "Addin." + ext + "proj"),
                "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                "  <PropertyGroup>\n    <RootNamespace>Contoso.Addin</RootNamespace>\n" + (reference ? "" : "    <ReferencePath>" + Path.GetDirectoryName(vsto) + "</ReferencePath>\n") + "  </PropertyGroup>\n" +
                (reference ? "  <ItemGroup>\n    <Reference Include=\"ObroVik.VSTO\">\n      <HintPath>" + vsto + "</HintPath>\n    </Reference>\n  </ItemGroup>\n" : "") +
                "  <ItemGroup>\n    <Compile Include=\"ThisAddIn." + ext + "\" />\n" + (module != null ? "    <Compile Include=\"" + moduleFile + "\" />\n" : "") + "  </ItemGroup>\n" +
                (addin ? "  <ProjectExtensions>\n    <VisualStudio>\n      <FlavorProperties GUID=\"{BAA0C2D2-18E2-41B9-852F-F413020CAA33}\">\n" +
                    "        <ProjectProperties HostName=\"Outlook\" OfficeVersion=\"12.0\" ApplicationType=\"Outlook\" />\n" +
                    "        <Host Name=\"Outlook\" GeneratedCodeNamespace=\"Contoso.Addin\">\n          <HostItem Name=\"ThisAddIn\" Code=\"ThisAddIn." + ext + "\" CanonicalName=\"AddIn\" />\n        </Host>\n" +
                    "      </FlavorProperties>\n    </VisualStudio>\n  </ProjectExtensions>\n" : "") + "</Project>\n");
            return folder;
        }

        /// <summary>The item template of that name: one file whose text is the replacements the wizard fills.</summary>
        private static string ItemTemplate(string kind)
        {
            string folder = Host.NewDir(kind);
            File.WriteAllText(Path.Combine(folder, kind + ".txt"), kind == "ADXModule" ? "$rootnamespace$ $class$ $base_class$ $app_property$" : "$rootnamespace$ $class$");
            File.WriteAllText(Path.Combine(folder, kind + ".vstemplate"),
                "<VSTemplate Version=\"2.0.0\" Type=\"Item\" xmlns=\"http://schemas.microsoft.com/developer/vstemplate/2005\">\n" +
                "  <TemplateContent>\n    <ProjectItem ReplaceParameters=\"true\">" + kind + ".txt</ProjectItem>\n  </TemplateContent>\n" +
                "  <WizardExtension>\n    <Assembly>ObroVik.VSTO3Wizard</Assembly>\n    <FullClassName>ObroVik.VSTO.Wizard.ADXVSTO3Wizard</FullClassName>\n  </WizardExtension>\n</VSTemplate>\n");
            return Path.Combine(folder, kind + ".vstemplate");
        }

        private static int AddItem(string project, string item, string template, List<string> dialogs)
        {
            return Host.Run(() => Program.Main("addtemplate", project, item, template), "OK", dialogs);
        }

        [Fact]
        public void Each_item_kind_is_filled_in_and_added_to_a_CSharp_and_a_VB_addin_project()
        {
            foreach (string ext in new[] { "cs", "vb" })
                foreach (string kind in Kinds)
                {
                    string project = AddinProject(ext);
                    List<string> dialogs = new List<string>();

                    Assert.Equal(0, AddItem(project, "MyItem." + ext, ItemTemplate(kind), dialogs));

                    Assert.Empty(dialogs);
                    Assert.Equal(kind == "ADXModule" ? "Contoso.Addin MyItem OBDELIXOutlookAddin OutlookApp" : "Contoso.Addin MyItem", File.ReadAllText(Path.Combine(project, "MyItem." + ext)));
                    Assert.Contains("Include=\"MyItem." + ext + "\"", File.ReadAllText(Path.Combine(project, "Addin." + ext + "proj")));
                    string thisAddIn = File.ReadAllText(Path.Combine(project, "ThisAddIn." + ext));
                    if (kind == "ADXModule")
                        Assert.Contains(ext == "cs" ? "MyItem.Initialize(this, typeof(MyItem));" : "MyItem.Initialize(Me, System.Type.GetType(\"Addin.MyItem\"))", thisAddIn);
                    else
                        Assert.DoesNotContain("MyItem", thisAddIn);
                    // an Outlook options page makes the project ComVisible, and that is written
                    Assert.Contains("ComVisible(" + (kind == "OptionsPage") + ")", File.ReadAllText(Path.Combine(project, ext == "vb" ? "My Project" : "Properties", "AssemblyInfo." + ext)), System.StringComparison.OrdinalIgnoreCase);
                }
        }

        [Fact]
        public void A_module_for_a_project_without_the_product_reference_adds_the_reference_with_the_file_s_full_path()
        {
            string project = AddinProject("cs", reference: false);

            Assert.Equal(0, AddItem(project, "MyModule.cs", ItemTemplate("ADXModule"), new List<string>()));

            Assert.True(File.Exists(Path.Combine(project, "MyModule.cs")));
            XElement reference = XElement.Load(Path.Combine(project, "Addin.csproj")).Descendants().Single(e => e.Name.LocalName == "Reference");
            Assert.Equal("ObroVik.VSTO", (string)reference.Attribute("Include"));
            Assert.Equal(typeof(ObroVik.VSTO.OBDELIXAddinModule).Assembly.Location, reference.Elements().Single(e => e.Name.LocalName == "HintPath").Value);
        }

        [Fact]
        public void A_second_module_and_an_item_for_a_project_that_is_no_addin_are_refused()
        {
            string project;
            List<string> dialogs = new List<string>();
            foreach (string moduleFile in new[] { "OBDELIXModule.cs", @"Modules\OBDELIXModule.cs" })
            {
                project = AddinProject("cs", module: "using ObroVik.VSTO;\nnamespace Contoso.Addin\n{\n    public class OBDELIXModule : OBDELIXOutlookAddin\n    {\n    }\n}\n", moduleFile: moduleFile);
                dialogs.Clear();
                Assert.Equal(1, AddItem(project, "MyModule.cs", ItemTemplate("ADXModule"), dialogs));
                Assert.Equal(new[] { "ObroVik 2009 for VSTO: " }, dialogs);
                Assert.False(File.Exists(Path.Combine(project, "MyModule.cs")));
                Assert.DoesNotContain("MyModule", File.ReadAllText(Path.Combine(project, "ThisAddIn.cs")));
            }

            project = AddinProject("cs", addin: false);
            dialogs.Clear();
            Assert.Equal(1, AddItem(project, "MyPage.cs", ItemTemplate("OptionsPage"), dialogs));
            Assert.Equal(new[] { "ObroVik.VSTO3Wizard: " }, dialogs);
            Assert.False(File.Exists(Path.Combine(project, "MyPage.cs")));
        }
    }
}
