// Declarations of Visual Studio's setup-project (.vdproj) automation: a setup project's Object is
// an IVsdDeployable whose plug-ins ("Product", "File", ...) hold its settings and files. Only the
// members the wizards call; in Visual Studio the setup package implements them.
using System.Collections;

namespace DeployPluginsLib80
{
    public interface IVsdCollection : IEnumerable
    {
        object Item(object index);
        void RemoveObject(object item);
    }

    public interface IVsdDeployable
    {
        IVsdCollection PlugIns { get; }
    }

    public interface IVsdProductPlugIn
    {
        string PostBuildEvent { get; set; }
    }

    public interface IVsdFilePlugIn
    {
        IVsdCollection Items { get; }
    }

    public enum vsdRegisterFile
    {
        vsdRegisterFileDoNotUse = 0
    }

    public interface IVsdFile
    {
        string Name { get; }
        bool Exclude { get; set; }
        bool IsDependency { get; }
        vsdRegisterFile Register { get; set; }
    }

    public interface IVsdAssembly : IVsdFile
    {
        string DisplayName { get; }
    }

    /// <summary>The File System editor window of a setup project.</summary>
    public interface IVsdFileSystemEditor
    {
    }
}
