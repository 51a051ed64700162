// The stand-in Visual Studio's code model of a C# or VB file: its namespaces, its classes with
// the bases they name, and their methods, found by reading the file's text (braces in C#, the
// End lines in VB). A method's body start is an edit point; Insert writes the text into the file
// there and moves the points after it along.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObroVik.Stubs.VisualStudio
{
    public class FileCodeModel : ComPart
    {
        private static readonly Regex csNamespace = new Regex(@"\bnamespace\s+([\w.]+)\s*$");
        private static readonly Regex csClass = new Regex(@"\bclass\s+(\w+)\s*(?::\s*([^{]+))?$");
        private static readonly Regex csMethod = new Regex(@"(\w+)\s*\([^()]*\)\s*$");
        private static readonly Regex vbBlock = new Regex(@"^\s*(?:(?:Public|Private|Friend|Protected|Partial|Shared|Overrides|Overridable|MustInherit|NotInheritable)\s+)*(Namespace|Class|Module|Sub|Function)\s+([\w.]+)", RegexOptions.IgnoreCase);
        private static readonly Regex vbEnd = new Regex(@"^\s*End\s+(Namespace|Class|Module|Sub|Function)\b", RegexOptions.IgnoreCase);
        private static readonly Regex vbInherits = new Regex(@"^\s*Inherits\s+(.+)$", RegexOptions.IgnoreCase);

        public FileCodeModel(string file) : base(typeof(EnvDTE.FileCodeModel))
        {
            Document document = new Document(file);
            CodeElements = NewElements();
            if (file.EndsWith(".vb", StringComparison.OrdinalIgnoreCase)) ReadVB(document);
            else ReadCSharp(document);
        }

        public Collection<CodeElement> CodeElements { get; private set; }

        internal static Collection<CodeElement> NewElements()
        {
            return new Collection<CodeElement>(typeof(EnvDTE.CodeElements), e => e.Name);
        }

        /// <summary>Each '{' opens the element its header (the text since the last ';', '{' or '}') declares.</summary>
        private void ReadCSharp(Document document)
        {
            string text = document.Text;
            Stack<CodeElement> open = new Stack<CodeElement>();
            int headerStart = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '{')
                {
                    string header = string.Join(" ", text.Substring(headerStart, i - headerStart).Split('\n')
                        .Select(l => l.Trim()).Where(l => !l.StartsWith("#") && !l.StartsWith("//") && !l.StartsWith("["))).Trim();
                    CodeElement parent = open.Count > 0 ? open.Peek() : null;
                    CodeElement element = null;
                    Match m;
                    if ((m = csNamespace.Match(header)).Success)
                        element = new CodeElement(EnvDTE.vsCMElement.vsCMElementNamespace, m.Groups[1].Value, parent);
                    else if ((m = csClass.Match(header)).Success)
                    {
                        element = new CodeElement(EnvDTE.vsCMElement.vsCMElementClass, m.Groups[1].Value, parent);
                        foreach (string b in m.Groups[2].Value.Split(',').Select(b => b.Trim()).Where(b => b.Length > 0))
                            element.Bases.Items.Add(new CodeElement(EnvDTE.vsCMElement.vsCMElementClass, b, null));
                    }
                    else if (parent != null && parent.Kind == EnvDTE.vsCMElement.vsCMElementClass && (m = csMethod.Match(header)).Success)
                        element = new CodeElement(EnvDTE.vsCMElement.vsCMElementFunction, m.Groups[1].Value, parent, document.Anchor(LineAfter(text, i)));
                    Add(element, parent);
                    open.Push(element ?? parent);
                    headerStart = i + 1;
                }
                else if (c == '}' || c == ';')
                {
                    if (c == '}' && open.Count > 0) open.Pop();
                    headerStart = i + 1;
                }
            }
        }

        /// <summary>Namespace, Class, Module, Sub and Function lines open an element, End lines close it.</summary>
        private void ReadVB(Document document)
        {
            string text = document.Text;
            Stack<CodeElement> open = new Stack<CodeElement>();
            for (int start = 0; start < text.Length; start = LineAfter(text, start))
            {
                string line = text.Substring(start, LineAfter(text, start) - start).TrimEnd();
                CodeElement parent = open.Count > 0 ? open.Peek() : null;
                Match m;
                if (vbEnd.IsMatch(line))
                {
                    if (open.Count > 0) open.Pop();
                }
                else if ((m = vbInherits.Match(line)).Success && parent != null && parent.Kind == EnvDTE.vsCMElement.vsCMElementClass)
                    parent.Bases.Items.Add(new CodeElement(EnvDTE.vsCMElement.vsCMElementClass, m.Groups[1].Value.Trim(), null));
                else if ((m = vbBlock.Match(line)).Success && !line.TrimStart().StartsWith("'"))
                {
                    string kind = m.Groups[1].Value.ToLowerInvariant();
                    CodeElement element = kind == "namespace"
                        ? new CodeElement(EnvDTE.vsCMElement.vsCMElementNamespace, m.Groups[2].Value, parent)
                        : kind == "class" || kind == "module"
                            ? new CodeElement(EnvDTE.vsCMElement.vsCMElementClass, m.Groups[2].Value, parent)
                            : new CodeElement(EnvDTE.vsCMElement.vsCMElementFunction, m.Groups[2].Value, parent, document.Anchor(LineAfter(text, start)));
                    Add(element, parent);
                    open.Push(element);
                }
            }
        }

        private void Add(CodeElement element, CodeElement parent)
        {
            if (element != null) (parent != null ? parent.Members : CodeElements).Items.Add(element);
        }

        /// <summary>The start of the line after the one holding position i.</summary>
        private static int LineAfter(string text, int i)
        {
            int end = text.IndexOf('\n', i);
            return end < 0 ? text.Length : end + 1;
        }
    }

    /// <summary>A namespace, class or method; a base named by a class is a class element of that name.</summary>
    public class CodeElement : ComPart
    {
        private readonly EditPoint bodyStart;

        public CodeElement(EnvDTE.vsCMElement kind, string name, CodeElement parent, EditPoint bodyStart = null)
            : base(typeof(EnvDTE.CodeElement), kind == EnvDTE.vsCMElement.vsCMElementNamespace ? typeof(EnvDTE.CodeNamespace)
                : kind == EnvDTE.vsCMElement.vsCMElementClass ? typeof(EnvDTE.CodeClass) : typeof(EnvDTE.CodeFunction))
        {
            Kind = kind;
            Name = name;
            FullName = parent != null && kind != EnvDTE.vsCMElement.vsCMElementFunction ? parent.FullName + "." + name : name;
            Members = FileCodeModel.NewElements();
            Bases = FileCodeModel.NewElements();
            this.bodyStart = bodyStart;
        }

        public EnvDTE.vsCMElement Kind { get; private set; }

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public Collection<CodeElement> Members { get; private set; }

        public Collection<CodeElement> Bases { get; private set; }

        /// <summary>Where the method's body starts: the line after its opening line.</summary>
        public EditPoint GetStartPoint(EnvDTE.vsCMPart part)
        {
            return bodyStart.CreateEditPoint();
        }
    }

    /// <summary>The text of a file and the points placed in it.</summary>
    public class Document
    {
        internal readonly string File;
        internal string Text;
        internal readonly List<EditPoint> Points = new List<EditPoint>();

        internal Document(string file)
        {
            File = file;
            Text = System.IO.File.ReadAllText(file);
        }

        internal EditPoint Anchor(int offset)
        {
            return new EditPoint(this, offset);
        }

        internal void Insert(int offset, string text)
        {
            Text = Text.Insert(offset, text);
            foreach (EditPoint point in Points.Where(p => p.Offset > offset))
                point.Offset += text.Length;
            System.IO.File.WriteAllText(File, Text);
        }
    }

    /// <summary>A place in a file; inserting there writes into the file and leaves the point after the text.</summary>
    public class EditPoint : ComPart
    {
        private readonly Document document;

        internal EditPoint(Document document, int offset) : base(typeof(EnvDTE.EditPoint), typeof(EnvDTE.TextPoint))
        {
            this.document = document;
            Offset = offset;
            document.Points.Add(this);
        }

        internal int Offset { get; set; }

        public EditPoint CreateEditPoint()
        {
            return new EditPoint(document, Offset);
        }

        public void Insert(string text)
        {
            document.Insert(Offset, text);
            Offset += text.Length;
        }

        /// <summary>Visual Studio indents the lines; the stand-in leaves them as inserted.</summary>
        public void SmartFormat(object point)
        {
        }
    }
}
