using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using ObroVik.Stubs.VisualStudio;
using Xunit;

namespace ObroVik.Tests.Wizard
{
    /// <summary>
    /// The add-in project and item wizard (003, ProgID ADXNET.ADXVSTOWizard) run by the stand-in
    /// Visual Studio 2008 on a machine with VSTO, Office and the Windows SDK's sn.exe (Mono's).
    /// </summary>
    public class ProjectWizardTests
    {
        private const string ProgId = "ADXNET.ADXVSTOWizard";

        [Fact]
        public void New_project_is_made_in_each_language_host_and_office_version()
        {
            foreach (string[] answers in new[] { new[] { "Visual C#", "Outlook", "2003" }, new[] { "Visual Basic", "Excel", "2007" } })
            {
                string folder = Host.NewDir("NewProject");
                List<string> dialogs = new List<string>();

                Assert.Equal(0, Product.Run(dialogs, new[] { answers[0], "&Next >", answers[1], answers[2], "&Next >", "&Finish" },
                    "newproject", folder, "MyAddin", ProgId, "WIZARD_NAME = ADXVSTOWIZ", "PROJECT_TYPE = ADDIN", "WIZARD_UI = TRUE", "WIZARD_INSTALL_PATH = " + folder));

                bool vb = answers[0] == "Visual Basic";
                string project = Path.Combine(folder, "MyAddin", "MyAddin" + (vb ? ".vbproj" : ".csproj"));
                XElement xml = XElement.Load(project);
                Assert.Equal(answers[1], xml.Descendants().First(e => e.Name.LocalName == "ProjectProperties").Attribute("HostName").Value);
                Assert.Equal(answers[2] == "2003" ? "11.0" : "12.0", xml.Descendants().First(e => e.Name.LocalName == "ProjectProperties").Attribute("OfficeVersion").Value);
                Assert.Contains(xml.Descendants().Where(e => e.Name.LocalName == "Reference"), r => (string)r.Attribute("Include") == "ObroVik.VSTO");
                Assert.Equal("MyAddin.snk", xml.Descendants().First(e => e.Name.LocalName == "AssemblyOriginatorKeyFile").Value);
                string[] files = vb ? new[] { "ThisAddIn.vb", "OBDELIXModule.vb", "ThisAddin.Designer.xml", @"My Project/AssemblyInfo.vb", "MyAddin.snk" }
                    : new[] { "ThisAddIn.cs", "OBDELIXModule.cs", "ThisAddin.Designer.xml", @"Properties/AssemblyInfo.cs", "MyAddin.snk" };
                foreach (string file in files)
                    Assert.True(File.Exists(Path.Combine(folder, "MyAddin", file)), file);
                byte[] xmlBytes = File.ReadAllBytes(Path.Combine(folder, "MyAddin", "ThisAddin.Designer.xml"));
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'<' }, xmlBytes.Take(4).ToArray());
                string module = File.ReadAllText(Path.Combine(folder, "MyAddin", vb ? "OBDELIXModule.vb" : "OBDELIXModule.cs"));
                Assert.Contains(vb ? "Inherits OBDELIXExcelAddin" : "public class OBDELIXModule : OBDELIXOutlookAddin", module);
                Assert.Single(module.ToLowerInvariant().Split(new[] { "class thisaddin" }, StringSplitOptions.None).Skip(1));
                Assert.Contains("\"MyAddin\\MyAddin" + (vb ? ".vbproj" : ".csproj") + "\"", File.ReadAllText(Path.Combine(folder, "MyAddin.sln")));
                // Office 2007 signs its manifests with a certificate that CryptoAPI makes: its message ends that step
                Assert.Equal(answers[2] == "2007" ? 1 : 0, dialogs.Count);
                Assert.False(File.Exists(Path.Combine(folder, "MyAddin", "MyAddin.pfx")));
            }
        }
    }

    /// <summary>
    /// The product as installed: the stand-in Visual Studio with the wizard in Bin\Wizard and
    /// ObroVik.VSTO.dll two folders above it, where the wizard looks for it. Runs run there, in an
    /// application domain of their own, and a user answers the dialogs.
    /// </summary>
    internal class Product : MarshalByRefObject
    {
        private static readonly Lazy<AppDomain> domain = new Lazy<AppDomain>(Install);

        private static AppDomain Install()
        {
            string root = Host.NewDir("Product");
            string bin = Path.Combine(root, "Bin", "Wizard");
            string from = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(bin, file.Substring(from.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            File.Copy(Path.Combine(from, "ObroVik.VSTO.dll"), Path.Combine(root, "ObroVik.VSTO.dll"));
            // Visual Studio 2008 with VSTO 3, C# and VB; Outlook and Excel 2007; the SDK's sn.exe
            string vs = @"Software\Microsoft\VisualStudio\9.0\";
            string sdk = Path.Combine(root, "SDK");
            Directory.CreateDirectory(Path.Combine(sdk, "Bin"));
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "sn.exe"), Path.Combine(sdk, "Bin", "sn.exe"));
            SetValue(Registry.LocalMachine, vs + @"Packages\{D26B5834-CA88-4677-912A-EF20D6C4D589}", "InprocServer32", "VSTO");
            SetValue(Registry.LocalMachine, vs + @"Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", "ProjectTemplatesDir", root);
            SetValue(Registry.LocalMachine, vs + @"Projects\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}", "ProjectTemplatesDir", root);
            SetValue(Registry.ClassesRoot, @"Outlook.Application\CurVer", "", "Outlook.Application.12");
            SetValue(Registry.ClassesRoot, @"Excel.Application\CurVer", "", "Excel.Application.12");
            SetValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Microsoft SDKs\Windows", "CurrentInstallFolder", sdk);
            AppDomain product = AppDomain.CreateDomain("Visual Studio", null, new AppDomainSetup { ApplicationBase = bin });
            product.SetData("ObroVik.Tests.Root", Host.Root);
            return product;
        }

        private static void SetValue(RegistryKey root, string key, string name, string value)
        {
            using (RegistryKey k = root.CreateSubKey(key))
                k.SetValue(name, value);
        }
        /// <summary>
        /// Runs the stand-in's Main there; the wizard form is answered by clicking the controls
        /// named in turn, every other dialog by its OK button (recorded in dialogs).
        /// </summary>
        internal static int Run(List<string> dialogs, string[] clicks, params string[] args)
        {
            Product product = (Product)domain.Value.CreateInstanceAndUnwrap(typeof(Product).Assembly.FullName, typeof(Product).FullName);
            string[] seen;
            int result = product.RunHere(clicks, args, out seen);
            dialogs.AddRange(seen);
            return result;
        }

        public int RunHere(string[] clicks, string[] args, out string[] seen)
        {
            List<string> dialogs = new List<string>();
            Queue<string> todo = new Queue<string>(clicks);
            int result = Host.Run(() => Program.Main(args), "OK", dialogs, form =>
            {
                if (!(form is ObroVik.VSTO.Wizard.OBDELIXWizUI)) return false;
                string next = todo.Dequeue();
                Control choice = Host.All(form).FirstOrDefault(c => c.Visible && c.Text == next && c is ButtonBase);
                if (choice is Button) ((Button)choice).PerformClick();
                else if (choice is RadioButton) ((RadioButton)choice).PerformClick();
                else Host.All(form).OfType<ComboBox>().First(c => c.Items.Contains(next)).SelectedItem = next;
                return true;
            });
            seen = dialogs.ToArray();
            return result;
        }
    }
}
