/*
 * Supplies three helpers for generating a new add-in project: an MSBuild project file template for
 * .pas sources, a strong-name key file, and a self-signed certificate returned as PFX bytes.
 * GetChromeTemplate only builds text. It picks one of two layouts by Office version and adds
 * ribbon items on request. It leaves percent-delimited placeholders and caret line markers for
 * other code to resolve. CreateSNKFile runs an external tool synchronously and reports failures
 * instead of throwing. CreateCertificate works through CryptoAPI interop: it fills in the caller's
 * CspParameters, creates a key in a named container, self-signs a certificate with it, exports it,
 * and then deletes the container.
 */
using System;

namespace ObroVik.VSTO.Wizard {

  public partial class ADXVSTOWizard : EnvDTE.IDTWizard, System.Windows.Forms.IWin32Window {

    /// <summary>
    /// Returns the whole project file as one string. officeVersion "11" selects the first layout;
    /// any other non-null value, such as "12", selects the second, and null throws at the Equals
    /// call. ribbonSupport is read only in the second layout. Every template line ends in a caret,
    /// so the string holds no real line breaks. Tokens such as %PROJECTNAME%, %SAFE_NAMESPACE% and
    /// %FRAMEWORK_VERSION% are returned unreplaced, and the caller must substitute them before the
    /// text is a usable project file.
    /// </summary>
    private string GetChromeTemplate(bool ribbonSupport, string officeVersion)
    {
      string chrome = string.Empty;
      if (officeVersion.Equals("11"))
      {
        // First layout: it registers the add-in under the current user's Office Addins registry
        // key for the host and imports the 2003 Office targets. It has no bootstrapper, manifest
        // signing or .pfx entries; the .snk is its only key file.
        chrome += "<Project DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" ToolsVersion=\"3.5\">^";
        chrome += "  <PropertyGroup>^";
        chrome += "    <RootNamespace>%PROJECTNAME%</RootNamespace>^";
        chrome += "    <OutputType>library</OutputType>^";
        chrome += "    <AssemblyName>%PROJECTNAME%</AssemblyName>^";
        chrome += "    <TargetFrameworkVersion>v%FRAMEWORK_VERSION%</TargetFrameworkVersion>^";
        chrome += "    <AllowGlobals>False</AllowGlobals>^";
        chrome += "    <AllowLegacyOutParams>False</AllowLegacyOutParams>^";
        chrome += "    <AllowLegacyCreate>False</AllowLegacyCreate>^";
        chrome += "    <Configuration Condition=\"'$(Configuration)' == ''\">Debug</Configuration>^";
        chrome += "  </PropertyGroup>^";
        chrome += "  <PropertyGroup>^";
        chrome += "    <AddinRegistryHive>CurrentUser</AddinRegistryHive>^";
        // The substituted host name becomes a segment of a registry path, so it must be a value
        // that is valid there.
        chrome += "    <AddinRegistryKey>Software\\Microsoft\\Office\\%SAFE_HOSTNAME%\\Addins</AddinRegistryKey>^";
        chrome += "  </PropertyGroup>^";
        chrome += "  <PropertyGroup Condition=\" '$(Configuration)' == 'Debug' \">^";
        chrome += "    <DefineConstants>DEBUG;TRACE;</DefineConstants>^";
        chrome += "    <OutputPath>.\\bin\\Debug</OutputPath>^";
        chrome += "    <GeneratePDB>True</GeneratePDB>^";
        chrome += "    <GenerateMDB>True</GenerateMDB>^";
        chrome += "  </PropertyGroup>^";
        chrome += "  <PropertyGroup Condition=\" '$(Configuration)' == 'Release' \">^";
        chrome += "    <OutputPath>.\\bin\\Release</OutputPath>^";
        chrome += "    <EnableAsserts>False</EnableAsserts>^";
        chrome += "  </PropertyGroup>^";
        // The language targets are imported after the property groups, because MSBuild evaluates
        // properties in order and the targets must see the values defined above.
        chrome += "  <Import Project=\"$(MSBuildExtensionsPath)\\RemObjects Software\\Oxygene\\RemObjects.Oxygene.targets\" />^";
        chrome += "  <ItemGroup>^";
        chrome += "    <Reference Include=\"mscorlib\">^";
        chrome += "      <HintPath>$(Framework)\\mscorlib.dll</HintPath>^";
        chrome += "    </Reference>^";
        chrome += "    <Reference Include=\"System\">^";
        chrome += "      <HintPath>$(Framework)\\System.dll</HintPath>^";
        chrome += "    </Reference>^";
        chrome += "    <Reference Include=\"System.Data\">^";
        chrome += "      <HintPath>$(Framework)\\System.Data.dll</HintPath>^";
        chrome += "    </Reference>^";
        chrome += "    <Reference Include=\"System.Xml\">^";
        chrome += "      <HintPath>$(Framework)\\System.Xml.dll</HintPath>^";
        chrome += "    </Reference>^";
        chrome += "  </ItemGroup>^";
        chrome += "  <ItemGroup>^";
        chrome += "    <Compile Include=\"Properties\\AssemblyInfo.pas\" />^";
        chrome += "    <EmbeddedResource Include=\"Properties\\Resources.resx\">^";
        chrome += "      <Generator>ResXFileCodeGenerator</Generator>^";
        chrome += "    </EmbeddedResource>^";
        chrome += "    <Compile Include=\"Properties\\Resources.Designer.pas\" />^";
        chrome += "    <None Include=\"Properties\\Settings.settings\">^";
        chrome += "      <Generator>SettingsSingleFileGenerator</Generator>^";
        chrome += "    </None>^";
        chrome += "    <Compile Include=\"Properties\\Settings.Designer.pas\" />^";
        chrome += "    <Compile Include=\"ThisAddIn.pas\" >^";
        chrome += "      <SubType>Code</SubType>^";
        chrome += "    </Compile>^";
        chrome += "    <None Include=\"ThisAddIn.Designer.xml\">^";
        chrome += "      <DependentUpon>ThisAddIn.pas</DependentUpon>^";
        chrome += "    </None>^";
        chrome += "    <Compile Include=\"ThisAddIn.Designer.pas\">^";
        chrome += "      <DependentUpon>ThisAddIn.Designer.xml</DependentUpon>^";
        chrome += "    </Compile>^";
        // The file name follows the pattern CreateSNKFile writes (project name plus .snk). The two
        // only line up if %PROJECTNAME% is replaced with the same name that is passed there.
        chrome += "    <None Include=\"%PROJECTNAME%.snk\" />^";
        chrome += "    <Compile Include=\"OBDELIXModule.pas\">^";
        chrome += "      <Subtype>Component</Subtype>^";
        // The designable class name is namespace-qualified through %SAFE_NAMESPACE%, the same
        // token used for GeneratedCodeNamespace below, so both resolve to one namespace.
        chrome += "      <DesignableClassName>%SAFE_NAMESPACE%.OBDELIXModule</DesignableClassName>^";
        chrome += "    </Compile>^";
        chrome += "  </ItemGroup>^";
        chrome += "<Import Project=\"$(MSBuildExtensionsPath)\\Microsoft\\VisualStudio\\v9.0\\OfficeTools\\Microsoft.VisualStudio.Tools.Office.Office2003.targets\" />^";
        chrome += "<ProjectExtensions>^";
        chrome += "  <VisualStudio>^";
        chrome += "    <FlavorProperties GUID=\"{BAA0C2D2-18E2-41B9-852F-F413020CAA33}\">^";
        // OfficeVersion is formed by appending ".0" to the placeholder, so substituting "11"
        // yields "11.0".
        chrome += "      <ProjectProperties HostName=\"%SAFE_HOSTNAME%\" HostPackage=\"%SAFE_HOSTPACKAGE%\" OfficeVersion=\"%SAFE_OFFICE_VERSION%.0\" VstxVersion=\"3.0\" ApplicationType=\"%SAFE_HOSTNAME%\" Language=\"pas\" TemplatesPath=\"\" DebugInfoExeName=\"%SAFE_DEBUGINFO%\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" />^";
        chrome += "      <Host Name=\"%SAFE_HOSTNAME%\" GeneratedCodeNamespace=\"%SAFE_NAMESPACE%\" IconIndex=\"0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^";
        chrome += "        <HostItem Name=\"ThisAddIn\" Code=\"ThisAddIn.pas\" CanonicalName=\"ThisAddIn\" CanActivate=\"false\" IconIndex=\"1\" Blueprint=\"ThisAddIn.Designer.xml\" GeneratedCode=\"ThisAddIn.Designer.pas\" />^";
        chrome += "      </Host>^";
        chrome += "      <ProjectClient xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^";
        chrome += "        <VSTO_CompatibleProducts ErrorProduct=\"This project requires Microsoft Office %SAFE_APPTYPE% 2007 and the registered primary interop assemblies, but these are not installed.\" ErrorPIA=\"This project references the primary interop assembly for Microsoft Office %SAFE_APPTYPE% 2007, but this primary interop assembly is not installed.\"> ^";
        chrome += "          <Product Code=\"{XXXXXXXX-6000-11D3-8CFE-0150048383C9}\" Feature=\"%SAFE_FEATURE%\" PIAFeature=\"%SAFE_PIAFEATURE%\" />^";
        chrome += "        </VSTO_CompatibleProducts>^";
        chrome += "      </ProjectClient>^";
        chrome += "    </FlavorProperties>^";
        chrome += "  </VisualStudio>^";
        chrome += "</ProjectExtensions>^";
        chrome += "</Project>^";
      }
      else
      {
        // Second layout, used for every officeVersion other than "11". It adds bootstrapper
        // packages, manifest signing with %PROJECTNAME%.pfx and the %SAFE_THUMBPRINT% thumbprint,
        // and the OfficeApplication property. It imports the 2007 Office targets instead of the
        // 2003 ones.
        chrome += "<Project DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" ToolsVersion=\"3.5\">^";
        chrome += "  <PropertyGroup>^";
        chrome += "    <RootNamespace>%PROJECTNAME%</RootNamespace>^";
        chrome += "    <OutputType>library</OutputType>^";
        chrome += "    <AssemblyName>%PROJECTNAME%</AssemblyName>^";
        chrome += "    <TargetFrameworkVersion>v%FRAMEWORK_VERSION%</TargetFrameworkVersion>^";
        chrome += "    <AllowGlobals>False</AllowGlobals>^";
        chrome += "    <AllowLegacyOutParams>False</AllowLegacyOutParams>^";
        chrome += "    <AllowLegacyCreate>False</AllowLegacyCreate>^";
        chrome += "    <Configuration Condition=\"'$(Configuration)' == ''\">Debug</Configuration>^";
        chrome += "    <BootstrapperEnabled>true</BootstrapperEnabled>^";
        chrome += "    <BootstrapperComponentsLocation>HomeSite</BootstrapperComponentsLocation>^";
        // The thumbprint and the key file named on the next line must describe the same
        // certificate, because SignManifests below turns signing on with both.
        chrome += "    <ManifestCertificateThumbprint>%SAFE_THUMBPRINT%</ManifestCertificateThumbprint>^";
        chrome += "    <ManifestKeyFile>%PROJECTNAME%.pfx</ManifestKeyFile>^";
        chrome += "    <SignManifests>true</SignManifests>^";
        chrome += "  </PropertyGroup>^";
        chrome += "  <ItemGroup>^";
        chrome += "    <BootstrapperPackage Include=\"Microsoft.Net.Framework.3.5\">^";
        chrome += "      <Visible>False</Visible>^";
        chrome += "      <ProductName>.NET Framework 3.5</ProductName>^";
        chrome += "      <Install>true</Install>^";
        chrome += "    </BootstrapperPackage>^";
        chrome += "    <BootstrapperPackage Include=\"Microsoft.VSTORuntime.3.0\">^";
        chrome += "      <Visible>false</Visible>^";
        chrome += "      <ProductName>Microsoft Visual Studio Tools for Office Runtime 3.0</ProductName>^";
        chrome += "      <Install>true</Install>^";
        chrome += "    </BootstrapperPackage>^";
        chrome += "    <BootstrapperPackage Include=\"Microsoft.Windows.Installer.3.1\">^";
        chrome += "      <Visible>False</Visible>^";
        chrome += "      <ProductName>Windows Installer 3.1</ProductName>^";
        chrome += "      <Install>true</Install>^";
        chrome += "    </BootstrapperPackage>^";
        chrome += "  </ItemGroup>^";
        chrome += "  <PropertyGroup>^";
        // %SAFE_APPTYPE% also appears in the error messages inside ProjectClient, so one
        // substitution covers both places.
        chrome += "    <OfficeApplication>%SAFE_APPTYPE%</OfficeApplication>^";
        chrome += "  </PropertyGroup>^";
        chrome += "  <PropertyGroup Condition=\" '$(Configuration)' == 'Debug' \">^";
        chrome += "    <DefineConstants>DEBUG;TRACE;</DefineConstants>^";
        chrome += "    <OutputPath>.\\bin\\Debug</OutputPath>^";
        chrome += "    <GeneratePDB>True</GeneratePDB>^";
        chrome += "    <GenerateMDB>True</GenerateMDB>^";
        chrome += "  </PropertyGroup>^";
        chrome += "  <PropertyGroup Condition=\" '$(Configuration)' == 'Release' \">^";
        chrome += "    <OutputPath>.\\bin\\Release</OutputPath>^";
        chrome += "    <EnableAsserts>False</EnableAsserts>^";
        chrome += "  </PropertyGroup>^";
        chrome += "  <Import Project=\"$(MSBuildExtensionsPath)\\RemObjects Software\\Oxygene\\RemObjects.Oxygene.targets\" />^";
        chrome += "  <ItemGroup>^";
        chrome += "    <Reference Include=\"mscorlib\">^";
        chrome += "      <HintPath>$(Framework)\\mscorlib.dll</HintPath>^";
        chrome += "    </Reference>^";
        chrome += "    <Reference Include=\"System\">^";
        chrome += "      <HintPath>$(Framework)\\System.dll</HintPath>^";
        chrome += "    </Reference>^";
        chrome += "    <Reference Include=\"System.Data\">^";
        chrome += "      <HintPath>$(Framework)\\System.Data.dll</HintPath>^";
        chrome += "    </Reference>^";
        chrome += "    <Reference Include=\"System.Xml\">^";
        chrome += "      <HintPath>$(Framework)\\System.Xml.dll</HintPath>^";
        chrome += "    </Reference>^";
        chrome += "  </ItemGroup>^";
        chrome += "  <ItemGroup>^";
        chrome += "    <Compile Include=\"Properties\\AssemblyInfo.pas\" />^";
        chrome += "    <EmbeddedResource Include=\"Properties\\Resources.resx\">^";
        chrome += "      <Generator>ResXFileCodeGenerator</Generator>^";
        chrome += "    </EmbeddedResource>^";
        chrome += "    <Compile Include=\"Properties\\Resources.Designer.pas\" />^";
        chrome += "    <None Include=\"Properties\\Settings.settings\">^";
        chrome += "      <Generator>SettingsSingleFileGenerator</Generator>^";
        chrome += "    </None>^";
        chrome += "    <Compile Include=\"Properties\\Settings.Designer.pas\" />^";
        chrome += "    <Compile Include=\"ThisAddIn.pas\" >^";
        chrome += "      <SubType>Code</SubType>^";
        chrome += "    </Compile>^";
        chrome += "    <None Include=\"ThisAddIn.Designer.xml\">^";
        chrome += "      <DependentUpon>ThisAddIn.pas</DependentUpon>^";
        chrome += "    </None>^";
        chrome += "    <Compile Include=\"ThisAddIn.Designer.pas\">^";
        chrome += "      <DependentUpon>ThisAddIn.Designer.xml</DependentUpon>^";
        chrome += "    </Compile>^";
        // This layout lists both the .pfx and the .snk, whereas the first layout lists only the
        // .snk.
        chrome += "    <None Include=\"%PROJECTNAME%.pfx\" />^";
        chrome += "    <None Include=\"%PROJECTNAME%.snk\" />^";
        chrome += "    <Compile Include=\"OBDELIXModule.pas\">^";
        chrome += "      <Subtype>Component</Subtype>^";
        chrome += "      <DesignableClassName>%SAFE_NAMESPACE%.OBDELIXModule</DesignableClassName>^";
        chrome += "    </Compile>^";
        // The ribbon entries are appended inside the ItemGroup that is still open, before it is
        // closed on the next line. Both MyRibbon files become compile items only when
        // ribbonSupport is true; with false, the group ends right after the module entry.
        if (ribbonSupport)
        {
          chrome += "    <Compile Include=\"MyRibbon.pas\">^";
          chrome += "      <Subtype>Component</Subtype>^";
          chrome += "      <DesignableClassName>%SAFE_NAMESPACE%.MyRibbon</DesignableClassName>^";
          chrome += "    </Compile>^";
          chrome += "    <Compile Include=\"MyRibbon.Designer.pas\">^";
          chrome += "      <Subtype>Component</Subtype>^";
          chrome += "      <DesignableClassName>%SAFE_NAMESPACE%.MyRibbon</DesignableClassName>^";
          chrome += "    </Compile>^";
        }
        chrome += "  </ItemGroup>^";
        chrome += "<Import Project=\"$(MSBuildExtensionsPath)\\Microsoft\\VisualStudio\\v9.0\\OfficeTools\\Microsoft.VisualStudio.Tools.Office.Office2007.targets\" />^";
        chrome += "<ProjectExtensions>^";
        chrome += "  <VisualStudio>^";
        chrome += "    <FlavorProperties GUID=\"{BAA0C2D2-18E2-41B9-852F-F413020CAA33}\">^";
        // Unlike the first layout, this ProjectProperties element also carries
        // AddItemTemplatesGuid from %SAFE_ITEMTEMPLATES%.
        chrome += "      <ProjectProperties HostName=\"%SAFE_HOSTNAME%\" HostPackage=\"%SAFE_HOSTPACKAGE%\" OfficeVersion=\"%SAFE_OFFICE_VERSION%.0\" VstxVersion=\"3.0\" ApplicationType=\"%SAFE_HOSTNAME%\" Language=\"pas\" TemplatesPath=\"\" DebugInfoExeName=\"%SAFE_DEBUGINFO%\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" AddItemTemplatesGuid=\"%SAFE_ITEMTEMPLATES%\" />^";
        chrome += "      <Host Name=\"%SAFE_HOSTNAME%\" GeneratedCodeNamespace=\"%SAFE_NAMESPACE%\" IconIndex=\"0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^";
        chrome += "        <HostItem Name=\"ThisAddIn\" Code=\"ThisAddIn.pas\" CanonicalName=\"ThisAddIn\" CanActivate=\"false\" IconIndex=\"1\" Blueprint=\"ThisAddIn.Designer.xml\" GeneratedCode=\"ThisAddIn.Designer.pas\" />^";
        chrome += "      </Host>^";
        chrome += "      <ProjectClient xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^";
        chrome += "        <VSTO_CompatibleProducts ErrorProduct=\"This project requires Microsoft Office %SAFE_APPTYPE% 2007 and the registered primary interop assemblies, but these are not installed.\" ErrorPIA=\"This project references the primary interop assembly for Microsoft Office %SAFE_APPTYPE% 2007, but this primary interop assembly is not installed.\"> ^";
        // The version token sits inside the first GUID group: two characters, the token, then four
        // more. The group keeps its eight-character shape only if the substituted value is exactly
        // two characters long, as "12" is.
        chrome += "          <Product Code=\"{XX%SAFE_OFFICE_VERSION%XXXX-XXXX-XXXX-X000-X000000FF1CE}\" Feature=\"%SAFE_FEATURE%\" PIAFeature=\"%SAFE_PIAFEATURE%\" />^";
        chrome += "        </VSTO_CompatibleProducts>^";
        chrome += "      </ProjectClient>^";
        chrome += "    </FlavorProperties>^";
        chrome += "  </VisualStudio>^";
        chrome += "</ProjectExtensions>^";
        chrome += "</Project>^";
      }
      // The same string goes back for either layout; nothing here validates the XML.
      return chrome;

    }

