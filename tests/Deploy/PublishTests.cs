using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ObroVik.Stubs.VisualStudio;
using Xunit;

namespace ObroVik.Tests.Deploy
{
    /// <summary>The publish dialog (003 DeployForm), opened by the package's Publish command in the stand-in Visual Studio.</summary>
    public class PublishTests
    {
        /// <summary>An add-in project built to bin\Debug, as Visual Studio leaves it after a build.</summary>
        private static string AddinProject()
        {
            string folder = Host.NewDir("PubAddin");
            RegistrationRunnerTests.BuildAddin(Path.Combine(folder, "bin", "Debug"), "PubAddin", "1.0.0.0");
            File.WriteAllText(Path.Combine(folder, "PubAddin.csproj"),
                "<Project ToolsVersion=\"3.5\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                "  <PropertyGroup><AssemblyName>PubAddin</AssemblyName><OutputPath>bin\\Debug\\</OutputPath></PropertyGroup>\n" +
                "  <ItemGroup><Reference Include=\"ObroVik.VSTO\" /><Compile Include=\"AddinModule.cs\" /></ItemGroup>\n</Project>\n");
            return folder;
        }

        /// <summary>What a message box says (Mono's draws its text, which it keeps in a field).</summary>
        private static string Message(Form box)
        {
            var text = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return text != null ? (string)text.GetValue(box) : string.Join(" | ", Host.All(box).OfType<TextBoxBase>().Select(t => t.Text));
        }

        [Fact]
        public void Populate_publish_and_close_write_the_version_folder_the_manifests_and_the_publish_file()
        {
            string folder = AddinProject();
            string certificate = Path.Combine(Path.GetDirectoryName(typeof(PublishTests).Assembly.Location), "Deploy", "Publisher.pfx");
            Queue<string> clicks = new Queue<string>(new[] { "Populate", "Publish", "Close" });
            List<string> dialogs = new List<string>();
            bool busy = false;

            int result = Host.Run(() => Program.Main("publish", folder), "OK", dialogs, form =>
            {
                if (!(form is ObroVik.VSTO.Wizard.DeployForm)) return false;
                Form top = Application.OpenForms.Cast<Form>().Last(f => f.Visible);
                if (top != form)
                {
                    // a message over the dialog: read it and press its OK, as the user does
                    dialogs.Add(top.Text + ": " + Message(top));
                    Host.All(top).OfType<Button>().OrderBy(b => b.Text == "OK" ? 0 : 1).First().PerformClick();
                    return true;
                }
                if (busy || clicks.Count == 0) return true;
                if (clicks.Peek() == "Populate")
                {
                    Host.All(form).First(c => c.Name == "tbCertificate").Text = certificate;
                    Host.All(form).First(c => c.Name == "tbPassword").Text = "publish";
                }
                Button button = Host.All(form).OfType<Button>().First(b => b.Text == clicks.Peek());
                clicks.Dequeue();
                busy = true;
                form.BeginInvoke(new Action(() => { button.PerformClick(); busy = false; }));
                return true;
            });

            Assert.Equal(0, result);
            string version = Path.Combine(folder, "Publish", "1.0.0.0");
            Assert.True(File.Exists(Path.Combine(version, "PubAddin.dll.deploy")));
            XElement application = XElement.Load(Path.Combine(version, "PubAddin.exe.manifest"));
            Assert.Contains(application.Descendants().Where(e => e.Name.LocalName == "dependentAssembly"), e => (string)e.Attribute("codebase") == "PubAddin.dll");
            Assert.Single(application.Elements().Where(e => e.Name.LocalName == "Signature"));
            XElement deployment = XElement.Load(Path.Combine(folder, "Publish", "PubAddin.application"));
            Assert.Equal(@"1.0.0.0\PubAddin.exe.manifest", deployment.Descendants().First(e => e.Name.LocalName == "dependentAssembly").Attribute("codebase").Value);
            Assert.Equal("My Company", deployment.Descendants().First(e => e.Name.LocalName == "description").Attributes().First(a => a.Name.LocalName == "publisher").Value);
            XElement options = XElement.Load(Path.Combine(folder, "PubAddin.publish"));
            Assert.Equal(certificate, options.Descendants("certificatePath").Single().Value);
            Assert.NotEqual("publish", options.Descendants("certificatePassword").Single().Value);
            Assert.Contains(dialogs, d => d.Contains("has been published successfully"));
        }
    }
}
