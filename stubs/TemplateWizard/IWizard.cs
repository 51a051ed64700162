// Stand-in for Visual Studio's Microsoft.VisualStudio.TemplateWizard (not served as a package):
// the interface a template wizard implements and the kinds of run VS starts it for.
using System.Collections.Generic;

namespace Microsoft.VisualStudio.TemplateWizard
{
    /// <summary>What the template is being used for.</summary>
    public enum WizardRunKind
    {
        AsNewProject = 1,
        AsMultiProject = 2,
        AsNewItem = 4
    }

    /// <summary>Called by Visual Studio while it unfolds a template.</summary>
    public interface IWizard
    {
        void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);
        void ProjectFinishedGenerating(EnvDTE.Project project);
        void ProjectItemFinishedGenerating(EnvDTE.ProjectItem projectItem);
        bool ShouldAddProjectItem(string filePath);
        void BeforeOpeningFile(EnvDTE.ProjectItem projectItem);
        void RunFinished();
    }
}
