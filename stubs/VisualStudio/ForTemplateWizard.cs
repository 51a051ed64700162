// The members of the stand-in Visual Studio that a template wizard (IWizard, 004) needs: "Add New
// Item" from a .vstemplate whose WizardExtension names the wizard, run as VS runs it (the
// replacements VS fills, RunStarted with the template's path, ShouldAddProjectItem for each file,
// the files written with the replacements and added to the project, RunFinished, the project
// saved), the projects active in Solution Explorer and the path a reference resolves to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.VisualStudio.TemplateWizard;

namespace ObroVik.Stubs.VisualStudio
{
    public static partial class Program
    {
        /// <summary>Adds the item template's files to the project in the folder; 0 when every file was added.</summary>
        private static int AddTemplateItem(string folder, string itemName, string vstemplate)
        {
            Project project = Project.Open(folder);
            Dte dte = new Dte(project);
            dte.SelectedItems.Items.Add(new SelectedItem(project, null));
            XElement template = XElement.Load(vstemplate);
            XNamespace ns = template.Name.Namespace;
            string safeName = Path.GetFileNameWithoutExtension(itemName);
            Dictionary<string, string> replacements = new Dictionary<string, string>
            {
                { "$rootname$", itemName }, { "$itemname$", itemName }, { "$fileinputname$", safeName },
                { "$safeitemname$", safeName }, { "$safeitemrootname$", safeName }, { "$projectname$", project.Name },
                { "$rootnamespace$", (string)project.Properties.Item("DefaultNamespace").Value },
                { "$guid1$", Guid.NewGuid().ToString() }, { "$time$", DateTime.Now.ToString() }, { "$year$", DateTime.Now.Year.ToString() },
                { "$username$", Environment.UserName }, { "$machinename$", Environment.MachineName }, { "$clrversion$", Environment.Version.ToString() },
            };
            Dictionary<string, string> before = Snapshot(folder);
            bool added = true;
            try
            {
                XElement extension = template.Element(ns + "WizardExtension");
                IWizard wizard = (IWizard)Assembly.Load((string)extension.Element(ns + "Assembly")).CreateInstance((string)extension.Element(ns + "FullClassName"));
                wizard.RunStarted(dte.Com, replacements, WizardRunKind.AsNewItem, new object[] { Path.GetFullPath(vstemplate) });
                foreach (XElement file in template.Element(ns + "TemplateContent").Elements(ns + "ProjectItem"))
                {
                    string source = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(vstemplate)), file.Value);
                    if (!wizard.ShouldAddProjectItem(source))
                    {
                        added = false;
                        continue;
                    }
                    string text = File.ReadAllText(source), target = (string)file.Attribute("TargetFileName") ?? itemName;
                    foreach (KeyValuePair<string, string> replacement in replacements)
                    {
                        if ((string)file.Attribute("ReplaceParameters") == "true") text = text.Replace(replacement.Key, replacement.Value);
                        target = target.Replace(replacement.Key, replacement.Value);
                    }
                    File.WriteAllText(Path.Combine(folder, target), text);
                    wizard.ProjectItemFinishedGenerating((EnvDTE.ProjectItem)project.ProjectItems.AddFromFileCopy(Path.Combine(folder, target)).Com);
                }
                wizard.RunFinished();
                // VS saves the project after adding the item: its build properties, ComVisible in AssemblyInfo
                project.Save(project.FileName);
            }
            catch (Exception e)
            {
                // VS reports a wizard it cannot make, or an exception out of it, and adds nothing more
                Console.WriteLine("The wizard failed: " + e.GetBaseException().Message);
                added = false;
            }
            Console.WriteLine(added ? "added" : "not added");
            PrintChanges(before, Snapshot(folder));
            return added ? 0 : 1;
        }
    }

    public partial class Dte
    {
        /// <summary>The projects selected in Solution Explorer, or holding the selected items.</summary>
        public object ActiveSolutionProjects
        {
            get { return SelectedItems.Items.Select(s => s.ProjectItem != null ? s.ProjectItem.ContainingProject.Com : s.Project.Com).Distinct().ToArray(); }
        }
    }

    public partial class Reference
    {
        /// <summary>The file the reference resolves to: its HintPath from the project folder, or "" when it has none.</summary>
        public string Path
        {
            get
            {
                string hint = (string)item.Element(project.Ns + "HintPath");
                return hint == null ? string.Empty : System.IO.Path.GetFullPath(System.IO.Path.Combine(project.Directory, hint));
            }
        }
    }
}
