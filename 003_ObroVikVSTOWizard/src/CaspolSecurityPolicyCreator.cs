using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    /// Code access security policy for an add-in, set with the framework's caspol.exe: a code group
    /// under All_Code that gives the add-in's assembly full trust, at the user or machine level.
    /// </summary>
    internal static class CaspolSecurityPolicyCreator
    {
        public static void RemoveSecurityPolicy(bool machine, string name)
        {
            Caspol(machine, "-remgroup \"" + name + "\"");
        }

        /// <summary>
        /// Adds the add-in's group, name (removed again by that name), for the add-in's folder,
        /// and in it the group groupName that gives the add-in's file, assemblyPath, full trust.
        /// </summary>
        public static void AddSecurityPolicy(object addin, bool machine, string name, string description, string assemblyPath, string groupName, string groupDescription)
        {
            Caspol(machine, "-addgroup All_Code -url \"" + new Uri(Path.GetDirectoryName(assemblyPath)).AbsoluteUri + "/*\" Nothing -name \"" + name + "\" -description \"" + description + "\"");
            Caspol(machine, "-addgroup \"" + name + "\" -url \"" + new Uri(assemblyPath).AbsoluteUri + "\" FullTrust -name \"" + groupName + "\" -description \"" + groupDescription + "\"");
        }

        private static void Caspol(bool machine, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "caspol.exe"),
                "-polchgprompt off " + (machine ? "-machine " : "-user ") + arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process caspol = Process.Start(info))
            {
                caspol.WaitForExit();
                if (caspol.ExitCode != 0)
                    throw new ApplicationException("caspol.exe " + arguments + " ended with " + caspol.ExitCode + ".");
            }
        }
    }
}
