using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using ObroVik.OL;
using Xunit;

namespace ObroVik.Tests.OL
{
    /// <summary>The ObroVik.OL setup program, one command group a test, through Main.</summary>
    public class EntryPointTests
    {
        private const string Products = @"Software\ObroVik\InstalledProducts\ObroVik 2009 for VSTO";
        private readonly List<string> dialogs = new List<string>();

        private int Main(params string[] args)
        {
            return Host.Run(() => EntryPoint.Main(args), "Continue", dialogs);
        }

        private static object Value(RegistryKey root, string path, string name = "")
        {
            using (RegistryKey key = root.OpenSubKey(path))
                return key == null ? null : key.GetValue(name);
        }

        [Fact]
        public void CheckADXMSOVersion_passes_at_or_above_the_minimum_and_exits_1_below_it()
        {
            Registry.LocalMachine.CreateSubKey(Products + @"\ObroVik.MSO.2005, Version=5.0.1200.0, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8").Close();

            Assert.Equal(0, Main("ANY", "Install", "CheckADXMSOVersion", "2005", "5.0.1200.0"));
            Assert.Empty(dialogs);
            Assert.Equal(1, Main("ANY", "Install", "CheckADXMSOVersion", "2005", "5.1.0.0"));
            Assert.Single(dialogs);
        }

