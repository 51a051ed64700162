using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using ObroVik.VSTO;
using Xunit;

namespace ObroVik.Tests.Design
{
    /// <summary>
    /// The root designer (AddinModuleDesigner) and the component designers, as the designer host
    /// makes them from the [Designer] attributes of a new module and its components.
    /// </summary>
    public class DesignerTests
    {
        [Fact]
        public void Each_verb_adds_its_component_to_the_module_and_selects_it()
        {
            var added = Designer.Use(typeof(OBDELIXOutlookAddin), w =>
            {
                var result = new List<string>();
                ISelectionService selection = (ISelectionService)w.Host.GetService(typeof(ISelectionService));
                foreach (DesignerVerb verb in w.DesignerOf(w.Host.RootComponent).Verbs)
                {
                    if (!verb.Visible || verb.Text == "About...") continue;
                    verb.Invoke();
                    IComponent component = (IComponent)selection.PrimarySelection;
                    result.Add(verb.Text + " -> " + component.GetType().Name + " " + component.Site.Name);
                }
                return result;
            });

            Assert.Equal(new[]
            {
                "Add CommandBar -> OBDELIXCommandBar obdelixCommandBar1",
                "Add Context Menu -> OBDELIXContextMenu obdelixContextMenu1",
                "Add Explorer CommandBar -> OBDELIXOlExplorerCommandBar obdelixOlExplorerCommandBar1",
                "Add Explorer Main Menu -> OBDELIXOlExplorerMainMenu obdelixOlExplorerMainMenu1",
                "Add Inspector CommandBar -> OBDELIXOlInspectorCommandBar obdelixOlInspectorCommandBar1",
                "Add Inspector Main Menu -> OBDELIXOlInspectorMainMenu obdelixOlInspectorMainMenu1",
                "Add Built-in Control Connector -> OBDELIXBuiltInControl obdelixBuiltInControl1",
                "Add Keyboard Shortcut -> OBDELIXKeyboardShortcut obdelixKeyboardShortcut1",
                "Add Outlook Bar Shortcut Manager -> OBDELIXOlBarShortcutManager obdelixOlBarShortcutManager1",
                "Add Ribbon Tab -> OBDELIXRibbonTab obdelixRibbonTab1",
                "Add Ribbon Command -> OBDELIXRibbonCommand obdelixRibbonCommand1",
                "Add Ribbon Quick Access Toolbar -> OBDELIXRibbonQuickAccessToolbar obdelixRibbonQuickAccessToolbar1",
                "Add Ribbon Office Menu -> OBDELIXRibbonOfficeMenu obdelixRibbonOfficeMenu1",
            }, added);
        }

        [Theory]
        [InlineData(typeof(OBDELIXAddinModule), "Add CommandBar|Add Main Menu|Add Context Menu|Add Built-in Control Connector|Add Keyboard Shortcut|About...")]
        [InlineData(typeof(OBDELIXExcelAddin), "Add CommandBar|Add Main Menu|Add Context Menu|Add Built-in Control Connector|Add Keyboard Shortcut|Add Ribbon Tab|Add Ribbon Command|Add Ribbon Quick Access Toolbar|Add Ribbon Office Menu|About...")]
        public void Verbs_show_what_the_module_can_have(Type module, string verbs)
        {
            string shown = Designer.Use(module, w => string.Join("|", w.DesignerOf(w.Host.RootComponent).Verbs.Cast<DesignerVerb>().Where(v => v.Visible).Select(v => v.Text)));

            Assert.Equal(verbs, shown);
        }

        [Fact]
        public void New_bars_and_ribbon_controls_are_named_after_their_site_and_host()
        {
            var seen = Designer.Use(typeof(OBDELIXWordAddin), w =>
            {
                var bar = Designer.Add<OBDELIXCommandBar>(w, "Add CommandBar");
                var tab = Designer.Add<OBDELIXRibbonTab>(w, "Add Ribbon Tab");
                return Tuple.Create(bar.CommandBarName, tab.Id, tab.Caption, tab.Ribbons);
            });

            Assert.Equal("obdelixCommandBar1", seen.Item1);
            Assert.Matches("^obdelixRibbonTab_[0-9a-f]{32}$", seen.Item2);
            Assert.Equal("obdelixRibbonTab1", seen.Item3);
            Assert.Equal(OBDELIXRibbons.OBDELIXRibbonWordDocument, seen.Item4);
        }

