using System.Collections.Generic;
using Microsoft.Win32;
using ObroVik.OL;
using Xunit;

namespace ObroVik.Tests.OL
{
    public class EntryPointTests
    {
        private static int Main(params string[] args)
        {
            return Host.Run(() => EntryPoint.Main(args), "Continue");
        }

        [Fact]
        public void AssemblyFolder_install_writes_the_folder_key_and_uninstall_removes_it()
        {
            string dir = Host.NewDir("lib");
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\.NETFramework\AssemblyFolders").Close();

            Assert.Equal(0, Main("ANY", "Install", "AssemblyFolder", "2005", "MyLib", dir));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\.NETFramework\AssemblyFolders\MyLib"))
                Assert.Equal(dir, key.GetValue(""));

            Assert.Equal(0, Main("ANY", "UnInstall", "AssemblyFolder", "2005", "MyLib", dir));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\.NETFramework\AssemblyFolders\MyLib"));
        }
    }
}