    /// <summary>
    /// Creates a strong-name key file by starting the executable at snPath with "-k" and the quoted
    /// target path, then blocking until it exits. For projectLocation C:\Work and projectName Demo,
    /// the arguments are -k "C:\Work\Demo.snk"; the quotes keep a path with spaces as one argument.
    /// Exceptions, such as a missing executable at Start, go to NativeMethods.DoError with this
    /// instance, so nothing propagates to the caller.
    /// </summary>
    private void CreateSNKFile(string snPath, string projectLocation, string projectName)
    {
      // Declared outside the try so the finally block can release it even when Start throws.
      System.Diagnostics.Process proc = null;
      try
      {
        proc = new System.Diagnostics.Process();
        proc.StartInfo.FileName = snPath;
        proc.StartInfo.Arguments = "-k \"" + System.IO.Path.Combine(projectLocation, projectName + ".snk") + "\"";
        // Shell execution works here only because output is not redirected; redirecting would need
        // UseShellExecute set to false.
        proc.StartInfo.UseShellExecute = true;
        proc.StartInfo.RedirectStandardOutput = false;
        proc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
        proc.Start();
        // Waiting ensures the tool has finished before the method returns and the caller goes on.
        proc.WaitForExit();
      }
      catch (Exception ex)
      {
        NativeMethods.DoError(this, ex);
      }
      finally
      {
        // The null check covers the case where the Process constructor itself threw before
        // assignment.
        if (proc != null)
        {
          proc.Close();
          proc.Dispose();
        }
      }
    }

