using System;

namespace ObroVik.VSTO.Wizard
{
    /// <summary>
    /// The language of the project a wizard makes or adds to (ADXProjectLang is the same enum).
    /// </summary>
    public enum OBDELIXProjectLang
    {
        CSharp,
        VB,
        Chrome,
        CPP
    }

    /// <summary>
    /// What the new-project wizard makes.
    /// </summary>
    public enum OBDELIXNewProjectType
    {
        Addin
    }

    /// <summary>
    /// The Office applications an add-in project targets; one bit each, as ADXOfficeHostApp numbers
    /// them.
    /// </summary>
    [Flags]
    public enum TargetApplications
    {
        ohaExcel = 1,
        ohaWord = 2,
        ohaOutlook = 4,
        ohaPowerPoint = 8,
        ohaProject = 32,
        ohaVisio = 256,
        ohaInfoPath = 1024
    }

    /// <summary>
    /// What the registration worker does with the add-in's primary output: 1 registers it.
    /// </summary>
    public enum ADXMode
    {
        Unregister = 0,
        Register = 1
    }

    /// <summary>
    /// The item templates of the template generator, by the ids GetTemplate takes.
    /// </summary>
    public enum ADXProjectTemplates
    {
        CSharpModule = 1,
        VBModule = 2,
        CSharpOptionsPage = 3,
        CSharpOutlookItemsEvents = 4,
        CSharpOutlookFoldersEvents = 5,
        CSharpOutlookItemEvents = 6,
        VBOptionsPage = 7,
        VBOutlookItemsEvents = 8,
        VBOutlookFoldersEvents = 9,
        VBOutlookItemEvents = 10,
        CSharpClickOnceModule = 11,
        VBClickOnceModule = 12
    }

    /// <summary>
    /// The project's host application is one the item cannot be added to, or cannot be read; the
    /// wizards show it as a warning.
    /// </summary>
    public class ADXUnknownAppTypeException : Exception
    {
        public ADXUnknownAppTypeException(string message) : base(message)
        {
        }
    }
}
