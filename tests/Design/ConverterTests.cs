using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObroVik.VSTO;
using Xunit;

namespace ObroVik.Tests.Design
{
    /// <summary>
    /// The type converters of 002 as the property grid of the designer host reaches them: through
    /// the [TypeConverter] of the property, with the grid's row as context.
    /// </summary>
    public class ConverterTests
    {
        [Fact]
        public void Collections_show_their_collection_text()
        {
            string[] texts = Designer.Use(typeof(OBDELIXOutlookAddin), w => new[]
            {
                Designer.Text(w, Designer.Add<OBDELIXCommandBar>(w, "Add CommandBar"), "Controls"),
                Designer.Text(w, w.Host.RootComponent, "FolderPages"),
                Designer.Text(w, Designer.Add<OBDELIXRibbonTab>(w, "Add Ribbon Tab"), "Controls"),
            });

            Assert.Equal(new[] { "(Controls)", "(Pages)", "(Controls)" }, texts);
        }

        [Fact]
        public void Load_behavior_shows_its_flags_and_takes_them_back()
        {
            var seen = Designer.Use(typeof(OBDELIXAddinModule), w =>
            {
                IComponent module = w.Host.RootComponent;
                string before = Designer.Text(w, module, "LoadBehavior");
                Designer.Type(w, module, "LoadBehavior", "connected; LoadOnDemand");
                return Tuple.Create(before, ((OBDELIXAddinModule)module).LoadBehavior, Designer.Text(w, module, "LoadBehavior"));
            });

            Assert.Equal("Connected;LoadAtStartup", seen.Item1);
            Assert.Equal(OBDELIXLoadBehavior._Connected | OBDELIXLoadBehavior._LoadOnDemand, seen.Item2);
            Assert.Equal("Connected;LoadOnDemand", seen.Item3);
        }

        [Fact]
        public void Ribbons_of_a_ribbon_control_are_named_for_the_module_host()
        {
            var seen = Designer.Use(typeof(OBDELIXOutlookAddin), w =>
            {
                OBDELIXRibbonTab tab = Designer.Add<OBDELIXRibbonTab>(w, "Add Ribbon Tab");
                Designer.Type(w, tab, "Ribbons", "OutlookMailRead;OutlookContact;ExcelWorkbook");
                return Tuple.Create(tab.Ribbons, Designer.Text(w, tab, "Ribbons"));
            });

            Assert.Equal(OBDELIXRibbons.OutlookMailRead | OBDELIXRibbons.OutlookContact, seen.Item1);
            Assert.Equal("OutlookMailRead;OutlookContact", seen.Item2);
        }

        [Fact]
        public void Outlook_item_types_show_and_take_their_names()
        {
            var seen = Designer.Use(typeof(OBDELIXOutlookAddin), w =>
            {
                var explorer = Designer.Add<OBDELIXOlExplorerCommandBar>(w, "Add Explorer CommandBar");
                var inspector = Designer.Add<OBDELIXOlInspectorCommandBar>(w, "Add Inspector CommandBar");
                Designer.Type(w, explorer, "ItemTypes", "Mail;Note");
                Designer.Type(w, inspector, "ItemTypes", "");
                return Tuple.Create(explorer.ItemTypes, Designer.Text(w, explorer, "ItemTypes"), Designer.Text(w, inspector, "ItemTypes"));
            });

            Assert.Equal(OBDELIXOlExplorerItemTypes.Mail | OBDELIXOlExplorerItemTypes.Note, seen.Item1);
            Assert.Equal("Mail;Note", seen.Item2);
            Assert.Equal("Unknown", seen.Item3);
        }

        [Fact]
        public void Image_index_lists_the_images_of_the_module_and_clamps_a_typed_index()
        {
            var seen = Designer.Use(typeof(OBDELIXAddinModule), w =>
            {
                ImageList images = (ImageList)w.Host.CreateComponent(typeof(ImageList));
                images.Images.Add(new Bitmap(16, 16));
                images.Images.Add(new Bitmap(16, 16));
                ((OBDELIXAddinModule)w.Host.RootComponent).Images = images;
                OBDELIXCommandBarButton button = (OBDELIXCommandBarButton)w.Host.CreateComponent(typeof(OBDELIXCommandBarButton));
                GridItem row = Designer.Row(w, button, "Image");
                var list = row.PropertyDescriptor.Converter.GetStandardValues((ITypeDescriptorContext)row).Cast<object>().ToArray();
                Designer.Type(w, button, "Image", "7");
                return Tuple.Create(list, button.Image, Designer.Text(w, button, "Image"));
            });

            Assert.Equal(new object[] { 0, 1, -1 }, seen.Item1);
            Assert.Equal(1, seen.Item2);
            Assert.Equal("1", seen.Item3);
        }

