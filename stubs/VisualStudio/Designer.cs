// The stand-in Visual Studio's designer host: what VS shows when an add-in module is opened in its
// designer. A DesignSurface holds a new module of the given type as its root; the root designer and
// each component's designer come from their [Designer] attributes. A list of the module's components
// stands for the component tray, the PropertyGrid shows the selected component (its converters and
// the "..." buttons of its editors come from the attributes), and the root designer's verbs are the
// buttons along the top. The services VS adds to a designer host are here too: type names resolved
// in the loaded assemblies, component names made as VS makes them (obdelixCommandBar1), and the undo
// engine with its serializer, which rolls back a designer transaction that is cancelled.
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ObroVik.Stubs.VisualStudio
{
    public class DesignerWindow : Form
    {
        private readonly ListBox tray = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly FlowLayoutPanel verbs = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly Label status = new Label { Dock = DockStyle.Bottom, AutoSize = false, Height = 20 };

        public DesignSurface Surface { get; private set; }
        public IDesignerHost Host { get; private set; }
        public PropertyGrid Grid { get; private set; }

        /// <summary>Opens a new module of the given type on a design surface, as VS does for a new item.</summary>
        public DesignerWindow(Type moduleType)
        {
            MonoDesign.Supply();
            ServiceContainer vs = new ServiceContainer();
            vs.AddService(typeof(ITypeResolutionService), new TypeResolution());
            vs.AddService(typeof(INameCreationService), new NameCreation());
            vs.AddService(typeof(ComponentSerializationService), new CodeDomComponentSerializationService(vs));
            Surface = new DesignSurface(vs);
            Surface.BeginLoad(moduleType);
            Host = (IDesignerHost)Surface.GetService(typeof(IDesignerHost));
            vs.AddService(typeof(UndoEngine), new Undo(Surface));

            Text = Host.RootComponent.Site.Name + " [Design] - Microsoft Visual Studio";
            Width = 900;
            Height = 600;
            Grid = new PropertyGrid { Dock = DockStyle.Right, Width = 420 };
            Controls.Add(tray);
            Controls.Add(Grid);
            Controls.Add(verbs);
            Controls.Add(status);
            foreach (DesignerVerb verb in Host.GetDesigner(Host.RootComponent).Verbs)
            {
                DesignerVerb v = verb;
                Button button = new Button { Text = v.Text, AutoSize = true, Visible = v.Visible, Enabled = v.Enabled };
                button.Click += (s, e) => Run(() => v.Invoke());
                verbs.Controls.Add(button);
            }
            status.Text = Surface.LoadErrors == null || Surface.LoadErrors.Count == 0 ? "Ready"
                : string.Join("; ", Surface.LoadErrors.Cast<object>().Select(e => e is Exception ? ((Exception)e).Message : e.ToString()));

            ISelectionService selection = (ISelectionService)Host.GetService(typeof(ISelectionService));
            IComponentChangeService changes = (IComponentChangeService)Host.GetService(typeof(IComponentChangeService));
            changes.ComponentAdded += (s, e) => FillTray();
            changes.ComponentRemoved += (s, e) => FillTray();
            changes.ComponentRename += (s, e) => FillTray();
            selection.SelectionChanged += (s, e) =>
            {
                Grid.SelectedObject = selection.PrimarySelection;
                tray.SelectedItem = tray.Items.Cast<Entry>().FirstOrDefault(i => i.Component == selection.PrimarySelection);
            };
            tray.SelectedIndexChanged += (s, e) =>
            {
                Entry entry = tray.SelectedItem as Entry;
                if (entry != null && entry.Component != selection.PrimarySelection)
                    selection.SetSelectedComponents(new[] { entry.Component });
            };
            // the Delete key removes the selected component from the module, as in the tray
            tray.KeyDown += (s, e) =>
            {
                Entry entry = tray.SelectedItem as Entry;
                if (e.KeyCode == Keys.Delete && entry != null && entry.Component != Host.RootComponent)
                    Run(() => Host.DestroyComponent(entry.Component));
            };
            FillTray();
            selection.SetSelectedComponents(new[] { Host.RootComponent });
            Grid.SelectedObject = Host.RootComponent;
        }

        /// <summary>The designer of a component on the surface (the root's for the module).</summary>
        public IDesigner DesignerOf(IComponent component)
        {
            return Host.GetDesigner(component);
        }

        private void FillTray()
        {
            tray.BeginUpdate();
            tray.Items.Clear();
            foreach (IComponent component in Host.Container.Components)
                tray.Items.Add(new Entry(component));
            tray.EndUpdate();
            Grid.Refresh();
        }

        /// <summary>Shows what a designer throws as VS shows it: a message, and the work goes on.</summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.GetBaseException().Message, "Microsoft Visual Studio", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Surface.Dispose();
            base.Dispose(disposing);
        }

        private sealed class Entry
        {
            internal readonly IComponent Component;

            internal Entry(IComponent component)
            {
                Component = component;
            }

            public override string ToString()
            {
                return Component.Site.Name + "  (" + Component.GetType().FullName + ")";
            }
        }
    }

    /// <summary>VS's undo engine: a designer transaction that closes uncommitted is rolled back.</summary>
    internal sealed class Undo : UndoEngine
    {
        internal Undo(IServiceProvider surface) : base(surface)
        {
        }

        protected override void AddUndoUnit(UndoUnit unit)
        {
        }

        protected override UndoUnit CreateUndoUnit(string name, bool primary)
        {
            return new Unit(this, name);
        }

        /// <summary>Before a component is removed, records the collections of the others that hold it, so undoing puts it back in them.</summary>
        private sealed class Unit : UndoUnit
        {
            internal Unit(UndoEngine engine, string name) : base(engine, name)
            {
            }

            public override void ComponentRemoving(ComponentEventArgs e)
            {
                foreach (IComponent owner in ((IDesignerHost)GetService(typeof(IDesignerHost))).Container.Components)
                    foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(owner))
                        if (property.SerializationVisibility == DesignerSerializationVisibility.Content && property.GetValue(owner) is IEnumerable items && items.OfType<IComponent>().Contains(e.Component))
                            ComponentChanging(new ComponentChangingEventArgs(owner, property));
                base.ComponentRemoving(e);
            }
        }
    }

    /// <summary>Finds a type by name in the assemblies loaded in the designer, as VS does in the project's references.</summary>
    internal sealed class TypeResolution : ITypeResolutionService
    {
        public Assembly GetAssembly(AssemblyName name)
        {
            return GetAssembly(name, false);
        }

        public Assembly GetAssembly(AssemblyName name, bool throwOnError)
        {
            try
            {
                return Assembly.Load(name);
            }
            catch
            {
                if (throwOnError) throw;
                return null;
            }
        }

        public string GetPathOfAssembly(AssemblyName name)
        {
            Assembly assembly = GetAssembly(name);
            return assembly == null ? null : assembly.Location;
        }

        public Type GetType(string name)
        {
            return GetType(name, false, false);
        }

        public Type GetType(string name, bool throwOnError)
        {
            return GetType(name, throwOnError, false);
        }

        public Type GetType(string name, bool throwOnError, bool ignoreCase)
        {
            Type type = Type.GetType(name, false, ignoreCase) ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(name, false, ignoreCase)).FirstOrDefault(t => t != null);
            if (type == null && throwOnError)
                throw new TypeLoadException("The type " + name + " is not found.");
            return type;
        }

        public void ReferenceAssembly(AssemblyName name)
        {
        }
    }

    /// <summary>Names a new component as VS does: its type name with the leading capitals lowered, and a number.</summary>
    internal sealed class NameCreation : INameCreationService
    {
        public string CreateName(IContainer container, Type type)
        {
            string name = type.Name;
            int upper = name.TakeWhile(char.IsUpper).Count();
            // "OBDELIXCommandBar" -> "obdelixCommandBar": the last capital of the run starts the next word
            if (upper > 1 && upper < name.Length) upper--;
            name = name.Substring(0, upper).ToLowerInvariant() + name.Substring(upper);
            for (int i = 1; ; i++)
                if (container == null || container.Components[name + i] == null)
                    return name + i;
        }

        public bool IsValidName(string name)
        {
            return !string.IsNullOrEmpty(name) && (char.IsLetter(name[0]) || name[0] == '_') && name.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        public void ValidateName(string name)
        {
            if (!IsValidName(name))
                throw new ArgumentException("'" + name + "' is not a valid name.");
        }
    }
}
