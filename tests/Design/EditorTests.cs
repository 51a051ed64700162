using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObroVik.VSTO;
using ObroVik.VSTO.Design;
using Xunit;
using EditorForm = ObroVik.VSTO.Design.ADXCustomTreeViewCollectionEditor.ADXCustomCollectionForm;

namespace ObroVik.Tests.Design
{
    /// <summary>
    /// The editors of 002, opened from the "..." or drop-down button of their property in the
    /// designer host's property grid and used as a user would.
    /// </summary>
    public class EditorTests
    {
        // ---- the user of a tree collection editor ----

        /// <summary>Each call does the next step on the editor; a question it asks is answered Yes.</summary>
        private static Action<Form> Steps(params Action<EditorForm>[] steps)
        {
            int next = 0;
            return form =>
            {
                EditorForm editor = form as EditorForm;
                if (editor == null) Designer.Press(form, "Yes");
                else if (next < steps.Length) steps[next++](editor);
            };
        }

        private static TreeView Tree(Form form)
        {
            return Host.All(form).OfType<TreeView>().First();
        }

        /// <summary>The node at the path from the root (the edited bar, tab or menu).</summary>
        private static TreeNode Node(Form form, params int[] path)
        {
            TreeNode node = Tree(form).Nodes[0];
            foreach (int i in path) node = node.Nodes[i];
            return node;
        }

        /// <summary>Selects the node and clicks the items of the tree's context menu, in turn.</summary>
        private static Action<EditorForm> Click(int[] path, params string[] items)
        {
            return form =>
            {
                foreach (string item in items)
                {
                    Tree(form).SelectedNode = Node(form, path);
                    MenuItem menu = Tree(form).ContextMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == item);
                    if (!menu.Enabled) throw new Exception(item + " is disabled on " + Node(form, path).Text);
                    menu.PerformClick();
                }
            };
        }