        [Fact]
        public void A_module_has_one_quick_access_toolbar_and_one_office_menu()
        {
            var seen = Designer.Use(typeof(OBDELIXExcelAddin), w =>
            {
                Designer.Verb(w, "Add Ribbon Quick Access Toolbar");
                Designer.Verb(w, "Add Ribbon Office Menu");
                Exception qat = Record.Exception(() => Designer.Verb(w, "Add Ribbon Quick Access Toolbar"));
                Exception menu = Record.Exception(() => Designer.Verb(w, "Add Ribbon Office Menu"));
                Designer.Verb(w, "Add Ribbon Tab");
                Designer.Verb(w, "Add Ribbon Tab");
                return Tuple.Create(qat.GetBaseException().Message, menu.GetBaseException().Message,
                    w.Host.Container.Components.OfType<IOBDELIXRibbonComponent>().Select(c => c.XmlType).ToArray());
            });

            Assert.Equal("This components is already added.", seen.Item1);
            Assert.Equal("This components is already added.", seen.Item2);
            Assert.Equal(new[] { "qat", "officeMenu", "tab", "tab" }, seen.Item3);
        }

        [Fact]
        public void A_ribbon_tag_used_in_the_module_is_refused_and_put_back()
        {
            var dialogs = new List<string>();
            var tags = Designer.Use(typeof(OBDELIXExcelAddin), w =>
            {
                var first = Designer.Add<OBDELIXRibbonTab>(w, "Add Ribbon Tab");
                var second = Designer.Add<OBDELIXRibbonTab>(w, "Add Ribbon Tab");
                Designer.Type(w, first, "Tag", "5");
                Designer.Type(w, second, "Tag", "7");
                Designer.Type(w, second, "Tag", "5");
                return new[] { first.Tag, second.Tag };
            }, form => { dialogs.Add(form.Text); Designer.Press(form, "OK"); });

            Assert.Equal(new[] { 5, 7 }, tags);
            Assert.Equal(new[] { "Properties Window" }, dialogs);
        }

        [Fact]
        public void Bar_designer_counts_changes_and_associates_the_bar_controls()
        {
            var seen = Designer.Use(typeof(OBDELIXAddinModule), w =>
            {
                var bar = Designer.Add<OBDELIXCommandBar>(w, "Add CommandBar");
                var button = (OBDELIXCommandBarButton)w.Host.CreateComponent(typeof(OBDELIXCommandBarButton));
                bar.Controls.Add(button);
                int before = bar.UpdateCounter;
                Designer.Type(w, bar, "CommandBarName", "Tools");
                Designer.Type(w, button, "Caption", "Run");
                return Tuple.Create(bar.UpdateCounter - before, button.UpdateCounter,
                    ((ComponentDesigner)w.DesignerOf(bar)).AssociatedComponents.Cast<object>().ToArray(), (object)button);
            });

            Assert.Equal(1, seen.Item1);
            Assert.Equal(1, seen.Item2);
            Assert.Equal(new[] { seen.Item4 }, seen.Item3);
        }

        [Fact]
        public void Removing_a_bar_or_a_hosted_control_clears_the_link_to_it()
        {
            var links = Designer.Use(typeof(OBDELIXAddinModule), w =>
            {
                var bar = Designer.Add<OBDELIXCommandBar>(w, "Add CommandBar");
                var control = Designer.Add<OBDELIXBuiltInControl>(w, "Add Built-in Control Connector");
                control.CommandBar = bar;
                w.Host.DestroyComponent(bar);
                var advanced = (OBDELIXCommandBarAdvancedControl)w.Host.CreateComponent(typeof(OBDELIXCommandBarAdvancedControl));
                advanced.Control = (Control)w.Host.CreateComponent(typeof(TextBox));
                w.Host.DestroyComponent(advanced.Control);
                return new object[] { control.CommandBar, advanced.Control };
            });

            Assert.Equal(new object[] { null, null }, links);
        }

        [Fact]
        public void Components_of_the_module_refuse_another_root()
        {
            Exception error = Designer.Use(typeof(OBDELIXAddinModule), w =>
            {
                var surface = new DesignSurface();
                surface.BeginLoad(typeof(Component));
                IDesignerHost other = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                return Record.Exception(() => other.CreateComponent(typeof(OBDELIXCommandBar)));
            });

            Assert.Equal("It isn't possible to place the ADXCommandBar component here!", error.GetBaseException().Message);
        }
    }
}
