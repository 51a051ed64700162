/*
 * Produces the text of a Visual Basic MSBuild project file for an Office add-in as one string,
 * choosing between two fixed layouts. An officeVersion of exactly "11" gives a layout that imports
 * the Office2003 targets file and ignores ribbonSupport. Any other value gives a layout with
 * bootstrapper packages and the Office2007 targets file, and it also lists two ribbon source files
 * when ribbonSupport is true. Tokens wrapped in percent signs, such as %PROJECTNAME% and
 * %SAFE_HOSTNAME%, stay unreplaced in the result, and every element ends with a caret instead of a
 * newline. The method reads and writes no instance state, so calls can be made in any order.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Resources;
using System.Configuration.Install;
using System.Reflection;
using System.Security.Permissions;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.Build.Framework;
using EnvDTE;

namespace ObroVik.VSTO.Wizard {
  public partial class ADXVSTOWizard : EnvDTE.IDTWizard, IWin32Window {
    /// <summary>
    /// Builds the project text by appending fixed fragments to a local string and reads nothing
    /// from the instance. officeVersion is compared with string.Equals, so a null value throws
    /// NullReferenceException before any text is built. The comparison is ordinal and exact: "11"
    /// takes the first branch, while "11.0", " 11" or "12" take the second. For example, ("12",
    /// true) returns the second layout with MyRibbon.vb and MyRibbon.Designer.vb listed, and ("11",
    /// true) returns the same text as ("11", false).
    /// </summary>
    private string GetVBTemplate(bool ribbonSupport, string officeVersion) {
      // Starts empty so both branches can append with += from the first fragment. Every path
      // appends at least the Project open and close tags, so the result is never empty.
      string projectFile = string.Empty;
      // Only this literal selects the first layout. There is no range check, so any unknown
      // version string falls through to the second layout.
      if (officeVersion.Equals("11")) {
        // Each fragment ends in a caret rather than a newline, so the finished string holds no
        // line breaks and has carets between elements. ToolsVersion 3.5 and the msbuild/2003
        // namespace appear in both branches, with the attributes in a different order.
        projectFile += "<Project ToolsVersion=\"3.5\" DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^";

        // The two GUIDs in ProjectTypeGuids are repeated verbatim in the second branch, and the
        // first one appears again as the FlavorProperties GUID in ProjectExtensions, so these
        // copies must change together. RootNamespace and AssemblyName both take %PROJECTNAME%. The
        // framework token gets a literal v prefix, so a substituted 3.5 becomes v3.5.
        projectFile += "<PropertyGroup>^";
        projectFile += "  <ProjectTypeGuids>{BAA0C2D2-18E2-41B9-852F-F413020CAA33};{F184B08F-C81C-45F6-A57F-5ABD9991F28F}</ProjectTypeGuids>^";
        projectFile += "  <Configuration Condition=\" '$(Configuration)' == '' \">Debug</Configuration>^";
        projectFile += "  <Platform Condition=\" '$(Platform)' == '' \">AnyCPU</Platform>^";
        projectFile += "  <RootNamespace>%PROJECTNAME%</RootNamespace>^";
        projectFile += "  <OutputType>library</OutputType>^";
        projectFile += "  <NoStandardLibraries>false</NoStandardLibraries>^";
        projectFile += "  <AssemblyName>%PROJECTNAME%</AssemblyName>^";
        projectFile += "  <TargetFrameworkVersion>v%FRAMEWORK_VERSION%</TargetFrameworkVersion>^";
        projectFile += "  <StartupObject>^";
        projectFile += "  </StartupObject>^";
        projectFile += "  <OptionExplicit>On</OptionExplicit>^";
        projectFile += "  <OptionCompare>Binary</OptionCompare>^";
        projectFile += "  <OptionStrict>Off</OptionStrict>^";
        projectFile += "  <OptionInfer>On</OptionInfer>^";
        projectFile += "</PropertyGroup>^";

        // This property sits in its own group, and the second branch does not emit it at all.
        projectFile += "<PropertyGroup>^";
        projectFile += "  <VSTO_TrustAssembliesLocation>true</VSTO_TrustAssembliesLocation>^";
        projectFile += "</PropertyGroup>^";

        // Registry hive and key settings exist only in this branch, and the key path puts
        // %SAFE_HOSTNAME% between Office and Addins. Backslashes are doubled because this is a
        // regular C# string literal, so the output contains single backslashes.
        projectFile += "<PropertyGroup>^";
        projectFile += "  <AddinRegistryHive>CurrentUser</AddinRegistryHive>^";
        projectFile += "  <AddinRegistryKey>Software\\Microsoft\\Office\\%SAFE_HOSTNAME%\\Addins</AddinRegistryKey>^";
        projectFile += "</PropertyGroup>^";

        // The Debug and Release groups are keyed on the Configuration|Platform pair and cover only
        // AnyCPU. The NoWarn list is identical in both configurations and in both branches.
        projectFile += "<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' \">^";
        projectFile += "  <DefineConstants>^";
        projectFile += "  </DefineConstants>^";
        projectFile += "  <DefineDebug>true</DefineDebug>^";
        projectFile += "  <DefineTrace>true</DefineTrace>^";
        projectFile += "  <DebugSymbols>true</DebugSymbols>^";
        projectFile += "  <DebugType>full</DebugType>^";
        projectFile += "  <Optimize>false</Optimize>^";
        projectFile += "  <OutputPath>bin\\Debug\\</OutputPath>^";
        projectFile += "  <RegisterForComInterop>false</RegisterForComInterop>^";
        projectFile += "  <RemoveIntegerChecks>false</RemoveIntegerChecks>^";
        projectFile += "  <NoWarn>42016,42017,42018,42019,42032</NoWarn>^";
        projectFile += "</PropertyGroup>^";

        // Unlike the Debug group, Release writes no DebugSymbols element and uses pdbonly.
        // EnableUnmanagedDebugging appears only in this group of the first branch.
        projectFile += "<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' \">^";
        projectFile += "  <DefineConstants>^";
        projectFile += "  </DefineConstants>^";
        projectFile += "  <DefineDebug>false</DefineDebug>^";
        projectFile += "  <DefineTrace>true</DefineTrace>^";
        projectFile += "  <DebugType>pdbonly</DebugType>^";
        projectFile += "  <Optimize>true</Optimize>^";
        projectFile += "  <OutputPath>bin\\Release\\</OutputPath>^";
        projectFile += "  <EnableUnmanagedDebugging>false</EnableUnmanagedDebugging>^";
        projectFile += "  <RegisterForComInterop>false</RegisterForComInterop>^";
        projectFile += "  <RemoveIntegerChecks>false</RemoveIntegerChecks>^";
        projectFile += "  <NoWarn>42016,42017,42018,42019,42032</NoWarn>^";
        projectFile += "</PropertyGroup>^";

        // The empty pre-build and post-build events span two fragments each, so the output has a
        // caret between each open tag and its close tag.
        projectFile += "<PropertyGroup>^";
        projectFile += "  <PreBuildEvent>^";
        projectFile += "  </PreBuildEvent>^";
        projectFile += "  <PostBuildEvent>^";
        projectFile += "  </PostBuildEvent>^";
        projectFile += "</PropertyGroup>^";

        projectFile += "<ItemGroup>^";
        projectFile += "  <Reference Include=\"Accessibility\" />^";
        projectFile += "  <Reference Include=\"System\" />^";
        projectFile += "  <Reference Include=\"System.Data\" />^";
        projectFile += "  <Reference Include=\"System.Drawing\" />^";
        projectFile += "  <Reference Include=\"System.Windows.Forms\" />^";
        projectFile += "  <Reference Include=\"System.Xml\" />^";
        projectFile += "  <Reference Include=\"Microsoft.Office.Tools.Common, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL\" />^";
        projectFile += "  <Reference Include=\"Microsoft.VisualStudio.Tools.Applications.Runtime, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL\" />^";
        projectFile += "</ItemGroup>^";

        // Both reference versions are built by appending .0.0.0 to %SAFE_OFFICE_VERSION%, so a
        // token value of 11 yields Version=11.0.0.0. Private False is the standard MSBuild
        // metadata that keeps a reference from being copied into the output folder.
        projectFile += "<ItemGroup>^";
        projectFile += "  <Reference Include=\"Office, Version=%SAFE_OFFICE_VERSION%.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c\">^";
        projectFile += "    <Private>False</Private>^";
        projectFile += "  </Reference>^";
        projectFile += "  <Reference Include=\"Microsoft.Office.Interop.%SAFE_APPTYPE%, Version=%SAFE_OFFICE_VERSION%.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c\">^";
        projectFile += "    <Private>False</Private>^";
        projectFile += "  </Reference>^";
        // stdole has a fixed version that does not follow the Office version token.
        projectFile += "  <Reference Include=\"stdole, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\">^";
        projectFile += "    <Private>False</Private>^";
        projectFile += "  </Reference>^";
        projectFile += "</ItemGroup>^";

        // These are project-level VB namespace imports. The last entry uses %SAFE_HOSTNAME% both
        // as the alias and as the interop namespace suffix, so the substituted host name has to be
        // a valid VB identifier for the alias to compile.
        projectFile += "<ItemGroup>^";
        projectFile += "  <Import Include=\"Microsoft.VisualBasic\" />^";
        projectFile += "  <Import Include=\"System\" />^";
        projectFile += "  <Import Include=\"System.Collections\" />^";
        projectFile += "  <Import Include=\"System.Data\" />^";
        projectFile += "  <Import Include=\"System.Diagnostics\" />^";
        projectFile += "  <Import Include=\"System.Drawing\" />^";
        projectFile += "  <Import Include=\"System.Windows.Forms\" />^";
        projectFile += "  <Import Include=\"Microsoft.VisualStudio.Tools.Applications.Runtime\" />^";
        projectFile += "  <Import Include=\"Office = Microsoft.Office.Core\" />^";
        projectFile += "  <Import Include=\"%SAFE_HOSTNAME% = Microsoft.Office.Interop.%SAFE_HOSTNAME%\" />^";
        projectFile += "</ItemGroup>^";

        // The DependentUpon chain runs from ThisAddIn.Designer.vb to ThisAddIn.Designer.xml to
        // ThisAddIn.vb. These names match the Code, Blueprint and GeneratedCode attributes of
        // HostItem in ProjectExtensions below, so renaming one of these files means changing both
        // places.
        projectFile += "<ItemGroup>^";
        projectFile += "  <Compile Include=\"My Project\\AssemblyInfo.vb\">^";
        projectFile += "    <SubType>Code</SubType>^";
        projectFile += "  </Compile>^";
        projectFile += "  <EmbeddedResource Include=\"My Project\\Resources.resx\">^";
        projectFile += "    <Generator>ResXFileCodeGenerator</Generator>^";
        projectFile += "    <LastGenOutput>Resources.Designer.vb</LastGenOutput>^";
        projectFile += "    <SubType>Designer</SubType>^";
        projectFile += "  </EmbeddedResource>^";
        projectFile += "  <Compile Include=\"My Project\\Resources.Designer.vb\">^";
        projectFile += "    <AutoGen>True</AutoGen>^";
        projectFile += "    <DependentUpon>Resources.resx</DependentUpon>^";
        projectFile += "  </Compile>^";
        projectFile += "  <None Include=\"My Project\\Settings.settings\">^";
        projectFile += "    <Generator>SettingsSingleFileGenerator</Generator>^";
        projectFile += "    <LastGenOutput>Settings.Designer.vb</LastGenOutput>^";
        projectFile += "  </None>^";
        projectFile += "  <Compile Include=\"My Project\\Settings.Designer.vb\">^";
        projectFile += "    <AutoGen>True</AutoGen>^";
        projectFile += "    <DependentUpon>Settings.settings</DependentUpon>^";
        projectFile += "  </Compile>^";
        projectFile += "  <Compile Include=\"ThisAddIn.vb\">^";
        projectFile += "     <SubType>Code</SubType>^";
        projectFile += "  </Compile>^";
        projectFile += "  <None Include=\"ThisAddIn.Designer.xml\">^";
        projectFile += "     <DependentUpon>ThisAddIn.vb</DependentUpon>^";
        projectFile += "  </None>^";
        projectFile += "  <Compile Include=\"ThisAddIn.Designer.vb\">^";
        projectFile += "     <DependentUpon>ThisAddIn.Designer.xml</DependentUpon>^";
        projectFile += "  </Compile>^";
        // OBDELIXModule.vb is listed in both layouts regardless of ribbonSupport. DesignableClassName
        // must match the namespace and class name that the generated file declares.
        projectFile += "  <Compile Include=\"OBDELIXModule.vb\">^";
        projectFile += "    <Subtype>Component</Subtype>^";
        projectFile += "    <DesignableClassName>%SAFE_NAMESPACE%.OBDELIXModule</DesignableClassName>^";
        projectFile += "  </Compile>^";
        // The C# text has three backslashes before the closing quote: the first two produce one
        // backslash, and the third escapes the quote, so the output reads My Project\ followed by
        // a quote.
        projectFile += "  <AppDesigner Include=\"My Project\\\" />^";
        projectFile += "</ItemGroup>^";

        // These XML comments are written into the output and exist only in this branch. Here the
        // VB targets import follows all item groups, while the second branch puts it before its
        // reference groups.
        projectFile += "<!-- Include the build rules for a VB project. -->^";
        projectFile += "<Import Project=\"$(MSBuildToolsPath)\\Microsoft.VisualBasic.targets\" />^";
        projectFile += "<!-- Include additional build rules for an Office application add-in. -->^";
        // Both branches use the same v9.0 OfficeTools folder in the targets path. Only the file
        // name differs: Office2003 here and Office2007 in the other layout.
        projectFile += "<Import Project=\"$(MSBuildExtensionsPath)\\Microsoft\\VisualStudio\\v9.0\\OfficeTools\\Microsoft.VisualStudio.Tools.Office.Office2003.targets\" />^";

        projectFile += "<!-- This section defines VSTO properties that describe the host-changeable project properties. -->^";
        projectFile += "<ProjectExtensions>^";
        projectFile += "  <VisualStudio>^";
        projectFile += "    <FlavorProperties GUID=\"{BAA0C2D2-18E2-41B9-852F-F413020CAA33}\">^";
        // OfficeVersion appends .0 to the version token, so 11 becomes 11.0, and TemplatesPath is
        // written as an empty attribute. In this branch ProjectProperties has no
        // AddItemTemplatesGuid, and ProjectProperties, Host and ProjectClient carry no xmlns
        // attribute, unlike the second branch.
        projectFile += "      <ProjectProperties HostName=\"%SAFE_HOSTNAME%\" HostPackage=\"%SAFE_HOSTPACKAGE%\" OfficeVersion=\"%SAFE_OFFICE_VERSION%.0\" VstxVersion=\"3.0\" ApplicationType=\"%SAFE_HOSTNAME%\" Language=\"vb\" TemplatesPath=\"\" DebugInfoExeName=\"%SAFE_DEBUGINFO%\" />^";
        projectFile += "      <Host Name=\"%SAFE_HOSTNAME%\" GeneratedCodeNamespace=\"%SAFE_NAMESPACE%\" IconIndex=\"0\">^";
        projectFile += "        <HostItem Name=\"ThisAddIn\" Code=\"ThisAddIn.vb\" CanonicalName=\"ThisAddIn\" CanActivate=\"false\" IconIndex=\"1\" Blueprint=\"ThisAddIn.Designer.xml\" GeneratedCode=\"ThisAddIn.Designer.vb\" />^";
        projectFile += "      </Host>^";
        projectFile += "      <ProjectClient>^";
        // The ErrorProduct and ErrorPIA texts here are fixed literals with no percent tokens,
        // while the second branch builds them from %SAFE_APPTYPE%.
        projectFile += "        <VSTO_CompatibleProducts ErrorProduct=\"This project requires Microsoft Office Excel 2003 and the registered primary interop assemblies, but these are not installed.\" ErrorPIA=\"This project references the primary interop assembly for Microsoft Office Excel 2003, but this primary interop assembly is not installed.\">^";
        // The Product Code here contains no percent-delimited token and is emitted exactly as
        // written. Only Feature and PIAFeature carry tokens.
        projectFile += "          <Product Code=\"{XXXXXXXX-6000-11D3-8CFE-0150048383C9}\" Feature=\"%SAFE_FEATURE%\" PIAFeature=\"%SAFE_PIAFEATURE%\" />^";
        projectFile += "        </VSTO_CompatibleProducts>^";
        projectFile += "      </ProjectClient>^";
        projectFile += "    </FlavorProperties>^";
        projectFile += "  </VisualStudio>^";
        projectFile += "</ProjectExtensions>^";
        // This closing tag ends the first layout, and control skips the else block and goes
        // straight to the return.
        projectFile += "</Project>^";
      }
      else {
        // This layout is used for every officeVersion other than "11". Its elements have extra
        // indentation, which does not change the parsed XML.
        projectFile += "<Project DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" ToolsVersion=\"3.5\">^";

        projectFile += "  <PropertyGroup>^";
        projectFile += "    <ProjectTypeGuids>{BAA0C2D2-18E2-41B9-852F-F413020CAA33};{F184B08F-C81C-45F6-A57F-5ABD9991F28F}</ProjectTypeGuids>^";
        projectFile += "    <RootNamespace>%PROJECTNAME%</RootNamespace>^";
        projectFile += "    <OutputType>library</OutputType>^";
        projectFile += "    <NoStandardLibraries>false</NoStandardLibraries>^";
        projectFile += "    <AssemblyName>%PROJECTNAME%</AssemblyName>^";
        projectFile += "    <TargetFrameworkVersion>v%FRAMEWORK_VERSION%</TargetFrameworkVersion>^";
        // Only Configuration gets an empty-value default in this group. No Platform default is
        // written here, unlike the first branch.
        projectFile += "    <Configuration Condition=\"'$(Configuration)' == ''\">Debug</Configuration>^";
        projectFile += "    <StartupObject>^";
        projectFile += "    </StartupObject>^";
        // The bootstrapper properties and the BootstrapperPackage item group that follows appear
        // only in this layout. The item group lists .NET Framework 3.5, the VSTO Runtime 3.0 and
        // Windows Installer 3.1, each with Install set to true and Visible set to false.
        projectFile += "    <BootstrapperEnabled>true</BootstrapperEnabled>^";
        projectFile += "    <BootstrapperComponentsLocation>HomeSite</BootstrapperComponentsLocation>^";
        projectFile += "    <OptionExplicit>On</OptionExplicit>^";
        projectFile += "    <OptionCompare>Binary</OptionCompare>^";
        projectFile += "    <OptionStrict>Off</OptionStrict>^";
        projectFile += "    <OptionInfer>On</OptionInfer>^";
        projectFile += "  </PropertyGroup>^";

        projectFile += "  <ItemGroup>^";
        projectFile += "    <BootstrapperPackage Include=\"Microsoft.Net.Framework.3.5\">^";
        projectFile += "      <Visible>False</Visible>^";
        projectFile += "      <ProductName>.NET Framework 3.5</ProductName>^";
        projectFile += "      <Install>true</Install>^";
        projectFile += "    </BootstrapperPackage>^";
        projectFile += "    <BootstrapperPackage Include=\"Microsoft.VSTORuntime.3.0\">^";
        projectFile += "      <Visible>false</Visible>^";
        projectFile += "      <ProductName>Microsoft Visual Studio Tools for Office Runtime 3.0</ProductName>^";
        projectFile += "      <Install>true</Install>^";
        projectFile += "    </BootstrapperPackage>^";
        projectFile += "    <BootstrapperPackage Include=\"Microsoft.Windows.Installer.3.1\">^";
        projectFile += "      <Visible>False</Visible>^";
        projectFile += "      <ProductName>Windows Installer 3.1</ProductName>^";
        projectFile += "      <Install>true</Install>^";
        projectFile += "    </BootstrapperPackage>^";
        projectFile += "  </ItemGroup>^";

        // OfficeApplication reuses the token that also names the interop assembly reference below,
        // so one substituted value drives both.
        projectFile += "  <PropertyGroup>^";
        projectFile += "    <OfficeApplication>%SAFE_APPTYPE%</OfficeApplication>^";
        projectFile += "  </PropertyGroup>^";

        // These Debug and Release settings match the first branch, except that the Release group
        // here omits EnableUnmanagedDebugging.
        projectFile += "  <PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' \">^";
        projectFile += "    <DefineConstants>^";
        projectFile += "    </DefineConstants>^";
        projectFile += "    <DefineDebug>true</DefineDebug>^";
        projectFile += "    <DefineTrace>true</DefineTrace>^";
        projectFile += "    <DebugType>full</DebugType>^";
        projectFile += "    <DebugSymbols>true</DebugSymbols>^";
        projectFile += "    <Optimize>false</Optimize>^";
        projectFile += "    <OutputPath>bin\\Debug\\</OutputPath>^";
        projectFile += "    <RegisterForComInterop>false</RegisterForComInterop>^";
        projectFile += "    <RemoveIntegerChecks>false</RemoveIntegerChecks>^";
        projectFile += "    <NoWarn>42016,42017,42018,42019,42032</NoWarn>^";
        projectFile += "  </PropertyGroup>^";

        projectFile += "  <PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' \">^";
        projectFile += "    <DefineConstants>^";
        projectFile += "    </DefineConstants>^";
        projectFile += "    <DefineDebug>false</DefineDebug>^";
        projectFile += "    <DefineTrace>true</DefineTrace>^";
        projectFile += "    <DebugType>pdbonly</DebugType>^";
        projectFile += "    <Optimize>true</Optimize>^";
        projectFile += "    <OutputPath>bin\\Release\\</OutputPath>^";
        projectFile += "    <RegisterForComInterop>false</RegisterForComInterop>^";
        projectFile += "    <RemoveIntegerChecks>false</RemoveIntegerChecks>^";
        projectFile += "    <NoWarn>42016,42017,42018,42019,42032</NoWarn>^";
        projectFile += "  </PropertyGroup>^";

        projectFile += "  <Import Project=\"$(MSBuildToolsPath)\\Microsoft.VisualBasic.targets\" />^";

        projectFile += "  <ItemGroup>^";
        projectFile += "    <Reference Include=\"Accessibility\" />^";
        projectFile += "    <Reference Include=\"System\" />^";
        projectFile += "    <Reference Include=\"System.AddIn, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089, processorArchitecture=MSIL\" />^";
        projectFile += "    <Reference Include=\"System.Data\" />^";
        projectFile += "    <Reference Include=\"System.Drawing\" />^";
        projectFile += "    <Reference Include=\"System.Windows.Forms\" />^";
        projectFile += "    <Reference Include=\"System.Xml\" />^";
        projectFile += "    <Reference Include=\"Microsoft.Office.Tools.v9.0, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL\" />^";
        projectFile += "    <Reference Include=\"Microsoft.Office.Tools.Common.v9.0, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL\" />^";
        projectFile += "    <Reference Include=\"Microsoft.VisualStudio.Tools.Applications.Runtime.v9.0, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL\" />^";
        projectFile += "  </ItemGroup>^";

        // The Office, interop and stdole references are the same as in the first branch, with
        // versions taken from the same token.
        projectFile += "  <ItemGroup>^";
        projectFile += "    <Reference Include=\"Office, Version=%SAFE_OFFICE_VERSION%.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c\">^";
        projectFile += "      <Private>False</Private>^";
        projectFile += "    </Reference>^";
        projectFile += "    <Reference Include=\"Microsoft.Office.Interop.%SAFE_APPTYPE%, Version=%SAFE_OFFICE_VERSION%.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c\">^";
        projectFile += "      <Private>False</Private>^";
        projectFile += "    </Reference>^";
        projectFile += "    <Reference Include=\"stdole, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\">^";
        projectFile += "      <Private>False</Private>^";
        projectFile += "    </Reference>^";
        projectFile += "  </ItemGroup>^";

        // This import list differs from the first branch. System.Collections.Generic and
        // System.Text replace the Collections, Data, Diagnostics, Drawing, Windows.Forms and
        // Applications.Runtime imports, and a Microsoft.Office.Tools.%SAFE_HOSTNAME% import is
        // added.
        projectFile += "  <ItemGroup>^";
        projectFile += "    <Import Include=\"Microsoft.VisualBasic\" />^";
        projectFile += "    <Import Include=\"System\" />^";
        projectFile += "    <Import Include=\"System.Collections.Generic\" />^";
        projectFile += "    <Import Include=\"System.Text\" />^";
        projectFile += "    <Import Include=\"Office = Microsoft.Office.Core\" />^";
        projectFile += "    <Import Include=\"%SAFE_HOSTNAME% = Microsoft.Office.Interop.%SAFE_HOSTNAME%\" />^";
        projectFile += "    <Import Include=\"Microsoft.Office.Tools.%SAFE_HOSTNAME%\" />^";
        projectFile += "  </ItemGroup>^";

        // The file items match the first branch up to OBDELIXModule.vb. Any ribbon entries are
        // appended before AppDesigner so they stay inside this item group.
        projectFile += "  <ItemGroup>^";

        projectFile += "      <Compile Include=\"My Project\\AssemblyInfo.vb\">^";
        projectFile += "        <SubType>Code</SubType>^";
        projectFile += "      </Compile>^";
        projectFile += "      <EmbeddedResource Include=\"My Project\\Resources.resx\">^";
        projectFile += "        <Generator>ResXFileCodeGenerator</Generator>^";
        projectFile += "        <LastGenOutput>Resources.Designer.vb</LastGenOutput>^";
        projectFile += "        <SubType>Designer</SubType>^";
        projectFile += "      </EmbeddedResource>^";
        projectFile += "      <Compile Include=\"My Project\\Resources.Designer.vb\">^";
        projectFile += "        <AutoGen>True</AutoGen>^";
        projectFile += "        <DependentUpon>Resources.resx</DependentUpon>^";
        projectFile += "      </Compile>^";
        projectFile += "      <None Include=\"My Project\\Settings.settings\">^";
        projectFile += "        <Generator>SettingsSingleFileGenerator</Generator>^";
        projectFile += "        <LastGenOutput>Settings.Designer.vb</LastGenOutput>^";
        projectFile += "      </None>^";
        projectFile += "      <Compile Include=\"My Project\\Settings.Designer.vb\">^";
        projectFile += "        <AutoGen>True</AutoGen>^";
        projectFile += "        <DependentUpon>Settings.settings</DependentUpon>^";
        projectFile += "      </Compile>^";
        projectFile += "      <Compile Include=\"ThisAddIn.vb\">^";
        projectFile += "        <SubType>Code</SubType>^";
        projectFile += "      </Compile>^";
        projectFile += "      <None Include=\"ThisAddIn.Designer.xml\">^";
        projectFile += "        <DependentUpon>ThisAddIn.vb</DependentUpon>^";
        projectFile += "      </None>^";
        projectFile += "      <Compile Include=\"ThisAddIn.Designer.vb\">^";
        projectFile += "        <DependentUpon>ThisAddIn.Designer.xml</DependentUpon>^";
        projectFile += "      </Compile>^";
        projectFile += "      <Compile Include=\"OBDELIXModule.vb\">^";
        projectFile += "        <Subtype>Component</Subtype>^";
        projectFile += "        <DesignableClassName>%SAFE_NAMESPACE%.OBDELIXModule</DesignableClassName>^";
        projectFile += "      </Compile>^";
        // This is the only place ribbonSupport is read. When it is true, MyRibbon.vb is added as a
        // Component and MyRibbon.Designer.vb as a file depending on it. When it is false, neither
        // file is listed, so neither is compiled as part of this project.
        if (ribbonSupport) {
          projectFile += "      <Compile Include=\"MyRibbon.vb\">^";
          projectFile += "        <SubType>Component</SubType>^";
          projectFile += "      </Compile>^";
          projectFile += "      <Compile Include=\"MyRibbon.Designer.vb\">^";
          projectFile += "        <DependentUpon>MyRibbon.vb</DependentUpon>^";
          projectFile += "      </Compile>^";
        }
        // AppDesigner is emitted after the optional ribbon items in both cases, so the item group
        // closes the same way whatever ribbonSupport is.
        projectFile += "      <AppDesigner Include=\"My Project\\\" />^";
        projectFile += "  </ItemGroup>^";

        // The Office2007 targets import comes after all item groups, and it carries no explanatory
        // XML comment as the first branch's import does.
        projectFile += "<Import Project=\"$(MSBuildExtensionsPath)\\Microsoft\\VisualStudio\\v9.0\\OfficeTools\\Microsoft.VisualStudio.Tools.Office.Office2007.targets\" />^";

        projectFile += "<ProjectExtensions>^";
        projectFile += "  <VisualStudio>^";
        projectFile += "    <FlavorProperties GUID=\"{BAA0C2D2-18E2-41B9-852F-F413020CAA33}\">^";
        // ProjectProperties, Host and ProjectClient each carry the msbuild/2003 xmlns here.
        // ProjectProperties also adds AddItemTemplatesGuid from %SAFE_ITEMTEMPLATES%, a token that
        // occurs only in this layout.
        projectFile += "      <ProjectProperties HostName=\"%SAFE_HOSTNAME%\" HostPackage=\"%SAFE_HOSTPACKAGE%\" OfficeVersion=\"%SAFE_OFFICE_VERSION%.0\" VstxVersion=\"3.0\" ApplicationType=\"%SAFE_HOSTNAME%\" Language=\"vb\" TemplatesPath=\"\" DebugInfoExeName=\"%SAFE_DEBUGINFO%\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" AddItemTemplatesGuid=\"%SAFE_ITEMTEMPLATES%\" />^";
        projectFile += "      <Host Name=\"%SAFE_HOSTNAME%\" GeneratedCodeNamespace=\"%SAFE_NAMESPACE%\" IconIndex=\"0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^";
        projectFile += "        <HostItem Name=\"ThisAddIn\" Code=\"ThisAddIn.vb\" CanonicalName=\"ThisAddIn\" CanActivate=\"false\" IconIndex=\"1\" Blueprint=\"ThisAddIn.Designer.xml\" GeneratedCode=\"ThisAddIn.Designer.vb\" />^";
        projectFile += "      </Host>^";
        projectFile += "      <ProjectClient xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^";
        // Both error messages are built from %SAFE_APPTYPE%, so a substituted value of Excel
        // produces the text "Microsoft Office Excel 2007".
        projectFile += "        <VSTO_CompatibleProducts ErrorProduct=\"This project requires Microsoft Office %SAFE_APPTYPE% 2007 and the registered primary interop assemblies, but these are not installed.\" ErrorPIA=\"This project references the primary interop assembly for Microsoft Office %SAFE_APPTYPE% 2007, but this primary interop assembly is not installed.\"> ^";
        // Unlike the first branch, the Product Code value itself contains the
        // %SAFE_OFFICE_VERSION% token.
        projectFile += "          <Product Code=\"{XX%SAFE_OFFICE_VERSION%XXXX-XXXX-XXXX-X000-X000000FF1CE}\" Feature=\"%SAFE_FEATURE%\" PIAFeature=\"%SAFE_PIAFEATURE%\" />^";
        projectFile += "        </VSTO_CompatibleProducts>^";
        projectFile += "      </ProjectClient>^";
        projectFile += "    </FlavorProperties>^";
        projectFile += "  </VisualStudio>^";
        projectFile += "</ProjectExtensions>^";

        // This closing tag ends the second layout.
        projectFile += "</Project>^";
      }

      // The returned text still has its percent tokens and caret separators. Nothing in this
      // method replaces the tokens or turns the carets into line breaks.
      return projectFile;
    }
  }
}
