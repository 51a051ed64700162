using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using ObroVik.Stubs.VisualStudio;

namespace ObroVik.Tests.Design
{
    /// <summary>
    /// A user at the stand-in Visual Studio's designer host: opens a new module in its window, runs
    /// the root designer's verbs, selects components and presses the "..." (or drop-down) button of
    /// a property in its property grid; the forms that open meanwhile are answered by the given user.
    /// </summary>
    internal static class Designer
    {
        internal static T Use<T>(Type moduleType, Func<DesignerWindow, T> work, Action<Form> user = null)
        {
            return Host.Run(() =>
            {
                using (DesignerWindow window = new DesignerWindow(moduleType))
                {
                    window.Show();
                    Application.DoEvents();
                    try { return work(window); }
                    finally { window.Close(); }
                }
            }, form =>
            {
                if (user != null) user(form);
                else throw new Exception("Unexpected dialog: " + form.Text + ": " + string.Join(" | ", Host.All(form).Select(c => c.Text)));
            }, forms => forms.LastOrDefault(f => !(f is DesignerWindow)));
        }

        internal static void Verb(DesignerWindow window, string text)
        {
            window.DesignerOf(window.Host.RootComponent).Verbs.Cast<DesignerVerb>().Single(v => v.Text == text).Invoke();
        }

        internal static T Add<T>(DesignerWindow window, string verb) where T : IComponent
        {
            Verb(window, verb);
            return window.Host.Container.Components.OfType<T>().Last();
        }

        /// <summary>Selects the component in the tray, then the property's row in the property grid.</summary>
        internal static GridItem Row(DesignerWindow window, IComponent component, string property)
        {
            ISelectionService selection = (ISelectionService)window.Host.GetService(typeof(ISelectionService));
            selection.SetSelectedComponents(new[] { component });
            Application.DoEvents();
            GridItem root = window.Grid.SelectedGridItem;
            while (root.Parent != null) root = root.Parent;
            window.Grid.SelectedGridItem = Rows(root).Single(r => r.PropertyDescriptor != null && r.PropertyDescriptor.Name == property);
            Application.DoEvents();
            return window.Grid.SelectedGridItem;
        }

        /// <summary>The text the grid shows for the property: its converter's, with the row as context.</summary>
        internal static string Text(DesignerWindow window, IComponent component, string property)
        {
            GridItem row = Row(window, component, property);
            return row.PropertyDescriptor.Converter.ConvertToString((ITypeDescriptorContext)row, row.Value);
        }

        /// <summary>Types the text into the property's row: its converter reads it and the value is set.</summary>
        internal static void Type(DesignerWindow window, IComponent component, string property, string text)
        {
            GridItem row = Row(window, component, property);
            row.PropertyDescriptor.SetValue(component, row.PropertyDescriptor.Converter.ConvertFromString((ITypeDescriptorContext)row, text));
        }

        /// <summary>Selects the property's row and presses the button at its right ("..." or the drop-down arrow).</summary>
        internal static void Press(DesignerWindow window, IComponent component, string property)
        {
            Row(window, component, property);
            Host.All(window.Grid).OfType<Button>().Single(b => b.Visible).PerformClick();
            Application.DoEvents();
        }

        private static System.Collections.Generic.IEnumerable<GridItem> Rows(GridItem item)
        {
            foreach (GridItem child in item.GridItems)
            {
                yield return child;
                if (child.GridItemType == GridItemType.Category)
                    foreach (GridItem row in Rows(child)) yield return row;
            }
        }

        /// <summary>The user presses the named button of the form.</summary>
        internal static void Press(Form form, string button)
        {
            Host.All(form).OfType<Button>().First(b => b.Visible && b.Text.Replace("&", "") == button).PerformClick();
        }
    }
}
