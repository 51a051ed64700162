/*
 * Generates new project items for a code wizard running in the Visual Studio automation model
 * (EnvDTE) and wires them into the containing project. A late-bound template generator supplies
 * template text. The RenderTemplate methods split that text into lines, fill %SAFE_...%
 * placeholders from the project's default namespace, the item name and host data returned by
 * GetExtension, and write the result next to the project. For a new module, AddConnectionCode also
 * inserts Initialize and Finalize calls into the host class's Startup and Shutdown methods. The
 * remaining helpers check registry template folders, write line arrays to disk, save all files and
 * work out a project's primary output path.
 */
namespace ObroVik.VSTO.Wizard {
  public partial class ADXVSTOWizard : EnvDTE.IDTWizard,
  System.Windows.Forms.IWin32Window {
    #region ObroVik section
    #region Private methods
    /// <summary>
    /// Works out the host class and its source file from the host name and language, finds that
    /// file among the project's items, then inserts calls into the class's Startup and Shutdown
    /// methods. It throws if the file or the class cannot be found, and in that case nothing is
    /// inserted. An unmatched host or language leaves both names empty.
    /// </summary>
    void AddConnectionCode(ADXProjectLang lang, string host, string moduleName, string canonicalName) {
      // Both names stay empty unless a host and language branch below sets them; the item search
      // then compares against an empty name.
      string projectItemName = string.Empty;
      string className = string.Empty;
      if (NativeMethods.CompareADXStrings(host, "Outlook")) {
        switch (lang) {
          case ADXProjectLang.CSharp:
            // canonicalName is matched anywhere for "Application". For example, a value containing
            // "Outlook.Application" selects ThisApplication instead of ThisAddIn.
            if (NativeMethods.IndexOfADXString(canonicalName, "Application") != -1) {
              className = "ThisApplication";
              projectItemName = "ThisApplication.cs";
            }
            else {
              className = "ThisAddIn";
              projectItemName = "ThisAddIn.cs";
            }
            break;

          case ADXProjectLang.VB:
            if (NativeMethods.IndexOfADXString(canonicalName, "Application") != -1) {
              className = "ThisApplication";
              projectItemName = "ThisApplication.vb";
            }
            else {
              className = "ThisAddIn";
              projectItemName = "ThisAddIn.vb";
            }
            break;
        }
      }
      else if (NativeMethods.CompareADXStrings(host, "Excel Document")) {
        // Document-level hosts use a fixed class name, and only the file extension depends on the
        // language.
        className = "ThisWorkbook";
        switch (lang) {
          case ADXProjectLang.CSharp:
            projectItemName = "ThisWorkbook.cs";
            break;

          case ADXProjectLang.VB:
            projectItemName = "ThisWorkbook.vb";
            break;
        }
      }
      else if (NativeMethods.CompareADXStrings(host, "Word Document")) {
        className = "ThisDocument";
        switch (lang) {
          case ADXProjectLang.CSharp:
            projectItemName = "ThisDocument.cs";
            break;

          case ADXProjectLang.VB:
            projectItemName = "ThisDocument.vb";
            break;
        }
      }
      else if (NativeMethods.CompareADXStrings(host, "PowerPoint") ||
        NativeMethods.CompareADXStrings(host, "Visio") ||
        NativeMethods.CompareADXStrings(host, "Excel") ||
        NativeMethods.CompareADXStrings(host, "Word") ||
        NativeMethods.CompareADXStrings(host, "MSProject") ||
        NativeMethods.CompareADXStrings(host, "InfoPath")) {
        // Application-level add-in hosts share the ThisAddIn class.
        className = "ThisAddIn";
        switch (lang) {
          case ADXProjectLang.CSharp:
            projectItemName = "ThisAddIn.cs";
            break;

          case ADXProjectLang.VB:
            projectItemName = "ThisAddIn.vb";
            break;
        }
      }

      // The search covers the top-level project items and one level of their children, with
      // 1-based EnvDTE indexes. The first name match wins.
      EnvDTE.ProjectItem projectItem = null;
      EnvDTE.ProjectItem prItem;
      for (int i = 1; i <= this.projectItems.ContainingProject.ProjectItems.Count; i++) {
        prItem = this.projectItems.ContainingProject.ProjectItems.Item(i);
        if (NativeMethods.CompareADXStrings(prItem.Name, projectItemName)) {
          projectItem = prItem;
          break;
        }
        else if (prItem.ProjectItems.Count > 0) {
          // Child items are only searched when the parent's own name does not match.
          for (int j = 1; j <= prItem.ProjectItems.Count; j++) {
            if (NativeMethods.CompareADXStrings(prItem.ProjectItems.Item(j).Name, projectItemName)) {
              projectItem = prItem.ProjectItems.Item(j);
              // Pushing i past Count ends the outer loop as well, because the inner break only
              // leaves the inner loop.
              i = this.projectItems.ContainingProject.ProjectItems.Count + 1;
              break;
            }
          }
        }
      }

      if (projectItem == null)
        throw new System.Exception("The '" + projectItemName + "' item doesn't exist in the project.");

      // The class is searched through the file's code model, including classes nested inside
      // namespaces.
      EnvDTE.CodeClass appClass = GetApplicationClass(projectItem.FileCodeModel.CodeElements, className) as EnvDTE.CodeClass;
      if (appClass == null)
        throw new System.Exception("The '" + className + "' class doesn't exist in the '" + projectItemName + "' item.");

      EnvDTE.TextPoint startPoint = null;
      EnvDTE.EditPoint editPoint = null;
      EnvDTE.CodeElement elem = null;
      EnvDTE.CodeFunction func = null;
      // Every member function is visited, so both the Startup and the Shutdown handler get code if
      // both exist. A class that lacks one of them gets no call for it, and no error is raised.
      for (int i = 1; i <= appClass.Members.Count; i++) {
        elem = appClass.Members.Item(i);
        if (elem.Kind == EnvDTE.vsCMElement.vsCMElementFunction) {
          if (NativeMethods.CompareADXStrings(elem.Name, className + "_Startup")) {
            func = elem as EnvDTE.CodeFunction;
            // The body start point is where text is inserted. Successive Insert calls on the same
            // EditPoint each land after the previous text, so the lines come out in the order
            // written.
            startPoint = func.GetStartPoint(EnvDTE.vsCMPart.vsCMPartBody);
            editPoint = startPoint.CreateEditPoint();
            switch (lang) {
              case ADXProjectLang.CSharp:
                editPoint.Insert("#region ObroVik for VSTO generated code;\r\n");
                // For module "AddinModule1" this yields "AddinModule1.Initialize(this,
                // typeof(AddinModule1));" as the first statement of the handler.
                editPoint.Insert(moduleName + ".Initialize(this, typeof(" + moduleName + "));\r\n");
                editPoint.Insert("#endregion;\r\n");
                break;

              case ADXProjectLang.VB:
                editPoint.Insert("'ObroVik for VSTO generated code\r\n");
                // In VB the type is resolved by name from the project name and module name.
                // Project "MyAddin" and module "AddinModule1" give "MyAddin.AddinModule1".
                editPoint.Insert(moduleName + ".Initialize(Me, System.Type.GetType(\"" + this.projectItems.ContainingProject.Name + "." + moduleName + "\"))\r\n");
                break;
            }

            // Reformats the span from the body start to the end of the inserted text, so the new
            // lines take the editor's indentation.
            editPoint.SmartFormat(startPoint);
          }
          else if (NativeMethods.CompareADXStrings(elem.Name, className + "_Shutdown")) {
            // The Shutdown handler gets the matching Finalize call, placed at the top of its body
            // in the same way.
            func = elem as EnvDTE.CodeFunction;
            startPoint = func.GetStartPoint(EnvDTE.vsCMPart.vsCMPartBody);
            editPoint = startPoint.CreateEditPoint();
            switch (lang) {
              case ADXProjectLang.CSharp:
                editPoint.Insert("#region ObroVik for VSTO generated code;\r\n");
                editPoint.Insert(moduleName + ".Finalize(this);\r\n");
                editPoint.Insert("#endregion;\r\n");
                break;

              case ADXProjectLang.VB:
                editPoint.Insert("'ObroVik for VSTO generated code\r\n");
                editPoint.Insert(moduleName + ".Finalize(Me)\r\n");
                break;
            }

            editPoint.SmartFormat(startPoint);
          }
        }
      }
    }

    /// <summary>
    /// Depth-first search for a class named className. Namespaces are searched recursively, and the
    /// loop stops at the first match. It returns null when no class matches at any depth.
    /// </summary>
    EnvDTE.CodeElement GetApplicationClass(EnvDTE.CodeElements collection, string className) {
      int i = 0;
      EnvDTE.CodeElement elem = null;
      EnvDTE.CodeElement result = null;
      // i is incremented before use because EnvDTE collections are 1-based.
      while (i < collection.Count && result == null) {
        i++;
        elem = collection.Item(i);
        if (elem.Kind == EnvDTE.vsCMElement.vsCMElementClass && NativeMethods.CompareADXStrings(elem.Name, className)) {
          result = elem;
        }
        else if (elem.Kind == EnvDTE.vsCMElement.vsCMElementNamespace) {
          // A namespace that holds no match returns null, so the scan goes on with the next
          // sibling.
          result = GetApplicationClass((elem as EnvDTE.CodeNamespace).Members, className);
        }
      }

      return result;
    }

    /// <summary>
    /// Returns true only when productGuid is non-empty and the two fixed substrings sit at the
    /// exact positions IndexOfADXString reports: 3 for "12" and 26 for "000000FF1CE". Null or empty
    /// input returns false.
    /// </summary>
    bool IsRibbonSupported(string productGuid) {
      if (productGuid != null && productGuid != string.Empty) {
        if (NativeMethods.IndexOfADXString(productGuid, "12") == 3 &&
          NativeMethods.IndexOfADXString(productGuid, "000000FF1CE") == 26)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Produces a C# item file from numbered template text and returns its full path, or an empty
    /// string on failure after showing the error. Pieces are separated by apostrophes, and each
    /// piece is written as one line. Placeholder handling depends on templateName and on the host
    /// data from GetExtension.
    /// </summary>
    string RenderTemplateCSharp(int template, string templateName, string newItemName, string destdir, string projectName,
      bool shimed, string sdkRoot, string vsVersion, object[] parameters) {
      System.IO.FileStream dummy = null;
      System.IO.StreamWriter sw = null;
      object adxTemplateGen = null;
      try {
        // The generator is created late-bound by ProgID and called through reflection, so its
        // GetTemplate signature is not checked when this file is compiled.
        adxTemplateGen = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTOUtils.TemplateGenerator");

        // The project name is the fallback namespace when the project has no DefaultNamespace
        // property.
        string nameSpace = projectName;
        for (int k = 1; k <= this.projectItems.ContainingProject.Properties.Count; k++) {
          if (NativeMethods.CompareADXStrings(this.projectItems.ContainingProject.Properties.Item(k).Name, "DefaultNamespace")) {
            nameSpace = (string)this.projectItems.ContainingProject.Properties.Item(k).Value;
            break;
          }
        }

        // Only the last extension is removed. For example, "AddinModule1.cs" becomes
        // "AddinModule1".
        string cleanNewItemName = System.IO.Path.GetFileNameWithoutExtension(newItemName);
        // The ribbon code is built once here and then rewritten below according to the host,
        // before it is inserted into the template.
        string ribbonSupportCode = GetRibbonSupportCode(ADXProjectLang.CSharp, cleanNewItemName,
          this.projectItems.ContainingProject.Name);

        // For example, template text "a'b'c" becomes three pieces, which are written as three
        // lines.
        string[] template_strings = System.Convert.ToString(adxTemplateGen.GetType().InvokeMember("GetTemplate",
          System.Reflection.BindingFlags.InvokeMethod, null, adxTemplateGen, new object[] { template })).Split(new char[] { '\'' });

        if (template_strings.Length > 0) {
          string fileExtension = string.Empty;
          string projectType = string.Empty;
          string appStrGuid = string.Empty;
          string productGuid = string.Empty;
          string guidVersion = string.Empty;
          // the piece that holds the module's last "}", where the ribbon code goes in once
          int lastBrace = System.Array.FindLastIndex(template_strings, piece => piece.Contains("}"));

          // Every piece passes through the same switch, so the replacements and the GetExtension
          // call run once per piece.
          for (int i = 0; i < template_strings.Length; i++) {
            switch (templateName) {
              // Module template: sets the namespace, class name, base class, interop alias,
              // application type and property name for the detected host.
              case "WIZARD_NAME = ADXMODULEWIZ":
                template_strings[i] = template_strings[i].Replace("%SAFE_NAMESPACE_NAME%", nameSpace);
                template_strings[i] = template_strings[i].Replace("%SAFE_CLASS%", cleanNewItemName);
                // GetExtension fills the five host values from the project file. A false result
                // means the host is unknown and aborts rendering.
                if (GetExtension(this.projectItems.ContainingProject.FullName, ref fileExtension, ref projectType, 
                  ref appStrGuid, ref productGuid, ref guidVersion)) {
                  if (NativeMethods.CompareADXStrings(fileExtension, "outlook")) {
                    // An Outlook project whose appStrGuid contains "application" gets the module
                    // base class and no ComVisible attribute or ribbon code.
                    if (NativeMethods.IndexOfADXString(appStrGuid, "application") != -1) {
                      template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXOutlookModule");
                    }
                    else {
                      // The ComVisible attribute is inserted only when "public class" is found at
                      // a position greater than zero in this piece.
                      int startPos = NativeMethods.IndexOfADXString(template_strings[i], "public class");
                      if (startPos > 0)
                        template_strings[i] = template_strings[i].Insert(startPos, "[ComVisible(true)]\r\n\t");
                      // Without ribbon support, the Office ribbon interface in the generated code
                      // is swapped for the ObroVik.VSTO one.
                      if (!IsRibbonSupported(productGuid))
                        ribbonSupportCode = ribbonSupportCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                      // The ribbon code goes in just before the last "}" of the module. It is
                      // inserted before the %SAFE_...% replacements below, so any placeholders
                      // inside it are filled too.
                      int endPos = NativeMethods.LastIndexOfADXString(template_strings[i], "}");
                      // The i == lastBrace check ensures that only one piece receives the ribbon
                      // code, even though every piece contains some "}".
                      if (endPos >= 0 && i == lastBrace)
                        template_strings[i] = template_strings[i].Insert(endPos, ribbonSupportCode);
                      // Placeholders are filled after the ribbon code is inserted, so placeholders
                      // inside that code are filled as well.
                      template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXOutlookAddin");
                    }
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "Outlook = Microsoft.Office.Interop.Outlook");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "Outlook._Application");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "OutlookApp");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "excel")) {
                    int startPos = NativeMethods.IndexOfADXString(template_strings[i], "public class");
                    if (startPos > 0)
                      template_strings[i] = template_strings[i].Insert(startPos, "[ComVisible(true)]\r\n\t");
                    // The first piece that reaches this line rewrites ribbonSupportCode. In later
                    // pieces the Replace finds nothing more to change.
                    if (!IsRibbonSupported(productGuid))
                      ribbonSupportCode = ribbonSupportCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                    // The ribbon code goes in front of the last "}" of the piece selected by
                    // lastBrace.
                    int endPos = NativeMethods.LastIndexOfADXString(template_strings[i], "}");
                    if (endPos >= 0 && i == lastBrace)
                      template_strings[i] = template_strings[i].Insert(endPos, ribbonSupportCode);
                    // Excel add-in projects follow the same sequence as Outlook add-ins:
                    // ComVisible, then ribbon code, then placeholders.
                    template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXExcelAddin");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "Excel = Microsoft.Office.Interop.Excel");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "Excel._Application");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "ExcelApp");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "word")) {
                    int startPos = NativeMethods.IndexOfADXString(template_strings[i], "public class");
                    if (startPos > 0)
                      template_strings[i] = template_strings[i].Insert(startPos, "[ComVisible(true)]\r\n\t");
                    if (!IsRibbonSupported(productGuid))
                      ribbonSupportCode = ribbonSupportCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                    int endPos = NativeMethods.LastIndexOfADXString(template_strings[i], "}");
                    if (endPos >= 0 && i == lastBrace)
                      template_strings[i] = template_strings[i].Insert(endPos, ribbonSupportCode);
                    template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXWordAddin");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "Word = Microsoft.Office.Interop.Word");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "Word._Application");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "WordApp");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "DOC")) {
                    // Document and template projects (DOC, DOT, XLS, XLT) are refused when
                    // vsVersion is "8.0", and the caller shows a warning.
                    if (NativeMethods.CompareADXStrings(vsVersion, "8.0")) {
                      throw new ADXUnknownAppTypeException("Unsupported project type.");
                    }
                    int startPos = NativeMethods.IndexOfADXString(template_strings[i], "public class");
                    if (startPos > 0)
                      template_strings[i] = template_strings[i].Insert(startPos, "[ComVisible(true)]\r\n\t");
                    // Ribbon code is added only when guidVersion is non-empty and not "11.0".
                    // Otherwise the module gets no ribbon code at all.
                    if (!string.IsNullOrEmpty(guidVersion)) {
                      if (!NativeMethods.CompareADXStrings(guidVersion, "11.0")) {
                        // The ribbon code names ThisAddIn, and a document project's host class is
                        // ThisDocument, so the name is swapped before insertion.
                        ribbonSupportCode = ribbonSupportCode.Replace("ThisAddIn", "ThisDocument");
                        if (!IsRibbonSupported(productGuid))
                          ribbonSupportCode = ribbonSupportCode.Replace(
                            "Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                        int endPos = NativeMethods.LastIndexOfADXString(template_strings[i], "}");
                        if (endPos >= 0 && i == lastBrace)
                          template_strings[i] = template_strings[i].Insert(endPos, ribbonSupportCode);
                      }
                    }
                    template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXWordModule");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "Word = Microsoft.Office.Interop.Word");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "Word._Application");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "WordApp");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "DOT")) {
                    if (NativeMethods.CompareADXStrings(vsVersion, "8.0")) {
                      throw new ADXUnknownAppTypeException("Unsupported project type.");
                    }
                    int startPos = NativeMethods.IndexOfADXString(template_strings[i], "public class");
                    if (startPos > 0)
                      template_strings[i] = template_strings[i].Insert(startPos, "[ComVisible(true)]\r\n\t");
                    if (!string.IsNullOrEmpty(guidVersion)) {
                      if (!NativeMethods.CompareADXStrings(guidVersion, "11.0")) {
                        ribbonSupportCode = ribbonSupportCode.Replace("ThisAddIn", "ThisDocument");
                        if (!IsRibbonSupported(productGuid))
                          ribbonSupportCode = ribbonSupportCode.Replace(
                            "Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                        int endPos = NativeMethods.LastIndexOfADXString(template_strings[i], "}");
                        if (endPos >= 0 && i == lastBrace)
                          template_strings[i] = template_strings[i].Insert(endPos, ribbonSupportCode);
                      }
                    }
                    template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXWordModule");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "Word = Microsoft.Office.Interop.Word");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "Word._Application");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "WordApp");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "XLS")) {
                    if (NativeMethods.CompareADXStrings(vsVersion, "8.0")) {
                      throw new ADXUnknownAppTypeException("Unsupported project type.");
                    }
                    int startPos = NativeMethods.IndexOfADXString(template_strings[i], "public class");
                    if (startPos > 0)
                      template_strings[i] = template_strings[i].Insert(startPos, "[ComVisible(true)]\r\n\t");
                    if (!string.IsNullOrEmpty(guidVersion)) {
                      if (!NativeMethods.CompareADXStrings(guidVersion, "11.0")) {
                        // Workbook projects swap ThisAddIn for ThisWorkbook, for the same reason
                        // as document projects.
                        ribbonSupportCode = ribbonSupportCode.Replace("ThisAddIn", "ThisWorkbook");
                        if (!IsRibbonSupported(productGuid))
                          ribbonSupportCode = ribbonSupportCode.Replace(
                            "Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                        int endPos = NativeMethods.LastIndexOfADXString(template_strings[i], "}");
                        if (endPos >= 0 && i == lastBrace)
                          template_strings[i] = template_strings[i].Insert(endPos, ribbonSupportCode);
                      }
                    }
                    template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXExcelModule");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "Excel = Microsoft.Office.Interop.Excel");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "Excel._Application");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "ExcelApp");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "XLT")) {
                    if (NativeMethods.CompareADXStrings(vsVersion, "8.0")) {
                      throw new ADXUnknownAppTypeException("Unsupported project type.");
                    }
                    int startPos = NativeMethods.IndexOfADXString(template_strings[i], "public class");
                    if (startPos > 0)
                      template_strings[i] = template_strings[i].Insert(startPos, "[ComVisible(true)]\r\n\t");
                    if (!string.IsNullOrEmpty(guidVersion)) {
                      if (!NativeMethods.CompareADXStrings(guidVersion, "11.0")) {
                        ribbonSupportCode = ribbonSupportCode.Replace("ThisAddIn", "ThisWorkbook");
                        if (!IsRibbonSupported(productGuid))
                          ribbonSupportCode = ribbonSupportCode.Replace(
                            "Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                        int endPos = NativeMethods.LastIndexOfADXString(template_strings[i], "}");
                        if (endPos >= 0 && i == lastBrace)
                          template_strings[i] = template_strings[i].Insert(endPos, ribbonSupportCode);
                      }
                    }
                    template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXExcelModule");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "Excel = Microsoft.Office.Interop.Excel");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "Excel._Application");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "ExcelApp");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "PowerPoint")) {
                    int startPos = NativeMethods.IndexOfADXString(template_strings[i], "public class");
                    if (startPos > 0)
                      template_strings[i] = template_strings[i].Insert(startPos, "[ComVisible(true)]\r\n\t");
                    if (!IsRibbonSupported(productGuid))
                      ribbonSupportCode = ribbonSupportCode.Replace("Office.IRibbonExtensibility", "ObroVik.VSTO.IRibbonExtensibility");
                    int endPos = NativeMethods.LastIndexOfADXString(template_strings[i], "}");
                    if (endPos >= 0 && i == lastBrace)
                      template_strings[i] = template_strings[i].Insert(endPos, ribbonSupportCode);
                    template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXPowerPointAddin");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "PowerPoint = Microsoft.Office.Interop.PowerPoint");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "PowerPoint._Application");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "PowerPointApp");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "Visio")) {
                    // Visio, InfoPath and MSProject modules get neither the ComVisible attribute
                    // nor ribbon code, only the placeholder values.
                    template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXVisioAddin");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "Visio = Microsoft.Office.Interop.Visio");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "Visio.Application");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "VisioApp");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "InfoPath")) {
                    template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXInfoPathAddin");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "InfoPath = Microsoft.Office.Interop.InfoPath");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "InfoPath._Application3");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "InfoPathApp");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "MSProject")) {
                    template_strings[i] = template_strings[i].Replace("%SAFE_BASECLASS%", "OBDELIXMSProjectAddin");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PIA%", "MSProject = Microsoft.Office.Interop.MSProject");
                    template_strings[i] = template_strings[i].Replace("%SAFE_APPCLASS%", "MSProject.Application");
                    template_strings[i] = template_strings[i].Replace("%SAFE_PROPERTY%", "ProjectApp");
                  }

                  // Connection code is added once, on the first piece, and it uses projectType as
                  // the host name and appStrGuid to tell an application class from an add-in. An
                  // exception thrown there stops rendering before any file is written.
                  if (i == 0)
                    AddConnectionCode(ADXProjectLang.CSharp, projectType, cleanNewItemName, appStrGuid);
                }
                else {
                  // The exception is caught below, shown as a warning, and the method returns an
                  // empty string.
                  throw new ADXUnknownAppTypeException("Unknown application type.");
                }

                break;

              // Outlook event and options-page templates: they take namespace, class, GUID and
              // ProgID placeholders, and are refused for document and template projects.
              case "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ":
              case "WIZARD_NAME = OUTLOOKITEMSEVENTSWIZ":
              case "WIZARD_NAME = OUTLOOKFOLDERSEVENTSWIZ":
              case "WIZARD_NAME = OUTLOOKITEMEVENTSWIZ":
                template_strings[i] = template_strings[i].Replace("%SAFE_NAMESPACE_NAME%", nameSpace);
                template_strings[i] = template_strings[i].Replace("%SAFE_CLASS_NAME%", cleanNewItemName);
                // A new GUID is generated for each piece. All occurrences within one piece share a
                // value.
                template_strings[i] = template_strings[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
                template_strings[i] = template_strings[i].Replace("%SAFE_PROGID%", projectName + "." + cleanNewItemName);
                // Non-Outlook hosts that are not listed below pass through with only the common
                // placeholders filled.
                if (GetExtension(this.projectItems.ContainingProject.FullName, ref fileExtension, ref projectType,
                  ref appStrGuid, ref productGuid, ref guidVersion)) {
                  if (NativeMethods.CompareADXStrings(fileExtension, "outlook")) {
                    if (NativeMethods.CompareADXStrings(templateName, "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ")) {
                      for (int k = 1; k <= this.projectItems.ContainingProject.Properties.Count; k++) {
                        if (NativeMethods.CompareADXStrings(this.projectItems.ContainingProject.Properties.Item(k).Name, "ComVisible")) {
                          // An options page needs the project's ComVisible property set to true.
                          // The first property with that name is set, and the loop then stops.
                          this.projectItems.ContainingProject.Properties.Item(k).Value = true;
                          break;
                        }
                      }
                    }
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "DOC")) {
                    throw new ADXUnknownAppTypeException("Unsupported project type.");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "DOT")) {
                    throw new ADXUnknownAppTypeException("Unsupported project type.");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "XLS")) {
                    throw new ADXUnknownAppTypeException("Unsupported project type.");
                  }
                  else if (NativeMethods.CompareADXStrings(fileExtension, "XLT")) {
                    throw new ADXUnknownAppTypeException("Unsupported project type.");
                  }
                }
                else {
                  throw new ADXUnknownAppTypeException("Unknown application type.");
                }

                break;

              // ClickOnce module template: it needs only a recognised host, then gets the
              // namespace and class name.
              case "WIZARD_NAME = ADXCLICKONCEMODULEWIZ":
                if (GetExtension(this.projectItems.ContainingProject.FullName, ref fileExtension, ref projectType,
                  ref appStrGuid, ref productGuid, ref guidVersion)) {
                  template_strings[i] = template_strings[i].Replace("%SAFE_NAMESPACE_NAME%", nameSpace);
                  template_strings[i] = template_strings[i].Replace("%SAFE_CLASS%", cleanNewItemName);
                }
                else {
                  throw new ADXUnknownAppTypeException("Unknown application type.");
                }
                break;
            }
          }

