// Stand-in for the design-time tools of the product's native Utils.dll, which the add-in module's
// designer (002) asks for the names of the components its verbs add. GetTypeName answers, for the
// indexes the designer asks, the type names that the designer's comments give; other indexes, none.
using System.Runtime.InteropServices;

namespace ObroVik.Stubs
{
    [ProgId("ADXVSTOUtils.DTTools")]
    public class DTTools
    {
        private static readonly string[] names =
        {
            "ObroVik.VSTO.OBDELIXCommandBar",
            "ObroVik.VSTO.OBDELIXOlExplorerCommandBar",
            "ObroVik.VSTO.OBDELIXOlInspectorCommandBar",
            "ObroVik.VSTO.OBDELIXBuiltInControl",
            "ObroVik.VSTO.OBDELIXKeyboardShortcut",
            "ObroVik.VSTO.OBDELIXOlBarShortcutManager",
        };

        public string GetTypeName(int index)
        {
            return index >= 1 && index <= names.Length ? names[index - 1] : string.Empty;
        }
    }
}
