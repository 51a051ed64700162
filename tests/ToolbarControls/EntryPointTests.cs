using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using ObroVik.ToolbarControls;
using Xunit;
using Consts = ObroVik.OL.Consts;

namespace ObroVik.Tests.ToolbarControls
{
    public class EntryPointTests
    {
        private const string Mso2005 = "ObroVik.MSO.2005, Version=2.4.1757.0, Culture=neutral, PublicKeyToken=8ebecbe57c492352";
        private const string Mso2003 = "ObroVik.MSO, Version=2.6.1759.0, Culture=neutral, PublicKeyToken=8ebecbe57c492352";

        private static int Main(List<string> dialogs, params string[] args)
        {
            return Host.Run(() => EntryPoint.Main(args), "Continue", dialogs);
        }

        private static int Main(params string[] args)
        {
            return Main(null, args);
        }

        private static object Value(RegistryKey hive, string path, string name = "")
        {
            using (RegistryKey key = hive.OpenSubKey(path))
                return key == null ? null : key.GetValue(name);
        }

        [Fact]
        public void RemoveRegKeys_deletes_the_empty_product_keys_and_keeps_a_parent_in_use()
        {
            Registry.LocalMachine.CreateSubKey(@"Software\Pelnonia\InstalledProducts").Close();
            Registry.CurrentUser.CreateSubKey(@"Software\Pelnonia\OBDELIXExtNETFull").Close();
            Assert.Equal(0, Main("ANY", "Install", "RemoveRegKeys"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Pelnonia"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Pelnonia"));

            Registry.CurrentUser.CreateSubKey(@"Software\ObroVik\OBDELIX Toolbar Controls NET Office 1 Developer").Close();
            Registry.CurrentUser.CreateSubKey(@"Software\ObroVik\Another Product").Close();
            Assert.Equal(0, Main("ANY", "UnInstall", "RemoveRegKeys"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\ObroVik\OBDELIX Toolbar Controls NET Office 1 Developer"));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\ObroVik\Another Product"));
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\ObroVik");
        }

