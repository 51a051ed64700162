/*
 * Deletes leftover product registry keys: CheckBeforeInstall removes Pelnonia keys under HKLM and
 * HKCU, and CheckBeforeUninstall removes ObroVik keys. Every deletion is in its own try block with
 * throwOnMissingSubKey set to false, and any failure is ignored. DeleteSubKey refuses a key that
 * still has subkeys, so children are removed before their parents, and a parent with other
 * remaining content survives.
 */
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;

namespace ObroVik.ToolbarControls
{
    internal class RegistryUtils
    {
        #region Static methods
        internal static void CheckBeforeInstall()
        {
            Debug.WriteLine("RegistryUtils." + MethodBase.GetCurrentMethod().Name + ": Checking registry before install.");

            try
            {
                // InstalledProducts is deleted only if it is empty. The next call then removes
                // Pelnonia itself only if nothing else remains under it.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(@"Software\Pelnonia\InstalledProducts", false);
            }
            catch { }
            try
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(@"Software\Pelnonia", false);
            }
            catch { }

            try
            {
                // The two product keys under HKCU go first, so the HKCU Pelnonia key below can be
                // deleted when they were its only content.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(@"Software\Pelnonia\OBDELIXExtNETFull", false);
            }
            catch { }

            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(@"Software\Pelnonia\OBDELIXExtNETLite", false);
            }
            catch { }
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(@"Software\Pelnonia", false);
            }
            catch { }
            Debug.WriteLine("RegistryUtils." + MethodBase.GetCurrentMethod().Name + ": Done.");
        }

        internal static void CheckBeforeUninstall()
        {
            Debug.WriteLine("RegistryUtils." + MethodBase.GetCurrentMethod().Name + ": Checking registry before install.");

            try
            {
                // Both per-user product keys are removed before the HKCU ObroVik key, which is
                // deleted only if nothing else remains under it.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(@"Software\ObroVik\OBDELIX Toolbar Controls NET Office 1 Developer", false);
            }
            catch { }
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(@"Software\ObroVik\OBDELIX Toolbar Controls NET Office 1 Professional", false);
            }
            catch { }
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(@"Software\ObroVik", false);
            }
            catch { }
            try
            {
                // InstalledProducts succeeds only once every product record under it has been
                // removed, for example by the AssemblyInstaller unregister methods.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(@"Software\ObroVik\InstalledProducts", false);
            }
            catch { }
            try
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(@"Software\ObroVik", false);
            }
            catch { }
            Debug.WriteLine("RegistryUtils." + MethodBase.GetCurrentMethod().Name + ": Done.");
        }
        #endregion
    }
}
