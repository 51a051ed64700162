// The members of the stand-in Visual Studio that the add-in project and item wizard (003) calls
// beyond the others: Visual Studio 2008's registry root, its commands and tool windows, making a
// solution and adding projects to it from a file or a template folder, the build properties of
// a project (kept in its project file, the ComVisible one in its AssemblyInfo), the code model of
// its items (CodeModel.cs) and CopyLocal of a reference.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ObroVik.Stubs.VisualStudio
{
    public partial class Dte
    {
        /// <summary>The tool window that lists the selected object's properties.</summary>
        public const string PropertiesWindow = "{3AE79031-E1BC-11D0-8F78-00A0C9110057}";
        private Collection<Window> windows;

        public string RegistryRoot
        {
            get { return @"Software\Microsoft\VisualStudio\9.0"; }
        }

        public Commands Commands
        {
            get { return new Commands(); }
        }

        public Collection<Window> Windows
        {
            get
            {
                if (windows == null)
                {
                    windows = new Collection<Window>(typeof(EnvDTE.Windows), w => w.ObjectKind);
                    windows.Items.Add(MainWindow);
                    windows.Items.Add(new Window("Properties") { ObjectKind = PropertiesWindow });
                }
                return windows;
            }
        }

        /// <summary>File.SaveAll saves the projects and the solution, when it has a file.</summary>
        public void ExecuteCommand(string name, string args)
        {
            Console.WriteLine("command: " + name);
            if (name != "File.SaveAll") return;
            foreach (Project project in Solution.Projects.Items)
                project.Save();
            if (Solution.FullName != string.Empty)
                Solution.SaveAs(Solution.FullName);
        }
    }

    public class Commands : ComPart
    {
        public Commands() : base(typeof(EnvDTE.Commands))
        {
        }

        public Command Item(object index, int id)
        {
            return new Command((string)index);
        }
    }

    /// <summary>A command; the stand-in carries out only File.SaveAll (Dte.ExecuteCommand).</summary>
    public class Command : ComPart
    {
        public Command(string name) : base(typeof(EnvDTE.Command))
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsAvailable
        {
            get { return Name == "File.SaveAll"; }
        }
    }

    public partial class Window
    {
        /// <summary>The main window is a real (hidden) window, so that dialogs can be shown over it.</summary>
        internal System.Windows.Forms.Form Form { get; set; }

        public string ObjectKind { get; set; }

        public bool Visible { get; set; }

        public object Object
        {
            get { return null; }
        }
    }

    public partial class Solution
    {
        private string fullName = string.Empty;

        public string FullName
        {
            get { return fullName; }
        }

        public void Create(string destination, string name)
        {
            Projects.Items.Clear();
            fullName = Path.Combine(destination, name + ".sln");
        }

        /// <summary>Opens the project file; exclusively, it closes the open solution first.</summary>
        public Project AddFromFile(string fileName, bool exclusive)
        {
            if (exclusive)
            {
                Projects.Items.Clear();
                fullName = string.Empty;
            }
            Project project = new Project(fileName);
            Projects.Items.Add(project);
            return project;
        }

        /// <summary>Copies the template's folder to the destination, its project file under the given name, and opens it.</summary>
        public Project AddFromTemplate(string fileName, string destination, string projectName, bool exclusive)
        {
            string from = Path.GetDirectoryName(Path.GetFullPath(fileName));
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(destination, file == Path.GetFullPath(fileName) ? projectName : file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to, true);
            }
            return AddFromFile(Path.Combine(destination, projectName), exclusive);
        }

        /// <summary>Writes the solution file listing its projects.</summary>
        public void SaveAs(string fileName)
        {
            fullName = Path.GetFullPath(fileName);
            string folder = Path.GetDirectoryName(fullName) + Path.DirectorySeparatorChar;
            string text = "Microsoft Visual Studio Solution File, Format Version 10.00\r\n# Visual Studio 2008\r\n";
            foreach (Project project in Projects.Items)
            {
                string path = project.FileName.StartsWith(folder) ? project.FileName.Substring(folder.Length) : project.FileName;
                string guid = (string)project.Xml.Root.Descendants(project.Ns + "ProjectGuid").FirstOrDefault() ?? Guid.NewGuid().ToString("B").ToUpperInvariant();
                text += "Project(\"" + project.Kind + "\") = \"" + project.Name + "\", \"" + path.Replace('/', '\\') + "\", \"" + guid + "\"\r\nEndProject\r\n";
            }
            File.WriteAllText(fullName, text + "Global\r\nEndGlobal\r\n");
        }
    }

    public partial class Project
    {
        private static readonly string[] buildProperties = { "SignAssembly", "AssemblyOriginatorKeyFile", "ManifestCertificateThumbprint", "ManifestKeyFile", "SignManifests" };
        private static readonly Regex comVisible = new Regex(@"ComVisible\((true|false)\)", RegexOptions.IgnoreCase);

        private string AssemblyInfo
        {
            get
            {
                return new[] { @"Properties\AssemblyInfo.cs", @"My Project\AssemblyInfo.vb" }
                    .Select(f => Path.Combine(Directory, f.Replace('\\', Path.DirectorySeparatorChar))).FirstOrDefault(File.Exists);
            }
        }

        /// <summary>The build properties the wizards set, read from the project file (ComVisible from AssemblyInfo).</summary>
        private void AddBuildProperties()
        {
            foreach (string name in buildProperties)
                Properties.Items.Add(new Property(name, (string)Xml.Root.Descendants(Ns + name).FirstOrDefault() ?? string.Empty));
            Match visible = AssemblyInfo == null ? Match.Empty : comVisible.Match(File.ReadAllText(AssemblyInfo));
            Properties.Items.Add(new Property("ComVisible", visible.Success && bool.Parse(visible.Groups[1].Value)));
        }

        /// <summary>Writes the build properties into the project file (and AssemblyInfo), and saves it under that name.</summary>
        public void Save(string fileName)
        {
            XElement group = Xml.Root.Elements(Ns + "PropertyGroup").First();
            foreach (string name in buildProperties)
            {
                object value = Properties.Item(name).Value;
                if (value is bool || (value as string) != string.Empty)
                    group.SetElementValue(Ns + name, value is bool ? value.ToString().ToLowerInvariant() : value);
            }
            string assemblyInfo = AssemblyInfo;
            if (assemblyInfo != null)
            {
                string text = File.ReadAllText(assemblyInfo);
                string visible = comVisible.Replace(text, "ComVisible(" + ((bool)Properties.Item("ComVisible").Value ? "true" : "false") + ")");
                if (visible != text) File.WriteAllText(assemblyInfo, assemblyInfo.EndsWith(".vb") ? visible.Replace("ComVisible(true)", "ComVisible(True)").Replace("ComVisible(false)", "ComVisible(False)") : visible);
            }
            FileName = Path.GetFullPath(fileName);
            Save();
        }
    }

    public partial class ProjectItems
    {
        /// <summary>Adds a file of the project folder to the project.</summary>
        public ProjectItem AddFromFile(string fileName)
        {
            return AddFromFileCopy(fileName);
        }
    }

    public partial class ProjectItem
    {
        /// <summary>The code model of a C# or VB file; other files have none.</summary>
        public FileCodeModel FileCodeModel
        {
            get
            {
                string file = get_FileNames(1);
                return file.EndsWith(".cs") || file.EndsWith(".vb") ? new FileCodeModel(file) : null;
            }
        }

        /// <summary>The items under this one: a folder's contents.</summary>
        public Collection<ProjectItem> ProjectItems { get; private set; }
    }

    public partial class Reference
    {
        /// <summary>Whether the assembly is copied to the output folder: the reference's Private.</summary>
        public bool CopyLocal
        {
            get
            {
                XElement value = item.Element(project.Ns + "Private");
                return value == null || bool.Parse(value.Value);
            }
            set
            {
                item.SetElementValue(project.Ns + "Private", value ? "True" : "False");
                project.Save();
            }
        }
    }
}