        [Fact]
        public void ADXMSOCommand_install_writes_the_plugin_keys_and_uninstall_removes_them()
        {
            Registry.LocalMachine.CreateSubKey(@"Software\ObroVik\InstalledProducts").Close();
            string plugin = Products + @"\Plugins\" + Consts.ADXXOLProductName;

            Assert.Equal(0, Main("ANY", "Install", "ADXMSOCommand", "2005", @"C:\ObroVik"));
            Assert.Equal(@"C:\ObroVik", Value(Registry.LocalMachine, plugin, "InstallDir"));
            Assert.Equal(Consts.ADXOlFormsManagerType, Value(Registry.LocalMachine, plugin + @"\VS2005 Commands\Add Outlook Forms Manager"));

            Assert.Equal(0, Main("ANY", "UnInstall", "ADXMSOCommand", "2005"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(plugin));
            Assert.Empty(dialogs);
        }

        [Fact]
        public void RegisterPackage_install_writes_the_package_and_uninstall_removes_it()
        {
            const string packages = @"Software\Microsoft\VisualStudio\8.0\Packages";
            const string guid = "{11111111-2222-3333-4444-555555555555}";
            Registry.LocalMachine.CreateSubKey(packages).Close();

            Assert.Equal(0, Main("ANY", "Install", "RegisterPackage", "2005", @"C:\ObroVik\Res.dll", guid));
            Assert.Equal(@"C:\ObroVik\Res.dll", Value(Registry.LocalMachine, packages + @"\" + guid, "InprocServer32"));

            Assert.Equal(0, Main("ANY", "UnInstall", "RegisterPackage", "2005", @"C:\ObroVik\Res.dll", guid));
            Assert.Null(Registry.LocalMachine.OpenSubKey(packages + @"\" + guid));
        }

        [Fact]
        public void AssemblyFolder_install_writes_the_folder_key_and_uninstall_removes_it()
        {
            string dir = Host.NewDir("lib");
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\.NETFramework\AssemblyFolders").Close();

            Assert.Equal(0, Main("ANY", "Install", "AssemblyFolder", "2005", "MyLib", dir));
            Assert.Equal(dir, Value(Registry.LocalMachine, @"Software\Microsoft\.NETFramework\AssemblyFolders\MyLib"));

            Assert.Equal(0, Main("ANY", "UnInstall", "AssemblyFolder", "2005", "MyLib", dir));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\.NETFramework\AssemblyFolders\MyLib"));
        }

        [Fact]
        public void ADXOLUTILS_install_registers_the_helpers_and_uninstall_removes_them()
        {
            Registry.ClassesRoot.CreateSubKey("TypeLib").Close();
            Registry.ClassesRoot.CreateSubKey("CLSID").Close();
            UtilsParams utils = new UtilsParams();

            Assert.Equal(0, Main("ANY", "Install", "ADXOLUTILS", @"C:\ObroVik\Utils.dll"));
            Assert.Equal(utils.UtilsWizardGenerator_CLSID, Value(Registry.ClassesRoot, utils.UtilsWizardGenerator_FULLNAME + @"\CLSID"));
            Assert.Equal(@"C:\ObroVik\Utils.dll", Value(Registry.ClassesRoot, @"CLSID\" + utils.UtilsDTTools_CLSID + @"\InprocServer32"));

            Assert.Equal(0, Main("ANY", "UnInstall", "ADXOLUTILS", "-"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(utils.UtilsWizardGenerator_FULLNAME));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"CLSID\" + utils.UtilsDTTools_CLSID));
        }

        [Fact]
        public void Wizards_D9_registers_with_the_IDE_and_uninstall_removes_the_folder()
        {
            using (RegistryKey bds = Registry.LocalMachine.CreateSubKey(@"Software\Borland\BDS\3.0"))
                bds.SetValue("RootDir", @"C:\BDS");
            const string folders = @"Software\Borland\BDS\3.0\AssemblyFolders\" + "OBDELIX Extensions for Outlook";

            string bin = Host.NewDir("Bin"), wizard = Path.Combine(bin, "Wizard.dll");

            Assert.Equal(0, Main("ANY", "Install", "Wizards", "D9", wizard, "-"));
            Assert.Equal(Consts.ADXXName, Value(Registry.CurrentUser, @"Software\Borland\BDS\3.0\Known IDE Assemblies", wizard));
            Assert.Equal(bin, Value(Registry.CurrentUser, folders));

            Assert.Equal(0, Main("ANY", "UnInstall", "Wizards", "D9"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(folders));
            Assert.Null(Value(Registry.CurrentUser, @"Software\Borland\BDS\3.0\Known IDE Assemblies", wizard));
        }

        [Fact]
        public void Activation_uninstall_removes_the_activation_key()
        {
            Registry.CurrentUser.CreateSubKey(@"Software\ObroVik\" + Consts.ProductNameForActivation).Close();

            Assert.Equal(0, Main("ANY", "UnInstall", "Activation"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\ObroVik\" + Consts.ProductNameForActivation));
        }

        [Fact]
        public void DeleteFile_and_DeleteDir_delete_what_they_name_and_only_that()
        {
            string dir = Host.NewDir("Vallarex");
            string file = Path.Combine(dir, "a.txt"), other = Path.Combine(dir, "b.txt");
            File.WriteAllText(file, "a");
            File.WriteAllText(other, "b");

            Assert.Equal(0, Main("ANY", "Install", "DeleteFile", file));
            Assert.False(File.Exists(file));
            Assert.True(File.Exists(other));

            string kept = Host.NewDir("Other");
            Assert.Equal(0, Main("ANY", "UnInstall", "DeleteDir", kept));
            Assert.True(Directory.Exists(kept));
            Assert.Equal(0, Main("ANY", "UnInstall", "DeleteDir", dir));
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void Wizards_2005_stops_at_the_activation_refusal()
        {
            string items = Host.NewDir("Items");
            using (RegistryKey vs = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\8.0"))
                vs.SetValue("InstallDir", items);

            Assert.Equal(0, Main("ADXOLFM", "Install", "Wizards", "2005", "{ADE6F0D5-1005-406d-B0BF-F9879F000005}", "ADXOL2005.NewFolderFormWizard"));
            Assert.Contains(dialogs, d => d.Contains("not activated"));
            Assert.Empty(Directory.GetFiles(items, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void Wizards_2005_uninstall_deletes_the_products_files_and_keeps_others()
        {
            string items = Host.NewDir("Items"), outlook = Path.Combine(items, "ObroVikVSTOItems", "Outlook");
            using (RegistryKey cs = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\8.0\Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"))
                cs.SetValue("ItemTemplatesDir", items);
            Directory.CreateDirectory(outlook);
            string[] ours = { Path.Combine(items, "ADXOLVSTONewFolderForm.vsz"), Path.Combine(outlook, "ADXOLVSTONewFolderForm.vsdir"),
                Path.Combine(items, "ObroVikVSTOItems", "ADXOLVSTOItems.vsdir") };
            string other = Path.Combine(items, "ADXOLNewFolderForm.vsz");
            foreach (string file in ours.Append(other))
                File.WriteAllText(file, "");

            Assert.Equal(0, Main("ANY", "UnInstall", "Wizards", "2005"));
            Assert.All(ours, file => Assert.False(File.Exists(file)));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void Extract_and_register_commands_end_through_the_error_dialog()
        {
            string target = Path.Combine(Host.NewDir("Bin"), "Encrypt.exe");
            Assert.Equal(0, Main("ANY", "Install", "ExtractFile", "encrypt", target));
            Assert.False(File.Exists(target));
            Assert.Single(dialogs);

            string dll = typeof(Globals).Assembly.Location;
            Assert.Equal(0, Main("ANY", "Install", "Register", "2005", dll, "GAC;COM;TYPELIB;"));
            Assert.True(dialogs.Count > 1);

            Assert.Equal(1, Main("ANY", "Install", "Register", "2005", Path.Combine(Host.Root, "none.dll"), "COM;"));
        }

        [Fact]
        public void A_short_argument_list_ends_through_the_error_dialog()
        {
            Assert.Equal(0, Main("ANY", "Install"));
            Assert.Contains("ADXOLInstaller", Assert.Single(dialogs));
        }
    }
}
