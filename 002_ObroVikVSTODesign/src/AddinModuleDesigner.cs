/*
 * Design-time designer for an add-in module component. It builds the designer verbs that add
 * command bars, menus, ribbon parts and registry-listed plugin components, and it polices edits
 * made on the design surface. Verb handlers resolve a type, create it inside a designer
 * transaction through IDesignerHost, then select it. Handlers hooked to IComponentChangeService in
 * Initialize reject clashing adds and changes beforehand and repair image indexes, tags and ribbon
 * settings afterwards; Dispose unhooks them. Scan methods find the hosting DTE object through the
 * Running Object Table and walk the active project's code model to fill a ListBox with matching
 * classes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Reflection.Emit;
using EnvDTE;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing.Design;

namespace ObroVik.VSTO.Design
{
    /// <summary>
    /// Hidden from COM. Initialize must run before any change event arrives, because every handler
    /// reads the module reference taken there and scans that module's container. Verbs fills the
    /// plugin command table that OnVerbCommandsEx later reads by verb text.
    /// </summary>
    [ComVisible(false)]
    public class AddinModuleDesigner: ComponentDocumentDesigner
    {
        private enum vsCMElement
        {
            vsCMElementClass = 1,
            vsCMElementFunction = 2,
            vsCMElementVariable = 3,
            vsCMElementProperty = 4,
            vsCMElementNamespace = 5,
            vsCMElementParameter = 6,
            vsCMElementAttribute = 7,
            vsCMElementInterface = 8,
            vsCMElementDelegate = 9,
            vsCMElementEnum = 10,
            vsCMElementStruct = 11,
            vsCMElementUnion = 12,
            vsCMElementLocalDeclStmt = 13,
            vsCMElementFunctionInvokeStmt = 14,
            vsCMElementPropertySetStmt = 15,
            vsCMElementAssignmentStmt = 16,
            vsCMElementInheritsStmt = 17,
            vsCMElementImplementsStmt = 18,
            vsCMElementOptionStmt = 19,
            vsCMElementVBAttributeStmt = 20,
            vsCMElementVBAttributeGroup = 21,
            vsCMElementEventsDeclaration = 22,
            vsCMElementUDTDecl = 23,
            vsCMElementDeclareDecl = 24,
            vsCMElementDefineStmt = 25,
            vsCMElementTypeDef = 26,
            vsCMElementIncludeStmt = 27,
            vsCMElementUsingStmt = 28,
            vsCMElementMacro = 29,
            vsCMElementMap = 30,
            vsCMElementIDLImport = 31,
            vsCMElementIDLImportLib = 32,
            vsCMElementIDLCoClass = 33,
            vsCMElementIDLLibrary = 34,
            vsCMElementImportStmt = 35,
            vsCMElementMapEntry = 36,
            vsCMElementVCBase = 37,
            vsCMElementEvent = 38,
            vsCMElementModule = 39,
            vsCMElementOther = 0,
        }

        private enum vsCMAccess
        {
            vsCMAccessPublic = 1,
            vsCMAccessPrivate = 2,
            vsCMAccessProject = 4,
            vsCMAccessProtected = 8,
            vsCMAccessProjectOrProtected = vsCMAccessProject | vsCMAccessProtected,
            vsCMAccessAssemblyOrFamily = 64,
            vsCMAccessDefault = 32,
            vsCMAccessWithEvents = 128, 
        }

        /// <summary>
        /// The module component being designed, set in Initialize by an as cast. The change
        /// handlers and SetRibbonDefault test its concrete type, and its Container supplies the
        /// sibling components they scan.
        /// </summary>
        OBDELIXAddinModule instance;
        /// <summary>
        /// Kept so Dispose can detach the same handlers that Initialize attached. It stays null
        /// when the host offers no such service, and then neither method touches the events.
        /// </summary>
        IComponentChangeService iComponentChangeService = null;
        Guid regMenuGroup;
        /// <summary>
        /// Built once by the Verbs getter and reused afterwards; Initialize edits the enabled and
        /// visible flags of its built-in entries in place.
        /// </summary>
        DesignerVerbCollection verbCollection = null;
        /// <summary>
        /// Holds whatever GetDTE matched last. GetDTE overwrites it on a match or on a rejected
        /// solution moniker, so its value can change between calls.
        /// </summary>
        object dteObj = null;
        /// <summary>
        /// Reentrancy guard for ComponentPropertyChanged. It is set while that handler itself
        /// writes Ribbons or Tag values, so the change events raised by those writes are not
        /// processed a second time.
        /// </summary>
        bool locked = false;
        /// <summary>
        /// Plugin commands read from the registry by Verbs, keyed by command name, with values of
        /// the form "assembly:type". Because it is a SortedList, the keys come back in ascending
        /// order, and that order fixes the order of the plugin verbs.
        /// </summary>
        SortedList commands = null;
        // *************************************************
        public AddinModuleDesigner()
        {
        }
        // *************************************************
        public object DTEObj
        {
            // Only GetDTE sets the value behind this getter, so it is null before the first
            // lookup.
            get
            {
                return dteObj;
            }
        }
        // *************************************************
        void GetDTE()
        {
            // Finds the automation object of the Visual Studio instance that hosts this designer
            // by walking the Running Object Table. A moniker named "!VisualStudio.DTE" whose
            // display name ends with the current process id is taken at once. Otherwise a moniker
            // for a .sln file is bound, and its Parent's MainWindow.HWnd is compared with the main
            // window of this process; on a match that Parent becomes the result. If no moniker
            // matches, dteObj keeps its earlier value unless a rejected solution moniker reset it
            // to null.
            IntPtr fetched = IntPtr.Zero;
            IRunningObjectTable rot;
            IEnumMoniker enumMoniker;

            Win32.GetRunningObjectTable(0, out rot);
            rot.EnumRunning(out enumMoniker);
            enumMoniker.Reset();

            IBindCtx bindCtx;
            string name;

            // The process id is kept as text here for the EndsWith test on display names. For
            // example, with id 4120 a DTE moniker must end with "4120" to be taken.
            string processId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            int parentProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
            // The handle returned for this process is the value that each solution's
            // MainWindow.HWnd must equal.
            int parentMainHWnd = (int)MainWindowFinder.Find(parentProcessId);
            // A one-element buffer. Next fills monikers[0] one entry at a time and returns 0 while
            // it still fetched an item, so the loop ends once the table is exhausted.
            IMoniker[] monikers = new IMoniker[1];

            while (enumMoniker.Next(1, monikers, fetched) == 0)
            {
                // A fresh bind context is created for each moniker, because GetDisplayName needs
                // one to produce the name tested below.
                Win32.CreateBindCtx(0, out bindCtx);
                monikers[0].GetDisplayName(bindCtx, null, out name);
                if (name.StartsWith("!VisualStudio.DTE") && name.EndsWith(processId))
                {
                    // The DTE object is taken directly, and the method returns at once without
                    // looking at any remaining monikers.
                    rot.GetObject(monikers[0], out dteObj);
                    return;
                }
                else if (Path.HasExtension(name) && Globals.CompareADXStrings(Path.GetExtension(name),".sln"))
                {
                    rot.GetObject(monikers[0], out dteObj);
                    object _parent, mainWindow;
                    int mainHwnd;
                    // Parent, MainWindow and HWnd are read late-bound through InvokeMember, so
                    // this path needs no compile-time DTE types. A failure in any of these calls
                    // propagates to the caller of GetDTE.
                    _parent = dteObj.GetType().InvokeMember("Parent",
                    BindingFlags.GetProperty, null,
                    dteObj, null);
                    mainWindow  = _parent.GetType().InvokeMember("MainWindow",
                    BindingFlags.GetProperty, null,
                    _parent, null);
                    mainHwnd = Convert.ToInt32(mainWindow.GetType().InvokeMember("HWnd",
                    BindingFlags.GetProperty, null,
                    mainWindow, null));
                    // On a match the Parent is stored, not the bound solution object, so callers
                    // always receive the same kind of object that the DTE moniker path yields.
                    if (parentMainHWnd == mainHwnd)
                    {
                        dteObj = _parent;
                        return;
                    }
                    // The rejected solution object is cleared so it is not left behind as the
                    // result; the loop then moves on to the next moniker.
                    dteObj = null;
                }
            }
        }
        // *************************************************
        bool ProcessBases(CodeClass classObj, Type baseType)
        {
            // Reports whether classObj derives from baseType by walking its Bases in the code
            // model. Each class-like base name is normalised and resolved with Type.GetType,
            // case-insensitively and without throwing. A resolved type equal to baseType or a
            // subclass of it ends the search with true. A base that does not resolve, or that
            // resolves to an unrelated type, is searched recursively through its own CodeClass.
            // Any exception, including a null classObj on a recursive call, is swallowed and gives
            // false.
            Type _type;
            string tName;
            CodeElement element = null;
            CodeElements elements = null;
            try
            {   
                elements = classObj.Bases;
                // Code model collections are indexed from 1 to Count, not from 0.
                for (int index = 1; index <= elements.Count; index++)
                {
                    element = elements.Item(index);
                    if (element.Kind == EnvDTE.vsCMElement.vsCMElementClass ||
                        element.Kind == EnvDTE.vsCMElement.vsCMElementVCBase)
                    {
                        tName = element.FullName;
                        // Member separators written as "::" are turned into dots so Type.GetType
                        // can parse the name. A name with no dot is assumed to live in the
                        // ObroVik.VSTO namespace.
                        tName = tName.Replace("::", ".");
                        if (tName.IndexOf(".") == -1)
                        {
                            tName = "ObroVik.VSTO." + tName;
                        }
                        // Without an assembly-qualified name, Type.GetType looks only in the
                        // calling assembly and mscorlib. Bases defined elsewhere therefore come
                        // back null and are followed through the code model in the branch below
                        // instead.
                        _type = Type.GetType(tName, false, true);
                        if (_type != null)
                        {
                            if (_type.IsSubclassOf(baseType) ||
                                _type.Equals(baseType) )
                            {
                                return true;
                            }
                            else if (ProcessBases(element as CodeClass, baseType))
                            {
                                return true;
                            }
                        }
                        else if (ProcessBases(element as CodeClass, baseType))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }
        // *************************************************
        void ProcessClass(CodeClass _class, ListBox listBox, Type baseType, bool asProgId)
        {
            // Adds at most one entry to listBox for a class that derives from baseType. The entry
            // is the class's full name, or, when asProgId is set, the value of its first
            // ProgIdAttribute. A class that fails ProcessBases adds nothing, and with asProgId a
            // class without that attribute adds nothing either.
            string declid;
            CodeAttribute attr = null;
            CodeElements attrs = null;
            EnvDTE.vsCMAccess vsAccess = _class.Access;
            if (!ProcessBases(_class, baseType))
            {
                return;
            }
            if (asProgId)
            {
                attrs = _class.Attributes;
                for (int i = 1; i <= attrs.Count; i++)
                {
                    attr = attrs.Item(i) as CodeAttribute;
                    if (Globals.CompareADXStrings(attr.FullName.Replace("::", "."), "System.Runtime.InteropServices.ProgIdAttribute"))
                    {
                        declid = attr.Value;
                        // The attribute value arrives with its double quotes, so a value of
                        // My.Page enclosed in quotes becomes My.Page once every quote character is
                        // stripped.
                        declid = declid.Replace("\"", String.Empty);
                        listBox.Items.Add(declid);
                        break;
                    }
                }
            }
            else
            {
                string className = _class.FullName;
                listBox.Items.Add(className);
            }
        }
        // *************************************************
        void ProcessNamespace(CodeNamespace _namespace, ListBox listBox, Type baseType, bool asProgId)
        {
            // Visits a namespace's direct members. Classes go to ProcessClass and nested
            // namespaces are walked recursively. Other member kinds are skipped, and classes
            // nested inside classes are never reached.
            CodeElements elements = null;
            CodeElement member = null;
            EnvDTE.vsCMElement vsElementKind;
            elements = _namespace.Members;
            for (int index = 1; index <= elements.Count; index++)
            {
                member = elements.Item(index);
                vsElementKind = member.Kind;
                switch (vsElementKind)
                {
                    case EnvDTE.vsCMElement.vsCMElementClass:
                        ProcessClass(member as CodeClass, listBox, baseType, asProgId);
                        break;
                    case EnvDTE.vsCMElement.vsCMElementNamespace:
                        ProcessNamespace(member as CodeNamespace, listBox, baseType, asProgId);
                        break;
                }
            }
        }
        // *************************************************
        void ProcessItems(ProjectItems rootObj, ListBox listBox, Type baseType, bool asProgId)
        {
            // Walks project items depth-first. For an item with a FileCodeModel, its top-level
            // classes and namespaces are handed on. An item without one, such as a folder, is
            // entered recursively through its ProjectItems. Items that do have a code model are
            // not entered, so their child items are not scanned.
            int iIndex, jIndex;
            FileCodeModel  model = null;
            ProjectItem projectItem = null;
            CodeElement element = null;
            CodeElements lElements = null;
            ProjectItems lItems = null;
            EnvDTE.vsCMElement vsElementKind;

            lItems = rootObj;
            for (iIndex = 1; iIndex <= lItems.Count; iIndex++)
            {
                projectItem = lItems.Item(iIndex);
                model = projectItem.FileCodeModel;
                if (model != null)
                {
                    lElements = model.CodeElements;
                    for (jIndex = 1; jIndex <= lElements.Count; jIndex++)
                    {
                        element = lElements.Item(jIndex);
                        vsElementKind = element.Kind;
                        switch (vsElementKind)
                        {
                            case EnvDTE.vsCMElement.vsCMElementClass:
                                ProcessClass(element as CodeClass, listBox, baseType, asProgId);
                                break;
                            case EnvDTE.vsCMElement.vsCMElementNamespace:
                                ProcessNamespace(element as CodeNamespace, listBox, baseType, asProgId);
                                break;
                        }
                    }
                }
                else
                {
                    ProcessItems(projectItem.ProjectItems, listBox, baseType, asProgId);
                }
            }
        }
        // *************************************************
        void FindRGSFiles(Project rootObj, ListBox listBox)
        {
            // *********
            ProjectItems pis = null;
            pis = rootObj.ProjectItems;
            for (int iIndex = 1; iIndex <= pis.Count; iIndex++)
            {
                pis.Item(iIndex);

            }
            // *********
        }
        // *************************************************
        public void ScanShimProjects(ListBox listBox)
        {
            // Takes the name of the first active project as the add-in name. It then visits each
            // solution project whose name contains that name and also contains "Shim" past the
            // first position, as tested through IndexOfADXString. It throws ApplicationException
            // when GetDTE finds no instance, and returns at once with the list untouched when no
            // project is active.
            Project lProject = null;
            Projects lProjects = null;
            Solution lSolution = null;

            // *************
            GetDTE();
            if (DTEObj == null)
            {
                throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
            }            
            // *************
            System.Array activeSolutionProjects =
                DTEObj.GetType().InvokeMember("ActiveSolutionProjects",
                BindingFlags.GetProperty, null,
                DTEObj, null) as System.Array;
            if (activeSolutionProjects.Length == 0)
            {
                return;
            }
            // *************
            try
            {
                // BeginUpdate is paired with EndUpdate in the finally block, so the ListBox
                // resumes painting even if a COM call throws partway through.
                listBox.BeginUpdate();
                lProject = activeSolutionProjects.GetValue(0) as Project;
                string addinName = lProject.Name;
                lSolution = DTEObj.GetType().InvokeMember("Solution",
                BindingFlags.GetProperty, null,
                DTEObj, null) as Solution;
                lProjects =  lSolution.Projects;
                // Every project in the solution is tested, including the active one, as long as
                // its name passes both tests.
                for (int iIndex = 1; iIndex <= lProjects.Count; iIndex++)
                {
                    lProject = lProjects.Item(iIndex);
                    if (Globals.IndexOfADXString(lProject.Name, addinName) >= 0 &&
                        Globals.IndexOfADXString(lProject.Name, "Shim") > 0)
                    {
                        FindRGSFiles(lProject, listBox);
                    }
                }
            }
            // *************
            finally
            {
                listBox.EndUpdate();
            }
            // *************
        }
        // *************************************************
        public void ScanOlPropertyPages(ListBox listBox)
        {
            // Follows the same steps as the other scan methods: refresh the DTE object, throw
            // ApplicationException if there is none, return with the list untouched when no
            // project is active, and otherwise scan only the first active project.
            Project lProject = null;

            // *************
            GetDTE();
            if (DTEObj == null)
            {
                throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
            }            
            // *************
            System.Array activeSolutionProjects =
                DTEObj.GetType().InvokeMember("ActiveSolutionProjects",
                BindingFlags.GetProperty, null,
                DTEObj, null) as System.Array;
            if (activeSolutionProjects.Length == 0)
            {
                return;
            }
            // *************
            try
            {
                // This lists classes of the active project that derive from
                // OBDELIXOlPropertyPage, by full name.
                lProject = activeSolutionProjects.GetValue(0) as Project;
                listBox.BeginUpdate();
                ProcessItems(lProject.ProjectItems, listBox, typeof(OBDELIXOlPropertyPage), false);
             }
            // *************
            finally
            {
                listBox.EndUpdate();
            }
            // *************
        }
        // *************************************************
        public void ScanActionPaneControls(ListBox listBox)
        {
            // Lists, by full name, the classes of the first active project whose base chain
            // reaches System.Windows.Forms.Control according to ProcessBases. Forms and user
            // controls qualify as well, since both are subclasses of Control.
            Project lProject = null;

            // *************
            GetDTE();
            if (DTEObj == null)
            {
                throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
            }            
            // *************
            System.Array activeSolutionProjects =
                DTEObj.GetType().InvokeMember("ActiveSolutionProjects",
                BindingFlags.GetProperty, null,
                DTEObj, null) as System.Array;
            if (activeSolutionProjects.Length == 0)
            {
                return;
            }
            // *************
            try
            {
                lProject = activeSolutionProjects.GetValue(0) as Project;
                listBox.BeginUpdate();
                ProcessItems(lProject.ProjectItems, listBox, typeof(Control), false);
            }
            // *************
            finally
            {
                listBox.EndUpdate();
            }
            // *************
        }
        // *************************************************
        public void ScanTaskPanes(ListBox listBox)
        {
            // Works like ScanActionPaneControls but with UserControl as the base, so only classes
            // whose base chain reaches UserControl are listed; a class deriving directly from
            // Control is left out.
            Project lProject = null;

            // *************
            GetDTE();
            if (DTEObj == null)
            {
                throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
            }            
            // *************
            System.Array activeSolutionProjects =
                DTEObj.GetType().InvokeMember("ActiveSolutionProjects",
                BindingFlags.GetProperty, null,
                DTEObj, null) as System.Array;
            if (activeSolutionProjects.Length == 0)
            {
                return;
            }
            // *************
            try
            {
                lProject = activeSolutionProjects.GetValue(0) as Project;
                listBox.BeginUpdate();
                ProcessItems(lProject.ProjectItems, listBox, typeof(UserControl), false);
            }
            // *************
            finally
            {
                listBox.EndUpdate();
            }
            // *************
        }
        // *************************************************
        public object GetActiveProject()
        {
            // Returns the first entry of ActiveSolutionProjects as a plain object, or null when no
            // project is active. It throws ApplicationException when no hosting DTE is found. Each
            // call runs GetDTE again, so the result reflects the current state of the Running
            // Object Table.
            GetDTE();
            if (DTEObj == null)
            {
                throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
            }            
            // *************
            System.Array activeSolutionProjects =
                DTEObj.GetType().InvokeMember("ActiveSolutionProjects",
                BindingFlags.GetProperty, null,
                DTEObj, null) as System.Array;
            if (activeSolutionProjects.Length == 0)
            {
                return null;
            }
            // *************
            return activeSolutionProjects.GetValue(0);
        }
        // *************************************************
        public override System.ComponentModel.Design.DesignerVerbCollection Verbs
        {

            get
            {
                // Built on first read and cached. The layout is fixed: fourteen built-in verbs at
                // indexes 0 to 13, one verb per plugin command from index 14 on, and About in the
                // last slot. basicCount is 15 because it counts those fourteen plus About. With
                // two plugin commands the array holds 17 verbs: plugins at 14 and 15, About at 16.
                if (verbCollection == null)
                {
                    const int basicCount = 15;
                    // commands is created before the try block, so it is never null when the array
                    // length is computed, even if the registry read fails at once.
                    commands = new SortedList();
                    string serial, key;
                    OBDELIXRegistry path;
                    string plugPath, vs2005Commands;
                    string[] subKeyNames, cmdKeyNames;
                    int i, j;
                    OBDELIXRegistry ldKey, lcKey;
                    try
                    {
                        // Each subkey under this key is one plugin. The default value of its
                        // "VS2005 Commands" subkey is later used as an assembly name. Each subkey
                        // below that is one command, whose default value is a type name. For
                        // example, assembly "Plug.Asm" and a command "Foo" with value
                        // "Plug.Asm.FooCmd" give commands["Foo"] = "Plug.Asm:Plug.Asm.FooCmd".
                        serial = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 for VSTO\Plugins";
                        path = OBDELIXRegistry.LocalMachine.OpenKey(serial, false);
                        try
                        {
                            if (path.CurrentKey != null)
                            {
                                subKeyNames = path.CurrentKey.GetSubKeyNames();
                                for (i = 0; i < subKeyNames.Length; i++)
                                {
                                    // Every key that is opened is disposed in its own finally
                                    // block, innermost first, so a failure partway through still
                                    // releases the keys already opened.
                                    ldKey = OBDELIXRegistry.OpenSubKey(path, subKeyNames[i], false);
                                    try
                                    {
                                        if (ldKey.CurrentKey != null)
                                        {
                                            lcKey = OBDELIXRegistry.OpenSubKey(ldKey, "VS2005 Commands", false);
                                            try
                                            {
                                                if (lcKey.CurrentKey != null)
                                                {
                                                    plugPath = (string)lcKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                                    cmdKeyNames = lcKey.CurrentKey.GetSubKeyNames();
                                                    for (j = 0; j < cmdKeyNames.Length; j++)
                                                    {
                                                        OBDELIXRegistry lcSub = OBDELIXRegistry.OpenSubKey(lcKey, cmdKeyNames[j], false);
                                                        try
                                                        {
                                                            if (lcSub.CurrentKey != null)
                                                            {
                                                                vs2005Commands = (string)lcSub.CurrentKey.GetValue("", string.Empty);
                                                                // Commands with an empty default value are skipped.
                                                                // A command name that appears again under a later
                                                                // plugin overwrites the earlier entry, because the
                                                                // indexer assigns rather than adds.
                                                                if (vs2005Commands != string.Empty)
                                                                {
                                                                    commands[cmdKeyNames[j]] = plugPath + ":" + vs2005Commands;
                                                                }
                                                            }
                                                        }
                                                        finally
                                                        {
                                                            if (lcSub != null)
                                                            {
                                                                ((IDisposable)lcSub).Dispose();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                if (lcKey != null)
                                                {
                                                    ((IDisposable)lcKey).Dispose();
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        if (ldKey != null)
                                        {
                                            ((IDisposable)ldKey).Dispose();
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (path != null)
                            {
                                ((IDisposable)path).Dispose();
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Any registry failure above is swallowed, and the commands read so far are
                    // kept; the verb list is always built, in the worst case with the built-in
                    // verbs and About only.
                    DesignerVerb[] verbs = new DesignerVerb[basicCount + commands.GetKeyList().Count];
                    verbs[0] = new DesignerVerb("Add CommandBar", new EventHandler(OnVerbAddCommandBar));
                    verbs[1] = new DesignerVerb("Add Main Menu", new EventHandler(OnVerbAddMainMenu));
                    verbs[2] = new DesignerVerb("Add Context Menu", new EventHandler(OnVerbAddContextMenu));
                    verbs[3] = new DesignerVerb("Add Explorer CommandBar", new EventHandler(OnVerbAddOlExplorerCommandBar));
                    verbs[4] = new DesignerVerb("Add Explorer Main Menu", new EventHandler(OnVerbAddOlExplorerMainMenu));
                    verbs[5] = new DesignerVerb("Add Inspector CommandBar", new EventHandler(OnVerbAddOlInspectorCommandBar));
                    verbs[6] = new DesignerVerb("Add Inspector Main Menu", new EventHandler(OnVerbAddOlInspectorMainMenu));
                    verbs[7] = new DesignerVerb("Add Built-in Control Connector", new EventHandler(OnVerbAddBuiltInControl));
                    verbs[8] = new DesignerVerb("Add Keyboard Shortcut", new EventHandler(OnVerbAddShortcut));
                    verbs[9] = new DesignerVerb("Add Outlook Bar Shortcut Manager", new EventHandler(OnVerbAddOlShortcut));

                    verbs[10] = new DesignerVerb("Add Ribbon Tab", new EventHandler(OnVerbAddRibbonTab));
                    verbs[11] = new DesignerVerb("Add Ribbon Command", new EventHandler(OnVerbAddRibbonCommand));
                    verbs[12] = new DesignerVerb("Add Ribbon Quick Access Toolbar", new EventHandler(OnVerbAddRibbonQAT));
                    verbs[13] = new DesignerVerb("Add Ribbon Office Menu", new EventHandler(OnVerbAddRibbonOfficeMenu));

                    // The key list is sorted, so plugin verbs appear in ascending name order. All
                    // of them share OnVerbCommandsEx, which tells them apart by the verb's Text.
                    for (int i1 = 0; i1 < commands.GetKeyList().Count; i1++)
                    {
                        verbs[14 + i1] = new DesignerVerb((string)commands.GetKeyList()[i1], new EventHandler(OnVerbCommandsEx));
                    }
                    // About is written to the final slot, which is index 14 when there are no
                    // plugin commands.
                    verbs[verbs.Length - 1] = new DesignerVerb("About...", new EventHandler(OnVerbAbout));
                    verbCollection = new DesignerVerbCollection(verbs);
                }
                return verbCollection;
            }
        }
        // *************************************************
        private void addKeyword(object sender, EventArgs e)
        {
            IHelpService helpService = (IHelpService)Component.Site.GetService(typeof(IHelpService));
            helpService.AddContextAttribute("keyword", "IHelpService interface", HelpKeywordType.F1Keyword);
            helpService.ShowHelpFromKeyword("IHelpService interface");
        }
        // *************************************************
        private void removeKeyword(object sender, EventArgs e)
        {
            IHelpService helpService = (IHelpService)Component.Site.GetService(typeof(IHelpService));
            helpService.RemoveContextAttribute("keyword", "IHelpService interface");
        }
        // *************************************************
        public override void Initialize(IComponent component)
        {
            // base.Initialize runs first so that the designer holds its component and the
            // GetService lookups below can be answered.
            base.Initialize(component);
            regMenuGroup = System.Guid.NewGuid();
            instance = component as OBDELIXAddinModule;
            // Verbs are enabled or hidden by what the module supports; Verbs builds the list.
            // Indexes 0 to 13 follow the order they were built in Verbs. Index 8, the shortcut
            // verb, is never changed here.
            if (Verbs != null)
            {
                // Each Enabled flag is copied into Visible, so a verb the module does not support
                // is hidden rather than greyed out. Context Menu uses the same CanAddCommandBar
                // check as Add CommandBar. The explorer command bar, explorer main menu and
                // shortcut manager verbs share CanAddExplorerBar. All four ribbon verbs share
                // CanAddRibbons. Plugin verbs and About keep their default state.
                verbCollection[0].Enabled = instance.CanAddCommandBar();
                verbCollection[0].Visible = verbCollection[0].Enabled;

                verbCollection[1].Enabled = instance.CanAddMainMenu();
                verbCollection[1].Visible = verbCollection[1].Enabled;

                verbCollection[2].Enabled = instance.CanAddCommandBar();
                verbCollection[2].Visible = verbCollection[2].Enabled;

                verbCollection[3].Enabled = instance.CanAddExplorerBar();
                verbCollection[3].Visible = verbCollection[3].Enabled;

                verbCollection[4].Enabled = instance.CanAddExplorerBar();
                verbCollection[4].Visible = verbCollection[4].Enabled;

                verbCollection[5].Enabled = instance.CanAddInspectorBar();
                verbCollection[5].Visible = verbCollection[5].Enabled;

                verbCollection[6].Enabled = instance.CanAddInspectorBar();
                verbCollection[6].Visible = verbCollection[6].Enabled;

                verbCollection[7].Enabled = instance.CanAddBuiltInControl();
                verbCollection[7].Visible = verbCollection[7].Enabled;

                verbCollection[9].Enabled = instance.CanAddExplorerBar();
                verbCollection[9].Visible = verbCollection[9].Enabled;

                verbCollection[10].Enabled = instance.CanAddRibbons();
                verbCollection[10].Visible = verbCollection[10].Enabled;

                verbCollection[11].Enabled = instance.CanAddRibbons();
                verbCollection[11].Visible = verbCollection[11].Enabled;

                verbCollection[12].Enabled = instance.CanAddRibbons();
                verbCollection[12].Visible = verbCollection[12].Enabled;

                verbCollection[13].Enabled = instance.CanAddRibbons();
                verbCollection[13].Visible = verbCollection[13].Enabled;
            }

            //Attach this class to Component Change Service
            iComponentChangeService = (IComponentChangeService)
                (GetService(typeof(IComponentChangeService)));

            //Event to fire when any component's property change
            if (iComponentChangeService != null)
            {
                // These five subscriptions must match the five removals in Dispose. A handler
                // added here without a matching removal would keep this designer referenced by the
                // service after it is disposed.
                iComponentChangeService.ComponentAdding += new ComponentEventHandler(ComponentAdding);
                iComponentChangeService.ComponentAdded += new ComponentEventHandler(ComponentAdded);
                iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(ComponentPropertyChanged);
                iComponentChangeService.ComponentChanging += new ComponentChangingEventHandler(ComponentPropertyChanging);
                iComponentChangeService.ComponentRemoving += new ComponentEventHandler(ComponentRemoving);
            }
        }
        // *************************************************
        public bool IsRibbonSupported()
        {
            // Reads the first active project's file as XML. It returns true only when the first
            // Product element under VSTO_CompatibleProducts, reached after a ProjectExtensions
            // element, has a Code attribute that passes both IndexOfADXString position tests
            // below. A missing DTE, no active project, a missing element or any exception all give
            // false.
            object project = null;
            XmlTextReader reader = null;
            String ln = string.Empty;
            try
            {   
                GetDTE();
                if (DTEObj != null)
                {
                    System.Array activeSolutionProjects =
                        DTEObj.GetType().InvokeMember("ActiveSolutionProjects",
                        BindingFlags.GetProperty, null,
                        DTEObj, null) as System.Array;
                    if (activeSolutionProjects.Length == 0)
                    {
                        return false;
                    }
                    project = activeSolutionProjects.GetValue(0);
                    String file = (String)project.GetType().InvokeMember("FullName",
                            BindingFlags.GetProperty, null,
                            project, null);
                    reader = new XmlTextReader(file);
                    // With no resolver, the reader does not fetch external DTDs or entities that
                    // the project file might reference.
                    reader.XmlResolver = null;
                    reader.MoveToContent();
                    // MoveToContent lands on the root element and Read steps past it, so the loop
                    // below starts inside the root.
                    reader.Read();
                    while (!reader.EOF)
                    {
                        reader.Read();
                        reader.MoveToContent();
                        if (reader.NodeType == XmlNodeType.Element &&
                            Globals.CompareADXStrings(reader.Name, "ProjectExtensions"))
                        {
                            // ReadToFollowing searches forward from ProjectExtensions, and
                            // ReadToDescendant stops at the first Product child, so only that one
                            // Code value is tested. If the test fails, the loop keeps reading the
                            // rest of the document until EOF.
                            if (reader.ReadToFollowing("VSTO_CompatibleProducts") &&
                            reader.ReadToDescendant("Product"))
                            {
                                ln = reader.GetAttribute("Code");
                                // Both substrings must sit at exact positions, not just appear
                                // somewhere; a null or empty Code fails before either search is
                                // made.
                                if (ln != null && ln != string.Empty &&
                                    Globals.IndexOfADXString(ln, "12") == 3 &&
                                    Globals.IndexOfADXString(ln, "000000FF1CE") == 26)
                                {
                                    return true;
                                }
                            }
                        }
                    }

                }
            }
            catch
            {
            }
            finally
            {
                // The reader is closed and the COM project released in every case, including the
                // early return with true.
                if (reader != null)
                {
                    reader.Close();
                }
                if (project !=null)
                {
                    Marshal.ReleaseComObject(project);
                }
            }
            return false;
        }
        // *************************************************
        string GetTypeName(int index)
        {
            // Late-binds to a COM object by ProgID, calls its GetTypeName with the given index,
            // and returns the result as a string. The COM object is released afterwards. The add
            // verbs pass the numbers 1 to 6 and hand the returned name to IDesignerHost.GetType.
            string name = "";
            // CreateObject throws for an unregistered ProgID.
            object instance = Microsoft.VisualBasic.Interaction.CreateObject("ADXVSTOUtils.DTTools");
            name = Convert.ToString(instance.GetType().InvokeMember("GetTypeName",
                BindingFlags.InvokeMethod,
                null,
                instance,
                new object[] { index }));
            // The release is guarded because ReleaseComObject throws for an object that is not a
            // COM object.
            if (Marshal.IsComObject(instance))
                Marshal.ReleaseComObject(instance);
            instance = null;
            return name;
        }
        // *************************************************
        protected void OnVerbAddCommandBar(object sender, EventArgs e)
        {
            // Shows the pattern shared by the add verbs. The type is resolved through the designer
            // host, then the component is created inside a transaction so the add becomes one
            // undoable step. Start values are set through property descriptors, the transaction is
            // committed, and the new component is selected. If the host or the type is missing,
            // nothing happens.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType(GetTypeName(1));
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating new ObroVik.VSTO.OBDELIXCommandBar..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXCommandBar
                        IComponent component = host.CreateComponent(t);
                        // Writing through the PropertyDescriptor, rather than the property itself,
                        // raises component-change notifications, so the designer serializes and
                        // records the new value. CommandBarName starts out equal to the name the
                        // host gave the component's site.
                        PropertyDescriptor pd = TypeDescriptor.GetProperties(component)["CommandBarName"];
                        // The type check skips a property of that name with a different type, for
                        // which SetValue with a string would throw.
                        if (pd != null && pd.PropertyType == typeof(string))
                        {
                            // Set the CommandBarName property
                            pd.SetValue(component, component.Site.Name);
                        }
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            // SetSelectedComponents with just the new component replaces the
                            // current selection, so its properties come up in the Properties
                            // window.
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddOlExplorerCommandBar(object sender, EventArgs e)
        {
            // Same as OnVerbAddCommandBar, but uses type index 2 and also sets Temporary to true
            // when the component has a boolean property of that name.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType(GetTypeName(2));
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating new ObroVik.VSTO.OBDELIXOlExplorerCommandBar..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXOlExplorerCommandBar
                        IComponent component = host.CreateComponent(t);
                        PropertyDescriptor pd = TypeDescriptor.GetProperties(component)["CommandBarName"];
                        if (pd != null && pd.PropertyType == typeof(string))
                        {
                            // Set the CommandBarName property
                            pd.SetValue(component, component.Site.Name);
                        }
                        pd = TypeDescriptor.GetProperties(component)["Temporary"];
                        if (pd != null && pd.PropertyType == typeof(bool))
                        {
                            // Set the Temporary property
                            pd.SetValue(component, true);
                        }
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddOlInspectorCommandBar(object sender, EventArgs e)
        {
            // Same as the explorer command bar verb, with type index 3: CommandBarName becomes the
            // site name and Temporary is set to true.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType(GetTypeName(3));
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating new ObroVik.VSTO.OBDELIXOlInspectorCommandBar..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXOlInspectorCommandBar
                        IComponent component = host.CreateComponent(t);
                        PropertyDescriptor pd = TypeDescriptor.GetProperties(component)["CommandBarName"];
                        if (pd != null && pd.PropertyType == typeof(string))
                        {
                            // Set the CommandBarName property
                            pd.SetValue(component, component.Site.Name);
                        }
                        pd = TypeDescriptor.GetProperties(component)["Temporary"];
                        if (pd != null && pd.PropertyType == typeof(bool))
                        {
                            // Set the Temporary property
                            pd.SetValue(component, true);
                        }
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddBuiltInControl(object sender, EventArgs e)
        {
            // Creates the type returned for index 4 without setting any start values, then selects
            // it.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType(GetTypeName(4));
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating new ObroVik.VSTO.OBDELIXBuiltInControl..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXBuiltInControl
                        IComponent component = host.CreateComponent(t);
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddShortcut(object sender, EventArgs e)
        {
            // Creates the type returned for index 5 without setting any start values, then selects
            // it.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType(GetTypeName(5));
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating new ObroVik.VSTO.OBDELIXKeyboardShortcut..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXKeyboardShortcut
                        IComponent component = host.CreateComponent(t);
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddOlShortcut(object sender, EventArgs e)
        {
            // Creates the type returned for index 6 without setting any start values, then selects
            // it.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType(GetTypeName(6));
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating new ObroVik.VSTO.OBDELIXOlBarShortcutManager..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXOlBarShortcutManager
                        IComponent component = host.CreateComponent(t);
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddRibbonTab(object sender, EventArgs e)
        {
            // Resolves the ribbon type by a fixed name instead of through GetTypeName. After the
            // commit and the selection, SetRibbonDefault assigns Ribbons directly on the
            // component, outside the transaction and not through a property descriptor.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.VSTO.OBDELIXRibbonTab");
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating a new ObroVik.VSTO.OBDELIXRibbonTab..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXRibbonTab
                        IComponent component = host.CreateComponent(t);
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                        SetRibbonDefault(component as IADXRibbonComponent);
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddRibbonQAT(object sender, EventArgs e)
        {
            // Same steps as OnVerbAddRibbonTab, for the quick access toolbar type. ComponentAdding
            // refuses a second component of this kind, and that exception escapes from
            // CreateComponent.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.VSTO.OBDELIXRibbonQuickAccessToolbar");
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating a new ObroVik.VSTO.OBDELIXRibbonQuickAccessToolbar..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXRibbonQuickAccessToolbar
                        IComponent component = host.CreateComponent(t);
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                        SetRibbonDefault(component as IADXRibbonComponent);
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddRibbonOfficeMenu(object sender, EventArgs e)
        {
            // Same steps as OnVerbAddRibbonTab, for the office menu type, which ComponentAdding
            // also limits to one per module.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.VSTO.OBDELIXRibbonOfficeMenu");
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating a new ObroVik.VSTO.OBDELIXRibbonOfficeMenu..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXRibbonOfficeMenu
                        IComponent component = host.CreateComponent(t);
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                        SetRibbonDefault(component as IADXRibbonComponent);
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddRibbonCommand(object sender, EventArgs e)
        {
            // Same steps as OnVerbAddRibbonTab, for the ribbon command type; ComponentAdded gives
            // it a generated Id and Caption when its Id is empty.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.VSTO.OBDELIXRibbonCommand");
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating a new ObroVik.VSTO.OBDELIXRibbonCommand..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXRibbonCommand
                        IComponent component = host.CreateComponent(t);
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                        SetRibbonDefault(component as IADXRibbonComponent);
                    }
                }
            }
        }
        // *************************************************
        private void SetRibbonDefault(IADXRibbonComponent ribbonControl)
        {
            // Chooses the Ribbons flags from the module's concrete type. The checks run in order
            // and the first match wins. The Outlook case combines two flags with bitwise OR, so
            // both explorer and inspector ribbons are covered. For any other module type, Ribbons
            // keeps the value it was created with.
            if (instance is OBDELIXExcelAddin || instance is OBDELIXExcelModule)
            {
                ribbonControl.Ribbons = OBDELIXRibbons.OBDELIXRibbonExcelWorkbook;
            }
            else if (instance is OBDELIXWordAddin || instance is OBDELIXWordModule)
            {
                ribbonControl.Ribbons = OBDELIXRibbons.OBDELIXRibbonWordDocument;
            }
            else if (instance is OBDELIXPowerPointAddin)
            {
                ribbonControl.Ribbons = OBDELIXRibbons.OBDELIXRibbonPresentation;
            }
            else if (instance is OBDELIXOutlookAddin)
            {
                ribbonControl.Ribbons = OBDELIXRibbons.OBDELIXRibbonOutlookExplorer | OBDELIXRibbons.OBDELIXRibbonOutlookInspector;
            }
        }
        // *************************************************
        protected void OnVerbCommandsEx(object sender, EventArgs e)
        {
            // The clicked verb's Text is the key under which Verbs stored "assembly:type". A verb
            // whose text has no entry, or an empty one, does nothing.
            DesignerVerb verb = sender as DesignerVerb;
            string cid = verb.Text;
            string plugPath = (string)commands[verb.Text];
            if (plugPath != null && plugPath != string.Empty)
            {
                IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (host != null)
                {
                    object reference0 = null, addReference = null;
                    try
                    {
                        GetDTE();
                        if (DTEObj == null)
                        {
                            throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
                        }
                        Project lProject = null;
                        // Splitting on ':' gives the assembly name at index 0, used here, and the
                        // type name at index 1, used at creation. For "Plug.Asm:Plug.Asm.FooCmd"
                        // these are "Plug.Asm" and "Plug.Asm.FooCmd". If Assembly.Load fails, the
                        // exception ends in the message box below.
                        Assembly lAssembly = Assembly.Load(plugPath.Split(new char[] { ':' })[0]);
                        System.Array activeSolutionProjects =
                            DTEObj.GetType().InvokeMember("ActiveSolutionProjects",
                            BindingFlags.GetProperty, null,
                            DTEObj, null) as System.Array;
                        if (activeSolutionProjects.Length == 0)
                        {
                            // This return happens inside the outer try block, so no message is
                            // shown and no component is created.
                            return;
                        }
                        try
                        {
                            lProject = activeSolutionProjects.GetValue(0) as Project;
                            try
                            {
                                object vsproj, refs;
                                string kind;
                                // kind selects the project-specific reference settings below, and
                                // vsproj is the project's own automation object, reached through
                                // Project.Object.
                                kind = lProject.Kind;
                                vsproj = lProject.Object;
                                refs = vsproj.GetType().InvokeMember("References",
                                       BindingFlags.GetProperty, null,
                                       vsproj, null);
                                int count = Convert.ToInt32(refs.GetType().InvokeMember("Count",
                                       BindingFlags.GetProperty, null,
                                       refs, null));

                                // The loop does not stop early, so when several references share
                                // the assembly's simple name, the last one is the one kept.
                                for (int i = 1; i <= count; i++)
                                {
                                    reference0 = refs.GetType().InvokeMember("Item",
                                        BindingFlags.InvokeMethod, null,
                                        refs, new object[] { i });
                                    string rName = Convert.ToString(reference0.GetType().InvokeMember("Name",
                                        BindingFlags.GetProperty, null,
                                        reference0, null));
                                    if (Globals.CompareADXStrings(rName, lAssembly.GetName().Name))
                                    {
                                        addReference = reference0;
                                    }
                                }
                                if (addReference == null)
                                {
                                    // For one particular project kind, the loaded assembly's
                                    // folder is appended to AssemblyReferenceSearchPaths with a
                                    // ';' separator before the reference is added. Existing paths
                                    // "A" and folder "B" give "A;B", and an empty setting becomes
                                    // just "B".
                                    if (Globals.CompareADXStrings(kind, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"))
                                    {
                                        string referencePaths = Convert.ToString(vsproj.GetType().InvokeMember("AssemblyReferenceSearchPaths",
                                            BindingFlags.GetProperty, null,
                                            vsproj, null));
                                        if (referencePaths == null || referencePaths == string.Empty)
                                        {
                                            referencePaths = Path.GetDirectoryName(lAssembly.Location);
                                        }
                                        else
                                        {
                                            referencePaths = referencePaths + ";" + Path.GetDirectoryName(lAssembly.Location);
                                        }
                                        vsproj.GetType().InvokeMember("AssemblyReferenceSearchPaths",
                                            BindingFlags.SetProperty, null, vsproj, new object[] { referencePaths });
                                    }
                                    // The new reference is added by file name only, built from the
                                    // simple name plus ".dll".
                                    addReference = refs.GetType().InvokeMember("Add",
                                        BindingFlags.InvokeMethod, null,
                                        refs, new object[] { lAssembly.GetName().Name + ".dll" });
                                }
                                // The reference, whether found or newly added, gets CopyLocal set
                                // to false. Two other project kinds also get SpecificVersion set
                                // to false.
                                addReference.GetType().InvokeMember("CopyLocal",
                                    BindingFlags.SetProperty, null, addReference, new object[] { false });

                                if (Globals.CompareADXStrings(kind, "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") || Globals.CompareADXStrings(kind, "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}"))
                                {
                                    addReference.GetType().InvokeMember("SpecificVersion",
                                        BindingFlags.SetProperty, null, addReference, new object[] { false });
                                }
                            }
                            catch {}
                            // Any failure in the reference step is swallowed by the empty catch
                            // above, so component creation is attempted either way.
                            DesignerTransaction ts = host.CreateTransaction("Creating a new external component...");
                            try
                            {
                                // Create an instance of the external command
                                object obj = lAssembly.CreateInstance(plugPath.Split(new char[] { ':' })[1], true);
                                IComponent component = host.CreateComponent(obj.GetType());
                                ts.Commit();
                                // Selects the new component:
                                ISelectionService selectionService =
                                    this.GetService(typeof(ISelectionService)) as ISelectionService;
                                if (selectionService != null)
                                {
                                    selectionService.SetSelectedComponents(new IComponent[] { component });
                                }
                            }
                            finally
                            {
                                // Disposing a transaction that was never committed cancels it, so
                                // a failure in CreateInstance or CreateComponent leaves no
                                // half-added component behind.
                                if (ts != null)
                                {
                                    ((IDisposable)ts).Dispose();
                                }
                            }
                        }
                        finally
                        {
                            if (lProject != null)
                            {
                                // The project taken from ActiveSolutionProjects is released
                                // whatever happened above.
                                Marshal.ReleaseComObject(lProject);
                            }
                        }
                    }
                    catch (Exception excptn)
                    {
                        // Every exception that escapes, including the ApplicationException for a
                        // missing DTE, is shown in a message box titled with the exception's
                        // Source instead of propagating to whatever invoked the verb.
                        System.Windows.Forms.MessageBox.Show(excptn.Message, excptn.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddMainMenu(object sender, EventArgs e)
        {
            // Fixed type name and no start values; if the type cannot be resolved, nothing is
            // created.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.VSTO.OBDELIXMainMenu");
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating new ObroVik.VSTO.OBDELIXMainMenu..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXMainMenu
                        IComponent component = host.CreateComponent(t);
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddContextMenu(object sender, EventArgs e)
        {
            // Same as OnVerbAddMainMenu, for the context menu type.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.VSTO.OBDELIXContextMenu");
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating new ObroVik.VSTO.OBDELIXContextMenu..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXContextMenu
                        IComponent component = host.CreateComponent(t);
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddOlExplorerMainMenu(object sender, EventArgs e)
        {
            // Resolves the explorer main menu type by fixed name and sets Temporary to true before
            // the commit, like the explorer command bar verb.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.VSTO.OBDELIXOlExplorerMainMenu");
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating new ObroVik.VSTO.OBDELIXOlExplorerMainMenu..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXOlExplorerMainMenu
                        IComponent component = host.CreateComponent(t);
                        PropertyDescriptor pd = TypeDescriptor.GetProperties(component)["Temporary"];
                        if (pd != null && pd.PropertyType == typeof(bool))
                        {
                            // Set the Temporary property
                            pd.SetValue(component, true);
                        }
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAddOlInspectorMainMenu(object sender, EventArgs e)
        {
            // Resolves the inspector main menu type by fixed name and sets Temporary to true
            // before the commit.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host != null)
            {
                Type t = host.GetType("ObroVik.VSTO.OBDELIXOlInspectorMainMenu");
                if (t != null)
                {
                    using (DesignerTransaction ts = host.CreateTransaction("Creating new ObroVik.VSTO.OBDELIXOlInspectorMainMenu..."))
                    {
                        // Create an instance of ObroVik.VSTO.OBDELIXOlInspectorMainMenu
                        IComponent component = host.CreateComponent(t);
                        PropertyDescriptor pd = TypeDescriptor.GetProperties(component)["Temporary"];
                        if (pd != null && pd.PropertyType == typeof(bool))
                        {
                            // Set the Temporary property
                            pd.SetValue(component, true);
                        }
                        ts.Commit();
                        // Selects the new component:
                        ISelectionService selectionService =
                            this.GetService(typeof(ISelectionService)) as ISelectionService;
                        if (selectionService != null)
                        {
                            selectionService.SetSelectedComponents(new IComponent[] { component });
                        }
                    }
                }
            }
        }
        // *************************************************
        protected void OnVerbAbout(object sender, EventArgs e)
        {
            // Shows a modal dialog with Status set before it opens, and disposes it once
            // ShowDialog returns.
            About dialog = new About();
            if (dialog != null)
            {
                dialog.Status = "Registered";
                dialog.ShowDialog();
                dialog.Dispose();
            }
        }
        // *************************************************
        private string GetFrameworkPath()
        {
            string netPath = string.Empty;
            try
            {
                using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\.NETFramework", false))
                {
                    if (key.CurrentKey != null)
                    {
                        string installRoot = (string)key.CurrentKey.GetValue("InstallRoot", "");
                        string olderPath = "v" + Environment.Version.Major.ToString() + "." + Environment.Version.Minor.ToString() + "." + Environment.Version.Build.ToString();
                        netPath = Path.Combine(installRoot, olderPath);
                    }
                }
            }
            catch { }
            return netPath;
        }
        // *************************************************
        protected virtual void ComponentPropertyChanging(object sender, ComponentChangingEventArgs e)
        {
            // Runs before a property change is applied. Throwing here aborts the change, and the
            // exception message reaches the user. Events without a Member, such as changes to a
            // whole component, are ignored.
            if (e.Member != null)
            {
                if (e.Member.Name == "Name")
                {
                    // A rename is refused whenever the tree-view collection editor reports an
                    // active instance, whichever component is being renamed.
                    if (OBDELIXCustomTreeViewCollectionEditor.ActiveInstance != null)
                    {
                        throw new System.ApplicationException
                        ("This property can only be changed in the Properties window of Visual Studio. Please close the designer window and choose the component in the Properties window.");
                    }
                }
                else if (e.Component is OBDELIXOlFolderPage)
                {
                    // Check if an item with the same ProgId was not already added to the collection:
                    if (Globals.CompareADXStrings(e.Member.Name, "PageType"))
                    {
                        // The pending PageType value is not in the event arguments, so it is read
                        // from the property's editor first and, if that gave nothing, from its
                        // converter. Both are expected to hold the value being applied.
                        OBDELIXProgIdEditor pidEditor = null;
                        OBDELIXForCheckingPurposesConverter fcpConverter = null;
                        try
                        {
                            pidEditor = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].GetEditor(typeof(UITypeEditor)) as OBDELIXProgIdEditor;
                            fcpConverter = TypeDescriptor.GetProperties(e.Component)[e.Member.Name].Converter as OBDELIXForCheckingPurposesConverter;
                            string newValue = string.Empty;
                            if (pidEditor != null)
                            {
                                newValue = pidEditor.NewValue;
                            }
                            if (newValue == string.Empty && fcpConverter != null)
                            {
                                newValue = fcpConverter.NewValue;
                            }
                            // Setting the same ProgId again is allowed. Only a different value
                            // that already belongs to another folder page is rejected, with a case
                            // rule set by CompareADXStrings.
                            if (newValue != string.Empty &&
                                !Globals.CompareADXStrings((e.Component as OBDELIXOlFolderPage).PageType, newValue))
                            {
                                // The module is taken as an Outlook module here. The scan compares
                                // the new value with every folder page, including the one being
                                // edited, whose current value was already shown to differ.
                                OBDELIXOutlookModule module = instance as OBDELIXOutlookModule;
                                for (int i = 0; i < module.FolderPages.Count; i++)
                                {
                                    OBDELIXOlFolderPage fp = module.FolderPages[i];
                                    if (Globals.CompareADXStrings(fp.PageType, newValue))
                                    {
                                        throw new System.ApplicationException("An item with the '" + newValue + "' ProgID was already added to the collection.");
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Both pending values are cleared in the finally block, after success
                            // or rejection, so a later change cannot pick up a stale value.
                            if (pidEditor != null)
                            {
                                pidEditor.NewValue = string.Empty;
                            }
                            if (fcpConverter != null)
                            {
                                fcpConverter.NewValue = string.Empty;
                            }
                        }
                    }
                }
                else if (e.Component is OBDELIXCommandBar)
                {
                    if (Globals.CompareADXStrings(e.Member.Name, "CommandBarName"))
                    {
                    }
                }
            }
        }
        // *************************************************
        protected virtual void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
        {
            // Runs after a change is applied and keeps dependent values consistent. It handles
            // three cases: the module's Images being replaced, an ImageList being edited, or a
            // ribbon component's Ribbons or Tag changing.
            if (e.Member == null)
            {
                return;
            }
            // When the module gets a new image list, each command bar button or ribbon component
            // without its own ImageList draws from the module's list. Such a component keeps its
            // Image index only if the new list has more images than that index. With 3 images,
            // index 5 becomes -1 while index 2 is kept; a null list resets every such index.
            if (instance.Equals(e.Component) && Globals.CompareADXStrings(e.Member.Name,"Images"))
            {
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    IComponent component = instance.Container.Components[i];
                    if (component is OBDELIXCommandBarButton)
                    {
                        OBDELIXCommandBarButton button = component as OBDELIXCommandBarButton;
                        // The ImageList that only belongs to button should be the first: 
                        if (button.ImageList == null)
                        {
                            if (e.NewValue == null || button.Image >= (e.NewValue as ImageList).Images.Count)
                            {
                                button.Image = -1;
                            }
                        }
                    }
                    else if (component is IADXRibbonComponent)
                    {
                        IADXRibbonComponent ribbonControl = component as IADXRibbonComponent;
                        // The ImageList that only belongs to ribbonControl should be the first: 
                        if (ribbonControl.ImageList == null)
                        {
                            if (e.NewValue == null || ribbonControl.Image >= (e.NewValue as ImageList).Images.Count)
                            {
                                ribbonControl.Image = -1;
                            }
                        }
                    }
                }
            }
            else if (e.Component is ImageList)
            {
                // When an ImageList itself changes, indexes are checked against it only where it
                // is the list the component draws from: the module's list for components without
                // their own, or the component's own list otherwise.
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    IComponent component = instance.Container.Components[i];
                    if (component is OBDELIXCommandBarButton)
                    {
                        OBDELIXCommandBarButton button = component as OBDELIXCommandBarButton;
                        // The ImageList that only belongs to button should be the first: 
                        if (button.ImageList == null)
                        {
                            if (e.Component.Equals(instance.Images) && button.Image >= (e.Component as ImageList).Images.Count)
                            {
                                button.Image = -1;
                            }
                        }
                        else if (e.Component.Equals(button.ImageList) && button.Image >= button.ImageList.Images.Count)
                        {
                            button.Image = -1;
                        }
                    }
                    else if (component is IADXRibbonComponent)
                    {
                        IADXRibbonComponent ribbonControl = component as IADXRibbonComponent;
                        // The ImageList that only belongs to ribbonControl should be the first: 
                        if (ribbonControl.ImageList == null)
                        {
                            if (e.Component.Equals(instance.Images) && ribbonControl.Image >= (e.Component as ImageList).Images.Count)
                            {
                                ribbonControl.Image = -1;
                            }
                        }
                        else if (e.Component.Equals(ribbonControl.ImageList) && ribbonControl.Image >= ribbonControl.ImageList.Images.Count)
                        {
                            ribbonControl.Image = -1;
                        }
                    }
                }
            }
            else if (e.Component is IADXRibbonComponent)
            {
                if (Globals.CompareADXStrings(e.Member.Name, "Ribbons"))
                {
                    // Setting Ribbons on the children goes through property descriptors and raises
                    // this event again for each child. locked makes those nested events skip the
                    // walk, since UpdateRibbonsProperty already recurses through every level.
                    if (!locked)
                    {
                        locked = true;
                        try
                        {
                            IADXRibbonComponent ribbonControl = e.Component as IADXRibbonComponent;
                            if (ribbonControl.Controls != null)
                            {
                                UpdateRibbonsProperty(ribbonControl.Controls, ribbonControl.Ribbons);
                            }
                        }
                        finally
                        {
                            locked = false;
                        }
                    }
                }
                else if (Globals.CompareADXStrings(e.Member.Name, "Tag"))
                {
                    if (!locked)
                    {
                        // A nonzero Tag equal to another ribbon component's Tag is refused: a
                        // message is shown and the old value is written back through the
                        // descriptor. Zero is never treated as a duplicate. locked keeps the event
                        // raised by that write-back from being checked again, and the loop stops
                        // at the first clash.
                        for (int i = 0; i < instance.Container.Components.Count; i++)
                        {
                            IComponent component = instance.Container.Components[i];
                            if (component is IADXRibbonComponent &&
                                !component.Equals(e.Component) &&
                                (int)e.NewValue != 0 &&
                                (int)e.NewValue == (component as IADXRibbonComponent).Tag)
                            {
                                locked = true;
                                try
                                {
                                    MessageBox.Show("The '" + e.NewValue.ToString() + "' tag has already been defined in the module.",
                                            "Properties Window", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    TypeDescriptor.GetProperties(e.Component)["Tag"].SetValue(e.Component, e.OldValue);
                                }
                                finally
                                {
                                    locked = false;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        // *************************************************
        private void DisplayError(Exception e)
        {
            IUIService uiService = (IUIService)this.GetService(typeof(IUIService));
            if (uiService != null)
            {
                uiService.ShowError(e);
            }
            else
            {
                string errorText = e.Message;
                if (errorText == null || errorText.Length == 0)
                    errorText = e.ToString();

                MessageBox.Show(errorText, e.Source,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        // *************************************************
        void UpdateRibbonsProperty(OBDELIXRibbonControlCollection collection, OBDELIXRibbons value)
        {
            // Sets Ribbons to the same value on every control in the collection and, depth-first,
            // on each control's own Controls reached through AsRibbon. The writes go through
            // property descriptors, so each change is recorded.
            for (int i = 0; i < collection.Count; i++)
            {
                TypeDescriptor.GetProperties(collection[i])["Ribbons"].SetValue(collection[i], value);
                if (collection[i].AsRibbon.Controls != null)
                {
                    UpdateRibbonsProperty(collection[i].AsRibbon.Controls, value);
                }
            }
        }
        // *************************************************
        protected virtual void ComponentRemoving(object sender, ComponentEventArgs e)
        {
            // Runs before an ImageList or Control is removed and clears references to it. A
            // component whose own ImageList is the removed one loses that list. A component
            // without its own list, relying on the module's, gets Image -1 when the removed list
            // is the module's. An advanced command bar control hosting the removed control drops
            // it.
            bool found = false;

            if (e.Component is ImageList || e.Component is Control)
            {
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    IComponent component = instance.Container.Components[i];
                    if (component is OBDELIXCommandBarButton)
                    {
                        OBDELIXCommandBarButton button = component as OBDELIXCommandBarButton;
                        if (button.ImageList == null)
                        {
                            if (e.Component.Equals(instance.Images))
                            {
                                found = true;
                                button.Image = -1;
                            }
                        }
                        else if (e.Component.Equals(button.ImageList))
                        {
                            button.ImageList = null;
                        }
                    }
                    else if (component is OBDELIXCommandBarAdvancedControl)
                    {
                        OBDELIXCommandBarAdvancedControl ac = component as OBDELIXCommandBarAdvancedControl;
                        if (ac.Control != null && e.Component.Equals(ac.Control))
                        {
                            ac.Control = null;
                        }

                    }
                    // This test is a separate if, not part of the chain above, so a component
                    // matching an earlier type and IADXRibbonComponent is handled by both
                    // branches.
                    if (component is IADXRibbonComponent)
                    {
                        IADXRibbonComponent ribbonControl = component as IADXRibbonComponent;
                        if (ribbonControl.ImageList == null)
                        {
                            if (e.Component.Equals(instance.Images))
                            {
                                found = true;
                                ribbonControl.Image = -1;
                            }
                        }
                        else if (e.Component.Equals(ribbonControl.ImageList))
                        {
                            ribbonControl.ImageList = null;
                        }
                    }

                }
            }
            // found is set only where some component relied on the module's list, and only then is
            // the module's Images cleared.
            if (found)
            {
                instance.Images = null;
            }
        }
        // *************************************************
        protected virtual void ComponentAdding(object sender, ComponentEventArgs e)
        {
            // Runs before a component joins the container; throwing cancels the add. Control
            // adapters are recognised by "OBDELIXControlAdapter" in their ToString text. Their
            // HostType is read by reflection, non-public members included, and converted to
            // OBDELIXOfficeHostApp. Any existing adapter with the same host type causes the new
            // one to be refused.
            if (Globals.IndexOfADXString(e.Component.ToString(), "OBDELIXControlAdapter") >= 0)
            {
                IComponent acntl;
                int iF = 0;
                OBDELIXOfficeHostApp h_ = (OBDELIXOfficeHostApp)Convert.ToInt32(e.Component.GetType().InvokeMember("HostType",
                                                                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty,
                                                                null, e.Component, null));
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    acntl = instance.Container.Components[i];
                    if (Globals.IndexOfADXString(acntl.ToString(), "OBDELIXControlAdapter") >= 0 &&
                        h_ == (OBDELIXOfficeHostApp)Convert.ToInt32(acntl.GetType().InvokeMember("HostType",
                                                                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty,
                                                                null, acntl, null)))
                    {
                        iF++;
                    }
                }
                if (iF > 0)
                {
                    throw new System.Exception("This type of the host adapters is already added.");
                }
            }
            else if (e.Component is IADXRibbonComponent)
            {
                IComponent component;
                int iF = 0;
                string xmlType = (e.Component as IADXRibbonComponent).XmlType;
                // Only "qat" and "officeMenu" ribbon components are limited, one of each per
                // module. For any other XmlType the count stays at zero and the add goes ahead.
                if (Globals.CompareADXStrings(xmlType, "qat") || Globals.CompareADXStrings(xmlType, "officeMenu"))
                {
                    for (int i = 0; i < instance.Container.Components.Count; i++)
                    {
                        component = instance.Container.Components[i];
                        if ((component is IADXRibbonComponent) &&
                            Globals.CompareADXStrings(xmlType, (component as IADXRibbonComponent).XmlType))
                        {
                            iF++;
                        }
                    }
                }
                if (iF > 0)
                {
                    throw new System.Exception("This components is already added.");
                }
            }
        }
        // *************************************************
         protected virtual void ComponentAdded(object sender, ComponentEventArgs e)
        {
            // Runs after a component is added and resolves tag clashes. A command bar whose
            // CommandBarTag equals another bar's gets a fresh Guid tag, and its CommandBarName is
            // reset to its site name. A command bar control with a clashing ControlTag gets a
            // fresh Guid tag. Only the new component changes; the existing one keeps its tag.
            IComponent component;
            if (e.Component is OBDELIXCommandBar)
            {
                OBDELIXCommandBar bar = e.Component as OBDELIXCommandBar;
                string tag = bar.CommandBarTag;
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    component = instance.Container.Components[i];
                    if (component is OBDELIXCommandBar &&
                        !component.Equals(bar) &&
                        Globals.CompareADXStrings(tag, (component as OBDELIXCommandBar).CommandBarTag))
                    {
                        bar.CommandBarTag = System.Guid.NewGuid().ToString();
                        bar.CommandBarName = bar.Site.Name;
                        break;
                    }
                }
            }
            else if (e.Component is OBDELIXCommandBarControl)
            {
                OBDELIXCommandBarControl ctrl = e.Component as OBDELIXCommandBarControl;
                string tag = ctrl.ControlTag;
                IComponent component_;
                for (int i = 0; i < instance.Container.Components.Count; i++)
                {
                    component_ = instance.Container.Components[i];
                    if (component_ is OBDELIXCommandBarControl &&
                        !component_.Equals(ctrl) &&
                        Globals.CompareADXStrings(tag, (component_ as OBDELIXCommandBarControl).ControlTag))
                    {
                        ctrl.ControlTag = System.Guid.NewGuid().ToString();
                        break;
                    }
                }
            }
            else if (e.Component is IADXRibbonComponent)
            {
                IADXRibbonComponent ribbonControl = e.Component as IADXRibbonComponent;
                // An Id is generated only when it is empty, so an Id that was pasted or loaded is
                // kept. The type name with the prefix lowercased, plus a "B"-format Guid with
                // braces and dashes stripped, gives something like "obdelixRibbonTab_" followed
                // by 32 hex digits. The Caption starts as the site name.
                if (ribbonControl.Id == string.Empty)
                {
                    ribbonControl.Id = ribbonControl.GetType().Name.Replace("OBDELIX", "obdelix") + "_" + 
                        System.Guid.NewGuid().ToString("B");
                    ribbonControl.Id = ribbonControl.Id.Replace("-", string.Empty);
                    ribbonControl.Id = ribbonControl.Id.Replace("{", string.Empty);
                    ribbonControl.Id = ribbonControl.Id.Replace("}", string.Empty);
                    ribbonControl.Caption = (ribbonControl as Component).Site.Name;
                }
            }
        }
        // *************************************************
         protected override void Dispose(bool disposing)
         {
             // Removing a newly built delegate detaches the handler added in Initialize, because
             // delegates compare equal when their target and method match. Detaching happens only
             // on an explicit dispose, and only when Initialize found the service.
             if (disposing && iComponentChangeService != null)
             {
                 iComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(ComponentPropertyChanged);
                 iComponentChangeService.ComponentChanging -= new ComponentChangingEventHandler(ComponentPropertyChanging);
                 iComponentChangeService.ComponentAdding -= new ComponentEventHandler(ComponentAdding);
                 iComponentChangeService.ComponentAdded -= new ComponentEventHandler(ComponentAdded);
                 iComponentChangeService.ComponentRemoving -= new ComponentEventHandler(ComponentRemoving);
             }
             base.Dispose(disposing);
         }
    }
}