        /// <summary>
        /// The converters 002 has for properties that no ObroVik.VSTO component carries yet: a
        /// component of the test carries them by the same attribute names.
        /// </summary>
        public class Carrier : Component
        {
            [TypeConverter("ObroVik.VSTO.Design.OBDELIXRibbonsExcelConvertor, ObroVik.VSTO.Design")]
            public OBDELIXRibbons ExcelRibbons { get; set; }
            [TypeConverter("ObroVik.VSTO.Design.OBDELIXRibbonsOutlookConvertor, ObroVik.VSTO.Design")]
            public OBDELIXRibbons OutlookRibbons { get; set; }
            [TypeConverter("ObroVik.VSTO.Design.ADXCTPOutlookWindowsConvertor, ObroVik.VSTO.Design")]
            public OBDELIXCTPOutlookWindow OutlookWindows { get; set; }
            [TypeConverter("ObroVik.VSTO.Design.OBDELIXRibbonContextConverter, ObroVik.VSTO.Design")]
            public string Context { get; set; }
            [TypeConverter("ObroVik.VSTO.Design.OBDELIXObjectToStringConvertor, ObroVik.VSTO.Design")]
            public object Tag { get; set; }
            [TypeConverter("ObroVik.VSTO.Design.OBDELIXNewGuidConvertor, ObroVik.VSTO.Design")]
            public string Guid { get; set; }
            [TypeConverter("ObroVik.VSTO.Design.OBDELIXForCheckingPurposesConverter2, ObroVik.VSTO.Design")]
            public string Checked { get; set; }
        }

        [Fact]
        public void Per_host_ribbons_and_task_pane_windows_keep_the_flags_of_their_host()
        {
            var seen = Designer.Use(typeof(OBDELIXExcelAddin), w =>
            {
                Carrier carrier = (Carrier)w.Host.CreateComponent(typeof(Carrier));
                Designer.Type(w, carrier, "ExcelRibbons", "ExcelWorkbook;WordDocument");
                Designer.Type(w, carrier, "OutlookRibbons", "OutlookMailRead; OutlookContact");
                Designer.Type(w, carrier, "OutlookWindows", "Inspectors");
                return new object[] { carrier.ExcelRibbons, Designer.Text(w, carrier, "OutlookRibbons"), carrier.OutlookWindows, Designer.Text(w, carrier, "OutlookWindows") };
            });

            Assert.Equal(OBDELIXRibbons.FromExcelWorkbook, seen[0]);
            Assert.Equal("OutlookMailRead;OutlookContact", seen[1]);
            Assert.Equal(OBDELIXCTPOutlookWindow.FromInspectors, seen[2]);
            Assert.Equal("Inspectors", seen[3]);
        }

        [Fact]
        public void Pass_through_read_only_and_list_converters()
        {
            var seen = Designer.Use(typeof(OBDELIXAddinModule), w =>
            {
                Carrier carrier = (Carrier)w.Host.CreateComponent(typeof(Carrier));
                Designer.Type(w, carrier, "Tag", "any text");
                GridItem guid = Designer.Row(w, carrier, "Guid");
                GridItem check = Designer.Row(w, carrier, "Checked");
                GridItem context = Designer.Row(w, carrier, "Context");
                return new object[]
                {
                    carrier.Tag,
                    guid.PropertyDescriptor.Converter.CanConvertFrom((ITypeDescriptorContext)guid, typeof(string)),
                    check.PropertyDescriptor.Converter.CanConvertFrom((ITypeDescriptorContext)check, typeof(string)),
                    context.PropertyDescriptor.Converter.GetStandardValues((ITypeDescriptorContext)context).Cast<string>().ToArray(),
                };
            });

            Assert.Equal("any text", seen[0]);
            Assert.False((bool)seen[1]);
            Assert.False((bool)seen[2]);
            string[] contexts = (string[])seen[3];
            Assert.Contains("Excel.TabSetChartTools", contexts);
            Assert.Contains("Word.TabSetInkTools", contexts);
        }
    }
}