          // FileMode.Create overwrites an existing file of the same name in destdir.
          dummy = new System.IO.FileStream(System.IO.Path.Combine(destdir, newItemName),
            System.IO.FileMode.Create, System.IO.FileAccess.Write);
          sw = new System.IO.StreamWriter(dummy);
          // WriteLine restores a line break for each piece split off above.
          for (int k = 0; k < template_strings.Length; k++) {
            sw.WriteLine(template_strings[k]);
          }
          
          sw.Close();
          dummy.Close();
          // The returned path is the same destdir and newItemName combination the file was written
          // to.
          return System.IO.Path.Combine(destdir, newItemName);
        }
        else {
          NativeMethods.ReleaseComObject(adxTemplateGen);
        }
      }
      catch (ADXUnknownAppTypeException e1) {
        // Unsupported or unknown hosts are shown as a warning box using the exception's message
        // and source. Other exceptions go to DoError.
        System.Windows.Forms.MessageBox.Show(e1.Message, e1.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        if (adxTemplateGen != null) NativeMethods.ReleaseComObject(adxTemplateGen);
        if (sw != null) sw.Close();
        if (dummy != null) dummy.Close();
      }
      catch (System.Exception e1) {
        // Both handlers release the generator, close the writer and the stream when they were
        // created, and fall through to return an empty string.
        NativeMethods.DoError(this, e1);
        if (adxTemplateGen != null) NativeMethods.ReleaseComObject(adxTemplateGen);
        if (sw != null) sw.Close();
        if (dummy != null) dummy.Close();
      }

      return string.Empty;
    }

    /// <summary>
    /// Renders a template for the second language and returns the written path, or an empty string
    /// on error. Pieces are separated by '^' instead of apostrophes. Only the Outlook templates get
    /// placeholders filled; templates with other names are written unchanged.
    /// </summary>
    string RenderTemplateChrome(int template, string templateName, string newItemName, string destdir, string projectName,
      bool shimed, string sdkRoot, string vsVersion, object[] parameters) {
      System.IO.FileStream dummy = null;
      System.IO.StreamWriter sw = null;
      object adxTemplateGen = null;
      try {
        // Template retrieval works the same way as in RenderTemplateCSharp: the generator is
        // created by ProgID and GetTemplate is called through reflection.
        adxTemplateGen = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTOUtils.TemplateGenerator");

        string nameSpace = projectName;
        for (int k = 1; k <= this.projectItems.ContainingProject.Properties.Count; k++) {
          if (NativeMethods.CompareADXStrings(this.projectItems.ContainingProject.Properties.Item(k).Name, "DefaultNamespace")) {
            nameSpace = (string)this.projectItems.ContainingProject.Properties.Item(k).Value;
            break;
          }
        }

        // Every extension is removed, not just the last one. For example, "Form1.Designer.pas"
        // becomes "Form1.Designer" and then "Form1".
        string cleanNewItemName = newItemName;
        // The loop ends because each pass removes at least one dot. A name such as ".x" becomes an
        // empty string.
        while (cleanNewItemName.IndexOf('.') != -1)
          cleanNewItemName = System.IO.Path.GetFileNameWithoutExtension(cleanNewItemName);

        string[] template_strings = System.Convert.ToString(adxTemplateGen.GetType().InvokeMember("GetTemplate",
          System.Reflection.BindingFlags.InvokeMethod, null, adxTemplateGen, new object[] { template })).Split(new char[] { '^' });

        if (template_strings.Length > 0) {
          string fileExtension = string.Empty;
          string projectType = string.Empty;
          string appStrGuid = string.Empty;
          string productGuid = string.Empty;
          string guidVersion = string.Empty;

          for (int i = 0; i < template_strings.Length; i++) {
            // No host detection is done here, so the module wizards and connection code of the C#
            // path do not apply.
            switch (templateName) {
              case "WIZARD_NAME = OUTLOOKOPTIONSPAGEWIZ":
              case "WIZARD_NAME = OUTLOOKITEMSEVENTSWIZ":
              case "WIZARD_NAME = OUTLOOKFOLDERSEVENTSWIZ":
              case "WIZARD_NAME = OUTLOOKITEMEVENTSWIZ":
              case "WIZARD_NAME = OUTLOOKFORMREGIONWIZ":
                template_strings[i] = template_strings[i].Replace("%SAFE_NAMESPACE_NAME%", nameSpace);
                template_strings[i] = template_strings[i].Replace("%SAFE_CLASS_NAME%", cleanNewItemName);
                break;
            }
          }

          // The output is written in the same way as in the C# path, one line per piece,
          // overwriting any existing file.
          dummy = new System.IO.FileStream(System.IO.Path.Combine(destdir, newItemName),
            System.IO.FileMode.Create, System.IO.FileAccess.Write);
          sw = new System.IO.StreamWriter(dummy);
          for (int k = 0; k < template_strings.Length; k++) {
            sw.WriteLine(template_strings[k]);
          }

          sw.Close();
          dummy.Close();
          return System.IO.Path.Combine(destdir, newItemName);
        }
        else {
          NativeMethods.ReleaseComObject(adxTemplateGen);
        }
      }
      catch (ADXUnknownAppTypeException e1) {
        System.Windows.Forms.MessageBox.Show(e1.Message, e1.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        if (adxTemplateGen != null) NativeMethods.ReleaseComObject(adxTemplateGen);
        if (sw != null) sw.Close();
        if (dummy != null) dummy.Close();
      }
      catch (System.Exception e1) {
        NativeMethods.DoError(this, e1);
        if (adxTemplateGen != null) NativeMethods.ReleaseComObject(adxTemplateGen);
        if (sw != null) sw.Close();
        if (dummy != null) dummy.Close();
      }

      return string.Empty;
    }

    /// <summary>
    /// Treats a language as installed when its registry key under the given Visual Studio version
    /// has a ProjectTemplatesDir or ItemTemplatesDir value that names an existing directory.
    /// </summary>
    bool IsLanguageInstalled(string vsVersion, string language) {
      // The key is opened read-only from LocalMachine, and the using block disposes the wrapper on
      // every return.
      using (ADXRegistry adxReg = ADXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\" + language,
        false)) {
        if (adxReg.CurrentKey != null) {
          // A missing value defaults to an empty string, and Directory.Exists returns false for
          // it, so the second value is then checked.
          string adxValue = (string)adxReg.CurrentKey.GetValue("ProjectTemplatesDir", string.Empty);
          if (System.IO.Directory.Exists(adxValue)) return true;
          adxValue = (string)adxReg.CurrentKey.GetValue("ItemTemplatesDir", string.Empty);
          if (System.IO.Directory.Exists(adxValue)) return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Writes each string as its own line, replacing any existing file. Errors are reported through
    /// DoError and are not rethrown.
    /// </summary>
    void WriteStrings(string fileName, string[] strings) {
      System.IO.FileStream dummy = null;
      System.IO.StreamWriter sw = null;
      try {
        dummy = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
        sw = new System.IO.StreamWriter(dummy);
        for (int i = 0; i < strings.Length; i++) {
          sw.WriteLine(strings[i]);
        }

        sw.Close();
        dummy.Close();
      }
      catch (System.Exception e) {
        // The writer is closed before the stream, the same order as on success.
        if (sw != null) sw.Close();
        if (dummy != null) dummy.Close();
        NativeMethods.DoError(this, e);
      }
    }

    /// <summary>
    /// Runs the File.SaveAll command only when it exists and is currently available. A failed
    /// lookup is ignored.
    /// </summary>
    void SaveSolution() {
      EnvDTE.Command adxCommand = null;
      try {
        // Commands.Item throws for an unknown name, so the lookup is wrapped and adxCommand stays
        // null.
        adxCommand = this.application.Commands.Item("File.SaveAll", -1);
      }
      catch {
      }
      if (adxCommand != null) {
        if (adxCommand.IsAvailable) {
          this.application.ExecuteCommand("File.SaveAll", "");
        }
      }
    }

    /// <summary>
    /// Builds the full path of the project's output file from the FULLPATH and OUTPUTFILENAME
    /// properties and the active configuration's OutputPath. Project kinds other than the three
    /// listed throw.
    /// </summary>
    string GetPrimaryOutput(EnvDTE.Project project, EnvDTE.SolutionBuild solutionBuild) {
      string result = string.Empty;
      EnvDTE.Property adxProp = null;
      string projectPath = string.Empty;
      string projectOutputFilename = string.Empty;
      // project.Kind is upper-cased before matching, so the GUID case values match regardless of
      // case.
      switch (NativeMethods.ToUpperADXString(project.Kind)) {
        case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}":
        case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}":
        case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}":
          // All properties are scanned. If a name occurs more than once, the last value wins, and
          // a missing property leaves its value empty.
          for (int i = 1; i <= project.Properties.Count; i++) {
            adxProp = project.Properties.Item(i);
            if (NativeMethods.CompareADXStrings(adxProp.Name, "FULLPATH"))
              projectPath = (string)adxProp.Value;
            else if (NativeMethods.CompareADXStrings(adxProp.Name, "OUTPUTFILENAME"))
              projectOutputFilename = (string)adxProp.Value;
          }

          EnvDTE.Configuration config = project.ConfigurationManager.ActiveConfiguration;
          // The output path comes from the active configuration only, so it follows whichever
          // configuration is selected when this is called.
          string path = System.Convert.ToString(config.Properties.Item("OutputPath").Value);
          if (path != string.Empty) {
            // A rooted OutputPath is used as is. For example, OutputPath "bin\Debug\" under
            // FULLPATH "C:\P\" with file "A.dll" resolves to "C:\P\bin\Debug\A.dll".
            if (System.IO.Path.IsPathRooted(path)) {
              result = System.IO.Path.Combine(path, projectOutputFilename);
            }
            else {
              // GetFullPath normalises relative segments such as ".." in the combined path.
              result = System.IO.Path.GetFullPath(System.IO.Path.Combine(projectPath, path));
              result = System.IO.Path.Combine(result, projectOutputFilename);
            }
          }
          else
            result = System.IO.Path.Combine(projectPath, projectOutputFilename);
          break;

        default:
          // Only the three project kinds above are handled. Any other kind throws, and this method
          // does not catch the exception.
          throw new System.Exception("Unsupported project type.");
      }

      return result;
    }
    #endregion
    #endregion
  }
}
