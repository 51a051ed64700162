using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Policy;
using System.Xml;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    /// Writes and signs the ClickOnce manifests of a published add-in, taking its switches as the
    /// framework's manifest tool does: -New Application|Deployment -ToFile file, -Update file or
    /// -Sign file -CertFile pfx [-Password text], with -FromDirectory, -Name, -p, -TrustLevel,
    /// -Version, -IconFile, -AppManifest, -AppCodeBase, -ProviderUrl, -Install, -MinVersion,
    /// -Publisher, -SupportUrl ("&lt;empty&gt;" and "none" leave a value out). The application
    /// manifest lists every file of its folder, which then carry the ".deploy" suffix. Run
    /// answers 0 when done, else 1 after writing the error to the console.
    /// </summary>
    internal static class ADXClickOnceGenerator
    {
        private const string AsmV1 = "urn:schemas-microsoft-com:asm.v1";
        private const string AsmV2 = "urn:schemas-microsoft-com:asm.v2";
        private const string Dsig = "http://www.w3.org/2000/09/xmldsig#";

        public static int Run(string[] args)
        {
            try
            {
                Dictionary<string, string> switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i + 1 < args.Length; i += 2)
                    switches[args[i].TrimStart('-')] = args[i + 1];
                string file;
                if (switches.TryGetValue("Sign", out file))
                {
                    string password;
                    switches.TryGetValue("Password", out password);
                    Sign(file, switches["CertFile"], password);
                }
                else
                {
                    if (!switches.TryGetValue("Update", out file))
                        file = switches["ToFile"];
                    if (switches.ContainsKey("AppManifest"))
                        WriteDeploymentManifest(file, switches);
                    else
                        WriteApplicationManifest(file, switches);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ADXClickOnceGenerator: " + e.Message);
                return 1;
            }
        }

        private static string Value(Dictionary<string, string> switches, string name)
        {
            string value;
            if (!switches.TryGetValue(name, out value) || value == "<empty>" || value == "none")
                return string.Empty;
            return value;
        }

        private static XmlDocument NewManifest(string identityName, Dictionary<string, string> switches)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement("asmv1", "assembly", AsmV1);
            root.SetAttribute("manifestVersion", "1.0");
            root.SetAttribute("xmlns", AsmV2);
            root.SetAttribute("xmlns:asmv2", AsmV2);
            root.SetAttribute("xmlns:dsig", Dsig);
            doc.AppendChild(root);
            XmlElement identity = Add(root, "asmv1", "assemblyIdentity", AsmV1);
            identity.SetAttribute("name", identityName);
            identity.SetAttribute("version", Value(switches, "Version"));
            identity.SetAttribute("publicKeyToken", "0000000000000000");
            identity.SetAttribute("language", "neutral");
            identity.SetAttribute("processorArchitecture", Value(switches, "p").ToLowerInvariant());
            return doc;
        }

        private static XmlElement Add(XmlElement parent, string prefix, string name, string ns)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(prefix, name, ns);
            parent.AppendChild(element);
            return element;
        }

        private static XmlElement Add(XmlElement parent, string name)
        {
            return Add(parent, string.Empty, name, AsmV2);
        }

        /// <summary>The file's size and its SHA-1 hash, as the manifests record them.</summary>
        private static void AddHash(XmlElement element, string path)
        {
            element.SetAttribute("size", new FileInfo(path).Length.ToString());
            XmlElement hash = Add(element, "hash");
            Add(Add(hash, "dsig", "Transforms", Dsig), "dsig", "Transform", Dsig).SetAttribute("Algorithm", "urn:schemas-microsoft-com:HashTransforms.Identity");
            Add(hash, "dsig", "DigestMethod", Dsig).SetAttribute("Algorithm", Dsig + "sha1");
            using (SHA1 sha = SHA1.Create())
            using (FileStream stream = File.OpenRead(path))
                Add(hash, "dsig", "DigestValue", Dsig).InnerText = Convert.ToBase64String(sha.ComputeHash(stream));
        }

        private static void WriteApplicationManifest(string file, Dictionary<string, string> switches)
        {
            string dir = Path.GetFullPath(switches["FromDirectory"]);
            XmlDocument doc = NewManifest(Path.GetFileNameWithoutExtension(file), switches);
            XmlElement root = doc.DocumentElement;
            XmlElement description = Add(root, "asmv1", "description", AsmV1);
            description.SetAttribute("product", AsmV2, Value(switches, "Name"));
            if (Value(switches, "IconFile") != string.Empty)
                description.SetAttribute("iconFile", AsmV2, Value(switches, "IconFile"));
            Add(root, "application");
            XmlElement security = Add(Add(Add(root, "trustInfo"), "security"), "applicationRequestMinimum");
            XmlElement permissions = (XmlElement)security.AppendChild(doc.ImportNode(GetPermissionSet(Value(switches, "TrustLevel")), true));
            permissions.SetAttribute("ID", "Custom");
            permissions.SetAttribute("SameSite", "site");
            Add(security, "defaultAssemblyRequest").SetAttribute("permissionSetReference", "Custom");

            List<string> deployed = new List<string>();
            foreach (string path in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                if (string.Equals(Path.GetFullPath(path), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
                    continue;
                string name = path.Substring(dir.Length + 1).Replace('/', '\\');
                if (name.EndsWith(".deploy", StringComparison.OrdinalIgnoreCase))
                    name = name.Substring(0, name.Length - ".deploy".Length);
                else
                    deployed.Add(path);
                AssemblyName assembly = null;
                try
                {
                    assembly = AssemblyName.GetAssemblyName(path);
                }
                catch (BadImageFormatException)
                {
                }
                XmlElement entry;
                if (assembly != null)
                {
                    entry = Add(Add(root, "dependency"), "dependentAssembly");
                    entry.SetAttribute("dependencyType", "install");
                    entry.SetAttribute("allowDelayedBinding", "true");
                    entry.SetAttribute("codebase", name);
                    XmlElement identity = Add(entry, "assemblyIdentity");
                    identity.SetAttribute("name", assembly.Name);
                    identity.SetAttribute("version", assembly.Version.ToString());
                    byte[] token = assembly.GetPublicKeyToken();
                    if (token != null && token.Length > 0)
                        identity.SetAttribute("publicKeyToken", BitConverter.ToString(token).Replace("-", string.Empty).ToLowerInvariant());
                    identity.SetAttribute("language", string.IsNullOrEmpty(assembly.CultureName) ? "neutral" : assembly.CultureName);
                    identity.SetAttribute("processorArchitecture", assembly.ProcessorArchitecture.ToString().ToLowerInvariant());
                }
                else
                {
                    entry = Add(root, "file");
                    entry.SetAttribute("name", name);
                }
                AddHash(entry, path);
            }
            doc.Save(file);
            foreach (string path in deployed)
                File.Move(path, path + ".deploy");
        }

        /// <summary>The permissions the trust level asks for: all for FullTrust, else those of the zone's sandbox.</summary>
        private static XmlElement GetPermissionSet(string trustLevel)
        {
            PermissionSet permissions;
            if (string.Equals(trustLevel, "FullTrust", StringComparison.OrdinalIgnoreCase))
                permissions = new PermissionSet(System.Security.Permissions.PermissionState.Unrestricted);
            else
                permissions = SecurityManager.GetStandardSandbox(new Evidence(new object[] { new Zone(
                    string.Equals(trustLevel, "Internet", StringComparison.OrdinalIgnoreCase) ? SecurityZone.Internet : SecurityZone.Intranet) }, null));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(permissions.ToXml().ToString());
            return doc.DocumentElement;
        }

        private static void WriteDeploymentManifest(string file, Dictionary<string, string> switches)
        {
            XmlDocument doc = NewManifest(Path.GetFileName(file), switches);
            XmlElement root = doc.DocumentElement;
            XmlElement description = Add(root, "asmv1", "description", AsmV1);
            description.SetAttribute("publisher", AsmV2, Value(switches, "Publisher"));
            description.SetAttribute("product", AsmV2, Value(switches, "Name"));
            if (Value(switches, "SupportUrl") != string.Empty)
                description.SetAttribute("supportUrl", AsmV2, Value(switches, "SupportUrl"));
            XmlElement deployment = Add(root, "deployment");
            deployment.SetAttribute("install", Value(switches, "Install"));
            deployment.SetAttribute("mapFileExtensions", "true");
            if (Value(switches, "MinVersion") != string.Empty)
                deployment.SetAttribute("minimumRequiredVersion", Value(switches, "MinVersion"));
            Add(deployment, "deploymentProvider").SetAttribute("codebase", Value(switches, "ProviderUrl"));

            string appManifest = switches["AppManifest"];
            XmlDocument application = new XmlDocument();
            application.Load(appManifest);
            XmlElement entry = Add(Add(root, "dependency"), "dependentAssembly");
            entry.SetAttribute("dependencyType", "install");
            entry.SetAttribute("codebase", Value(switches, "AppCodeBase"));
            XmlElement identity = (XmlElement)entry.AppendChild(doc.ImportNode(application.DocumentElement["assemblyIdentity", AsmV1], false));
            identity.SetAttribute("type", "win32");
            AddHash(entry, appManifest);
            doc.Save(file);
        }

        /// <summary>
        /// Signs the manifest with the certificate's key: its identity gets the key's public key
        /// token and the manifest an enveloped XML signature that carries the certificate.
        /// </summary>
        private static void Sign(string file, string certFile, string password)
        {
            X509Certificate2 certificate = new X509Certificate2(certFile, password, X509KeyStorageFlags.Exportable);
            RSA key = (RSA)certificate.PrivateKey;
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.Load(file);
            foreach (XmlNode old in doc.DocumentElement.SelectNodes("*[local-name()='Signature' or local-name()='publisherIdentity']"))
                doc.DocumentElement.RemoveChild(old);
            doc.DocumentElement["assemblyIdentity", AsmV1].SetAttribute("publicKeyToken", GetPublicKeyToken(key.ExportParameters(false)));
            XmlElement publisher = Add(doc.DocumentElement, "publisherIdentity");
            publisher.SetAttribute("name", certificate.SubjectName.Name);
            publisher.SetAttribute("issuerKeyHash", certificate.GetCertHashString().ToLowerInvariant());

            SignedXml signed = new SignedXml(doc);
            signed.SigningKey = key;
            System.Security.Cryptography.Xml.Reference reference = new System.Security.Cryptography.Xml.Reference(string.Empty);
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signed.AddReference(reference);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new RSAKeyValue(key));
            signed.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            signed.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            doc.Save(file);
        }

        /// <summary>
        /// The strong-name public key token of an RSA key: the last 8 bytes, reversed, of the
        /// SHA-1 hash of its public key blob (the signature and hash algorithm ids, then the
        /// key as CryptoAPI exports it).
        /// </summary>
        private static string GetPublicKeyToken(RSAParameters key)
        {
            MemoryStream blob = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(blob);
            writer.Write(0x00002400);
            writer.Write(0x00008004);
            writer.Write(20 + key.Modulus.Length);
            writer.Write(new byte[] { 0x06, 0x02, 0x00, 0x00 });
            writer.Write(0x00002400);
            writer.Write(0x31415352);
            writer.Write(key.Modulus.Length * 8);
            byte[] exponent = new byte[4];
            for (int i = 0; i < key.Exponent.Length; i++)
                exponent[i] = key.Exponent[key.Exponent.Length - 1 - i];
            writer.Write(exponent);
            byte[] modulus = (byte[])key.Modulus.Clone();
            Array.Reverse(modulus);
            writer.Write(modulus);
            writer.Flush();
            byte[] hash;
            using (SHA1 sha = SHA1.Create())
                hash = sha.ComputeHash(blob.ToArray());
            byte[] token = new byte[8];
            for (int i = 0; i < 8; i++)
                token[i] = hash[hash.Length - 1 - i];
            return BitConverter.ToString(token).Replace("-", string.Empty).ToLowerInvariant();
        }
    }
}
