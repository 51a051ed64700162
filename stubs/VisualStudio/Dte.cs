// The stand-in Visual Studio's top objects: the DTE with its solution, selection and windows, and the
// one-based collections they hand out. See ComPart.cs for how callers reach them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObroVik.Stubs.VisualStudio
{
    /// <summary>The running Visual Studio, holding one solution.</summary>
    public partial class Dte : ComPart
    {
        public Dte(params Project[] projects) : base(typeof(EnvDTE._DTE), typeof(EnvDTE.DTE))
        {
            Solution = new Solution(projects);
            SelectedItems = new Collection<SelectedItem>(typeof(EnvDTE.SelectedItems), s => s.Name);
            // over the screen's working area, as VS's maximized window is, so that the dialogs centred on it open in view
            MainWindow = new Window("Microsoft Visual Studio") { Form = new System.Windows.Forms.Form
                { StartPosition = System.Windows.Forms.FormStartPosition.Manual, Bounds = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea } };
        }

        public Solution Solution { get; private set; }

        /// <summary>What is selected in Solution Explorer.</summary>
        public Collection<SelectedItem> SelectedItems { get; private set; }

        public Window MainWindow { get; private set; }

        public bool SuppressUI { get; set; }
    }

    public partial class Solution : ComPart
    {
        public Solution(Project[] projects) : base(typeof(EnvDTE.Solution))
        {
            Projects = new Collection<Project>(typeof(EnvDTE.Projects), p => p.Name);
            Projects.Items.AddRange(projects);
        }

        public Collection<Project> Projects { get; private set; }
    }

    /// <summary>A DTE collection: Item takes a position counted from 1, or a name.</summary>
    public class Collection<T> : ComPart where T : ComPart
    {
        private readonly Func<T, string> nameOf;
        public readonly List<T> Items = new List<T>();

        public Collection(Type plays, Func<T, string> nameOf) : base(plays)
        {
            this.nameOf = nameOf;
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public T Item(object index)
        {
            string name = index as string;
            if (name == null) return Items[Convert.ToInt32(index) - 1];
            return Items.FirstOrDefault(i => string.Equals(nameOf(i), name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No item " + name + ".");
        }
    }

    /// <summary>A project, or an item of it, selected in Solution Explorer.</summary>
    public class SelectedItem : ComPart
    {
        public SelectedItem(Project project, ProjectItem projectItem) : base(typeof(EnvDTE.SelectedItem))
        {
            Project = project;
            ProjectItem = projectItem;
        }

        public Project Project { get; private set; }

        public ProjectItem ProjectItem { get; private set; }

        public string Name
        {
            get { return ProjectItem != null ? ProjectItem.Name : Project.Name; }
        }
    }

    /// <summary>A window; activating it is told on the console.</summary>
    public partial class Window : ComPart
    {
        public Window(string caption) : base(typeof(EnvDTE.Window))
        {
            Caption = caption;
        }

        public string Caption { get; private set; }

        public IntPtr HWnd
        {
            get { return Form != null ? Form.Handle : IntPtr.Zero; }
        }

        public void Activate()
        {
            Console.WriteLine("window: " + Caption);
        }
    }
}