    /// <summary>
    /// Creates a self-signed certificate and returns it exported as PFX bytes. It resolves the
    /// machine's default provider, opens or creates the container named by
    /// parameters.KeyContainerName, and generates an exportable key. It then marshals native
    /// structures, calls CertCreateSelfSignCertificate, exports, and deletes the container.
    /// parameters.ProviderName is overwritten when the provider lookup succeeds. Acquisition, key
    /// generation, certificate creation and deletion failures throw CryptographicException with the
    /// last Win32 error.
    /// </summary>
    private byte[] CreateCertificate(System.Security.Cryptography.CspParameters parameters)
      {
        SafeCertContextHandle certificateContext = SafeCertContextHandle.InvalidHandle;
        SafeCryptProvHandle cryptProv = SafeCryptProvHandle.InvalidHandle;
        uint dwFlags = 0;
        // dwFlags carries the machine-keyset bit when the caller asked for the machine store.
        // Every later acquisition, including the final deletion, then targets the same store.
        if ((parameters.Flags & System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore) != 0)
        {
          dwFlags |= 0x20; // CRYPT_MACHINE_KEYSET
        }
        uint dwProviderNameLength = 0;
        // Obtains the name of the default CSP for the machine.
        bool result = CAPISafe.CryptGetDefaultProvider(1 /* PROV_RSA_FULL */, IntPtr.Zero, 1 /* CRYPT_MACHINE_DEFAULT */, null, ref dwProviderNameLength);
        if (result)
        {
          System.Text.StringBuilder str = new System.Text.StringBuilder();
          // Capacity is one more than the reported length; a reported 40 gives 41.
          str.Capacity = (int)(dwProviderNameLength + 1);
          result = CAPISafe.CryptGetDefaultProvider(1 /* PROV_RSA_FULL */, IntPtr.Zero, 1 /* CRYPT_MACHINE_DEFAULT */, str, ref dwProviderNameLength);
          // The caller's ProviderName is replaced, so the container is opened with the machine's
          // default provider rather than whatever the caller set.
          parameters.ProviderName = str.ToString();
        }
        // If the default-provider lookup failed, result is already false, so this open is skipped.
        // The code then goes straight to creating a new key set with the caller's original
        // ProviderName.
        if (result)
        {
          result = CAPI.CryptAcquireContext(ref cryptProv, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, dwFlags);
        }
        // Opening fails when no container of that name exists yet; the retry adds the new-keyset
        // flag to create it.
        if (!result)
        {
          result = CAPI.CryptAcquireContext(ref cryptProv, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, dwFlags | 0x8 /* CRYPT_NEWKEYSET */);
        }
        if (!result)
        {
          throw new System.Security.Cryptography.CryptographicException(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }
        SafeCryptProvHandle safeCryptKeyHandle = SafeCryptProvHandle.InvalidHandle;
        // The key is generated as exportable so the later PFX export can include the private key;
        // its usage type comes from parameters.KeyNumber.
        if (!CAPISafe.CryptGenKey(cryptProv, (uint)parameters.KeyNumber, 1 /* CRYPT_EXPORTABLE */, ref safeCryptKeyHandle))
        {
          throw new System.Security.Cryptography.CryptographicException(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }
        // Only the key handle is released; the key stays in the container, where certificate
        // creation finds it through keyProvInfo.
        CAPISafe.CryptDestroyKey(safeCryptKeyHandle);

        // This records where the private key lives, copied from parameters so the certificate
        // points at the container just filled. Its flags are computed the same way as dwFlags
        // above.
        CAPIBase.CRYPT_KEY_PROV_INFO keyProvInfo = new CAPIBase.CRYPT_KEY_PROV_INFO();
        keyProvInfo.pwszProvName = parameters.ProviderName;
        keyProvInfo.pwszContainerName = parameters.KeyContainerName;
        keyProvInfo.dwProvType = (uint)parameters.ProviderType;
        keyProvInfo.dwKeySpec = (uint)parameters.KeyNumber;
        keyProvInfo.dwFlags = (uint)((parameters.Flags & System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore) == System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore ? 0x20 : 0);

        // LPTR memory is zero-initialized, and StructureToPtr is told not to free old content
        // because the block is fresh.
        SafeLocalAllocHandle pbKeyProvInfoSafeLocalAllocHandle = CAPI.LocalAlloc(0x40 /* LPTR */, (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(CAPIBase.CRYPT_KEY_PROV_INFO)));
        System.Runtime.InteropServices.Marshal.StructureToPtr(keyProvInfo, pbKeyProvInfoSafeLocalAllocHandle.DangerousGetHandle(), false);

        CAPIBase.CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm = new CAPIBase.CRYPT_ALGORITHM_IDENTIFIER();
        signatureAlgorithm.pszObjId = "1.3.14.3.2.29";

        SafeLocalAllocHandle pSignatureAlgorithm = CAPI.LocalAlloc(0x40 /* LPTR */, (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER)));
        System.Runtime.InteropServices.Marshal.StructureToPtr(signatureAlgorithm, pSignatureAlgorithm.DangerousGetHandle(), false);

        // An enhanced key usage extension is built with a single usage OID and marked
        // non-critical; only its encoded bytes are reused below.
        System.Security.Cryptography.Oid oid = new System.Security.Cryptography.Oid("1.3.6.1.5.5.7.3.3");
        System.Security.Cryptography.OidCollection usages = new System.Security.Cryptography.OidCollection();
        usages.Add(oid);
        System.Security.Cryptography.X509Certificates.X509EnhancedKeyUsageExtension eku = new System.Security.Cryptography.X509Certificates.X509EnhancedKeyUsageExtension(usages, false);

        CAPIBase.CERT_EXTENSION extension = new CAPIBase.CERT_EXTENSION();
        extension.fCritical = eku.Critical;
        // The OID is set by hand because only the encoded value, not the OID, is copied from eku.
        // The native structure holds just a pointer and a length, so the bytes are copied into
        // unmanaged memory.
        extension.pszObjId = "2.5.29.37";
        extension.Value.cbData = (uint)eku.RawData.Length;
        extension.Value.pbData = System.Runtime.InteropServices.Marshal.AllocHGlobal(eku.RawData.Length);
        System.Runtime.InteropServices.Marshal.Copy(eku.RawData, 0, extension.Value.pbData, eku.RawData.Length);

        CAPIBase.CERT_EXTENSIONS extensions = new CAPIBase.CERT_EXTENSIONS();
        // A count of 1 matches the single CERT_EXTENSION block allocated next.
        extensions.cExtensions = 1;
        IntPtr extensionPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSION)));
        System.Runtime.InteropServices.Marshal.StructureToPtr(extension, extensionPtr, false);
        extensions.rgExtension = extensionPtr;
        IntPtr extensionsPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSIONS)));
        System.Runtime.InteropServices.Marshal.StructureToPtr(extensions, extensionsPtr, false);

        // Only year, month and day are set; every other field stays zero. This is passed as the
        // end time, while the start time argument is IntPtr.Zero.
        CAPIBase.SYSTEMTIME systime = new CAPIBase.SYSTEMTIME();
        systime.wYear = 2039;
        systime.wMonth = 1;
        systime.wDay = 2;
        IntPtr systimePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(CAPIBase.SYSTEMTIME)));
        System.Runtime.InteropServices.Marshal.StructureToPtr(systime, systimePtr, false);

        unsafe
        {
          // The subject is "cn=" plus the container name, so container MyAddin gives CN=MyAddin.
          System.Security.Cryptography.X509Certificates.X500DistinguishedName dn = new System.Security.Cryptography.X509Certificates.X500DistinguishedName("cn=" + parameters.KeyContainerName);
          // fixed pins the encoded name so the blob pointer stays valid while the native call
          // reads it.
          fixed (byte* pb = dn.RawData)
          {
            CAPIBase.CRYPTOAPI_BLOB blob = new CAPIBase.CRYPTOAPI_BLOB();
            blob.cbData = (uint)dn.RawData.Length;
            blob.pbData = new IntPtr(pb);
            // Arguments in order: provider handle, subject blob, flags 0, key provider info,
            // signature algorithm, no start time, end time, extensions.
            certificateContext = CAPIUnsafe.CertCreateSelfSignCertificate(cryptProv, new IntPtr(&blob), 0, pbKeyProvInfoSafeLocalAllocHandle.DangerousGetHandle(), pSignatureAlgorithm.DangerousGetHandle(), IntPtr.Zero, systimePtr, extensionsPtr);
          }
        }
        // The unmanaged buffers are freed before the result is checked, so neither the success nor
        // the failure path keeps them; each AllocHGlobal above has one matching FreeHGlobal.
        System.Runtime.InteropServices.Marshal.FreeHGlobal(systimePtr);
        System.Runtime.InteropServices.Marshal.FreeHGlobal(extensionsPtr);
        System.Runtime.InteropServices.Marshal.FreeHGlobal(extensionPtr);
        System.Runtime.InteropServices.Marshal.FreeHGlobal(extension.Value.pbData);
        // DestroyStructure releases memory marshalled for the string fields inside each structure
        // before Dispose frees the block itself.
        System.Runtime.InteropServices.Marshal.DestroyStructure(pbKeyProvInfoSafeLocalAllocHandle.DangerousGetHandle(), typeof(CAPIBase.CRYPT_KEY_PROV_INFO));
        pbKeyProvInfoSafeLocalAllocHandle.Dispose();
        System.Runtime.InteropServices.Marshal.DestroyStructure(pSignatureAlgorithm.DangerousGetHandle(), typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER));
        pSignatureAlgorithm.Dispose();

        // A null handle and an invalid handle both count as failure.
        if (certificateContext == null || certificateContext.IsInvalid)
        {
          // Cert creation failed with error code.
          throw new System.Security.Cryptography.CryptographicException(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }

        System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificateContext.DangerousGetHandle());

        // The certificate is exported as PFX with no password argument; this happens before the
        // native context is disposed on the next line.
        byte[] certificateBytes = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection(cert).Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx);

        certificateContext.Dispose();

        // The container is reopened with the delete flag, which removes it and its key from the
        // store. The returned bytes then carry the key. If deletion fails, the exported bytes are
        // discarded by the throw.
        if (!CAPI.CryptAcquireContext(ref cryptProv, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, dwFlags | 0x10 /* CRYPT_DELETEKEYSET */))
        {
          throw new System.Security.Cryptography.CryptographicException(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }
      // The bytes are a complete PFX blob that the caller can write out or load directly.
      return certificateBytes;
    }

  }

}
