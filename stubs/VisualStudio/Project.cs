// The stand-in Visual Studio's projects: a project is a folder with its project file (.csproj or
// .vbproj, MSBuild XML). Its items and references are read from the project file, and adding one
// copies the file into the folder and enters it in the project file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ObroVik.Stubs.VisualStudio
{
    public partial class Project : ComPart
    {
        private static readonly Dictionary<string, string> kinds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".csproj", "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" },
            { ".vbproj", "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}" },
        };

        internal readonly XDocument Xml;

        public Project(string fileName) : base(typeof(EnvDTE.Project))
        {
            FileName = Path.GetFullPath(fileName);
            Name = Path.GetFileNameWithoutExtension(FileName);
            string kind;
            if (!kinds.TryGetValue(Path.GetExtension(FileName), out kind))
                throw new NotSupportedException("The stand-in Visual Studio opens .csproj and .vbproj projects: " + FileName);
            Kind = kind;
            Xml = XDocument.Load(FileName);
            ProjectItems = new ProjectItems(this);
            string[] files = { "Compile", "None", "Content", "EmbeddedResource" };
            foreach (XElement item in Xml.Root.Elements(Ns + "ItemGroup").Elements().Where(e => files.Contains(e.Name.LocalName)))
            {
                string include = (string)item.Attribute("Include");
                if (include != null) Place(ProjectItems, Directory, include);
            }
            Properties = new Collection<Property>(typeof(EnvDTE.Properties), p => p.Name);
            Properties.Items.Add(new Property("DefaultNamespace", (string)Xml.Root.Descendants(Ns + "RootNamespace").FirstOrDefault() ?? Name));
            AddBuildProperties();
            AddOutputFileName();
            Object = new VsProject(this);
        }

        /// <summary>Enters the file at its path under the folder's items; as in VS, each folder on the way is an item listing what is in it.</summary>
        private void Place(Collection<ProjectItem> items, string directory, string include)
        {
            string[] parts = include.Split(new[] { '\\', '/' }, 2);
            ProjectItem item = items.Items.FirstOrDefault(i => string.Equals(i.Name, parts[0], StringComparison.OrdinalIgnoreCase));
            if (item == null) items.Items.Add(item = new ProjectItem(this, Path.Combine(directory, parts[0])));
            if (parts.Length > 1 && parts[1].Length > 0) Place(item.ProjectItems, Path.Combine(directory, parts[0]), parts[1]);
        }

        /// <summary>Opens the one project file in the folder.</summary>
        public static Project Open(string folder)
        {
            string[] files = System.IO.Directory.GetFiles(folder).Where(f => kinds.ContainsKey(Path.GetExtension(f))).ToArray();
            if (files.Length != 1)
                throw new ArgumentException("The folder " + folder + " should hold one .csproj or .vbproj file.");
            return new Project(files[0]);
        }

        public string Name { get; private set; }

        public string Kind { get; private set; }

        public string FileName { get; private set; }

        public string FullName
        {
            get { return FileName; }
        }

        public ProjectItems ProjectItems { get; private set; }

        public Collection<Property> Properties { get; private set; }

        /// <summary>The language project (VSLangProj.VSProject in VS), which callers reach late-bound.</summary>
        public object Object { get; private set; }

        internal string Directory
        {
            get { return Path.GetDirectoryName(FileName); }
        }

        internal XNamespace Ns
        {
            get { return Xml.Root.Name.Namespace; }
        }

        /// <summary>Enters the item in the project file, in an item group holding its kind (a new group if none does).</summary>
        internal XElement Enter(XElement item)
        {
            XElement group = Xml.Root.Elements(Ns + "ItemGroup").FirstOrDefault(g => g.Elements(item.Name).Any());
            if (group == null) Xml.Root.Add(group = new XElement(Ns + "ItemGroup"));
            group.Add(item);
            Save();
            return item;
        }

        internal void Save()
        {
            using (XmlWriter writer = XmlWriter.Create(FileName, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = Xml.Declaration == null }))
                Xml.Save(writer);
        }
    }

    public partial class ProjectItems : Collection<ProjectItem>
    {
        private readonly Project project;

        public ProjectItems(Project project) : base(typeof(EnvDTE.ProjectItems), i => i.Name)
        {
            this.project = project;
        }

        public Project ContainingProject
        {
            get { return project; }
        }

        public Project Parent
        {
            get { return project; }
        }

        /// <summary>Copies the file into the project folder (unless it is there) and enters it in the project file.</summary>
        public ProjectItem AddFromFileCopy(string file)
        {
            string copy = Path.Combine(project.Directory, Path.GetFileName(file));
            if (!string.Equals(Path.GetFullPath(file), copy, StringComparison.OrdinalIgnoreCase))
                File.Copy(file, copy);
            string type = Path.GetExtension(copy) == ".cs" || Path.GetExtension(copy) == ".vb" ? "Compile" : "None";
            project.Enter(new XElement(project.Ns + type, new XAttribute("Include", Path.GetFileName(copy))));
            ProjectItem item = new ProjectItem(project, copy);
            Items.Add(item);
            return item;
        }
    }

    /// <summary>A file of the project.</summary>
    public partial class ProjectItem : ComPart
    {
        private readonly string file;

        public ProjectItem(Project project, string file) : base(typeof(EnvDTE.ProjectItem))
        {
            ContainingProject = project;
            this.file = file;
            ProjectItems = new Collection<ProjectItem>(typeof(EnvDTE.ProjectItems), i => i.Name);
        }

        public Project ContainingProject { get; private set; }

        public string Name
        {
            get { return Path.GetFileName(file); }
        }

        public string Kind
        {
            get { return EnvDTE.Constants.vsProjectItemKindPhysicalFile; }
        }

        public object Object
        {
            get { return null; }
        }

        public short FileCount
        {
            get { return 1; }
        }

        public string get_FileNames(short index)
        {
            return file;
        }

        public Window Open(string viewKind)
        {
            return new Window(Name + (string.Equals(viewKind, EnvDTE.Constants.vsViewKindDesigner, StringComparison.OrdinalIgnoreCase) ? " [Design]" : ""));
        }
    }

    public class Property : ComPart
    {
        public Property(string name, object value) : base(typeof(EnvDTE.Property))
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }

    public class VsProject
    {
        internal VsProject(Project project)
        {
            References = new References(project);
        }

        public References References { get; private set; }
    }

    /// <summary>The project's assembly references: its Reference items.</summary>
    public class References
    {
        private readonly Project project;

        internal References(Project project)
        {
            this.project = project;
        }

        /// <summary>The reference to the assembly of that name, or null.</summary>
        public Reference Find(string identity)
        {
            XElement item = project.Xml.Root.Elements(project.Ns + "ItemGroup").Elements(project.Ns + "Reference")
                .FirstOrDefault(r => string.Equals(Reference.NameOf(r), identity, StringComparison.OrdinalIgnoreCase));
            return item == null ? null : new Reference(project, item);
        }

        /// <summary>Records a reference: an assembly name as that name; an assembly file (.dll, .exe) by its name, with its full
        /// path when it is found (the path given, else in the project's ReferencePath folders or its own folder; one not found, such
        /// as the framework's, by its name alone). As in VS for a strong-named assembly, it is held to the assembly's version until
        /// the caller says otherwise. One the project has already is returned as it is.</summary>
        public Reference Add(string path)
        {
            bool file = new[] { ".dll", ".exe" }.Contains(Path.GetExtension(path).ToLowerInvariant());
            string name = file ? Path.GetFileNameWithoutExtension(path) : path;
            string found = !file ? null : ((string)project.Xml.Root.Descendants(project.Ns + "ReferencePath").FirstOrDefault() ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Concat(new[] { project.Directory })
                .Select(folder => Path.Combine(folder, path)).FirstOrDefault(File.Exists);
            return Find(name) ?? new Reference(project, project.Enter(new XElement(project.Ns + "Reference",
                new XAttribute("Include", name),
                found == null ? null : new XElement(project.Ns + "HintPath", Path.GetFullPath(found)),
                new XElement(project.Ns + "SpecificVersion", "True"))));
        }
    }

    public partial class Reference
    {
        private readonly Project project;
        private readonly XElement item;

        internal Reference(Project project, XElement item)
        {
            this.project = project;
            this.item = item;
        }

        public string Name
        {
            get { return NameOf(item); }
        }

        /// <summary>Whether the reference is held to one assembly version: its SpecificVersion, else MSBuild's default (true for a name with a Version).</summary>
        public bool SpecificVersion
        {
            get
            {
                XElement value = item.Element(project.Ns + "SpecificVersion");
                return value != null ? bool.Parse(value.Value) : ((string)item.Attribute("Include")).Contains("Version=");
            }
            set
            {
                item.SetElementValue(project.Ns + "SpecificVersion", value ? "True" : "False");
                project.Save();
            }
        }

        internal static string NameOf(XElement item)
        {
            return ((string)item.Attribute("Include")).Split(',')[0].Trim();
        }
    }
}
