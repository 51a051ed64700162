// The stand-in Visual Studio's program: runs a wizard as VS does from a .vsz file. It opens the
// project in the folder (for "Add New Item", with the project selected in Solution Explorer), makes
// the wizard by its ProgID, calls IDTWizard.Execute with the context VS passes and the .vsz Param=
// values as custom parameters, then prints the result and what changed in the folder. A template
// wizard (.vstemplate) it runs as in ForTemplateWizard.cs. Its design command opens a new add-in
// module in the designer host (Designer.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic;

namespace ObroVik.Stubs.VisualStudio
{
    public static partial class Program
    {
        private const string Usage =
            "usage: ObroVik.Stubs.VisualStudio.exe additem <project folder> <new item name> <wizard ProgID> [param ...]\n" +
            "       ObroVik.Stubs.VisualStudio.exe newproject <folder> <project name> <wizard ProgID> [param ...]\n" +
            "       ObroVik.Stubs.VisualStudio.exe addtemplate <project folder> <new item name> <.vstemplate file>\n" +
            "       ObroVik.Stubs.VisualStudio.exe publish <project folder>\n" +
            "       ObroVik.Stubs.VisualStudio.exe design [module type, ObroVik.VSTO.OBDELIXAddinModule by default]";

        [STAThread]
        public static int Main(params string[] args)
        {
            if (args.Length > 0 && args[0] == "design")
                return Design(args.Length > 1 ? args[1] : "ObroVik.VSTO.OBDELIXAddinModule");
            if (args.Length == 2 && args[0] == "publish")
                return Packages.Publish(Path.GetFullPath(args[1]));
            if (args.Length < 4 || (args[0] != "additem" && args[0] != "newproject" && args[0] != "addtemplate"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string folder = Path.GetFullPath(args[1]) + Path.DirectorySeparatorChar;
            if (args[0] == "addtemplate")
                return AddTemplateItem(folder, args[2], args[3]);
            string installDir = AppDomain.CurrentDomain.BaseDirectory;
            Dte dte;
            object[] context;
            if (args[0] == "additem")
            {
                Project project = Project.Open(folder);
                dte = new Dte(project);
                // as for Project > Add New Item, the project is selected in Solution Explorer
                dte.SelectedItems.Items.Add(new SelectedItem(project, null));
                context = new object[] { EnvDTE.Constants.vsWizardAddItem, project.Name, project.ProjectItems.Com, folder, args[2], installDir, false };
            }
            else
            {
                dte = new Dte();
                // as Visual Studio 2008 does, the eighth entry is the framework version chosen in the New Project dialog
                context = new object[] { EnvDTE.Constants.vsWizardNewProject, args[2], Path.Combine(folder, args[2]), installDir, true, args[2], false, "3.5" };
            }
            object[] custom = args.Skip(4).ToArray<object>();
            Dictionary<string, string> before = Snapshot(folder);

            EnvDTE.wizardResult result = EnvDTE.wizardResult.wizardResultFailure;
            try
            {
                EnvDTE.IDTWizard wizard = (EnvDTE.IDTWizard)Interaction.CreateObject(args[3]);
                wizard.Execute(dte.Com, IntPtr.Zero, ref context, ref custom, ref result);
            }
            catch (Exception e)
            {
                // VS reports a wizard it cannot make, or an exception out of Execute, and counts the run as failed
                Console.WriteLine("The wizard failed: " + e.GetBaseException().Message);
                result = EnvDTE.wizardResult.wizardResultFailure;
            }

            Console.WriteLine(result);
            PrintChanges(before, Snapshot(folder));
            return result == EnvDTE.wizardResult.wizardResultSuccess ? 0 : 1;
        }

        /// <summary>Opens a new module of the named type in the designer host until its window is closed.</summary>
        private static int Design(string moduleType)
        {
            Type type = Type.GetType(moduleType.Contains(",") ? moduleType : moduleType + ", ObroVik.VSTO");
            if (type == null)
            {
                Console.Error.WriteLine("The type " + moduleType + " is not found.");
                return 2;
            }
            System.Windows.Forms.Application.Run(new DesignerWindow(type));
            return 0;
        }

        private static Dictionary<string, string> Snapshot(string folder)
        {
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToDictionary(f => f.Substring(folder.Length), File.ReadAllText)
                : new Dictionary<string, string>();
        }

        /// <summary>Names each file added, removed or changed, with the lines that came (+) and went (-).</summary>
        private static void PrintChanges(Dictionary<string, string> before, Dictionary<string, string> after)
        {
            foreach (string file in before.Keys.Union(after.Keys).OrderBy(f => f))
            {
                string was, now;
                before.TryGetValue(file, out was);
                after.TryGetValue(file, out now);
                if (was == now) continue;
                Console.WriteLine((was == null ? "added " : now == null ? "removed " : "changed ") + file);
                if (now == null) continue;
                string[] a = Lines(was), b = Lines(now);
                // walk a longest common subsequence of the old and new lines
                int[,] common = new int[a.Length + 1, b.Length + 1];
                for (int i = a.Length - 1; i >= 0; i--)
                    for (int j = b.Length - 1; j >= 0; j--)
                        common[i, j] = a[i] == b[j] ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);
                for (int i = 0, j = 0; i < a.Length || j < b.Length; )
                {
                    if (i < a.Length && j < b.Length && a[i] == b[j]) { i++; j++; }
                    else if (j < b.Length && (i == a.Length || common[i, j + 1] >= common[i + 1, j])) Console.WriteLine("  + " + b[j++]);
                    else Console.WriteLine("  - " + a[i++]);
                }
            }
        }

        private static string[] Lines(string text)
        {
            return (text ?? "").Split('\n').Select(l => l.TrimEnd('\r')).Reverse().SkipWhile(l => l.Length == 0).Reverse().ToArray();
        }
    }
}
