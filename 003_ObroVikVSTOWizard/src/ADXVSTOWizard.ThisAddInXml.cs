/*
 * Builds the host-item XML text for a generated add-in's ThisAddIn class and returns it as one
 * string. The fragment is picked from fourteen fixed fragments: one pair for each of seven target
 * applications, chosen by whether the Office version string is exactly "11". GetThisAddInXML is
 * the only method here and reads no fields of the partial class, so its result depends only on its
 * two arguments. Every fragment declares ThisAddIn in a literal %SAFE_NAMESPACE% token and an
 * Application host object typed to that application's interop Application class. Version-"11"
 * fragments are plain concatenated elements. Other versions add an interfaceType attribute and
 * per-application host controls, and put a caret after each element except the closing one.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using EnvDTE;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace ObroVik.VSTO.Wizard
{
    public partial class ADXVSTOWizard : IDTWizard, IWin32Window
    {
        /// <summary>
        /// Returns the byte-order mark followed by the chosen fragment. Because the switch has no
        /// default, an appType outside the seven cases yields the mark alone. The version test is
        /// an ordinal, case-sensitive comparison with "11", so values such as "11.0", " 11" or "12"
        /// all take the later-version branch. A null officeVersion throws NullReferenceException
        /// only when appType hits a case, since the comparison runs inside each case.
        /// </summary>
        private string GetThisAddInXML(TargetApplications appType, string officeVersion)
        {
            string tmp = string.Empty;
            // The prefix is the byte-order mark, one char that the UTF-8 writer turns into the bytes
            // EF BB BF. Every returned string starts with it, even when appType matches no case.
            tmp = char.ConvertFromUtf32(0xFEFF);
            // Each case has the same shape. The "11" branch writes hostItem without interfaceType
            // plus a single Application hostObject. The other branch adds the IOfficeEntryPoint
            // interfaceType and any hostControl elements that application gets.
            switch (appType)
            {
                case TargetApplications.ohaExcel:
                    // The "11" branches of all seven applications differ only in the interop type
                    // named on the Application hostObject.
                    if (officeVersion.Equals("11"))
                    {
                        // %SAFE_NAMESPACE% is written literally; nothing in this method
                        // substitutes it, so the returned text still contains the token.
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">";
                        // The two leading spaces stay in the result. In this branch no separator
                        // follows any element, so those spaces are the only text between the
                        // hostItem start tag and the hostObject.
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.Excel.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />";
                        tmp += "</hostitem:hostItem>";
                    }
                    else
                    {
                        // Each element here except the last is followed by a caret. For
                        // officeVersion "12" the Excel fragment therefore carries four carets:
                        // after the hostItem start tag, the Application hostObject,
                        // CustomTaskPanes and VstoSmartTags. The closing tag is the only element
                        // in the later-version branches without one.
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:interfaceType=\"Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">^";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.Excel.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />^";
                        // Excel and Word are the only applications whose later-version fragments
                        // declare both the CustomTaskPanes and the VstoSmartTags host controls.
                        tmp += "  <hostitem:hostControl hostitem:name=\"CustomTaskPanes\" hostitem:identifier=\"CustomTaskPanes\" hostitem:type=\"Microsoft.Office.Tools.CustomTaskPaneCollection\" hostitem:primaryCookie=\"CustomTaskPanes\" hostitem:modifier=\"Internal\" />^";
                        tmp += "  <hostitem:hostControl hostitem:name=\"VstoSmartTags\" hostitem:identifier=\"VstoSmartTags\" hostitem:type=\"Microsoft.Office.Tools.SmartTagCollection\" hostitem:primaryCookie=\"VstoSmartTags\" hostitem:modifier=\"Internal\" />^";
                        tmp += "</hostitem:hostItem>";
                    }
                    break;
                case TargetApplications.ohaInfoPath:
                    // InfoPath's "11" fragment matches Excel's except for the InfoPath interop
                    // Application type.
                    if (officeVersion.Equals("11"))
                    {
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.InfoPath.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />";
                        tmp += "</hostitem:hostItem>";
                    }
                    else
                    {
                        // InfoPath, Outlook and PowerPoint later-version fragments declare
                        // CustomTaskPanes but no VstoSmartTags, so each carries three carets.
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:interfaceType=\"Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">^";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.InfoPath.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />^";
                        tmp += "  <hostitem:hostControl hostitem:name=\"CustomTaskPanes\" hostitem:identifier=\"CustomTaskPanes\" hostitem:type=\"Microsoft.Office.Tools.CustomTaskPaneCollection\" hostitem:primaryCookie=\"CustomTaskPanes\" hostitem:modifier=\"Internal\" />^";
                        tmp += "</hostitem:hostItem>";
                    }
                    break;
                case TargetApplications.ohaOutlook:
                    // Outlook's "11" branch keeps the common Microsoft.Office.Tools.AddIn base,
                    // unlike its later-version branch.
                    if (officeVersion.Equals("11"))
                    {
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.Outlook.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />";
                        tmp += "</hostitem:hostItem>";
                    }
                    else
                    {
                        // This is the only fragment whose baseType is
                        // Microsoft.Office.Tools.Outlook.OutlookAddIn rather than
                        // Microsoft.Office.Tools.AddIn. Its interfaceType and child elements still
                        // follow the InfoPath and PowerPoint pattern.
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.Outlook.OutlookAddIn\" hostitem:interfaceType=\"Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">^";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.Outlook.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />^";
                        tmp += "  <hostitem:hostControl hostitem:name=\"CustomTaskPanes\" hostitem:identifier=\"CustomTaskPanes\" hostitem:type=\"Microsoft.Office.Tools.CustomTaskPaneCollection\" hostitem:primaryCookie=\"CustomTaskPanes\" hostitem:modifier=\"Internal\" />^";
                        tmp += "</hostitem:hostItem>";
                    }                    
                    break;
                case TargetApplications.ohaPowerPoint:
                    // PowerPoint's "11" fragment differs from the other "11" fragments only in
                    // naming the PowerPoint interop Application type.
                    if (officeVersion.Equals("11"))
                    {
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.PowerPoint.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />";
                        tmp += "</hostitem:hostItem>";
                    }
                    else
                    {
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:interfaceType=\"Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">^";
                        // Apart from the PowerPoint interop type, this fragment is identical to
                        // InfoPath's later-version fragment.
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.PowerPoint.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />^";
                        tmp += "  <hostitem:hostControl hostitem:name=\"CustomTaskPanes\" hostitem:identifier=\"CustomTaskPanes\" hostitem:type=\"Microsoft.Office.Tools.CustomTaskPaneCollection\" hostitem:primaryCookie=\"CustomTaskPanes\" hostitem:modifier=\"Internal\" />^";
                        tmp += "</hostitem:hostItem>";
                    }
                    break;
                case TargetApplications.ohaProject:
                    // Project's "11" fragment follows the common three-element pattern with the
                    // MSProject interop Application type.
                    if (officeVersion.Equals("11"))
                    {
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.MSProject.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />";
                        tmp += "</hostitem:hostItem>";
                    }
                    else
                    {
                        // Project and Visio later-version fragments carry no hostControl elements,
                        // only the hostItem start tag and the Application hostObject. Each
                        // therefore contains two carets, for example "…>^" after the start tag and
                        // "… />^" after the hostObject.
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:interfaceType=\"Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">^";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.MSProject.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />^";
                        tmp += "</hostitem:hostItem>";
                    }
                    break;
                case TargetApplications.ohaVisio:
                    // Visio's "11" fragment follows the same three-element pattern with the Visio
                    // interop Application type.
                    if (officeVersion.Equals("11"))
                    {
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.Visio.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />";
                        tmp += "</hostitem:hostItem>";
                    }
                    else
                    {
                        // This fragment has the same shape as Project's later-version fragment,
                        // with the Visio interop type in place of MSProject.
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:interfaceType=\"Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">^";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.Visio.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />^";
                        tmp += "</hostitem:hostItem>";
                    }
                    break;
                case TargetApplications.ohaWord:
                    // Word's "11" fragment follows the common three-element pattern with the Word
                    // interop Application type.
                    if (officeVersion.Equals("11"))
                    {
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.Word.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />";
                        tmp += "</hostitem:hostItem>";
                    }
                    else
                    {

                        // Word's later-version fragment matches Excel's element for element,
                        // including both host controls and four carets, apart from the Word
                        // interop Application type.
                        tmp += "<hostitem:hostItem hostitem:baseType=\"Microsoft.Office.Tools.AddIn\" hostitem:interfaceType=\"Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint\" hostitem:namespace=\"%SAFE_NAMESPACE%\" hostitem:className=\"ThisAddIn\" hostitem:identifier=\"ThisAddIn\" hostitem:primaryCookie=\"AddIn\" hostitem:master=\"true\" hostitem:startupIndex=\"0\" xmlns:hostitem=\"http://schemas.microsoft.com/2004/VisualStudio/Tools/Applications/HostItem.xsd\">^";
                        tmp += "  <hostitem:hostObject hostitem:name=\"Application\" hostitem:identifier=\"Application\" hostitem:type=\"Microsoft.Office.Interop.Word.Application\" hostitem:cookie=\"Application\" hostitem:modifier=\"Internal\" />^";
                        tmp += "  <hostitem:hostControl hostitem:name=\"CustomTaskPanes\" hostitem:identifier=\"CustomTaskPanes\" hostitem:type=\"Microsoft.Office.Tools.CustomTaskPaneCollection\" hostitem:primaryCookie=\"CustomTaskPanes\" hostitem:modifier=\"Internal\" />^";
                        // VstoSmartTags is typed as Microsoft.Office.Tools.SmartTagCollection and,
                        // like the other host controls, is marked Internal and uses its own name
                        // as the primaryCookie.
                        tmp += "  <hostitem:hostControl hostitem:name=\"VstoSmartTags\" hostitem:identifier=\"VstoSmartTags\" hostitem:type=\"Microsoft.Office.Tools.SmartTagCollection\" hostitem:primaryCookie=\"VstoSmartTags\" hostitem:modifier=\"Internal\" />^";
                        tmp += "</hostitem:hostItem>";
                    }
                    break;
            }
            // tmp holds the mark plus at most one fragment, since each case appends a single
            // branch and then breaks. Callers receive the text exactly as built, with carets and
            // the namespace token still in place.
            return tmp;
        }
    }
}