        /// <summary>Delete asks first: clicked after this step returns, so its question can be answered.</summary>
        private static Action<EditorForm> Delete(params int[] path)
        {
            return form =>
            {
                Tree(form).SelectedNode = Node(form, path);
                form.BeginInvoke(new Action(() => Tree(form).ContextMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == "Delete").PerformClick()));
            };
        }

        /// <summary>Drags the node at one path and drops it on the node at the other.</summary>
        private static Action<EditorForm> Drag(int[] from, int[] to)
        {
            return form =>
            {
                TreeView tree = Tree(form);
                typeof(EditorForm).GetField("dragNode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, Node(form, from));
                Rectangle target = Node(form, to).Bounds;
                Point at = tree.PointToScreen(new Point(target.X + 2, target.Y + target.Height / 2));
                DragEventArgs e = new DragEventArgs(new DataObject(), 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.None);
                foreach (string raise in new[] { "OnDragOver", "OnDragDrop" })
                    typeof(Control).GetMethod(raise, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { e });
                typeof(EditorForm).GetField("dragNode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, null);
            };
        }

        private static Action<EditorForm> Press(string button)
        {
            return form => Designer.Press(form, button);
        }

        private static readonly int[] Root = new int[0];

        private static string Names(OBDELIXBaseControlCollection controls)
        {
            return string.Join(",", controls.Cast<OBDELIXCommandBarControl>().Select(c => c.GetType().Name.Replace("OBDELIXCommandBar", "") + ":" + c.Caption));
        }

        // ---- the command bar, context menu and main menu editors ----

        /// <summary>Adds a bar by the verb, edits its Controls as the user does, and tells what the bar, its popup and the module hold then.</summary>
        private static string[] EditBar(string verb, params Action<EditorForm>[] steps)
        {
            return Designer.Use(typeof(OBDELIXAddinModule), w =>
            {
                OBDELIXCommandBar bar = Designer.Add<OBDELIXCommandBar>(w, verb);
                Designer.Press(w, bar, "Controls");
                OBDELIXCommandBarPopup popup = bar.Controls.OfType<OBDELIXCommandBarPopup>().SingleOrDefault();
                return new[]
                {
                    Names(bar.Controls),
                    popup == null ? null : Names(popup.Controls) + (popup.Controls.Cast<OBDELIXCommandBarControl>().All(c => c.Collection.Owner == popup) ? "" : " (wrong owner)"),
                    w.Host.Container.Components.OfType<OBDELIXCommandBarControl>().Count().ToString(),
                };
            }, Steps(steps));
        }

        [Theory]
        [InlineData("Add CommandBar")]
        [InlineData("Add Context Menu")]
        [InlineData("Add Main Menu")]
        public void Bar_editor_adds_each_control_type_and_OK_keeps_them(string verb)
        {
            string[] seen = EditBar(verb, Click(Root, "Button", "ComboBox", "DropDown", "Edit", "Popup Menu", "Office Control", "Advanced Control"), Press("OK"));

            Assert.Equal("Button:obdelixCommandBarButton1,ComboBox:obdelixCommandBarComboBox1,DropDownList:obdelixCommandBarDropDownList1,"
                + "Edit:obdelixCommandBarEdit1,Popup:obdelixCommandBarPopup1,Control:,AdvancedControl:", seen[0]);
            Assert.Equal("7", seen[2]);
        }

        [Theory]
        [InlineData("Add CommandBar")]
        [InlineData("Add Context Menu")]
        [InlineData("Add Main Menu")]
        public void Bar_editor_cancel_drops_the_edit(string verb)
        {
            string[] seen = EditBar(verb, Click(Root, "Button", "Popup Menu"), Press("Cancel"));

            Assert.Equal(new[] { "", null, "0" }, seen);
        }

        [Theory]
        [InlineData("Add CommandBar")]
        [InlineData("Add Context Menu")]
        [InlineData("Add Main Menu")]
        public void Bar_editor_deletes_and_moves_controls_within_their_parent(string verb)
        {
            string[] seen = EditBar(verb,
                Click(Root, "Button", "Popup Menu", "Edit"),
                Click(new[] { 1 }, "Button", "ComboBox"),
                Click(new[] { 2 }, "Move Up"),
                Click(new[] { 2, 1 }, "Move Up"),
                Delete(0),
                Press("OK"));

            Assert.Equal(new[] { "Edit:obdelixCommandBarEdit1,Popup:obdelixCommandBarPopup1", "ComboBox:obdelixCommandBarComboBox1,Button:obdelixCommandBarButton2", "4" }, seen);
        }

        [Theory]
        [InlineData("Add CommandBar")]
        [InlineData("Add Context Menu")]
        [InlineData("Add Main Menu")]
        public void Bar_editor_drag_changes_the_parent_of_a_control(string verb)
        {
            string[] seen = EditBar(verb, Click(Root, "Button", "Popup Menu"), Drag(new[] { 0 }, new[] { 1 }), Press("OK"));

            Assert.Equal(new[] { "Popup:obdelixCommandBarPopup1", "Button:obdelixCommandBarButton1", "2" }, seen);
        }

        // ---- Cancel in each tree editor ----

        /// <summary>The component's name and, in brackets, those of its Controls, as far down as they go.</summary>
        private static string Sited(IComponent component)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(component)["Controls"];
            System.Collections.IEnumerable controls = property == null ? null : property.GetValue(component) as System.Collections.IEnumerable;
            return (component.Site == null ? "(no site)" : component.Site.Name)
                + (controls == null ? "" : "(" + string.Join(",", controls.Cast<IComponent>().Select(Sited)) + ")");
        }

        [Theory]
        [InlineData("Add CommandBar", "Popup Menu")]
        [InlineData("Add Context Menu", "Popup Menu")]
        [InlineData("Add Main Menu", "Popup Menu")]
        [InlineData("Add Ribbon Tab", "Group")]
        public void Tree_editor_cancel_puts_back_what_it_added_inside_and_deleted(string verb, string container)
        {
            var seen = Designer.Use(typeof(OBDELIXExcelAddin), w =>
            {
                Func<string> state = () => Sited(w.Host.Container.Components[1]) + " "
                    + string.Join(",", w.Host.Container.Components.Cast<IComponent>().Select(c => c.Site.Name).OrderBy(n => n));
                Designer.Add<IComponent>(w, verb);
                Designer.Press(w, w.Host.Container.Components[1], "Controls");
                string kept = state();
                Designer.Press(w, w.Host.Container.Components[1], "Controls");
                return Tuple.Create(kept, state());
            }, Steps(
                Click(Root, container, container),
                Click(new[] { 0 }, "Button", "Button"),
                Press("OK"),
                Click(Root, container),
                Click(new[] { 2 }, "Button"),
                Delete(0, 1),
                Delete(1),
                Press("Cancel")));

            Assert.Contains("Button2),", seen.Item1);
            Assert.Equal(seen.Item1, seen.Item2);
        }

        // ---- the ribbon editor ----

        private static string Tree(IOBDELIXRibbonComponent control)
        {
            return control.XmlType + (control.Controls == null || control.Controls.Count == 0 ? ""
                : "(" + string.Join(",", control.Controls.Cast<IOBDELIXRibbonComponent>().Select(Tree)) + ")");
        }

        [Fact]
        public void Ribbon_editor_adds_each_control_type_a_group_takes_and_OK_keeps_them()
        {
            string tree = Designer.Use(typeof(OBDELIXExcelAddin), w =>
            {
                OBDELIXRibbonTab tab = Designer.Add<OBDELIXRibbonTab>(w, "Add Ribbon Tab");
                Designer.Press(w, tab, "Controls");
                return Tree(tab);
            }, Steps(
                Click(Root, "Group"),
                Click(new[] { 0 }, "Box", "Button Group", "Button", "Split Button", "Label", "Check Box", "Edit Box", "Combo Box",
                    "Drop Down", "Gallery", "Menu", "Separator", "Dialog Box Launcher"),
                Press("OK")));

            Assert.Equal("tab(group(box,buttonGroup,button,splitButton(menu),labelControl,checkBox,editBox,comboBox,dropDown,gallery,menu,separator,dialogBoxLauncher))", tree);
        }

        [Fact]
        public void Ribbon_editor_moves_drags_deletes_and_cancel_drops_the_edit()
        {
            var seen = Designer.Use(typeof(OBDELIXExcelAddin), w =>
            {
                OBDELIXRibbonTab tab = Designer.Add<OBDELIXRibbonTab>(w, "Add Ribbon Tab");
                Designer.Press(w, tab, "Controls");
                string kept = Tree(tab);
                Designer.Press(w, tab, "Controls");
                return Tuple.Create(kept, Tree(tab), w.Host.Container.Components.OfType<IOBDELIXRibbonComponent>().Count());
            }, Steps(
                Click(Root, "Group", "Group"),
                Click(new[] { 0 }, "Button", "Menu"),
                Click(new[] { 0, 1 }, "Move Up"),
                Drag(new[] { 0, 1 }, new[] { 1 }),
                Delete(0, 0),
                Press("OK"),
                Click(Root, "Group"),
                Press("Cancel")));

            Assert.Equal("tab(group,group(button))", seen.Item1);
            Assert.Equal(seen.Item1, seen.Item2);
            Assert.Equal(4, seen.Item3);
        }

        // ---- the drop-down name pickers and the folder-page collection editor ----

        [Theory]
        [InlineData(typeof(OBDELIXExcelAddin), "Add Main Menu", "Chart Menu Bar")]
        [InlineData(typeof(OBDELIXExcelAddin), "Add Context Menu", "Workbook tabs")]
        public void Name_picker_lists_the_host_names_and_takes_the_one_picked(Type module, string verb, string name)
        {
            string picked = Designer.Use(module, w =>
            {
                OBDELIXCommandBar bar = Designer.Add<OBDELIXCommandBar>(w, verb);
                Designer.Press(w, bar, "CommandBarName");
                return bar.CommandBarName;
            }, form =>
            {
                ListBox list = Host.All(form).OfType<ListBox>().Single();
                list.SelectedItem = name;
                form.Hide();
            });

            Assert.Equal(name, picked);
        }

        [Fact]
        public void Folder_pages_are_added_and_a_second_page_of_one_ProgID_is_refused()
        {
            Exception refused = null;
            int n = 0;
            var pages = Designer.Use(typeof(OBDELIXOutlookAddin), w =>
            {
                Designer.Press(w, w.Host.RootComponent, "FolderPages");
                Designer.Press(w, w.Host.RootComponent, "FolderPages");
                return ((OBDELIXOutlookAddin)w.Host.RootComponent).FolderPages.Cast<OBDELIXOlFolderPage>().Select(p => p.PageType).ToArray();
            }, form =>
            {
                Designer.Press(form, "Add");
                PropertyGrid grid = Host.All(form).OfType<PropertyGrid>().First();
                PropertyDescriptor pageType = TypeDescriptor.GetProperties(grid.SelectedObject)["PageType"];
                GridItem row = grid.SelectedGridItem;
                string typed = n++ == 0 ? "Addin.Page1" : "addin.page1";
                refused = Record.Exception(() => pageType.SetValue(grid.SelectedObject, pageType.Converter.ConvertFromString((ITypeDescriptorContext)row, typed)));
                if (refused != null) pageType.SetValue(grid.SelectedObject, "Addin.Page2");
                Designer.Press(form, "OK");
            });

            Assert.Equal("An item with the 'addin.page1' ProgID was already added to the collection.", refused.GetBaseException().Message);
            Assert.Equal(new[] { "Addin.Page1", "Addin.Page2" }, pages);
        }
    }
}
