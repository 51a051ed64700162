using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    /// The publish dialog's prerequisites: whether a setup program installs them, where it takes
    /// them from, and which ones (product code, display name). The products offered are the
    /// bootstrapper packages of the SDK that goes with the Visual Studio version (DTEVersion), and
    /// those chosen before.
    /// </summary>
    internal class PrerequisitesForm : Form
    {
        private CheckBox chkCreateSetup = new CheckBox();
        private CheckedListBox lstProducts = new CheckedListBox();
        private RadioButton rbtnVendor = new RadioButton();
        private RadioButton rbtnApplication = new RadioButton();
        private Button btnOK = new Button();
        private Button btnCancel = new Button();
        private SortedList products = new SortedList();
        private ArrayList chosen = new ArrayList();
        private string dteVersion = string.Empty;

        public PrerequisitesForm()
        {
            chkCreateSetup.Text = "Create a setup program to install the prerequisite components";
            chkCreateSetup.SetBounds(12, 12, 400, 20);
            chkCreateSetup.CheckedChanged += new EventHandler(chkCreateSetup_CheckedChanged);
            lstProducts.SetBounds(12, 38, 400, 150);
            lstProducts.CheckOnClick = true;
            rbtnVendor.Text = "Download the prerequisites from the component vendor's web site";
            rbtnVendor.SetBounds(12, 196, 400, 20);
            rbtnApplication.Text = "Download the prerequisites from the same location as the application";
            rbtnApplication.SetBounds(12, 220, 400, 20);
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.SetBounds(256, 252, 75, 23);
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(337, 252, 75, 23);
            Controls.AddRange(new Control[] { chkCreateSetup, lstProducts, rbtnVendor, rbtnApplication, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Text = "Prerequisites";
            ClientSize = new Size(424, 287);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Load += new EventHandler(PrerequisitesForm_Load);
        }

        public string DTEVersion
        {
            get { return dteVersion; }
            set { dteVersion = value; }
        }

        public void SetPrerequisitesList(SortedList list)
        {
            for (int i = 0; i < list.Count; ++i)
                products[list.GetKey(i)] = list.GetByIndex(i);
            chosen = new ArrayList(list.Keys);
        }

        /// <summary>Puts the products checked into list, in place of what it held.</summary>
        public void UpdatePrerequisitesList(SortedList list)
        {
            list.Clear();
            foreach (Product product in lstProducts.CheckedItems)
                list[product.Code] = product.DisplayName;
        }

        public void SetInstallFromVendorButton(bool value)
        {
            rbtnVendor.Checked = value;
            rbtnApplication.Checked = !value;
        }

        public bool GetInstallFromVendorButton()
        {
            return rbtnVendor.Checked;
        }

        public void SetCreateSetupCheckBox(bool value)
        {
            chkCreateSetup.Checked = value;
            chkCreateSetup_CheckedChanged(this, EventArgs.Empty);
        }

        public bool GetCreateSetupCheckBox()
        {
            return chkCreateSetup.Checked;
        }

        private void chkCreateSetup_CheckedChanged(object sender, EventArgs e)
        {
            lstProducts.Enabled = rbtnVendor.Enabled = rbtnApplication.Enabled = chkCreateSetup.Checked;
        }

        private void PrerequisitesForm_Load(object sender, EventArgs e)
        {
            string packages = Path.Combine(GetBootstrapperPath(), "Packages");
            if (Directory.Exists(packages))
                foreach (string dir in Directory.GetDirectories(packages))
                {
                    try
                    {
                        XmlDocument product = new XmlDocument();
                        product.Load(Path.Combine(dir, "product.xml"));
                        string code = product.DocumentElement.GetAttribute("ProductCode");
                        if (code != string.Empty && !products.ContainsKey(code))
                            products[code] = GetDisplayName(dir, code);
                    }
                    catch
                    {
                        // a folder that is no bootstrapper package is not offered
                    }
                }
            for (int i = 0; i < products.Count; ++i)
                lstProducts.Items.Add(new Product((string)products.GetKey(i), (string)products.GetByIndex(i)), chosen.Contains(products.GetKey(i)));
        }

        /// <summary>The SDK's bootstrapper folder, found as the publish dialog finds it.</summary>
        private string GetBootstrapperPath()
        {
            bool vs2008 = dteVersion.Length >= 3 && NativeMethods.CompareADXStrings(dteVersion.Substring(dteVersion.Length - 3), "9.0");
            using (ADXRegistry key = ADXRegistry.LocalMachine.OpenKey(vs2008 ? @"SOFTWARE\Microsoft\Microsoft SDKs\Windows" : @"SOFTWARE\Microsoft\.NETFramework", false))
                if (key.CurrentKey != null)
                    return Path.Combine((string)key.CurrentKey.GetValue(vs2008 ? "CurrentInstallFolder" : "sdkInstallRootv2.0", string.Empty), "BootStrapper");
            return string.Empty;
        }

        private static string GetDisplayName(string dir, string code)
        {
            string package = Path.Combine(Path.Combine(dir, "en"), "package.xml");
            if (File.Exists(package))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(package);
                foreach (XmlElement text in doc.GetElementsByTagName("String"))
                    if (text.GetAttribute("Name") == "DisplayName")
                        return text.InnerText;
            }
            return code;
        }

        private class Product
        {
            public readonly string Code;
            public readonly string DisplayName;

            public Product(string code, string displayName)
            {
                Code = code;
                DisplayName = displayName;
            }

            public override string ToString()
            {
                return DisplayName;
            }
        }
    }
}
