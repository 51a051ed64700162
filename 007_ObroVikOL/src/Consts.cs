/*
 * Holds the fixed names, user messages, assembly names, wizard parameters and template numbers for
 * the product. They are grouped in ADXX by host: OL holds the Outlook values, and XL, WD and PP
 * hold the Excel, Word and PowerPoint ones. Each host class declares the same set of members, so
 * the four stay parallel and a new host should copy that shape. Because every value is const, it
 * is copied into each assembly that reads it at compile time. A changed value only takes effect
 * after those assemblies are rebuilt.
 */
using Microsoft.Win32;
using System.Windows.Forms;

namespace ObroVik.OL
{
	class Consts
	{

		public const string MainAssemblyNameVSTO2005 = "ObroVik.VSTO";
		public const string ProductName = "ObroVik 2009 for VSTO";
		public const string messageFormCanNotBeAdded = "This item can be added to an ObroVik 2009 for VSTO project only.";

		public class ADXX
		{
			public class OL
			{
				public const string componentName = "Outlook Forms Manager";
				public const string messageShouldAddComponent = "To add new Outlook forms you should add an Outlook Forms Manager to the add-in module";
				public const string messageShouldAddComponentAfterAddinfForm = "For the form to work, you have to add the Outlook Forms Manager to the add-in module and set it up as described in the product documentation.";
				/// <summary>
				/// Each AssemblyFileName value is the matching AssemblyName with .dll appended, so
				/// ObroVik.OL.2005 becomes ObroVik.OL.2005.dll. Keep each pair in step when
				/// renaming.
				/// </summary>
				public const string AssemblyName2005 = "ObroVik.OL.2005";
				public const string AssemblyName2003 = "ObroVik.OL.2003";
				public const string AssemblyNameVSTO2005 = "ObroVik.OL.VSTO.2005";
				public const string AssemblyFileName2005 = "ObroVik.OL.2005.dll";
				public const string AssemblyFileName2003 = "ObroVik.OL.2003.dll";
				public const string AssemblyFileNameVSTO2005 = "ObroVik.OL.VSTO.2005.dll";
				/// <summary>
				/// A key = value string whose value differs per host (ADXOLFOLDERFORM here;
				/// ADXXXLFORM, ADXXWDFORM and ADXXPPFORM in the others), so each host's string is
				/// distinct.
				/// </summary>
				public const string FormWizardParam = "WIZARD_NAME = ADXOLFOLDERFORM";

				public class Templates
				{
					/// <summary>
					/// Template numbers follow one scheme across hosts. The thousands digit matches
					/// the host (5 here, 6 in XL, 7 in WD, 8 in PP), and the hundreds digit matches
					/// the language named in the field (1 CSharp, 2 VB, 3 JSharp, 4 Cpp, 8 Chrome).
					/// Any new number must not collide with these.
					/// </summary>
					public const int IDCSharp = 5102;
					public const int IDVB = 5202;
					public const int IDJSharp = 5302;
					public const int IDCpp = 5402;
					/// <summary>
					/// IDCppH is IDCpp with a 1 appended (5402 becomes 54021), so it has five
					/// digits where the rest have four.
					/// </summary>
					public const int IDCppH = 54021;
					public const int IDChrome = 5802;
				}
			}

			public class XL
			{
				/// <summary>
				/// Mirrors OL member for member, with template numbers in the 6xxx range.
				/// </summary>
				public const string componentName = "Excel Task Manager";
				public const string messageShouldAddComponent = "To add new Excel forms you should add an Excel Forms Manager to the add-in module";
				public const string messageShouldAddComponentAfterAddinfForm = "For the task pane to work, you have to add the Excel Task Manager to the add-in module and set it up as described in the product documentation.";
				public const string AssemblyName2005 = "ObroVik.XL.2005";
				public const string AssemblyName2003 = "ObroVik.XL.2003";
				public const string AssemblyNameVSTO2005 = "ObroVik.XL.VSTO.2005";
				public const string AssemblyFileName2005 = "ObroVik.XL.2005.dll";
				public const string AssemblyFileName2003 = "ObroVik.XL.2003.dll";
				public const string AssemblyFileNameVSTO2005 = "ObroVik.XL.VSTO.2005.dll";
				public const string FormWizardParam = "WIZARD_NAME = ADXXXLFORM";

				public class Templates
				{
					public const int IDCSharp = 6102;
					public const int IDVB = 6202;
					public const int IDJSharp = 6302;
					public const int IDCpp = 6402;
					public const int IDCppH = 64021;
					public const int IDChrome = 6802;
				}
			}

			public class WD
			{
				public const string componentName = "Word Task Manager";
				public const string messageShouldAddComponent = "To add new Word forms you should add an Word Forms Manager to the add-in module";
				public const string messageShouldAddComponentAfterAddinfForm = "For the task pane to work, you have to add the Word Task Manager to the add-in module and set it up as described in the product documentation.";
				public const string AssemblyName2005 = "ObroVik.WD.2005";
				public const string AssemblyName2003 = "ObroVik.WD.2003";
				public const string AssemblyNameVSTO2005 = "ObroVik.WD.VSTO.2005";
				public const string AssemblyFileName2005 = "ObroVik.WD.2005.dll";
				public const string AssemblyFileName2003 = "ObroVik.WD.2003.dll";
				public const string AssemblyFileNameVSTO2005 = "ObroVik.WD.VSTO.2005.dll";
				public const string FormWizardParam = "WIZARD_NAME = ADXXWDFORM";

				public class Templates
				{
					public const int IDCSharp = 7102;
					public const int IDVB = 7202;
					public const int IDJSharp = 7302;
					public const int IDCpp = 7402;
					public const int IDCppH = 74021;
					public const int IDChrome = 7802;
				}
			}

			/// <summary>
			/// Mirrors OL member for member, with template numbers in the 8xxx range.
			/// </summary>
			public class PP
			{
				public const string componentName = "PowerPoint Task Manager";
				public const string messageShouldAddComponent = "To add new PowerPoint task panes you should add an PowerPoint Task Panes Manager to the add-in module";
				public const string messageShouldAddComponentAfterAddinfForm = "For the task pane to work, you have to add the PowerPoint Task Manager to the add-in module and set it up as described in the product documentation.";
				public const string AssemblyName2005 = "ObroVik.PP.2005";
				public const string AssemblyName2003 = "ObroVik.PP.2003";
				public const string AssemblyNameVSTO2005 = "ObroVik.PP.VSTO.2005";
				public const string AssemblyFileName2005 = "ObroVik.PP.2005.dll";
				public const string AssemblyFileName2003 = "ObroVik.PP.2003.dll";
				public const string AssemblyFileNameVSTO2005 = "ObroVik.PP.VSTO.2005.dll";
				public const string FormWizardParam = "WIZARD_NAME = ADXXPPFORM";

				public class Templates
				{
					public const int IDCSharp = 8102;
					public const int IDVB = 8202;
					public const int IDJSharp = 8302;
					public const int IDCpp = 8402;
					public const int IDCppH = 84021;
					public const int IDChrome = 8802;
				}
			}
		}

	}
}
