/*
 * Builds the full text of an MSBuild C# project file for an Office add-in and returns it as one
 * string. The officeVersion argument picks one of two layouts: exactly "11" gets one set of
 * targets and version 8.0 tool references, and any other value gets bootstrapper packages, version
 * 9.0 tool references and optional ribbon files. The %NAME% placeholder tokens are written into
 * the text as they are and are not filled in here. Each emitted line ends with a caret instead of
 * a newline, so the result has no line breaks until those markers are replaced.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Reflection;
using EnvDTE;
using System.Windows.Forms;
using System.Diagnostics;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace ObroVik.VSTO.Wizard {
	public partial class ADXVSTOWizard : IWin32Window, IDTWizard {
	
	#region Helpers
    	/// <summary>
    	/// Returns the project file text for one add-in project. ribbonSupport is read only in the
    	/// non-"11" branch, so it has no effect when officeVersion is "11". officeVersion must not
    	/// be null, because Equals is called on it directly and a null value throws before anything
    	/// is built.
    	/// </summary>
    	private string GetCSharpTemplate(bool ribbonSupport, string officeVersion) {
    		// Starts empty so each branch only appends, and exactly one branch fills the string
    		// before it is returned.
    		string Result = string.Empty;
    		// This is an exact, case-sensitive string comparison. "11" takes this branch, but
    		// "11.0", " 11" or "12" all fall through to the else branch.
    		if (officeVersion.Equals("11")) {
    			// Every literal ends with "^" rather than "\n", so the finished string is one
    			// physical line with a caret wherever the project file needs a line break.
    			Result += "<Project ToolsVersion=\"3.5\" DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^";
    			Result += "<PropertyGroup>^";
    			// The first GUID in this list is repeated as the FlavorProperties GUID further
    			// down, so the two must be changed together.
    			Result += "  <ProjectTypeGuids>{BAA0C2D2-18E2-41B9-852F-F413020CAA33};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}</ProjectTypeGuids>^";
    			// These conditions assign Debug and AnyCPU only when the caller passes no
    			// Configuration or Platform. Because of that, the Debug|AnyCPU group below matches
    			// a plain build.
    			Result += "  <Configuration Condition=\" '$(Configuration)' == '' \">Debug</Configuration>^";
    			Result += "  <Platform Condition=\" '$(Platform)' == '' \">AnyCPU</Platform>^";
    			// %PROJECTNAME% appears twice, as RootNamespace and as AssemblyName, so any
    			// substitution has to replace every occurrence, not just the first.
    			Result += "  <RootNamespace>%PROJECTNAME%</RootNamespace>^";
    			Result += "  <OutputType>library</OutputType>^";
    			Result += "  <NoStandardLibraries>false</NoStandardLibraries>^";
    			Result += "  <AssemblyName>%PROJECTNAME%</AssemblyName>^";
    			// The literal "v" comes before the placeholder. If %FRAMEWORK_VERSION% becomes
    			// "3.5", the element reads v3.5, so the value substituted must not carry its own
    			// "v".
    			Result += "  <TargetFrameworkVersion>v%FRAMEWORK_VERSION%</TargetFrameworkVersion>^";
    			Result += "</PropertyGroup>^";
    			Result += "<PropertyGroup>^";
    			Result += "  <VSTO_TrustAssembliesLocation>true</VSTO_TrustAssembliesLocation>^";
    			Result += "</PropertyGroup>^";
    			Result += "<PropertyGroup>^";
    			Result += "  <AddinRegistryHive>CurrentUser</AddinRegistryHive>^";
    			// In C# "\\" yields one backslash, so with a host name substituted the emitted key
    			// reads Software\Microsoft\Office\<host>\Addins under the current-user hive set
    			// just above.
    			Result += "  <AddinRegistryKey>Software\\Microsoft\\Office\\%SAFE_HOSTNAME%\\Addins</AddinRegistryKey>^";
    			Result += "</PropertyGroup>^";
    			// The condition compares the joined pair "Configuration|Platform", so it matches
    			// only when both values are Debug and AnyCPU. The Release group below works the
    			// same way.
    			Result += "<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' \">^";
    			Result += "  <DebugSymbols>true</DebugSymbols>^";
    			Result += "  <DebugType>full</DebugType>^";
    			Result += "  <Optimize>false</Optimize>^";
    			Result += "  <OutputPath>bin\\Debug\\</OutputPath>^";
    			Result += "  <EnableUnmanagedDebugging>false</EnableUnmanagedDebugging>^";
    			Result += "  <DefineConstants>DEBUG;TRACE</DefineConstants>^";
    			Result += "  <WarningLevel>4</WarningLevel>^";
    			Result += "</PropertyGroup>^";
    			Result += "<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' \">^";
    			Result += "  <DebugType>pdbonly</DebugType>^";
    			Result += "  <Optimize>true</Optimize>^";
    			Result += "  <OutputPath>bin\\Release\\</OutputPath>^";
    			Result += "  <EnableUnmanagedDebugging>false</EnableUnmanagedDebugging>^";
    			Result += "  <DefineConstants>TRACE</DefineConstants>^";
    			Result += "  <WarningLevel>4</WarningLevel>^";
    			Result += "</PropertyGroup>^";
    			// The pre-build and post-build events are written as empty elements, so the
    			// generated project runs no build commands.
    			Result += "<PropertyGroup>^";
    			Result += "  <PreBuildEvent>^";
    			Result += "  </PreBuildEvent>^";
    			Result += "  <PostBuildEvent>^";
    			Result += "  </PostBuildEvent>^";
    			Result += "</PropertyGroup>^";
    			Result += "<ItemGroup>^";
    			Result += "  <Reference Include=\"Accessibility\" />^";
    			Result += "  <Reference Include=\"System\" />^";
    			Result += "  <Reference Include=\"System.Data\" />^";
    			Result += "  <Reference Include=\"System.Drawing\" />^";
    			Result += "  <Reference Include=\"System.Windows.Forms\" />^";
    			Result += "  <Reference Include=\"System.Xml\" />^";
    			Result += "  <Reference Include=\"Microsoft.Office.Tools.Common, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL\" />^";
    			Result += "  <Reference Include=\"Microsoft.VisualStudio.Tools.Applications.Runtime, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL\" />^";
    			Result += "</ItemGroup>^";
    			Result += "<ItemGroup>^";
    			// The version is built by appending ".0.0.0" to the placeholder, so a substituted
    			// "11" gives Version=11.0.0.0. Private False keeps the assembly from being copied
    			// into the output folder.
    			Result += "  <Reference Include=\"Office, Version=%SAFE_OFFICE_VERSION%.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c\">^";
    			Result += "    <Private>False</Private>^";
    			Result += "  </Reference>^";
    			// The interop assembly name and its version both come from placeholders, so the
    			// host type and the Office version have to be filled in consistently.
    			Result += "  <Reference Include=\"Microsoft.Office.Interop.%SAFE_APPTYPE%, Version=%SAFE_OFFICE_VERSION%.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c\">^";
    			Result += "    <Private>False</Private>^";
    			Result += "  </Reference>^";
    			Result += "  <Reference Include=\"stdole, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\">^";
    			Result += "    <Private>False</Private>^";
    			Result += "  </Reference>^";
    			Result += "</ItemGroup>^";
    			Result += "<ItemGroup>^";
    			// The three Properties files are tied to their code generators by Generator and
    			// LastGenOutput, and each generated .cs file is nested under its source by
    			// DependentUpon.
    			Result += "  <Compile Include=\"Properties\\AssemblyInfo.cs\">^";
    			Result += "    <SubType>Code</SubType>^";
    			Result += "  </Compile>^";
    			Result += "  <EmbeddedResource Include=\"Properties\\Resources.resx\">^";
    			Result += "    <Generator>ResXFileCodeGenerator</Generator>^";
    			Result += "    <LastGenOutput>Resources.Designer.cs</LastGenOutput>^";
    			Result += "    <SubType>Designer</SubType>^";
    			Result += "  </EmbeddedResource>^";
    			Result += "  <Compile Include=\"Properties\\Resources.Designer.cs\">^";
    			Result += "    <AutoGen>True</AutoGen>^";
    			Result += "    <DependentUpon>Resources.resx</DependentUpon>^";
    			Result += "  </Compile>^";
    			Result += "  <None Include=\"Properties\\Settings.settings\">^";
    			Result += "    <Generator>SettingsSingleFileGenerator</Generator>^";
    			Result += "    <LastGenOutput>Settings.Designer.cs</LastGenOutput>^";
    			Result += "  </None>^";
    			Result += "  <Compile Include=\"Properties\\Settings.Designer.cs\">^";
    			Result += "    <AutoGen>True</AutoGen>^";
    			Result += "    <DependentUpon>Settings.settings</DependentUpon>^";
    			Result += "  </Compile>^";
    			Result += "  <Compile Include=\"ThisAddIn.cs\">^";
    			Result += "     <SubType>Code</SubType>^";
    			Result += "  </Compile>^";
    			Result += "  <None Include=\"ThisAddIn.Designer.xml\">^";
    			Result += "     <DependentUpon>ThisAddIn.cs</DependentUpon>^";
    			Result += "  </None>^";
    			Result += "  <Compile Include=\"ThisAddIn.Designer.cs\">^";
    			Result += "     <DependentUpon>ThisAddIn.Designer.xml</DependentUpon>^";
    			Result += "  </Compile>^";
    			Result += "  <Compile Include=\"OBDELIXModule.cs\">^";
    			Result += "    <Subtype>Component</Subtype>^";
    			// The designable class name uses %SAFE_NAMESPACE%, not %PROJECTNAME%, so it
    			// resolves only if that placeholder is filled in too.
    			Result += "    <DesignableClassName>%SAFE_NAMESPACE%.OBDELIXModule</DesignableClassName>^";
    			Result += "  </Compile>^";
    			// "\\\"" is an escaped backslash followed by an escaped quote, so the emitted
    			// attribute reads Include="Properties\" with a trailing backslash.
    			Result += "  <AppDesigner Include=\"Properties\\\" />^";
    			Result += "</ItemGroup>^";
    			Result += "<!-- Include the build rules for a C# project. -->^";
    			// The C# build rules are imported first and the Office 2003 add-in targets second,
    			// so the Office rules can build on what the C# targets define.
    			Result += "<Import Project=\"$(MSBuildToolsPath)\\Microsoft.CSharp.targets\" />^";
    			Result += "<!-- Include additional build rules for an Office application add-in. -->^";
    			Result += "<Import Project=\"$(MSBuildExtensionsPath)\\Microsoft\\VisualStudio\\v9.0\\OfficeTools\\Microsoft.VisualStudio.Tools.Office.Office2003.targets\" />^";
    			Result += "<!-- This section defines VSTO properties that describe the host-changeable project properties. -->^";
    			Result += "<ProjectExtensions>^";
    			Result += "  <VisualStudio>^";
    			Result += "    <FlavorProperties GUID=\"{BAA0C2D2-18E2-41B9-852F-F413020CAA33}\">^";
    			// OfficeVersion appends ".0" to the placeholder, so "11" becomes 11.0. HostName
    			// and ApplicationType draw on the same placeholder.
    			Result += "      <ProjectProperties HostName=\"%SAFE_HOSTNAME%\" HostPackage=\"%SAFE_HOSTPACKAGE%\" OfficeVersion=\"%SAFE_OFFICE_VERSION%.0\" VstxVersion=\"3.0\" ApplicationType=\"%SAFE_HOSTNAME%\" Language=\"cs\" TemplatesPath=\"\" DebugInfoExeName=\"%SAFE_DEBUGINFO%\" />^";
    			Result += "      <Host Name=\"%SAFE_HOSTNAME%\" GeneratedCodeNamespace=\"%SAFE_NAMESPACE%\" IconIndex=\"0\">^";
    			Result += "        <HostItem Name=\"ThisAddIn\" Code=\"ThisAddIn.cs\" CanonicalName=\"ThisAddIn\" CanActivate=\"false\" IconIndex=\"1\" Blueprint=\"ThisAddIn.Designer.xml\" GeneratedCode=\"ThisAddIn.Designer.cs\" />^";
    			Result += "      </Host>^";
    			Result += "      <ProjectClient>^";
    			Result += "        <VSTO_CompatibleProducts ErrorProduct=\"This project requires Microsoft Office Excel 2003 and the registered primary interop assemblies, but these are not installed.\" ErrorPIA=\"This project references the primary interop assembly for Microsoft Office Excel 2003, but this primary interop assembly is not installed.\">^";
    			// The product code is a literal in this branch, with no placeholder inside it.
    			// Only the Feature and PIAFeature attributes are templated.
    			Result += "          <Product Code=\"{XXXXXXXX-6000-11D3-8CFE-0150048383C9}\" Feature=\"%SAFE_FEATURE%\" PIAFeature=\"%SAFE_PIAFEATURE%\" />^";
    			Result += "        </VSTO_CompatibleProducts>^";
    			Result += "      </ProjectClient>^";
    			Result += "    </FlavorProperties>^";
    			Result += "  </VisualStudio>^";
    			Result += "</ProjectExtensions>^";
    			Result += "</Project>^";
    		} else {
    			// Every officeVersion other than "11" ends up here. This branch uses different
    			// indentation and a different element order from the "11" layout.
    			Result += "<Project DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" ToolsVersion=\"3.5\">^";
    			Result += "  <PropertyGroup>^";
    			Result += "    <ProjectTypeGuids>{BAA0C2D2-18E2-41B9-852F-F413020CAA33};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}</ProjectTypeGuids>^";
    			Result += "    <RootNamespace>%PROJECTNAME%</RootNamespace>^";
    			Result += "    <OutputType>library</OutputType>^";
    			Result += "    <NoStandardLibraries>false</NoStandardLibraries>^";
    			Result += "    <AssemblyName>%PROJECTNAME%</AssemblyName>^";
    			Result += "    <TargetFrameworkVersion>v%FRAMEWORK_VERSION%</TargetFrameworkVersion>^";
    			// Only Configuration gets a default here; there is no Platform property. The Debug
    			// and Release groups below test Configuration alone.
    			Result += "    <Configuration Condition=\"'$(Configuration)' == ''\">Debug</Configuration>^";
    			// Bootstrapping is switched on, with components taken from the vendor's site. The
    			// three packages listed next are each marked for install and hidden from the list.
    			Result += "    <BootstrapperEnabled>true</BootstrapperEnabled>^";
    			Result += "    <BootstrapperComponentsLocation>HomeSite</BootstrapperComponentsLocation>^";
    			Result += "  </PropertyGroup>^";
    			Result += "  <ItemGroup>^";
    			Result += "    <BootstrapperPackage Include=\"Microsoft.Net.Framework.3.5\">^";
    			Result += "      <Visible>False</Visible>^";
    			Result += "      <ProductName>.NET Framework 3.5</ProductName>^";
    			Result += "      <Install>true</Install>^";
    			Result += "    </BootstrapperPackage>^";
    			Result += "    <BootstrapperPackage Include=\"Microsoft.VSTORuntime.3.0\">^";
    			Result += "      <Visible>false</Visible>^";
    			Result += "      <ProductName>Microsoft Visual Studio Tools for Office Runtime 3.0</ProductName>^";
    			Result += "      <Install>true</Install>^";
    			Result += "    </BootstrapperPackage>^";
    			Result += "    <BootstrapperPackage Include=\"Microsoft.Windows.Installer.3.1\">^";
    			Result += "      <Visible>False</Visible>^";
    			Result += "      <ProductName>Windows Installer 3.1</ProductName>^";
    			Result += "      <Install>true</Install>^";
    			Result += "    </BootstrapperPackage>^";
    			Result += "  </ItemGroup>^";
    			Result += "  <PropertyGroup>^";
    			// OfficeApplication takes the same %SAFE_APPTYPE% value that later names the
    			// interop assembly and fills the error messages.
    			Result += "    <OfficeApplication>%SAFE_APPTYPE%</OfficeApplication>^";
    			Result += "  </PropertyGroup>^";
    			Result += "  <PropertyGroup Condition=\" '$(Configuration)' == 'Debug' \">^";
    			// The trailing semicolon leaves an empty constant name, which is harmless in a
    			// DefineConstants list.
    			Result += "    <DefineConstants>DEBUG;TRACE;</DefineConstants>^";
    			Result += "    <OutputPath>.\\bin\\Debug</OutputPath>^";
    			Result += "  </PropertyGroup>^";
    			Result += "  <PropertyGroup Condition=\" '$(Configuration)' == 'Release' \">^";
    			Result += "    <OutputPath>.\\bin\\Release</OutputPath>^";
    			Result += "  </PropertyGroup>^";
    			// The C# targets are imported here, before the reference items. The Office 2007
    			// targets are imported only at the end of the item groups.
    			Result += "  <Import Project=\"$(MSBuildToolsPath)\\Microsoft.CSharp.targets\" />^";
    			Result += "  <ItemGroup>^";
    			Result += "    <Reference Include=\"Accessibility\" />^";
    			Result += "    <Reference Include=\"System\" />^";
    			Result += "    <Reference Include=\"System.AddIn, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089, processorArchitecture=MSIL\" />^";
    			Result += "    <Reference Include=\"System.Data\" />^";
    			Result += "    <Reference Include=\"System.Drawing\" />^";
    			Result += "    <Reference Include=\"System.Windows.Forms\" />^";
    			Result += "    <Reference Include=\"System.Xml\" />^";
    			Result += "    <Reference Include=\"Microsoft.Office.Tools.v9.0, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL\">^";
    			Result += "      <SpecificVersion>True</SpecificVersion>^";
    			Result += "    </Reference>^";
    			Result += "    <Reference Include=\"Microsoft.Office.Tools.Common.v9.0, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL\">^";
    			Result += "      <SpecificVersion>True</SpecificVersion>^";
    			Result += "    </Reference>^";
    			Result += "    <Reference Include=\"Microsoft.VisualStudio.Tools.Applications.Runtime.v9.0, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL\">^";
    			Result += "      <SpecificVersion>True</SpecificVersion>^";
    			Result += "    </Reference>^";
    			Result += "  </ItemGroup>^";
    			Result += "  <ItemGroup>^";
    			Result += "    <Reference Include=\"Office, Version=%SAFE_OFFICE_VERSION%.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c\">^";
    			Result += "      <SpecificVersion>True</SpecificVersion>^";
    			Result += "      <Private>False</Private>^";
    			Result += "    </Reference>^";
    			Result += "    <Reference Include=\"Microsoft.Office.Interop.%SAFE_APPTYPE%, Version=%SAFE_OFFICE_VERSION%.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c\">^";
    			Result += "      <SpecificVersion>True</SpecificVersion>^";
    			Result += "      <Private>False</Private>^";
    			Result += "    </Reference>^";
    			Result += "    <Reference Include=\"stdole, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\">^";
    			Result += "      <SpecificVersion>True</SpecificVersion>^";
    			Result += "      <Private>False</Private>^";
    			Result += "    </Reference>^";
    			Result += "  </ItemGroup>^";
    			Result += "  <ItemGroup>^";
    			Result += "      <Compile Include=\"Properties\\AssemblyInfo.cs\">^";
    			Result += "        <SubType>Code</SubType>^";
    			Result += "      </Compile>^";
    			Result += "      <EmbeddedResource Include=\"Properties\\Resources.resx\">^";
    			Result += "        <Generator>ResXFileCodeGenerator</Generator>^";
    			Result += "        <LastGenOutput>Resources.Designer.cs</LastGenOutput>^";
    			Result += "        <SubType>Designer</SubType>^";
    			Result += "      </EmbeddedResource>^";
    			Result += "      <Compile Include=\"Properties\\Resources.Designer.cs\">^";
    			Result += "        <AutoGen>True</AutoGen>^";
    			Result += "        <DependentUpon>Resources.resx</DependentUpon>^";
    			Result += "      </Compile>^";
    			Result += "      <None Include=\"Properties\\Settings.settings\">^";
    			Result += "        <Generator>SettingsSingleFileGenerator</Generator>^";
    			Result += "        <LastGenOutput>Settings.Designer.cs</LastGenOutput>^";
    			Result += "      </None>^";
    			Result += "      <Compile Include=\"Properties\\Settings.Designer.cs\">^";
    			Result += "        <AutoGen>True</AutoGen>^";
    			Result += "        <DependentUpon>Settings.settings</DependentUpon>^";
    			Result += "      </Compile>^";
    			Result += "      <Compile Include=\"ThisAddIn.cs\">^";
    			Result += "        <SubType>Code</SubType>^";
    			Result += "      </Compile>^";
    			Result += "      <None Include=\"ThisAddIn.Designer.xml\">^";
    			Result += "        <DependentUpon>ThisAddIn.cs</DependentUpon>^";
    			Result += "      </None>^";
    			Result += "      <Compile Include=\"ThisAddIn.Designer.cs\">^";
    			Result += "        <DependentUpon>ThisAddIn.Designer.xml</DependentUpon>^";
    			Result += "      </Compile>^";
    			Result += "      <Compile Include=\"OBDELIXModule.cs\">^";
    			Result += "        <Subtype>Component</Subtype>^";
    			Result += "        <DesignableClassName>%SAFE_NAMESPACE%.OBDELIXModule</DesignableClassName>^";
    			Result += "      </Compile>^";
    			// The ribbon files are added only when ribbonSupport is true. When it is false,
    			// MyRibbon.cs and MyRibbon.Designer.cs are not part of the compile, even if they
    			// exist on disk.
    			if (ribbonSupport) {
    				Result += "      <Compile Include=\"MyRibbon.cs\">^";
    				Result += "        <SubType>Component</SubType>^";
    				Result += "      </Compile>^";
    				// DependentUpon nests the designer file under MyRibbon.cs in the project tree,
    				// in the same way as the ThisAddIn designer files.
    				Result += "      <Compile Include=\"MyRibbon.Designer.cs\">^";
    				Result += "        <DependentUpon>MyRibbon.cs</DependentUpon>^";
    				Result += "      </Compile>^";
    			}
    			Result += "      <AppDesigner Include=\"Properties\\\" />^";
    			Result += "  </ItemGroup>^";
    			Result += "<Import Project=\"$(MSBuildExtensionsPath)\\Microsoft\\VisualStudio\\v9.0\\OfficeTools\\Microsoft.VisualStudio.Tools.Office.Office2007.targets\" />^";
    			Result += "<ProjectExtensions>^";
    			Result += "  <VisualStudio>^";
    			Result += "    <FlavorProperties GUID=\"{BAA0C2D2-18E2-41B9-852F-F413020CAA33}\">^";
    			// Compared with the "11" layout, this element adds an AddItemTemplatesGuid
    			// placeholder and repeats the msbuild namespace on each extension element.
    			Result += "      <ProjectProperties HostName=\"%SAFE_HOSTNAME%\" HostPackage=\"%SAFE_HOSTPACKAGE%\" OfficeVersion=\"%SAFE_OFFICE_VERSION%.0\" VstxVersion=\"3.0\" ApplicationType=\"%SAFE_HOSTNAME%\" Language=\"cs\" TemplatesPath=\"\" DebugInfoExeName=\"%SAFE_DEBUGINFO%\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" AddItemTemplatesGuid=\"%SAFE_ITEMTEMPLATES%\" />^";
    			Result += "      <Host Name=\"%SAFE_HOSTNAME%\" GeneratedCodeNamespace=\"%SAFE_NAMESPACE%\" IconIndex=\"0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^";
    			Result += "        <HostItem Name=\"ThisAddIn\" Code=\"ThisAddIn.cs\" CanonicalName=\"ThisAddIn\" CanActivate=\"false\" IconIndex=\"1\" Blueprint=\"ThisAddIn.Designer.xml\" GeneratedCode=\"ThisAddIn.Designer.cs\" />^";
    			Result += "      </Host>^";
    			Result += "      <ProjectClient xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^";
    			// Both error messages contain %SAFE_APPTYPE%, so the host name in the text follows
    			// whatever host is substituted.
    			Result += "        <VSTO_CompatibleProducts ErrorProduct=\"This project requires Microsoft Office %SAFE_APPTYPE% 2007 and the registered primary interop assemblies, but these are not installed.\" ErrorPIA=\"This project references the primary interop assembly for Microsoft Office %SAFE_APPTYPE% 2007, but this primary interop assembly is not installed.\"> ^";
    			// The version placeholder sits inside the product code literal, so the substituted
    			// version text becomes part of the code's first group.
    			Result += "          <Product Code=\"{XX%SAFE_OFFICE_VERSION%XXXX-XXXX-XXXX-X000-X000000FF1CE}\" Feature=\"%SAFE_FEATURE%\" PIAFeature=\"%SAFE_PIAFEATURE%\" />^";
    			Result += "        </VSTO_CompatibleProducts>^";
    			Result += "      </ProjectClient>^";
    			Result += "    </FlavorProperties>^";
    			Result += "  </VisualStudio>^";
    			Result += "</ProjectExtensions>^";
    			Result += "</Project>^";
    		}
    		// Returns the finished text with every %...% placeholder and every caret marker still
    		// in place.
    		return Result;
    	}
	
	#endregion
	}
}
