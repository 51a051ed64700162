using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using PelteLor;
using Xunit;

namespace ObroVik.Tests.PelteLor
{
    /// <summary>The setup program (009), started as setup starts it: install folder, VS 8.0 and 9.0 choices.</summary>
    public class PelteLorTests
    {
        private const string VS9 = @"Software\Microsoft\VisualStudio\9.0";

        private static int Main(List<string> dialogs, params string[] args)
        {
            return Host.Run(() => MainClass.Main(args), "OK", dialogs);
        }

        /// <summary>Visual Studio 2008 in a folder: its registry keys, with the C# item templates folder.</summary>
        private static string VisualStudio()
        {
            string vs = Host.NewDir("vs9");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(VS9))
                key.SetValue("InstallDir", Path.Combine(vs, "IDE"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(VS9 + @"\Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"))
                key.SetValue("ItemTemplatesDir", Path.Combine(vs, "CSharpProjectItems"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(VS9 + @"\Projects\{147FB6A7-F239-4523-AE65-B6A4E49B361F}"))
                key.SetValue("TemplateGroupIDs(VsTemplate)", "CSharp,OBDELIXItems");
            Directory.CreateDirectory(Path.Combine(vs, "IDE", "Extensibility Projects"));
            return vs;
        }

        [Fact]
        public void Install_stops_at_the_activation_refusal_and_writes_nothing()
        {
            string vs = VisualStudio();
            string install = Host.NewDir("install");
            List<string> dialogs = new List<string>();

            Assert.Equal(1, Main(dialogs, "install", install, "0", "1"));

            Assert.Equal(new[] { "ObroVik for VSTO: " }, dialogs);
            Assert.Empty(Directory.GetFileSystemEntries(install));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(vs, "IDE", "Extensibility Projects")));
            Assert.False(Directory.Exists(Path.Combine(vs, "CSharpProjectItems")));
        }

        [Fact]
        public void Uninstall_removes_the_templates_bin_files_and_keys_and_keeps_other_products_entries()
        {
            string vs = VisualStudio();
            string items = Path.Combine(vs, "CSharpProjectItems");
            string projects = Path.Combine(vs, "IDE", "Extensibility Projects");
            string zips = Path.Combine(vs, "IDE", "ItemTemplates", "CSharp", "ObroVik", "1033");
            string install = Host.NewDir("install");
            foreach (string dir in new[] { Path.Combine(items, "ObroVikVSTOItems", "Modules"), zips, Path.Combine(install, "Bin") })
                Directory.CreateDirectory(dir);
            foreach (string file in new[] { Path.Combine(items, "ADXVSTOModuleWiz.vsz"), Path.Combine(items, "CSharpADXVSTOItems.vsdir"),
                Path.Combine(items, "ObroVikVSTOItems", "ObroVikVSTOItems.vsdir"), Path.Combine(items, "ObroVikVSTOItems", "Modules", "modules.vsdir"),
                Path.Combine(zips, "OBDELIXModule.zip"), Path.Combine(projects, "ADXVSTOAddin.vsz"), Path.Combine(install, "Bin", "ObroVik.VSTO.dll") })
                File.WriteAllText(file, "");
            File.WriteAllText(Path.Combine(items, "Class.zip"), "");
            File.WriteAllText(Path.Combine(projects, "VSTO Add-in Projects.vsdir"), "Other.vsz|{1}|Other add-in|10\r\nADXVSTOAddin.vsz|{2}|ObroVik add-in|20\r\n");
            Registry.ClassesRoot.CreateSubKey("ADXVSTOUtils.TemplateGenerator").Close();
            Registry.ClassesRoot.CreateSubKey(@"CLSID\{B46C6CAA-9C85-4C8B-AFCA-B90F43DB91A7}\InprocServer32").Close();
            List<string> dialogs = new List<string>();

            Assert.Equal(0, Main(dialogs, "uninstall", install, "0", "1"));

            Assert.Empty(dialogs);
            Assert.Equal(new[] { Path.Combine(items, "Class.zip") }, Directory.GetFileSystemEntries(items));
            Assert.False(Directory.Exists(Path.Combine(vs, "IDE", "ItemTemplates", "CSharp", "ObroVik")));
            Assert.Equal(new[] { Path.Combine(projects, "VSTO Add-in Projects.vsdir") }, Directory.GetFileSystemEntries(projects));
            Assert.Equal(new[] { "Other.vsz|{1}|Other add-in|10" }, File.ReadAllLines(Path.Combine(projects, "VSTO Add-in Projects.vsdir")));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(install, "Bin")));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("ADXVSTOUtils.TemplateGenerator"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"CLSID\{B46C6CAA-9C85-4C8B-AFCA-B90F43DB91A7}"));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VS9 + @"\Projects\{147FB6A7-F239-4523-AE65-B6A4E49B361F}"))
                Assert.Equal("CSharp", key.GetValue("TemplateGroupIDs(VsTemplate)"));
        }
    }
}
