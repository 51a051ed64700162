// Stand-ins for the template generators of the product's native Utils.dlls. GetTemplate(id) returns
// template id as the native generator holds it: the text of Templates/<ProgID>/<id>.txt beside this
// dll with the file's line breaks left out (the template's own lines are divided by the character
// its caller splits on, which ends each line of the file). An id without a file fails as a template
// the generator does not hold.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ObroVik.Stubs
{
    public abstract class TemplateGenerator
    {
        public string GetTemplate(int id)
        {
            // CodeBase: where the dll was loaded from, before any shadow copy
            string file = Path.Combine(Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath), "Templates",
                Marshal.GenerateProgIdForType(GetType()), id + ".txt");
            if (!File.Exists(file))
                throw new COMException("Template " + id + " is not registered.");
            return File.ReadAllText(file).Replace("\r", "").Replace("\n", "");
        }
    }

    /// <summary>The template generator of the Outlook forms wizard (007).</summary>
    [ProgId("ADXXNETOL1VSTOPREUtils.ADXOLTemplateGenerator")]
    public class OutlookTemplateGenerator : TemplateGenerator
    {
    }

    /// <summary>The template generator of the VSTO project and item wizards (003, 004).</summary>
    [ProgId("ADXVSTOUtils.TemplateGenerator")]
    public class VstoTemplateGenerator : TemplateGenerator
    {
    }
}