        [Fact]
        public void CheckADXMSOVersion_passes_a_new_enough_runtime_and_refuses_an_older_one_naming_the_version()
        {
            Registry.LocalMachine.CreateSubKey(@"Software\Pelnonia\InstalledProducts\" + Mso2005).Close();
            Registry.LocalMachine.CreateSubKey(@"Software\Pelnonia\InstalledProducts\" + Mso2003).Close();
            try
            {
                Assert.Equal(0, Main("ANY", "Install", "CheckADXMSOVersion", "2005"));
                Assert.Equal(1, Main("ANY", "Install", "CheckADXMSOVersion", "2003"));
                string message;
                Assert.False(InstallerUtils.CheckObroVikMSOCompatibleVersion("2003", out message));
                Assert.Contains("version 2.6.1760 or higher", message);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Pelnonia");
            }
        }

        [Fact]
        public void ADXMSOCommand_adds_the_forms_manager_command_under_the_installed_runtime_and_uninstall_removes_it()
        {
            Registry.LocalMachine.CreateSubKey(@"Software\ObroVik\InstalledProducts\" + Mso2005).Close();
            string product = @"Software\ObroVik\InstalledProducts\" + Mso2005 + @"\" + Consts.ObroVikOL_2005_VersionFull;
            try
            {
                // no runtime listed: nothing is written beside the runtimes
                Assert.Equal(0, Main("ADXOLFM", "Install", "ADXMSOCommand", "2005"));
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\ObroVik\InstalledProducts\" + Consts.ObroVikOL_2005_VersionFull));

                Registry.LocalMachine.CreateSubKey(@"Software\Pelnonia\InstalledProducts\" + Mso2005).Close();
                Assert.Equal(0, Main("ADXOLFM", "Install", "ADXMSOCommand", "2005"));
                Assert.Equal("ObroVik.OL.OBDELIXOlFormsManager", Value(Registry.LocalMachine, product + @"\Commands\Add Outlook Forms Manager"));

                Assert.Equal(0, Main("ADXOLFM", "UnInstall", "ADXMSOCommand", "2005"));
                Assert.Null(Registry.LocalMachine.OpenSubKey(product));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Pelnonia");
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\ObroVik\InstalledProducts\" + Mso2005);
            }
        }

        [Fact]
        public void RegisterPackage_and_AssemblyFolder_write_their_keys_and_uninstall_removes_them()
        {
            string dir = Host.NewDir("controls");
            string package = @"Software\Microsoft\VisualStudio\8.0\Packages\{5A1B2C3D-0000-4000-8000-000000000008}";
            string folder = @"Software\Microsoft\.NETFramework\AssemblyFolders\ToolbarControls";
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\8.0\Packages").Close();
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\.NETFramework\AssemblyFolders").Close();

            Assert.Equal(0, Main("ANY", "Install", "RegisterPackage", "2005", Path.Combine(dir, "Package.dll"), "{5A1B2C3D-0000-4000-8000-000000000008}"));
            Assert.Equal(Path.Combine(dir, "Package.dll"), Value(Registry.LocalMachine, package, "InprocServer32"));
            Assert.Equal(0, Main("ANY", "Install", "AssemblyFolder", "2005", "ToolbarControls", dir));
            Assert.Equal(dir, Value(Registry.LocalMachine, folder));

            Assert.Equal(0, Main("ANY", "UnInstall", "RegisterPackage", "2005", Path.Combine(dir, "Package.dll"), "{5A1B2C3D-0000-4000-8000-000000000008}"));
            Assert.Equal(0, Main("ANY", "UnInstall", "AssemblyFolder", "2005", "ToolbarControls", dir));
            Assert.Null(Registry.LocalMachine.OpenSubKey(package));
            Assert.Null(Registry.LocalMachine.OpenSubKey(folder));
        }

        [Fact]
        public void Wizards_D9_registers_the_wizard_with_the_IDE_and_uninstall_removes_its_folder()
        {
            string dir = Host.NewDir("bds");
            string wizard = Path.Combine(dir, "Wizard.dll");
            string folder = @"Software\Borland\BDS\3.0\AssemblyFolders\OBDELIX Extensions for Outlook";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Borland\BDS\3.0"))
                key.SetValue("RootDir", dir);

            Assert.Equal(0, Main("ANY", "Install", "Wizards", "D9", wizard));
            Assert.Equal("OBDELIX Extensions for Outlook", Value(Registry.CurrentUser, @"Software\Borland\BDS\3.0\Known IDE Assemblies", wizard));
            Assert.Equal(dir, Value(Registry.CurrentUser, folder));

            Assert.Equal(0, Main("ANY", "UnInstall", "Wizards", "D9"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(folder));
            Assert.Null(Value(Registry.CurrentUser, @"Software\Borland\BDS\3.0\Known IDE Assemblies", wizard));
        }

        [Fact]
        public void Wizards_2005_stops_at_the_activation_refusal_before_writing_a_file()
        {
            string items = Host.NewDir("items");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\8.0\Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"))
                key.SetValue("ItemTemplatesDir", items);
            List<string> dialogs = new List<string>();

            Main(dialogs, "ANY", "Install", "Wizards", "2005", Path.Combine(items, "Wizard.dll"));

            Assert.StartsWith("ObroVik .NET Extensions for Outlook", dialogs[0]);
            Assert.Empty(Directory.GetFileSystemEntries(items));
        }

        [Fact]
        public void DeleteFile_removes_the_file_and_DeleteDir_only_a_Vallarex_folder()
        {
            string dir = Host.NewDir("files");
            string file = Path.Combine(dir, "Setup.tmp");
            string vallarex = Directory.CreateDirectory(Path.Combine(dir, "Vallarex", "Bin")).Parent.FullName;
            string other = Directory.CreateDirectory(Path.Combine(dir, "Other")).FullName;
            File.WriteAllText(file, "");
            File.WriteAllText(Path.Combine(vallarex, "Bin", "a.dll"), "");

            Assert.Equal(0, Main("ANY", "Install", "DeleteFile", file));
            Assert.Equal(0, Main("ANY", "UnInstall", "DeleteDir", vallarex));
            Assert.Equal(0, Main("ANY", "UnInstall", "DeleteDir", other));

            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(vallarex));
            Assert.True(Directory.Exists(other));
        }

        [Fact]
        public void UncryptFiles_runs_the_tool_on_each_listed_file_and_ExtractFile_ends_at_the_absent_payload()
        {
            string dir = Host.NewDir("crypt");
            string tool = Path.Combine(dir, "Encrypt.exe");
            File.WriteAllText(Path.Combine(dir, "a.dll"), "");
            File.WriteAllText(tool, "#!/bin/sh\necho \"$1 $2\" >> \"" + Path.Combine(dir, "tool.log") + "\"\n");
            Process.Start("chmod", "+x " + tool).WaitForExit();

            Assert.Equal(0, Main("ANY", "Install", "UncryptFiles", tool, dir, "a.dll;missing.dll"));
            string a = Path.Combine(dir, "a.dll");
            Assert.Equal(new[] { a + " " + a }, File.ReadAllLines(Path.Combine(dir, "tool.log")));

            List<string> dialogs = new List<string>();
            Assert.Equal(0, Main(dialogs, "ANY", "Install", "ExtractFile", "encrypt", tool + ".new"));
            Assert.Contains("ObroVik.OL.ADXOLEncrypt", dialogs[0]);
        }

        [Fact]
        public void GAC_and_Register_run_up_to_the_missing_Windows_libraries_a_missing_file_is_refused_and_unregistering_removes_the_product_key()
        {
            string dir = Host.NewDir("gac");
            string file = Path.Combine(dir, "MyControls.dll");
            // an assembly of its own: one the tests load elsewhere would be bound from here afterwards
            Assert.Empty(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new System.CodeDom.Compiler.CompilerParameters(new[] { "System.dll" }, file), "public class MyControl { }").Errors);
            string fullName = AssemblyName.GetAssemblyName(file).FullName;
            List<string> gac = new List<string>(), com = new List<string>();
            // first, while this domain has not loaded the file
            Registry.LocalMachine.CreateSubKey(@"Software\ObroVik\InstalledProducts\" + fullName + @"\" + fullName).Close();
            Assert.Equal(0, Main("ANY", "UnInstall", "UnRegisterComponent", "2005", file));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\ObroVik\InstalledProducts\" + fullName));

            Assert.Equal(1, Main("ANY", "Install", "GAC", "2005", dir, "Missing"));
            Assert.Equal(1, Main("ANY", "Install", "Register", "2005", Path.Combine(dir, "Missing.dll"), "COM;"));
            Assert.Equal(0, Main(gac, "ANY", "Install", "GAC", "2005", dir, "MyControls"));
            Assert.Contains("fusion.dll", gac[0]);
            Assert.Equal(0, Main(com, "ANY", "Install", "RegisterComponent", "2005", file, "COM;CODEBASE;"));
            Assert.Contains("not implemented", com[0]);

            Registry.LocalMachine.CreateSubKey(@"Software\ObroVik\InstalledProducts\" + fullName + @"\" + fullName).Close();
            Assert.Equal(0, Main("ANY", "UnInstall", "UnRegisterAssembly", "2005", file));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\ObroVik\InstalledProducts\" + fullName));
        }
    }
}
