using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ObroVik.Stubs.VisualStudio;
using Xunit;

namespace ObroVik.Tests.Wizards
{
    /// <summary>The folder-form item wizard (007), run by the stand-in Visual Studio as "Add New Item".</summary>
    public class NewFolderFormWizardTests
    {
        private static int AddItem(string folder, List<string> dialogs = null, string item = "FolderForm1.cs", string wizard = "ADXOLFOLDERFORM")
        {
            return Host.Run(() => Program.Main("additem", folder, item, "ADXOLVSTO2005.NewFolderFormWizard", "WIZARD_NAME = " + wizard), "OK", dialogs);
        }

        [Fact]
        public void Outlook_form_is_rendered_entered_in_the_project_and_its_assembly_referenced_unpinned()
        {
            string folder = AddinProject.Create(true);

            Assert.Equal(0, AddItem(folder));

            string form = File.ReadAllText(Path.Combine(folder, "FolderForm1.cs"));
            Assert.Contains("namespace Contoso.Addin", form);
            Assert.Contains("public class FolderForm1 : ObroVik.OL.OBDELIXOlForm", form);
            XElement project = XElement.Load(Path.Combine(folder, "Addin.csproj"));
            Assert.Single(AddinProject.Items(project, "Compile"), c => (string)c.Attribute("Include") == "FolderForm1.cs");
            XElement reference = Assert.Single(AddinProject.Items(project, "Reference"), r => (string)r.Attribute("Include") == "ObroVik.OL.VSTO.2005");
            Assert.Equal("False", reference.Elements().Single(e => e.Name.LocalName == "SpecificVersion").Value);
        }

        [Fact]
        public void Each_form_is_written_in_a_VB_project()
        {
            foreach (string wizard in new[] { "ADXOLFOLDERFORM", "ADXXXLFORM", "ADXXWDFORM", "ADXXPPFORM" })
            {
                string folder = AddinProject.Create(true, "vb");

                Assert.Equal(0, AddItem(folder, null, "Form1.vb", wizard));

                string form = File.ReadAllText(Path.Combine(folder, "Form1.vb"));
                Assert.Contains("Public Class Form1", form);
                Assert.Contains(wizard == "ADXOLFOLDERFORM" ? "Inherits ObroVik.OL.OBDELIXOlForm" : "Inherits UserControl", form);
                Assert.Contains("Include=\"Form1.vb\"", File.ReadAllText(Path.Combine(folder, "Addin.vbproj")));
            }
        }

        [Fact]
        public void Project_without_the_product_reference_is_refused_and_left_alone()
        {
            string folder = AddinProject.Create(false);
            string before = File.ReadAllText(Path.Combine(folder, "Addin.csproj"));
            List<string> dialogs = new List<string>();

            Assert.Equal(1, AddItem(folder, dialogs));

            Assert.Equal("ObroVik 2009 for VSTO: ", Assert.Single(dialogs));
            Assert.False(File.Exists(Path.Combine(folder, "FolderForm1.cs")));
            Assert.Equal(before, File.ReadAllText(Path.Combine(folder, "Addin.csproj")));
        }
    }

    /// <summary>SolutionManager (001) on a project of the stand-in Visual Studio.</summary>
    public class SolutionManagerTests
    {
        [Fact]
        public void AddReferenceToProject_adds_the_reference_once_and_unpins_its_version()
        {
            Project project = new Project(Path.Combine(AddinProject.Create(true), "Addin.csproj"));

            SolutionManager.AddReferenceToProject(project.Object, "ObroVik.XL.VSTO.2005.dll", "ObroVik.XL.VSTO.2005");
            SolutionManager.AddReferenceToProject(project.Object, "ObroVik.XL.VSTO.2005.dll", "ObroVik.XL.VSTO.2005");

            XElement reference = Assert.Single(AddinProject.Items(XElement.Load(project.FileName), "Reference"),
                r => (string)r.Attribute("Include") == "ObroVik.XL.VSTO.2005");
            Assert.Equal("False", reference.Elements().Single(e => e.Name.LocalName == "SpecificVersion").Value);
        }
    }

    /// <summary>An add-in project folder: Addin.csproj or Addin.vbproj (namespace Contoso.Addin) with one source file.</summary>
    internal static class AddinProject
    {
        internal static string Create(bool referencesProduct, string language = "cs")
        {
            string folder = Host.NewDir("Addin");
            File.WriteAllText(Path.Combine(folder, "AddinModule." + language), "");
            File.WriteAllText(Path.Combine(folder, "Addin." + language + "proj"),
                "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                "  <PropertyGroup>\n    <RootNamespace>Contoso.Addin</RootNamespace>\n  </PropertyGroup>\n" +
                "  <ItemGroup>\n" + (referencesProduct ? "    <Reference Include=\"ObroVik.VSTO\" />\n" : "") +
                "    <Reference Include=\"System\" />\n  </ItemGroup>\n" +
                "  <ItemGroup>\n    <Compile Include=\"AddinModule." + language + "\" />\n  </ItemGroup>\n</Project>\n");
            return folder;
        }

        internal static IEnumerable<XElement> Items(XElement project, string type)
        {
            return project.Descendants().Where(e => e.Name.LocalName == type);
        }
    }
}
