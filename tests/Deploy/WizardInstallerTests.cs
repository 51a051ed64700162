using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using ObroVik.Stubs;
using Xunit;

namespace ObroVik.Tests.Deploy
{
    /// <summary>The wizards' installer action (003), run by the installer stand-in as Windows setup runs it.</summary>
    public class WizardInstallerTests
    {
        private static readonly string Action = typeof(ObroVik.VSTO.Wizard.OBDELIXWizardInstaller).Assembly.Location;
        private const string Product = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 for VSTO";

        /// <summary>Visual Studio 2008 with a C# item folder holding the module wizard an earlier install left, and the product's key.</summary>
        private static string Installed(string dir)
        {
            string items = Path.Combine(dir, "CSharpItems");
            Directory.CreateDirectory(items);
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\9.0").SetValue("InstallDir", Path.Combine(dir, "IDE"));
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\9.0\Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}").SetValue("ItemTemplatesDir", items);
            File.WriteAllText(Path.Combine(items, "ADXVSTOModuleWiz.vsz"), "VSWIZARD 7.0");
            Registry.LocalMachine.CreateSubKey(Product).Close();
            return Path.Combine(items, "ADXVSTOModuleWiz.vsz");
        }

        [Fact]
        public void Install_is_refused_at_activation_and_rolled_back_and_uninstall_removes_the_wizards_their_vsdir_line_and_the_product_key()
        {
            string dir = Host.NewDir("vsto-setup");
            string wizard = Installed(dir);
            var dialogs = new List<string>();

            Assert.Equal(1, Host.Run(() => InstallUtil.Main(new[] { "/Installation=" + dir, "/VStudio9.0=1", Action }), "OK", dialogs));
            Assert.Equal("ObroVik .NET for VSTO: ", Assert.Single(dialogs));
            Assert.False(File.Exists(wizard));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Product));

            Installed(dir);
            string vsdir = Path.Combine(dir, "IDE", "Extensibility Projects", "VSTO Add-in Projects.vsdir");
            Directory.CreateDirectory(Path.GetDirectoryName(vsdir));
            File.WriteAllText(vsdir, "Other.vsz|{1}|Other add-in\r\nADXVSTOAddin.vsz|{2}|ObroVik add-in\r\n");
            Assert.Equal(0, Host.Run(() => InstallUtil.Main(new[] { "/u", "/Installation=" + dir, Action }), "OK", dialogs));
            Assert.Single(dialogs);
            Assert.False(File.Exists(wizard));
            Assert.Equal("Other.vsz|{1}|Other add-in", File.ReadAllText(vsdir).Trim());
            Assert.Null(Registry.LocalMachine.OpenSubKey(Product));
        }
    }
}
